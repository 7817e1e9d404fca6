/*
 * Loads the complex parameters either from the server procedure or from a cached table, and keeps
 * the result in static fields. Both GetFromWebService and LoadCached pass a table to Apply, which
 * requires code and value columns, copies the TITLE row's value into the static title and marks
 * the data loaded. Because this state is static, Title and Loaded reflect whichever instance
 * applied a table last.
 */
using System;
using System.Data;
using KSCommon.Services;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Service
{
    /// <summary>
    /// Параметры комплекса (наименование и т.п.): процедура GET_COMPLEX_DATA, кэш complexdata.xml.
    /// Строки: code, value.
    /// </summary>
    public class ComplexData : IManagableObject, IGetable
    {
        #region Константы

        private const string SaveId = "complexdata";
        private const string Query = "exec GET_COMPLEX_DATA";
        private const string TitleCode = "TITLE";

        #endregion

        #region Статические поля

        private static string m_title = "";
        private static bool m_loaded;

        #endregion

        #region Поля

        private ServerResult m_loadResult;

        #endregion

        #region Статические свойства

        /// <summary>
        /// Наименование комплекса
        /// </summary>
        public static string Title
        {
            get { return m_title; }
        }

        /// <summary>
        /// Параметры комплекса загружены
        /// </summary>
        public static bool Loaded
        {
            get { return m_loaded; }
        }

        #endregion

        #region ILoadResult

        public ServerResult LoadResult
        {
            get { return m_loadResult; }
            set { m_loadResult = value; }
        }

        #endregion

        #region IManagableObject

        public Type[] GetSerializeTypes()
        {
            // The cached object is a DataTable, matching what GetFromWebService returns as data.
            return new[] { typeof(DataTable) };
        }

        public string GetSaveId()
        {
            return SaveId;
        }

        public object LoadCached(object data)
        {
            // Returns the cached object only if it parsed; null marks the cache entry as unusable.
            return Apply(data as DataTable) ? data : null;
        }

        #endregion

        #region IGetable

        public ServerResult GetFromWebService(KSSmartService service)
        {
            ClientLogger.Debug("Загрузка параметров комплекса с сервера");
            // The query text is serialized and compressed before sending, and the connection
            // string comes from the static settings.
            ServerQueryResult result = service.ExecutePackedDataSet(SmartClientSettings.ConnectionString,
                                                                    Misc.SerializeAndCompress(Query));
            // A failed server result is passed back unchanged.
            if (!result.S)
                return result;

            var dataSet = Misc.UnPackData<DataSet>(result.D as byte[]);
            // Only the first table of the returned DataSet is read; a null set or one with no
            // tables gives null, which Apply rejects.
            DataTable table = dataSet != null && dataSet.Tables.Count > 0 ? dataSet.Tables[0] : null;
            if (!Apply(table))
                return ServiceWrapper.GetResultObject(null, false, "Параметры комплекса не получены.",
                                                      "GET_COMPLEX_DATA не вернула данных");
            // DataTable serialization needs a non-empty TableName, so the table is named after the
            // save id before it is returned.
            table.TableName = SaveId;
            return ServiceWrapper.GetResultObject(table, true);
        }

        #endregion

        #region Разбор

        private static bool Apply(DataTable table)
        {
            // Both columns must exist; otherwise nothing is changed and the table is rejected.
            if (table == null || !table.Columns.Contains("code") || !table.Columns.Contains("value"))
                return false;

            foreach (DataRow row in table.Rows)
            {
                // Codes are matched case-insensitively; if several rows are TITLE the last one
                // wins, and with none the previous title stays.
                if (string.Equals(Convert.ToString(row["code"]), TitleCode, StringComparison.OrdinalIgnoreCase))
                    m_title = Convert.ToString(row["value"]);
            }
            // A table with the right columns but no rows still counts as loaded.
            m_loaded = true;
            return true;
        }

        #endregion
    }
}
