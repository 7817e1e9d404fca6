/*
 * Runs SQL against a database given by a connection string and wraps each outcome in a
 * ServerQueryResult, so callers get either data or an error message instead of an exception. Query
 * results come back in one of two forms: a whole DataSet serialized and compressed by
 * Misc.SerializeAndCompress, or a single TOTAL figure as a string. The SQL is assembled by string
 * concatenation, so every caller-supplied number passes through SqlNumber and every text value
 * through SqlText before insertion. An ArgumentException from SqlNumber is caught by the calling
 * method's catch block and returned as a failed result.
 */
using System;
using System.Data;
using Microsoft.ApplicationBlocks.Data;
using System.Collections.Generic;
using System.Globalization;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Services
{
    /// <summary>
    /// Сервис получения состояния ЛС
    /// </summary>
    public class StateService
    {
        #region Методы
        /// <summary>
        /// Получение состояния ЛС по стандартному запросу клиенту
        /// </summary>
        /// <param name="connectionString">строка подключения</param>
        /// <param name="command">стандартный запрос клиенту</param>
        /// <returns>состояние ЛС</returns>
        public static ServerQueryResult GetState(string connectionString, string command)
        {
            try
            {
                // The command text is executed exactly as received, with the extended timeout that
                // Utils derives from the same connection string.
                DataSet dsState = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, command, Utils.ExtSqlCmdTimeout(connectionString));
                // A null DataSet or one with no tables counts as failure, so the caller never
                // receives an empty serialized set.
                if (dsState == null || dsState.Tables.Count == 0)
                    return new ServerQueryResult(null, false, "", "Запрос не вернул ни одной таблицы");

                return new ServerQueryResult(Misc.SerializeAndCompress(dsState), true);
            }
            catch (Exception ex)
            {
                // The connection parameters are appended to the log text so the failing database
                // can be identified; the caller only receives ex.Message.
                Logger.Error("Ошибка получения состояния ЛС. " + Utils.GetConnParams(connectionString), ex);
                return new ServerQueryResult(null, false, "", ex.Message);
            }
        }

        /// <summary>
        /// Рассчет росписи
        /// </summary>
        /// <param name="connectionString">строка подключения</param>
        /// <param name="docLink">ссылка на объект документа. (Без ссылки на исключаемый из расчета документ, росписью будет результат расчета на текущий момент)</param>
        /// <param name="account">счет</param>
        /// <param name="date">дата среза для рассчета</param>
        /// <param name="bkValues">значения таблицы 24</param>
        /// <returns>размер рассчитанной росписи</returns>
        public static ServerQueryResult GetRospis(string connectionString, string docLink, string account, string date, string[] bkValues)
        {
            try
            {
                // Exactly six budget-code values are required, one for each column in bkFields
                // below; any other count fails before any SQL is built.
                if (bkValues == null || bkValues.Length != 6)
                    return new ServerQueryResult(null, false, "Ошибка вычисления росписи", "Неверное число параметров БК");
                // An empty link becomes 0 so that "link<>" is followed by a number and the
                // statement stays valid.
                if (Misc.IsStringEmpty(docLink))
                    docLink = "0";

                string cmd;
                string cmdDraft;
                // This text runs inside exec('...') further down, so its literals are written with
                // doubled quotes. The date is escaped to four quotes for the same reason: one
                // quote in the date becomes '''' here, '' inside exec, and a literal quote in the
                // final SQL.
                cmd = "declare @sum int SELECT @sum = SUM(SUMMA) FROM v_DocBR (noexpand) WHERE OBJECT IN (select link from obj_id_m(''DOCUMENTS_7700248, DOCUMENTS_0520714, DOCUMENTS_7700022, DOCUMENTS_7700023, DOCUMENTS_0520713'')) and ACCOUNT2=" + SqlNumber(account) + " and date <= CONVERT(DATETIME,''" + SqlText(date, "''''") + "'', 120) AND link<>" + SqlNumber(docLink);
                // This is the same filter applied to draft documents (the T-prefixed classes in
                // v_TDoc), so drafts are summed separately from posted documents.
                cmdDraft = "declare @sum_draft int SELECT @sum_draft = SUM(SUMMA) FROM v_TDoc (noexpand) WHERE OBJECT IN (select link from obj_id_m(''DOCUMENTS_T7700248, DOCUMENTS_T0520714, DOCUMENTS_T7700022, DOCUMENTS_T7700023, DOCUMENTS_T0520713'')) and ACCOUNT2=" + SqlNumber(account) + " and date <= CONVERT(DATETIME,''" + SqlText(date, "''''") + "'', 120) AND link<>" + SqlNumber(docLink);

                // Each position corresponds to the same index in bkValues: index 0 filters dep,
                // index 5 filters add_bk.
                string[] bkFields = new string[] { "dep", "div", "tgt", "exp", "item", "add_bk" };
                for (int i = 0; i < bkValues.Length; i++)
                {
                    // An empty code matches NULL rather than any value. For example,
                    // {"12","","","","",""} appends " AND dep = 12 AND div IS NULL ..." through
                    // "add_bk IS NULL". Both queries receive identical conditions.
                    string bkCond = Misc.IsStringEmpty(bkValues[i]) ? string.Format(" AND {0} IS NULL", bkFields[i]) : string.Format(" AND {0} = {1}", bkFields[i], SqlNumber(bkValues[i]));
                    cmd += bkCond;
                    cmdDraft += bkCond;
                }

                // Both declarations run in one dynamic batch so that both variables exist for the
                // final SELECT. ISNULL makes a missing half count as zero: if @sum is NULL and
                // @sum_draft is 500, TOTAL is 500.
                cmd = string.Format("exec('{0} {1} SELECT @sum AS SUM_WHITE, @sum_draft  AS SUM_DRAFT, ISNULL(@sum, 0) + ISNULL(@sum_draft, 0) as TOTAL')", cmd, cmdDraft);
                DataSet dsState = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, cmd, Utils.ExtSqlCmdTimeout(connectionString));

                // The default "0" is returned when the result has no row or TOTAL is DBNull, so a
                // successful result always carries a number string.
                string total = "0";
                if (dsState.Tables[0].Rows.Count > 0 && dsState.Tables[0].Rows[0]["TOTAL"] != DBNull.Value)
                    total = dsState.Tables[0].Rows[0]["TOTAL"].ToString();

                return new ServerQueryResult(total, true);
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка вычисления росписи. " + Utils.GetConnParams(connectionString), ex);
                return new ServerQueryResult(null, false, "", ex.Message);
            }
        }

        /// <summary>
        /// Метод получения информации по счету пользователя
        /// </summary>
        /// <param name="connectionString">строка подключения</param>
        /// <returns>информация по счету пользователя</returns>
        public static ServerQueryResult GetUserInfo(string connectionString)
        {
            try
            {
                DataSet ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, "select * from corr_user_data()", Utils.ExtSqlCmdTimeout(connectionString));

                //бывает функция corr_user_data() возвращает несколько записей с одним значением caccount, поэтому удаляем повторения
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // The rows are sorted by caccount so that duplicates sit next to each other.
                    // The returned array is a separate snapshot, so deleting rows from the table
                    // does not shift its indexes.
                    DataRow[] arrDataRow = ds.Tables[0].Select("", "caccount ASC");
                    string caccount = "";
                    for (int i = 0; i < arrDataRow.Length; i++)
                    {
                        string current = arrDataRow[i]["caccount"].ToString();
                        // Only the first row of each caccount run is kept. For A, A, B, the second
                        // A is deleted and B is kept.
                        if (current == caccount)
                        {
                            arrDataRow[i].Delete();
                            // AcceptChanges removes the deleted row from the table, so the
                            // serialized DataSet no longer contains it.
                            ds.AcceptChanges();
                        }
                        caccount = current;
                    }
                }

                return new ServerQueryResult(Misc.SerializeAndCompress(ds), true);
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка получения информации по счету пользователя. " + Utils.GetConnParams(connectionString), ex);
                return new ServerQueryResult(null, false, "", ex.Message);
            }
        }

        /// <summary>
        /// Рассчет плана
        /// </summary>
        /// <param name="connectionString">строка подключения</param>
        /// <param name="docLink">ссылка на объект документа. (Без ссылки на исключаемый из расчета документ, планом будет результат расчета на текущий момент)</param>
        /// <param name="docCode">код класса документа</param>
        /// <param name="account">счет</param>
        /// <param name="corr2">корсчет2</param>
        /// <param name="dateStr">дата среза для рассчета</param>
        /// <param name="period">номер расчетного периода</param>
        /// <returns>размер рассчитанного плана</returns>
        public static ServerQueryResult GetPlan(string connectionString, string docLink, string docCode, string corr2, string account, string dateStr, string period)
        {
            string[] fieldDefinitions = new string[]
            {
                "[CORR2] numeric(20)NULL",
                "[ACCOUNT2] numeric(20)NULL",
                "[BACCOUNT] numeric(20)NULL"
            };
            string sql;

            try
            {
                int timeout = Utils.ExtSqlCmdTimeout(connectionString);

                // The literal NULL is accepted by SqlNumber and is written into the temp-table row
                // as an SQL NULL.
                if (Misc.IsStringEmpty(corr2))
                    corr2 = "NULL";

                string baccount = "NULL";
                // Only the first matching baccount is used. If there is no row, the value stays as
                // the literal "NULL".
                DataSet ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, "select baccount from acc_bacc where account = " + SqlNumber(account), timeout);
                if (ds.Tables[0].Rows.Count > 0)
                    baccount = ds.Tables[0].Rows[0]["baccount"].ToString();

                // A missing or negative link is replaced with 0 before it becomes @nExclLink.
                if (Misc.IsStringEmpty(docLink) || docLink.StartsWith("-"))
                    docLink = "0";

                string tempTable = "#temp_links";
                // The temp table receives a single row holding corr2, account and baccount, in the
                // column order of fieldDefinitions.
                List<string[]> rows = new List<string[]>()
                     {
                         new[] {corr2, account, baccount}
                 };
                // The temp-table creation and the procedure call are sent as one batch on one
                // command, so #temp_links exists when DocBR_GetAcc reads it by name.
                sql = DocumentService.PrepareTempTableSql(tempTable, fieldDefinitions, rows);
                // Here the values go straight into the batch without an exec wrapper, so a quote
                // needs doubling only once.
                sql += string.Format(" EXECUTE dbo.DocBR_GetAcc @cObjCode = '{0}', @cCorrAcc = '{1}', @cEndDate = '{2}', @nExclLink = {3}, @nPeriod = {4} ", SqlText(docCode, "''"), "#temp_links", SqlText(dateStr, "''"), SqlNumber(docLink), SqlNumber(period));
                DataSet dsPlan = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, sql, timeout);

                return new ServerQueryResult(Misc.SerializeAndCompress(dsPlan), true);
            }
            catch (Exception ex)
            {
                return new ServerQueryResult(null, false, "", ex.Message);
            }
        }

        /// <summary>
        /// Получение предельных объемов
        /// </summary>
        /// <param name="connectionString">строка подключения</param>
        /// <param name="docLink">ссылка на объект документа, которую не надо учитывать при расчете</param>
        /// <param name="objCode">класс документа</param>
        /// <param name="account">счет</param>
        /// <param name="corr2">корсчет 2-ой</param>
        /// <param name="baccount">бал счет</param>
        /// <param name="date">дата</param>
        /// <param name="bkValues">массив бюджетных кодов</param>
        /// <returns>Результат получения предельных объемов</returns>
        public static ServerQueryResult GetLimit(string connectionString, string docLink, string objCode, string account, string corr2, string baccount, string date, string[] bkValues)
        {
            try
            {
                if (bkValues == null || bkValues.Length != 6)
                    return new ServerQueryResult(null, false, "Ошибка вычисления росписи", "Неверное число параметров БК");
                if (Misc.IsStringEmpty(docLink))
                    docLink = "0";

                string cmd;
                string cmdDraft;


                // These four class codes, compared case-insensitively, select the 7703075/7703076
                // document family. Any other objCode, including unrelated ones, falls back to the
                // 7703077/7703078 family. A null objCode throws and ends up in the catch block.
                if (objCode.Equals("DOCUMENTS_7703075", StringComparison.InvariantCultureIgnoreCase) ||
                    objCode.Equals("DOCUMENTS_7703076", StringComparison.InvariantCultureIgnoreCase) ||
                    objCode.Equals("DOCUMENTS_T7703075", StringComparison.InvariantCultureIgnoreCase) ||
                    objCode.Equals("DOCUMENTS_T7703076", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The limit query adds baccount and corr2 equality filters to the account and
                    // date filters used by GetRospis, and reads from v_Doclim rather than v_DocBR.
                    cmd = "declare @sum int SELECT @sum = SUM(SUMMA) FROM v_Doclim (noexpand) WHERE OBJECT IN (select link from obj_id_m(''DOCUMENTS_7703075, DOCUMENTS_7703076'')) and ACCOUNT2=" + SqlNumber(account) + " and baccount=" + SqlNumber(baccount) + " and corr2=" + SqlNumber(corr2) + " and date <= CONVERT(DATETIME,''" + SqlText(date, "''''") + "'', 120) AND link<>" + SqlNumber(docLink);
                    cmdDraft = "declare @sum_draft int SELECT @sum_draft = SUM(SUMMA) FROM v_TDoc (noexpand) WHERE OBJECT IN (select link from obj_id_m(''DOCUMENTS_T7703075, DOCUMENTS_T7703076'')) and ACCOUNT2=" + SqlNumber(account) + " and baccount=" + SqlNumber(baccount) + " and corr2=" + SqlNumber(corr2) + " and date <= CONVERT(DATETIME,''" + SqlText(date, "''''") + "'', 120) AND link<>" + SqlNumber(docLink);
                }
                else
                {
                    cmd = "declare @sum int SELECT @sum = SUM(SUMMA) FROM v_Doclim (noexpand) WHERE OBJECT IN (select link from obj_id_m(''DOCUMENTS_7703077, DOCUMENTS_7703078'')) and ACCOUNT2=" + SqlNumber(account) + " and baccount=" + SqlNumber(baccount) + " and corr2=" + SqlNumber(corr2) + " and date <= CONVERT(DATETIME,''" + SqlText(date, "''''") + "'', 120) AND link<>" + SqlNumber(docLink);
                    cmdDraft = "declare @sum_draft int SELECT @sum_draft = SUM(SUMMA) FROM v_TDoc (noexpand) WHERE OBJECT IN (select link from obj_id_m(''DOCUMENTS_T7703077, DOCUMENTS_T7703078'')) and ACCOUNT2=" + SqlNumber(account) + " and baccount=" + SqlNumber(baccount) + " and corr2=" + SqlNumber(corr2) + " and date <= CONVERT(DATETIME,''" + SqlText(date, "''''") + "'', 120) AND link<>" + SqlNumber(docLink);
                }

                // Budget codes are appended exactly as in GetRospis, with the same positional
                // mapping and IS NULL for empty values.
                string[] bkFields = new string[] { "dep", "div", "tgt", "exp", "item", "add_bk" };
                for (int i = 0; i < bkValues.Length; i++)
                {
                    string bkCond = Misc.IsStringEmpty(bkValues[i]) ? string.Format(" AND {0} IS NULL", bkFields[i]) : string.Format(" AND {0} = {1}", bkFields[i], SqlNumber(bkValues[i]));
                    cmd += bkCond;
                    cmdDraft += bkCond;
                }

                // The exec wrapper and the TOTAL calculation are the same as in GetRospis, so both
                // methods return a string with the same meaning.
                cmd = string.Format("exec('{0} {1} SELECT @sum AS SUM_WHITE, @sum_draft  AS SUM_DRAFT, ISNULL(@sum, 0) + ISNULL(@sum_draft, 0) as TOTAL') ", cmd, cmdDraft);
                DataSet dsState = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, cmd, Utils.ExtSqlCmdTimeout(connectionString));

                string total = "0";
                if (dsState.Tables[0].Rows.Count > 0 && dsState.Tables[0].Rows[0]["TOTAL"] != DBNull.Value)
                    total = dsState.Tables[0].Rows[0]["TOTAL"].ToString();

                return new ServerQueryResult(total, true);
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка вычисления росписи. " + Utils.GetConnParams(connectionString), ex);
                return new ServerQueryResult(null, false, "", ex.Message);
            }
        }

        /// <summary>
        /// Проверка, что значение для подстановки в запрос является числом или NULL
        /// </summary>
        /// <param name="value">значение</param>
        /// <returns>то же значение</returns>
        private static string SqlNumber(string value)
        {
            // A null or empty value is passed back unchanged rather than rejected, so callers that
            // need an SQL NULL must substitute "NULL" themselves.
            if (string.IsNullOrEmpty(value))
                return value;

            string trimmed = value.Trim();
            decimal number;
            // Only a sign and a decimal point are allowed, parsed in the invariant culture. "
            // -12.5 " passes, while "1,000" and "1e3" are rejected. On success the original
            // untrimmed string is returned, not the trimmed copy.
            if (trimmed.Equals("NULL", StringComparison.OrdinalIgnoreCase) ||
                decimal.TryParse(trimmed, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number))
                return value;

            // The exception aborts the whole query and reaches the calling method's catch block,
            // which returns it as a failed result.
            throw new ArgumentException("Недопустимое числовое значение параметра запроса");
        }

        /// <summary>
        /// Экранирование кавычек в строковом значении для подстановки в запрос
        /// </summary>
        /// <param name="value">значение</param>
        /// <param name="escapedQuote">замена для одинарной кавычки</param>
        /// <returns>экранированное значение</returns>
        private static string SqlText(string value, string escapedQuote)
        {
            // The replacement text is chosen by the caller according to how many quoting layers
            // the value is embedded in: "''" for plain SQL and "''''" for text inside exec('...').
            return value == null ? null : value.Replace("'", escapedQuote);
        }
        #endregion
    }
}
