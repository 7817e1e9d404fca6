/*
 * Edits an operations automaton that a DocPropertyOper holds. The form supplies the buttons, a
 * checkbox tree and a condition strip, and delegates every data change to that object, which also
 * fills the tree and combo boxes. Loading runs on the form's Load event and again after a
 * successful save or import: the automaton is fetched through the web service and rendered with
 * m_binding raised, so combo events fired by the filling do not count as user edits. Toolbar
 * results pass through Changed, which sets the unsaved-changes flag and selects a returned node,
 * and selecting a node rebinds the condition editors. A second small dialog asks Yes, No or Cancel
 * and returns the answer only as its DialogResult.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Infragistics.Win.Misc;
using Infragistics.Win.UltraWinTree;
using KSCommon.Services;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;

namespace LanvoNo.SmartBudget.Settings
{
    /// <summary>
    /// Редактор автомата операций: дерево операций, функций (И, ИЛИ, НЕ) и условий, свойства условия,
    /// экспорт, импорт и SQL автомата
    /// </summary>
    public class FormDocumentSettingsOper : Form
    {
        /// <summary>
        /// Holds the automaton itself; the form only forwards user actions to it and reads back
        /// Caption, AllowSqlGen and SaveErrorMessage.
        /// </summary>
        private readonly DocPropertyOper m_property;
        /// <summary>
        /// Check boxes let the user mark operations; Export asks the property for the marked ones
        /// and offers to export the whole automaton when none are marked.
        /// </summary>
        private readonly UltraTree m_tree = new UltraTree { Dock = DockStyle.Fill, CheckBoxes = true };
        private readonly ComboBox m_fieldBox = new ComboBox { Name = "fieldBox", DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        private readonly ComboBox m_funcBox = new ComboBox { Name = "funcBox", DropDownStyle = ComboBoxStyle.DropDownList, Width = 100 };
        /// <summary>
        /// Left editable rather than DropDownList, so both typed text and list picks reach
        /// ProcessValueChange.
        /// </summary>
        private readonly ComboBox m_valueBox = new ComboBox { Name = "valueBox", Width = 200 };
        private readonly UltraButton m_dictButton = new UltraButton { Text = "...", Width = 30 };
        /// <summary>
        /// Kept so each load can enable or disable it from AllowSqlGen.
        /// </summary>
        private readonly Button m_sqlButton;
        /// <summary>
        /// Raised while code fills the tree or the condition combos, so their change handlers skip
        /// the Process*Change calls and leave m_changed alone.
        /// </summary>
        private bool m_binding;
        /// <summary>
        /// Set by any edit and cleared only by a successful Save; read through DataHasChanged.
        /// </summary>
        private bool m_changed;
        /// <summary>
        /// Once a save succeeds this stays true, even after later edits set m_changed again.
        /// </summary>
        private bool m_saved;

        public FormDocumentSettingsOper(DocPropertyOper property)
        {
            m_property = property;
            Text = "Автомат операций";
            Size = new Size(860, 560);
            StartPosition = FormStartPosition.CenterParent;

            var tools = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            AddButton(tools, "Операция", (s, e) => Changed(m_property.ShowNewOperationForm()));
            // ActiveNode is passed as it is, even when nothing is selected; of these actions, only
            // Delete checks for null before calling the property.
            AddButton(tools, "Условие", (s, e) => Changed(m_property.ShowNewConditionForm(m_tree.ActiveNode)));
            AddButton(tools, "Функция", (s, e) => Changed(m_property.ShowEditFunctionForm(m_tree.ActiveNode)));
            AddButton(tools, "Удалить", (s, e) => { if (m_tree.ActiveNode != null) Changed(m_property.DeleteElem(m_tree.ActiveNode)); });
            AddButton(tools, "Вверх", (s, e) => MoveOperation(false));
            AddButton(tools, "Вниз", (s, e) => MoveOperation(true));
            AddButton(tools, "Экспорт", (s, e) => Export());
            AddButton(tools, "Импорт", (s, e) => Import());
            m_sqlButton = AddButton(tools, "SQL", (s, e) => GenerateSql());
            AddButton(tools, "Сохранить", (s, e) => Save());
            var cond = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34 };
            cond.Controls.AddRange(new Control[] { new Label { Text = "Условие:", AutoSize = true, Padding = new Padding(0, 6, 0, 0) },
                                                   m_fieldBox, m_funcBox, m_valueBox, m_dictButton });
            // The Fill tree is added before the docked panels, so it takes only the space the Top
            // and Bottom panels leave; added last, it would lie under them.
            Controls.Add(m_tree);
            Controls.Add(cond);
            Controls.Add(tools);

            m_tree.AfterSelect += (s, e) => SelectNode();
            m_fieldBox.SelectedIndexChanged += (s, e) => { if (!m_binding) { m_property.ProcessFieldChange(m_tree.ActiveNode, true); m_changed = true; } };
            m_funcBox.SelectedIndexChanged += (s, e) => { if (!m_binding) { m_property.ProcessFunctionChange(m_tree.ActiveNode); m_changed = true; } };
            EventHandler valueChanged = (s, e) => { if (!m_binding) { m_property.ProcessValueChange(m_tree.ActiveNode); m_changed = true; } };
            m_valueBox.TextChanged += valueChanged;
            m_valueBox.SelectedIndexChanged += valueChanged; // выбор из списка значений (DropDownList) TextChanged не вызывает
            m_dictButton.Click += (s, e) => Changed(m_property.ShowCondEditForm(m_tree.ActiveNode));
            // Loading waits for the Load event, so the service is called when the form is shown
            // and not when it is constructed.
            Load += (s, e) => LoadAutomat();
        }

        /// <summary>Автомат был сохранен</summary>
        public bool DataSaved { get { return m_saved; } }

        /// <summary>Есть несохраненные изменения</summary>
        public bool DataHasChanged { get { return m_changed; } }

        public UltraTree OperTree { get { return m_tree; } }

        /// <summary>
        /// Returns the button so that a caller can keep it, as the constructor does for the SQL
        /// button.
        /// </summary>
        private static Button AddButton(Control panel, string text, EventHandler click)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            panel.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Actions return null or false when nothing happened, and any other result counts as a
        /// change. A returned tree node also becomes the active node. For example, a new node from
        /// ShowNewOperationForm sets m_changed and is selected, while false leaves both the flag
        /// and the selection as they were.
        /// </summary>
        private void Changed(object result)
        {
            if (result == null || Equals(result, false)) return;
            m_changed = true;
            var node = result as UltraTreeNode;
            if (node != null) m_tree.ActiveNode = node;
        }

        private void LoadAutomat()
        {
            ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            // The method returns early if either ShowErrMsg call reports a failure, and the tree
            // then keeps its previous contents. Because || short-circuits, the automaton is
            // fetched only when obtaining the service reported no error.
            if (CommonUtils.ShowErrMsg(srv, "Ошибка получения автомата. ") ||
                CommonUtils.ShowErrMsg(m_property.GetFromWebService(srv.Service), "Ошибка получения автомата. "))
                return;
            m_binding = true;
            m_property.RenderData(m_tree, m_fieldBox, m_funcBox, m_valueBox, m_dictButton);
            m_binding = false;
            // An empty caption keeps the default title "Автомат операций".
            if (m_property.Caption != "") Text = m_property.Caption;
            m_sqlButton.Enabled = m_property.AllowSqlGen;
        }

        /// <summary>
        /// The field, function and value editors are enabled only for condition nodes. When the
        /// node has a dictionary, the value box is switched off again and values come from the
        /// "..." button instead. For example, a condition with a dictionary gets field and function
        /// on, value off and the button on; a non-condition node gets all three off.
        /// SetConditionCombos changes the combo selections, hence the binding guard.
        /// </summary>
        private void SelectNode()
        {
            m_binding = true;
            bool isCondition = m_property.IsCondition(m_tree.ActiveNode);
            m_fieldBox.Enabled = m_funcBox.Enabled = m_valueBox.Enabled = isCondition;
            m_dictButton.Enabled = m_property.HasDictionary(m_tree.ActiveNode);
            m_valueBox.Enabled = isCondition && !m_dictButton.Enabled;
            if (isCondition) m_property.SetConditionCombos(m_tree.ActiveNode);
            m_binding = false;
        }

        private void MoveOperation(bool down)
        {
            UltraTreeNode node = m_tree.ActiveNode;
            // Only operation nodes move, and node.Index is their position among siblings. The same
            // node object is made active again once the property reports the move, so the
            // selection follows it.
            if (node != null && m_property.IsOperation(node) && m_property.MoveOperationOneStep(node.Index, down))
            {
                m_changed = true;
                m_tree.ActiveNode = node;
            }
        }

        /// <summary>Сохраняет автомат; true при успехе</summary>
        public bool Save()
        {
            ServerResult res = m_property.SaveToWebService();
            // A failed save shows the property's own message if it set one, otherwise the server
            // text in U, and leaves both flags untouched.
            if (!res.S)
            {
                MessageBox.Show(m_property.SaveErrorMessage != "" ? m_property.SaveErrorMessage : res.U, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            m_saved = true;
            m_changed = false;
            // After a successful save the automaton is reloaded, so the tree shows what the
            // service stored.
            LoadAutomat();
            return true;
        }

        private void Export()
        {
            string[] checks = m_property.GetCheckedOperations();
            // all is true only when nothing is checked and the user answers Yes. Answering No
            // still calls ExportAutomat, with an empty list and all set to false.
            bool all = checks.Length == 0 && MessageBox.Show("Операции не отмечены. Выгрузить весь автомат?", "Экспорт",
                                                             MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
            ServerResult res = m_property.ExportAutomat(checks, all);
            // The result is written only when it carries a string in D. The file is saved as
            // UTF-8, which Import reads back with the same encoding.
            if (CommonUtils.ShowErrMsg(res, "Ошибка экспорта автомата. ") || !(((ServerQueryResult)res).D is string)) return;
            using (var dialog = new SaveFileDialog { Filter = "Автомат (*.txt)|*.txt", FileName = "automat.txt" })
                if (dialog.ShowDialog() == DialogResult.OK)
                    File.WriteAllText(dialog.FileName, (string)((ServerQueryResult)res).D, Encoding.UTF8);
        }

        private void Import()
        {
            using (var dialog = new OpenFileDialog { Filter = "Автомат (*.txt)|*.txt" })
            {
                if (dialog.ShowDialog() != DialogResult.OK) return;
                // Yes replaces the existing operations, No appends to them and Cancel aborts. The
                // tree is reloaded only when ImportAutomat reports no error.
                DialogResult replace = MessageBox.Show("Заменить операции автомата (Да) или добавить к ним (Нет)?", "Импорт",
                                                       MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (replace == DialogResult.Cancel) return;
                if (!CommonUtils.ShowErrMsg(m_property.ImportAutomat(File.ReadAllText(dialog.FileName, Encoding.UTF8), replace == DialogResult.Yes),
                                            "Ошибка импорта автомата. "))
                    LoadAutomat();
            }
        }

        private void GenerateSql()
        {
            ServerResult res = m_property.ReBuildAutomat();
            // The generated SQL text comes back in D and is only displayed, not stored by the
            // form.
            if (!CommonUtils.ShowErrMsg(res, "Ошибка построения SQL автомата. "))
                MessageBox.Show(((ServerQueryResult)res).D as string, "SQL автомата", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

    /// <summary>
    /// Вопрос при вставке под функцией: новая функция над элементом (Да) или условие внутрь (Нет)
    /// </summary>
    public class FormDocumentSettingsOperAsk : Form
    {
        /// <summary>
        /// The only mode, which the dialog shows for insertion under a function.
        /// </summary>
        public enum DialogAskMode
        {
            /// <summary>Вставка под функцией автомата</summary>
            OperAsk
        }

        public FormDocumentSettingsOperAsk(DialogAskMode mode)
        {
            Text = "Вставка";
            Size = new Size(420, 140);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Controls.Add(new Label { Text = "Вставить функцию \"НЕ\" над элементом (Да) или новое условие в функцию (Нет)?", Dock = DockStyle.Top, Height = 45 });
            // RightToLeft flow puts the first added button on the right, so the row reads Да, Нет,
            // Отмена from left to right. Each button carries a DialogResult, so clicking one
            // closes a modal dialog with that answer.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(new Button { Text = "Отмена", DialogResult = DialogResult.Cancel });
            buttons.Controls.Add(new Button { Text = "Нет", DialogResult = DialogResult.No });
            buttons.Controls.Add(new Button { Text = "Да", DialogResult = DialogResult.Yes });
            Controls.Add(buttons);
        }
    }
}
