/*
 * Opens a new FormDocument for the schema, with the link passed as its parent link and the
 * document list attached. Show is modeless, so Execute returns while the form stays open.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using System.Windows.Forms;
    using LanvoNo.SmartBudget.DocumentClasses;
    using LanvoNo.SmartBudget.Forms;
    using LanvoNo.SmartBudget.Interfaces;
    using LanvoNo.SmartBudget.KSBase;

    [CallParameters("DOC_SCHEMA, DOC_LIST, LINK")]
    public class NewChildNodeDocument : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 3);
            // ToString is called directly, so a null link throws NullReferenceException instead of
            // being passed on.
            string parentDocLink = callParameters[2].ToString();
            IDocumentSchema ds = (IDocumentSchema)callParameters[0];
            FormDocument f = new FormDocument(ds, parentDocLink, callParameters[1] as IDocumentList);
            f.Show();
            return null;
        }
    }
}
