using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;
using System.Windows.Forms;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.DocumentClasses;

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// Класс для ввода начальных форм Журнала и реестра ежедневных документов учета и контроля наличия опечаток
    /// </summary>
    [CallParameters("ACTIVE_LINKS, DOC_LIST")]
    public class EditInitialForm: IPluginInterface
    {
        #region IPluginInterface Members

        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 2);

            // Passes the active link string and the document list to
            // PluginFunctions.EditInitialForm and returns its result as is.
            return PluginFunctions.EditInitialForm(
                callParameters[0] as string,
                (DocumentList)callParameters[1]);
        }

        #endregion
    }
}
