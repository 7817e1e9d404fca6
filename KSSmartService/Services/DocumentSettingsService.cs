/*
 * Serves the document-settings client. Each public method builds EXEC statements with its
 * arguments embedded as literals: text goes through QuoteSql, numbers through int.Parse and user
 * ids through Uid. The statements run through Exec, and the returned tables become packed arrays,
 * plain text or a link in the D of a ServerQueryResult. Exceptions in each public method are
 * caught and turned by Error into a logged failure result. Operations, AND/OR/NOT functions and
 * conditions form a tree read from automat_items_list, and export, import and SQL generation all
 * walk it by PARENT and LINK. The format part flattens nested #-delimited text into indexed rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using LanvoNo.SmartBudget.WelraLor;
using Microsoft.ApplicationBlocks.Data;

namespace LanvoNo.SmartBudget.Services
{
    /// <summary>
    /// Настройки документов (клиент: LanvoNo.SmartBudget.Settings): дерево настроек документа, пользователи, значения свойств,
    /// автомат операций (OPERATION) и формат первичного документа (FMT_PRIM).
    /// Процедуры БД: SETTINGS_GET, SETTINGS_USERS, SETTINGS_SET, AUTOMAT_*, FMT_* (stubs/SqlServer/db/65_settings.sql).
    /// </summary>
    public static class DocumentSettingsService
    {
        #region Общее

        /// <summary>
        /// Turns a value into a T-SQL literal. null becomes the bare keyword NULL; anything else is
        /// wrapped in single quotes with each quote doubled, so ab'c becomes 'ab''c'.
        /// </summary>
        private static string QuoteSql(string value)
        {
            return value == null ? "NULL" : "'" + value.Replace("'", "''") + "'";
        }

        /// <summary>uid пользователя настроек: "NULL" или пусто — общее значение</summary>
        private static string Uid(string uid)
        {
            // Any text that is not an integer falls back to the shared value, not only "NULL" or
            // empty. An accepted number is printed again, so "007" is sent as 7.
            int n;
            return int.TryParse(uid, out n) ? n.ToString() : "NULL";
        }

        /// <summary>
        /// Every database call in this class passes through here. The statement is logged at debug
        /// level with the connection parameters before it runs, and the timeout comes from
        /// Utils.ExtSqlCmdTimeout for this connection. All result sets are returned.
        /// </summary>
        private static DataSet Exec(string connectionString, string sql)
        {
            Logger.Debug(string.Format("Настройки документов: [{0}] {1}", sql, Utils.GetConnParams(connectionString)));
            return SqlHelper.ExecuteDataset(connectionString, CommandType.Text, sql, Utils.ExtSqlCmdTimeout(connectionString));
        }

        /// <summary>
        /// Reads the first column of the first row. No result set, no rows or a database NULL all
        /// yield an empty string, so callers that return it as a link report success with an empty
        /// D.
        /// </summary>
        private static string Scalar(string connectionString, string sql)
        {
            DataSet ds = Exec(connectionString, sql);
            return ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0][0].ToString() : "";
        }

        /// <summary>
        /// Copies a table row by row in column order. Database NULL becomes null so the client can
        /// tell it from an empty string; other values go through ToString with the current culture,
        /// which affects dates and decimals.
        /// </summary>
        private static string[][] Rows(DataTable table)
        {
            var rows = new string[table.Rows.Count][];
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i] = new string[table.Columns.Count];
                for (int j = 0; j < table.Columns.Count; j++)
                    rows[i][j] = table.Rows[i][j] == DBNull.Value ? null : table.Rows[i][j].ToString();
            }
            return rows;
        }

        /// <summary>
        /// Logs the message, connection parameters and exception, then builds the failure result.
        /// For a SqlException the server's text is appended to the message passed third; other
        /// exceptions pass the plain message. The exception's own message always goes fourth.
        /// </summary>
        private static ServerQueryResult Error(string connectionString, string message, Exception e)
        {
            Logger.Error(message + " " + Utils.GetConnParams(connectionString), e);
            var sqlEx = e as SqlException;
            return new ServerQueryResult(null, false, sqlEx != null ? message + " " + sqlEx.Message : message, e.Message);
        }

        #endregion

        #region Дерево настроек, пользователи, значения

        /// <summary>
        /// Дерево настроек документа: D = упакованный List&lt;string&gt;: "админ@имя документа", затем по 4 строки на узел
        /// (код, имя, код родителя, вид узла) в порядке обхода.
        /// </summary>
        public static ServerQueryResult GetDocumentSettings(string connectionString, string documentCode)
        {
            // SETTINGS_GET must return two result sets. The first row of the first set gives the
            // two parts joined by '@', and each row of the second adds its first four columns, so
            // two nodes give 1 + 2 × 4 = 9 strings. Here NULL cells become empty strings, unlike
            // in Rows.
            try
            {
                DataSet ds = Exec(connectionString, "exec SETTINGS_GET @cDocCode = " + QuoteSql(documentCode));
                var list = new List<string> { ds.Tables[0].Rows[0][0] + "@" + ds.Tables[0].Rows[0][1] };
                foreach (DataRow row in ds.Tables[1].Rows)
                    for (int i = 0; i < 4; i++) list.Add(row[i].ToString());
                return new ServerQueryResult(Misc.SerializeAndCompress(list), true);
            }
            catch (Exception e)
            {
                return Error(connectionString, string.Format("Ошибка получения настроек документа {0}.", documentCode), e);
            }
        }

        /// <summary>Пользователи настроек: D = упакованный string[][] {имя, uid}</summary>
        public static ServerQueryResult GetUserList(string connectionString, bool getSelects)
        {
            try
            {
                // Only the first result set of SETTINGS_USERS is sent.
                DataSet ds = Exec(connectionString, "exec SETTINGS_USERS");
                return new ServerQueryResult(Misc.SerializeAndCompress(Rows(ds.Tables[0])), true);
            }
            catch (Exception e)
            {
                return Error(connectionString, "Ошибка получения списка пользователей.", e);
            }
        }

        /// <summary>
        /// Запись значения свойства: codes = {код настройки, код свойства, uid[, линки выбранных]}
        /// </summary>
        public static ServerQueryResult SaveParamValue(string connectionString, string[] codes, string value)
        {
            try
            {
                // codes must hold at least three items or the index throws. A fourth item goes as
                // @cLinks, otherwise NULL is sent. SaveFmtPrim also calls this method to store its
                // header text.
                Exec(connectionString, string.Format("exec SETTINGS_SET @cSettCode = {0}, @cPropCode = {1}, @nUser = {2}, @cValue = {3}, @cLinks = {4}",
                    QuoteSql(codes[0]), QuoteSql(codes[1]), Uid(codes[2]), QuoteSql(value), QuoteSql(codes.Length > 3 ? codes[3] : null)));
                return new ServerQueryResult(null, true);
            }
            catch (Exception e)
            {
                return Error(connectionString, "Ошибка сохранения значения настройки.", e);
            }
        }

        #endregion

        #region Автомат операций

        /// <summary>
        /// Автомат: D = упакованный string[][][]: [0][0] заголовок (link, настройка, link, свойство, справочник операций,
        /// разрешен SQL, заголовок), [1] поля условий (имя, link, тип, значения), [2] элементы дерева в порядке обхода.
        /// </summary>
        public static ServerQueryResult GetOperData(string connectionString, string settingCode, string propertyCode)
        {
            try
            {
                // The first three result sets are each converted by Rows and packed together as
                // one string[][][]. Fewer sets throw and end in Error.
                DataSet ds = Exec(connectionString, string.Format("exec AUTOMAT_GET @cSettCode = {0}, @cPropCode = {1}", QuoteSql(settingCode), QuoteSql(propertyCode)));
                var data = new[] { Rows(ds.Tables[0]), Rows(ds.Tables[1]), Rows(ds.Tables[2]) };
                return new ServerQueryResult(Misc.SerializeAndCompress(data), true);
            }
            catch (Exception e)
            {
                return Error(connectionString, "Ошибка получения автомата операций.", e);
            }
        }

        /// <summary>Отмеченные значения справочника условия: D = упакованный string[]</summary>
        public static ServerQueryResult GetConditionCheckedCodes(string connectionString, string settingCode, string automatLink, string elemLink)
        {
            try
            {
                // Only elemLink reaches the query. It is parsed as an integer first, so a null or
                // non-numeric value throws before any SQL runs.
                DataSet ds = Exec(connectionString, "exec AUTOMAT_CHECKED @nItem = " + int.Parse(elemLink));
                var codes = new List<string>();
                foreach (DataRow row in ds.Tables[0].Rows) codes.Add(row[0].ToString());
                return new ServerQueryResult(Misc.SerializeAndCompress(codes.ToArray()), true);
            }
            catch (Exception e)
            {
                return Error(connectionString, "Ошибка получения отмеченных значений условия.", e);
            }
        }

        /// <summary>Удаление операции: vals = {link операции, номер операции}</summary>
        public static ServerResult OperDelete(string connectionString, string automatLink, string settingCode, string[] vals)
        {
            try
            {
                // vals needs two integer items. All three numbers are parsed while the text is
                // built, so bad input ends in Error before the database is called.
                Exec(connectionString, string.Format("exec AUTOMAT_OPER_DELETE @nAutomat = {0}, @nLink = {1}, @nOpNum = {2}",
                    int.Parse(automatLink), int.Parse(vals[0]), int.Parse(vals[1])));
                return new ServerQueryResult(null, true);
            }
            catch (Exception e)
            {
                return Error(connectionString, "Ошибка удаления операции.", e);
            }
        }

        /// <summary>Удаление функции или условия с вложенными элементами</summary>
        public static ServerQueryResult DeleteOperItem(string connectionString, string link)
        {
            try
            {
                // Removal of the nested items is left to the procedure. ImportAutomat makes the
                // same call for each top-level operation when replacing.
                Exec(connectionString, "exec AUTOMAT_ITEM_DELETE @nLink = " + int.Parse(link));
                return new ServerQueryResult(null, true);
            }
            catch (Exception e)
            {
                return Error(connectionString, "Ошибка удаления элемента автомата.", e);
            }
        }

        /// <summary>Новая операция: ops = {номер, код операции}; D = link операции</summary>
        public static ServerQueryResult InsertOperation(string connectionString, string automatLink, string propertyCode, string[] ops)
        {
            try
            {
                // ops[0] must be an integer. The new link is the procedure's first cell, or an
                // empty string if it returns none.
                string link = Scalar(connectionString, string.Format("exec AUTOMAT_OPER_INSERT @nAutomat = {0}, @nOpNum = {1}, @cOpCode = {2}",
                    int.Parse(automatLink), int.Parse(ops[0]), QuoteSql(ops[1])));
                return new ServerQueryResult(link, true);
            }
            catch (Exception e)
            {
                return Error(connectionString, "Ошибка вставки операции.", e);
            }
        }

        /// <summary>
        /// Новая функция (AND, OR, NOT) под parentLink; childObjects — тройки/пары (тип, link[, поле]) сохраненных элементов,
        /// которые она охватывает. D = link функции
        /// </summary>
        public static ServerQueryResult FuncInsert(string connectionString, string funcType, string parentLink, string[] childObjects)
        {
            try
            {
                var children = new List<string>();
                // childObjects is read in groups: three items for a condition (AUTO_EXPR, link,
                // field) and two for anything else (type, link), and only the links are kept. The
                // i += step plus the loop's own i++ make the stride. For {AUTO_EXPR, 15, F,
                // AUTO_OPERATOR_AND, 22} the children become "15,22". A trailing type without a
                // link throws.
                for (int i = 0; childObjects != null && i < childObjects.Length; i++)
                {
                    children.Add(childObjects[i + 1]);
                    i += childObjects[i] == "AUTO_EXPR" ? 2 : 1;
                }
                string link = Scalar(connectionString, string.Format("exec AUTOMAT_FUNC_INSERT @cType = {0}, @nParent = {1}, @cChildren = {2}",
                    QuoteSql(funcType), int.Parse(parentLink), QuoteSql(string.Join(",", children.ToArray()))));
                return new ServerQueryResult(link, true);
            }
            catch (Exception e)
            {
                return Error(connectionString, "Ошибка вставки функции автомата.", e);
            }
        }

        public static ServerQueryResult FuncUpdate(string connectionString, string parentLink, string oid, string funcType)
        {
            try
            {
                // The parent is rewritten together with the type, so this can also move the
                // function under another item. oid and parentLink must both be integers.
                Exec(connectionString, string.Format("exec AUTOMAT_FUNC_UPDATE @nLink = {0}, @cType = {1}, @nParent = {2}",
                    int.Parse(oid), QuoteSql(funcType), int.Parse(parentLink)));
                return new ServerQueryResult(null, true);
            }
            catch (Exception e)
            {
                return Error(connectionString, "Ошибка изменения функции автомата.", e);
            }
        }

        /// <summary>Новое условие: condParams = {тип поля, функция, значения поля, значение, link поля}; D = link условия</summary>
        public static ServerQueryResult InsertCondition(string connectionString, string[] condParams, string[] checks, string parentLink)
        {
            return SaveCondition(connectionString, null, condParams, checks, parentLink);
        }

        public static ServerQueryResult UpdateCondition(string connectionString, string oid, string[] condParams, string[] checks, string parentLink)
        {
            return SaveCondition(connectionString, oid, condParams, checks, parentLink);
        }

        private static ServerQueryResult SaveCondition(string connectionString, string oid, string[] condParams, string[] checks, string parentLink)
        {
            try
            {
                string link = Scalar(connectionString, string.Format(
                    "exec AUTOMAT_COND_SAVE @nLink = {0}, @nParent = {1}, @nField = {2}, @cFunc = {3}, @cValue = {4}, @cChecks = {5}",
                    oid == null ? "NULL" : int.Parse(oid).ToString(), int.Parse(parentLink), int.Parse(condParams[4]), QuoteSql(condParams[1]),
                    QuoteSql(condParams[3]), QuoteSql(checks == null ? null : string.Join(",", checks))));
                return new ServerQueryResult(link, true);
            }
            catch (Exception e)
            {
                return Error(connectionString, "Ошибка сохранения условия автомата.", e);
            }
        }

        /// <summary>
        /// Экспорт автомата: строка на элемент "уровень|тип|номер|код|поле|функция|значение|отметки";
        /// operLinks — выбранные операции (null — все). D = упакованная строка
        /// </summary>
        public static ServerQueryResult ExportAutomat(string connectionString, string automatLink, string propertyCode, string[] operLinks, bool allExport)
        {
            try
            {
                var text = new StringBuilder();
                // Maps each item link to its depth; a row's level is its parent's level plus one.
                // Rows must therefore come with parents before children, or the lookup throws.
                var depth = new Dictionary<string, int>();
                bool skip = false;
                foreach (DataRow r in ItemsList(connectionString, automatLink).Rows)
                {
                    // A NULL PARENT reads as an empty string, which marks a top-level operation at
                    // level 0.
                    string parent = r["PARENT"].ToString();
                    int level = parent == "" ? 0 : depth[parent] + 1;
                    // Depth is stored before the skip test, so children of a skipped operation
                    // still find their parent's level.
                    depth[r["LINK"].ToString()] = level;
                    // The skip decision is taken only on operation rows and carries over to all
                    // their descendants, so each operation is kept or dropped whole. allExport or
                    // a null operLinks skips nothing; an empty operLinks with allExport false
                    // skips everything.
                    if (level == 0)
                        skip = !allExport && operLinks != null && Array.IndexOf(operLinks, r["LINK"].ToString()) < 0;
                    if (skip) continue;
                    // ImportAutomat reads these fields back by position: v[0] level, v[1] type,
                    // v[3] code, v[4] field name, v[5] function, v[6] value, v[7] checks. The
                    // number in v[2] is not read on import.
                    text.AppendLine(string.Join("|", new[] { level.ToString(), r["ITYPE"].ToString(), r["OPNUM"].ToString(), r["OPCODE"].ToString(),
                        r["FIELD_NAME"].ToString(), r["FUNC"].ToString(), r["VALUE"].ToString(), r["CHECKS"].ToString() }));
                }
                return new ServerQueryResult(Misc.SerializeAndCompress(text.ToString()), true);
            }
            catch (Exception e)
            {
                return Error(connectionString, "Ошибка экспорта автомата.", e);
            }
        }

        /// <summary>
        /// The automaton link is parsed as an integer before it is placed in the query. Export,
        /// import and SQL generation depend on the columns PARENT, LINK, ITYPE, OPNUM, OPCODE,
        /// FIELD, FIELD_NAME, FTYPE, FUNC, VALUE and CHECKS.
        /// </summary>
        private static DataTable ItemsList(string connectionString, string automatLink)
        {
            return Exec(connectionString, "select * from dbo.automat_items_list(" + int.Parse(automatLink) + ")").Tables[0];
        }

        /// <summary>Импорт автомата из строк экспорта; replace — заменить все операции, иначе добавить после имеющихся</summary>
        public static ServerQueryResult ImportAutomat(string connectionString, string automatLink, string propertyCode, string importData, bool replace)
        {
            try
            {
                int automat = int.Parse(automatLink);
                DataTable items = ItemsList(connectionString, automatLink);
                int opNum = 0;
                // Only top-level operations are visited. With replace, each one is deleted before
                // any import line is read. Otherwise the highest OPNUM is kept, so with existing
                // 1..4 the first imported operation gets 5.
                foreach (DataRow r in items.Rows)
                {
                    if (r["PARENT"] != DBNull.Value) continue;
                    if (replace) Exec(connectionString, "exec AUTOMAT_ITEM_DELETE @nLink = " + r["LINK"]);
                    else opNum = Math.Max(opNum, Convert.ToInt32(r["OPNUM"]));
                }
                // Condition lines name their field, so this automaton's field names are mapped to
                // links. A name missing here throws KeyNotFoundException and stops the import.
                var fields = new Dictionary<string, string>();
                foreach (DataRow r in Exec(connectionString, "select name, link from dbo.automat_fields where automat = " + automat).Tables[0].Rows)
                    fields[r[0].ToString()] = r[1].ToString();

                // parents[k] holds the link of the latest item at depth k, and each new item hangs
                // under parents[level - 1]. For levels 0, 1, 2, 1 the last item goes under the
                // operation again, because the list is cut back to one entry before its link is
                // added.
                var parents = new List<string>();
                // Lines are split on CR and LF with empty entries dropped, so either line-break
                // style works. Each line is its own statement, so a failure part way leaves the
                // earlier lines in the database.
                foreach (string line in importData.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] v = line.Split('|');
                    int level = int.Parse(v[0]);
                    string link;
                    // Operations get ++opNum instead of the exported number. Function lines send
                    // their type without the AUTO_OPERATOR_ prefix, so AUTO_OPERATOR_OR becomes
                    // 'OR'. A non-operation at level 0, or a level deeper than reached so far,
                    // indexes parents out of range and throws.
                    if (v[1] == "OPERATION")
                        link = Scalar(connectionString, string.Format("exec AUTOMAT_OPER_INSERT @nAutomat = {0}, @nOpNum = {1}, @cOpCode = {2}", automat, ++opNum, QuoteSql(v[3])));
                    else if (v[1] == "AUTO_EXPR")
                        link = Scalar(connectionString, string.Format("exec AUTOMAT_COND_SAVE @nLink = NULL, @nParent = {0}, @nField = {1}, @cFunc = {2}, @cValue = {3}, @cChecks = {4}",
                            parents[level - 1], fields[v[4]], QuoteSql(v[5]), QuoteSql(v[6]), QuoteSql(v[7] == "" ? null : v[7])));
                    else
                        link = Scalar(connectionString, string.Format("exec AUTOMAT_FUNC_INSERT @cType = {0}, @nParent = {1}", QuoteSql(v[1].Substring("AUTO_OPERATOR_".Length)), parents[level - 1]));
                    if (parents.Count > level) parents.RemoveRange(level, parents.Count - level);
                    parents.Add(link);
                }
                return new ServerQueryResult(null, true);
            }
            catch (Exception e)
            {
                return Error(connectionString, "Ошибка импорта автомата.", e);
            }
        }

        /// <summary>SQL автомата: case по условиям операций (по порядку), сохраняется в автомате. D = текст SQL</summary>
        public static ServerQueryResult GenerateAutomatSql(string connectionString, string automatLink, string propertyCode)
        {
            try
            {
                // FindAll keeps this row order, which becomes the order of the when branches.
                var rows = new List<DataRow>();
                foreach (DataRow r in ItemsList(connectionString, automatLink).Rows) rows.Add(r);
                var sql = new StringBuilder("case");
                // Each top-level operation becomes one when branch over its children joined with
                // and. CASE takes the first matching branch, so row order sets priority, and an
                // operation without conditions gets 1 = 1. One operation X with the condition FLD
                // > 5 gives "case\n  when FLD > 5 then 'X'\nend".
                foreach (DataRow op in rows.FindAll(x => x["PARENT"] == DBNull.Value))
                {
                    string cond = ItemSql(rows, op["LINK"].ToString(), "and");
                    sql.AppendFormat("\n  when {0} then {1}", cond == "" ? "1 = 1" : cond, QuoteSql(op["OPCODE"].ToString()));
                }
                sql.Append("\nend");
                // The text is stored only after every item has been converted, so an invalid
                // function or value ends in Error with nothing saved. The same text is returned
                // unpacked in D.
                Exec(connectionString, string.Format("exec AUTOMAT_SET_SQL @nAutomat = {0}, @cSql = {1}", int.Parse(automatLink), QuoteSql(sql.ToString())));
                return new ServerQueryResult(sql.ToString(), true);
            }
            catch (Exception e)
            {
                return Error(connectionString, "Ошибка построения SQL автомата.", e);
            }
        }

        /// <summary>
        /// Builds text for the direct children of parent and recurses into functions. OR joins its
        /// children with or; AND and NOT join with and, and NOT also wraps the result, so NOT over
        /// a = 1 and b = 2 gives "not (a = 1 and b = 2)".
        /// </summary>
        private static string ItemSql(List<DataRow> rows, string parent, string join)
        {
            var parts = new List<string>();
            foreach (DataRow r in rows.FindAll(x => x["PARENT"].ToString() == parent))
            {
                string type = r["ITYPE"].ToString(), func = r["FUNC"].ToString(), field = r["FIELD"].ToString();
                // Outside empty/non-empty tests and Справочник fields, the function must be one of
                // the six comparisons; anything else throws ArgumentException and stops
                // generation. A Строка value is quoted. Any other value is parsed as an
                // invariant-culture decimal, so 1e3 is written as 1000 and non-numeric text
                // throws.
                if (type == "AUTO_EXPR")
                {
                    // Empty and non-empty tests ignore the value. A Справочник field turns CHECKS
                    // into quoted codes, with in for = and not in for any other function, so
                    // checks 01,02 give "FLD in ('01','02')".
                    if (func == "= Пусто") parts.Add(field + " is null");
                    else if (func == "= Не пусто") parts.Add(field + " is not null");
                    else if (r["FTYPE"].ToString() == "Справочник")
                        parts.Add(string.Format("{0} {1} ({2})", field, func == "=" ? "in" : "not in", string.Join(",", Array.ConvertAll(r["CHECKS"].ToString().Split(','), QuoteSql))));
                    else if (Array.IndexOf(new[] { "=", "<>", "<", "<=", ">", ">=" }, func) < 0)
                        throw new ArgumentException(string.Format("Недопустимая функция условия '{0}'", func));
                    else parts.Add(string.Format("{0} {1} {2}", field, func,
                        r["FTYPE"].ToString() == "Строка" ? QuoteSql(r["VALUE"].ToString()) : decimal.Parse(r["VALUE"].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
                }
                else
                {
                    string inner = ItemSql(rows, r["LINK"].ToString(), type == "AUTO_OPERATOR_OR" ? "or" : "and");
                    parts.Add(type == "AUTO_OPERATOR_NOT" ? "not (" + inner + ")" : "(" + inner + ")");
                }
            }
            // No children give an empty string, which GenerateAutomatSql replaces with 1 = 1 at
            // the top level.
            return string.Join(" " + join + " ", parts.ToArray());
        }

        #endregion

        #region Формат первичного документа

        /// <summary>
        /// Формат: D = упакованный string[][][]: [0] строки формата (родитель, текст, тип, описание поля),
        /// [1] поля запроса (имя, код, справочник), [2][0][0] код запроса
        /// </summary>
        public static ServerQueryResult GetFmtData(string connectionString, string settingCode, string propertyCode, string uid)
        {
            try
            {
                // A non-numeric uid reads the shared format. The three result sets are packed like
                // GetOperData's.
                DataSet ds = Exec(connectionString, string.Format("exec FMT_GET @cSettCode = {0}, @cPropCode = {1}, @nUser = {2}", QuoteSql(settingCode), QuoteSql(propertyCode), Uid(uid)));
                var data = new[] { Rows(ds.Tables[0]), Rows(ds.Tables[1]), Rows(ds.Tables[2]) };
                return new ServerQueryResult(Misc.SerializeAndCompress(data), true);
            }
            catch (Exception e)
            {
                return Error(connectionString, "Ошибка получения формата первичного документа.", e);
            }
        }

        /// <summary>
        /// Запись формата: fmtData = {заголовки через перевод строки, "$описание$описание$", "$формат#$формат#$"},
        /// формат — "#\x7Fоперация\x7F...#" и условия "#поле\x7Fфункция\x7Fзначение#"
        /// </summary>
        public static ServerQueryResult SaveFmtPrim(string connectionString, string settingCode, string propertyCode, string[] fmtData, string uid)
        {
            try
            {
                // FMT_CLEAR empties the stored format and returns its id, which every FMT_ITEM_ADD
                // below uses unquoted. The format is rebuilt whole on each save, so an error after
                // this call leaves it cleared or partly written.
                string fmt = Scalar(connectionString, string.Format("exec FMT_CLEAR @cSettCode = {0}, @cPropCode = {1}, @nUser = {2}", QuoteSql(settingCode), QuoteSql(propertyCode), Uid(uid)));
                string[] headers = fmtData[0].Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries); // XML передает \r\n как \n
                // "$a$b$" splits into "", a, b, "", so description i sits at infos[i + 1].
                string[] infos = fmtData[1].Split('$');
                // The leading '$' is dropped and each format ends where "#$" follows, so
                // "$F1#$F2#$" gives F1, F2 and a trailing empty item.
                string[] formats = fmtData[2].Substring(1).Split(new[] { "#$" }, StringSplitOptions.None);
                var rows = new List<string[]>();
                // Header rows are added first, so header i is row i. A top-level format element
                // therefore names its header by the index i alone.
                for (int i = 0; i < headers.Length; i++)
                    rows.Add(new[] { null, "FIELDNAME", headers[i], infos[i + 1] });
                for (int i = 0; i < headers.Length; i++)
                {
                    int pos = 0;
                    // An empty format adds nothing under its header; otherwise ParseFmt reads one
                    // element from the start of the string.
                    if (formats[i] != "") ParseFmt(formats[i], ref pos, i, rows);
                }
                // Rows are sent in list order with their position as @nIdx. Parents are positions
                // in this same list, and headers have none, so NULL is sent.
                for (int i = 0; i < rows.Count; i++)
                    Exec(connectionString, string.Format("exec FMT_ITEM_ADD @nFmt = {0}, @nIdx = {1}, @nParent = {2}, @cType = {3}, @cText = {4}, @cInfo = {5}",
                        fmt, i, rows[i][0] ?? "NULL", QuoteSql(rows[i][1]), QuoteSql(rows[i][2]), QuoteSql(rows[i][3])));
                // The raw header text, line breaks included, is also saved as the property value
                // for the same uid.
                SaveParamValue(connectionString, new[] { settingCode, propertyCode, uid }, fmtData[0]);
                return new ServerQueryResult(null, true);
            }
            catch (Exception e)
            {
                return Error(connectionString, "Ошибка сохранения формата первичного документа.", e);
            }
        }

        /// <summary>
        /// At pos there is a '#'. If \x7F follows, the text up to the next \x7F is an operation,
        /// and the elements after it are read as its children. Otherwise the text up to the next
        /// '#' is a condition, whose \x7F-separated parts are joined with spaces. For
        /// #\x7FOP\x7F#f\x7F=\x7F1## this gives OPERATION OP under the header and CONDITION "f = 1"
        /// under OP.
        /// </summary>
        private static void ParseFmt(string s, ref int pos, int parent, List<string[]> rows)
        {
            pos++; // '#'
            int end;
            if (s[pos] == '\x7F')
            {
                end = s.IndexOf('\x7F', pos + 1);
                rows.Add(new[] { parent.ToString(), "OPERATION", s.Substring(pos + 1, end - pos - 1), null });
                int me = rows.Count - 1;
                pos = end + 1;
                while (pos + 1 < s.Length && s[pos + 1] != '#') ParseFmt(s, ref pos, me, rows); // '#' перед '#' или в конце закрывает операцию
                // Steps past the operation's closing '#', leaving pos just after the whole
                // element.
                pos++;
                return;
            }
            end = s.IndexOf('#', pos);
            string[] c = s.Substring(pos, end - pos).Split('\x7F');
            rows.Add(new[] { parent.ToString(), "CONDITION", string.Join(" ", c), null });
            pos = end + 1;
        }

        public static ServerQueryResult SetFmtQueryId(string connectionString, string settingCode, string queryId, string uid)
        {
            try
            {
                // The query id is sent as quoted text. A non-numeric uid targets the shared
                // format.
                Exec(connectionString, string.Format("exec FMT_SET_QUERY @cSettCode = {0}, @nUser = {1}, @cQueryId = {2}", QuoteSql(settingCode), Uid(uid), QuoteSql(queryId)));
                return new ServerQueryResult(null, true);
            }
            catch (Exception e)
            {
                return Error(connectionString, "Ошибка смены запроса формата.", e);
            }
        }

        /// <summary>Экспорт формата: exportParams = {код настройки, код свойства, uid}; D = упакованный текст (строка на элемент)</summary>
        public static ServerQueryResult ExportFmtPrim(string connectionString, string[] exportParams)
        {
            try
            {
                // exportParams needs the setting and property codes. The uid is optional; a
                // missing or non-numeric uid selects the shared format.
                DataSet ds = Exec(connectionString, string.Format("exec FMT_GET @cSettCode = {0}, @cPropCode = {1}, @nUser = {2}",
                    QuoteSql(exportParams[0]), QuoteSql(exportParams[1]), Uid(exportParams.Length > 2 ? exportParams[2] : null)));
                var text = new StringBuilder();
                // The query code comes from the first row of the third result set, which must
                // exist. Each format row then follows as type|parent|text|description, taken from
                // columns 2, 0, 1 and 3 of the first set.
                text.AppendLine("QUERY|" + ds.Tables[2].Rows[0][0]);
                foreach (DataRow r in ds.Tables[0].Rows)
                    text.AppendLine(string.Join("|", new[] { r[2].ToString(), r[0].ToString(), r[1].ToString(), r[3].ToString() }));
                return new ServerQueryResult(Misc.SerializeAndCompress(text.ToString()), true);
            }
            catch (Exception e)
            {
                return Error(connectionString, "Ошибка экспорта формата первичного документа.", e);
            }
        }

        #endregion
    }
}
