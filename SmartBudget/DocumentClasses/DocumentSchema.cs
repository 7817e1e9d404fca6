/*
 * Describes one kind of document: its code, name, rights mask, SQL method texts, list and form
 * columns, alias relations and template values. InitModel fills it and is reached in two ways.
 * GetFromWebService calls it after the server returns packed schema data, and LoadCached calls it
 * with an ObjectSchema read back from the cache under GetSaveId. Until one of them succeeds, the
 * fields keep their defaults and the column lists and relations stay empty. ResolveAlias turns a
 * table's order number into its table name for models such as DocBase.
 */
using System;
using System.Collections.Generic;
using System.Data;
using KSCommon.Services;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.DocumentClasses
{
    /// <summary>
    /// Схема вида документа (веб-метод GetSchema: obj, GET_OBJECT_FIELDS, EDIT_ALIASES, EDIT),
    /// в кэше — Schemes/schema_&lt;КОД&gt;.xml
    /// </summary>
    public class DocumentSchema : IDocumentSchema, IManagableObject, IGetable, ICacheable, ILoadResult
    {
        #region Поля

        /// <summary>
        /// Set by the constructor. If it is empty, InitModel takes it from the CODE property.
        /// </summary>
        protected string m_objectCode;
        protected DataSet m_documentValues;
        private ServerResult m_loadResult;
        private bool m_isCacheable = true;
        private string m_objectName = "";
        private string m_objectLink = "";
        /// <summary>
        /// Kept when the loaded CLOSE_CODE is empty.
        /// </summary>
        private string m_closeCode = "LINK";
        private string m_removeSql = "";
        private string m_saveSql = "";
        /// <summary>
        /// Default mask, kept when the loaded properties give no OBJECT_ACCESS.
        /// </summary>
        private int m_objectAccess = 63;
        private readonly List<ColumnDescription> m_docListColumns = new List<ColumnDescription>();
        private readonly List<ColumnDescription> m_controlsList = new List<ColumnDescription>();
        private readonly RelationsCollection m_relations = new RelationsCollection();
        private GridSettings m_gridSettings;

        #endregion

        /// <param name="objectCode">Код вида документа ("" — схема читается потом из файла)</param>
        public DocumentSchema(string objectCode)
        {
            m_objectCode = objectCode ?? "";
        }

        #region Свойства

        public string ObjectCode { get { return m_objectCode; } }
        public string ObjectName { get { return m_objectName; } }
        public string ObjectLink { get { return m_objectLink; } }
        public string CloseCode { get { return m_closeCode; } }

        /// <summary>
        /// Маска прав на вид документа (для инструментов панели)
        /// </summary>
        public int ObjectAcess { get { return m_objectAccess; } }

        public string RemoveObjectMethodSQL { get { return m_removeSql; } }
        public string SaveObjectMethodSQL { get { return m_saveSql; } }

        public DataSet DocumentValues
        {
            get { return m_documentValues; }
            set { m_documentValues = value; }
        }

        public List<ColumnDescription> DocListColumns { get { return m_docListColumns; } }
        public List<ColumnDescription> ControlsList { get { return m_controlsList; } }
        public RelationsCollection Relations { get { return m_relations; } }

        public GridSettings GridSettings
        {
            // Created on first use with the current code. InitModel replaces it so that it follows
            // a code read from the schema.
            get { return m_gridSettings ?? (m_gridSettings = new GridSettings(m_objectCode)); }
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

        /// <summary>
        /// Имя таблицы документа по номеру набора строк EDIT ("1", "2", ...); иначе — само имя
        /// </summary>
        public virtual string ResolveAlias(string aliasNo)
        {
            // Relations store the order minus one, so adding one restores the order. Example: an
            // alias row with orders 2 is stored as Number 1 and matches "2". The first matching
            // relation wins.
            foreach (Relation relation in m_relations)
                if ((relation.Number + 1).ToString() == aliasNo)
                    return relation.ChildTable;
            // With no match the input is returned unchanged, which GetDataTableCopy(int) takes to
            // mean there is no table.
            return aliasNo;
        }

        #region Разбор схемы

        /// <summary>
        /// Заполнение схемы из описания объекта; не null — успешно
        /// </summary>
        protected virtual object InitModel(ObjectSchema schemaObject)
        {
            // A schema needs at least one properties row and two field tables, one for list
            // columns and one for form controls. Otherwise null signals failure, and none of the
            // fields are changed.
            if (schemaObject == null || schemaObject.ObjectProperties == null || schemaObject.ObjectFields == null
                || schemaObject.ObjectProperties.Tables[0].Rows.Count == 0 || schemaObject.ObjectFields.Tables.Count < 2)
                return null;

            // Only the first properties row is read.
            DataRow properties = schemaObject.ObjectProperties.Tables[0].Rows[0];
            if (Misc.IsStringEmpty(m_objectCode))
                m_objectCode = Read(properties, "CODE");
            m_objectLink = Read(properties, "LINK");
            m_objectName = Read(properties, "NAME");
            if (!Misc.IsStringEmpty(Read(properties, "CLOSE_CODE")))
                m_closeCode = Read(properties, "CLOSE_CODE");
            // TryParse writes 0 on failure, so a non-numeric OBJECT_ACCESS gives 0, while an empty
            // one is reset to the default on the next line. Example: "abc" gives 0 and "" gives
            // 63.
            int.TryParse(Read(properties, "OBJECT_ACCESS"), out m_objectAccess);
            if (Misc.IsStringEmpty(Read(properties, "OBJECT_ACCESS")))
                m_objectAccess = 63;
            m_removeSql = Read(properties, "REMOVE_OBJECT_METHOD_SQL");
            m_saveSql = Read(properties, "SAVE_OBJECT_METHOD_SQL");

            // The lists are cleared first, so a repeated load replaces their contents instead of
            // appending to them.
            m_docListColumns.Clear();
            foreach (DataRow row in schemaObject.ObjectFields.Tables[0].Rows)
                m_docListColumns.Add(new ColumnDescription(row));
            m_controlsList.Clear();
            foreach (DataRow row in schemaObject.ObjectFields.Tables[1].Rows)
                m_controlsList.Add(new ColumnDescription(row));

            m_relations.Clear();
            if (schemaObject.ObjectAliases != null && schemaObject.ObjectAliases.Tables.Count > 0)
                foreach (DataRow row in schemaObject.ObjectAliases.Tables[0].Rows)
                {
                    // Alias names are lowercased and orders are shifted to zero-based. Multi-row
                    // tables get "LINK_UP" and "1"; the others get "" and "0".
                    bool multirow = Read(row, "multirow") == "1";
                    m_relations.Add(new Relation(Read(row, "calias").ToLower(), Convert.ToInt32(row["orders"]) - 1,
                                                 multirow ? "LINK_UP" : "", multirow ? "1" : "0"));
                }

            // Taken by reference. Each DocBase copies it for its own document.
            m_documentValues = schemaObject.DocumentValues;
            m_gridSettings = new GridSettings(m_objectCode);
            // The loaded object serves as the non-null success marker. LoadCached returns it, and
            // GetFromWebService wraps it in its result.
            return schemaObject;
        }

        private static string Read(DataRow row, string column)
        {
            // A missing column or a DBNull reads as empty text. Other values are converted to text
            // and trimmed.
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value ? Convert.ToString(row[column]).Trim() : "";
        }

        #endregion

        #region IManagableObject, IGetable

        public Type[] GetSerializeTypes()
        {
            // Lists ObjectSchema, the type that LoadCached expects to receive.
            return new[] { typeof(ObjectSchema) };
        }

        public virtual string GetSaveId()
        {
            // The key depends on the code, so it changes when InitModel fills an empty code.
            return "schema_" + m_objectCode;
        }

        public object LoadCached(object data)
        {
            // Data of any other type becomes null through the as-cast and is rejected by
            // InitModel.
            return InitModel(data as ObjectSchema);
        }

        public ServerResult GetFromWebService(KSSmartService service)
        {
            ClientLogger.Debug(string.Format("Загрузка схемы документа [{0}] с сервера", m_objectCode));
            ServerQueryResult result = service.GetSchema(SmartClientSettings.ConnectionString, m_objectCode);
            // A failed server result is passed back unchanged.
            if (!result.S)
                return result;
            // result.D as byte[] is null for any payload that is not a byte array.
            var schemaObject = Misc.UnPackData<ObjectSchema>(result.D as byte[]);
            // An incomplete schema becomes a failed result carrying two messages, the second
            // naming the object code.
            if (InitModel(schemaObject) == null)
                return ServiceWrapper.GetResultObject(null, false, "Схема документа не получена.",
                                                      string.Format("Неполная схема объекта {0}", m_objectCode));
            return ServiceWrapper.GetResultObject(schemaObject, true);
        }

        #endregion
    }

    /// <summary>
    /// Схема первичных (отсканированных) документов
    /// </summary>
    public class PrimaryDocumentSchema : DocumentSchema
    {
        /// <summary>
        /// Fixed code for scanned primary documents; everything else comes from the base class
        /// loading.
        /// </summary>
        public PrimaryDocumentSchema() : base("DOCUMENT_MODE_PRIMARY_IMAGE")
        {
        }
    }
}
