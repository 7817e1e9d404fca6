/*
 * Forwards the active-links string and the FormDocList to PluginFunctions.DeleteDocuments and
 * returns its result; the parameter order is links first, then form.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using LanvoNo.SmartBudget.Forms;
    using LanvoNo.SmartBudget.KSBase;

    [CallParameters("ACTIVE_LINKS, FORM")]
    public class DeleteDocuments : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 2);
            return PluginFunctions.DeleteDocuments(callParameters[0] as string, (FormDocList)callParameters[1]);
        }
    }
}
