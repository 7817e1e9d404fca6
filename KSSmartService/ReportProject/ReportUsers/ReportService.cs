using System;
using System.Data;
using System.Data.SqlClient;
using LanvoNo.SmartBudget.Services;
using LanvoNo.SmartBudget.WelraLor;
using Microsoft.ApplicationBlocks.Data;

namespace ReportProject.ReportUsers
{
    /// <summary>
    /// Пользовательские данные отчетов: uid пользователя и записи его отборов (object_var_records).
    /// Запросы те же, что в NewReportService (поиск uid, clearOVR, addOVR).
    /// Здесь же доступ к отчету узла навигатора и отчет печати вида документа (веб-методы GetUserSqueryAccess, GetDocType).
    /// </summary>
    public static class ReportService
    {
        /// <summary>
        /// uid пользователя БД по имени входа; null, если пользователь не найден
        /// </summary>
        public static string GetUserId(string user, string connectionString)
        {
            // Apostrophes in the login are doubled so it stays inside the quoted literal. top 1
            // keeps a single uid when several rows share the login.
            return SqlCommon.GetScalar(connectionString, String.Format("SELECT top 1 uid from s_users where loginame='{0}'", user == null ? null : user.Replace("'", "''")));
        }

        /// <summary>
        /// Удалить отобранные записи отбора
        /// </summary>
        public static void ClearOVR(string link, string connectionString)
        {
            SqlCommon.ExecNonQuery(connectionString, "delete from object_var_records where link_up=@link", new SqlParameter("@link", link));
        }

        /// <summary>
        /// Добавить запись в отбор
        /// </summary>
        public static void AddOVR(string link, string rec, string connectionString)
        {
            SqlCommon.ExecNonQuery(connectionString, "insert into object_var_records (LINK_UP,RECORD) values (@link,@rec)", new SqlParameter("@link", link), new SqlParameter("@rec", rec));
        }

        /// <summary>
        /// Доступ пользователя к отчету узла навигатора: S = true, если отчет ему доступен
        /// </summary>
        /// <param name="squeryKey">link узла навигатора (gate)</param>
        public static ServerQueryResult GetUserSqueryAccess(string connectionString, string squeryKey, string userName)
        {
            int gate;
            // The navigator node key must parse as int. Otherwise no query is run, and the failure
            // names the key as it was given.
            if (!int.TryParse(squeryKey, out gate))
                return new ServerQueryResult(null, false, "", String.Format("Неверный узел навигатора отчета [{0}]", squeryKey));
            string access = SqlCommon.GetScalar(connectionString, String.Format("select dbo.squery_access({0}, '{1}')", gate, (userName ?? "").Replace("'", "''")));
            // Only the exact text "1" grants access. Any other value fails with that value in the
            // message, and a null result is shown as a query error.
            if (access == "1")
                return new ServerQueryResult(true, true);
            return new ServerQueryResult(null, false, "", String.Format("Нет прав пользователя {0} на отчет узла {1} ({2})", userName, squeryKey, access ?? "ошибка запроса"));
        }

        /// <summary>
        /// Отчет печати вида документа: D = {узел навигатора отчета, наименование, код отчета} или null, если
        /// документ печатается своей формой (SQL_PRINT)
        /// </summary>
        public static ServerResult GetDocType(string code, string connectionString)
        {
            try
            {
                DataSet ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, String.Format("exec GET_DOC_TYPE '{0}'", (code ?? "").Replace("'", "''")), Utils.ExtSqlCmdTimeout(connectionString));
                // No table, or no row in the first table, counts as success with null data,
                // meaning the document type has no print report.
                if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    return new ServerQueryResult(null, true);
                DataRow row = ds.Tables[0].Rows[0];
                // Only the first row and its first three columns are used, in the order navigator
                // node, name, report code.
                return new ServerQueryResult(new string[] { row[0].ToString(), row[1].ToString(), row[2].ToString() }, true);
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("Ошибка получения отчета печати документа {0}.  {1}", code, Utils.GetConnParams(connectionString)), ex);
                return new ServerQueryResult(null, false, "", ex.Message);
            }
        }
    }
}
