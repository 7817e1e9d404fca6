/*
 * Lets the user pick one file and opens FormEDE on it modally for the given document list. The
 * list is refreshed afterwards only when the form reports success.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using System.Windows.Forms;
    using LanvoNo.SmartBudget.DocumentClasses;
    using LanvoNo.SmartBudget.Forms;
    using LanvoNo.SmartBudget.KSBase;

    /// <summary>
    /// Загрузка документов из ЭДЕ
    /// </summary>
    [CallParameters("DOC_LIST, FORM")]
    public class EDELoadDocument : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 2);
            DocumentList doc_list = (DocumentList)callParameters[0];

            OpenFileDialog dialog = new OpenFileDialog();
            // With single selection, FileName is the only path handed to FormEDE.
            dialog.Multiselect = false;

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                FormEDE f = new FormEDE(dialog.FileName, doc_list, true);
                f.ShowDialog();
                // A null first parameter casts to a null DocumentList, so this null check guards
                // the refresh; a cancelled file dialog skips all of this.
                if (f.Success && doc_list != null)
                {
                    doc_list.RefreshAsync(true);
                }
                f.Dispose();
            }
            return null;
        }
    }
}
