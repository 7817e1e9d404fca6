/*
 * Forwards the selected links, the list form and the document list to
 * PluginFunctions.ResetAnaliticSigns and returns whatever it returns.
 */
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;
using System.Windows.Forms;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.DocumentClasses;

namespace LanvoNo.SmartBudget.Plugins
{
    [CallParameters("ACTIVE_LINKS, FORM, DOC_LIST")]
    public class ResetAnaliticSigns: IPluginInterface
    {
        #region IPluginInterface Members

        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 3);

            // Indexes 0, 1 and 2 follow the attribute order ACTIVE_LINKS, FORM, DOC_LIST.
            return PluginFunctions.ResetAnaliticSigns(
                callParameters[0] as string,
                (FormDocList)callParameters[1],
                (DocumentList)callParameters[2]);
        }

        #endregion
    }
}
