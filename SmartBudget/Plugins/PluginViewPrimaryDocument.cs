/*
 * Forwards the schema, active-links string and list form to PluginFunctions.ViewPrimaryDocument;
 * here the form is read with as, so a third parameter that is not a FormDocList arrives as null.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using LanvoNo.SmartBudget.Forms;
    using LanvoNo.SmartBudget.Interfaces;
    using LanvoNo.SmartBudget.KSBase;

    [CallParameters("DOC_SCHEMA, ACTIVE_LINKS, FORM")]
    public class ViewPrimaryDocument : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 3);
            return PluginFunctions.ViewPrimaryDocument((IDocumentSchema)callParameters[0], callParameters[1] as string, callParameters[2] as FormDocList);
        }
    }
}
