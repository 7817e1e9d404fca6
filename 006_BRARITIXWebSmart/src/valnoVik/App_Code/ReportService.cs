using System;
using LanvoNo.SmartBudget.Services;

namespace ReportProject.ReportUsers
{
    /// <summary>
    /// Пользовательские данные отчетов: uid пользователя и записи его отборов (object_var_records).
    /// Запросы те же, что в NewReportService (поиск uid, clearOVR, addOVR).
    /// </summary>
    public static class ReportService
    {
        /// <summary>
        /// uid пользователя БД по имени входа; null, если пользователь не найден
        /// </summary>
        public static string GetUserId(string user, string connectionString)
        {
            return SqlCommon.GetScalar(connectionString, String.Format("SELECT top 1 uid from s_users where loginame='{0}'", user == null ? null : user.Replace("'", "''")));
        }

        /// <summary>
        /// Удалить отобранные записи отбора
        /// </summary>
        public static void ClearOVR(string link, string connectionString)
        {
            SqlCommon.ExecNonQuery(connectionString, String.Format("delete from object_var_records where link_up={0}", link));
        }

        /// <summary>
        /// Добавить запись в отбор
        /// </summary>
        public static void AddOVR(string link, string rec, string connectionString)
        {
            SqlCommon.ExecNonQuery(connectionString, String.Format("insert into object_var_records (LINK_UP,RECORD) values ({0},{1})", link, rec));
        }
    }
}
