using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using KSCommon.Services;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.KSCommon
{
    /// <summary>
    /// Общие действия клиента
    /// </summary>
    public static class CommonUtils
    {
        #region Сообщения об ошибках

        /// <summary>
        /// Показывает сообщение, если операция на сервере не удалась
        /// </summary>
        /// <param name="result">Результат операции</param>
        /// <param name="prefix">Начало сообщения пользователю</param>
        /// <returns>true — операция не удалась (сообщение показано)</returns>
        public static bool ShowErrMsg(ServerResult result, string prefix)
        {
            // Only an explicit S of true counts as success. A null result is also treated as a
            // failure and gets its own message.
            if (result != null && result.S)
                return false;

            // A null prefix becomes empty. The user sees U if it is set, otherwise L. L is always
            // appended to the log line in brackets, so when only L is set it appears twice in the
            // log.
            string message = prefix ?? "";
            if (result == null)
            {
                // This case is shown to the user but not logged.
                message += "Сервер не вернул результат.";
            }
            else
            {
                if (!Misc.IsStringEmpty(result.U))
                    message += result.U;
                else if (!Misc.IsStringEmpty(result.L))
                    message += result.L;
                ClientLogger.Error(string.Format("{0} [{1}]", message, result.L));
            }

            // Trim drops the trailing space that prefixes such as "Ошибка выполнения модуля. "
            // leave when no detail text follows.
            MessageBox.Show(message.Trim(), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return true;
        }

        /// <summary>
        /// Показывает сообщение, если загрузка объекта не удалась
        /// </summary>
        /// <param name="loadedObject">Загруженный объект</param>
        /// <param name="prefix">Начало сообщения пользователю</param>
        /// <returns>true — загрузка не удалась (сообщение показано)</returns>
        public static bool ShowErrMsg(ILoadResult loadedObject, string prefix)
        {
            // A null loaded object is passed on as a null result, so it reports failure.
            return ShowErrMsg(loadedObject != null ? loadedObject.LoadResult : null, prefix);
        }

        #endregion

        #region Запросы

        /// <summary>
        /// Выборка по SQL через сервис (ExecutePackedDataSet); при успехе D — DataSet
        /// </summary>
        public static ServerResult GetDataSet(string connectionString, string sql)
        {
            // A failed lookup is returned as the error result itself, so callers must test S
            // rather than the result type.
            ServerGetResult srv = ServiceWrapper.GetService(connectionString);
            if (!srv.S)
                return srv;
            // The SQL is serialized and compressed before sending. On success D arrives as packed
            // bytes and is replaced here by the DataSet, so D's type depends on S.
            ServerQueryResult result = srv.Service.ExecutePackedDataSet(connectionString, Misc.SerializeAndCompress(sql));
            if (result.S)
                result.D = Misc.UnPackData<DataSet>(result.D as byte[]);
            return result;
        }

        #endregion

        #region Документы и списки

        /// <summary>
        /// Номер строки таблицы документа по координатам
        /// </summary>
        public static int GetRowNum(IDataCoordinates coord)
        {
            // -1 means there are no coordinates.
            return coord == null ? -1 : coord.GetRowNum();
        }

        /// <summary>
        /// Упорядочивает колонки таблицы списка в порядке колонок журнала
        /// </summary>
        public static void OrderColumns(DataTable table, IEnumerable<ColumnDescription> columns)
        {
            // Matched columns take ordinals 0, 1, 2… in journal order. Skipped descriptions use up
            // no ordinal, and table columns that no description matches end up after them.
            // Example: table A,B,C with journal B,X,A gives B,A,C.
            int i = 0;
            foreach (ColumnDescription column in columns)
            {
                if (!Misc.IsStringEmpty(column.FieldData) && table.Columns.Contains(column.FieldData))
                    table.Columns[column.FieldData].SetOrdinal(i++);
            }
        }

        /// <summary>
        /// Есть ли среди документов локальные (сохраненные в кэше пользователя)
        /// </summary>
        public static bool HasLocalDocuments(IDocumentSchema schema, string[] links)
        {
            // Returns true at the first cached document. An empty array gives false.
            foreach (string link in links)
                if (new Document(schema, link, null).IsCached)
                    return true;
            return false;
        }

        #endregion

        #region Сервер

        /// <summary>
        /// Версия ФинКомплекса (БКС) на сервере; пустая строка, если ее не получить
        /// </summary>
        public static string GetBksVersion()
        {
            // A failed lookup and a failed call both log an error and yield "". The logged detail
            // comes from whichever step failed.
            ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            ServerQueryResult result = srv.S ? srv.Service.GetBksVersion(SmartClientSettings.ConnectionString) : null;
            if (result != null && result.S)
                return Convert.ToString(result.D);
            ClientLogger.Error(string.Format("Ошибка получения версии БКС [{0}]", result != null ? result.L : srv.L));
            return "";
        }

        /// <summary>
        /// Наименование объекта по коду; пустая строка, если его не получить
        /// </summary>
        public static string GetObjectName(string code)
        {
            ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            ServerQueryResult result = srv.S ? srv.Service.GetObjectName(SmartClientSettings.ConnectionString, code) : null;
            // Nothing is logged here, so a failure and an empty name look the same to the caller.
            return result != null && result.S ? Misc.UnPackData<string>(result.D as byte[]) : "";
        }

        #endregion

        #region Сервер: права, служебные модули

        /// <summary>
        /// Вид документа — черновики (код вида оканчивается на _DRAFT): копировать в черновики из него нельзя
        /// </summary>
        public static bool IsDraftSchema(IDocumentSchema schema)
        {
            // Case is ignored, so a code ending in "_draft" also counts.
            return schema != null && schema.ObjectCode.EndsWith("_DRAFT", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Разрешено ли сохранять документ на сервере (флаги редактирования DOC_EDIT_FLAGS: 2 — изменение)
        /// </summary>
        public static bool IsAllowServerSave(string objectCode, string link)
        {
            // Every failure path, including an exception, denies saving.
            try
            {
                ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if (!srv.S)
                    return false;
                ServerQueryResult result = srv.Service.GetObjectFlags(SmartClientSettings.ConnectionString, objectCode, link);
                int flags;
                // The flags must arrive as a decimal string in D. Anything else counts as no
                // permission.
                if (!result.S || !int.TryParse(result.D as string, out flags))
                {
                    ClientLogger.Error(string.Format("Не получены флаги редактирования документа [{0}, {1}]. {2}", objectCode, link, result.L));
                    return false;
                }
                return (flags & 2) != 0;
            }
            catch (Exception e)
            {
                ClientLogger.Error("Ошибка получения флагов редактирования документа", e);
                return false;
            }
        }

        /// <summary>
        /// Служебный модуль кнопки toolCode над документами: линки во временной таблице #service_links(link, obj_code),
        /// затем SQL модуля (EXECUTE_SQL_OBJECTS кнопки) через SaveExecDoc; протокол (htmlcode) показывается
        /// </summary>
        public static void ExecServiceModule(string objectCode, string toolCode, string[] links)
        {
            // The table is dropped first so that create does not fail when it is left over from an
            // earlier batch in the same session.
            string query = "IF object_id('tempdb..#service_links') is not null DROP TABLE #service_links " +
                           "create table #service_links(link int, obj_code varchar(100)) ";
            foreach (string link in links)
            {
                int value;
                // Links that are not integers are skipped without notice. Single quotes in
                // objectCode are doubled so it stays one string literal.
                if (int.TryParse(link.Trim(), out value))
                    query += string.Format("insert into #service_links values ({0}, '{1}') ", value, objectCode.Replace("'", "''"));
            }
            ServerResult result;
            try
            {
                ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                // A failed lookup is passed on as the result, so ShowErrMsg reports it.
                result = srv.S ? srv.Service.SaveExecDoc(SmartClientSettings.ConnectionString, toolCode, query) : (ServerResult)srv;
            }
            catch (Exception e)
            {
                ClientLogger.Error("Ошибка выполнения служебного модуля " + toolCode, e);
                // An exception becomes an error result, so it goes through the same message path.
                result = ServiceWrapper.GetResultObject(null, e);
            }
            if (ShowErrMsg(result, "Ошибка выполнения модуля. "))
                return;

            // This is reached only after a successful result. The failed-lookup path stops above
            // because srv.S was false.
            DataSet ds = Misc.UnPackData<DataSet>(((ServerQueryResult)result).D as byte[]);
            // If the first row has an htmlcode column, it is the protocol shown to the user.
            // Otherwise only a completion notice appears.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Columns.Contains("htmlcode") && ds.Tables[0].Rows.Count > 0)
                new Forms.FormPrint(ds.Tables[0].Rows[0]["htmlcode"].ToString(), true).ShowDialog();
            else
                MessageBox.Show("Обработка выполнена.", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        #endregion
    }
}
