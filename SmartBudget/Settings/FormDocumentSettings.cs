/*
 * Shows a document's settings tree on the left and, on the right, the properties of the selected
 * node for the selected user. LoadSettings runs on the form's Load event: it fetches the settings
 * and users, fills the tree and the user combo, and closes the form at the first failure.
 * Selecting a node or another user reloads the list through LoadProperties. The edit and reset
 * actions work on the selected list item and reload the list from the server after a change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinTree;
using KSCommon.Services;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;

namespace LanvoNo.SmartBudget.Settings
{
    /// <summary>
    /// Настройки документа: дерево настроек, свойства выбранного узла для выбранного пользователя,
    /// правка свойства и сброс пользовательских значений
    /// </summary>
    public class FormDocumentSettings : Form
    {
        private readonly DocumentSettings m_settings;
        private readonly DocumentSettingsUsers m_users = new DocumentSettingsUsers();
        private readonly UltraTree m_tree = new UltraTree { Dock = DockStyle.Left, Width = 260 };
        private readonly ComboBox m_usersCombo = new ComboBox { Name = "usersCombo", DropDownStyle = ComboBoxStyle.DropDownList, Width = 250 };
        private readonly ListView m_propList = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        private readonly Label m_hint = new Label { Dock = DockStyle.Bottom, Height = 40 };
        private readonly Button m_editButton = new Button { Text = "Изменить...", Width = 100 };
        private readonly Button m_resetButton = new Button { Text = "Сбросить", Width = 100 };
        private readonly Button m_resetAllButton = new Button { Text = "Сбросить у всех", Width = 120 };
        /// <summary>
        /// Replaced, not modified, on each reload; the Tags of the list items point at its entries.
        /// </summary>
        private List<IDocumentProperty> m_properties = new List<IDocumentProperty>();

        public FormDocumentSettings(string documentCode)
        {
            m_settings = new DocumentSettings(documentCode);
            Text = string.Format("Настройки [{0}]", documentCode);
            Size = new Size(820, 520);
            StartPosition = FormStartPosition.CenterParent;

            m_propList.Columns.Add("Свойство", 260);
            m_propList.Columns.Add("Значение", 230);
            m_propList.Columns.Add("Пользователя", 90);
            var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
            top.Controls.Add(new Label { Text = "Пользователь:", AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            top.Controls.Add(m_usersCombo);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            var close = new Button { Text = "Закрыть", DialogResult = DialogResult.Cancel };
            buttons.Controls.AddRange(new Control[] { close, m_resetAllButton, m_resetButton, m_editButton });
            // Docking is laid out from the last added control back to the first. The top panel and
            // the bottom buttons therefore take the full width, the tree and splitter take the
            // left side, and the list, added first, fills the rest.
            Controls.Add(m_propList);
            Controls.Add(new Splitter { Dock = DockStyle.Left });
            Controls.Add(m_tree);
            Controls.Add(m_hint);
            Controls.Add(buttons);
            Controls.Add(top);
            CancelButton = close;

            m_tree.AfterSelect += (s, e) => LoadProperties();
            // The user change is applied before the reload, so LoadProperties reads the newly
            // chosen user.
            m_usersCombo.SelectedIndexChanged += (s, e) => { m_users.ComboIndexChanged(); LoadProperties(); };
            m_propList.SelectedIndexChanged += (s, e) => UpdateButtons();
            m_propList.DoubleClick += (s, e) => EditProperty();
            m_editButton.Click += (s, e) => EditProperty();
            m_resetButton.Click += (s, e) => ResetProperty(false);
            m_resetAllButton.Click += (s, e) => ResetProperty(true);
            Load += (s, e) => LoadSettings();
        }

        /// <summary>Свойства выбранного узла</summary>
        public List<IDocumentProperty> Properties { get { return m_properties; } }

        /// <summary>Выбранное свойство</summary>
        public IDocumentProperty SelectedProperty
        {
            // The Tag set in LoadProperties holds the property object; the result is null when
            // nothing is selected.
            get { return m_propList.SelectedItems.Count > 0 ? (IDocumentProperty)m_propList.SelectedItems[0].Tag : null; }
        }

        private void LoadSettings()
        {
            ClientLogger.Debug(string.Format("Открываем настройки документа [{0}]", Text));
            // The || chain stops at the first failing step, and any failure closes the form. The
            // tree and combo are therefore set up only after both the settings and the users have
            // loaded.
            if (CommonUtils.ShowErrMsg(m_settings.LoadFromWebService(), "Ошибка получения настроек документа. ") ||
                CommonUtils.ShowErrMsg(m_users.LoadUsers(m_settings.UseSelectsAsUsers), "Ошибка получения списка пользователей. ") ||
                !m_settings.RenderData(m_tree))
            {
                Close();
                return;
            }
            Text = string.Format("Настройки: {0}", m_settings.DocumentName);
            m_users.Init(m_usersCombo);
            m_users.SelectCurrentUser();
            // Only an administrator can switch users; other users stay on the user that
            // SelectCurrentUser picks.
            m_usersCombo.Enabled = m_settings.IsAdminCurrentUser;
            m_tree.ActiveNode = m_tree.Nodes[0];
        }

        /// <summary>Загружает свойства узла дерева для выбранного пользователя</summary>
        public void LoadProperties()
        {
            m_propList.Items.Clear();
            // The empty list is kept when no node is active, the node's Tag is not a DocSetting,
            // the users are not loaded, or loading returns null on error.
            m_properties = new List<IDocumentProperty>();
            var setting = m_tree.ActiveNode != null ? m_tree.ActiveNode.Tag as DocSetting : null;
            if (setting != null && m_users.Loaded)
                m_properties = setting.LoadProperties(m_users) ?? m_properties;
            foreach (IDocumentProperty prop in m_properties)
                m_propList.Items.Add(new ListViewItem(new[] { prop.PropertyDescription[0], prop.DisplayValue, prop.IsUserProperty ? "Да" : "" }) { Tag = prop });
            // Selecting the first item refreshes the buttons through SelectedIndexChanged; the
            // explicit UpdateButtons call covers the empty list.
            if (m_propList.Items.Count > 0) m_propList.Items[0].Selected = true;
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            IDocumentProperty prop = SelectedProperty;
            m_editButton.Enabled = prop != null;
            // Reset is offered only for a user-specific value. Reset for all also needs the
            // property to allow it and the current user to be an administrator.
            m_resetButton.Enabled = prop != null && prop.IsUserProperty;
            m_resetAllButton.Enabled = prop != null && prop.AllowResetAll && m_settings.IsAdminCurrentUser;
            // Index 6 of the description is shown as the hint.
            m_hint.Text = prop != null ? prop.PropertyDescription[6] : "";
        }

        private void EditProperty()
        {
            IDocumentProperty prop = SelectedProperty;
            if (prop == null) return;
            prop.ShowEditForm();
            // The list is reloaded only when the edit reports a change, so a cancelled dialog
            // keeps the current list and selection.
            if (prop.PropertyChanged) LoadProperties();
        }

        private void ResetProperty(bool all)
        {
            IDocumentProperty prop = SelectedProperty;
            // Nothing happens unless a property is selected and the user answers Yes.
            if (prop == null || MessageBox.Show(all ? "Сбросить значение у всех пользователей?" : "Сбросить значение пользователя на общее?",
                                                "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            ServerResult res = all ? prop.ResetAll() : prop.ResetUserProperty();
            // The list is reloaded only when the reset succeeded; on failure the message is shown
            // and the list is left as it is.
            if (!CommonUtils.ShowErrMsg(res, "Ошибка сброса значения. "))
                LoadProperties();
        }
    }
}
