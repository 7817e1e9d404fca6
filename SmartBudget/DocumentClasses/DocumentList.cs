/*
 * Keeps a list of documents for one object code as a single table inside a DocBase, which the
 * constructors build together with a DocumentListController and a DocumentListView. The table
 * arrives through either GetFromWebService (a server call whose packed bytes are unpacked) or
 * LoadCached (a table handed back from the cache). Both paths keep the received table, give
 * DocBase a copy of it and run InitDocumentlist, which adds helper columns, swaps the data in,
 * merges documents saved on this machine and hooks the change handler. Rows are addressed by
 * MultiRowCoord under TABLE_ALIAS, and the schema's CloseCode column holds each row's document
 * link, which the lookup, edit, copy and link-update methods all read. The checked column stores
 * "1" or "0" and is the shared state that the selection helpers read and write.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using KSCommon.Services;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.DocumentClasses
{
    /// <summary>
    /// Список документов типа DocumentList
    /// </summary>
    public class DocumentList : IDocumentList, IManagableObject, ICacheable, IGetable, ILoadResult
    {
        #region Fields
        /// <summary>
        /// Starts as an empty array; both constructors replace it, and Link returns element 0.
        /// </summary>
        private readonly string[] m_links = new string[0];

        /// <summary>
        /// Built once in the constructor; almost every read and write of list cells goes through
        /// it.
        /// </summary>
        private readonly DocBase m_docList;

        /// <summary>
        /// The table name given to the list data before it goes into DocBase; every coordinate in
        /// this class uses it, so the two must match.
        /// </summary>
        public const string TABLE_ALIAS = "doclist_data";
        /// <summary>
        /// Helper column written by SetCheck as "1" or "0" and read back by GetCheck.
        /// </summary>
        public const string CHECKED_COLUMN = "checked";
        /// <summary>
        /// Helper column that InitColumns adds to the list table.
        /// </summary>
        public const string ANALITIC_COLUMN = "canalitic";
        /// <summary>
        /// Helper column set to "1" by AddLocalDocument for rows that come from documents saved on
        /// this machine.
        /// </summary>
        public const string LOCAL_DOC_COLUMN = "local_doc_column";

        /// <summary>
        /// m_servDocListTable keeps the table as received from the service or cache; m_docListData
        /// is its copy, which gets the helper columns and is handed to DocBase. LoadCached returns
        /// the received table, and HasLinkClass queries it.
        /// </summary>
        private DataTable m_docListData = null;
        private DataTable m_servDocListTable = null;

        /// <summary>
        /// Returned as is by GetSerializeTypes.
        /// </summary>
        private readonly Type[] m_possibleTypes = { typeof(DataTable) };

        /// <summary>
        /// Plain storage behind LoadResult, so data taken from the cache can be paired with a
        /// result object.
        /// </summary>
        private global::KSCommon.Services.ServerResult m_loadResult = null;
        /// <summary>
        /// Reset to false at the start of both load paths and set to true only once
        /// GetFromWebService has installed server data.
        /// </summary>
        private bool m_isFromService = false;
        /// <summary>
        /// True only when this instance's constructor built the schema's DocumentValues through
        /// InitValues.
        /// </summary>
        private bool m_customInit = false;

        private readonly bool m_forceDownload;

        /// <summary>
        /// Taken from schema.ObjectCode. It is the file name prefix ("code#") for local documents
        /// and the base of GetSaveId.
        /// </summary>
        private readonly string m_objCode = "";

        /// <summary>
        /// Used as a set of links of documents added from this machine; only keys matter and values
        /// are empty strings. It is rebuilt on each load and pruned by deletion and
        /// UpdateSavedLinks.
        /// </summary>
        private SortedList<string, string> m_localDocumentsLinks = new SortedList<string, string>();

        /// <summary>
        /// Cleared by GetPrimaryDocumentsList after a successful fetch; otherwise only the property
        /// setter changes it.
        /// </summary>
        private bool m_isCacheable = true;

        #endregion

        #region Public members

        public string Link
        {
            // Returns the first link the list was built with.
            get { return m_links[0]; }
        }

        /// <summary>
        /// Массив линков документов 
        /// </summary>
        /// <remarks> Пока может их содержать только NEW документа </remarks>
        public string[] Links
        {
            get { return m_links; }
        }

        /// <summary>
        /// Схема документа
        /// </summary>
        public IDocumentSchema Schema
        {
            // Null-safe, so callers get null rather than an exception when DocBase is missing.
            get { return m_docList != null ? m_docList.Schema : null; }
        }

        /// <summary>
        /// Возвращает или подтавляет результат загрузки
        /// <note> Подтавляет - так как приходится использовать вынутые из кэша данные </note>
        /// </summary>
        public global::KSCommon.Services.ServerResult LoadResult
        {
            get { return m_loadResult; }
            set { m_loadResult = value; }
        }

        /// <summary>
        /// Признак получения данных с сервера
        /// </summary>
        public bool IsFromService
        {
            get { return m_isFromService; }
        }

        /// <summary>
        /// Признак инициализации схемы вручную
        /// </summary>
        public bool CustomInit
        {
            get { return m_customInit; }
        }

        /// <summary>
        /// Событие вызывается перед началом обновления документа
        /// </summary>
        public event EventHandler BeforeRefresh;

        /// <summary>
        /// Событие вызывается после окончания обновления документа
        /// </summary>
        public event EventHandler AfterRefresh;

        /// <summary>
        /// Событие вызывается после добавления нового ряда
        /// </summary>
        public event ColumnHandler AfterAddRow;

        /// <summary>
        /// Событие вызывается после изменения данных. Если событие 
        /// запрещает измененение, оно вернет false.
        /// </summary>
        public event ColumnHandler Changed;

        /// <summary>
        /// Признак принудительной загрузки данных с сервера игнорируя данные в кэше
        /// </summary>
        public bool IsDownloadForced { get { return m_forceDownload; } }

        /// <summary>
        /// Признак возможности кэширования объекта.
        /// </summary>
        public bool IsCacheable
        {
            get { return m_isCacheable; }
            set { m_isCacheable = value; }
        }

        #endregion

        #region Construction
        /// <summary>
        /// Конструктор. Формирует структуру списка документов.
        /// </summary>
        /// <param name="schema">Схема связанная со списком</param>
        /// <param name="link">Линк на данные</param>
        public DocumentList(IDocumentSchema schema, string link)
        {
            // A single link is wrapped in a one-element array so Link and Links behave as they do
            // for the array constructor.
            m_links = new[] { link };
            m_objCode = schema.ObjectCode;

            // The controller must exist before DocBase, which receives it, but is bound to this
            // list only after DocBase is built.
            var controller = new DocumentListController();
            // Values are built only when the schema has none yet, so a schema shared by several
            // lists is initialized once; later instances keep CustomInit false.
            if (schema.DocumentValues == null)
                InitValues(schema);
            m_docList = new DocBase(schema, controller,
                new DocumentListView(this), link, this);
            /// Присваиваем уже сдесь, так как два метода вызываемых при инициализации
            /// используют контроллер и вид
            controller.AssignDocList(this);
        }
        /// <summary>
        /// Конструктор
        /// </summary>
        public DocumentList(IDocumentSchema schema, string[] links)
        {
            // Rejecting null or empty arrays keeps Link (element 0) valid; DocBase itself only
            // receives the first link.
            if (links == null || links.Length == 0)
                throw new ArgumentException("links == null || links.Length == 0", "links");

            m_links = links;
            m_objCode = schema.ObjectCode;

            var controller = new DocumentListController();
            if (schema.DocumentValues == null)
                InitValues(schema);
            m_docList = new DocBase(schema, controller, new DocumentListView(this), links[0],
                this);
            /// Присваиваем уже сдесь, так как два метода вызываемых при инициализации
            /// используют контроллер и вид
            controller.AssignDocList(this);
        }

        #endregion

        #region Init
        /// <summary>
        /// Формирование структуры значений документа по данным полей
        /// </summary>
        private void InitValues(IDocumentSchema schema)
        {
            // Builds one table per relation child table, or a single "values" table when there are
            // no relations, each with one blank row. Each list column then adds its FieldKey and
            // FieldData columns to the table named by its Alias, or to the first table when the
            // alias is empty. For example, with relations A and B, a column with no alias lands in
            // A.
            var docValues = new DataSet();
            DataTable table;
            if (schema.Relations != null && schema.Relations.Count > 0)
            {
                foreach (var relation in schema.Relations)
                {
                    // DataTableCollection.Add throws if two relations name the same child table,
                    // so child table names are expected to be distinct.
                    table = docValues.Tables.Add(relation.ChildTable);
                    table.Rows.Add();
                }
            }
            else
            {
                // Fallback when there are no relations: a single table that every column without
                // an alias goes to.
                docValues.Tables.Add("values");
                docValues.Tables[0].Rows.Add();
            }
            string tableName;
            DataTable currTable;
            foreach (var columnDescription in schema.DocListColumns)
            {
                tableName = Misc.IsStringEmpty(columnDescription.Alias) ?
                    docValues.Tables[0].TableName : columnDescription.Alias;
                currTable = docValues.Tables[tableName];
                /// Проверяем - уникальность полей, так как на самом деле
                /// несколько контролов могут ссылаться на одно поле - с разными свойствами отображения, например
                if (!Misc.IsStringEmpty(columnDescription.FieldKey) && currTable.Columns.IndexOf(columnDescription.FieldKey) < 0)
                    currTable.Columns.Add(columnDescription.FieldKey);
                if (!Misc.IsStringEmpty(columnDescription.FieldData) && currTable.Columns.IndexOf(columnDescription.FieldData) < 0)
                    currTable.Columns.Add(columnDescription.FieldData);
            }
            // Commits the blank rows and columns as the original state, so they do not count as
            // pending changes.
            docValues.AcceptChanges();
            schema.DocumentValues = docValues;
            // Set here because the values came from this method rather than from the schema.
            m_customInit = true;
        }

        /// <summary>
        /// Инициализирует объект, получая данные с сервера.
        /// </summary>
        /// <returns></returns>
        private bool InitDocumentlist()
        {
            // Helper columns are added before the table goes into DocBase, and the table name is
            // set before it joins the DataSet so TABLE_ALIAS coordinates resolve. Local documents
            // are merged only after ReplaceValues, because AddLocalDocument reads and writes
            // through DocBase. The method itself always returns true; any failure surfaces as an
            // exception.
            InitColumns();
            m_docListData.TableName = TABLE_ALIAS;
            var dataSet = new DataSet();
            // A DataTable can belong to only one DataSet; since m_docListData is always a fresh
            // copy, the received table stays outside this set.
            dataSet.Tables.Add(m_docListData);
            m_docList.ReplaceValues(dataSet);
            // Необходимо взять локальные документа из кэша (были созданы на этой машине)
            GetLocalSavedDocuments();
            //При изменении данных этой таблицы не требуется изменять документ
            m_docList.ColumnChangedHandler.ColumnChanged -= OnDocChanged;
            // Unsubscribing first keeps exactly one subscription when the list is loaded more than
            // once.
            m_docList.ColumnChangedHandler.ColumnChanged += OnDocChanged;
            return true;
        }

        /// <summary>
        /// Добавляет необходимые колонки к таблице результатов -
        /// для поддержки чекбоксов и отметки локальный документов
        /// </summary>
        private void InitColumns()
        {
            // Contains checks keep this idempotent for cached tables that already carry the
            // columns; new columns are added without a type, so they hold strings.
            if (!m_docListData.Columns.Contains(CHECKED_COLUMN))
                m_docListData.Columns.Add(CHECKED_COLUMN);
            if (!m_docListData.Columns.Contains(ANALITIC_COLUMN))
                m_docListData.Columns.Add(ANALITIC_COLUMN);
            if (!m_docListData.Columns.Contains(LOCAL_DOC_COLUMN))
                m_docListData.Columns.Add(LOCAL_DOC_COLUMN);
        }

        /// <summary>
        /// Восстанавливает все сохраненные локально документы
        /// </summary>
        private void GetLocalSavedDocuments()
        {
            // With no local folder there is nothing to merge, and m_localDocumentsLinks keeps its
            // previous contents.
            if (!Directory.Exists(Service.Mapper.LocalDocsPath)) return;
            ClientLogger.Debug(string.Format("Получаем локальные документы [{0}]", m_objCode));
            // Only files named with this object code followed by '#' belong to this list.
            string[] cachedDocs = Directory.GetFiles(Service.Mapper.LocalDocsPath, m_objCode + "#*");
            // Reset on each load so links merged by an earlier load do not linger.
            m_localDocumentsLinks = new SortedList<string, string>();
            foreach (string item in cachedDocs)
            {
                // The link is taken as the text after the first '#' up to the first '.', e.g.
                // "ABC#-12.xml" gives "-12".
                string fileName = item.Substring(item.IndexOf('#') + 1);
                fileName = fileName.Split('.')[0];
                // Добавить документы в список
                try
                {
                    ClientLogger.Debug(string.Format("Загружаем документ [{0}]", fileName));
                    var document = new Document(m_docList.Schema, fileName, this);
                    // A file the cache cannot load is skipped without a message.
                    if (Service.ObjectManager.LoadCached(document) == null)
                        continue;
                    // Init and FillDocument run before AddLocalDocument, which reads the
                    // document's values through GetDocumentListValues.
                    document.Init();
                    document.FillDocument();
                    AddLocalDocument(document);
                    ClientLogger.Debug(string.Format("Загрузили и добавили документ [{0}] в список", fileName));
                }
                catch (Exception e)
                {
                    // A failing file is logged and reported in a message box, and the loop goes on
                    // with the remaining files.
                    ClientLogger.Error(string.Format("Ошибка загрузки документа [{0}] в список", fileName));
                    MessageBox.Show("Ошибка загрузки данных документа.\r\n" + e.Message);
                }
            }
            ClientLogger.Debug("Получили локальные документы.");
        }

        /// <summary>
        /// Получение словаря значений для записи в строку запроса списка документов
        /// </summary>
        /// <param name="document">Документ у которого получают значения</param>
        /// <returns></returns>
        private static Dictionary<string, object> GetDocumentListValues(IDocBase document)
        {
            // For each list column, picks the table from its Alias, or from ResolveAlias("1") when
            // empty. It then reads FieldData, falling back to ControlSourceEdit in the same table,
            // and skips the column when the document has neither. Keys are always FieldData, even
            // when the value came from ControlSourceEdit, so they match the list table's column
            // names.
            var result = new Dictionary<string, object>();
            foreach (var columnDescription in document.Schema.DocListColumns)
            {
                string table = columnDescription.Alias;
                if (Misc.IsStringEmpty(table))
                    table = document.Schema.ResolveAlias("1");

                string fieldData = columnDescription.FieldData;
                if (!Misc.IsStringEmpty(fieldData))
                {
                    var coord = new DataCoordinates(table, columnDescription.FieldData);
                    if (!document.HasColumn(coord))
                    {
                        coord.Field = columnDescription.ControlSourceEdit;
                        if (!document.HasColumn(coord))
                            continue;
                    }
                    // When several columns share a FieldData, the first one wins.
                    if (!result.ContainsKey(columnDescription.FieldData))
                        result.Add(columnDescription.FieldData,
                            document.GetValue(coord));
                }
            }
            return result;
        }

        /// <summary>
        /// Получить номер ряда со ссылкой на документ. Если ссылка не найдена, вернет -1. 
        /// </summary>
        /// <param name="link">Ссылка на документ</param>
        /// <returns></returns>
        private int GetLinkRow(string link)
        {
            // Linear scan of the CloseCode column using a case-insensitive invariant comparison;
            // empty cells are skipped and the first match is returned.
            var coord = new MultiRowCoord(TABLE_ALIAS, m_docList.Schema.CloseCode);
            int linkRow = -1;
            for (int row = 0; row < m_docList.GetRowCount(TABLE_ALIAS); row++)
            {
                coord.RowNum = row;
                string currLink = m_docList.GetText(coord);
                if (!Misc.IsStringEmpty(currLink) &&
                    link.Equals(currLink, StringComparison.InvariantCultureIgnoreCase))
                {
                    linkRow = row;
                    break;
                }
            }

            return linkRow;
        }
        #endregion

        /// <summary>
        /// Возвращает галочку выделения данных в ряде
        /// </summary>
        /// <param name="rowNum">Ряд</param>
        /// <returns></returns>
        private bool GetCheck(int rowNum)
        {
            // Rows at or past the row count throw; "1" or "true" in any case counts as checked,
            // and anything else, including "0" or an empty cell, does not.
            if (rowNum >= m_docList.GetRowCount(TABLE_ALIAS))
                throw new ArgumentException("Указан неверный номер ряда");
            var coord = new MultiRowCoord(TABLE_ALIAS, CHECKED_COLUMN, rowNum);
            string check = m_docList.GetText(coord);
            return check == "1" || check.Equals("true", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Проставляет галочку выделения данных в ряде
        /// </summary>
        /// <param name="rowNum">Ряд</param>
        /// <param name="state">Признак выделения</param>
        private void SetCheck(int rowNum, bool state)
        {
            // Unlike GetCheck, a row past the end is ignored silently, which lets the range
            // helpers pass any row number.
            if (rowNum >= m_docList.GetRowCount(TABLE_ALIAS)) return;
            var coord = new MultiRowCoord(TABLE_ALIAS, CHECKED_COLUMN, rowNum);
            m_docList.SetValue(coord, state ? "1" : "0");
        }

        /// <summary>
        /// Записывает значение в ячейку
        /// </summary>
        /// <param name="coord">Координаты ячейки</param>
        /// <param name="value">Значение</param>
        /// <returns>Записано (false) если польховательница запретила изменять значение</returns>
        public bool SetValue(IDataCoordinates coord, object value)
        {
            // Delegates to DocBase, whose return value carries through to the caller.
            return m_docList.SetValue(coord, value);
        }

        /// <summary>
        /// Добавляет в список документ (при сохранении документа).
        /// Для сохраненого документа - отображает значения. Для измененного - ставит пометку
        /// что документ не сохранен.
        /// </summary>
        /// <param name="document">Документ</param>
        public void AddLocalDocument(IDocument document)
        {
            // Adds a row when the link is not yet listed, or refreshes the existing row, then
            // writes the document's list values. It marks the row local, clears its check, writes
            // the link last and records it in m_localDocumentsLinks.
            if (document == null)
                throw new ArgumentNullException("document", "Невозможно добавить документ == null в список документов");

            int docRow = GetLinkRow(document.Link);
            // A document missing from the list is skipped when it is cached and its link does not
            // start with "-". For example, link "-3" not in the list gets a new row, while a
            // cached "118" not in the list is left out.
            if (docRow < 0 && Service.ObjectManager.IsCached(document) && !document.Link.StartsWith("-")) return;

            // Field is empty at first and docRow may still be -1 here; both are filled in before
            // any write.
            var coord = new MultiRowCoord(TABLE_ALIAS, "", docRow);
            if (docRow < 0)
            {
                m_docList.AddRow(coord);
                // The new row is taken to be the last one, at index count - 1.
                coord.RowNum = m_docList.GetRowCount(TABLE_ALIAS) - 1;
                // AfterAddRow fires before any values are written, so handlers see an empty row.
                OnAddRow(coord);
            }
            /// Записываем информацию о документе.
            var values = GetDocumentListValues(document);
            // Only values whose field exists as a column in the list table are written.
            foreach (var i in values)
            {
                coord.Field = i.Key;
                if (m_docList.HasColumn(coord))
                    m_docList.SetValue(coord, i.Value);
            }
            coord.Field = LOCAL_DOC_COLUMN;
            m_docList.SetValue(coord, "1");
            SetCheck(coord.RowNum, false);

            // Writing the link into the CloseCode column is what lets GetLinkRow find this row on
            // the next call.
            coord.Field = m_docList.Schema.CloseCode;
            m_docList.SetValue(coord, document.Link);
            // SortedList.Add throws on a duplicate key, hence the guard.
            if (!m_localDocumentsLinks.ContainsKey(document.Link))
                m_localDocumentsLinks.Add(document.Link, "");
        }

        /// <summary>
        /// Получить одно значение из списка
        /// </summary>
        /// <param name="field">поле</param>
        /// <param name="docNum">Номер ряда</param>
        /// <returns></returns>
        public object GetValue(string field, int docNum)
        {
            // An out-of-range row gives null rather than an exception.
            int rowCount = m_docList.GetRowCount(TABLE_ALIAS);
            if (docNum < 0 || docNum >= rowCount) return null;
            return m_docList.GetValue(new MultiRowCoord(TABLE_ALIAS,
                field, docNum));
        }

        /// <summary>
        /// Получить одно значение из списка
        /// </summary>
        /// <param name="field">поле</param>
        /// <param name="docNum">Номер ряда</param>
        /// <returns></returns>
        public string GetText(string field, int docNum)
        {
            var res = GetValue(field, docNum);
            // Null or empty values become "", so callers always get a string.
            return Misc.IsStringEmpty(res) ? "" : res.ToString();
        }

        /// <summary>
        /// Вернуть количество документов в списке
        /// </summary>
        public int GetDocumentsCount()
        {
            return m_docList.GetRowCount(TABLE_ALIAS);
        }

        /// <summary>
        /// Отрисовка списка на директорной панели в развернутом виде
        /// </summary>
        /// <param name="container">Графический контейнер, в котором необходимо отрисовать документ</param>
        public void Draw(Control container)
        {
            // DocBase is initialized, then drawn into the container, then filled with values.
            m_docList.Init();
            m_docList.Draw(container, false);
            m_docList.FillDocument();
        }

        /// <summary>
        /// Открывает в режиме редактирования документ по номеру ряда в списке документов
        /// </summary>
        /// <param name="rowIndex">Номер ряда</param>
        public bool Edit(int rowIndex)
        {
            // An unresolvable row is logged and reported as false instead of opening a form.
            string link = GetRowLink(rowIndex);
            if (Misc.IsStringEmpty(link))
            {
                ClientLogger.Error(string.Format("Линк документа [{0}, #{1} в списке] не найден",
                    m_objCode, rowIndex));
                return false;
            }
            return EditDoc(link);
        }
        /// <summary>
        /// Демонстрация документа
        /// </summary>
        /// <param name="link"></param>
        private bool EditDoc(string link)
        {
            // Opens a non-modal document form; the method returns true once Show is called.
            var f = new Forms.FormDocument(m_docList.Schema, link, this);
            f.Show();
            return true;
        }

        /// <summary>
        /// Возвращает линк документа по номеру ряда
        /// </summary>
        /// <param name="rowIndex">Номер ряда</param>
        /// <returns></returns>
        public string GetRowLink(int rowIndex)
        {
            // Out-of-range rows give "", the same value Edit treats as not found.
            if (rowIndex < 0 || rowIndex >= m_docList.GetRowCount(TABLE_ALIAS))
                return "";
            var coord = new MultiRowCoord(TABLE_ALIAS, m_docList.Schema.CloseCode,
                rowIndex);
            return m_docList.GetText(coord);
        }

        #region BeforeRefresh event

        private void OnBeforeRefresh()
        {
            // Raised with a null sender.
            if (BeforeRefresh != null)
                BeforeRefresh(null, EventArgs.Empty);
        }

        #endregion

        #region AfterRefresh event

        private void OnRefresh()
        {
            if (AfterRefresh != null)
                AfterRefresh(null, EventArgs.Empty);
        }

        #endregion

        #region OnAddRow event

        private void OnAddRow(IDataCoordinates coord)
        {
            // The added row's coordinates go in the first handler argument and an empty string in
            // the second.
            if (AfterAddRow != null)
                AfterAddRow(coord, "");
        }

        #endregion

        #region OnChanged event

        private bool OnDocChanged(IDataCoordinates coord, object value)
        {
            // No subscribers means the change is allowed. With several subscribers, a multicast
            // delegate call returns only the last handler's result.
            return Changed == null || Changed(coord, value);
        }

        #endregion

        #region Методы обновления
        /// <summary>
        /// Асинхронное выполнение обновления документа
        /// </summary>
        /// <param name="forceServer">Признак обновления данных с сервера</param>
        public void RefreshAsync(bool forceServer)
        {
            // When PrepareManager gives null, nothing is loaded and BeforeRefresh is not raised.
            Service.ObjectManager theManager = Service.ObjectManager.PrepareManager(this);
            if (theManager == null) return;
            OnBeforeRefresh();
            theManager.ForceDownload = forceServer;
            theManager.LoadAsync();
            theManager.Loaded += RefreshComplete;
        }

        /// <summary>
        /// Метод завершения обновления документа. В нем должны обновляться поля и состояние
        /// документа, а также вызываться все связанные с этим события
        /// </summary>
        /// <param name="managedObject"></param>
        /// <param name="data"></param>
        private void RefreshComplete(ILoadResult managedObject, object data)
        {
            // Only raises AfterRefresh; the arguments are not used.
            OnRefresh();
        }
        #endregion

        #region Операции со списком документов
        #region Создание копии документа
        /// <summary>
        /// Создает копию документа 
        /// </summary>
        /// <param name="link">Линк исходного документа</param>
        /// <param name="linkPrevDocument">Признак линковки предыдущего документа</param>
        /// <returns>Копия документа</returns>
        public Document CopyDocument(string link, bool linkPrevDocument)
        {
            // The copy is only attempted for links present in the list. The same Document object
            // MakeCopy ran on is returned, or null when MakeCopy reports false.
            int docRow = GetLinkRow(link);
            if (docRow < 0)
            {
                ClientLogger.Error("Невозможно создать копию документа отсутствующего в списке документов");
                return null;
            }
            var origDoc = new Document(Schema, link, this);
            if (origDoc.MakeCopy(linkPrevDocument))
                return origDoc;
            return null;
        }
        #endregion

        #region Удаление документов
        /// <summary>
        /// Удаление локальных документов
        /// </summary>
        /// <param name="links">Список линков документов</param>
        /// <param name="deleteFromServer">Массив незакэшированных документов, значит нужно удалить их с сервера</param>
        /// <param name="hasDeleted">Признак удаления хотя бы одного документа</param>
        public void DeleteLocalDocuments(string[] links, out string[] deleteFromServer, out bool hasDeleted)
        {
            // Starts the server list with the links from Utils.FilterNegativeLinks, then handles
            // each link. A cached link deleted from the cache raises the count and leaves the
            // local link set. A cached link the cache refuses to delete is dropped from the server
            // list. An uncached link starting with "-" is only logged.
            if (links == null)
                throw new ArgumentNullException("links", "Не проинициализирован список линков удаляемых документов");

            ClientLogger.Debug("Удаляем локальные документы");
            var lstDeleteFromServer = new List<string>();
            //Удаление новых документов с сервера, так как они не закэшированны
            //(Привет первичным документам, не закэшированным при сохранении)
            string[] negativeLinks = Utils.FilterNegativeLinks(links);
            if (negativeLinks != null)
                lstDeleteFromServer.InsertRange(0, negativeLinks);

            int count = 0;

            foreach (string link in links)
            {
                // This instance is used only to ask IsCached; a separate Document is built for the
                // deletion itself.
                var testDoc = new Document(m_docList.Schema, link, this);
                if (testDoc.IsCached)
                {
                    Document doc;
                    try
                    {
                        doc = new Document(Schema, link, this);
                    }
                    catch (Exception ex)
                    {
                        ClientLogger.Error("Ошибка при создании документа", ex);
                        // A document that fails to construct is logged and skipped, so the other
                        // links are still processed.
                        continue;
                    }
                    if (Service.ObjectManager.DeleteFromCache(doc))
                    {
                        count++;
                        /// Локальные - отрицательные, проверять в локальных документах этого списка на удаление
                        if (m_localDocumentsLinks.ContainsKey(link))
                            m_localDocumentsLinks.Remove(link);
                    }
                    else
                        lstDeleteFromServer.Remove(link);
                }
                else if (link.StartsWith("-"))
                    ClientLogger.Error(
                        string.Format("Документ имеющий отрицательный линк {0} не закэширован", link));
            }

            // Both out values are assigned on every path that does not throw.
            hasDeleted = count > 0;
            deleteFromServer = lstDeleteFromServer.ToArray();
        }

        /// <summary>
        /// Удаление документов на сервисе по желанию пользователя
        /// </summary>
        /// <param name="links">Список линков документов</param>
        /// <returns>Серверный результат операции удвления с сервера, в data содержатся ERROR кодируемые байты</returns>
        public global::KSCommon.Services.ServerResult DeleteDocumentsFromServer(string[] links)
        {
            // Only a null array throws; a failure to reach the service returns its result as is,
            // and other exceptions become a result object through GetResultObject.
            if (links == null)
                throw new ArgumentNullException("links", "Не проинициализирован список линков удаляемых документов");

            ClientLogger.Debug(string.Format("Удаляем документы {0} для {1} с сервера",
                string.Join(",", links), m_docList.Schema.ObjectCode));
            try
            {
                var result = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if (!result.S)
                {
                    return result;
                }
                global::KSCommon.Services.ServerResult serverResult;
                // Primary document lists send the links as one comma-joined string; other lists
                // send the array together with the schema's RemoveObjectMethodSQL.
                if (m_docList.Schema is PrimaryDocumentSchema)
                {
                    serverResult = result.Service.RemovePrimaryDocuments(
                        SmartClientSettings.ConnectionString, SmartClientSettings.AppServer,
                        m_docList.Schema.ObjectLink, string.Join(",", links));
                }
                else
                {
                    serverResult = result.Service.DeleteDocuments(
                        SmartClientSettings.ConnectionString,
                        m_docList.Schema.ObjectLink, links, m_docList.Schema.RemoveObjectMethodSQL);
                }

                // When a query result carries packed bytes in D, they are replaced by the unpacked
                // string before returning.
                if (serverResult is global::KSCommon.Services.ServerQueryResult)
                {
                    var theServerQueryResult = ((global::KSCommon.Services.ServerQueryResult)serverResult);
                    if (theServerQueryResult.D != null)
                    {
                        theServerQueryResult.D = Misc.UnPackData<string>(theServerQueryResult.D as byte[]);
                    }
                }
                if (serverResult.S)
                    ClientLogger.Debug("Сервисная функция удаления документов выполнена успешно");
                else
                    ClientLogger.Error(
                        string.Format("Ошибка на сервисе при удалении документов. {0}",
                            serverResult.U));

                return serverResult;
            }
            catch (Exception e)
            {
                ClientLogger.Error(
                    "Ошибка при удалении документов с сервера", e);
                return ServiceWrapper.GetResultObject(null, e);
            }
        }
        #endregion
        #endregion

        #region Обновление линков гловного списка после сохранения

        /// <summary>
        /// Обновление линков гловного списка после сохранения
        /// </summary>
        /// <param name="links">Отображение старых линков на новые</param>
        public void UpdateSavedLinks(string[][] links)
        {
            try
            {
                // Each pair is [old link, new link]; the dictionary is complete before any row
                // changes, so a duplicate old link throws here and nothing is updated. For
                // example, [["-4","1207"]] rewrites the row holding "-4" to "1207" and drops "-4"
                // from the local link set.
                var linksDict = new SortedList<string, string>();
                foreach (string[] linkCouple in links)
                    linksDict.Add(linkCouple[0], linkCouple[1]);

                int rowCount = m_docList.GetRowCount(TABLE_ALIAS);
                var coord = new MultiRowCoord(TABLE_ALIAS, Schema.CloseCode);
                for (int i = 0; i < rowCount; i++)
                {
                    coord.RowNum = i;
                    string gotLink = m_docList.GetText(coord);
                    if (linksDict.ContainsKey(gotLink))
                    {
                        m_docList.SetValue(coord, linksDict[gotLink]);
                        if (m_localDocumentsLinks.ContainsKey(gotLink))
                            m_localDocumentsLinks.Remove(gotLink);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed; rows already rewritten keep their new links.
                ClientLogger.Error("Ошибка обновления линков в списке документов", e);
            }
        }
        #endregion

        #region Загрузка первичного документа в файл
        /// <summary>
        /// Получает файл хранения первичного документа
        /// </summary>
        /// <param name="fileData">Данные: 1. имя файла на сервере, 2. имя exe-файла</param>
        /// <remarks>Работоспособность для архива не проверялась</remarks>
        public static global::KSCommon.Services.ServerResult LoadPrimaryDocument(string[] fileData)
        {
            // fileData[0] is the server file name and fileData[1] the local name passed to
            // GetUniqueFileName. An empty server name returns a failure result without contacting
            // the service.
            if (Misc.IsStringEmpty(fileData[0]))
                return ServiceWrapper.GetResultObject(null,
                    false, "Не задано имя файла первичного документа",
                    "Не задано имя файла первичного документа");
            var result = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            if (!result.S)
            {
                return result;
            }
            // CompressPrimary is passed to the service and checked again below, so the same
            // setting drives both compression and decompression.
            global::KSCommon.Services.ServerQueryResult serverResult = result.Service.GetPrimaryDocument(
                SmartClientSettings.ConnectionString, fileData[0], SmartClientSettings.CompressPrimary);
            if (!serverResult.S)
            {
                ClientLogger.Error("Ошибка получения первичного документа на сервисе: " + serverResult.L);
                return serverResult;
            }
            FileStream fs = null;
            try
            {
                string fileSavePath = Utils.GetUniqueFileName(fileData[1]);
                fs = new FileStream(fileSavePath, FileMode.OpenOrCreate, FileAccess.Write,
                                           FileShare.None);
                var fileBytes = (byte[])serverResult.D;
                if (SmartClientSettings.CompressPrimary)
                    fileBytes = ZipHelper.Decompress(fileBytes);
                fs.Write(fileBytes, 0, fileBytes.Length);
                fs.Close();
                // On success the caller receives the saved file path in D instead of the bytes.
                serverResult.D = fileSavePath;
            }
            catch (Exception e)
            {
                ClientLogger.Error(string.Format("Ошибка при записи файла {0}", fileData[0]), e);
                serverResult = ServiceWrapper.GetResultObject(null, e);
            }
            finally
            {
                // Covers an exception thrown before the Close above; closing a FileStream twice
                // has no effect.
                if (fs != null)
                    fs.Close();
            }
            return serverResult;
        }

        /// <summary>
        /// Requests the primary documents for all of this list's links at once; a successful fetch
        /// clears IsCacheable, and a failure is logged and returned unchanged.
        /// </summary>
        private global::KSCommon.Services.ServerResult GetPrimaryDocumentsList(global::KSCommon.Services.KSSmartService service)
        {
            global::KSCommon.Services.ServerQueryResult serverResult = service.GetPrimaryDocumentsList(
                SmartClientSettings.ConnectionString, SmartClientSettings.AppServer,
                m_links);
            if (serverResult.S)
            {
                m_isCacheable = false;
            }
            else
            {
                ClientLogger.Error(string.Format("Ошибка получения списка первичных документов на сервисе.{0}", serverResult.L));
            }
            return serverResult;
        }
        #endregion

        #region Utils

        /// <summary>
        /// Возвращает все линки из списка
        /// </summary>
        /// <returns></returns>
        public string GetAllLinks()
        {
            // Joins each row's link with commas, e.g. rows "-1" and "15" give "-1,15"; an empty
            // list gives "". TrimEnd removes every trailing comma, so empty links in the last rows
            // leave no trace.
            string links = "";
            int rows = m_docList.GetRowCount(TABLE_ALIAS);
            for (int i = 0; i < rows; i++)
            {
                links += string.Format("{0},", GetRowLink(i));
            }
            return links == null ? null : links.TrimEnd(',');
        }

        /// <summary>
        /// Определяет наличие динамического класса открываемого документа
        /// </summary>
        /// <param name="link">Линк опрашиваемого класса</param>
        /// <returns></returns>
        public bool HasLinkClass(string link)
        {
            // Filters the received table on its LINK_CLASS column, so that table must have one.
            // Single quotes are doubled to stay inside the filter literal, e.g. "a'b" becomes
            // 'a''b'.
            if (Misc.IsStringEmpty(link))
                return false;
            var found = m_servDocListTable.Select(string.Format("LINK_CLASS = '{0}'", link.Replace("'", "''")));
            if (found.Length == 0)
                return false;
            return true;
        }
        #endregion

        #region IObjManaged Members

        public Type[] GetSerializeTypes()
        {
            return m_possibleTypes;
        }

        public virtual string GetSaveId()
        {
            // For example, object code "ABC" gives "ABC_list".
            return string.Format("{0}_list", m_objCode);
        }

        public object LoadCached(object data)
        {
            // The cached data must be a DataTable, or the cast throws. A copy goes to DocBase, and
            // the received table is returned as the non-null value that reports success.
            m_isFromService = false;
            m_servDocListTable = (DataTable)data;
            m_docListData = m_servDocListTable.Copy();
            if (InitDocumentlist())
                return m_servDocListTable;
            return null;
        }
        public global::KSCommon.Services.ServerResult GetFromWebService(global::KSCommon.Services.KSSmartService service)
        {
            ClientLogger.Debug(string.Format("Пытаемся загрузить список документов [{0},{1}]  через сервис.",
                m_objCode, Link));
            try
            {
                // Reset first, so a failed load does not keep a true value from an earlier one.
                m_isFromService = false;

                global::KSCommon.Services.ServerResult sres;
                if (m_docList.Schema is PrimaryDocumentSchema)
                {
                    sres = GetPrimaryDocumentsList(service);
                }
                else
                {
                    sres = service.GetDocumentsList(SmartClientSettings.ConnectionString,
                                                               Link);
                }
                // On failure the result is returned as is and no list data is changed.
                if (!sres.S)
                {
                    ClientLogger.Error(
                        string.Format("Ошибка на сервисе при получении списка документов. {0}", sres.L));
                    return sres;
                }
                // A successful result must be a ServerQueryResult, or the cast throws and the
                // exception is rethrown below.
                var serverResult = (global::KSCommon.Services.ServerQueryResult)sres;

                m_servDocListTable = Misc.UnPackData<DataTable>(serverResult.D as byte[]);
                //Для кэширования случайных данных
                m_docListData = m_servDocListTable.Copy();
                // The packed bytes in D are replaced by the unpacked table before the result is
                // returned.
                serverResult.D = m_servDocListTable;
                // sres and serverResult are the same object, so this S is the one on the returned
                // result.
                sres.S = InitDocumentlist();
                m_isFromService = true;
                return serverResult;
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка при получении списка документов через сервис. ", ex);
                // Rethrown after logging with the original stack trace kept.
                throw;
            }
        }
        #endregion

        #region Шаблоные операции
        #region Выделение
        /// <summary>
        /// Установить пометку выделения для всех строк в списке.
        /// </summary>
        /// <param name="state">Признак выделения.</param>
        public void SetAllChecks(bool state)
        {
            // Writes the same state to every row, one SetCheck call per row.
            int rowCount = m_docList.GetRowCount(TABLE_ALIAS);
            for (int i = 0; i < rowCount; i++)
                SetCheck(i, state);
        }

        /// <summary>
        /// Обратные выделение строк в списке
        /// </summary>
        public void InverseSelection()
        {
            // Each row is read before it is written, so the rows flip independently.
            int rowCount = m_docList.GetRowCount(TABLE_ALIAS);
            for (int i = 0; i < rowCount; i++)
                SetCheck(i, !GetCheck(i));
        }
        #endregion

        #region Ограниченное выделение
        /// <summary>
        /// Выделить строки от начала до текущей строки
        /// </summary>
        public void CheckFromStartTillCurrent()
        {
            // Checks rows 0 through the active row inclusive; nothing happens without an active
            // cell.
            var coord = m_docList.GetActiveCoord();
            if (coord == null || coord.IsEmpty())
                return;
            int rowEnd = coord.GetRowNum();
            for (int i = 0; i <= rowEnd; i++)
                SetCheck(i, true);
        }

        /// <summary>
        /// Выделить строки от текущей строки до конца
        /// </summary>
        public void CheckFromCurrenttTillEnd()
        {
            var coord = m_docList.GetActiveCoord();
            if (coord == null || coord.IsEmpty()) return;
            // Checks from the active row inclusive through the last row.
            int rowCur = coord.GetRowNum();
            int rowCount = m_docList.GetRowCount(TABLE_ALIAS);
            for (int i = rowCur; i < rowCount; i++)
                SetCheck(i, true);

        }

        /// <summary>
        /// Выделить строки находящиеся между отмеченными
        /// </summary>
        public void CheckBeetweenSelected()
        {
            // Scans back from the active row for a checked row (the loop stops before row 0, and
            // prevChecked starts at 0), then forward from the active row for the next checked one,
            // defaulting to the row count. Rows from the first up to but not including the second
            // are checked. For example, with 6 rows, checks on 1 and 4 and the active row 2:
            // prev=1 and next=4, so rows 1, 2 and 3 are checked.
            var coord = m_docList.GetActiveCoord();
            if (coord == null || coord.IsEmpty()) return;
            int rowCur= coord.GetRowNum();
            int prevChecked = 0;
            for (int i = rowCur; i > 0; i--)
            {
                if (GetCheck(i))
                {
                    prevChecked = i;
                    break;
                }
            }
            int rowCount = m_docList.GetRowCount(TABLE_ALIAS);
            int nextChecked = rowCount;
            for (int i = rowCur; i < rowCount; i++)
            {
                if (GetCheck(i))
                {
                    nextChecked = i;
                    break;
                }
            }
            for (int i = prevChecked; i < nextChecked; i++)
                SetCheck(i, true);
        }
        #endregion
        #endregion
    }
}
