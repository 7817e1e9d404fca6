/*
 * Reads reference dictionaries from SQL Server and returns them to clients as packed DataSets.
 * GetDictionaryView is the public path. It gets a command text from BuildGetDictionaryCommand,
 * loads every result set through DictionaryGetter, appends a four-row "selects" table from
 * GetSelectsTable, and serializes and compresses the result into a ServerQueryResult. Every query
 * opens its own connection from the given connection string, so no state is shared between calls.
 * Failures are logged with Utils.GetConnParams and become null returns or failed results rather
 * than propagating.
 */
using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Threading;

using Microsoft.ApplicationBlocks.Data;

using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Services
{
   public static class DictionaryService
   {
      /// <summary>
      /// Список справочников, у которых изменился timestamp
      /// </summary>
      /// <returns>DataTable - список справочников подлежащих обновлению</returns>
      private static DataTable GetDictionaries( string connectionString )
      {
         // Stays null when the procedure throws or returns no tables, so callers get the same null
         // for an error and for an empty answer.
         DataTable dictionaries = null;
         try
         {
            // The command timeout comes from Utils.ExtSqlCmdTimeout for this connection string.
            var ds = SqlHelper.ExecuteDataset( connectionString, CommandType.Text,
                                               "exec SYNC_DICT_CHECK_UPDATE", Utils.ExtSqlCmdTimeout(connectionString) );

            // Only the first result set is used; any further result sets from the procedure are
            // ignored.
            dictionaries = (ds != null && ds.Tables.Count > 0) ? ds.Tables[0] : null;
         }
         catch (Exception ex)
         {
            // The exception is logged and swallowed, so the method returns null instead of
            // throwing.
            Logger.Error( string.Format("Ошибка при получении списка справочников для обновления [{0}-{1}].",
                          Utils.GetConnParams(connectionString), "exec SYNC_DICT_CHECK_UPDATE" ), ex );
         }

         return dictionaries;
      }

      /// <summary>
      /// Получение справочника с сервера по готовому запросу
      /// </summary>
      /// <param name="connectionString">Строка подключения к БД</param>
      /// <param name="commandString">запрос на получение справочника</param>
      /// <param name="dictCode">код справочника</param>
      /// <returns>DataSet с таблицами справочника и таблицей схемы, либо null</returns>
      public static DataSet DictionaryGetter( string connectionString, string commandString, string dictCode )
      {
         Logger.Debug( string.Format("Получаем справочник [{0}].  {1}", commandString, Utils.GetConnParams(connectionString)) );

         DataSet ds;
         // Declared outside the try so the finally block can close it on every exit path,
         // including the early returns.
         SqlConnection connection = null;
         try
         {
            connection = new SqlConnection( connectionString );
            connection.Open();

            // The text is executed exactly as given. Any quoting of user values must already be
            // done by the caller, as BuildGetDictionaryCommand does with EscapeSqlString.
            SqlCommand command = new SqlCommand( commandString, connection );
            command.CommandTimeout = Utils.ExtSqlCmdTimeout(connectionString);
            SqlDataReader reader = command.ExecuteReader();
            // Returning here still passes through the finally block, which closes the open
            // connection.
            if (reader == null)
            {
               Logger.Error( string.Format("Не удалось получить справочник по запросу [{0}]. reader == null   {1}",
                             commandString, Utils.GetConnParams(connectionString)) );
               return null;
            }

            ds = new DataSet();
            // Taken before any table is loaded, so it describes the columns of the first result
            // set only.
            DataTable schemaTable = reader.GetSchemaTable();
            // DataTable.Load reads the current result set, then moves the reader to the next one
            // and closes the reader after the last. The loop therefore adds one table per result
            // set: two SELECTs give tables 0 and 1.
            do
            {
               DataTable table = new DataTable();
               table.Load( reader );
               ds.Tables.Add( table );
            }
            while (!reader.IsClosed);

            if (schemaTable != null)
            {
               // Named so clients can find it by name. It is added after all data tables, so in
               // the two-SELECT example it sits at index 2.
               schemaTable.TableName = "schemaTable";
               ds.Tables.Add( schemaTable );
            }

            connection.Close();
         }
         catch (ThreadAbortException ex)
         {
            // Thread.ResetAbort cancels the pending abort. Without it the runtime would re-raise
            // the ThreadAbortException at the end of this catch block, and null would never be
            // returned.
            Logger.Error( "ThreadAbortException при получении справочника   " + Utils.GetConnParams(connectionString), ex );
            Thread.ResetAbort();
            return null;
         }
         catch (Exception ex)
         {
            Logger.Error( "Ошибка получения справочника. " + Utils.GetConnParams(connectionString), ex );
            return null;
         }
         finally
         {
            // On the success path the connection is already closed, so this only acts after an
            // early return or an exception.
            if (connection != null && connection.State != ConnectionState.Closed)
               connection.Close();
         }

         // ds is definitely assigned here, because every path that leaves it unset has already
         // returned.
         if (ds.Tables.Count == 0)
         {
            Logger.Debug( string.Format("Справочник {0} получен но пуст. {1}", dictCode, Utils.GetConnParams(connectionString)) );
            // The caller receives null here as well, so an empty dictionary looks the same as a
            // failed one.
            return null;
         }

         Logger.Debug( string.Format("Справочник {0} получен. {1}", dictCode, Utils.GetConnParams(connectionString)) );
         return ds;
      }

      /// <summary>
      /// Дополняет датасет информацией о доступных действиях
      /// </summary>
      /// <param name="connectionString">Строка подключения к БД</param>
      private static DataTable GetSelectsTable( string connectionString, string objectCode )
      {
         // The four message codes are looked up in this order, and each one becomes one row of the
         // result.
         string[] _selects = { "MSG_SEL_NONE", "MSG_SEL_ONE", "MSG_SEL_SOME", "MSG_SEL_ALL" };

         DataTable selects = new DataTable( "selects" );
         selects.Columns.Add( "code" , typeof(string) );
         selects.Columns.Add( "value", typeof(string) );

         foreach (string sel in _selects)
         {
            // The row is added before the query, so a failed lookup still leaves a row holding its
            // code with no value.
            DataRow r = selects.Rows.Add();
            try
            {
               r["code"] = sel;
               // objectCode has its quotes doubled, and sel is one of the fixed literals above.
               // The call makes four round trips, one per code.
               DataSet res = 
                  SqlHelper.ExecuteDataset( connectionString, CommandType.Text,
                                            string.Format("execute get_val_1 '{0}', '{1}',null ", SqlCommon.EscapeSqlString(objectCode), sel),
                                            Utils.ExtSqlCmdTimeout(connectionString) );
               // Takes the "value" column of the first row of the first table. If no row comes
               // back, the indexer throws, and the catch below logs it.
               r["value"] = res.Tables[0].Rows[0]["value"];
            }
            catch (Exception ex)
            {
               Logger.Error( string.Format("Ошибка выборки {0} из {1}.  {2}",
                             sel, objectCode, Utils.GetConnParams(connectionString) ), ex );
            }
         }

         return selects;
      }

       /// <summary>
       /// Получение справочника с сервера
       /// </summary>
       /// <param name="dictionaryCode">код справочника</param>
       /// <param name="sFields">"поля" (столбцы) документа, разделенные запятой</param>
       /// <param name="sFrom">источник данных (таблицы, view)</param>
       /// <param name="sWhere">условие для фильтрации документов</param>
       /// <param name="refDocCode">код ссылочного документа</param>
       /// <returns>результат работы</returns>
       public static ServerQueryResult GetDictionaryView( string connectionString , string dictionaryCode, string sFields, string sFrom, string sWhere, string refDocCode )
       {
           try
           {
               // Only the default branch of the builder uses sFields, sFrom, sWhere and
               // refDocCode. Fixed dictionary codes ignore them.
               string commandString = BuildGetDictionaryCommand(dictionaryCode, sFields, sFrom, sWhere, refDocCode);

               // DictionaryGetter returns null on failure or when empty. In that case the Add
               // below throws, and the catch turns it into a failed result.
               DataSet ds = DictionaryGetter( connectionString, commandString, dictionaryCode );

               DataTable t = GetSelectsTable(connectionString, dictionaryCode);
               if (t != null)
                  ds.Tables.Add( t );

               // The payload is the whole DataSet, with the data tables first, then schemaTable,
               // then selects, serialized and compressed.
               return new ServerQueryResult( Misc.SerializeAndCompress(ds), true);
           }
           catch (Exception ex)
           {
               // A failed result carries only the exception message.
               return new ServerQueryResult( null, false, "", ex.Message );
           }
       }

       public static string BuildGetDictionaryCommand( string dictionaryCode, string sFields, string sFrom, string sWhere, string refDocCode )
       {
           string commandString;

           // The switch matches exact, case-sensitive codes. Any other code falls through to
           // GET_DOC_LIST.
           switch (dictionaryCode)
           {
               case "28n_baccount":
                   // The doubled single quotes are literal quotes inside the string argument
                   // passed to the procedure.
                   commandString = @"select_dict_baccount 0,0,'','','','','exists(select 1 from t_acc_dict where object=(select dbo.obj_id(''REFERENCE_ACC_SORT'')) and account=a.link and account_dict in ((select link from s_account where object=(select dbo.obj_id(''DICTIONARY_ACCOUNT_SORT'')) and account=''INCOME_ACCOUNT_REG''),(select link from s_account where object=(select dbo.obj_id(''DICTIONARY_ACCOUNT_SORT'')) and account=''INCOME_EXPEND_ACC'')))'";
                   break;
               case "28n_ate":
                   commandString = @"SELECT_DICT_ATE 0, 0, NULL, '', '', '', '', ''";
                   break;
               case "28n_imns":
                   commandString = @"SELECT_DICT_CORR 0, 0, NULL, '', 'csono=ISNULL((SELECT TOP 1 convert(varchar(4),ltrim(value)) FROM s_corr_app WHERE link_up=c.link AND object=(select.dbo.obj_id(''COLUMN_DICT_IMNS_SONO''))),''0000'')', '', '', '', '''IMNS'''";
                   break;

               case "DICTIONARY_SETTINGS_LOGICAL": // conf.ini
                   // Returns a NULL CHECKED column next to CODE and NAME for every object of the
                   // AUTO_OPERATOR_CLASS class.
                   commandString = "SELECT NULL AS CHECKED, CODE, dbo.OBJ_NAME(LINK) AS NAME FROM dbo.OBJ_CLASS_ID_M('AUTO_OPERATOR_CLASS')";
                   break;

               case "DICTIONARY_FMTQUERY": // форматные запросы
                   // A three-statement batch: resolve the SQUERY_USER object id, then list its
                   // SYS_-prefixed codes sorted by name.
                   commandString = "declare @objCode int " +
                   "select @objCode = dbo.obj_id('SQUERY_USER') " +
                   "select NULL AS CHECKED, NAME, CODE from object_var where object = @objCode and code like 'SYS_%' order by name";
                   break;


               default:
                   // Example: code ABC with only sWhere set to name='x' gives GET_DOC_LIST
                   // @cObjCode = 'ABC', @cWhere='name=''x'''.
                   commandString = string.Format("GET_DOC_LIST @cObjCode = '{0}'", SqlCommon.EscapeSqlString(dictionaryCode));
                   // Each optional parameter is appended only when Misc.IsStringEmpty reports it
                   // as non-empty, and always in this fixed order with its name given explicitly.
                   if (!Misc.IsStringEmpty(sFields))
                       commandString += string.Format(", @cFields='{0}'", SqlCommon.EscapeSqlString(sFields));

                   if (!Misc.IsStringEmpty(sFrom))
                       commandString += string.Format(", @cFrom='{0}'", SqlCommon.EscapeSqlString(sFrom));

                   if (!Misc.IsStringEmpty(sWhere))
                       commandString += string.Format(", @cWhere='{0}'", SqlCommon.EscapeSqlString(sWhere));
                   if (!Misc.IsStringEmpty(refDocCode))
                       commandString += string.Format(", @cDocRefCode='{0}'", SqlCommon.EscapeSqlString(refDocCode));

                   break;
           }

           return commandString;
       }
   }
}
