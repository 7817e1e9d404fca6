/*
 * Forwards the selected links, the document-list form and a code string to
 * PluginFunctions.SetAnaliticSigns and returns its result.
 */
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;
using System.Windows.Forms;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.DocumentClasses;

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// Класс для проставления аналитических признаков
    /// </summary>
    [CallParameters("ACTIVE_LINKS, FORM, CODE")]
    public class SetAnaliticSigns : IPluginInterface
    {
        #region IPluginInterface Members

        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 3);

            // Unlike the reset, run and undo commands, the third parameter here is a CODE string
            // rather than a document list.
            return PluginFunctions.SetAnaliticSigns(
                callParameters[0] as string, 
                (FormDocList)callParameters[1], 
                callParameters[2] as string);
        }

        #endregion
    }
}
