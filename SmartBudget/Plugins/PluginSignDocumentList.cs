/*
 * Forwards the schema, active-links string, DocumentList and FormDocList to
 * PluginFunctions.SignDocumentList and returns its result. Only the links are read with as, so the
 * other three throw on wrong types.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using LanvoNo.SmartBudget.DocumentClasses;
    using LanvoNo.SmartBudget.Forms;
    using LanvoNo.SmartBudget.Interfaces;
    using LanvoNo.SmartBudget.KSBase;

    [CallParameters("DOC_SCHEMA, ACTIVE_LINKS, DOC_LIST, FORM")]
    public class SignDocumentList : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 4);
            return PluginFunctions.SignDocumentList((IDocumentSchema)callParameters[0], callParameters[1] as string, (DocumentList)callParameters[2], (FormDocList)callParameters[3]);
        }
    }
}
