/*
 * Forwards the link, schema and document list to PluginFunctions.EditDocument and returns its
 * result; the link and list are read with as and become null on other types, while a wrong schema
 * type throws.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using System.Windows.Forms;
    using LanvoNo.SmartBudget.DocumentClasses;
    using LanvoNo.SmartBudget.Forms;
    using LanvoNo.SmartBudget.Interfaces;
    using LanvoNo.SmartBudget.KSBase;

    [CallParameters("LINK, DOC_SCHEMA, DOC_LIST")]
    public class EditDocument : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 3);
            return PluginFunctions.EditDocument(callParameters[0] as string, (IDocumentSchema)callParameters[1], callParameters[2] as IDocumentList);
        }
    }
}
