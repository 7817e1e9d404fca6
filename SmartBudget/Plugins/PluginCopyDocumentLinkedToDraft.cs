/*
 * Forwards the FormDocList, the link string and the DocumentSchema to
 * PluginFunctions.CopyDocumentLinkedToDraft and returns its result unchanged; the link is read
 * with as, so a non-string becomes null rather than throwing.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using LanvoNo.SmartBudget.DocumentClasses;
    using LanvoNo.SmartBudget.Forms;
    using LanvoNo.SmartBudget.KSBase;

    [CallParameters("FORM, LINK, DOC_SCHEMA")]
    public class CopyDocumentLinkedToDraft : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 3);
            return PluginFunctions.CopyDocumentLinkedToDraft((FormDocList)callParameters[0], callParameters[1] as string, (DocumentSchema)callParameters[2]);
        }
    }
}
