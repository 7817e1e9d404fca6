using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.Forms;
using KSCommon.Services;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Service;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.DocumentClasses
{
    /// <summary>
    /// Документ: значения с сервера (GetDocumentValues) или из кэша локальных документов
    /// (&lt;код&gt;#&lt;линк&gt;; у новых локальных документов линк отрицательный).
    /// </summary>
    public class Document : DocBase, IDocument, IMultiRow, IManagableObject, IGetable, ICacheable
    {
        #region Поля

        /// <summary>
        /// Колонка шапки со ссылкой на документ-основание копии
        /// </summary>
        private const string LINK_CLASS_COLUMN = "LINK_CLASS";

        private ServerResult m_loadResult;
        private bool m_isCacheable;

        /// <summary>
        /// Значения, которыми FillDocument заполняет документ
        /// </summary>
        protected DataSet m_loadedValues;

        /// <summary>
        /// Окончание копирования в черновики
        /// </summary>
        public event AsyncCompletedHandler Copied;

        #endregion

        #region Конструкторы

        /// <param name="schema">Схема документа</param>
        /// <param name="link">Линк документа ("0" — новый)</param>
        /// <param name="list">Список документов (может быть null)</param>
        public Document(IDocumentSchema schema, string link, IDocumentList list)
            : this(schema, new DocumentController(), new DocumentView(), link, list)
        {
        }

        protected Document(IDocumentSchema schema, IDocControllerBase controller, IDocViewBase view, string link,
                           IDocumentList list)
            : base(schema, controller, view, link, list)
        {
            // Only negative links, meaning local documents, start cacheable; "0" and server links
            // do not.
            m_isCacheable = link != null && link.StartsWith("-");
            // значения, записанные в модель (формами документа, плагинами), показывает отображение
            ColumnChangedHandler.ColumnChanged += OnValidate;
        }

        #endregion

        #region Свойства

        public string Link
        {
            get { return m_link; }
        }

        /// <summary>
        /// Документ сохранен в кэше пользователя (локальный)
        /// </summary>
        public bool IsCached
        {
            get { return ObjectManager.IsCached(this); }
        }

        public bool IsCacheable
        {
            get { return m_isCacheable; }
            set { m_isCacheable = value; }
        }

        public ServerResult LoadResult
        {
            get { return m_loadResult; }
            set { m_loadResult = value; }
        }

        #endregion

        #region Таблицы

        public override void FillDocument()
        {
            // Without loaded values the document keeps its current ones.
            if (m_loadedValues == null)
                return;
            // The loaded set is taken over, not copied.
            ReplaceValues(m_loadedValues);
            RefreshView();
        }

        public bool ClearRows(string alias)
        {
            DataTable table = GetTable(alias);
            if (table == null)
                return false;
            // Rows are cleared in the table directly, so ColumnChanged is not raised.
            table.Rows.Clear();
            return true;
        }

        #endregion

        #region Сохранение локально и в списке

        /// <summary>
        /// Сохранение документа в кэше пользователя (с правкой, не перенесенной из формы); новый документ получает отрицательный линк
        /// </summary>
        public bool SaveToLocal()
        {
            // Edits still open in the form are ended first so they reach the saved values.
            UpdateData();
            if (Misc.IsStringEmpty(m_link) || m_link == "0")
                m_link = (-DateTime.Now.Ticks % 1000000000).ToString();
            // A server document saved this way becomes cacheable as well.
            m_isCacheable = true;
            ObjectManager.SaveCached(this, m_documentValues);
            // The result reports whether the cache now holds the document under its link.
            return IsCached;
        }

        /// <summary>
        /// Добавление (обновление) документа в списке
        /// </summary>
        public void AddToList()
        {
            if (m_owner != null)
                m_owner.AddLocalDocument(this);
        }

        #endregion

        #region Свойства документа

        /// <summary>
        /// Список, в котором показывается документ (может быть null)
        /// </summary>
        public IDocumentList Owner
        {
            get { return m_owner; }
        }

        /// <summary>
        /// Новый документ (не сохранен на сервере): линк "0" или отрицательный (локальный)
        /// </summary>
        public bool IsNewDocument
        {
            get { return !IsServerDocument; }
        }

        /// <summary>
        /// Документ сохранен на сервере (положительный линк)
        /// </summary>
        public bool IsServerDocument
        {
            // Links that are non-numeric, "0", negative or beyond int range count as new.
            get { int link; return int.TryParse(m_link, out link) && link > 0; }
        }

        /// <summary>
        /// Номер документа (поле NUMDOC шапки)
        /// </summary>
        public string Number
        {
            // The table with alias number "1" is the header.
            get { return GetText(new DataCoordinates(Schema.ResolveAlias("1"), "NUMDOC")); }
        }

        public Type GetColumnType(DataCoordinates coord)
        {
            DataTable table = GetTable(coord.Alias);
            return table != null && table.Columns.Contains(coord.Field) ? table.Columns[coord.Field].DataType : typeof(string);
        }

        #endregion

        #region Сохранение на сервере

        private string m_saveGuid;

        /// <summary>
        /// Перенос правок из отображения в модель
        /// </summary>
        public void UpdateData()
        {
            var view = m_docViewBase as DocumentView;
            if (view != null)
                view.EndEdit();
        }

        /// <summary>
        /// Скрипт сохранения: значения всех таблиц строками в SYS_TABLE (по строке на ячейку); SQL сохранения схемы
        /// (SaveObjectMethodSQL) добавляет вызывающий (LsDocument)
        /// </summary>
        protected string GetSQLSaveScript()
        {
            var script = new StringBuilder();
            // m_saveGuid must be set before the script is built, because every line carries it;
            // SaveToServer sets it first.
            foreach (DataTable table in m_documentValues.Tables)
                for (int row = 0; row < table.Rows.Count; row++)
                    foreach (DataColumn column in table.Columns)
                    {
                        // LINK_UP and NROW are skipped; the row index itself is written into the
                        // NROW column of SYS_TABLE.
                        if (column.ColumnName == "LINK_UP" || column.ColumnName == "NROW")
                            continue;
                        object value = table.Rows[row][column];
                        // DBNull becomes SQL null, and dates keep only the day as yyyy-MM-dd.
                        // Other values use the invariant culture, so 1234.5 gives '1234.5'. Single
                        // quotes are doubled, so it's becomes 'it''s'.
                        string text = value == DBNull.Value ? "null" : "'" + (value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd")
                                      : Convert.ToString(value, CultureInfo.InvariantCulture)).Replace("'", "''") + "'";
                        // One insert per cell. For example, a 5-column header and a 3 x 4 table
                        // give 17 lines, less any skipped columns.
                        script.AppendFormat("insert into SYS_TABLE (RID, OBJ_CODE, CALIAS, NROW, FIELD, VALUE) values ('{0}', '{1}', '{2}', {3}, '{4}', {5})\r\n",
                                            m_saveGuid, Schema.ObjectCode, table.TableName, row, column.ColumnName, text);
                    }
            return script.ToString();
        }

        /// <summary>
        /// Проверка значения поля, записанного в модель: отображение показывает значение модели
        /// </summary>
        public virtual bool OnValidate(IDataCoordinates coord, object value)
        {
            // The view's result is returned, so a view can refuse the value; with no view it is
            // accepted.
            return m_docViewBase == null || m_docViewBase.SetValue(coord, value);
        }

        /// <summary>
        /// Сохранение на сервере (веб-метод SaveDocument: скрипт, контроль CHECK, SAVE или SAVE_DOC).
        /// Документ, открытый в форме, показывает протокол контроля или сохранения и получает линк сервера;
        /// без формы (передача из журнала, в фоне) результат обрабатывает вызывающий.
        /// </summary>
        public SaveDocumentResult SaveToServer()
        {
            var view = m_docViewBase as DocumentView;
            // передача из FormTransferDocumets (фоновый поток) - как без формы: протоколы показывает она, документ ищет по локальному линку
            bool inForm = view != null && view.IsDrawn && !System.Threading.Thread.CurrentThread.IsThreadPoolThread;
            // A fresh id per attempt marks the script rows of this attempt.
            m_saveGuid = Guid.NewGuid().ToString();
            ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            if (!srv.S)
            {
                if (inForm)
                    CommonUtils.ShowErrMsg(srv, "Нет соединения с сервером");
                // Er carries the failure and Ln stays empty, which callers read as not saved.
                return new SaveDocumentResult { Er = srv.U };
            }
            // Decided before the link can change below.
            bool newSave = !IsServerDocument;
            // The primary file is uploaded only on a first save. This runs before the script is
            // built, so the PATH and LINK_DOC it writes are saved too. An upload error stops the
            // save.
            string primaryError = newSave && Schema is PrimaryDocumentSchema ? AddPrimaryFile(srv.Service) : null;
            if (primaryError != null)
                return new SaveDocumentResult { Er = primaryError };
            string script = GetSQLSaveScript();
            ClientLogger.Debug(string.Format("Сохранение документа [{0}] на сервере", GetSaveId()));
            SaveDocumentResult result = srv.Service.SaveDocument(SmartClientSettings.ConnectionString, m_link, Schema.ObjectCode,
                                                                 Misc.SerializeAndCompress(new[] { script, script }), false, newSave, m_saveGuid);
            // Without a form the caller gets the raw result; link, cache and list are left
            // unchanged here.
            if (!inForm)
                return result;
            // When not saved, the control report is shown in place of the save report, if there is
            // one.
            byte[] html = Misc.IsStringEmpty(result.Ln) && result.CDR != null ? result.CDR.Ht : result.Ht;
            if (Misc.IsStringEmpty(result.Ln))
                ClientLogger.Error(string.Format("Документ [{0}] не сохранен: {1}", GetSaveId(), result.Er));
            else
            {
                // Kept to map the local document to its server link in the list.
                string oldLink = m_link;
                // The cache entry is removed before the link changes, because GetSaveId contains
                // the link.
                if (IsCached)
                    ObjectManager.DeleteFromCache(this);
                m_link = result.Ln;
                m_isCacheable = false;
                // Ln must be an integer here, or Parse throws.
                SetValue(new DataCoordinates(Schema.ResolveAlias("1"), "LINK"), int.Parse(m_link));
                // форма показывает документ, как его сохранил сервер (вычисленные суммы), как при открытии
                if (GetFromWebService(srv.Service).S)
                    RefreshView();
                // Only local (negative) links are remapped in the list.
                if (m_owner != null && oldLink.StartsWith("-"))
                    m_owner.UpdateSavedLinks(new[] { new[] { oldLink, m_link } });
                AddToList();
            }
            // A report takes precedence over the error message box.
            if (html != null)
                new FormPrint(Misc.UnPackData<string>(html)).Show();
            else if (!Misc.IsStringEmpty(result.Er))
                MessageBox.Show(result.Er, "Ошибка сохранения документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return result;
        }

        /// <summary>
        /// Первичный документ: файл FILENAME передается на сервер (AddPrimaryDocument), его путь на сервере пишется в PATH,
        /// линк документа списка первичных — в LINK_DOC. Возвращает сообщение об ошибке или null.
        /// </summary>
        private string AddPrimaryFile(KSSmartService service)
        {
            string alias = Schema.ResolveAlias("1");
            // A missing or empty file name makes ReadAllBytes throw, and its message is returned.
            string file = GetText(new DataCoordinates(alias, "FILENAME"));
            try
            {
                byte[] bytes = File.ReadAllBytes(file);
                bool compress = SmartClientSettings.CompressPrimary;
                // The compression flag is sent along so the server knows how the bytes are packed.
                ServerQueryResult added = service.AddPrimaryDocument(SmartClientSettings.ConnectionString,
                                                                     compress ? ZipHelper.Compress(bytes) : bytes, Path.GetFileName(file), compress);
                if (!added.S)
                    return added.L;
                SetValue(new DataCoordinates(alias, "PATH"), added.D);
                var list = m_owner as IPrimaryDocumentList;
                // LINK_DOC is set only when the owner is a list of primary documents.
                if (list != null)
                    SetValue(new DataCoordinates(alias, "LINK_DOC"), list.Link);
                return null;
            }
            catch (Exception e)
            {
                ClientLogger.Error(string.Format("Ошибка передачи файла первичного документа {0}", file), e);
                return e.Message;
            }
        }

        /// <summary>
        /// Сохранение созданного документа на сервере из формы; после сохранения форма закрывается
        /// </summary>
        public object AddDocSave(FormDocument form, object[] args)
        {
            return SaveAndClose(form);
        }

        /// <summary>
        /// Сохранение отредактированного документа (link "-1" — текущий линк документа)
        /// </summary>
        public object EditDocSave(FormDocument form, string link, object[] args)
        {
            // Any other link replaces the document's link before saving.
            if (link != "-1")
                m_link = link;
            return SaveAndClose(form);
        }

        private object SaveAndClose(Form form)
        {
            UpdateData();
            SaveDocumentResult result = SaveToServer();
            // Not saved: the form stays open and null is returned.
            if (Misc.IsStringEmpty(result.Ln))
                return null;
            if (form != null)
            {
                form.DialogResult = DialogResult.OK;
                form.Close();
            }
            return result.Ln;
        }

        #endregion

        #region Реестр наложений и перенос строк

        /// <summary>
        /// Добавление записи в реестр наложений.
        /// args: номер таблицы реестра, поле ключа, поле шапки с ключом, поле значения, поле шапки со значением, поле номера строки
        /// </summary>
        public void AddDocAlias(string[] args)
        {
            DataTable table = GetTable(Schema.ResolveAlias(args[0]));
            if (table == null)
                return;
            DataRow row = table.NewRow();
            // The row is added before filling so IndexOf gives its number; the fourth row gets 3.
            table.Rows.Add(row);
            // args needs at least six items; values come from the header, not from args.
            FillAliasRow(row, args);
            RefreshView();
        }

        /// <summary>
        /// Изменение записи реестра с ключом из шапки (нет такой — добавление); args как у AddDocAlias
        /// </summary>
        public void EditDocAlias(string[] args)
        {
            // Only the first matching row is changed.
            DataRow row = FindAliasRows(args).FirstOrDefault();
            if (row == null)
                AddDocAlias(args);
            else
            {
                FillAliasRow(row, args);
                RefreshView();
            }
        }

        /// <summary>
        /// Удаление записей реестра с ключом из шапки. args: номер таблицы реестра, поле ключа, поле шапки с ключом
        /// </summary>
        public void DelDocAlias(string[] args)
        {
            // FindAliasRows returns an array, so rows can be removed while looping over it.
            foreach (DataRow row in FindAliasRows(args))
                row.Table.Rows.Remove(row);
            RefreshView();
        }

        private object HeaderValue(string field)
        {
            // A missing header value becomes DBNull so it can be written into rows.
            return GetValue(new DataCoordinates(Schema.ResolveAlias("1"), field)) ?? DBNull.Value;
        }

        private DataRow[] FindAliasRows(string[] args)
        {
            DataTable table = GetTable(Schema.ResolveAlias(args[0]));
            // Fewer than three args or an unknown table finds nothing.
            if (table == null || args.Length < 3)
                return new DataRow[0];
            // Keys compare as text; null and DBNull both convert to an empty string.
            string key = Convert.ToString(HeaderValue(args[2]));
            return table.Rows.Cast<DataRow>().Where(r => Convert.ToString(r[args[1]]) == key).ToArray();
        }

        private void FillAliasRow(DataRow row, string[] args)
        {
            row[args[1]] = HeaderValue(args[2]);
            row[args[3]] = HeaderValue(args[4]);
            // The row-number field is optional. Rows keep the number they had when written and are
            // not renumbered on deletion.
            if (row.Table.Columns.Contains(args[5]))
                row[args[5]] = row.Table.Rows.IndexOf(row);
        }

        /// <summary>
        /// Строка в набор данных: значение args[2] в поле args[1] всех строк таблицы с номером args[0]
        /// </summary>
        public void bStringfDS(string[] args)
        {
            DataTable table = args == null || args.Length < 3 ? null : GetTable(Schema.ResolveAlias(args[0]));
            if (table == null)
                return;
            for (int i = 0; i < table.Rows.Count; i++)
                SetValue(new MultiRowCoord(table.TableName, args[1], i), args[2]);
            RefreshView();
        }

        /// <summary>
        /// Дополнительные реквизиты корреспондента (руководитель, бухгалтер) и исполнителя (веб-метод SetAddAttr)
        /// </summary>
        /// <param name="corrField">Поле шапки со ссылкой на корреспондента</param>
        /// <param name="aliasNo">Номер таблицы, в одноименные поля которой пишутся реквизиты</param>
        public void SetAddAttr(string corrField, string aliasNo)
        {
            ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            // A failed connection is passed on as the error result.
            ServerResult result = srv.S ? srv.Service.SetAddAttr(SmartClientSettings.ConnectionString, Convert.ToString(HeaderValue(corrField))) : (ServerResult)srv;
            // A result without data sets nothing and shows no message.
            if (CommonUtils.ShowErrMsg(result, "Ошибка получения реквизитов") || ((ServerQueryResult)result).D == null)
                return;
            DataTable attrs = Misc.UnPackData<DataTable>(((ServerQueryResult)result).D as byte[]);
            string alias = Schema.ResolveAlias(aliasNo);
            foreach (DataColumn column in attrs.Columns)
                SetValue(new DataCoordinates(alias, column.ColumnName), attrs.Rows[0][column]);
            RefreshView();
        }

        /// <summary>
        /// Перенос строк (кандидатов) из таблицы fromAlias в таблицу toAlias (одноименные поля)
        /// </summary>
        public void MoveCandidates(string fromAlias, string toAlias)
        {
            DataTable from = GetTable(Schema.ResolveAlias(fromAlias));
            DataTable to = GetTable(Schema.ResolveAlias(toAlias));
            if (from == null || to == null)
                return;
            foreach (DataRow row in from.Rows)
            {
                DataRow copy = to.NewRow();
                foreach (DataColumn column in from.Columns)
                    if (to.Columns.Contains(column.ColumnName) && column.ColumnName != "LINK")
                        copy[column.ColumnName] = row[column];
                to.Rows.Add(copy);
            }
            // Source rows are cleared only after all copies are added.
            from.Rows.Clear();
            RefreshView();
        }

        private void RefreshView()
        {
            var view = m_docViewBase as DocumentView;
            if (view != null)
                view.Refresh();
        }

        #endregion

        #region Копирование

        /// <summary>
        /// Превращает документ в новую копию загруженного документа
        /// </summary>
        /// <param name="linkPrevDocument">Сослаться в копии на исходный документ</param>
        public bool MakeCopy(bool linkPrevDocument)
        {
            ObjectManager manager = ObjectManager.PrepareManager(this);
            // Values are loaded under the current link first; a failed load leaves the document
            // unchanged.
            if (manager == null || manager.Load() == null)
                return false;
            string source = m_link;
            // "0" marks a new document, so a later SaveToServer does a first save.
            m_link = "0";
            foreach (DataTable table in m_documentValues.Tables)
                foreach (DataRow row in table.Rows)
                {
                    // LINK and LINK_UP are cleared in every table so the copy does not point at
                    // the source's rows.
                    if (table.Columns.Contains("LINK"))
                        row["LINK"] = DBNull.Value;
                    if (table.Columns.Contains("LINK_UP"))
                        row["LINK_UP"] = DBNull.Value;
                }
            DataTable header = GetTable(Schema.ResolveAlias("1"));
            if (linkPrevDocument && header != null && header.Rows.Count > 0)
            {
                // The column is added if the header lacks it; the source link goes only into the
                // first header row.
                if (!header.Columns.Contains(LINK_CLASS_COLUMN))
                    header.Columns.Add(LINK_CLASS_COLUMN);
                header.Rows[0][LINK_CLASS_COLUMN] = source;
            }
            return true;
        }

        /// <summary>
        /// Копирование документа в черновики (локальные документы) в фоне; по окончании — Copied
        /// </summary>
        public void CopyToDraftAsync(bool linkPrevDocument)
        {
            // SaveToLocal runs only if MakeCopy succeeded.
            Utils.StartToWork(delegate(object sender, DoWorkEventArgs e) { e.Result = MakeCopy(linkPrevDocument) && SaveToLocal(); },
                              delegate(object sender, RunWorkerCompletedEventArgs e)
                                  {
                                      // e.Result is read only without an error, since reading it
                                      // after an error throws.
                                      bool copied = e.Error == null && (bool)e.Result;
                                      if (copied)
                                          AddToList();
                                      else
                                          ClientLogger.Error("Ошибка копирования документа в черновики", e.Error);
                                      // Copied is raised on both success and failure.
                                      if (Copied != null)
                                          Copied(this, copied ? OperationResult.Success : OperationResult.Error);
                                  }, null);
        }

        #endregion

        #region IManagableObject, IGetable

        public Type[] GetSerializeTypes()
        {
            return new[] { typeof(DataSet) };
        }

        public string GetSaveId()
        {
            // For example, code DOC with link -123 gives DOC#-123, so the id changes with the
            // link.
            return string.Format("{0}#{1}", Schema.ObjectCode, m_link);
        }

        public object LoadCached(object data)
        {
            // Cached data that is not a DataSet leaves the values null.
            m_documentValues = data as DataSet;
            return m_documentValues;
        }

        public ServerResult GetFromWebService(KSSmartService service)
        {
            ServerQueryResult result = service.GetDocumentValues(SmartClientSettings.ConnectionString, Schema.ObjectCode,
                                                                 m_link, false, null);
            if (!result.S)
                return result;
            m_documentValues = Misc.UnPackData<DataSet>(result.D as byte[]);
            // A null set counts as a failure.
            return ServiceWrapper.GetResultObject(m_documentValues, m_documentValues != null);
        }

        #endregion

        #region Действия журнала: проверка локальных документов

        /// <summary>
        /// Проверка локальных документов перед передачей: незаполненные обязательные поля (REQUIRED схемы).
        /// Результат — по документу с замечаниями массив замечаний {линк, поле, сообщение}.
        /// </summary>
        public static string[][][] CheckLocalDocs(string objectCode, string[] links)
        {
            var errors = new System.Collections.Generic.List<string[][]>();
            var schema = new DocumentSchema(objectCode);
            ObjectManager manager = ObjectManager.PrepareManager(schema);
            // A schema load failure gives an empty result, the same as no errors.
            if (manager == null || manager.Load() == null)
                return errors.ToArray();
            foreach (string link in links)
            {
                var doc = new Document(schema, link, null);
                // Links missing from the cache are skipped without an error.
                if (!ObjectManager.IsCached(doc) || ObjectManager.LoadCached(doc) == null)
                    continue;
                var docErrors = new System.Collections.Generic.List<string[]>();
                foreach (Classes.ColumnDescription column in schema.ControlsList)
                {
                    var coord = new Classes.DataCoordinates(column.Alias, column.FieldData);
                    // Only fields whose table has exactly one row are checked. REQUIRED must be
                    // "1", and a missing column skips the check.
                    if (column.Row.Table.Columns.Contains("REQUIRED") && Convert.ToString(column.Row["REQUIRED"]) == "1"
                        && doc.GetRowCount(column.Alias) == 1 && doc.HasColumn(coord) && Misc.IsStringEmpty(doc.GetText(coord)))
                        docErrors.Add(new[] { link, column.FieldData, string.Format("Не заполнено поле «{0}»", column.Title) });
                }
                if (docErrors.Count > 0)
                    errors.Add(docErrors.ToArray());
            }
            return errors.ToArray();
        }

        #endregion
    }
}
