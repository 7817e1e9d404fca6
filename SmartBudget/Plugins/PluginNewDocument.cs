/*
 * Opens a FormDocument built from the DocumentSchema and document list, without the parent link
 * that NewChildNodeDocument uses. Show is modeless, so Execute returns at once, and a second
 * parameter that is not an IDocumentList is passed as null.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using System.Windows.Forms;
    using LanvoNo.SmartBudget.DocumentClasses;
    using LanvoNo.SmartBudget.Forms;
    using LanvoNo.SmartBudget.Interfaces;
    using LanvoNo.SmartBudget.KSBase;

    [CallParameters("DOC_SCHEMA, DOC_LIST")]
    public class NewDocument : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 2);
            DocumentSchema ds = (DocumentSchema)callParameters[0];
            IDocumentList documentList = callParameters[1] as IDocumentList;
            FormDocument f = new FormDocument(ds, documentList);
            f.Show();
            return null;
        }
    }
}
