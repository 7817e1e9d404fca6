/*
 * Asks which documents to delete when a selection mixes local and server documents. It offers
 * three radio buttons, with local-only preset. The OK and Cancel buttons set DialogResult, and
 * DeleteAction turns that result and the checked button into a DeleteDocumentsAction, read by the
 * caller after ShowDialog returns.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Выбор удаляемых документов, когда среди выбранных есть и локальные, и сохраненные на сервере
    /// </summary>
    public class FormDeleteDocumentsDialog : Form
    {
        private readonly RadioButton m_local = new RadioButton { Text = "Только локальные документы", Checked = true };
        private readonly RadioButton m_server = new RadioButton { Text = "Только документы на сервере" };
        private readonly RadioButton m_all = new RadioButton { Text = "Все выбранные документы" };

        public FormDeleteDocumentsDialog()
        {
            Text = "Удаление документов";
            Size = new Size(340, 200);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(10) };
            // All three radios sit in one panel, which groups them so only one can be checked.
            foreach (RadioButton radio in new[] { m_local, m_server, m_all })
            {
                radio.AutoSize = true;
                panel.Controls.Add(radio);
            }
            var ok = new Button { Text = "Удалить", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(panel);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Выбор пользователя; None — отказ от удаления
        /// </summary>
        public DeleteDocumentsAction DeleteAction
        {
            get
            {
                // Cancel, Escape or closing the window give None, whatever button is checked.
                if (DialogResult != DialogResult.OK)
                    return DeleteDocumentsAction.None;
                // All is the fallback when neither of the first two buttons is checked.
                return m_local.Checked ? DeleteDocumentsAction.LocalOnly
                     : m_server.Checked ? DeleteDocumentsAction.ServerOnly : DeleteDocumentsAction.All;
            }
        }
    }
}
