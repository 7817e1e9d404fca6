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

        /// <summary>
        /// Новый документ (еще не сохранен ни локально, ни на сервер)
        /// </summary>
        public bool IsNewDocument
        {
            get { return Misc.IsStringEmpty(m_link) || m_link == "0"; }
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
    }
}
