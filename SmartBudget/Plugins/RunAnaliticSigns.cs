/*
 * Passes the selected links, the list form and the document list to
 * PluginFunctions.RunAnaliticSigns, whose return value becomes the plugin's result.
 */
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;
using System.Windows.Forms;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.DocumentClasses;

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// Форма для расстановки аналитических признаков
    /// </summary>
    [CallParameters("ACTIVE_LINKS, FORM, DOC_LIST")]
    public class RunAnaliticSigns: IPluginInterface
    {
        #region IPluginInterface Members

        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 3);

            // Only the links use an as cast and may arrive as null; the form and list casts throw
            // InvalidCastException on other types.
            return PluginFunctions.RunAnaliticSigns(
                callParameters[0] as string,
                (FormDocList)callParameters[1],
                (DocumentList)callParameters[2]);
        }

        #endregion
    }
}
