/*
 * Shows a journal of documents in a grid and routes toolbar clicks to plugins. Loading runs as a
 * chain of three async stages: the toolbar description, then the document schema, then the
 * document list. Each stage is started from the previous stage's Loaded callback, and each shows
 * progress in the status bar until it finishes. Once the list is drawn, its refresh events toggle
 * progress and re-attach the row-added handler, and the status panel shows the row count. Public
 * methods called from plugins run slow work on background workers through Utils.StartToWork, and
 * ArgResolver hands plugins the form's state by keyword.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.Classes;
using Infragistics.Win.UltraWinGrid;
using ColumnStyle = Infragistics.Win.UltraWinGrid.ColumnStyle;
using Infragistics.Win.UltraWinStatusBar;
using LanvoNo.SmartBudget.Interfaces;
using Infragistics.Win.UltraWinToolbars;
using LanvoNo.SmartBudget.Service;
using KSCommon.Services;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Клас для работы с журналом документов
    /// </summary>
    public partial class FormDocList : BaseMDIChildForm
    {
        #region Переменные класса
        /// <summary>
        /// Object code of the journal. It is passed to the toolbar manager, used to build a schema
        /// when none was supplied, and used as the key for saved window bounds.
        /// </summary>
        private readonly string m_objectCode;
        /// <summary>
        /// Navigator link of the list. With the array constructor it is the first element of the
        /// given links.
        /// </summary>
        private readonly string m_link;
        /// <summary>
        /// Links of primary documents, empty unless the array constructor is used. With more than
        /// one link, SchemaLoadComplete disables most toolbar buttons, and the list is built from
        /// all of these links when the schema is a PrimaryDocumentSchema.
        /// </summary>
        private readonly string[] m_primaryLinks = { };
        /// <summary>
        /// Set on FormClosing so that async completions arriving later (list load, server delete)
        /// skip work on a closed form.
        /// </summary>
        private bool m_hasClosed;
        /// <summary>
        /// Carries the linkPrevDocument flag from a public copy call into the background handler or
        /// the draft chain, because those callbacks receive only the link.
        /// </summary>
        private bool m_linkPrevDocument;
        /// <summary>
        /// Stays null with the first constructor until ToolbarLoadComplete creates it from
        /// m_objectCode.
        /// </summary>
        private IDocumentSchema m_schema;
        private StatusBarManager m_statusManager;
        private ToolBarManager m_toolbarManager;
        private DocumentList m_docList;
        /// <summary>
        /// Queue for the draft-copy chain. CopyToDraftCompleted removes links from the front one at
        /// a time.
        /// </summary>
        private List<string> m_linksToCopy;
        #endregion
        #region Конструкторы
        /// <summary>
        /// The schema is left null here and is built from the object code after the toolbar loads.
        /// LoadBounds restores the window geometry that SaveBounds stores under the same code on
        /// closing.
        /// </summary>
        public FormDocList(string objectCode, string link)
        {
            InitializeComponent();
            m_objectCode = objectCode;
            m_link = link;

            LoadBounds(objectCode);
        }

        /// <summary>
        /// The given schema is kept and is still loaded through ObjectManager in
        /// ToolbarLoadComplete. It must be a DocumentSchema, because SchemaLoadComplete casts it to
        /// one.
        /// </summary>
        public FormDocList(IDocumentSchema schema, string link)
        {
            InitializeComponent();

            m_schema = schema;
            m_objectCode = schema.ObjectCode;
            m_link = link;

            LoadBounds(schema.ObjectCode);
        }

        /// <summary>
        /// links[0] becomes the navigator link, so a null or empty array throws here.
        /// </summary>
        public FormDocList(IDocumentSchema schema, string[] links)
        {
            InitializeComponent();

            m_objectCode = schema.ObjectCode;
            m_schema = schema;
            m_link = links[0];
            m_primaryLinks = links;
            
            LoadBounds(m_objectCode);
        }

        #endregion
        #region Обработчики событий
        /// <summary>
        /// First stage of the load chain. If PrepareManager returns null the chain stops here,
        /// before the status text or progress is set.
        /// </summary>
        private void FormDocList_Load(object sender, EventArgs e)
        {
            GridUtilities.LocalizeUltraGridStrings();

            m_statusManager = new StatusBarManager(statusBar, null);

            // The toolbar manager is loaded now, but it builds the visible toolbar only in
            // SchemaLoadComplete, once access rights are known.
            m_toolbarManager = ToolBarManager.PrepareToolBarManager(m_objectCode, false, m_link);

            ObjectManager oMan = ObjectManager.PrepareManager(m_toolbarManager);
            if (oMan == null)
                return;

            // The handler is attached before LoadAsync so the completion cannot be missed.
            oMan.Loaded += ToolbarLoadComplete;
            oMan.LoadAsync();

            statusBar.Panels["status"].Text = "Нет документов";

            // Progress stays visible until ToolbarLoadComplete hides it.
            m_statusManager.ShowProgress = true;
            m_statusManager.StartProgress("Загрузка панели инструментов", true, true);
        }

        /// <summary>
        /// Second stage. The toolbar load result is not read; this stage only loads the schema,
        /// creating it from the object code if no constructor supplied one.
        /// </summary>
        private void ToolbarLoadComplete(object managedObject, object data)
        {
            m_statusManager.ShowProgress = false;

            if (m_schema == null)
                m_schema = new DocumentSchema(m_objectCode);

            ObjectManager oMan = ObjectManager.PrepareManager(m_schema as ILoadResult);
            if (oMan == null)
                return;

            oMan.Loaded += SchemaLoadComplete;
            oMan.LoadAsync();

            m_statusManager.ShowProgress = true;
            m_statusManager.StartProgress("Загрузка схемы документа", true, true);
        }

        /// <summary>
        /// Third stage. A null schema ends the chain silently. The cast requires a concrete
        /// DocumentSchema and throws otherwise.
        /// </summary>
        private void SchemaLoadComplete(object managedObject, object data)
        {
            m_statusManager.ShowProgress = false;

            if (managedObject == null)
                return;

            DocumentSchema schema = (DocumentSchema)managedObject;
            Text = schema.ObjectName;

            // The toolbar is built only now because it needs the schema's access rights.
            m_toolbarManager.BuildToolBar(toolbarsManager, schema.ObjectAcess);

            // With several primary links, every tool on the first toolbar is disabled, and then
            // only the listed keys are re-enabled, each with the BUTTON_ prefix (for example
            // REFRESH gives BUTTON_REFRESH). The IndexOf check skips keys the toolbar lacks, so
            // the indexer is never called with a missing key.
            if (m_primaryLinks != null && m_primaryLinks.Length > 1)
            {
                foreach (ToolBase tool in toolbarsManager.Toolbars[0].Tools)
                    tool.SharedProps.Enabled = false;
                
                string[] toolKeys = new[] { "GALKA", "UNMARK", "SCAN", "REFRESH", "EDS" };
                     foreach (string s in toolKeys)
                {
                    string menuKey = "BUTTON_" + s;
                    if (toolbarsManager.Tools.IndexOf(menuKey)<0)
                        continue;
                    toolbarsManager.Tools[menuKey].SharedProps.Enabled = true;
                }
            }
            // A primary schema gets a list over all primary links. Any other schema gets a list
            // for the single navigator link.
            if (schema is PrimaryDocumentSchema)
                m_docList = new PrimaryDocumentList((PrimaryDocumentSchema)schema, m_primaryLinks);
            else
                m_docList = new DocumentList(schema, m_link);

            ObjectManager oMan = ObjectManager.PrepareManager(m_docList);
            if (oMan == null)
                return;

            oMan.Loaded += ListLoadComplete;
            oMan.LoadAsync();

            m_statusManager.ShowProgress = true;
            m_statusManager.StartProgress("Загрузка списка документов", true, true);
        }

        /// <summary>
        /// Final stage. It binds the loaded list to the grid and subscribes to its events.
        /// </summary>
        private void ListLoadComplete(object managedObject, object data)
        {
            if (m_hasClosed)
                return;

            m_statusManager.ShowProgress = false;

            // ShowErrMsg returns true when it has shown an error, and then nothing is drawn.
            if (CommonUtils.ShowErrMsg(managedObject as ILoadResult, "Ошибка загрузки списка документов"))
                return;

            SetStatusIcon(m_docList.IsFromService);
            // Each -= before += ensures a repeated call does not attach the same handler twice.
            m_docList.BeforeRefresh -= DocList_OnBeforeRefresh;
            m_docList.BeforeRefresh += DocList_OnBeforeRefresh;
            m_docList.AfterRefresh -= DocList_OnAfterRefresh;
            m_docList.AfterRefresh += DocList_OnAfterRefresh;
            // Draw fills the grid, so it must run before UpdateDocumentsString for the count to
            // match the rows.
            m_docList.Draw(documentListGrid);
            documentListGrid.DoubleClickRow -= grid_OnDoubleClickRow;
            documentListGrid.DoubleClickRow += grid_OnDoubleClickRow;

            m_docList.AfterAddRow -= docList_AfterAddRow;
            m_docList.AfterAddRow += docList_AfterAddRow;

            UpdateDocumentsString();
        }

        /// <summary>
        /// A double click runs the same plugin as the edit button, with its arguments supplied by
        /// ArgResolver.
        /// </summary>
        private void grid_OnDoubleClickRow(object sender, DoubleClickRowEventArgs e)
        {
            Utils.ExecutePlugin(toolbarsManager, "BUTTON_EDIT", ArgResolver);
        }

        /// <summary>
        /// Recounts the rows after each row is added to the list.
        /// </summary>
        private bool docList_AfterAddRow(IDataCoordinates coord, object value)
        {
            UpdateDocumentsString();

            return true;
        }


        /// <summary>
        /// Detaches AfterAddRow for the duration of a refresh, so the count is not recomputed once
        /// per reloaded row. DocList_OnAfterRefresh attaches it again.
        /// </summary>
        private void DocList_OnBeforeRefresh(object sender, EventArgs e)
        {
            m_statusManager.StartProgress("Обновление списка документов", true, true);
            m_statusManager.ShowProgress = true;
            m_docList.AfterAddRow -= docList_AfterAddRow;
        }


        /// <summary>
        /// BeginInvoke posts the count update to the UI message queue, so it runs after this
        /// handler returns rather than inside it.
        /// </summary>
        private void DocList_OnAfterRefresh(object sender, EventArgs e)
        {
            m_statusManager.ShowProgress = false;
            SetStatusIcon(m_docList.IsFromService);
            m_docList.AfterAddRow += docList_AfterAddRow;
            BeginInvoke(new MethodInvoker(UpdateDocumentsString));
        }


        /// <summary>
        /// The flag is set first so that callbacks arriving after this point see it.
        /// </summary>
        private void FormDocList_FormClosing(Object sender, FormClosingEventArgs e)
        {
            m_hasClosed = true;
            SaveBounds( m_objectCode );
        }


        /// <summary>
        /// A tool's Tag holds the plugin call string. When the clicked tool instance has its own
        /// Tag, that text replaces the tool key passed to the plugin as TOOL_CODE.
        /// </summary>
        private void toolbarsManager_ToolClick(object sender, ToolClickEventArgs e)
        {
            UltraToolbarsManager manTool = sender as UltraToolbarsManager;

            // Проверка на инициализированность pressedTool
            if ((manTool == null) || WelraLor.Misc.IsStringEmpty(e.Tool.Key))
            {
                MessageBox.Show("Ошибка вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                ClientLogger.Error("Ошибка вызова модуля, в кнопке не прописан код.");
                return;
            }

            // The Tag with the call string is read from the manager's Tools collection, looked up
            // by the clicked key.
            ToolBase tool = manTool.Tools[e.Tool.Key];
            if (tool == null)
            {
                MessageBox.Show("Ошибка вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                ClientLogger.Error(String.Format("Ошибка вызова модуля, не найдена кнопка. [{0}]", e.Tool.Key));
                return;
            }

            // Проверка на наличие Tag
            object tag = tool.Tag;
            if (WelraLor.Misc.IsStringEmpty(tag))
            {
                ClientLogger.Debug("Не вызываем плагин, строка вызова плагина пуста.");
                MessageBox.Show("Ошибка вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Вызовем плагин для работы с этим окном
            string call = tag.ToString();
            // The generic settings call is replaced by the document-settings call for this form.
            if (call == "SmartBudget.Settings")
                call = "SmartBudget.ShowDocumentSettings";

            string pressedToolKey = e.Tool.Key;
            if (!WelraLor.Misc.IsStringEmpty(e.Tool.Tag))
                pressedToolKey = e.Tool.Tag.ToString();

            ExecutePlugin(call, pressedToolKey);

            // The count is refreshed after the plugin returns, in case the plugin changed rows
            // while it ran.
            UpdateDocumentsString();
        }

        private void ExecutePlugin(string pluginCallString, string pressedToolKey)
        {
            Utils.ExecutePlugin(pluginCallString, pressedToolKey, ArgResolver);
        }


        /// <summary>
        /// Maps keywords from a plugin call string to values from this form, and returns null for
        /// unknown keywords. ACTIVE_LINKS gives the links of checked rows, or the active row's link
        /// when no row is checked.
        /// </summary>
        private object ArgResolver(string arg, string pressedToolKey, string[] args)
        {
            switch (arg)
            {
                case "NAVIGATOR"      : return m_link;
                case "LINK"           : return GetActiveLink();
                case "LINKS"          : return GetSelectedLinks();
                case "ACTIVE_LINKS" :
                    object links = GetSelectedLinks();
                    return !WelraLor.Misc.IsStringEmpty(links) ? links : GetActiveLink();
                case "CODE"           : return m_objectCode;
                case "FORM"           : return this;
                case "DOC_SCHEMA"     : return m_docList.Schema;
                case "GRID"           : return documentListGrid;
                case "DOC_LIST"       : return m_docList;
                case "TOOL_CODE"      : return pressedToolKey;
                case "ARGS"           : return args;
            }

            return null;
        }

        /// <summary>
        /// Выведет кол-во документов
        /// </summary>
        private void UpdateDocumentsString()
        {
            // Checks IsDisposed because this runs from posted and async callbacks that can arrive
            // after the form closes.
            if (documentListGrid.IsDisposed || documentListGrid.Rows.Count == 0)
            {
                if (!statusBar.IsDisposed)
                    statusBar.Panels["status"].Text = "Нет документов";
                return;
            }

            statusBar.Panels["status"].Text = string.Format("Всего документов: {0}", documentListGrid.Rows.Count);
        }

        /// <summary>
        /// Получение link активной строки грида
        /// </summary>
        private string GetActiveLink()
        {
            // With no active row, plugins asking for LINK get an empty string.
            if (documentListGrid.ActiveRow == null)
                return "";

            // ListIndex is the row's position in the bound list, not its visible position, so
            // sorting or grouping does not change which link is returned.
            return m_docList.GetRowLink(documentListGrid.ActiveRow.ListIndex);
        }

        /// <summary>
        /// A row counts as checked when its checked cell text is 1 or true in any letter case. The
        /// result is comma-separated: checked rows with links 12 and 15 give 12,15, and no checked
        /// rows give an empty string. The grid must have a checked column.
        /// </summary>
        private string GetSelectedLinks()
        {
            string links = "";

            foreach (UltraGridRow row in documentListGrid.Rows)
            {
                if (row.Cells["checked"].Text.Equals("1") || row.Cells["checked"].Text.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                    links += m_docList.GetRowLink(row.ListIndex) + ",";
            }

            return links.Trim(',');
        }

        /// <summary>
        /// Only the DOCUMENTS_GOS_NEED object is restricted, and every other object is allowed at
        /// once. For it, a fresh list is loaded synchronously on the UI thread, and copying is
        /// refused with a warning when HasLinkClass finds the link. A null manager or a failed load
        /// also refuses, but without a message.
        /// </summary>
        private bool CopyLinkedAllowed(string link)
        {
            if (!m_docList.Schema.ObjectCode.Equals("DOCUMENTS_GOS_NEED", StringComparison.InvariantCultureIgnoreCase))
                return true;

            DocumentList docs = new DocumentList(m_schema, m_docList.Link);
            ObjectManager oMan = ObjectManager.PrepareManager(docs);
            if (oMan == null)
                return false;
            if (oMan.Load() == null)
                return false;

            if (!docs.HasLinkClass(link))
                return true;

            MessageBox.Show("Данный документ уже имеет последующий документ! Копирование не выполнено!",
                    "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            return false;
        }

        /// <summary>
        /// Progress starts before the check and is hidden again when the copy is refused. Otherwise
        /// the link is passed to the background worker as its argument.
        /// </summary>
        public void CopyDocumentAsync(string link, bool linkPrevDocument)
        {
            m_statusManager.ShowProgress = true;
            m_statusManager.StartProgress("Копирование документа", true, true);

            m_linkPrevDocument = linkPrevDocument;
            if (linkPrevDocument && !CopyLinkedAllowed(link))
            {
                m_statusManager.ShowProgress = false;
                return;
            }

            Utils.StartToWork(CopyDocumentWorkHandler, CopyDocumentCompleteHandler, link);
        }

        /// <summary>
        /// Асинхронное копирование документа.
        /// </summary>
        private void CopyDocumentWorkHandler(object sender, DoWorkEventArgs e)
        {
            // Exceptions are turned into an error result, so the completion handler always gets a
            // ServerResult to check.
            try
            {
                Document result = m_docList.CopyDocument(e.Argument as string, m_linkPrevDocument);
                // The success flag passed to GetResultObject is true only when the copy returned a
                // document.
                e.Result = ServiceWrapper.GetResultObject(result, result != null);
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка копирования документа.", ex);
                e.Result = ServiceWrapper.GetResultObject(null, ex);
            }
        }

        /// <summary>
        /// On success the copied document opens in a new FormDocument window.
        /// </summary>
        private void CopyDocumentCompleteHandler(object sender, RunWorkerCompletedEventArgs e)
        {
            m_statusManager.ShowProgress = false;
            ServerResult result = e.Result as ServerResult;
            if (CommonUtils.ShowErrMsg(result, "Ошибка копирования документа"))
            {
                return;
            }

            FormDocument f = new FormDocument(((ServerQueryResult)result).D as Document, false);
            f.Show();
        }

        /// <summary>
        /// Обновить список документов из кеша (если кэширован)
        /// </summary>
        public void LoadDocumentListFromCache()
        {
            // Does nothing when the list has no cached data.
            if(!ObjectManager.IsCached(m_docList)) return;

            m_docList.RefreshAsync( false );
        }


        /// <summary>
        /// Обновить список документов с сервера (не смотря на кэширование)
        /// </summary>
        public void LoadDocumentListFromServer()
        {
            // Called after a successful server delete so that the removed rows disappear.
            m_docList.RefreshAsync( true );
        }


        /// <summary>
        /// Удаление документов из списка
        /// </summary>
        public void DeleteDocuments(string[] links)
        {
            // Both a null array and an empty array throw ArgumentNullException.
            if ((links == null) || (links.Length == 0))
                throw new ArgumentNullException("links", "Для удаления передан не инициализированный список линков документов");
    
             // Подтверждаем удаление
            string qMes;
            // Chooses the Russian plural form from the count. A last digit of 1 uses the singular,
            // 2 to 4 use the second form, and anything else uses the third. Counts ending in 11 to
            // 14 are forced to the third form. For example 1 and 21 take case 1, 3 takes case 3,
            // and 12 and 25 take the default.
            int pluralForm = links.Length % 10;
            if ((links.Length % 100 >= 11) && (links.Length % 100 <= 14))
                pluralForm = 5;
            switch (pluralForm)
            {
                case 1:            
                    qMes = String.Format("Выбран {0} документ для удаления", links.Length);
                    break;                   
                case 2:             
                case 3:             
                case 4:             
                    qMes = String.Format("Выбрано {0} документа для удаления", links.Length);
                    break;
                default:
                    qMes = String.Format("Выбрано {0} документов для удаления", links.Length);
                    break;
            }
            
            if (MessageBox.Show(String.Format("{0}. Продолжить?", qMes),
                    "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            
            // Проверим если локальные документы ушли на сервер - то бьем наши списки 
            bool localDocumentsFound = CommonUtils.HasLocalDocuments(m_docList.Schema, links);
            // Server links are what Utils.FilterNegativeLinks keeps, while local documents are
            // detected separately by CommonUtils.HasLocalDocuments.
            string[] serverLinks = Utils.FilterNegativeLinks( links );
            bool serverDocumentsFound = (serverLinks != null) && (serverLinks.Length > 0);

            DeleteDocumentsAction deleteAction = DeleteDocumentsAction.None;

            // With both kinds present, the user picks the action in a dialog. With one kind, the
            // action is chosen directly. With neither, the action stays None and the method
            // returns.
            if (localDocumentsFound && serverDocumentsFound)
            {
                FormDeleteDocumentsDialog deleteForm = new FormDeleteDocumentsDialog();
                deleteForm.ShowDialog();
                deleteAction = deleteForm.DeleteAction;
            }
            else
            {
                if (localDocumentsFound)
                    deleteAction = DeleteDocumentsAction.LocalOnly;

                if (serverDocumentsFound)
                    deleteAction = DeleteDocumentsAction.ServerOnly;
            }

            if (deleteAction == DeleteDocumentsAction.None)
                return;

            // Matching rows are made read-only and unchecked before deletion starts. The schema's
            // CloseCode column is the column holding the links.
            BlockRowsByLinks(documentListGrid, m_docList.Schema.CloseCode, links);

            // For ServerOnly no local step runs, so notDeletedLinks stays the full list and every
            // link goes to the server. For LocalOnly and All, only the links the local step could
            // not delete remain.
            string[] notDeletedLinks = links;
            bool refreshAfterLocalDelete = false;
            if ((deleteAction == DeleteDocumentsAction.LocalOnly) || (deleteAction == DeleteDocumentsAction.All))
            {
                m_docList.DeleteLocalDocuments(links, out notDeletedLinks, out refreshAfterLocalDelete);
            }

            // Stops when nothing is left or only local deletion was requested. It refreshes from
            // cache only when the local step asks for it.
            if ((notDeletedLinks.Length == 0) || (deleteAction == DeleteDocumentsAction.LocalOnly))
            {
                ClientLogger.Debug("Документы с сервера не удаляем");
                if (refreshAfterLocalDelete)
                    m_docList.RefreshAsync(false);
                return;
            }

            m_statusManager.ShowProgress = true;
            // Запускаем процедуру удаления в отдельном потоке
            Utils.StartToWork(DeleteDocumentsDoWork, DeleteDocumentsComplete, notDeletedLinks);
            m_statusManager.StartProgress("Удаляем документ с сервера", true, true);
        }

        /// <summary>
        /// Exceptions are turned into an error result for DeleteDocumentsComplete.
        /// </summary>
        private void DeleteDocumentsDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                e.Result = m_docList.DeleteDocumentsFromServer(e.Argument as string[]);
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка удаления документов с сервера.", ex);
                e.Result = ServiceWrapper.GetResultObject(null, ex);
            }
        }
        
        private void DeleteDocumentsComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            m_statusManager.ShowProgress = false;
            ServerResult result = e.Result as ServerResult;
            // A text report from the server is shown in a FormPrint dialog, and a result that is
            // not a query result gives no report.
            string res = (result is ServerQueryResult) ? (result as ServerQueryResult).D as string : "";

            //Если есть результаты с сервера - представляем
            if (!WelraLor.Misc.IsStringEmpty(res))
            {
                ClientLogger.Debug("Выводим отчет о результатах удаления документов с сервера");
                FormPrint fPrint = new FormPrint(res) {Text = "Отчет"};
                fPrint.ShowDialog();
            }

            // Если результат CommonUtils.ShowErrmsg покажет ошибку - перезагрузим список из кеша
            if (((result != null) && (!result.S) && ((!WelraLor.Misc.IsStringEmpty(res)) || WelraLor.Misc.IsStringEmpty(result.L)))
                  || CommonUtils.ShowErrMsg(result, "Ошибка удаления. "))
            {
                LoadDocumentListFromCache();
                return;
            }

            // Если ошибок нет - перезагрузим список документов (если родительская форма еще не закрыта)
            if (!m_hasClosed)
            {
                ClientLogger.Debug( "Обновляем список документов с сервера после удаления" );
                LoadDocumentListFromServer();
            }
        }


        
        /// <summary>
        /// Link values are compared as strings through ToString. Each link matches at most one row
        /// because it is removed from the pending list once found, and the scan stops as soon as
        /// the list is empty. A null grid, column name or array throws, and an empty array returns
        /// no rows.
        /// </summary>
        private static UltraGridRow[] GetRowsByLinks(UltraGridBase grid, string linkColumn, string[] links)
        {
            if (grid == null)
                throw new ArgumentNullException("grid", "Передан не инициализированный параметр grid");
            if (WelraLor.Misc.IsStringEmpty(linkColumn))
                throw new ArgumentNullException("linkColumn", "Передан не инициализированный параметр linkColumn");
            if (links == null)
                throw new ArgumentNullException("links", "Передан не инициализированный параметр links");

            List<UltraGridRow> result = new List<UltraGridRow>();

            // Если links пусты - выходим
            if (links.Length == 0)
                return result.ToArray();

            // Общий список линков 
            List<string> pressedLinkList = new List<string>();
            pressedLinkList.AddRange(links);

            foreach (UltraGridRow row in grid.Rows)
            {
                string gridLink = row.Cells[linkColumn].Value.ToString();
                if (pressedLinkList.IndexOf(gridLink) >= 0)
                {
                    result.Add(row);
                    pressedLinkList.Remove(gridLink);
                }

                if (pressedLinkList.Count == 0)
                    break;
            }

            return result.ToArray();
        }


        /// <summary>
        /// Locks each matched row against editing and clears its checked cell when the first band
        /// has that column. Update commits the cell change to the data source.
        /// </summary>
        private static void BlockRowsByLinks(UltraGridBase grid, string linkColumn, string[] links)
        {
             // Получим выделенные строки
            UltraGridRow[] rows = GetRowsByLinks( grid, linkColumn, links );
            if ((rows == null) || (rows.Length == 0))
                return;

            UltraGridColumn checkedColumn = null;
            if (grid.DisplayLayout.Bands[0].Columns.IndexOf("checked") >= 0)
                checkedColumn = grid.DisplayLayout.Bands[0].Columns["checked"];
            
            foreach (UltraGridRow row in rows)
            {
                row.Activation = Activation.NoEdit;

                if (checkedColumn != null)
                    row.Cells[checkedColumn].Value = false;
                row.Update();
            }
        }

        #region Экспорт в Excel
        /// <summary>
        /// Можно экспортировать только выделенную строку
        /// </summary>
        public bool PrintLinesToExcel(string[] links)
        {
            // Returns false for null or empty links or when any exception occurs, and true once
            // the file has been written and opened. The sheet has the schema name in row 0 and
            // column headers in row 3, with data starting in row 4.
            if (links == null || links.Length == 0)
                return false;
            try
            {
                var wb = new Infragistics.Excel.Workbook();
                var ws = wb.Worksheets.Add("Лист");
                int curCol = 0;
                ws.Rows[0].Cells[0].CellFormat.Font.Bold = Infragistics.Excel.ExcelDefaultableBoolean.True;
                ws.Rows[0].Cells[0].CellFormat.Font.Height = 200;
                ws.Rows[0].Cells[0].Value = m_docList.Schema.ObjectName;

                UltraGridColumn col = null;
                // Visible columns are walked in display order, and checkbox and hidden columns are
                // skipped without using an output column.
                if (documentListGrid.DisplayLayout.Bands[0].Columns.Count > 0)
                    col = documentListGrid.DisplayLayout.Bands[0].Columns[0].GetRelatedVisibleColumn(VisibleRelation.First);
                while (col != null)
                {
                    if (col.Style == ColumnStyle.CheckBox || col.Hidden)
                    {
                        col = col.GetRelatedVisibleColumn(VisibleRelation.Next);
                        continue;
                    }
                    const int rowCap = 3;
                    //вывод названия столбца
                    ws.Rows[rowCap].Cells[curCol].CellFormat.BottomBorderStyle
                            = Infragistics.Excel.CellBorderLineStyle.Thin;
                    ws.Rows[rowCap].Cells[curCol].CellFormat.LeftBorderStyle
                        = Infragistics.Excel.CellBorderLineStyle.Thin;
                    ws.Rows[rowCap].Cells[curCol].CellFormat.RightBorderStyle
                        = Infragistics.Excel.CellBorderLineStyle.Thin;
                    ws.Rows[rowCap].Cells[curCol].CellFormat.TopBorderStyle
                        = Infragistics.Excel.CellBorderLineStyle.Thin;
                    ws.Rows[rowCap].Cells[curCol].CellFormat.FillPattern
                        = Infragistics.Excel.FillPatternStyle.Solid;
                    ws.Rows[rowCap].Cells[curCol].CellFormat.FillPatternForegroundColor
                        = System.Drawing.Color.LightGray;
                    ws.Rows[rowCap].Cells[curCol].Value = col.Header.Caption;
                    int cellWidth = col.Header.Caption.Length;
                    //вывод данных столбца
                    int curRow = rowCap + 1;
                    foreach (UltraGridRow row in documentListGrid.Rows)
                    {
                        // Only rows whose CloseCode cell text is in links are written, so curRow
                        // counts exported rows only.
                        if (Array.IndexOf(links, row.Cells[m_docList.Schema.CloseCode].Text) <= -1)
                            continue;
                        ws.Rows[curRow].Cells[curCol].Value = row.Cells[col].Text;
                        if (!WelraLor.Misc.IsStringEmpty(row.Cells[col].Text)
                            && row.Cells[col].Text.Length > cellWidth)
                            cellWidth = row.Cells[col].Text.Length;
                        ws.Rows[curRow].Cells[curCol].CellFormat.BottomBorderStyle
                            = Infragistics.Excel.CellBorderLineStyle.Thin;
                        ws.Rows[curRow].Cells[curCol].CellFormat.LeftBorderStyle
                            = Infragistics.Excel.CellBorderLineStyle.Thin;
                        ws.Rows[curRow].Cells[curCol].CellFormat.RightBorderStyle
                            = Infragistics.Excel.CellBorderLineStyle.Thin;
                        ws.Rows[curRow].Cells[curCol].CellFormat.TopBorderStyle
                            = Infragistics.Excel.CellBorderLineStyle.Thin;
                        curRow++;
                    }
                    // Excel column width is in 1/256 of a character. The longest text of 10
                    // characters gives (10 + 1) * 256 = 2816.
                    ws.Columns[curCol].Width = (cellWidth + 1) * 256;
                    col = col.GetRelatedVisibleColumn(VisibleRelation.Next);
                    curCol++;
                }
                // Writes temp.xls in the folder named by the temp environment variable. While that
                // name exists, it tries names built from the current tick count modulo 1000000.
                // The workbook is saved in BIFF8 format and then opened.
                const string fileName = "temp.xls";
                string temp = Environment.GetEnvironmentVariable("temp");
                string path = temp + "\\" + fileName;
                while (System.IO.File.Exists(path))
                {
                    path = temp + @"\temp" + (DateTime.Now.Ticks % 1000000) + ".xls";
                }
                Infragistics.Excel.BIFF8Writer.WriteWorkbookToFile(wb, path);
                ExcelWrapper.OpenFile(path);
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка при выводе {0} в Excel", ex);
                MessageBox.Show(string.Format("Не удалость вывести {0} в Excel", Text), "Ошибка",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }
        #endregion
        
        #endregion
        #region Примари

        /// <summary>
        /// Does nothing for non-primary schemas. It reads the row's path into element 0 and
        /// filename into element 1, and a missing column is logged and its element left null.
        /// </summary>
        public void ShowPrimaryDocument(string link)
        {
            if (!(m_docList.Schema is PrimaryDocumentSchema))
                return;

            UltraGridRow[] rows = GridUtilities.GetRowsByLinks(documentListGrid, m_docList.Schema.CloseCode, new[] { link });
            if (rows == null || rows.Length == 0)
            {
                ClientLogger.Error("Не возможно отобразить первичный документ, найденных рядов == 0");
                return;
            }

            string[] primaryInfo = new string[2];

            if (rows[0].Cells.IndexOf("filename") >= 0)
                primaryInfo[1] = rows[0].Cells["filename"].Text;
            else
                ClientLogger.Error("Отсутствует колонка filename в списке первичных документов");

            if (rows[0].Cells.IndexOf("path") >= 0)
                primaryInfo[0] = rows[0].Cells["path"].Text;
            else
                ClientLogger.Error("Отсутствует колонка path в списке первичных документов");

            // Links starting with a minus sign are shown directly from the filename with no server
            // fetch. Any other link needs a path and is fetched by a background worker.
            if (link.StartsWith("-"))
            {
                ShowPrimary(primaryInfo[1]);
                return;
            }

            if (WelraLor.Misc.IsStringEmpty(primaryInfo[0]))
            {
                ClientLogger.Error("Не указан путь для первичного документа");
                MessageBox.Show("Ошибка просмотра первичного документа", "Ошибка",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            m_statusManager.ShowProgress = true;
            Utils.StartToWork(BwGetPrimaryDocument_DoWork, BwGetPrimaryDocument_RunWorkerCompleted, primaryInfo);
            m_statusManager.StartProgress("Получение первичного документа", true, true);
        }

        /// <summary>
        /// When the argument is not a string array, Result stays null, and the completion handler
        /// then passes null to ShowErrMsg.
        /// </summary>
        private static void BwGetPrimaryDocument_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string[] args = e.Argument as string[];
                if (args != null)
                    e.Result = DocumentList.LoadPrimaryDocument(args);
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка получения первичного докмента.", ex);
                e.Result = ServiceWrapper.GetResultObject(null, ex);
            }
        }

        private void BwGetPrimaryDocument_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_statusManager.ShowProgress = false;
            ServerResult result = e.Result as ServerResult;
            if (CommonUtils.ShowErrMsg(result, "Не удалось загрузить указанный файл с сервера. "))
            {
                return;
            }

            // On success, D is the local path of the fetched file.
            ShowPrimary(((ServerQueryResult)result).D as string);
        }

        /// <summary>
        /// An empty path, or a failed page preparation, shows an error message instead of a page.
        /// </summary>
        private static void ShowPrimary(string primpath)
        {
            string result = WelraLor.Misc.IsStringEmpty(primpath) ? "" : PreparePrimaryPage(primpath);

            if (WelraLor.Misc.IsStringEmpty(result))
            {
                MessageBox.Show("Ошибка просмотра первичного документа", "Ошибка", 
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            ShowDocument(result);
        }

        /// <summary>
        /// Подготавливает страницу просмотра первичного документа
        /// </summary>
        private static string PreparePrimaryPage(string primaryPath)
        {
            // Reads the primary.html template from the application folder and fills its image and
            // server placeholders. It writes the page to a unique file name and returns that
            // file's path, or an empty string on any error.
            System.IO.FileStream fs = null;
            try
            {
                string defaultPath = Application.StartupPath + @"\primary.html";
                System.IO.StreamReader stream = new System.IO.StreamReader(defaultPath);
                string content = stream.ReadToEnd();
                stream.Close();

                content = content.Replace("%%IMAGE_PATH%%", "file:///" + primaryPath);

                // The last path segment of the application server address is replaced, so
                // a/b/service becomes a/b/uploads/.
                string[] urlParams = SmartClientSettings.AppServer.Split('/');
                urlParams[urlParams.Length - 1] = "uploads/";

                content = content.Replace("%%SERVER_URL%%", string.Join("/", urlParams));

                string filePath = Utils.GetUniqueFileName(defaultPath);
                fs = new System.IO.FileStream(filePath, System.IO.FileMode.OpenOrCreate,
                                                             System.IO.FileAccess.Write, System.IO.FileShare.None);
                // Encoding.Default is the system's ANSI code page, so the page is written in that
                // encoding.
                byte[] bytes = System.Text.Encoding.Default.GetBytes(content);
                fs.Write(bytes, 0, bytes.Length);
                fs.Close();

                return filePath;
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка подготовки страницы первичного документа", ex);
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
            return "";
        }

        /// <summary>
        /// Отображает файл
        /// </summary>
        /// <param name="fileName">
        /// Путь к файлу
        /// </param>
        private static void ShowDocument(string fileName)
        {
            ClientLogger.Debug(string.Format("Открываем первичный документ. {0}", fileName));
            Utils.ShowDocument("Ошибка просмотра первичного документа.", fileName);
        }
        #endregion
        #region Черновики

        /// <summary>
        /// A null array throws, while an empty one is logged and ignored. Every link is checked
        /// before anything is copied, and a single refusal aborts the whole batch.
        /// </summary>
        public void CopyToDraftAsync(string[] links, bool linkPrevDocument)
        {
            if (links == null)
                throw new ArgumentNullException("links", "Не инициализированы линки документов дял копирования");

            // Если list инициализирован и в нем есть что копировать копируем в черновики 
            if (links.Length == 0)
            {
                ClientLogger.Debug("Ничего не копируем в черновики. Число переданных линков == 0");
                return;
            }

            if (linkPrevDocument)
            {
                foreach (string link in links)
                    if (!CopyLinkedAllowed(link))
                        return;
            }
            
            m_linkPrevDocument = linkPrevDocument;

            m_linksToCopy = new List<string>(links);
            // Запускаем процесс
            CopyToDraftCompleted(null, OperationResult.Complete);
            m_statusManager.ShowProgress = true;
            m_statusManager.StartProgress("Копируем в черновики", true, true);
        }

        /// <summary>
        /// Each call logs the previous document's outcome, takes the next link, and starts its
        /// async copy with this same method subscribed to Copied. When the queue is empty, it hides
        /// progress and unchecks all rows. The first call has a null sender, so there is nothing to
        /// log.
        /// </summary>
        private void CopyToDraftCompleted(object sender, OperationResult result)
        {
            if (result != OperationResult.Complete)
            {
                if (result == OperationResult.Cancel)
                    ClientLogger.Debug("Документ в черновики скопирован не был. Отменено пользователем");
                else
                {
                    Document doc = sender as Document;
                    if (doc != null)
                        ClientLogger.Error(String.Format("Ошибка копирования документа [{0}, {1}]", doc.Schema.ObjectCode, doc.Link));
                }
            }

            if (m_linksToCopy == null || m_linksToCopy.Count == 0)
            {
                m_statusManager.ShowProgress = false;
                m_docList.SetAllChecks(false);

                return;
            }

            Document document = new Document(m_docList.Schema, m_linksToCopy[0], m_docList);

            m_linksToCopy.RemoveAt(0);

            document.Copied += CopyToDraftCompleted;
            document.CopyToDraftAsync(m_linkPrevDocument);
            // Resetting the flag means only the first document in the batch is copied with
            // linkPrevDocument set.
            m_linkPrevDocument = false;
        }
        #endregion
        #region Утилиты

        /// <summary>
        /// Returns without change when called off the UI thread or when the image panel is missing.
        /// Data from the service shows the database icon, and any other source shows the document
        /// icon.
        /// </summary>
        private void SetStatusIcon(bool fromService)
        {
            if (statusBar.InvokeRequired)
                return;

            string key = "image";
            if (statusBar.Panels.IndexOf(key) < 0)
                return;

            if (fromService)
                statusBar.Panels[key].Appearance.Image = LanvoNo.SmartBudget.KSBase.AssemblyHandler.GetImage("database.png");
            else
                statusBar.Panels[key].Appearance.Image = LanvoNo.SmartBudget.KSBase.AssemblyHandler.GetImage("document");
        }

        #endregion
    }
}
