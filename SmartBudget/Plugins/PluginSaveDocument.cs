/*
 * Saves a document locally and adds it to its list, returning true; a failed save shows an error
 * and returns false. Unlike ExecuteDocument, it closes no form.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using System.Windows.Forms;
    using LanvoNo.SmartBudget.Interfaces;
    using LanvoNo.SmartBudget.KSBase;

    /// <summary>
    /// Сохранение документа.
    /// </summary>
    [CallParameters("DOCUMENT")]
    public class SaveDocument : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 1);
            IDocument curDocument = (IDocument)callParameters[0];

            if (curDocument.SaveToLocal() == false)
            {
                MessageBox.Show("Ошибка сохранения документа.", "Сообщение", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // AddToList runs only after SaveToLocal has succeeded.
            curDocument.AddToList();
            return true;
        }
    }
}
