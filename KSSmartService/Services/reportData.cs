/*
 * Builds the data package that a report or printed document needs, and stores the user's report
 * settings, filters, grouping and tree choices in the database. GetReportData is the main path. It
 * builds a settings table, applies client control values, saves the tree and the grouping, and
 * fetches the main data either by document links or by running a report procedure. It then
 * resolves the template name and returns everything serialized and compressed in a
 * ServerQueryResult. Two thread-static fields carry state between steps on one thread: link is set
 * by GetData and read by GetTemplName, and group is set by SaveGroup and appended in
 * GetReportData, so these calls must run in that order on the same thread. SaveReportSettings is a
 * separate entry point that only writes control values and filters.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using System.Collections;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using LanvoNo.SmartBudget.WelraLor;
using KSService;
using Allabex.Reports;
using Microsoft.ApplicationBlocks.Data;
using KSService.Lib;
using ReportProject.ReportUsers;

namespace LanvoNo.SmartBudget.Services
{
    /// <summary>
    /// Holds only static members. Every method reaches the database through a connection string or
    /// a caller-supplied connection, and no instance state exists.
    /// </summary>
    public sealed class reportData
    {
        /// <summary>
        /// Grouping table for the current request. SaveGroup writes it and GetReportData appends it
        /// to the result. Because it is ThreadStatic, each thread has its own copy, so both calls
        /// must run on the same thread. A thread also keeps the last value it stored until
        /// SaveGroup replaces it.
        /// </summary>
        [ThreadStatic]
        private static DataTable group;
        /// <summary>
        /// Report object link resolved from the gate in GetData, read later by GetTemplName when it
        /// falls back to the report's own settings. Under ThreadStatic the initializer runs only on
        /// the thread that initializes the type, but other threads start at the default null
        /// anyway. Several methods have a parameter also named link, which hides this field inside
        /// them.
        /// </summary>
        [ThreadStatic]
        private static string link = null;

        /// <summary>
        /// Private, so the class cannot be instantiated and is used only through its static
        /// methods.
        /// </summary>
        private reportData()
        {
        }

        /// <summary>
        /// Сохраняет настройки ообщих контролов и отборы
        /// </summary>
        /// <param name="rcCompr">Сжатый и сериализованный класс ReportControls</param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static bool SaveReportSettings(byte[] rcCompr, string connectionString)
        {
            // A null payload ends the call with false and nothing is written.
            if(rcCompr == null)
            {
                return false;                
            }
            // The new instance only supplies the type for deserialization and is then replaced.
            // The payload must be a compressed, serialized ReportControls; any other type makes
            // the as-cast yield null.
            Allabex.Reports.ReportControls rc = new ReportControls();
            rc =
                LanvoNo.SmartBudget.WelraLor.ObjectSerializer.Deserialize(LanvoNo.SmartBudget.WelraLor.ZipHelper.Decompress(rcCompr), rc.GetType()) as Allabex.Reports.ReportControls;
            // One connection is shared by all SaveControl calls in the loop. SaveControl opens it
            // on first use, and the using block disposes it after the last control.
            using (SqlConnection sc = new SqlConnection(connectionString))
            {
                //Сохраняем обычные контролы
                foreach (ReportCommonControl rcc in rc.CommonControls())
                {
                    // Every common control's current Value is written under its SelectedLink for
                    // the connected database user, whether or not its Save flag is set.
                    // SaveValue2Control, by contrast, writes only flagged controls.
                    SaveControl(rcc.SelectedLink, rcc.Value,sc);                             
                }
            }
            //Сохраняем отборы
            foreach (ReportOtbor ro in rc.Otbors())
            {
                // Filters go through saveUserOtbor, which opens its own connections from the
                // string. rc.m_user ends up in the users column of any rows that saveUserOtbor has
                // to insert.
                saveUserOtbor(ro.SelectedLinks, ro.SelectedUserSquery.ToString(), connectionString,rc.m_user);                
            }
            // True means deserialization and all writes finished. Exceptions are not caught here
            // and reach the caller.
            return true;
        }

        /// <summary>
        /// For every control whose Code matches controlName, converts the raw client value into
        /// display text, stores it in the control's Value, and persists it through SaveControl when
        /// the control is flagged Save. GetReportData calls this once for each key=value pair taken
        /// from nastr.
        /// </summary>
        public static void SaveValue2Control(ReportControls rc, string controlName, string controlValue, SqlConnection sc)
        {
            string val;
            foreach (ReportCommonControl rcc in rc.CommonControls())
            {
                // Both sides are lowercased, so matching ignores case. The loop does not stop at
                // the first match, so duplicate codes are all updated.
                if (rcc.Code.ToLower() == controlName.ToLower())
                {
                   
                    val = controlValue;
                    // For a checkbox, only "1" (after trimming) becomes the on text "Вкл."; any
                    // other value, empty included, becomes the off text "Выкл.". ControlType has a
                    // single value, so at most one of these three branches applies to a control.
                    if (rcc.ControlType.ToUpper().Trim() == "CHECKBOX")
                    {
                        if (val.ToLower().Trim() == "1")
                        {
                            val = "Вкл.";
                        }
                        else
                        {
                            val = "Выкл.";
                        }
                    }
                    // The value is a 1-based position in the comma-separated Source. For example,
                    // Source "Day,Month,Year" with value "2" gives "Month". A non-numeric value
                    // throws FormatException, and 0 or a position past the end throws
                    // IndexOutOfRangeException.
                    if (rcc.ControlType.ToUpper().Trim() == "OPTIONGROUP")
                    {
                        string[] sourceVals = rcc.Source.Split(',');
                        val = sourceVals[Convert.ToInt32(val) - 1];
                    }
                    // A combo box uses the same 1-based lookup into Source as an option group.
                    if (rcc.ControlType.ToUpper().Trim() == "COMBOBOX")
                    {
                        string[] sourceVals = rcc.Source.Split(',');
                        val = sourceVals[Convert.ToInt32(val) - 1];
                    }
                    // Only controls flagged Save reach the database. The in-memory Value below is
                    // updated for every match either way.
                    if (rcc.Save)
                    {
                        SaveControl(rcc.SelectedLink, val, sc);
                    }
                    rcc.Value = val;
                }
            }
        }

        /// <summary>
        /// Upserts one control value in object_var_values, keyed by link_up, the user id of the
        /// current database login, and the SQUERY_NASTR_VALUE property. The caller owns the
        /// connection and its disposal.
        /// </summary>
        public static void SaveControl(int link, string val, SqlConnection sc)
        {
            // The command timeout comes from the connection string through Utils and is reused for
            // the count and for the write.
            int timeout = Utils.ExtSqlCmdTimeout(sc.ConnectionString);
            // The connection is opened only if closed and is left open, so SaveReportSettings can
            // reuse it for the next control; its using block closes it.
            if(sc.State == ConnectionState.Closed)
            {
                sc.Open();
            }
            // Single quotes are doubled because the value sits inside a quoted SQL literal, so
            // it's becomes it''s. A null value stays null, and string.Format renders it as empty,
            // which stores ''.
            string safeVal = val != null ? val.Replace("'", "''") : val;

            // Counts existing rows for this link, user and property. The scalar is turned into a
            // string so it can be compared with "0".
            string count = Convert.ToString(SqlHelper.ExecuteScalar(sc, CommandType.Text, string.Format("select count(*) from object_var_values where link_up={0} and users=(select user_id(suser_sname())) and property=(select link from s_objects where code='SQUERY_NASTR_VALUE')", link), timeout));
            // With no row yet it inserts; otherwise it updates. Both statements filter on the same
            // user and property, so each database user keeps a separate value per control.
            if (count=="0")
            {
                SqlHelper.ExecuteNonQuery(sc, CommandType.Text, string.Format("insert into object_var_values(link_up,users,value, property) select {0}, user_id(suser_sname()),'{1}',(select link from s_objects where code='SQUERY_NASTR_VALUE')", link, safeVal),timeout);                
            }
            else
            {
                SqlHelper.ExecuteNonQuery(sc, CommandType.Text, string.Format("update object_var_values set value='{1}' where link_up={0} and users=(select user_id(suser_sname())) and property=(select link from s_objects where code='SQUERY_NASTR_VALUE')", link, safeVal), timeout);
            }            
        }

        /// <summary>
        /// Main entry point. Order: settings table, client control values, requisites, tree,
        /// grouping, code remapping, data fetch, grouping append, template name, merge,
        /// compression. A non-empty links string selects document printing and an empty one selects
        /// a report query. Any exception is logged and returned as a failed result carrying its
        /// message.
        /// </summary>
        public static ServerResult GetReportData(string userName, string connectionString, string repCode, string links, string pathTempl, string pathDbf, string nastr, string otbors,string repName,string tree, string currTree,string currGroup, string gateLink,string variant, byte[] rcCompr)
        {
            try
            {
                Logger.Debug("Начало получения данных отчета.  " + Utils.GetConnParams(connectionString));
                // GetNastr receives repCode before the remapping below, so Budget_Level and
                // cFooter are read for the code exactly as the client sent it.
                DataSet ds = GetNastr(connectionString, repCode, nastr, currTree);
                // Only when a control payload arrives are the pairs in nastr applied to the
                // matching controls, which also saves the flagged ones.
                if (rcCompr != null)
                {
                    // nastr holds key=value pairs separated by ';'. The trailing ';' is removed
                    // first so no empty last element appears: "PERIOD='3';MODE=1;" splits into
                    // "PERIOD='3'" and "MODE=1".
                    string[] nastrArrs = nastr.TrimEnd(';').Split(';');
                    ReportControls rcs = new ReportControls();
                    rcs =
                        ObjectSerializer.Deserialize(ZipHelper.Decompress(rcCompr), rcs.GetType()) as ReportControls;
                    using (SqlConnection sc = new SqlConnection(connectionString))
                    {
                        string key, value;
                        foreach (var s in nastrArrs)
                        {
                            key = s.Split('=')[0];
                            // The value is the second '='-part with single quotes trimmed, so
                            // "PERIOD='3'" gives key PERIOD and value 3. A pair without '=' throws
                            // here, which the outer catch turns into a failed result.
                            value = s.Split('=')[1].Trim('\'');
                            SaveValue2Control(rcs, key, value, sc);
                        }
                    }
                }
                // Adds a "rekv" table to the settings DataSet. GetRekv logs and swallows its own
                // failures, so the report continues without that table.
                GetRekv(connectionString, ref ds);
                // The tree is saved only when a non-empty payload arrives. SaveTree replaces all
                // stored rows under currTree.
                if (tree != null && tree !="")
                {
                    SaveTree(tree, connectionString, currTree);
                }
                // Any non-null currGroup, even an empty one, goes to SaveGroup, which sets the
                // thread-static group appended further down.
                if (currGroup !=null)
                {
                    SaveGroup(connectionString, currGroup);
                }
                // Maps certain document codes to other codes before the fetch; codes not listed
                // pass through unchanged. GetData and GetTemplName both see the mapped code.
                switch (repCode)
                {
                    case "DOCUMENTS_7700022":
                        repCode = "DOCUMENTS_0520713";
                        break;
                    case "DOCUMENTS_T7700022":
                        repCode = "DOCUMENTS_T0520713";
                        break;
                    case "DOCUMENTS_7700261":
                        repCode = "DOCUMENTS_7700262";
                        break;
                    case "DOCUMENTS_T7700261":
                        repCode = "DOCUMENTS_T7700262";
                        break;
                    case "DOCUMENTS_BR_DEF":
                        repCode = "DOCUMENTS_BR_DEF_I";
                        break;
                    case "DOCUMENTS_TBR_DEF":
                        repCode = "DOCUMENTS_TBR_DEF_I";
                        break;
                    case "DOCUMENTS_7700248":
                        repCode = "DOCUMENTS_0520714";
                        break;
                    case "DOCUMENTS_T7700248":
                        repCode = "DOCUMENTS_T0520714";
                        break;
                }
                // On the report path GetData also sets the field link that GetTemplName reads,
                // which is why the template lookup must come after this call.
                DataSet data = GetData(connectionString, repCode, links, nastr, otbors,userName, currTree, gateLink,variant);
                // The grouping table is appended and renamed to the next data index. For example,
                // if data already holds data and data1, the grouping table becomes the third
                // table, named data2. It relies on SaveGroup having set group on this thread.
                if (currGroup != null && data != null)
                {
                    data.Tables.Add(group);
                    data.Tables[group.TableName].TableName = "data" + (data.Tables.Count - 1);
                }
                // Null comes back when the report query failed inside GetDS. It is reported as a
                // failure with a fixed message, and the template is not looked up.
                if (data == null)
                {
                    Logger.Debug("Окончание получения данных отчета, данные не получены.  " + Utils.GetConnParams(connectionString));
                    return new ServerQueryResult(null, false, "", "Данные не получены");
                }
                // The template name may be null or empty when GetTemplName could not resolve it;
                // those cases are already logged, and the row is added anyway.
                string templName = GetTemplName(connectionString, repCode, links, repName, ds);
                // Values follow the c_nastr column order Nastr, Value, Caption. Tables[0] is
                // c_nastr because GetNastr creates it first.
                object[] curobj = new object[] { "templName", templName, "Имя шаблона" };
                ds.Tables[0].Rows.Add(curobj);
                // Copies are added because a DataTable can belong to only one DataSet; adding the
                // originals from ds would throw ArgumentException. The result holds the data
                // tables, then c_nastr, then rekv when it was fetched.
                foreach (DataTable dt in ds.Tables)
                {
                    data.Tables.Add(dt.Copy());
                }
                // The whole DataSet becomes one compressed byte array, which the successful
                // ServerQueryResult carries.
                byte[] compr = WelraLor.Misc.SerializeAndCompress(data);
                Logger.Debug("Окончание получения данных отчета, результат получен.  " + Utils.GetConnParams(connectionString));
                return new ServerQueryResult(compr, true);
            }
            catch (Exception ex)
            {
                // Any failure from the steps above lands here, not only compression errors, and
                // the client receives the exception message with a false flag.
                Logger.Error("Ошибка сжатия данных.  " + Utils.GetConnParams(connectionString) , ex);
                return new ServerQueryResult(null, false, "", ex.Message);
            }            
        }

        /// <summary>
        /// Resolves the template file name in up to three steps: the user-level property
        /// NASTR_XL_USER_SHABLON, then NASTR_XL_SHABLON, then, on the report path only (empty
        /// links), the value stored in the report's own settings under the field link. It returns
        /// null when that last step finds nothing usable, and an empty string when a document has
        /// no template.
        /// </summary>
        private static string GetTemplName(string connectionString, string repCode, string links, string repName, DataSet ds1)
        {
            Logger.Debug("Начало получения шаблона отчета.  " + Utils.GetConnParams(connectionString));
            string fileName = SqlCommon.GetUserObjectPropertyValue(connectionString, repCode, "NASTR_XL_USER_SHABLON");
            // An empty user-level value falls back to the general property for the same code.
            if (fileName == "")
            {
                fileName = SqlCommon.GetUserObjectPropertyValue(connectionString, repCode, "NASTR_XL_SHABLON");
            }
            string result = "";
            if (fileName == "")
            {
                Logger.Debug("Настройка NASTR_XL_SHABLON пуста.  " + Utils.GetConnParams(connectionString));
                // Only the report path can fall back to stored settings. It relies on the field
                // link that GetData set earlier on this thread.
                if (String.IsNullOrEmpty(links))
                {
                    Logger.Debug("Получаем имя шаблона из настроек отчета.  " + Utils.GetConnParams(connectionString));
                    // The ids of the SQUERY_REPORT and QUERY_REPORT objects come from GetObjId,
                    // and a value stored under either property is accepted.
                    string strComm = String.Format("select value from object_var_values where (property={0}or property={2})and link_up={1}", GetObjId(connectionString, "SQUERY_REPORT"), link, GetObjId(connectionString, "QUERY_REPORT"));

                    fileName = SqlCommon.GetScalar(connectionString, strComm);

                    if (fileName.Trim() == "")
                    {
                        Logger.Error(String.Format("Не указано имя шаблона печати объекта:{0}({1}).Печать невозможна.  {2}", repCode, repName, Utils.GetConnParams(connectionString)));
                        return null;
                    }
                    // The stored value is processed by Comm.replParam against the settings table
                    // c_nastr, then by Comm.rekEsli with a comma separator.
                    result = Comm.rekEsli(Comm.replParam(fileName, ds1.Tables[0]), ',');
                    // Anything shorter than three characters is rejected, because the step below
                    // removes one character from each end and would leave nothing.
                    if (result.Length < 3)
                    {
                        Logger.Error(String.Format("Некорректное имя шаблона печати объекта:{0}({1}). Получено следующее имя:{2}   {3}", repCode, repName, result, Utils.GetConnParams(connectionString)));
                        return null;
                    }
                    // Drops the first and last character, so "[abc]" becomes "abc".
                    result = result.Substring(1, result.Length - 2);
                }
                else
                {
                    // A document with no configured template only logs an error here. result stays
                    // "" and is returned.
                    Logger.Error(String.Format("Не указан шаблон печати документа:{0}({1})   {2}", repCode, repName, Utils.GetConnParams(connectionString)));
                }
            }
            else
            {
                // Removes surrounding brackets, so "[rep.xlt]" becomes "rep.xlt". TrimStart and
                // TrimEnd strip every leading '[' and every trailing ']', not just one.
                result = fileName.TrimEnd(']').TrimStart('[');
            }           
           
            Logger.Debug("Окончание получения шаблона отчета.  " + Utils.GetConnParams(connectionString));
            return result;
        }

        /// <summary>
        /// Decodes the grouping table sent by the client. When it carries link_up, checked and
        /// orders are written back to object_var_tree and the table is reloaded from the database;
        /// otherwise the table is kept as sent. The result lands in the thread-static group.
        /// </summary>
        private static void SaveGroup(string connectionString, string currGroup)
        {
            Logger.Debug("Сохранение таблицы с группировкой на сервер.  " + Utils.GetConnParams(connectionString));
            // The payload is comma-separated decimal byte values, so "31,139,8" becomes the bytes
            // 31, 139 and 8. Any entry that is non-numeric or outside 0–255 throws.
            string[] bArr = currGroup.Split(',');
            byte[] b = new byte[bArr.Length];
            for (int i = 0; i < bArr.Length; i++)
            {

                b[i] = Convert.ToByte(bArr[i]);
            }
            b = ZipHelper.Decompress(b);
            DataTable dt = LanvoNo.SmartBudget.WelraLor.ObjectSerializer.Deserialize(b, typeof(DataTable)) as DataTable;
            // If deserialization yields no DataTable, the error is logged and group keeps whatever
            // this thread stored before.
            if (dt == null)
            {
                Logger.Error("Ошибка при десериализации таблицы с группировкой.  " + Utils.GetConnParams(connectionString));
                return;
            }
            string sql;
            // The presence of a link_up column decides whether the table maps onto stored tree
            // rows.
            if (dt.Columns["link_up"] != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // Each row updates the stored row with the same name under its link_up. Only
                    // the name is quote-doubled; checked, orders and link_up go into the SQL
                    // unquoted.
                    sql = string.Format("update object_var_tree set checked={0},orders={1} where name='{2}' and link_up={3}", dr["checked"], dr["orders"], dr["name"].ToString().Replace("'", "''"), dr["link_up"]);

                    SqlCommon.ExecNonQuery(connectionString, sql);
                }
                // The reload uses the first row's link_up for the whole table, so it needs at
                // least one row and assumes all rows share that value. FIELD is the largest
                // SQUERY_FIELD_CODE value of each node's object_var, and rows come back sorted by
                // orders.
                sql = string.Format("select (select convert(varchar(20),max(value)) from object_var_values where link_up=ov.link and property=dbo.PROP_ID('SQUERY_FIELD_CODE')) as FIELD, 	ovt.orders, convert(varchar(254),ovt.name) as name, ovt.checked from object_var_tree ovt, object_var ov where ovt.record=ov.link and ovt.link_up={0} order by ovt.orders", dt.Rows[0]["link_up"]);
                // Copy detaches the table from the DataSet that ExecuteDataset returned, so
                // GetReportData can add it to the result DataSet.
                group = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, sql,Utils.ExtSqlCmdTimeout(connectionString)).Tables[0].Copy();
            }
            else
            {
                group = dt;
            }
            Logger.Debug("Завершение сохранения таблицы с группировкой на сервер.  " + Utils.GetConnParams(connectionString));
        }

        /// <summary>
        /// Replaces the stored tree under currTree with the client's table. It deletes the old
        /// rows, inserts each root (link_self null), and inserts each root's direct children
        /// pointing at the root's new server link. Only these two levels are written; rows nested
        /// deeper are not inserted.
        /// </summary>
        private static void SaveTree(string tree, string conString, string currTree)
        {
            Logger.Debug("Сохранение таблицы с иерархическим деревом на сервер.  " + Utils.GetConnParams(conString));
            // Uses the same comma-separated byte encoding and compression as SaveGroup.
            string[] bArr = tree.Split(',');
            byte[] b = new byte[bArr.Length];
            for (int i=0;i<bArr.Length;i++)
            {
                
                b[i] = Convert.ToByte(bArr[i]);
            }
            b = ZipHelper.Decompress(b);
            DataTable dt = LanvoNo.SmartBudget.WelraLor.ObjectSerializer.Deserialize(b, typeof(DataTable)) as DataTable;
            // The delete runs before the payload is checked, so a failed deserialization or an
            // empty table still leaves currTree with no stored rows. Convert.ToInt32 turns a null
            // currTree into 0.
            string sql = "delete from object_var_tree where link_up=" + Convert.ToInt32(currTree);
            SqlCommon.ExecNonQuery(conString, sql);
            if (dt == null)
            {
                Logger.Error("Ошибка при десериализации таблицы с иерархическим деревом.  " + Utils.GetConnParams(conString));
                return;
            }
            if (dt.Rows.Count < 1)
            {
                Logger.Debug("Tаблица с иерархическим деревом пуста.  " + Utils.GetConnParams(conString));
                return;
            }
            DataRow[] drs = dt.Select("link_self is null");
            foreach (DataRow curDr in drs)
            {
                // DBNull becomes the text "null" so it can be placed unquoted into SQL. checked,
                // record, link_self and orders go in unquoted, while name is always quoted.
                string curChecked = curDr["checked"] != DBNull.Value ? curDr["checked"].ToString() : "null";
                string curName = curDr["name"] != DBNull.Value ? curDr["name"].ToString() : "null";
                string curRecord = curDr["record"] != DBNull.Value ? curDr["record"].ToString() : "null";
                string curLink_self = curDr["link_self"] != DBNull.Value ? curDr["link_self"].ToString() : "null";
                // link_up comes from currTree for every inserted row, not from the client table.
                string curLink_up = currTree != null ? currTree : "null";
                string curOrders = curDr["orders"] != DBNull.Value ? curDr["orders"].ToString() : "null";
                Logger.Debug("Сохраняем узел дерева на сервер.  " + Utils.GetConnParams(conString));
                sql = "insert into object_var_tree(checked,name,record,link_self,link_up,orders)values({0},'{1}',{2},{3},{4},{5})";
                sql = string.Format(sql, curChecked, curName.Replace("'", "''"), curRecord, curLink_self, curLink_up, curOrders);
                SqlCommon.ExecNonQuery(conString, sql);
                Logger.Debug("Получаем линк сохраненного узла.  " + Utils.GetConnParams(conString));
                // The insert returns no key, so the new row's link is looked up by matching every
                // inserted column. A "null" placeholder becomes "is null", because "= NULL" never
                // matches under ANSI_NULLS. For example, checked "1" gives "checked=1", and a
                // missing record gives "record is null".
                sql = "select link from object_var_tree where checked{0} and name{1} and record{2} and link_up{3} and link_self{4} and orders{5}";
                sql = string.Format(sql, curChecked != "null" ? "=" + curChecked : " is null", curName != "null" ? "='" + curName.Replace("'", "''") + "'" : " is null", curRecord != "null"? "=" + curRecord : " is null", curLink_up != "null" ? "=" + curLink_up : " is null", curLink_self != "null" ? "=" + curLink_self : " is null", curOrders != "null" ? "=" + curOrders : " is null");
                string lastLink = SqlCommon.GetScalar(conString, sql);
                // Children are found by the root's client-side link and get lastLink as link_self,
                // rebuilding the parent pointer with server keys. A null lastLink is written as
                // NULL.
                DataRow[] drsIn = dt.Select("link_self=" + curDr["link"]);
                foreach (DataRow curIdr in drsIn)
                {
                    string curInChecked = curIdr["checked"] != DBNull.Value ? curIdr["checked"].ToString() : "null";
                    string curInName = curIdr["name"] != DBNull.Value ? curIdr["name"].ToString() : "null";
                    string curInRecord = curIdr["record"] != DBNull.Value ? curIdr["record"].ToString() : "null";
                    string curInLink_self = lastLink != null ? lastLink : "null";
                    string curInLink_up = currTree != null ? currTree : "null";
                    string curInOrders = curIdr["orders"] != DBNull.Value ? curIdr["orders"].ToString() : "null";
                    Logger.Debug("Сохраняем подузлы сохраненного узла.  " + Utils.GetConnParams(conString));
                    sql = "insert into object_var_tree(checked,name,record,link_self,link_up,orders)values({0},'{1}',{2},{3},{4},{5})";
                    sql = string.Format(sql, curInChecked, curInName.Replace("'", "''"), curInRecord, curInLink_self, curInLink_up, curInOrders);
                    SqlCommon.ExecNonQuery(conString, sql);
                }
            }
            Logger.Debug("Завершение сохранения таблицы с иерархическим деревом на сервер.  " + Utils.GetConnParams(conString));
        }

        /// <summary>
        /// Builds the DataSet "nastr" with one table, c_nastr (Nastr, Value, Caption), holding
        /// named values for the template. It contains user and signer settings, two renderings of
        /// the current date, two report-level properties, and then the client pairs from nastr and
        /// currTree. Caption is null in every row added here; GetReportData later adds templName
        /// with a caption.
        /// </summary>
        private static DataSet GetNastr(string connectionString, string nameRep, string nastr, string currTree)
        {
            Logger.Debug("Создание таблицы с настройками отчета.  " + Utils.GetConnParams(connectionString));
            DataSet ds = new DataSet("nastr");
            ds.Tables.Add("c_nastr");

            DataColumn dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.String");
            dc.ColumnName = "Nastr";
            ds.Tables["c_nastr"].Columns.Add(dc);

            DataColumn dc1 = new DataColumn();
            dc1.DataType = System.Type.GetType("System.String");
            dc1.ColumnName = "Value";
            ds.Tables["c_nastr"].Columns.Add(dc1);

            DataColumn dc2 = new DataColumn();
            dc2.DataType = System.Type.GetType("System.String");
            dc2.ColumnName = "Caption";
            ds.Tables["c_nastr"].Columns.Add(dc2);

            // A single object array is reused for every row. Rows.Add copies the values into a new
            // row, so overwriting the array afterwards does not change earlier rows.
            object[] nastrRow = new object[] { "User_FIO", SqlCommon.GetUserObjectPropertyValue(connectionString, "NASTR_REPORT_USER_MAKER", "CHAR_VALUE"), null };
            ds.Tables["c_nastr"].Rows.Add(nastrRow);

            nastrRow[0] = "Zam_Boss_FIO";
            nastrRow[1] = SqlCommon.GetUserObjectPropertyValue(connectionString, "NASTR_REPORT_ZAM_BOSS_NAME", "CHAR_VALUE");
            ds.Tables["c_nastr"].Rows.Add(nastrRow);

            nastrRow[0] = "Zam_Chef_FIO";
            nastrRow[1] = SqlCommon.GetUserObjectPropertyValue(connectionString, "NASTR_REPORT_ZAM_CHEF_DEP_NAME", "CHAR_VALUE");
            ds.Tables["c_nastr"].Rows.Add(nastrRow);

            nastrRow[0] = "Zam_Buh_FIO";
            nastrRow[1] = SqlCommon.GetUserObjectPropertyValue(connectionString, "NASTR_REPORT_ZAM_BUH_NAME", "CHAR_VALUE");
            ds.Tables["c_nastr"].Rows.Add(nastrRow);

            nastrRow[0] = "User_Dol";
            nastrRow[1] = SqlCommon.GetUserObjectPropertyValue(connectionString, "NASTR_REPORT_USER_DOL", "CHAR_VALUE");
            ds.Tables["c_nastr"].Rows.Add(nastrRow);

            nastrRow[0] = "User_Phone";
            nastrRow[1] = SqlCommon.GetUserObjectPropertyValue(connectionString, "NASTR_REPORT_USER_PHONE", "CHAR_VALUE");
            ds.Tables["c_nastr"].Rows.Add(nastrRow);

            nastrRow[0] = "Rash_Date";
            // Rash_Date reads the DATE_VALUE column, while the other user settings read
            // CHAR_VALUE.
            nastrRow[1] = SqlCommon.GetUserObjectPropertyValue(connectionString, "NASTR_RASH_DATE", "DATE_VALUE");
            ds.Tables["c_nastr"].Rows.Add(nastrRow);

            nastrRow[0] = "Chef_FIO";
            nastrRow[1] = SqlCommon.GetUserObjectPropertyValue(connectionString, "NASTR_REPORT_CHEF_DEP_NAME", "CHAR_VALUE");
            ds.Tables["c_nastr"].Rows.Add(nastrRow);
            
            nastrRow[0] = "Boss_FIO";
            nastrRow[1] = SqlCommon.GetUserObjectPropertyValue(connectionString, "NASTR_REPORT_BOSS_NAME", "CHAR_VALUE");
            ds.Tables["c_nastr"].Rows.Add(nastrRow);

            nastrRow[0] = "Buh_FIO";
            nastrRow[1] = SqlCommon.GetUserObjectPropertyValue(connectionString, "NASTR_REPORT_BUH_NAME", "CHAR_VALUE");
            ds.Tables["c_nastr"].Rows.Add(nastrRow);

            nastrRow[0] = "Chef_Dol";
            nastrRow[1] = SqlCommon.GetUserObjectPropertyValue(connectionString, "NASTR_REPORT_CHEF_DEP_DOL", "CHAR_VALUE");
            ds.Tables["c_nastr"].Rows.Add(nastrRow);

            nastrRow[0] = "Buh_Dol";
            nastrRow[1] = SqlCommon.GetUserObjectPropertyValue(connectionString, "NASTR_REPORT_BUH_DOL", "CHAR_VALUE");
            ds.Tables["c_nastr"].Rows.Add(nastrRow);

            nastrRow[0] = "Struct_Podraz";
            nastrRow[1] = SqlCommon.GetUserObjectPropertyValue(connectionString, "NASTR_REPORT_STRUCT_PODRAZ", "CHAR_VALUE");
            ds.Tables["c_nastr"].Rows.Add(nastrRow);

            nastrRow[0] = "Today2";
            // Both rows use the current server time. dateprop1 gets both flags true for Today2 and
            // both false for Today; AddDataToAdditionalFields drives the same two flags from
            // NASTR_LONG_YEAR and NASTR_MONTH_WORD.
            nastrRow[1] = Comm.dateprop1(DateTime.Now, true, true);
            ds.Tables["c_nastr"].Rows.Add(nastrRow);

            nastrRow[0] = "Today";
            nastrRow[1] = Comm.dateprop1(DateTime.Now, false, false);
            ds.Tables["c_nastr"].Rows.Add(nastrRow);

            nastrRow[0] = "Budget_Level";
            // Budget_Level and cFooter come from properties of the report object nameRep, not from
            // user-wide settings.
            nastrRow[1] = SqlCommon.GetUserObjectPropertyValue(connectionString, nameRep, "NASTR_PRINT_LEVEL_BUDGET");
            ds.Tables["c_nastr"].Rows.Add(nastrRow);

            nastrRow[0] = "cFooter";
            nastrRow[1] = SqlCommon.GetUserObjectPropertyValue(connectionString, nameRep, "NASTR_XL_FOOTER");
            ds.Tables["c_nastr"].Rows.Add(nastrRow);

            // currTree is appended to nastr as raw text; if both are null, C# concatenation gives
            // "". For example, "A=1;" plus "G='x';" gives "A=1;G='x';". If nastr lacks its
            // trailing ';', its last pair merges with the first tree pair.
            nastr += currTree;

            if (nastr.Length > 0)
            {
                // Each pair becomes a row with its key and its second '='-part. Quotes are kept
                // here, so G='x' is stored with the quotes, unlike the trimmed value that
                // GetReportData uses. A pair without '=' throws.
                string[] nrs = nastr.TrimEnd(';').Split(';');
                foreach (string n in nrs)
                {
                    string[] ns = n.Split('=');
                    nastrRow[0] = ns[0];
                    nastrRow[1] = ns[1];
                    ds.Tables["c_nastr"].Rows.Add(nastrRow);
                }
            }
            Logger.Debug("Завершение создания таблицы с настройками отчета.  " + Utils.GetConnParams(connectionString));
            return ds;
        }       
        
        /// <summary>
        /// Picks the data source. A non-empty print (comma-separated document links) fetches
        /// documents by docCode. Otherwise it takes the report path: save the filters, build a
        /// procedure call and run it. It returns null only when the report query fails.
        /// </summary>
        private static DataSet GetData(string connectionString, string docCode, String print, string nastr, string otbors,string user, string curTree, string gateLink,string variant)
        {
            DataSet ds1;
            if (!string.IsNullOrEmpty(print))
            {
                Logger.Debug("Получение данных документа.  " + Utils.GetConnParams(connectionString));
                // Two codes have dedicated loaders; every other code goes to StandartGetData.
                switch (docCode)
                {
                    case "DOCUMENTS_7700248":
                        ds1 = BrGetData(print, docCode, connectionString);
                        break;
                    case "DOCUMENTS_T7700248":
                        ds1 = TBrGetData(print,docCode, connectionString);
                        break;
                    default:
                        ds1 = StandartGetData(print, docCode, connectionString);
                        break;
                }
            }
            else
            {
                Logger.Debug("Получение данных отчета.  " + Utils.GetConnParams(connectionString));
                //Нормализуем параметры:удаляем конечный ';'
                NormalizeParams(ref otbors, ref nastr);
                string ot1 = "";
                string userOtbors = "";
                //Сохраняем отборы
                SaveOtbors(connectionString, ref ot1, otbors, ref gateLink, user, docCode, ref userOtbors,variant);
                // Stores the resolved report link in the thread-static field, which
                // CreateQueryString receives here and GetTemplName reads later.
                link = gateLink;
                // For codes starting with "squery", in any case, ot1 is rebuilt as a positional
                // list aligned with the otbors groups. Group i contributes the i-th user filter
                // link when it has a non-empty value, and 0 otherwise. For example, otbors
                // "A=5,6;B=" with userOtbors "11,12" gives "11,0". userOtbors needs at least as
                // many entries as there are groups.
                if (docCode.ToLower().StartsWith("squery"))
                {
                    ot1 = "";
                    string[] otboraGroups = otbors.Split(';');
                    string[] otboraLinks = userOtbors.Split(',');
                    string[] curOtbor;
                    for (int i=0;i<otboraGroups.Length;i++)
                    {
                        string curOtOtbor = otboraGroups[i];
                        curOtbor = curOtOtbor.Split('=');
                        if (curOtbor.Length > 1 && curOtbor[1]!= "")
                        {
                            ot1 += otboraLinks[i] + ",";
                        }
                        else
                        {
                            ot1 += "0,";   
                        }
                    }
                    ot1 = ot1.TrimEnd(',');
                }
                string stringComm = CreateQueryString(docCode, nastr, ot1, curTree, link);
                // Runs the generated call. GetDS returns null on any error, which is checked right
                // after.
                ds1 = GetDS(connectionString, stringComm);
                if(ds1 == null)
                {
                    Logger.Debug("Данные отчета не получены.  " + Utils.GetConnParams(connectionString));
                    return null;
                }
                foreach (DataTable sqlDt in ds1.Tables)
                {
                    // Each table name goes through Comm.replaceCsIS, replacing "table" with
                    // "data", so Fill's default names Table and Table1 become the data names that
                    // the rest of the file looks up.
                    sqlDt.TableName = Comm.replaceCsIS(sqlDt.TableName, "table", "data");
                }
            }
            Logger.Debug("Завершение получения данных отчета или документа.  " + Utils.GetConnParams(connectionString));
            return ds1;
        }

        /// <summary>
        /// On entry, link is the gate link; on exit, it is that gate row's object_var link, read
        /// with a parameterized query. The variant text "null" (the literal word) selects the
        /// user's most recent filter set; any other variant is used directly as the filter link.
        /// Exceptions from the lookup or ChangeUserOtbors are logged and swallowed, so ot1 and
        /// userOtbors keep what they held.
        /// </summary>
        private static void SaveOtbors(string connectionString, ref string ot1, string otbors, ref string link, string user, string code, ref string userOtbors, string variant)
        {
            Logger.Debug("Сохранение отборов.  " + Utils.GetConnParams(connectionString));
            link = SqlCommon.GetScalar(connectionString, "select object_var from gate where link=@link", new SqlParameter("@link", link));
            try
            {
                if (variant == "null")
                {
                    ot1 = GetLastUserOtborLink(connectionString, link, user);
                }
                else
                {
                    ot1 = variant;
                }
                userOtbors = ChangeUserOtbors(ot1, otbors, connectionString, user);
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка при сохранении отборов.  " + Utils.GetConnParams(connectionString), ex);
            }
            if (ot1 != null)
            {
                // One trailing comma is removed, so "11,12," becomes "11,12".
                if (ot1.EndsWith(",") && ot1.Length > 0)
                {
                    ot1 = ot1.Substring(0, ot1.Length - 1);
                }
            }
            Logger.Debug("Завершение сохранения отборов.  " + Utils.GetConnParams(connectionString));
        }

        /// <summary>
        /// Удаляет конечный ';'.
        /// </summary>
        /// <param name="otbors">Строка для нормализации.</param>
        private static void NormalizeParams(ref string otbors, ref string nastr)
        {
            Logger.Debug("Нормализация отборов");
            if (otbors != null)
            {
                if (otbors.EndsWith(";") && otbors.Length > 1)
                {
                    otbors = otbors.Substring(0, otbors.Length - 1);
                }
            }
            Logger.Debug("Нормализация настроек");
            if (nastr != null)
            {
                if (nastr.EndsWith(";") && nastr.Length > 1)
                {
                    nastr = nastr.Substring(0, nastr.Length - 1);
                }
            }
            Logger.Debug("Завешение нормализации отборов и настроек");
        }

        /// <summary>
        /// Only the first link in print is used. It runs SELECT_DOC_7700022 with mode 2, that link
        /// and the document code, names the result tables by position, and adds template columns.
        /// For the code GetData passes here, AddOtherDate takes its default branch and returns the
        /// DataSet unchanged.
        /// </summary>
        private static DataSet TBrGetData(String print, string doc_code, string connectionString)
        {
            Logger.Debug(String.Format("Получение данных черновика бюджетной росписи:{0}  {1}", doc_code, Utils.GetConnParams(connectionString)));
            DataSet ds1;
            string[] pr = print.Split(',');
            // Convert.ToInt32 makes the first link numeric before it is embedded; a non-numeric
            // value throws.
            string strComm = String.Format("SELECT_DOC_7700022 2,{0}, '', '', '','','','{1}'", Convert.ToInt32(pr[0]), doc_code);
            ds1 = GetDS(connectionString, strComm);
            for (int i = 0; i < ds1.Tables.Count; i++)
            {
                if (i > 0)
                {
                    // Tables are named by position: the first is "data", then data1, data2 and so
                    // on.
                    ds1.Tables[i].TableName = "data" + i;
                }
                else
                {
                    ds1.Tables[i].TableName = "data";
                }
            }
            // izm is set to 0 and obj_n to a fixed label, and summa3 copies summa. cvariant and
            // st_n are added but left empty.
            ds1.Tables[0].Columns.Add("izm", System.Type.GetType("System.Int32"));
            ds1.Tables[0].Columns.Add("obj_n");
            ds1.Tables[0].Columns.Add("cvariant");
            ds1.Tables[0].Columns.Add("st_n");
            ds1.Tables[0].Columns.Add("summa3", System.Type.GetType("System.Decimal"));
            foreach (DataRow dr in ds1.Tables[0].Rows)
            {
                dr["izm"] = 0;
                dr["obj_n"] = "Бюдж-ая роспись(расх)";
                dr["summa3"] = dr["summa"];
            }
            ds1 = AddOtherDate(connectionString, doc_code, ds1);
            Logger.Debug(String.Format("Завершение получения данных черновика бюджетной росписи:{0}  {1}", doc_code, Utils.GetConnParams(connectionString)));
            return ds1;
        }

        /// <summary>
        /// Same flow as TBrGetData, except that the added columns are ss, copied from summa, and
        /// s_1 to s_4, copied from kv_1 to kv_4.
        /// </summary>
        private static DataSet BrGetData(String print, string doc_code, string connectionString)
        {
            Logger.Debug(String.Format("Получение данных бюджетной росписи:{0}  {1}", doc_code, Utils.GetConnParams(connectionString)));
            DataSet ds1;
            string[] pr = print.Split(',');
            // Reads the same procedure with the same mode as TBrGetData, passing only the first
            // link and this document code.
            string strComm = String.Format("SELECT_DOC_7700022 2,{0}, '', '', '','','','{1}'", Convert.ToInt32(pr[0]), doc_code);
            ds1 = GetDS(connectionString, strComm);
            for (int i = 0; i < ds1.Tables.Count; i++)
            {
                if (i > 0)
                {
                    ds1.Tables[i].TableName = "data" + i;
                }
                else
                {
                    ds1.Tables[i].TableName = "data";
                }
            }
            ds1.Tables[0].Columns.Add("izm", System.Type.GetType("System.Int32"));
            ds1.Tables[0].Columns.Add("obj_n");
            ds1.Tables[0].Columns.Add("cvariant");
            ds1.Tables[0].Columns.Add("st_n");
            ds1.Tables[0].Columns.Add("ss", System.Type.GetType("System.Decimal"));
            ds1.Tables[0].Columns.Add("s_1", System.Type.GetType("System.Decimal"));
            ds1.Tables[0].Columns.Add("s_2", System.Type.GetType("System.Decimal"));
            ds1.Tables[0].Columns.Add("s_3", System.Type.GetType("System.Decimal"));
            ds1.Tables[0].Columns.Add("s_4", System.Type.GetType("System.Decimal"));
            foreach (DataRow dr in ds1.Tables[0].Rows)
            {
                dr["izm"] = 0;
                dr["obj_n"] = "Бюдж-ая роспись(расх)";
                dr["ss"] = dr["summa"];
                dr["s_1"] = dr["kv_1"];
                dr["s_2"] = dr["kv_2"];
                dr["s_3"] = dr["kv_3"];
                dr["s_4"] = dr["kv_4"];
            }
            ds1 = AddOtherDate(connectionString, doc_code, ds1);
            Logger.Debug(String.Format("Завершение получения данных бюджетной росписи:{0}  {1}", doc_code, Utils.GetConnParams(connectionString)));
            return ds1;
        }

        /// <summary>
        /// Runs the document's PRINT_SELECT_RECORDS_SQL against a temporary table of the requested
        /// links, with their positions, in one batch.
        /// </summary>
        private static DataSet OldGetData(string print, string doc_code, string connectionString)
        {
            Logger.Debug(String.Format("Получение данных документа старым способом:{0}  {1}", doc_code, Utils.GetConnParams(connectionString)));
            DataSet ds;
            string strComm = SqlCommon.GetUserObjectPropertyValue(connectionString, doc_code, "PRINT_SELECT_RECORDS_SQL");
            string[] ses;
            ses = print.Split(',');
            // Each link gets a 1-based REC_ORDER, so the order of selection is kept: "15,27"
            // inserts (15,1) and (27,2). Convert.ToInt32 makes a non-numeric link throw.
            string tableName = "#temp_link";
            string insertComm = "";            
            int a = 0;
            foreach (string se in ses)
            {
                a++;
                insertComm += String.Format("INSERT INTO {0} (link,REC_ORDER) VALUES({1},{2})\r\n", tableName, Convert.ToInt32(se), a);
            }
            // The stored SQL refers to the link table through the placeholder [m.TempTable], which
            // is swapped for #temp_link.
            strComm = strComm.Replace(String.Format("[m.TempTable]"), tableName);
            // After trimming and lowercasing, text not starting with create, declare, "select "
            // (with the space) or "exec " is treated as a procedure name and gets an exec prefix.
            if (!strComm.Trim().ToLower().StartsWith("create") && !strComm.Trim().ToLower().StartsWith("declare") && !strComm.Trim().ToLower().StartsWith("select ") && !strComm.Trim().ToLower().StartsWith("exec "))
            {
                strComm = "exec " + strComm;
            }
            // Create, inserts, stored SQL and drop run as one batch on one connection, so the
            // temporary table exists only for that execution.
            strComm = String.Format("CREATE TABLE {0}(link int, REC_ORDER int)\r\n", tableName) + insertComm + strComm + String.Format("\r\n DROP TABLE {0}", tableName);
            // Every double quote in the batch, the stored SQL included, becomes two single quotes.
            strComm = strComm.Replace("\"", "''");
            ds = GetDS(connectionString, strComm);
            foreach (DataTable sqlDt in ds.Tables)
            {
                sqlDt.TableName = Comm.replaceCsIS(sqlDt.TableName, "table", "data");
            }
            ds = AddOtherDate(connectionString, doc_code, ds);
            Logger.Debug(String.Format("Завершение получение данных документа старым способом:{0}  {1}", doc_code, Utils.GetConnParams(connectionString)));
            return ds;
        }

        private static DataSet NewGetData(string print, string doc_code, string connectionString)
        {
            Logger.Debug(String.Format("Получение данных документа новым способом:{0}  {1}", doc_code, Utils.GetConnParams(connectionString)));
            DataSet ds;
            string strComm = SqlCommon.GetUserObjectPropertyValue(connectionString, doc_code, "SQL_PRINT");
            string[] ses;
            ses = print.Split(',');
            // A fresh GUID per call keeps this call's rows in sys_link apart from rows that other
            // calls tagged with their own RIDs.
            string rid = Guid.NewGuid().ToString();
            string insertComm = "";
            int a = 0;
            foreach (string se in ses)
            {
                a++;
                insertComm += String.Format("INSERT INTO sys_link (RID,link) VALUES('{0}',{1})\r\n", rid, Convert.ToInt32(se));
            }
            // The declaration of @RID comes first so that both the inserts and the stored text can
            // follow it in one batch.
            strComm = String.Format("Declare @RID uniqueidentifier\r\n set @RID='{0}'\r\n", rid) + insertComm + strComm;
            strComm = strComm.Replace("\"", "''");
            ds = GetDS(connectionString, strComm);
            foreach (DataTable sqlDt in ds.Tables)
            {
                sqlDt.TableName = Comm.replaceCsIS(sqlDt.TableName, "table", "data");
            }
            ds = AddOtherDate(connectionString, doc_code, ds);
            Logger.Debug(String.Format("Завершение получение данных документа новым способом:{0}  {1}", doc_code, Utils.GetConnParams(connectionString)));
            return ds;
        }

        /// <summary>
        /// A non-empty SQL_PRINT selects NewGetData; otherwise OldGetData uses
        /// PRINT_SELECT_RECORDS_SQL. NewGetData reads SQL_PRINT again itself.
        /// </summary>
        private static DataSet StandartGetData(string print, string doc_code, string connectionString)
        {
            Logger.Debug(String.Format("Получение данных документа:{0}  {1}", doc_code, Utils.GetConnParams(connectionString)));
            DataSet ds; 
            string newComm = SqlCommon.GetUserObjectPropertyValue(connectionString, doc_code, "SQL_PRINT");
            if (!String.IsNullOrEmpty(newComm))
            {
                ds = NewGetData(print, doc_code, connectionString);
            }
            else
            {
                ds = OldGetData(print, doc_code, connectionString);
            }
            Logger.Debug(String.Format("Завершение получение данных документа:{0}  {1}", doc_code, Utils.GetConnParams(connectionString)));
            return ds;
        }

        /// <summary>
        /// Builds the procedure call text for the report path: squery_ codes get M_EXEC_SQUERY with
        /// parameters, filters and grouping values, and other codes get m_exec_query. Every value
        /// is written into quoted literals.
        /// </summary>
        private static string CreateQueryString(string code, string nastr, string ot1, string currTree, string link)
        {
            Logger.Debug(String.Format("Создание строки запроса для получения данных отчета:{0}", code));
            string stringComm;
            string strNastr = ""; // Параметры запроса в строку для вызова процедуры
            if (nastr != null && nastr.Length > 0)
            {
                ArrayList al = new ArrayList();
                string[] nsArr = nastr.Split(';');
                foreach (string sse in nsArr)
                {
                    al.Add(sse);
                }

                // Sorting the pairs as strings puts parameters in key-name order, not the client's
                // order. For example, "B=2;A=1" produces "1,2".
                al.Sort();

                foreach (object se in al)
                {
                    string[] ses1;
                    ses1 = se.ToString().Split('=');
                    // Keys containing "date" anywhere, in any case, are converted by ConvDate and
                    // wrapped in doubled quotes, because the whole list sits inside a quoted
                    // literal. A parsed value therefore appears as eight digits between '' pairs.
                    if (ses1[0].ToLower().IndexOf("date") > -1)
                    {
                        strNastr = strNastr + "''" + ConvDate(ses1[1]).Replace("'", "''") + "'',";
                    }
                    else
                    {
                        // Other values are added as they are, with their single quotes doubled for
                        // the enclosing literal.
                        strNastr = strNastr + ses1[1].Replace("'", "''") + ",";
                    }
                }

                if (strNastr != null)
                {
                    if (strNastr.EndsWith(",") && strNastr.Length > 0)
                    {
                        // Removes the trailing comma left by the loop.
                        strNastr = strNastr.Substring(0, strNastr.Length - 1);
                    }
                }
            }
            
            // This test needs "squery_" with the underscore, while GetData's check on the same
            // code uses only "squery".
            if (code.ToLower().StartsWith("squery_"))
            {
                Logger.Debug("Тип отчета - новый");
                strNastr = strNastr ?? "";
                ot1 = ot1 ?? "";
                currTree = currTree ?? "";
                string f = strNastr;
                // Each piece is joined with a comma only when f is already non-empty. For example,
                // strNastr "1,2" and ot1 "11,0" give "1,2,11,0".
                f += f != "" ? "," + ot1 : ot1;
                if (currTree != "")
                {
                    // Only the values of the grouping pairs are kept, in their given order, with
                    // their quotes doubled. "G1='a';G2='b';" becomes "''a'',''b''".
                    currTree = currTree.TrimEnd(';').TrimEnd(';');
                    string[] groupCols = currTree.Split(';');
                    currTree = "";
                    foreach (string s in groupCols)
                    {
                        currTree += s.Split('=')[1].Replace("'", "''") + ',';
                    }
                    currTree = currTree.TrimEnd(',');
                }
                f += f != "" ? "," + currTree : currTree;
                if (f.EndsWith(",") && f.Length > 0)
                {
                    f = f.Substring(0, f.Length - 1);
                }                
                // The arguments are link, the combined list, two empty strings, the filter list
                // and the grouping values, each quoted.
                stringComm = String.Format("EXECUTE M_EXEC_SQUERY {0},'{1}','','','{2}','{3}'", link, f, ot1, currTree);
            }
            else
            {
                Logger.Debug("Тип отчета - старый");
                if (ot1 != null && ot1 != "")
                {
                    // For old-style codes, ot1 is placed both inside the quoted list and as the
                    // last argument. Link 7, strNastr "1" and ot1 "11" give "m_exec_query
                    // 7,'1,11','','',11".
                    stringComm = String.Format("m_exec_query {0},'{1},{2}','','',{2}", link, strNastr, ot1);
                }
                else
                {
                    // With no filter, the list holds only the settings, and the last argument is
                    // 0.
                    stringComm = String.Format("m_exec_query {0},'{1}','','',0", link, strNastr);
                }
            }
            Logger.Debug(String.Format("Завершение создания строки запроса для получения данных отчета:{0}.Получена строка {1}", code, stringComm));
            return stringComm;
        }

        /// <summary>
        /// Finds the user's filter elements under the variant ot1, in template order, and, when
        /// their count matches the groups in otbors, replaces each element's selected records and
        /// its summary and check values. It returns the comma-separated element links.
        /// </summary>
        private static string ChangeUserOtbors(string ot1, string otbors, string connectionString, string user)
        {
            Logger.Debug("Сохранение отборов.  " + Utils.GetConnParams(connectionString));
            // The query concatenates the links of the user's elements under ot1, ordered by the
            // orders of the matching template filter entries, into a list such as "11,12,".
            string otbor = SqlCommon.GetScalar(connectionString, string.Format("declare @str varchar(8000) set @str='' select @str = @str + convert(varchar(10), ov.link) +',' from object_var ov,(select * from object_var where link_self=(select link_self from object_var where link={0}) and object=(select link from s_objects where code='SQUERY_OTBOR')) ov1 where ov.link_self={0} and ov.users={1} and ov.object=(select link from s_objects where code='SQUERY_USER_OTBOR') and ov1.link=ov.link_state order by ov1.orders select @str", ot1, ReportService.GetUserId(user, connectionString)));
            if (otbor.Length > 0)
            {
                if (otbor.EndsWith(","))
                {
                    otbor = otbor.Substring(0, otbor.Length - 1);
                }
            }
            string[] ots = otbor.Split(',');
            string[] ses = otbors.Split(';');
            // Records are written only when the element count equals the group count. Otherwise
            // nothing is stored, but the list is still returned. An empty list splits into one
            // empty element, which counts as one.
            if (ots.Length == ses.Length)
            {
                int m = 0;
                foreach (string ot in ots)
                {
                    string ses1 = "";
                    int n = 0;
                    if (m != ots.Length)
                    {
                        // An element's records are cleared, then each id after '=' is added.
                        // "A=5,6" adds 5 and 6 and sets n to 2, while "B=" adds none.
                        ReportService.ClearOVR(ot, connectionString);                        
                        string otSes = ses[m].Split('=')[1];
                        if (otSes.Length > 0)
                        {                            
                            string[] curOtbors = otSes.Split(',');
                            n = curOtbors.Length;
                            foreach (string curId in curOtbors)
                            {
                                ReportService.AddOVR(ot, curId, connectionString);
                            }
                        }
                        else
                        {
                            ots[m] = "0";
                        }
                        if (n > 0)
                        {
                            ses1 = "1";
                        }
                        // The summary text reports the number of records selected, or a
                        // not-selected text when n is 0. The check value is "1" when any record
                        // was added, else empty. Both are updates only, so elements without
                        // existing value rows are not written.
                        string summ = String.Format("Отобрано элементов:{0}", n);
                        if (n == 0)
                            summ = "Не отобрано";
                        SqlCommon.ExecNonQuery(connectionString, String.Format("update object_var_values set value='{1}' where link_up={0} and property=(select link from s_objects where code='QUERY_OTBOR_VALUE')", ot, summ));
                        SqlCommon.ExecNonQuery(connectionString, String.Format("update object_var_values set value='{1}' where link_up={0} and property=(select link from s_objects where code='QUERY_OTBOR_CHECK')", ot, ses1));
                        m++;
                    }
                }
            }
            Logger.Debug("Завершение сохранения отборов.  " + Utils.GetConnParams(connectionString));
            return otbor;
        }

        /// <summary>
        /// Replaces the records selected for one filter element and upserts its summary and check
        /// values. It does nothing when otbor is null. The property family, QUERY_ or SQUERY_,
        /// follows the code of the object type of the element's parent.
        /// </summary>
        private static void saveUserOtbor(string links, string otbor, string connectionString, string user)
        {

            int timeout = Utils.ExtSqlCmdTimeout(connectionString);
            if (otbor != null)
            {
                SqlConnection sc = new SqlConnection(connectionString);
                // Reads the code of the object type of the filter's parent object. A code not
                // starting with SQUERY_ selects the old QUERY_ properties.
                var code = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, string.Format("select code from s_objects where link=(select object from object_var where link=(select link_self from object_var where link={0}))", otbor),timeout).ToString();
                bool isOldQuery = (!code.StartsWith("SQUERY_"));
                string checkValue = "";
                int n = 0;
                // Existing records are cleared, then each link is added and counted. An empty
                // links string leaves none, which gives the not-selected summary and an empty
                // check value.
                ReportService.ClearOVR(otbor, connectionString);
                if (links != "")
                {
                    var records = links.Split(',');
                    for (var i = 0; i < records.Length; i++)
                    {
                        n++;
                        ReportService.AddOVR(otbor, records[i], connectionString);
                    }
                }
                string otbname = "";
                if (n > 0 || otbname == "DICTIONARY_PERSONAL_ACCOUNT")
                {
                    checkValue = "1";
                }
                var summary = String.Format("Отобрано элементов:{0}", n);
                if (n == 0)
                    summary = "Не отобрано";
                // Each property is upserted by counting rows and then updating or inserting.
                // Inserts record the user argument in the users column, while updates do not
                // filter by user.
                if (isOldQuery)
                {
                    int kol = 0;
                    kol = Convert.ToInt32(SqlHelper.ExecuteScalar(connectionString, CommandType.Text, String.Format("select count(*) from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='QUERY_OTBOR_VALUE')", otbor, summary),timeout));
                    if (kol != 0)
                    {
                        SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, String.Format("update object_var_values set value='{1}' where link_up={0} and property=(select link from s_objects where code='QUERY_OTBOR_VALUE')", otbor, summary),timeout);
                    }
                    else
                    {
                        SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, String.Format("insert into object_var_values(link_up,property,value,users) select {0},(select top 1 link from s_objects where code='QUERY_OTBOR_VALUE'),'{1}',{2}", otbor, summary, user),timeout);
                    }
                    kol = Convert.ToInt32(SqlHelper.ExecuteScalar(connectionString, CommandType.Text, String.Format( "select count(*) from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='QUERY_OTBOR_CHECK')", otbor, summary),timeout));
                    if (kol != 0)
                    {
                        SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, string.Format("update object_var_values set value='{1}' where link_up={0} and property=(select top 1 link from s_objects where code='QUERY_OTBOR_CHECK')", otbor, checkValue),timeout);
                    }
                    else
                    {
                        SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, string.Format("insert into object_var_values(link_up,property,value,users) select {0},(select top 1 link from s_objects where code='QUERY_OTBOR_CHECK'),'{1}',{2}", otbor, checkValue, user),timeout);
                    }
                }
                else
                {
                    // Same two-step upsert as above, using the SQUERY_OTBOR_VALUE and
                    // SQUERY_OTBOR_CHECK properties.
                    int kol = 0;
                    kol = Convert.ToInt32(SqlHelper.ExecuteScalar(connectionString, CommandType.Text, String.Format("select count(*) from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_VALUE')", otbor, summary),timeout));
                    if (kol != 0)
                    {
                        SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, string.Format("update object_var_values set value='{1}' where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_VALUE')", otbor, summary),timeout);
                    }
                    else
                    {
                        SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, string.Format("insert into object_var_values(link_up,property,value,users) select {0},(select top 1 link from s_objects where code='SQUERY_OTBOR_VALUE'),'{1}',{2}", otbor, summary, user),timeout);
                    }
                    kol = Convert.ToInt32(SqlHelper.ExecuteScalar(connectionString, CommandType.Text, String.Format("select count(*) from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_CHECK')", otbor, summary),timeout));
                    if (kol != 0)
                    {
                        SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, string.Format("update object_var_values set value='{1}' where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_CHECK')", otbor, checkValue),timeout);
                    }
                    else
                    {
                        SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, string.Format("insert into object_var_values(link_up,property,value,users) select {0},(select top 1 link from s_objects where code='SQUERY_OTBOR_CHECK'),'{1}',{2}", otbor, checkValue, user),timeout);
                    }
                }
            }
        }

        /// <summary>
        /// Parses the text with Convert.ToDateTime under the current culture and returns it as
        /// year, month and day with no separators: day 5 and month 3 become "05" and "03" after the
        /// four-digit year. On failure it logs the error and returns the input unchanged.
        /// </summary>
        private static string ConvDate(string date)
        {
            Logger.Debug("Конвертация даты из формата DD.MM.YYYY в формат YYYY.MM.DD");
            DateTime dt;
            string year, month, day;
            try
            {
                dt = Convert.ToDateTime(date);
                year = dt.Year.ToString();
                month = dt.Month.ToString();
                if (month.Length == 1)
                {
                    month = "0" + month;
                }
                day = dt.Day.ToString();
                if (day.Length == 1)
                {
                    day = "0" + day;
                }
                Logger.Debug("Успешное завершение конвертации даты из формата DD.MM.YYYY в формат YYYY.MM.DD");
                return year + month + day;
            }
            catch (Exception e)
            {
                Logger.Error(String.Format("Невозможно преобразовать строку {0} в фокс дату", date), e);
                return date;
            }
        }

        /// <summary>
        /// Returns the user's filter set under report repNum, object QUERY_OTBORS or SQUERY_FILTER,
        /// with the highest orders value, which is taken as the most recent.
        /// </summary>
        private static string GetLastUserOtborLink(string connectionString, string repNum, string user)
        {
            Logger.Debug("Получение линка на последний пользовательский отбор.  " + Utils.GetConnParams(connectionString));
            return SqlCommon.GetScalar(connectionString, string.Format("select top 1 link from object_var where link_self={1} and (object = (select link from s_objects where code like 'QUERY_OTBORS') or object=(select link from s_objects where code like 'SQUERY_FILTER'))and users={0} order by orders desc", ReportService.GetUserId(user, connectionString), repNum));
        }

        /// <summary>
        /// For six document codes, rebuilds the "data" table into a fixed 38-column layout filled
        /// by AddDataToAdditionalFields. Every other code gets the DataSet back unchanged.
        /// </summary>
        private static DataSet AddOtherDate(string connectionString, string doc_code, DataSet ds)
        {
            Logger.Debug("Получение дополнительных данных, отсутствующих в основной выборке.  " + Utils.GetConnParams(connectionString));
            DataSet res = new DataSet("ds");
            switch (doc_code)
            {
                case "DOCUMENTS_0401002":
                case "DOCUMENTS_T0401002":
                case "DOCUMENTS_7700126":
                case "DOCUMENTS_T7700126":
                case "DOCUMENTS_T7700116":
                case "DOCUMENTS_7700116":
                    AddResTablesField(res, doc_code);
                    bool CheckEmptyTable = true;
                    bool isDataFind = false;
                    int o = 0;

                    // Empty tables have "data" in their names replaced with "table", which keeps
                    // them out of the later lookup of "data". The first non-empty table is renamed
                    // "data" when it is not the first table.
                    foreach (DataTable dt in ds.Tables)
                    {
                        o++;
                        if (dt.Rows.Count < 1)
                        {
                            dt.TableName = dt.TableName.Replace("data", "table");
                        }
                        else
                        {
                            CheckEmptyTable = false;

                            if (!isDataFind)
                            {
                                if (o > 1)
                                {
                                    dt.TableName = "data";
                                }
                                isDataFind = true;
                            }
                        }

                    }

                    // When every table is empty, the original DataSet is returned with its renamed
                    // tables, and the rebuilt table is not used.
                    if (CheckEmptyTable == true)
                    {
                        return ds;
                    }
                    else
                    {
                        // res holds only the rebuilt "data" table, so other tables of the fetched
                        // DataSet are not carried into the result.
                        AddDataToAdditionalFields(res, doc_code, ds, connectionString);
                        break;
                    }
                default:
                    res = ds;
                    break;
            }
            Logger.Debug("Завершение получения дополнительных данных, отсутствующих в основной выборке.  " + Utils.GetConnParams(connectionString));
            return res;
        }

        /// <summary>
        /// Copies each row of the "data" table into the rebuilt table. Dates and sums are formatted
        /// by Comm helpers, and blank payment fields are filled from per-document settings. Any
        /// exception is logged, and rows added before it stay.
        /// </summary>
        private static void AddDataToAdditionalFields(DataSet res, string doc_code, DataSet ds, string connectionString)
        {
            Logger.Debug("Заполнение дополнительных полей, отсутствующих в основной выборке.  " + Utils.GetConnParams(connectionString));
            // Positions in this array match the column order of AddResTablesField, 38 in both
            // layouts. Rows.Add copies the values, so the array can be reused for each row.
            object[] curObj = new object[38];
            try
            {
                string nline_pl = SqlCommon.GetUserObjectPropertyValue(connectionString, doc_code, "NASTR_LINE_PL");
                string ncode_pl = SqlCommon.GetUserObjectPropertyValue(connectionString, doc_code, "NASTR_CODE_PL");
                string nvalue_pl = SqlCommon.GetUserObjectPropertyValue(connectionString, doc_code, "NASTR_VALUE_PL");
                string nview_pl = SqlCommon.GetUserObjectPropertyValue(connectionString, doc_code, "NASTR_VIEW_PL");
                string ntime_pl = SqlCommon.GetUserObjectPropertyValue(connectionString, doc_code, "NASTR_TIME_PL");

                // The order-of-payment code comes from S_NOTE through get_val_rec for the trimmed
                // document code, and it falls back to "01" when null or empty.
                string nview_orderpay = SqlCommon.GetScalar(connectionString, string.Format("SELECT TOP 1 SN.CODE FROM S_NOTE SN, dbo.get_val_rec('{0}', 'NASTR_OPER_SORT') RR WHERE RR.RECORD = SN.LINK", doc_code.Trim()));
                string nmonth_word = SqlCommon.GetUserObjectPropertyValue(connectionString, doc_code, "NASTR_MONTH_WORD");
                string nlong_year = SqlCommon.GetUserObjectPropertyValue(connectionString, doc_code, "NASTR_LONG_YEAR");
                string npad_kop = SqlCommon.GetUserObjectPropertyValue(connectionString, doc_code, "NASTR_PAD_KOP");
                string nsum_sign = SqlCommon.GetUserObjectPropertyValue(connectionString, doc_code, "NASTR_SUM_SIGN");
            
                double sum;
                foreach (DataRow dr in ds.Tables["data"].Rows)
                {
                    curObj[0] = dr["link"];
                    curObj[1] = dr["number"];
                    // The flags come from NASTR_LONG_YEAR and NASTR_MONTH_WORD, each counting as
                    // on only when it equals "1".
                    curObj[2] = Comm.dateprop1(Convert.ToDateTime(dr["date"]), nlong_year == "1", nmonth_word == "1");
                    // summa is parsed from its text form. An empty or non-numeric value throws,
                    // which ends the loop through the catch below.
                    sum = Convert.ToDouble(dr["summa"].ToString());
                    // The sum is formatted twice by summaprop1 with different flags into the first
                    // two sum columns, and the raw value is kept as well.
                    curObj[3] = Comm.summaprop1(sum, true, npad_kop == "1", nsum_sign == "1");
                    curObj[4] = Comm.summaprop1(sum, false, false, nsum_sign == "1");
                    curObj[5] = dr["summa"];
                    curObj[6] = "1";
                    // A blank LINE_PL falls back to NASTR_LINE_PL. VIEW_PL below also falls back,
                    // to NASTR_VIEW_PL, when it is "0".
                    if (dr["LINE_PL"] == DBNull.Value || dr["LINE_PL"].ToString().Trim() == "")
                    {
                        curObj[7] = nline_pl;
                    }
                    else
                    {
                        curObj[7] = dr["LINE_PL"];
                    }
                    if (ncode_pl == null)
                    {
                        ncode_pl = "";
                    }
                    curObj[8] = ncode_pl;
                    if (nvalue_pl == null)
                    {
                        nvalue_pl = "";
                    }
                    curObj[9] = nvalue_pl;
                    if (dr["VIEW_PL"] == DBNull.Value || dr["VIEW_PL"].ToString().Trim() == "" || dr["VIEW_PL"].ToString().Trim() == "0")
                    {
                        curObj[10] = nview_pl;
                    }
                    else
                    {
                        curObj[10] = dr["VIEW_PL"];
                    }
                    curObj[11] = ntime_pl;
                    
                    if (nview_orderpay == null | nview_orderpay == "")
                    {
                        nview_orderpay = "01";
                    }

                    curObj[12] = nview_orderpay;
                    
                    // These two codes read a different set of source columns and leave the later
                    // payment positions null. The other codes read payer and payee columns and the
                    // payment fields.
                    if (doc_code == "DOCUMENTS_7700126" || doc_code == "DOCUMENTS_T7700126")
                    {
                        curObj[13] = dr["caccount2l"];
                        curObj[14] = dr["corr2_inn"];
                        curObj[15] = dr["corr2l_inn"];
                        curObj[16] = null;
                        curObj[17] = dr["corr2_name"];
                        curObj[19] = null;
                        curObj[20] = dr["corr2l_n"];                        
                        curObj[21] = dr["bank2_bic"];
                        curObj[22] = dr["bank2_ks"];
                        curObj[23] = dr["bank2_n"];
                        curObj[24] = dr["bank2_city"];
                        curObj[25] = null;
                        curObj[26] = null;
                        curObj[28] = null;
                        curObj[29] = null;
                        curObj[30] = null;
                        curObj[31] = null;
                        curObj[32] = null;
                        curObj[33] = null;
                        curObj[34] = null;
                        curObj[35] = null;
                        curObj[36] = null;
                        curObj[37] = null;
                    }
                    else
                    {
                        curObj[13] = dr["caccount1"];
                        curObj[14] = dr["ccorr1"];
                        curObj[15] = dr["cppu1"];
                        curObj[16] = dr["cppu2"];
                        curObj[17] = dr["corr_n1"];
                        curObj[19] = dr["ccorr2"];
                        curObj[20] = dr["corr_n2"];
                        curObj[21] = dr["bic1"];
                        curObj[22] = dr["ks1"];
                        curObj[23] = dr["bank_n1"];
                        curObj[24] = dr["bic2"];
                        curObj[25] = dr["ks2"];
                        curObj[26] = dr["bank_n2"];  
                        curObj[28] = dr["date_ibank"];
                        curObj[29] = dr["date_acpt"];
                        curObj[30] = dr["paystatus"];
                        curObj[31] = dr["paycincome"];
                        curObj[32] = dr["paycate"];
                        curObj[33] = dr["payreason"];
                        curObj[34] = dr["payperiod"];
                        curObj[35] = dr["payincnumb"];
                        curObj[36] = dr["payincdate"];
                        curObj[37] = dr["payinctype"];
                    }
                    // Positions 18 and 27 are filled the same way in both layouts.
                    curObj[18] = dr["caccount2"];
                    curObj[27] = dr["note1"];
                    // Adds one row per source row. A missing source column throws and ends the
                    // copying at that row.
                    res.Tables["data"].Rows.Add(curObj);
                }
            }
            catch (Exception e)
            {
                Logger.Error("При заполнении дополнительных полей, отсутствующих в основной выборке, произошло исключение  " + Utils.GetConnParams(connectionString), e);
            }
            Logger.Debug("Завершение заполнения дополнительных полей, отсутствующих в основной выборке  " + Utils.GetConnParams(connectionString));
        }

        /// <summary>
        /// Adds the single "data" table with 38 columns. Column order is the contract with the
        /// positional array in AddDataToAdditionalFields, so any change here must be mirrored
        /// there.
        /// </summary>
        private static void AddResTablesField(DataSet res, string doc_code)
        {
            Logger.Debug("Добавление дополнительных полей, отсутствующих в основной выборке.");
            res.Tables.Add("data");
            res.Tables["data"].Columns.Add("link", System.Type.GetType("System.Int32"));
            res.Tables["data"].Columns.Add("number");
            res.Tables["data"].Columns.Add("date");
            res.Tables["data"].Columns.Add("summa_prop");
            res.Tables["data"].Columns.Add("summa");
            res.Tables["data"].Columns.Add("orders", System.Type.GetType("System.Decimal"));
            res.Tables["data"].Columns.Add("rec_order", System.Type.GetType("System.Int32"));
            res.Tables["data"].Columns.Add("line_pl");
            res.Tables["data"].Columns.Add("code_pl");
            res.Tables["data"].Columns.Add("value_pl");
            res.Tables["data"].Columns.Add("view_pl");
            res.Tables["data"].Columns.Add("time_pl");
            res.Tables["data"].Columns.Add("view_op");
            // The two 7700126 codes get different names at several positions, but every branch
            // adds the same number of columns at the same positions, keeping both layouts at 38.
            if (doc_code == "DOCUMENTS_7700126" || doc_code == "DOCUMENTS_T7700126")
            {
                res.Tables["data"].Columns.Add("caccount2l");
                res.Tables["data"].Columns.Add("corr2_inn");
                res.Tables["data"].Columns.Add("corr2l_inn");
            }
            else
            {
                res.Tables["data"].Columns.Add("caccount1");
                res.Tables["data"].Columns.Add("ccorr1");
                res.Tables["data"].Columns.Add("cppu1");
            }
            res.Tables["data"].Columns.Add("cppu2");
            if (doc_code == "DOCUMENTS_7700126" || doc_code == "DOCUMENTS_T7700126")
            {
                res.Tables["data"].Columns.Add("corr2_name");
            }
            else
            {
                res.Tables["data"].Columns.Add("corr_n1");
            }
            res.Tables["data"].Columns.Add("caccount2");
            res.Tables["data"].Columns.Add("ccorr2");
            if (doc_code == "DOCUMENTS_7700126" || doc_code == "DOCUMENTS_T7700126")
            {
                res.Tables["data"].Columns.Add("corr2l_n");
            }
            else
            {
                res.Tables["data"].Columns.Add("corr_n2");
            }
            if (doc_code == "DOCUMENTS_7700126" || doc_code == "DOCUMENTS_T7700126")
            {
                res.Tables["data"].Columns.Add("bank2_bic");
                res.Tables["data"].Columns.Add("bank2_ks");
                res.Tables["data"].Columns.Add("bank2_n");
                res.Tables["data"].Columns.Add("bank2_city");
                res.Tables["data"].Columns.Add("ks2");
                res.Tables["data"].Columns.Add("bank_n2");
            }
            else
            {
                res.Tables["data"].Columns.Add("bic1");
                res.Tables["data"].Columns.Add("ks1");
                res.Tables["data"].Columns.Add("bank_n1");
                res.Tables["data"].Columns.Add("bic2");
                res.Tables["data"].Columns.Add("ks2");
                res.Tables["data"].Columns.Add("bank_n2");
            }
            // The remaining columns are shared. date_ibank and date_acpt are typed DateTime, so
            // their source values must convert to dates.
            res.Tables["data"].Columns.Add("primech");
            res.Tables["data"].Columns.Add("date_ibank", System.Type.GetType("System.DateTime"));
            res.Tables["data"].Columns.Add("date_acpt", System.Type.GetType("System.DateTime"));
            res.Tables["data"].Columns.Add("paystatus");
            res.Tables["data"].Columns.Add("paycincome");
            res.Tables["data"].Columns.Add("paycate");
            res.Tables["data"].Columns.Add("payreason");
            res.Tables["data"].Columns.Add("payperiod");
            res.Tables["data"].Columns.Add("payincnumb");
            res.Tables["data"].Columns.Add("payincdate");
            res.Tables["data"].Columns.Add("payinctype");
            Logger.Debug("Завершение добавления дополнительных полей, отсутствующих в основной выборке.");
        }

        /// <summary>
        /// Runs G_EOD_PREPARE_TABLES with 6,0 and adds its first table to ds1 as "rekv". Errors are
        /// logged and swallowed, so ds1 is simply left without that table.
        /// </summary>
        public static void GetRekv(string connectionString, ref DataSet ds1)
        {
            Logger.Debug("Получение реквизитов.  " + Utils.GetConnParams(connectionString));
            try
            {
                DataSet ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, "exec G_EOD_PREPARE_TABLES 6,0",Utils.ExtSqlCmdTimeout(connectionString));
                ds.Tables[0].TableName = "rekv";
                // A copy is added because the original table belongs to the DataSet just returned.
                ds1.Tables.Add(ds.Tables[0].Copy());
            }
            catch (SqlException e)
            {
                Logger.Error(string.Format("Ошибка при выполнении GetRekv  {0}", Utils.GetConnParams(connectionString)), e);
            }
            catch(Exception e)
            {
                Logger.Error(e);
            }
            Logger.Debug("Завершение получения реквизитов.  " + Utils.GetConnParams(connectionString));
        }

        /// <summary>
        /// Returns the object id for a code through dbo.obj_id, as text.
        /// </summary>
        public static string GetObjId(string connectionString, string objCode)
        {
            return SqlCommon.GetScalar(connectionString, string.Format("select dbo.obj_id('{0}')", objCode));
        }

        /// <summary>
        /// Runs any SQL text, which can be several statements, and fills every result set into a
        /// new DataSet. It returns null on any error, so callers must check for null.
        /// </summary>
        public static DataSet GetDS(string connectionString, string strComm)
        {
            Logger.Debug("Получение датасета.  " + Utils.GetConnParams(connectionString));
            DataSet result = new DataSet();
            try
            {
                // A "connect timeout=1" setting, in any case, is raised to 1000000 before
                // connecting. The regex also matches the start of longer values.
                using (SqlConnection sqlConnection = new SqlConnection(Regex.Replace(connectionString, "connect timeout=1", "connect timeout=1000000", RegexOptions.IgnoreCase)))
                {
                    sqlConnection.Open();
                    // The SET options are sent ahead of the command in the same batch, so they
                    // apply to the session that runs it.
                    SqlDataAdapter daResults = new SqlDataAdapter("SET ANSI_NULLS ON SET ARITHABORT ON SET CONCAT_NULL_YIELDS_NULL ON SET ANSI_PADDING ON SET ANSI_WARNINGS ON SET NUMERIC_ROUNDABORT OFF " + strComm, sqlConnection);
                    // Rows keep their Added state instead of being accepted during the fill.
                    daResults.AcceptChangesDuringFill = false;
                    // The command timeout is 1000000 seconds, so long reports are not cut off by
                    // the default timeout.
                    daResults.SelectCommand.CommandTimeout = 1000000;
                    daResults.Fill(result);
                }
            }
            catch (SqlException e)
            {
                Logger.Error(String.Format("Ошибка при получении датасета на основе следующих параметров:строка запроса:{0},строка соединения:{1}", strComm, Utils.GetConnParams(connectionString)), e);
                // SQL errors are logged with the full command text and the connection parameters,
                // and null is returned.
                result = null;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                result = null;
            }
            Logger.Debug("Завершение получения датасета.  " + Utils.GetConnParams(connectionString));
            return result;
        }
    }
}
