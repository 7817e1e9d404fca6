/*
 * Saves a document locally and, on success, closes its hosting form and adds the document to its
 * list, returning true. A failed save shows an error and returns false, leaving the form open.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using System.Windows.Forms;
    using LanvoNo.SmartBudget.Interfaces;
    using LanvoNo.SmartBudget.KSBase;

    /// <summary>
    /// Сохранение документа.
    /// </summary>
    [CallParameters("DOCUMENT, FORM")]
    public class ExecuteDocument : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 2);
            IDocument curDocument = (IDocument)callParameters[0];

            if (curDocument.SaveToLocal() == false)
            {
                MessageBox.Show("Ошибка сохранения документа.", "Сообщение", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // The form is closed only after a successful save, and before AddToList runs.
            Form parentForm = (Form)callParameters[1];
            parentForm.Close();

            curDocument.AddToList();
            return true;
        }
    }
}
