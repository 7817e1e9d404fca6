/*
 * Reads and writes per-user report settings kept in the generic tables object_var,
 * object_var_values and object_var_records, whose rows link to parents through link_self and
 * link_up and whose kinds and properties are looked up by code in s_objects. GetReportSettings and
 * GetReportVariant gather the report's objects, variants, tree groupings and filter records into
 * one DataSet, and GetGroup reads the fields of one tree grouping. Each of these returns the
 * DataSet packed by Misc.SerializeAndCompress inside a ServerQueryResult. SaveReportSettings
 * writes back the chosen variant and then unpacks an 11-element string array into filter records,
 * tree selections and control values. Before reading, FixOtbors makes sure the user owns a filter
 * copy whose children match the report's filters. Two families of rows run in parallel: codes
 * prefixed SQUERY_ and older QUERY_/OTBOR_ codes, chosen by an isSquery flag.
 */
using System;
using System.Data;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;

using System.Web;
using System.Web.Security;
using Allabex.Reports;
using LanvoNo.SmartBudget.Services;
using LanvoNo.SmartBudget.WelraLor;
/// <summary>
/// All members are static and hold no state between calls. The database is the only shared state,
/// apart from the logger path that the constructor sets.
/// </summary>
public class NewReportService
{
  public NewReportService()
  {
   
        // The path is resolved through HttpContext.Current, so an instance can only be built while
        // an HTTP request is being handled; outside a request the context is null and this line
        // throws.
        Allabex.Loggers.Logger.configPath = HttpContext.Current.Server.MapPath("~/log.config");
  }
    /// <summary>
    /// Сохранить параметры отчета
    /// </summary>
   /// <param name="variant">Вариант отчета</param>
   /// <param name="user">Пользователь отчета</param>
   /// <param name="link">Линк отчета</param>
   /// <param name="rc">Эллемент управления</param>
    public static void SaveReportSettings(String connectionString, String variant, String link, String user, ReportControls rc,String[] nastrValues)
   {
        // A null variant skips both saves. When it is set, the variant is stored before the
        // control values, and the report link is passed to both helpers in their repNum position.
        if (variant != null)
        {
            saveVariant(variant, user, link, connectionString);
            saveNastrs(link, connectionString, user, rc, nastrValues);
        }
    }
    /// <summary>
    /// Получить параметры отчета
    /// </summary>
    /// <param name="gateLink">Гейт</param>
    /// <param name="variant1">Вариант отчета</param>
    /// <param name="user1">Пользователь отчета</param>
    /// <param name="squeryCode">Код отчета</param>
    public static ServerQueryResult GetReportSettings(String connectionString,String gateLink, String variant1, String user1,String squeryCode)
    {
         // The timeout is derived from the connection string and applied to the SqlHelper calls
         // below. SqlCommon.GetScalar calls take no timeout argument.
         int cmdTimeout= Utils.ExtSqlCmdTimeout(connectionString);

      DataSet ds;
      // The gate row maps the gateway link to the report object number. Every later query for this
      // request is keyed on that number.
      string repNum = SqlCommon.GetScalar(connectionString, "select object_var from gate where link=@gateLink", new SqlParameter("@gateLink", gateLink));
      String variant = variant1;
      // The login name is converted to the numeric uid, and from here on "user" means that uid
      // while user1 keeps the login for the "user" table built at the end.
      string user = SqlCommon.GetScalar(connectionString, String.Format("SELECT top 1 uid from s_users where loginame='{0}'", SqlText(user1)));
      // The squery code is first resolved to the code of its object type. If no row matches, the
      // code itself is tested, so a null squeryCode with no match throws.
      string type = SqlCommon.GetScalar(connectionString, String.Format("SELECT top 1 code from s_objects where link=(select top 1 object FROM OBJECT_VAR WHERE CODE='{0}')", SqlText(squeryCode)));
      bool isSquery = false;
      if (type != null)
          isSquery = type.StartsWith("SQUERY_");
      else
          isSquery = squeryCode.StartsWith("SQUERY_");

      // This must run before the object queries below, because they list the user's filter copy,
      // which FixOtbors deletes, keeps or recreates.
      FixOtbors(isSquery, repNum, user, connectionString);

      // The batch lists every SQUERY_USER_VARIANT row under the report with a display name "user
      // name (login)" cut to 254 characters, sorted by that name and then by variant name. The
      // temp table is dropped first in case an earlier batch on the same connection left it
      // behind. A row whose USERS value has no match in both S_USERS and SYSUSERS keeps a null
      // USER_NAME.
      ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, String.Format(
            @"IF NOT OBJECT_ID('tempdb..#T_SPISOK') IS NULL DROP TABLE #T_SPISOK 
              SELECT CONVERT(INT,OV.LINK) AS LINK,LEFT(OV.NAME,254) AS VAR_NAME,OV.USERS,CONVERT(VARCHAR(254),NULL) AS USER_NAME 
              INTO #T_SPISOK FROM OBJECT_VAR OV 
              WHERE OV.OBJECT=(select dbo.obj_id('SQUERY_USER_VARIANT')) AND OV.LINK_SELF={0}  
              UPDATE #T_SPISOK SET USER_NAME=
              LEFT(LTRIM(RTRIM(ISNULL(U.NAME,'')+' ('+ISNULL(S.NAME,'')+')')),254)
              FROM #T_SPISOK T,S_USERS U,SYSUSERS S WHERE T.USERS=U.UID AND T.USERS=S.UID
              SELECT * FROM #T_SPISOK ORDER BY USER_NAME,VAR_NAME
              DROP TABLE #T_SPISOK", repNum),cmdTimeout);
      // The table keeps this name when it is copied into the returned DataSet.
      ds.Tables[0].TableName = "variants";

      //    если список вариантов пуст
      //     то создать  новый вариант
      //     и получить номер варианта
      //     выполнить выборку по новому варианту
    string squeryUse = SqlCommon.GetScalar(connectionString, String.Format("select value from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_USE_VARIANT')",repNum));
    if (squeryUse == null)
        squeryUse = "0";
    // When variants are in use but none exist yet, one is created for this user and the list is
    // read again so that it contains the new variant.
    if (ds.Tables[0].Rows.Count == 0 && squeryUse=="1")
    {
       variant = createVariant(repNum, user, connectionString);
      ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, String.Format(
            @"IF NOT OBJECT_ID('tempdb..#T_SPISOK') IS NULL DROP TABLE #T_SPISOK 
              SELECT CONVERT(INT,OV.LINK) AS LINK,LEFT(OV.NAME,254) AS VAR_NAME,OV.USERS,CONVERT(VARCHAR(254),NULL) AS USER_NAME 
              INTO #T_SPISOK FROM OBJECT_VAR OV 
              WHERE OV.OBJECT=(select dbo.obj_id('SQUERY_USER_VARIANT')) AND OV.LINK_SELF={0} 
              UPDATE #T_SPISOK SET USER_NAME=
              LEFT(LTRIM(RTRIM(ISNULL(U.NAME,'')+' ('+ISNULL(S.NAME,'')+')')),254)
              FROM #T_SPISOK T,S_USERS U,SYSUSERS S WHERE T.USERS=U.UID AND T.USERS=S.UID
              SELECT * FROM #T_SPISOK ORDER BY USER_NAME,VAR_NAME
              DROP TABLE #T_SPISOK", repNum),cmdTimeout);
      ds.Tables[0].TableName = "variants";
    }

    //а вот здесь собственно уже уточняем наличие варианта у конкретного юзера
    string userVarExists=SqlCommon.GetScalar(connectionString, String.Format("select value from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_USER_VARIANT') and users={1}",repNum,user));

    //Проверяем быстрый вызов редактирования переменной
    string editVariant = SqlCommon.GetScalar(connectionString, String.Format("exec get_val_1 'NASTR_REPORT_EDIT_VARIANT', 'BIT_VALUE',{0}",user));
    //если вариант не был назначен - то назначить его из базы данных

      string varIsExist = "0";
      // The count tells whether the stored link still names an existing object_var row. "0" means
      // the stored variant has been deleted.
      if (userVarExists != null)
      varIsExist = SqlCommon.GetScalar(connectionString, String.Format("select count(*) from object_var where link={0}", userVarExists));

    // A variant is picked here only when the caller sent none (null, the text "null" or empty),
    // the user has no live stored variant, and both the use-variant and edit-variant flags are
    // "1".
    if (variant == null || variant == "null" || variant == "")
    {
      if (userVarExists == null || varIsExist=="0")
      {
          if (squeryUse == "1" && editVariant == "1")
          {
              // The loop does not break on a match, so if the user owns several variants the last
              // one wins in USER_NAME, VAR_NAME order.
              foreach (DataRow dr in ds.Tables[0].Rows)
              {
                  if (dr["users"] != System.DBNull.Value)
                  {
                      if (dr["users"].ToString().Trim() == user)
                      {
                          variant = dr["link"].ToString();
                      }
                  }
              }
              // If none of the listed variants belongs to the user, a new one is created and the
              // list is read again.
              if (variant == null || variant == "null" || variant == "")
              {
                  variant = createVariant(repNum, user, connectionString);
                  ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, String.Format(
                                @"IF NOT OBJECT_ID('tempdb..#T_SPISOK') IS NULL DROP TABLE #T_SPISOK 
              SELECT CONVERT(INT,OV.LINK) AS LINK,LEFT(OV.NAME,254) AS VAR_NAME,OV.USERS,CONVERT(VARCHAR(254),NULL) AS USER_NAME 
              INTO #T_SPISOK FROM OBJECT_VAR OV 
              WHERE OV.OBJECT=(select dbo.obj_id('SQUERY_USER_VARIANT')) AND OV.LINK_SELF={0} 
              UPDATE #T_SPISOK SET USER_NAME=
              LEFT(LTRIM(RTRIM(ISNULL(U.NAME,'')+' ('+ISNULL(S.NAME,'')+')')),254)
              FROM #T_SPISOK T,S_USERS U,SYSUSERS S WHERE T.USERS=U.UID AND T.USERS=S.UID
              SELECT * FROM #T_SPISOK ORDER BY USER_NAME,VAR_NAME
              DROP TABLE #T_SPISOK", repNum), cmdTimeout);
                  ds.Tables[0].TableName = "variants";

              }
          }
      }
    }

    // The variant list is put aside, and a fresh DataSet is started so that the object tables come
    // first. After this, Tables[0] is "obj", the next table is the procedure's second result, and
    // "variants" follows them.
    DataSet variants = ds;
    ds = new DataSet();
    Exec_m_get_squery_objects(user, ds, repNum, isSquery, connectionString);
    // A copy is added because a DataTable can belong to only one DataSet at a time.
    ds.Tables.Add(variants.Tables[0].Copy());

    // For each tree object, one table named "T" plus the tree's link is added, holding the
    // grouping variants the tree can choose from.
    DataRow[] dr3 = ds.Tables[0].Select("obj_code='SQUERY_LINK_TREE'");
    string sql = "";
    // The compatibility flag is read once for all trees. A DBNull or "0" result keeps the default
    // query.
    object compFormIs = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, "select dbo.get_val('NASTR_TREE_GROUP_RELATION', 'BIT_VALUE', 0)", cmdTimeout);
    foreach (DataRow dr in dr3)
    {
      // Default query: the row named by the tree's LINK_STATE plus all of its children. For
      // example, tree 57 with LINK_STATE 12 gets the rows with LINK=12 or LINK_SELF=12 in table
      // "T57".
      sql = String.Format(@"SELECT LINK, NAME,object,link_state FROM OBJECT_VAR WHERE LINK=(SELECT LINK_STATE FROM OBJECT_VAR WHERE LINK={0}) OR LINK_SELF=(SELECT LINK_STATE FROM OBJECT_VAR WHERE LINK={0})", dr["link"]);

        //здесь изменяем запрос таким образом, что если в настройках включен режим совместимости
        //НАСТР_ГРУПП_ВАРИАНТ.2008 =1 мы производим выборку групп ТОЛЬКО из групп данного варианта
        //в противном случае - из группы варианта ИЛИ из группы общего варианта.
        if (compFormIs != DBNull.Value && compFormIs.ToString().Trim() != "0")
            sql = string.Format(@"SELECT LINK, NAME,object,link_state FROM OBJECT_VAR ov WHERE (LINK= {0} OR (LINK_SELF=(SELECT LINK_STATE FROM OBJECT_VAR WHERE LINK={0}))and users=(select gid from sysusers where uid={1}))", dr["link"], user);

      DataSet temp = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, sql,cmdTimeout);
      temp.Tables[0].TableName = "T" + dr["link"];
      ds.Tables.Add(temp.Tables[0].Copy());
    }

    // Данный код вытягивает данные об отборах... эх :]

    ds.Tables.Add("DictParam");
    ds.Tables["DictParam"].Columns.Add("link");            
    ds.Tables["DictParam"].Columns.Add("closecode");
    ds.Tables["DictParam"].Columns.Add("opencode");

    // The SQUERY path takes both report filters and user filter copies, while the old path takes
    // every object whose code starts with OTBOR_QUERY_.
    if (isSquery)
      dr3 = ds.Tables[0].Select("obj_code='SQUERY_OTBOR' or obj_code='SQUERY_USER_OTBOR'");
    else dr3 = ds.Tables[0].Select("obj_code like 'OTBOR_QUERY_%'");
    foreach (DataRow dr in dr3)
    {
      // Each filter's selected records become a table named "O" plus the filter link, for example
      // "O88".
      sql = String.Format("SELECT * FROM OBJECT_VAR_RECORDS WHERE LINK_UP={0}", dr["link"]);
      DataSet temp = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, sql,cmdTimeout);
      temp.Tables[0].TableName = "O" + dr["link"];
            ds.Tables.Add(temp.Tables[0].Copy());

            object[] _rw = new object[3];

            _rw[0] = dr["link"];
            DataRow[] row;
            // The dictionary code is read from the property rows in Tables[1] (link_up, prop_code,
            // value). The property code differs between the two paths, and when no row matches,
            // the name stays empty.
            if (isSquery)
                row = ds.Tables[1].Select(String.Format("link_up={0} and prop_code='SQUERY_OTBOR_DICTIONARY'", dr["link"]));
            else row = ds.Tables[1].Select(String.Format("link_up={0} and prop_code='QUERY_OTBOR_DICTIONARY_CODE'", dr["link"]));
            string dictName = ""; if (row.Length > 0) dictName = row[0]["value"].ToString();

          // get_val is asked for the dictionary's CLOSE_CODE and OPEN_CODE. A DBNull result
          // becomes an empty string through ToString.
          _rw[1] = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, String.Format("select dbo.get_val('{0}','CLOSE_CODE',null)", dictName),cmdTimeout).ToString();
          _rw[2] = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, String.Format("select dbo.get_val('{0}','OPEN_CODE',null)", dictName),cmdTimeout).ToString();          
            ds.Tables["DictParam"].Rows.Add(_rw);            
    }

    // Данный код вытягивает данные о текущем пользователе

    ds.Tables.Add("user");
    ds.Tables["user"].Columns.Add("link");
    ds.Tables["user"].Columns.Add("name");
    // The single row pairs the numeric uid with the login name that the caller supplied.
    ds.Tables["user"].Rows.Add(new object[] { user, user1 });

      byte[] packedData;

      // The whole DataSet, with tables obj, the second procedure table, variants, the T and O
      // tables, DictParam and user, is serialized and compressed into the result bytes.
      if (ds != null)

           packedData = Misc.SerializeAndCompress(ds);
      else
      {
          string errMsg = "Ошибка получения настроек отчета ";
          if (ds == null)
              errMsg +=". Датасет пуст" ;
          else
          {
              errMsg += ". Получено таблиц:" + ds.Tables.Count + "(";
              foreach (DataTable dt in ds.Tables)
                  errMsg += dt.TableName + ",";
              errMsg = errMsg.Substring(0, errMsg.Length - 1) + ")";
          }
          Logger.Error(String.Format("{0} {1}  {2}",errMsg, String.Format("exec ISV_get_squery_variants {0},null,{1}",repNum,variant),Utils.GetConnParams(connectionString)));
          return new ServerQueryResult(null, false, "", errMsg);
      }
        // A successful result carries only the packed bytes and the true flag.
        return new ServerQueryResult(packedData, true);
    }

    /// <summary>
    /// Получить отчет
    /// </summary>
    public static ServerQueryResult GetReportVariant(String connectionString,String link, String variant,String user)
    {
        // Returns a variant's objects together with the filter records that apply to the
        // requesting user. The base variant's own filter records are preferred, and the user's
        // copies fill in any base filter that has none.
        int cmdTimeout=Utils.ExtSqlCmdTimeout(connectionString);
      DataSet ds = new DataSet();

      // The procedure's first table is expected to hold obj_code, users, link and link_state
      // columns, which the selects below rely on.
      ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, "exec ISV_get_squery_variants @link,null,@variant", cmdTimeout, new SqlParameter("@link", link), new SqlParameter("@variant", variant));
      DataRow[] dr = ds.Tables[0].Select("obj_code='SQUERY_USER_VARIANT'");
      // The owner of the variant comes from the first SQUERY_USER_VARIANT row. If that row is
      // missing, indexing dr[0] throws, so the variant must exist.
      string varUserlink = dr[0]["users"].ToString();
      // The user values are joined straight into the filter expression, so they must be numeric
      // uids for DataTable.Select to parse them.
      DataRow[] drowToBase = ds.Tables[0].Select("obj_code='SQUERY_USER_OTBOR' and users="+varUserlink);
      DataRow[] drowToUser = ds.Tables[0].Select("obj_code='SQUERY_USER_OTBOR' and users="+user);
      // The user's own copies exist only after createUserOtborsForVariants has run once for this
      // variant. Without them, the else branch creates them first.
      if (drowToUser.Length > 0)
      {
          string sql = "";
          foreach (DataRow dr1 in drowToBase)
          {
              sql = String.Format("SELECT * FROM OBJECT_VAR_RECORDS WHERE LINK_UP={0}", dr1["link"]);
              DataSet temp = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, sql, cmdTimeout);
              // A base filter with records is returned as is. When it has none, every user copy
              // whose link_state names the same report filter is returned instead. For example,
              // base filter 101 with link_state 40 and no records, and user copy 205 with
              // link_state 40, gives table "O205".
              if (temp.Tables[0].Rows.Count == 0)
              {
                  foreach (DataRow dr2 in drowToUser)
                  {
                      if (dr2["link_state"].ToString() == dr1["link_state"].ToString())
                      {
                          sql = String.Format("SELECT * FROM OBJECT_VAR_RECORDS WHERE LINK_UP={0}", dr2["link"]);
                          temp = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, sql, cmdTimeout);
                          temp.Tables[0].TableName = "O" + dr2["link"];
                          ds.Tables.Add(temp.Tables[0].Copy());
                      }
                  }

              }
              else
              {
                  temp.Tables[0].TableName = "O" + dr1["link"];
                  ds.Tables.Add(temp.Tables[0].Copy());
              }
          }
      }
      else
      {
          // Per-user copies of every report filter are created under the variant, the procedure is
          // run again so that they appear, and the rows are selected again. The owner taken from
          // the first run is reused.
          createUserOtborsForVariants(user, connectionString,link,variant);
          ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, "exec ISV_get_squery_variants @link,null,@variant", cmdTimeout, new SqlParameter("@link", link), new SqlParameter("@variant", variant));
          drowToBase = ds.Tables[0].Select("obj_code='SQUERY_USER_OTBOR' and users=" + varUserlink);
          drowToUser = ds.Tables[0].Select("obj_code='SQUERY_USER_OTBOR' and users=" + user);
          foreach (DataRow dr1 in drowToBase)
          {
              string sql = String.Format("SELECT * FROM OBJECT_VAR_RECORDS WHERE LINK_UP={0}", dr1["link"]);
              DataSet temp = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, sql, cmdTimeout);
              if (temp.Tables[0].Rows.Count == 0)
              {
                  foreach (DataRow dr2 in drowToUser)
                  {
                      if (dr2["link_state"].ToString() == dr1["link_state"].ToString())
                      {
                          sql = String.Format("SELECT * FROM OBJECT_VAR_RECORDS WHERE LINK_UP={0}", dr2["link"]);
                          temp = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, sql, cmdTimeout);
                          temp.Tables[0].TableName = "O" + dr2["link"];
                          ds.Tables.Add(temp.Tables[0].Copy());
                      }
                  }

              }
              else
              {
                  temp.Tables[0].TableName = "O" + dr1["link"];
                  ds.Tables.Add(temp.Tables[0].Copy());
              }
          }
      }

      byte[] packedData;
      // Fewer than two tables counts as a failure: the error message lists the table names, it is
      // logged together with the equivalent procedure call and the connection parameters, and a
      // failed result is returned.
      if (ds != null && ds.Tables.Count >= 2)

          packedData = Misc.SerializeAndCompress(ds);
      else
      {
          string errMsg = "Ошибка получения варианта отчета ";
          if (ds == null)
          {
              errMsg += ". Датасет пуст";
          }
          else
          {
              errMsg += ". Получено таблиц:" + ds.Tables.Count + "(";
              foreach (DataTable dt in ds.Tables)
                  errMsg += dt.TableName + ",";
              // The last character is removed to close the list. For example "(obj,O88," becomes
              // "(obj,O88)". With no tables, the removed character is the opening parenthesis.
              errMsg = errMsg.Substring(0, errMsg.Length - 1) + ")";
          }
          Logger.Error(String.Format("{0} {1}  {2}", errMsg, String.Format("exec ISV_get_squery_variants {0},null,{1}", link, variant), Utils.GetConnParams(connectionString)));
          return new ServerQueryResult(null, false, "", errMsg);
      }
      return new ServerQueryResult(packedData, true);
    }

    /// <summary>
    /// Upserts the user's chosen variant as the SQUERY_USER_VARIANT value under the given link. An
    /// existing row is updated, otherwise one is inserted. The insert selects from s_objects, so
    /// nothing is written if that code is missing.
    /// </summary>
    private static void saveVariant(String variant, String user, String repNum, String connectionString)
    {
      DataSet ds;
      int cmdTimeout=Utils.ExtSqlCmdTimeout(connectionString);
      ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text,
                                    @"select value from object_var_values where link_up =@repNum and property=(select top 1 link from s_objects where code='SQUERY_USER_VARIANT') and users=@user",
                                     cmdTimeout, new SqlParameter("@repNum", repNum), new SqlParameter("@user", user));
      if ((ds != null) && (ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
        SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text,
                                    @"update object_var_values set value=@variant where link_up =@repNum and property=(select top 1 link from s_objects where code='SQUERY_USER_VARIANT') and users=@user",
                                     cmdTimeout, new SqlParameter("@repNum", repNum), new SqlParameter("@user", user), new SqlParameter("@variant", variant));
      else
        if ((ds != null) && (ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count == 0))
          SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text,
                                      @"insert into object_var_values(link_up,property,users,value) 
                                        select top 1 @repNum, link,@user,@variant from s_objects where code='SQUERY_USER_VARIANT'",
                                      cmdTimeout, new SqlParameter("@repNum", repNum), new SqlParameter("@user", user), new SqlParameter("@variant", variant));

    }

    /// <summary>
    /// The array must have exactly 11 entries, otherwise nothing is saved. The entries used are: 0
    /// and 1 extra parameter text, 2 dated parameters, 4 filter captions, 5 tree names, 6 tree
    /// links, 7 plain parameters, 9 filter values and 10 filter links.
    /// </summary>
    private static void saveNastrs(String repNum, String connectionString,String user, ReportControls rc, String[] nastrValues)
    {
        // распаковываем массив

        if (nastrValues.Length != 11) return;
        String hr = nastrValues[0];
            String dtFrom = nastrValues[1];
            String dtTo = nastrValues[2];
            String reprs = nastrValues[3];
            String sqTree = nastrValues[4];       
            String sqTreeName = nastrValues[5];
            String treeNameLines = nastrValues[6];
            String otborSQueries = nastrValues[7];
            String dictOtborValue= nastrValues[8];
            String otborSQuery = nastrValues[9];
            String links = nastrValues[10];
            String dateFrom = dtFrom;
            // A "Datex" marker in the start-date text is rewritten to "Date_" before that text is
            // matched against control codes.
            if (dateFrom != null) dateFrom = dateFrom.Replace("Datex", "Date_");
            String dateTo = dtTo;
            String tables = "";
            String dates = "";
            String sqlReportRequest = sqTree;
            String sqlReportName = sqTreeName;
            char[] trimer = { ',' };
            if (treeNameLines != null) treeNameLines = treeNameLines.TrimEnd(trimer);
            String querytype = otborSQueries;
            String query = otborSQuery;
            if (query == null) query = "";
            if (links == null) links = "";

            // Здесь происходит процесс сохранения тривиальных настроек ОМ тоись 2008 версии

            if ((query != "") && (links != ""))
            {
                // The last character of the value list is dropped, as a trailing '$' is expected.
                // For example "5,7$$9$" gives ["5,7","","9"]. Position i in queries, dictspliter
                // and queryspliter refers to the same filter, so each list needs at least as many
                // entries as the links list.
                String[] queries = query.Substring(0,query.Length-1).Split('$');
                char[] trimmer = new char[] { '$' };
                String[] dictspliter = sqlReportRequest.Split('$');
                
                
                String[] queryspliter = links.TrimEnd(trimmer).Split('$');

                 for(int i=0;i<queryspliter.Length;i++)
                     
                 {
                     
                     if (queryspliter[i]!="")
                     {
                         
                         // A links entry looks like "DICT^x|88": the part before '^' is the
                         // dictionary code and the part after '|' is the filter link.
                         String[] tmp = queryspliter[i].Split('|');
                         if (queries[i] != "")
                         {
                            
                           tables = tables + tmp[1] + ","; 
                        
                         }
                         else
                             tables += "0,";



                         if (tmp.Length > 1)
                         {

                             String key = tmp[0].Split('^')[0];

                             // The caption entry "DICT=Alpha" yields "Alpha", which is saved as
                             // the filter's displayed value.
                             String otbor = dictspliter[i].Split('=')[1];

                             // For example, links "DICT^x|88", caption "DICT=Alpha" and values
                             // "5,7" lead to saveUserOtbor("DICT","Alpha","5,7","88").
                             saveUserOtbor(key, otbor, queries[i], tmp[1], connectionString,user);
                         }
                         else
                         {

                             String key = tmp[0].Split('^')[0];

                             String otbor = dictspliter[i].Split('=')[1];

                             // Without a '|' part the filter link is null, and saveUserOtbor then
                             // writes nothing.
                             saveUserOtbor(key, otbor, queries[i], null, connectionString,user);
                           
                         }
                         
                         
                       }

                 }
                char[] temp={','};
                tables= tables.TrimEnd(temp);

            }
            // тут происходит сохранение значений термов базового ОМа

            if (dateTo != null)
            {

                // Each dated entry "code_value" is split at its last underscore into "code*value".
                // For example "Period_Start_5$" becomes "Period_Start*5". A non-empty entry
                // without an underscore makes Substring throw.
                String[] datesing = dateTo.TrimEnd(new char[] { '$' }).Split( new char[] {'$'});
                foreach (String s in datesing)
                {


                    if (s != null && s != "")
                    {
                        String dtSaveFrom = s.Substring(0, s.LastIndexOf('_'));
                        String dtSaveTo = s.Substring(s.LastIndexOf('_') + 1);
                        dates = dates + dtSaveFrom + "*" + dtSaveTo + "$";
                    }
                }
                
                dates = dates.TrimEnd(new char[] {'$'});
                
            }

            // The nulls become empty strings so that the concatenations and comparisons below do
            // not fail.
            if (hr == null) hr = "";
            if (dateFrom == null) dateFrom = "";
            if (dates == null) dates = "";
            if (tables == null) tables = "";
            if (treeNameLines == null) treeNameLines = "";
            if (querytype == null) querytype = "";
            if (rc != null)
            {

                // вставляем значения всего, что относится к дереву

                if (treeNameLines != "")
                {
                  // Tree links are comma-separated and names are '|'-separated. Both are matched
                  // by position with rc.Trees(), so the i-th link and name go to the i-th tree.
                  treeNameLines = treeNameLines.Trim(new char[] { '$' });
                    String[] links1= treeNameLines.Split(trimer);
                    
                    sqlReportName = sqlReportName.Trim(new char[] { '$' });
                    String[] names = sqlReportName.Split(new char[] { '|' });

                    for (int i = 0; i < links1.Length; i++)
                    {
                        ReportTree rt = rc.Trees().GetValue(i) as ReportTree;
                        rt.SelectedLink = Convert.ToInt32(links1[i]);
                        rt.SelectedName = names[i];
                        // Every listed tree gets its selection in memory, but only enabled trees
                        // are written to the database.
                        if (rt.Enabled)
                            saveTree(rt, connectionString);
                    }
                }
                //--------------------------------------
                if (dates != "")
                {
                    
                    // hr and dateFrom are joined without a separator, so each must end with its
                    // own '$' to stay a separate token. For example, dateFrom "Date_From*1$",
                    // dates "Period*5" and querytype "Chk=true,Opt=2" give the tokens Date_From*1,
                    // Period*5, Chk*true and Opt*2.
                    sqlReportName =hr+ dateFrom + dates + '$' + querytype.Replace('=', '*').Replace(',', '$');
                    String[] pars = sqlReportName.TrimEnd(new char[] { '$' }).Split(new char[] { '$' });


                    foreach (ReportCommonControl param in rc.CommonControls())
                        foreach (String s in pars)
                            if (param.Code.ToLower() == s.Split(new char[] { '*' })[0].ToLower() && param.Save)
                            {
                                String val = s.Split(new char[] { '*' })[1];
                                if (param.ControlType.ToUpper().Trim() == "CHECKBOX")
                                {
                                    // Checkbox values are stored as the display words for on and
                                    // off rather than as true and false.
                                    if (val.ToLower().Trim() == "true")
                                        val = "Вкл.";
                                    else
                                        val = "Выкл.";
                                }
                                if (param.ControlType.ToUpper().Trim() == "OPTIONGROUP")
                                {
                                    String[] sameValues = param.Source.Split(new char[] { ',' });
                                    // The option value is a 1-based index into the comma-separated
                                    // Source. For example Source "A,B,C" with value "2" stores
                                    // "B", and a value of 0 or one past the end throws.
                                    val = sameValues[Convert.ToInt32(val) - 1];
                                }
                                if (param.ControlType.ToUpper().Trim() == "COMBOBOX")
                                {
                                    String[] sameValues = param.Source.Split(new char[] { ',' });
                                    val = sameValues[Convert.ToInt32(val) - 1];

                                }
                                if (param.Enabled)
                                    saveControl(param.SelectedLink,val,user,connectionString);
                                
                            }



                }
                else
                {
                    // The same matching as above, used when there are no dated parameters.
                    String info = hr + dateFrom + querytype.Replace('=', '*').Replace(',', '$');
                    String[] pars = info.TrimEnd(new char[] { '$' }).Split(new char[] { '$' });

                    foreach (ReportCommonControl param in rc.CommonControls())
                        foreach (String s in pars)
                        
                            if (param.Code.ToLower() == s.Split(new char[] { '*' })[0].ToLower()&&param.Save)
                            {
                                String val = s.Split(new char[] { '*' })[1];
                                if (param.ControlType.ToUpper().Trim() == "CHECKBOX")
                                {
                                    if (val.ToLower().Trim() == "true")
                                        val = "Вкл.";
                                    else
                                        val = "Выкл.";
                                }
                                if (param.ControlType.ToUpper().Trim() == "OPTIONGROUP")
                                {
                                    String[] sameValues = param.Source.Split(new char[] { ',' });
                                    val = sameValues[Convert.ToInt32(val) - 1];
                                }
                                if (param.ControlType.ToUpper().Trim() == "COMBOBOX")
                                {
                                    String[] sameValues = param.Source.Split(new char[] { ',' });
                                    val = sameValues[Convert.ToInt32(val) - 1];
                                }
                                if (param.Enabled)
                                    saveControl(param.SelectedLink,val,user,connectionString);
                            }
                    
                }
            }
        }
        /// <summary>
        /// Сохранение отборов отчета в Личный кабинет
        /// </summary>
        /// <param name="user">Пользователь</param>
        public static void saveUserOtbor(string dict,string val,string links,string otbor,string connectionString,string user)
        {
            int cmdTimeout=Utils.ExtSqlCmdTimeout(connectionString);
            if (otbor != null)
            {
                string type = SqlHelper.ExecuteScalar(connectionString, CommandType.Text,
                        "select code from s_objects where link=(select object from object_var where link=(select link_self from object_var where link=@otbor))", cmdTimeout, new SqlParameter("@otbor", otbor)).ToString();
                bool isOldQuery = !type.StartsWith("SQUERY_");
                String t_check = "";
                int _tmpCheck = 0;
                // The old records are deleted before the new ones are added, so the list replaces
                // what was stored instead of being merged with it.
                clearOVR(otbor,connectionString);
                if (links != "")
                {
                    String[] values = links.Split(',');
                    for (int i=0; i < values.Length;i++ )
                    {
                        _tmpCheck++;
											  addOVR(otbor, values[i],connectionString);
                    }
                }
               
                // The check flag is "1" when at least one record was added or the dictionary is
                // DICTIONARY_PERSONAL_ACCOUNT, and empty otherwise.
                if (_tmpCheck >0 || dict.ToUpper().Trim() == "DICTIONARY_PERSONAL_ACCOUNT") t_check = "1";

                if (isOldQuery)
                {
                    int cnt_v = 0;
                    cnt_v = Convert.ToInt32(SqlHelper.ExecuteScalar(connectionString, CommandType.Text,
                                                            "select count(*) from object_var_values where link_up=@link and property=(select top 1 link from s_objects where code='QUERY_OTBOR_VALUE')",
                                                            cmdTimeout, new SqlParameter("@link", otbor)));
                
                
                  // Each property is upserted by counting first: an existing row is updated,
                  // without filtering by user, while a new row is inserted with this user.
                  if (cnt_v != 0)
                  {
                      SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, String.Format(
                                                            "update object_var_values set value='{0}' where link_up=@link and property=(select link from s_objects where code='QUERY_OTBOR_VALUE')",
                                                             SqlText(val)),cmdTimeout, new SqlParameter("@link", otbor));
                  }
                  else
                  {
                      SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, String.Format(
                                                             "insert into object_var_values(link_up,property,value,users) select @link,(select top 1 link from s_objects where code='QUERY_OTBOR_VALUE'),'{0}',@user",
                                                              SqlText(val)),cmdTimeout, new SqlParameter("@link", otbor), new SqlParameter("@user", user));
                  
                  }

                 cnt_v = Convert.ToInt32(SqlHelper.ExecuteScalar(connectionString, CommandType.Text,
                                                            "select count(*) from object_var_values where link_up=@link and property=(select top 1 link from s_objects where code='QUERY_OTBOR_CHECK')",
                                                            cmdTimeout, new SqlParameter("@link", otbor)));


                 if (cnt_v != 0)
                 {
                     SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, String.Format(
                                                           "update object_var_values set value='{0}' where link_up=@link and property=(select top 1 link from s_objects where code='QUERY_OTBOR_CHECK')",
                                                            t_check),cmdTimeout, new SqlParameter("@link", otbor));
                 }
                 else
                 {
                     SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, String.Format(
                                                            "insert into object_var_values(link_up,property,value,users) select @link,(select top 1 link from s_objects where code='QUERY_OTBOR_CHECK'),'{0}',@user",
                                                             t_check),cmdTimeout, new SqlParameter("@link", otbor), new SqlParameter("@user", user));
                 
                 }
                }
                else
                {
                  int cnt_v = 0;
                  cnt_v = Convert.ToInt32(SqlHelper.ExecuteScalar(connectionString, CommandType.Text,
                                                            "select count(*) from object_var_values where link_up=@link and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_VALUE')",
                                                            cmdTimeout, new SqlParameter("@link", otbor)));


                  if (cnt_v != 0)
                  {
                    SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, String.Format(
                                                          "update object_var_values set value='{0}' where link_up=@link and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_VALUE')",
                                                           SqlText(val)),cmdTimeout, new SqlParameter("@link", otbor));
                  }
                  else
                  {
                    SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, String.Format(
                                                           "insert into object_var_values(link_up,property,value,users) select @link,(select top 1 link from s_objects where code='SQUERY_OTBOR_VALUE'),'{0}',@user",
                                                            SqlText(val)),cmdTimeout, new SqlParameter("@link", otbor), new SqlParameter("@user", user));

                  }

                  cnt_v = Convert.ToInt32(SqlHelper.ExecuteScalar(connectionString, CommandType.Text,
                                                          "select count(*) from object_var_values where link_up=@link and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_CHECK')",
                                                          cmdTimeout, new SqlParameter("@link", otbor)));


                  if (cnt_v != 0)
                  {
                    SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, String.Format(
                                                          "update object_var_values set value='{0}' where link_up=@link and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_CHECK')",
                                                           t_check),cmdTimeout, new SqlParameter("@link", otbor));
                  }
                  else
                  {
                    SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, String.Format(
                                                           "insert into object_var_values(link_up,property,value,users) select @link,(select top 1 link from s_objects where code='SQUERY_OTBOR_CHECK'),'{0}',@user",
                                                            t_check),cmdTimeout, new SqlParameter("@link", otbor), new SqlParameter("@user", user));

                  }
                
                }
            }
         }
        /// <summary>
        /// Upserts one control value as the user's SQUERY_NASTR_VALUE under the control's link. The
        /// count comes back as text, so "0" means no row yet.
        /// </summary>
        public static void saveControl(int link , string val,string user, string connectionString)
        {
            int cmdTimeout=Utils.ExtSqlCmdTimeout(connectionString);
            String obj = SqlCommon.GetScalar(connectionString, String.Format(
                                            "select count(*) from object_var_values where link_up={0} and users=@user and property=(select link from s_objects where code='SQUERY_NASTR_VALUE')", link), new SqlParameter("@user", user));                                            
            if (obj == "0")
            {
                SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, String.Format(
                                            "insert into object_var_values(link_up,users,value, property) select {0},@user,'{1}',(select link from s_objects where code='SQUERY_NASTR_VALUE')", link,SqlText(val)),cmdTimeout, new SqlParameter("@user", user));                    
            
            }
            else
              SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, String.Format(
              "update object_var_values set value='{1}' where link_up={0} and users=@user and property=(select link from s_objects where code='SQUERY_NASTR_VALUE')", link,SqlText(val)),cmdTimeout, new SqlParameter("@user", user));                        


        }
        /// <summary>
        /// Deletes every record stored under the link.
        /// </summary>
        public static void clearOVR(String link,string connectionString)
        {
            SqlCommon.ExecNonQuery(connectionString, "delete from object_var_records where link_up=@link", new SqlParameter("@link", link));
        }
        /// <summary>
        /// Inserts one record under the link. Callers clear the link first, so the result is the
        /// list they pass.
        /// </summary>
        public static void addOVR(String link,String rec, string connectionString)
        {
            SqlCommon.ExecNonQuery(connectionString, "insert into object_var_records (LINK_UP,RECORD) values (@link,@rec)", new SqlParameter("@link", link), new SqlParameter("@rec", rec));
        }

    /// <summary>
    /// Doubles single quotes so that the value can sit inside a '...' literal in the SQL built by
    /// String.Format. For example O'Neil becomes O''Neil, and null stays null.
    /// </summary>
    private static string SqlText(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    // генерируем отборы варианта отчета для конкретного пользователя путем линковки
    // всех отборов базового варианта
    private static void createUserOtborsForVariants(string user, string connectionString, string repNum, string variant)
    {
      int cmdTimeout=Utils.ExtSqlCmdTimeout(connectionString);
      DataSet ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, "select * from object_var where link_self=@repNum and object=(select link from s_objects where code='SQUERY_OTBOR') order by name", cmdTimeout, new SqlParameter("@repNum", repNum));
      string obj = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, "select link from s_objects where code='SQUERY_USER_OTBOR'", cmdTimeout).ToString();
      string obj_check = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, "select link from s_objects where code='SQUERY_OTBOR_CHECK'", cmdTimeout).ToString();
      string obj_value = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, "select link from s_objects where code='SQUERY_OTBOR_VALUE'", cmdTimeout).ToString();

      foreach (DataRow dr in ds.Tables[0].Rows)
      {
        SqlHelper.ExecuteNonQuery(connectionString, System.Data.CommandType.Text, String.Format("insert into object_var (object,name,orders,users,link_self,link_state)values({0},'{1}',{2},@user,@variant,{3})", obj, SqlText(dr["name"].ToString()), dr["orders"], dr["link"]), cmdTimeout, new SqlParameter("@user", user), new SqlParameter("@variant", variant));
        // ExecuteScalar returns the first column of the first row, and the code uses that value as
        // the new copy's link.
        String otherLink1 =SqlHelper.ExecuteScalar(connectionString, System.Data.CommandType.Text, String.Format("select * from object_var where link_self=@variant and link_state={0} and users=@user", dr["link"]),cmdTimeout, new SqlParameter("@variant", variant), new SqlParameter("@user", user)).ToString();
        SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, String.Format("insert into object_var_values (link_up,property,value,users)values({0},{1},'',@user)", otherLink1, obj_check),cmdTimeout, new SqlParameter("@user", user));
        SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, String.Format("insert into object_var_values (link_up,property,value,users)values({0},{1},'',@user)", otherLink1, obj_value),cmdTimeout, new SqlParameter("@user", user));
        DataSet ds2=SqlHelper.ExecuteDataset(connectionString,CommandType.Text,String.Format("select * from object_var_records where link_up={0}",dr["link"]),cmdTimeout);
        // The new copy is cleared before the base records are copied in, so it ends with exactly
        // the base filter's records.
        clearOVR(otherLink1,connectionString);
        foreach (DataRow dr2 in ds2.Tables[0].Rows)
        {
          addOVR(otherLink1, dr2["record"].ToString(),connectionString);
        }
      }
      
    }

    /// <summary>
    /// Fills the caller's DataSet with the procedure's result sets and renames the first one "obj".
    /// The SQUERY path calls m_get_squery_objects and the old path calls M_GET_QUERY_OBJ_PROP, both
    /// with the report number and the user. This timeout comes from NorveVia.Lib.cmdTimeout rather
    /// than from the connection string.
    /// </summary>
    private static void Exec_m_get_squery_objects(String user, DataSet myDS, String repNum, bool isSquery, string connectionString)
    {

        SqlDataAdapter adapter = new SqlDataAdapter();
        SqlCommand myCmd = new SqlCommand();
        myCmd.Connection = new SqlConnection(connectionString);
        myCmd.CommandTimeout = NorveVia.Lib.cmdTimeout;
        // получаем по новому (по 2008 ОМ)

        if (isSquery)
            myCmd.CommandText = "exec m_get_squery_objects " + repNum + "," + user;
        // или по старому (по 2007)
        else myCmd.CommandText = "exec M_GET_QUERY_OBJ_PROP " + repNum + "," + user;



        myCmd.CommandType = CommandType.Text;
        myCmd.Connection.Open();
        adapter.SelectCommand = myCmd;
        adapter.Fill(myDS);
        myDS.Tables[0].TableName = "obj";
        myCmd.Connection.Close();
    }
    
    
    /// <summary>
    /// Creates a variant of the report for the user through IsvSqueryCreateVariant and returns the
    /// link of the new variant read from its output parameter, as text.
    /// </summary>
    private static String createVariant(String repNum,String user, string connectionString)
    {
        return SqlCommon.GetScalar(connectionString,String.Format("declare @resVar int exec IsvSqueryCreateVariant 1,{0},{1},null,null,@resVar output select @resVar",repNum,user));
    }

    /// <summary>
    /// Keeps the user's own filter copy in line with the report. Starting from the copy with the
    /// highest orders, copies that differ from the report are deleted one by one until a matching
    /// copy is found, and older copies below that one stay. If none is left, a fresh copy is built.
    /// </summary>
    private static void FixOtbors(bool isSquery, String repNum, String user, string connectionString)
    {
          int cmdTimeout=Utils.ExtSqlCmdTimeout(connectionString);
        if (!isSquery)
        {
           
            object tCountOutOfLink = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, String.Format(
                "select top 1 link from object_var where link_self={1} and object = (select link from s_objects where code like 'QUERY_OTBORS')and users={0} order by orders desc", user, repNum), cmdTimeout);
            bool deleted = true;
          // The non-short-circuit '&' evaluates both operands. The loop ends when no copy remains
          // or when the current copy matches.
          while (tCountOutOfLink!=null & deleted){
              if (!UFequalSF(tCountOutOfLink.ToString() , connectionString,repNum))
               {
                    deleteUF(tCountOutOfLink.ToString(), connectionString);
                }
              else
              {
                  deleted = false;
              }
              if (deleted)
              {
                  tCountOutOfLink = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, String.Format(
                  "select top 1 link from object_var where link_self={1} and object = (select link from s_objects where code like 'QUERY_OTBORS')and users={0} order by orders desc", user, repNum), cmdTimeout);
              }
          }


            if (tCountOutOfLink == null)
            {
              tCountOutOfLink = createUserFilter(user, connectionString,repNum);
            }
        }
        else
        {


            // The same pass for SQUERY_FILTER copies, compared by UFequalSFSquery.
            object scalarLink = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, String.Format(
                "select top 1 link from object_var where link_self={1} and object=(select link from s_objects where code='SQUERY_FILTER') and users={0} order by orders desc", user, repNum), cmdTimeout);
            bool deleted = true;
            while (scalarLink != null & deleted)
            {
                if (!UFequalSFSquery(scalarLink.ToString(), connectionString, repNum))
                {
                    deleteUFSquery(scalarLink.ToString(), connectionString);
                }
                else
                {
                    deleted = false;
                }
                if (deleted)
                {
                    scalarLink = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, String.Format(
                      "select top 1 link from object_var where link_self={1} and object=(select link from s_objects where code='SQUERY_FILTER') and users={0} order by orders desc", user, repNum), cmdTimeout);

                }
            }



            if (scalarLink == null)
            {
                scalarLink = createUserFilterSquery(user, connectionString,repNum);
            }
        }
    }



    /// <summary>
    /// Builds a SQUERY_FILTER row for the user under the report, then adds one SQUERY_USER_OTBOR
    /// child for each report filter in name order. Each child has link_state set to the base
    /// filter, empty check and value properties, and the base filter's records. Returns the new
    /// filter's link.
    /// </summary>
    private static String createUserFilterSquery(String user, string connectionString, string repNum)
    {
          int cmdTimeout=Utils.ExtSqlCmdTimeout(connectionString);

        string obj = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, "select link from s_objects where code='SQUERY_FILTER'", cmdTimeout).ToString();
        SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, String.Format("insert into object_var (object,name,orders,users,link_self)values({0},'Пользовательский фильтр',1,{2},{1})", obj, repNum, user),cmdTimeout);
        // The new row is found again as the user's filter with the highest orders under the
        // report.
        String resultLink = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, String.Format("select top 1 link from object_var where link_self={0} and object=(select link from s_objects where code='SQUERY_FILTER') and users={1} order by orders desc", repNum, user),cmdTimeout).ToString();

        string obj2 = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, "select link from s_objects where code='SQUERY_USER_OTBOR'", cmdTimeout).ToString();
        string obj_checkT = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, "select link from s_objects where code='SQUERY_OTBOR_CHECK'", cmdTimeout).ToString();
        string obj_valueT = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, "select link from s_objects where code='SQUERY_OTBOR_VALUE'", cmdTimeout).ToString();
        DataSet ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, String.Format("select * from object_var where link_self={0} and object=(select link from s_objects where code='SQUERY_OTBOR') order by name", repNum), cmdTimeout);
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            SqlHelper.ExecuteNonQuery(connectionString, System.Data.CommandType.Text, String.Format("insert into object_var (object,name,orders,users,link_self,link_state)values({0},'{1}',{2},{3},{4},{5})", obj2, SqlText(dr["name"].ToString()), dr["orders"], user, resultLink, dr["link"]), cmdTimeout);
            String otherLink1 = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, String.Format("select * from object_var where link_self={0} and link_state={1}", resultLink, dr["link"]), cmdTimeout).ToString();
            SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, String.Format("insert into object_var_values (link_up,property,value,users)values({0},{1},'',{2})", otherLink1, obj_checkT, user), cmdTimeout);
            SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, String.Format("insert into object_var_values (link_up,property,value,users)values({0},{1},'',{2})", otherLink1, obj_valueT, user), cmdTimeout);
            DataSet ds2 = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, String.Format("select * from object_var_records where link_up={0}", dr["link"]), cmdTimeout);
            clearOVR(otherLink1, connectionString);
            foreach (DataRow dr2 in ds2.Tables[0].Rows)
            {

                addOVR(otherLink1, dr2["record"].ToString(), connectionString);
            }
        }







        return resultLink;
    }

    /// <summary>
    /// Puts the link into a temp table and removes it through M_DEL_STEP. Any scalar the batch
    /// returns is ignored.
    /// </summary>
    private static void deleteUFSquery(string link, string connectionString)
    {

       SqlHelper.ExecuteScalar(connectionString, CommandType.Text, String.Format(@"create table #TEMP (link int) insert into #TEMP (link)values({0}) 
        EXECUTE M_DEL_STEP 'OBJECT_VAR','LINK','#TEMP' DROP TABLE #TEMP", link),Utils.ExtSqlCmdTimeout(connectionString));
    }
    /// <summary>
    /// The copy matches when it has the same number of children as the report has SQUERY_OTBOR rows
    /// and, with both lists sorted by name, each child's link_state equals the base link at the
    /// same position. For example, base rows 10 and 11 against children with link_state 10 and 11
    /// give true, and a third base filter makes the counts 3 and 2, giving false.
    /// </summary>
    private static bool UFequalSFSquery(string link, string connectionString,string repNum)
    {
          int cmdTimeout=Utils.ExtSqlCmdTimeout(connectionString);
        bool equals = true;
        DataSet ds1 = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, String.Format("select * from object_var where link_self={0} and object=(select link from s_objects where code='SQUERY_OTBOR') order by name", repNum), cmdTimeout);
        DataSet ds2 = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, String.Format("select * from object_var where link_self={0} order by name", link), cmdTimeout);
        if (ds2.Tables[0].Rows.Count != ds1.Tables[0].Rows.Count)
        {  
            
            
            equals=false;
        }
        else
        {
            for (int i = 0; i < ds2.Tables[0].Rows.Count; i++)
            {

                if (ds2.Tables[0].Rows[i]["link_state"].ToString().Trim() != ds1.Tables[0].Rows[i]["link"].ToString().Trim())
                {
                    equals = false;
                }
            }
        }
        return equals;
    }

    /// <summary>
    /// The same deletion as deleteUFSquery, used for old-style copies.
    /// </summary>
    private static void deleteUF(string userFilterLink, string connectionString)
    {
        SqlHelper.ExecuteScalar(connectionString, CommandType.Text, String.Format(@"create table #TEMP (link int) insert into #TEMP (link)values({0}) 
        EXECUTE M_DEL_STEP 'OBJECT_VAR','LINK','#TEMP' DROP TABLE #TEMP", userFilterLink), Utils.ExtSqlCmdTimeout(connectionString));
    }
    /// <summary>
    /// Compares object types only. The children of the report's QUERY_FILTER row and the children
    /// of the user's copy, both sorted by object, must have the same count and the same object at
    /// each position. The subquery must find a single QUERY_FILTER row, because SQL Server rejects
    /// a scalar subquery that returns more than one value.
    /// </summary>
    private static bool UFequalSF(string userFilterLink, string connectionString, string repNum)
    {
         int cmdTimeout=Utils.ExtSqlCmdTimeout(connectionString);
        bool equals = true;
        DataSet ds1 = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, String.Format("select * from object_var where link_self=(select link from object_var where link_self={0} and object = (select link from s_objects where code like 'QUERY_FILTER')) order by object", repNum), cmdTimeout);
        DataSet ds2 = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, String.Format("select * from object_var where link_self={0} order by object", userFilterLink), cmdTimeout);
        if(ds2.Tables[0].Rows.Count!=ds1.Tables[0].Rows.Count)
        {  
                equals=false;
        }
        else
        {
            for (int i=0;i<ds2.Tables[0].Rows.Count;i++)
            {
                
                if (ds2.Tables[0].Rows[i]["object"].ToString()!=ds1.Tables[0].Rows[i]["object"].ToString())
                {
                    equals=false;
                }
            }
        }
        return equals;
    }

    /// <summary>
    /// Creates a QUERY_OTBORS row for the user under the report and copies each child of the
    /// report's QUERY_FILTER row into it, with the same object, name and orders and all of its
    /// property values. Each new child is then left with no records.
    /// </summary>
    private static String createUserFilter(String user, string connectionString, string repNum)
    {
      int cmdTimeout=Utils.ExtSqlCmdTimeout(connectionString);

        string obj = SqlCommon.GetScalar(connectionString, "select link from s_objects where code='QUERY_OTBORS'").ToString();
        string reportUserVariant = SqlCommon.GetScalar(connectionString, string.Format("select link from object_var where object=(select link from s_objects where code='QUERY_FILTER') and link_self={0}", repNum)).ToString();
        SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, String.Format("insert into object_var (object,name,orders,users,link_self)values({0},'Пользовательский фильтр',1,{2},{1})", obj, repNum,user),cmdTimeout);
        String resultLink = SqlCommon.GetScalar(connectionString, String.Format("select link from object_var where object=(select link from s_objects where code='QUERY_OTBORS') and link_self={0} and users={1}", repNum, user)).ToString();
            DataSet ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, String.Format("select * from object_var where link_self={0}",reportUserVariant),cmdTimeout);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                SqlHelper.ExecuteNonQuery(connectionString, System.Data.CommandType.Text, String.Format("insert into object_var (object,name,orders,users,link_self)values({0},'{1}',{2},{3},{4})", dr["object"], SqlText(dr["name"].ToString()), dr["orders"], user, resultLink), cmdTimeout);
                String otherLink1;
                // The new child's link is found again by matching all of the fields it was
                // inserted with under the new parent.
                otherLink1 = SqlCommon.GetScalar(connectionString, String.Format("select link from object_var where object={0} and name='{1}' and orders={2} and users={3} and link_self={4}", dr["object"], SqlText(dr["name"].ToString()), dr["orders"], user, resultLink)).ToString();
                DataSet ds2 = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, String.Format("select * from object_var_values where link_up={0}",dr["link"]), cmdTimeout);
                foreach (DataRow dr2 in ds2.Tables[0].Rows)
                {
                    // The values are copied without the users column, with quotes doubled by hand.
                    SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, String.Format("insert into object_var_values (link_up,property,value)values({0},{1},'{2}')", otherLink1, dr2["property"], dr2["value"].ToString().Replace("'","''")), cmdTimeout);
                }
        clearOVR(otherLink1,connectionString);
            }
        return resultLink;
    }
    /// <summary>
    /// Writes the tree's selected link into every value row under LinkForSave, without filtering by
    /// property.
    /// </summary>
    private static void saveTree(ReportTree rt, string connectionString)
    {
        SqlCommon.ExecNonQuery(connectionString, String.Format("update object_var_values set value='{0}' where link_up={1}", rt.SelectedLink, rt.LinkForSave));
    }
    /// <summary>
    /// Returns the grouping fields of one tree node: field code (the highest SQUERY_FIELD_CODE
    /// value, cut to 20 characters), orders, name and checked, sorted by orders. A null or DBNull
    /// link gives a DataSet with no tables.
    /// </summary>
    public static ServerQueryResult GetGroup(object lnk,String repNum,String parent, string conString)
    {
         int cmdTimeout=Utils.ExtSqlCmdTimeout(conString);
        DataSet group = new DataSet();
        if (lnk != null && lnk != DBNull.Value)
        {
        string link = lnk.ToString();

        DataSet temp = new DataSet();
        temp = SqlHelper.ExecuteDataset(conString, CommandType.Text, String.Format("select (select convert(varchar(20),max(value)) from object_var_values where link_up=ov.link and property=dbo.PROP_ID('SQUERY_FIELD_CODE')) as FIELD, \tovt.orders, convert(varchar(254),ovt.name) as name, ovt.checked from object_var_tree ovt, object_var ov where ovt.record=ov.link and ovt.link_up={0} order by ovt.orders", link),cmdTimeout);
        temp.Tables[0].TableName = "GroupTable";
        // When the node has no grouping rows of its own, the parent's rows are used instead.
        if (temp.Tables[0].Rows.Count == 0)
            temp = SqlHelper.ExecuteDataset(conString, CommandType.Text, String.Format("select (select convert(varchar(20),max(value)) from object_var_values where link_up=ov.link and property=dbo.PROP_ID('SQUERY_FIELD_CODE')) as FIELD, \tovt.orders, convert(varchar(254),ovt.name) as name, ovt.checked from object_var_tree ovt, object_var ov where ovt.record=ov.link and ovt.link_up={0} order by ovt.orders", parent),cmdTimeout);
        group.Tables.Add(temp.Tables[0].Copy());
      }
        byte[] packedData;
      if (group != null)
           packedData = Misc.SerializeAndCompress(group);
      else
      {
          string errMsg = "Ошибка получения группировки отчета ";
          Logger.Error(String.Format("select (select convert(varchar(20),max(value)) from object_var_values where link_up=ov.link and property=dbo.PROP_ID('SQUERY_FIELD_CODE')) as FIELD, \tovt.orders, convert(varchar(254),ovt.name) as name, ovt.checked from object_var_tree ovt, object_var ov where ovt.record=ov.link and ovt.link_up={0} order by ovt.orders       {1}", lnk, Utils.GetConnParams(conString)));
          return new ServerQueryResult(null, false, "", errMsg);
      }
        return new ServerQueryResult(packedData,true);
    }
}
