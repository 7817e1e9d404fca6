/*
 * Provides the windows for editing a primary-document format held by a DocPropertyFmtPrim: a tree
 * of fields and conditions, a field-description dialog and an export dialog. The main form owns
 * only the controls. Every tree operation, selection fill and change is passed to the property
 * object together with the active node and the controls to read or fill. While the form fills
 * controls itself, m_binding is set so the change handlers do not write those values back. The two
 * dialogs return their results through properties and through Export's return value.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Infragistics.Win.UltraWinTree;
using KSCommon.Services;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;

namespace LanvoNo.SmartBudget.Settings
{
    /// <summary>
    /// Редактор формата первичного документа: поля строки и условия их вывода (И, ИЛИ, НЕ)
    /// </summary>
    public class FormDocumentSettingsFmtPrim : Form
    {
        private readonly DocPropertyFmtPrim m_property;
        private readonly UltraTree m_tree = new UltraTree { Dock = DockStyle.Fill };
        private readonly TextBox m_fieldName = new TextBox { Name = "fieldName", Width = 200 };
        private readonly ComboBox m_fieldsCombo = new ComboBox { Name = "fieldsCombo", DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly ComboBox m_funcCombo = new ComboBox { Name = "funcCombo", DropDownStyle = ComboBoxStyle.DropDownList, Width = 60 };
        private readonly TextBox m_condValue = new TextBox { Name = "condValue", Width = 150 };
        private readonly RadioButton m_notRadio = new RadioButton { Text = "НЕ", AutoSize = true };
        private readonly RadioButton m_andRadio = new RadioButton { Text = "И", AutoSize = true };
        private readonly RadioButton m_orRadio = new RadioButton { Text = "ИЛИ", AutoSize = true };
        /// <summary>
        /// True while the form fills controls from a node or from the whole format. Every change
        /// handler checks it and does nothing meanwhile, so filling does not count as an edit.
        /// </summary>
        private bool m_binding;

        public FormDocumentSettingsFmtPrim(DocPropertyFmtPrim property)
        {
            m_property = property;
            Text = "Формат первичного документа";
            Size = new Size(860, 520);
            StartPosition = FormStartPosition.CenterParent;

            var tools = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            // Actions that return a node make it active through Select; a null result leaves the
            // selection where it was.
            AddButton(tools, "Поле", (s, e) => Select(m_property.ShowNewFieldForm()));
            // The field description opens only when the active node is a field.
            AddButton(tools, "Описание поля", (s, e) => { if (m_property.IsField(m_tree.ActiveNode)) m_property.ShowFieldEditForm(m_tree.ActiveNode); });
            AddButton(tools, "Условие", (s, e) => Select(m_property.AddItem(m_tree.ActiveNode)));
            AddButton(tools, "Удалить", (s, e) => Select(m_property.DeleteItem(m_tree.ActiveNode)));
            AddButton(tools, "Копировать", (s, e) => m_property.CopyItem(m_tree.ActiveNode));
            AddButton(tools, "Вставить", (s, e) => m_property.PasteItem());
            // The format is reloaded only when SelectQuery returns true.
            AddButton(tools, "Запрос", (s, e) => { if (m_property.SelectQuery()) LoadFormat(); });
            AddButton(tools, "Экспорт", (s, e) => m_property.ShowExportForm());
            AddButton(tools, "Сохранить", (s, e) => Save());
            var props = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 64 };
            var dict = new Button { Text = "...", Width = 30 };
            props.Controls.AddRange(new Control[] { new Label { Text = "Поле:", AutoSize = true }, m_fieldName,
                                                    new Label { Text = "Функция:", AutoSize = true }, m_notRadio, m_andRadio, m_orRadio,
                                                    new Label { Text = "Условие:", AutoSize = true }, m_fieldsCombo, m_funcCombo, m_condValue, dict });
            Controls.Add(m_tree);
            Controls.Add(props);
            Controls.Add(tools);

            m_tree.AfterSelect += (s, e) => SelectNode();
            m_fieldName.TextChanged += (s, e) => { if (!m_binding) m_property.ProcessFieldNameChange(m_tree.ActiveNode, m_fieldName); };
            // One handler serves all three radios. Switching between them raises CheckedChanged on
            // both the cleared and the checked button, and the property receives all three to read
            // their states together.
            EventHandler operationChanged = (s, e) => { if (!m_binding) m_property.ProcessOperationChange(m_tree.ActiveNode, m_notRadio, m_andRadio, m_orRadio); };
            m_notRadio.CheckedChanged += operationChanged;
            m_andRadio.CheckedChanged += operationChanged;
            m_orRadio.CheckedChanged += operationChanged;
            m_fieldsCombo.SelectedIndexChanged += (s, e) => { if (!m_binding) m_property.ProcessFieldsChange(m_tree.ActiveNode, m_fieldsCombo, m_condValue, true); };
            m_funcCombo.SelectedIndexChanged += (s, e) => { if (!m_binding) m_property.ProcessFunctionChange(m_tree.ActiveNode, m_funcCombo); };
            m_condValue.TextChanged += (s, e) => { if (!m_binding) m_property.ProcessCondValueChange(m_tree.ActiveNode, m_condValue); };
            dict.Click += (s, e) => m_property.ShowConditionValuesForm(m_tree.ActiveNode);
            Load += (s, e) => LoadFormat();
        }

        public UltraTree FormatTree { get { return m_tree; } }

        private static void AddButton(Control panel, string text, EventHandler click)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            panel.Controls.Add(button);
        }

        private void Select(UltraTreeNode node)
        {
            if (node != null) m_tree.ActiveNode = node;
        }

        private void LoadFormat()
        {
            ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            // After an error is shown, the method stops and leaves the tree as it was.
            if (CommonUtils.ShowErrMsg(srv, "Ошибка получения формата. ") ||
                CommonUtils.ShowErrMsg(m_property.GetFromWebService(srv.Service), "Ошибка получения формата. "))
                return;
            // Binding is on only around RenderData, which fills the tree and both combos.
            m_binding = true;
            m_property.RenderData(m_tree, m_fieldsCombo, m_funcCombo);
            m_binding = false;
            // Only the top-level nodes are expanded here.
            foreach (UltraTreeNode node in m_tree.Nodes) node.Expanded = true;
        }

        private void SelectNode()
        {
            UltraTreeNode node = m_tree.ActiveNode;
            m_binding = true;
            m_fieldName.Enabled = m_property.InitFieldName(node, m_fieldName);
            bool isFunction = m_property.InitFunction(node, m_notRadio, m_andRadio, m_orRadio);
            // For a node that is not a function, the three radios are disabled.
            if (!isFunction) m_notRadio.Enabled = m_andRadio.Enabled = m_orRadio.Enabled = false;
            // The condition controls are enabled and filled only for condition nodes; for other
            // nodes they keep their last values while disabled.
            m_fieldsCombo.Enabled = m_funcCombo.Enabled = m_condValue.Enabled = m_property.IsCondition(node);
            if (m_property.IsCondition(node)) m_property.InitCondition(node, m_fieldsCombo, m_funcCombo, m_condValue);
            m_binding = false;
        }

        /// <summary>Сохраняет формат; true при успехе</summary>
        public bool Save()
        {
            // ShowErrMsg's result is used as the failure flag, so the method returns true when
            // saving succeeded.
            return !CommonUtils.ShowErrMsg(m_property.SaveToWebService(), "Ошибка сохранения формата. ");
        }
    }

    /// <summary>
    /// Описание поля формата: элементы поля и параметры вывода (строки "...#...")
    /// </summary>
    public class FormDocumentSettingsFmtPrimEdit : Form
    {
        private readonly TextBox m_items = new TextBox { Dock = DockStyle.Top, Height = 26 };
        private readonly TextBox m_options = new TextBox { Dock = DockStyle.Top, Height = 26 };
        private readonly string m_itemsText;
        private readonly string m_optionsText;

        public FormDocumentSettingsFmtPrimEdit(DocPropertyFmtPrim property, string[] selectedItems, string[] selectedOptions)
        {
            Text = "Описание поля формата";
            Size = new Size(560, 190);
            StartPosition = FormStartPosition.CenterParent;
            // Both arrays are joined with '#', and the initial text is kept for comparison.
            // Splitting back restores them only when no entry contains '#', and an empty array
            // comes back as one empty string.
            m_itemsText = m_items.Text = string.Join("#", selectedItems);
            m_optionsText = m_options.Text = string.Join("#", selectedOptions);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(new Button { Text = "Отмена", DialogResult = DialogResult.Cancel });
            // ОК closes the dialog with DialogResult.Yes rather than OK, and HasModifiedData
            // checks for Yes.
            buttons.Controls.Add(new Button { Text = "ОК", DialogResult = DialogResult.Yes });
            // Top-docked controls are laid out from the last added, so this reverse order puts the
            // items label and box above the options label and box.
            Controls.Add(m_options);
            Controls.Add(new Label { Text = "Параметры вывода:", Dock = DockStyle.Top, Height = 18 });
            Controls.Add(m_items);
            Controls.Add(new Label { Text = "Элементы поля (поле##имя##длина):", Dock = DockStyle.Top, Height = 18 });
            Controls.Add(buttons);
        }

        /// <summary>
        /// True only after ОК and only when either text differs from its initial value; Отмена or
        /// closing the window gives false.
        /// </summary>
        public bool HasModifiedData { get { return DialogResult == DialogResult.Yes && (m_items.Text != m_itemsText || m_options.Text != m_optionsText); } }
        public string[] SelectedItems { get { return m_items.Text.Split('#'); } }
        public string[] SelectedOptions { get { return m_options.Text.Split('#'); } }
        public TextBox ItemsBox { get { return m_items; } }
    }

    /// <summary>
    /// Экспорт формата первичного документа в файл
    /// </summary>
    public class FormDocumentSettingsFmtPrimExport : Form
    {
        private readonly DocPropertyFmtPrim m_property;
        private readonly TextBox m_file = new TextBox { Width = 380 };

        public FormDocumentSettingsFmtPrimExport(DocPropertyFmtPrim property)
        {
            m_property = property;
            Text = "Экспорт формата";
            Size = new Size(520, 120);
            StartPosition = FormStartPosition.CenterParent;
            // The default path is the temp folder plus the property code, for example
            // <temp>\CODE.txt.
            m_file.Text = Path.Combine(Path.GetTempPath(), property.PropertyCode + ".txt");
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
            var browse = new Button { Text = "...", Width = 30 };
            var export = new Button { Text = "Экспорт" };
            panel.Controls.AddRange(new Control[] { m_file, browse, export });
            Controls.Add(panel);
            browse.Click += (s, e) =>
            {
                using (var dialog = new SaveFileDialog { FileName = m_file.Text, Filter = "Формат (*.txt)|*.txt" })
                    if (dialog.ShowDialog() == DialogResult.OK) m_file.Text = dialog.FileName;
            };
            // The window closes only after a successful export, so after an error the path can
            // still be corrected.
            export.Click += (s, e) => { if (Export()) Close(); };
        }

        public TextBox FileBox { get { return m_file; } }

        /// <summary>Выгружает формат в файл; true при успехе</summary>
        public bool Export()
        {
            string[] desc = m_property.PropertyDescription;
            string data;
            // Description entries 9, 1 and 10 are passed as the export codes; on an error the
            // message is shown and no file is written.
            if (CommonUtils.ShowErrMsg(m_property.ExportData(new[] { desc[9], desc[1], desc[10] }, out data), "Ошибка экспорта формата. "))
                return false;
            // Any existing file is overwritten; the text is written as UTF-8 with a byte order
            // mark.
            File.WriteAllText(m_file.Text, data, Encoding.UTF8);
            return true;
        }
    }
}
