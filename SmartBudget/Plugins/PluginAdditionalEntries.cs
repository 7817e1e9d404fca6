/*
 * Opens FormAdditionalEntries modally for the Document passed as the only call parameter, and
 * returns null once the dialog is closed.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using LanvoNo.SmartBudget.DocumentClasses;
    using LanvoNo.SmartBudget.Forms;
    using LanvoNo.SmartBudget.KSBase;

    /// <summary>
    /// The single name listed here matches the length of 1 checked below and index 0, which is read
    /// as the Document.
    /// </summary>
    [CallParameters("DOCUMENT")]
    public class AdditionalEntries : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 1);
            Document document = (Document)callParameters[0];
            FormAdditionalEntries formAdd = new FormAdditionalEntries(document);
            formAdd.ShowDialog();
            return null;
        }
    }
}
