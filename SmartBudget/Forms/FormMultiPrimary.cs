/*
 * Collects a set of file paths and one shared comment. Files are added through a multi-select open
 * dialog without duplicates and can be removed in groups. OK is enabled only while the list is not
 * empty. After OK the caller reads FileNames and Comment.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Добавление группы первичных документов: файлы и общий комментарий (AddMultiPrimary)
    /// </summary>
    public class FormMultiPrimary : Form
    {
        #region Поля

        private readonly ListBox m_files = new ListBox();
        private readonly TextBox m_comment = new TextBox();
        private readonly Button m_okButton = new Button();

        #endregion

        public FormMultiPrimary()
        {
            Text = "Добавление первичных документов";
            ClientSize = new System.Drawing.Size(480, 320);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            m_files.Dock = DockStyle.Fill;
            // Extended selection allows Shift and Ctrl picks, so Remove can drop several files at
            // once.
            m_files.SelectionMode = SelectionMode.MultiExtended;
            m_comment.Dock = DockStyle.Bottom;
            var add = new Button { Text = "Добавить...", Width = 100 };
            add.Click += delegate
            {
                using (var dialog = new OpenFileDialog { Multiselect = true, Title = "Файлы первичных документов" })
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        AddFiles(dialog.FileNames);
            };
            var remove = new Button { Text = "Удалить", Width = 100 };
            remove.Click += delegate
            {
                // The selection is copied to an array first, because removing items changes
                // SelectedItems while it would be enumerated.
                foreach (object item in m_files.SelectedItems.Cast<object>().ToArray()) m_files.Items.Remove(item);
                m_okButton.Enabled = m_files.Items.Count > 0;
            };
            m_okButton.Text = "OK";
            m_okButton.DialogResult = DialogResult.OK;
            // OK starts disabled and is enabled again only by adding or removing files.
            m_okButton.Enabled = false;
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel };
            AcceptButton = m_okButton;
            CancelButton = cancel;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            // Right-to-left flow puts Cancel at the right edge, followed by OK, Remove and Add.
            buttons.Controls.AddRange(new Control[] { cancel, m_okButton, remove, add });
            // The list is added first so it fills the middle. The later bottom-docked controls
            // stack upward in reverse order of adding: buttons, comment box, comment label. The
            // last-added top label takes the top edge.
            Controls.Add(m_files);
            Controls.Add(new Label { Text = "Комментарий", Dock = DockStyle.Bottom, Height = 18 });
            Controls.Add(m_comment);
            Controls.Add(buttons);
            Controls.Add(new Label { Text = "Файлы", Dock = DockStyle.Top, Height = 18 });
        }

        /// <summary>
        /// Добавляет файлы в список (без повторов)
        /// </summary>
        private void AddFiles(IEnumerable<string> fileNames)
        {
            // Where is evaluated lazily, so each name is checked after earlier names of the same
            // batch were added; picking the same path twice adds it once.
            foreach (string name in fileNames.Where(n => !m_files.Items.Contains(n)))
                m_files.Items.Add(name);
            m_okButton.Enabled = m_files.Items.Count > 0;
        }

        /// <summary>
        /// Выбранные файлы
        /// </summary>
        public IEnumerable<string> FileNames
        {
            // The items are copied to an array, so the caller gets a snapshot that later list
            // changes do not affect.
            get { return m_files.Items.Cast<string>().ToArray(); }
        }

        /// <summary>
        /// Комментарий ко всем документам
        /// </summary>
        public string Comment
        {
            get { return m_comment.Text; }
        }
    }
}
