/*
 * Shows one document in a form. The document draws its fields and tables into a scrolling panel,
 * and a toolbar loaded from the server for the document's kind is built into an Infragistics
 * toolbars manager. Values are fetched on Load only for an existing document opened by link; a
 * ready-made document passed in is drawn as it is. A toolbar click takes the root tool's call
 * string and runs it as a plugin through Utils.ExecutePlugin. ArgResolver supplies named arguments
 * such as the document, the active coordinate or this form, and the title is refreshed afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Service;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Форма документа: поля и таблицы документа (DocumentView), панель инструментов формы с сервера
    /// (GET_DOC_MENU, место edit); инструменты — плагины с аргументами DOCUMENT, CUR_COORD, CUR_CONTROL, ARGS, FORM...
    /// </summary>
    public class FormDocument : BaseMDIChildForm
    {
        #region Поля

        private readonly Document m_document;
        private readonly bool m_loadValues;
        private readonly Panel m_panel = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        private readonly UltraToolbarsManager m_toolbarsManager = new UltraToolbarsManager();

        #endregion

        #region Конструкторы

        /// <summary>
        /// Документ link вида schema ("0" — новый, отрицательный — локальный)
        /// </summary>
        public FormDocument(IDocumentSchema schema, string link, IDocumentList list)
            : this(new Document(schema, link, list), false)
        {
            // Set after the chained constructor. A new document (link "0") skips the server load
            // in FormDocument_Load, and the ready-document constructor leaves the flag false.
            m_loadValues = link != "0";
        }

        /// <summary>
        /// Новый документ
        /// </summary>
        public FormDocument(DocumentSchema schema, IDocumentList list) : this(schema, "0", list)
        {
        }

        /// <summary>
        /// Готовый документ (копия, первоисточник, документ-диалог); modal — для ShowDialog
        /// </summary>
        public FormDocument(Document document, bool modal) : base(!modal)
        {
            // The base flag is !modal, so a form meant for ShowDialog is not attached to the MDI
            // container.
            m_document = document;
            Size = new Size(760, 560);
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(m_panel);
            // The toolbars dock inside this form, around the panel.
            m_toolbarsManager.DockWithinContainer = this;
            m_toolbarsManager.ToolClick += toolbarsManager_ToolClick;
            Load += FormDocument_Load;
        }

        #endregion

        /// <summary>
        /// Открыть документ link вида code (схема загружается)
        /// </summary>
        public static void ShowDocument(string code, string link)
        {
            var schema = new DocumentSchema(code);
            ObjectManager manager = ObjectManager.PrepareManager(schema);
            // If no manager can be prepared or Load returns null, the schema error is shown and no
            // form opens.
            if (manager == null || manager.Load() == null)
            {
                CommonUtils.ShowErrMsg(schema, "Ошибка загрузки схемы документа");
                return;
            }
            new FormDocument(schema, link, null).Show();
        }

        public Document Document
        {
            get { return m_document; }
        }

        #region Загрузка

        private void FormDocument_Load(object sender, EventArgs e)
        {
            ClientLogger.Debug(string.Format("Открытие документа [{0}, {1}]", m_document.Schema.ObjectCode, m_document.Link));
            if (m_loadValues)
            {
                ObjectManager manager = ObjectManager.PrepareManager(m_document);
                if (manager == null || manager.Load() == null)
                {
                    CommonUtils.ShowErrMsg(m_document, "Ошибка загрузки документа");
                    // The close is queued with BeginInvoke, so it runs after the Load handler
                    // returns rather than inside it.
                    BeginInvoke(new MethodInvoker(Close));
                    return;
                }
            }
            UpdateTitle();
            // Runs only after any server values have been loaded above. Init, Draw and
            // FillDocument keep this order.
            m_document.Init();
            m_document.Draw(m_panel, false);
            m_document.FillDocument();

            ToolBarManager toolbar = ToolBarManager.PrepareToolBarManager(m_document.Schema.ObjectCode, true, "");
            ObjectManager toolbarLoader = ObjectManager.PrepareManager(toolbar);
            if (toolbarLoader != null && toolbarLoader.Load() != null)
            {
                var schema = m_document.Schema as DocumentSchema;
                // The schema's ObjectAcess is passed to the toolbar. When Schema is not a
                // DocumentSchema, a fixed 63 is passed instead.
                toolbar.BuildToolBar(m_toolbarsManager, schema != null ? schema.ObjectAcess : 63);
            }
            else
                CommonUtils.ShowErrMsg(toolbar, "Ошибка загрузки панели инструментов документа");
        }

        private void UpdateTitle()
        {
            // A server document shows its name and number, for example "Name № 12". A local one
            // (link starting with "-") adds " (локальный)", and anything else is labelled new.
            Text = m_document.IsServerDocument || m_document.Link.StartsWith("-")
                       ? string.Format("{0} № {1}{2}", m_document.Schema.ObjectName, m_document.Number, m_document.IsServerDocument ? "" : " (локальный)")
                       : string.Format("{0} (новый)", m_document.Schema.ObjectName);
        }

        #endregion

        #region Инструменты

        private void toolbarsManager_ToolClick(object sender, ToolClickEventArgs e)
        {
            // строка вызова — у корневого инструмента, как в журнале (FormDocList)
            object tag = m_toolbarsManager.Tools[e.Tool.Key].Tag;
            // The call string is read by key from the manager's Tools collection, that is, from
            // the root tool rather than the clicked instance. An empty one is logged and reported,
            // and no plugin runs.
            if (Misc.IsStringEmpty(tag))
            {
                ClientLogger.Error(string.Format("Ошибка вызова модуля, у кнопки [{0}] нет строки вызова.", e.Tool.Key));
                MessageBox.Show("Ошибка вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            ExecutePlugin(tag.ToString(), e.Tool.Key);
        }

        /// <summary>
        /// Вызов плагина с аргументами формы
        /// </summary>
        public object ExecutePlugin(string pluginCallString, string pressedToolKey)
        {
            object result = Utils.ExecutePlugin(pluginCallString, pressedToolKey, ArgResolver);
            // The plugin may have closed the form, so the title is refreshed only while the form
            // is not disposed. The plugin's return value is passed through.
            if (!IsDisposed)
                UpdateTitle();
            return result;
        }

        public object ArgResolver(string arg, string pressedToolKey, string[] args)
        {
            // Names not listed give null. ARGS returns the args array as received from the caller.
            switch (arg)
            {
                case "DOCUMENT"   : return m_document;
                case "CUR_COORD"  : return m_document.GetActiveCoord();
                case "CUR_CONTROL": return GetFocusedControl(this);
                case "ARGS"       : return args;
                case "FORM"       : return this;
                case "LINK"       : return m_document.Link;
                case "CODE"       : return m_document.Schema.ObjectCode;
                case "DOC_SCHEMA" : return m_document.Schema;
                case "DOC_LIST"   : return m_document.Owner;
                case "TOOL_CODE"  : return pressedToolKey;
            }
            return null;
        }

        private static Control GetFocusedControl(ContainerControl container)
        {
            Control control = container.ActiveControl;
            // Descends through nested container controls, such as a user control, to the innermost
            // active control. It returns null when the form has no active control.
            while (control is ContainerControl && ((ContainerControl)control).ActiveControl != null)
                control = ((ContainerControl)control).ActiveControl;
            return control;
        }

        #endregion
    }
}
