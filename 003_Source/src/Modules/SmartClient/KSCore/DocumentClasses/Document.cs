using System;
using System.ComponentModel;
using System.Data;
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
            m_isCacheable = link != null && link.StartsWith("-");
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

        public bool ClearRows(string alias)
        {
            DataTable table = GetTable(alias);
            if (table == null)
                return false;
            table.Rows.Clear();
            return true;
        }

        #endregion

        #region Сохранение локально и в списке

        /// <summary>
        /// Сохранение документа в кэше пользователя; новый документ получает отрицательный линк
        /// </summary>
        public bool SaveToLocal()
        {
            if (Misc.IsStringEmpty(m_link) || m_link == "0")
                m_link = (-DateTime.Now.Ticks % 1000000000).ToString();
            m_isCacheable = true;
            ObjectManager.SaveCached(this, m_documentValues);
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

        #region Копирование

        /// <summary>
        /// Превращает документ в новую копию загруженного документа
        /// </summary>
        /// <param name="linkPrevDocument">Сослаться в копии на исходный документ</param>
        public bool MakeCopy(bool linkPrevDocument)
        {
            ObjectManager manager = ObjectManager.PrepareManager(this);
            if (manager == null || manager.Load() == null)
                return false;
            string source = m_link;
            m_link = "0";
            foreach (DataTable table in m_documentValues.Tables)
                foreach (DataRow row in table.Rows)
                {
                    if (table.Columns.Contains("LINK"))
                        row["LINK"] = DBNull.Value;
                    if (table.Columns.Contains("LINK_UP"))
                        row["LINK_UP"] = DBNull.Value;
                }
            DataTable header = GetTable(Schema.ResolveAlias("1"));
            if (linkPrevDocument && header != null && header.Rows.Count > 0)
            {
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
            Utils.StartToWork(delegate(object sender, DoWorkEventArgs e) { e.Result = MakeCopy(linkPrevDocument) && SaveToLocal(); },
                              delegate(object sender, RunWorkerCompletedEventArgs e)
                                  {
                                      bool copied = e.Error == null && (bool)e.Result;
                                      if (copied)
                                          AddToList();
                                      else
                                          ClientLogger.Error("Ошибка копирования документа в черновики", e.Error);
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
            return string.Format("{0}#{1}", Schema.ObjectCode, m_link);
        }

        public object LoadCached(object data)
        {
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
            return ServiceWrapper.GetResultObject(m_documentValues, m_documentValues != null);
        }

        #endregion

        #region Действия журнала: передача на сервер и проверка локальных документов (задача 8)

        /// <summary>
        /// Новый документ (нет на сервере: линк "0" или отрицательный)
        /// </summary>
        public bool IsNewDocument
        {
            get { return Misc.IsStringEmpty(m_link) || m_link == "0" || m_link.StartsWith("-"); }
        }

        /// <summary>
        /// Документ сохранен на сервере (изменения могут лежать в кэше)
        /// </summary>
        public bool IsServerDocument
        {
            get { return !IsNewDocument; }
        }

        /// <summary>
        /// Номер документа (поле NUMDOC шапки)
        /// </summary>
        public string Number
        {
            get { return GetText(new Classes.DataCoordinates(Schema.ResolveAlias("1"), "NUMDOC")); }
        }

        /// <summary>
        /// Сохранение на сервере (SaveDocument): значения всех таблиц строками в SYS_TABLE, контроль и сохранение.
        /// Линк сохраненного документа — в Ln, протоколы контроля и сохранения — в CDR.Ht и Ht.
        /// </summary>
        public SaveDocumentResult SaveToServer()
        {
            try
            {
                ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if (!srv.S)
                    return new SaveDocumentResult { Er = srv.U };
                string guid = Guid.NewGuid().ToString().ToUpper();
                var script = new System.Text.StringBuilder();
                foreach (DataTable table in m_documentValues.Tables)
                    for (int i = 0; i < table.Rows.Count; i++)
                        foreach (DataColumn column in table.Columns)
                        {
                            object value = table.Rows[i][column];
                            if (value == DBNull.Value || column.ColumnName == "LINK_UP" || column.ColumnName == "NROW")
                                continue;
                            string text = value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd")
                                        : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                            script.AppendFormat("insert into SYS_TABLE (RID, OBJ_CODE, CALIAS, NROW, FIELD, VALUE) values ('{0}', '{1}', '{2}', {3}, '{4}', '{5}')\r\n",
                                                guid, Schema.ObjectCode, table.TableName, i, column.ColumnName, text.Replace("'", "''"));
                        }
                byte[] data = Misc.SerializeAndCompress(new[] { script.ToString(), script.ToString() });
                return srv.Service.SaveDocument(SmartClientSettings.ConnectionString, IsNewDocument ? "-1" : m_link,
                                                Schema.ObjectCode, data, false, IsNewDocument, guid);
            }
            catch (Exception e)
            {
                ClientLogger.Error("Ошибка сохранения документа на сервере", e);
                return new SaveDocumentResult { Er = "Ошибка сохранения документа. " + e.Message };
            }
        }

        /// <summary>
        /// Проверка локальных документов перед передачей: незаполненные обязательные поля (REQUIRED схемы).
        /// Результат — по документу с замечаниями массив замечаний {линк, поле, сообщение}.
        /// </summary>
        public static string[][][] CheckLocalDocs(string objectCode, string[] links)
        {
            var errors = new System.Collections.Generic.List<string[][]>();
            var schema = new DocumentSchema(objectCode);
            ObjectManager manager = ObjectManager.PrepareManager(schema);
            if (manager == null || manager.Load() == null)
                return errors.ToArray();
            foreach (string link in links)
            {
                var doc = new Document(schema, link, null);
                if (!ObjectManager.IsCached(doc) || ObjectManager.LoadCached(doc) == null)
                    continue;
                var docErrors = new System.Collections.Generic.List<string[]>();
                foreach (Classes.ColumnDescription column in schema.ControlsList)
                {
                    var coord = new Classes.DataCoordinates(column.Alias, column.FieldData);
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
