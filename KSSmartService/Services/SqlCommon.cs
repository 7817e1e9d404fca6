/*
 * Shared SQL helpers for the service classes. They cover scalar reads, non-queries, packed DataSet
 * queries, object property get and set through dbo.get_val and set_val, ordered script execution,
 * SqlException formatting and quote escaping. Most methods run through SqlHelper with the timeout
 * from Utils.ExtSqlCmdTimeout, log failures with Utils.GetConnParams, and report problems as null,
 * false or a failed ServerQueryResult. ExecuteScripts instead rethrows SQL errors, and
 * DetailedSqlExceptionMessage throws on a null argument. The byte[] overloads unpack a string
 * command with Misc.UnPackData and pass it to the string overloads.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using Microsoft.ApplicationBlocks.Data;

using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Services
{
   public static class SqlCommon
   {

      public static string GetScalar( string connectionString , string strComm, params SqlParameter[] commandParameters )
      {
         object val = null;

         try
         {
            val = SqlHelper.ExecuteScalar( connectionString, CommandType.Text, strComm, Utils.ExtSqlCmdTimeout(connectionString), commandParameters );
         }
         catch (SqlException ex)
         {
            // A SqlException is logged without the command text and falls through with val still
            // null, so the method returns null.
            Logger.Error( Utils.GetConnParams(connectionString), ex );
         }
         catch (Exception ex)
         {
            Logger.Error( String.Format("{0} {1}", strComm, Utils.GetConnParams(connectionString)), ex );
            return null;
         }

         if (val == null)
         {
            // Both SQL NULL and an empty result give null from the method, apart from DBNull,
            // which becomes an empty string through ToString.
            Logger.Debug( "При попытке получить значение с SQL сервера получена пустая строка.  "+Utils.GetConnParams(connectionString) );
            Logger.Debug( String.Format("{0} {1}", strComm, Utils.GetConnParams(connectionString)) );
         }

         return val!=null ? val.ToString() : null;
      }

       public static ServerQueryResult ExecNonQuery( string connectionString, string command, params SqlParameter[] commandParameters )
       {
           try
           {
               SqlHelper.ExecuteNonQuery( connectionString, CommandType.Text, command,
                                          Utils.ExtSqlCmdTimeout( connectionString ), commandParameters );

               return new ServerQueryResult( null, true );
           }
           catch (SqlException ex)
           {
               Logger.Error( Utils.GetConnParams(connectionString), ex );
               return new ServerQueryResult( null, false, "", ex.Message );
           }
           catch (System.Exception ex)
           {
               Logger.Error( String.Format("Ошибка выполнения запроса. {0} {1}",
                                           command, Utils.GetConnParams(connectionString) ), ex );
               return new ServerQueryResult( null, false, "", ex.Message );
           }
       }

       public static ServerQueryResult ExecNonQuery( string connectionString, byte[] cmd )
       {
           string command = "";

           try
           {
               command = WelraLor.Misc.UnPackData<string>(cmd);
               // The string overload catches its own errors, so the catch below only sees
               // unpacking failures. In that case command is still "" in the log.
               return ExecNonQuery( connectionString, command );
           }
           catch (System.Exception ex)
           {
               Logger.Error( String.Format("Ошибка выполнения запроса. {0} {1}",
                                           command, Utils.GetConnParams(connectionString) ), ex );
               return new ServerQueryResult( null, false, "", ex.Message );
           }
       }

       public static ServerQueryResult ExecutePackedDataSet( string connectionString, string commandText )
      {
         try
         {
            Logger.Debug( String.Format("Получение выборки [{0}], [{1}]",
                                        Utils.GetConnParams(connectionString), commandText) );

            System.Data.DataSet ds = SqlHelper.ExecuteDataset( connectionString, CommandType.Text, commandText,
                                                               Utils.ExtSqlCmdTimeout(connectionString) );
            // A null DataSet is turned into an exception on purpose, so the general catch below
            // returns a failed result with this message.
            if (ds == null)
               throw new NullReferenceException( "Не инициализирован dataSet, полученный от сервера" );

            Logger.Debug( "Упаковываем выборку.  "+Utils.GetConnParams(connectionString) );

            // On success the payload is the whole DataSet, serialized and compressed.
            return new ServerQueryResult( WelraLor.Misc.SerializeAndCompress(ds) , true );
         }
         catch (SqlException ex)
         {
            Logger.Error( String.Format("SqlException [{0}], [{1}]",Utils.GetConnParams(connectionString), commandText ), ex );
            return new ServerQueryResult( null, false, "", ex.Message );
         }
         catch (Exception ex)
         {
             Logger.Error( String.Format("Ошибка при упаковке выборки [{0}], [{1}]", Utils.GetConnParams(connectionString), commandText ), ex );
            return new ServerQueryResult( null, false, "", ex.Message );
         }
      }

      public static ServerQueryResult ExecutePackedDataSet( string connectionString, byte[] cmd )
      {
          string command = "";

          try
          {
              command = WelraLor.Misc.UnPackData<string>(cmd);
              // Like the non-query overload, the outer catch here only handles unpacking errors.
              return ExecutePackedDataSet( connectionString, command );
          }
          catch (Exception ex)
          {
              Logger.Error(string.Format("Ошибка выполнения запроса. {0} {1}",
                  command, Utils.GetConnParams(connectionString)), ex);
              return new ServerQueryResult(null, false, "", ex.Message);
          }
      }

       public static string GetUserObjectPropertyValue( string connectionString, string aObject, string objectField )
      {
         // Both names have their quotes doubled before they are placed inside the literals.
         string sql = string.Format( "select dbo.get_val('{0}','{1}', 0)", EscapeSqlString(aObject), EscapeSqlString(objectField) );
         try
         {
            object val = SqlHelper.ExecuteScalar( connectionString, CommandType.Text, sql, Utils.ExtSqlCmdTimeout(connectionString) );

            // A SQL NULL arrives as DBNull and becomes "", while no row at all gives null.
            return (val != null) ? val.ToString() : null;
         }
         catch (Exception ex)
         {
             Logger.Error( string.Format("{0} {1}", Utils.GetConnParams(connectionString), sql), ex );
            return null;
         }
      }

      public static bool SetObjectPropertyValue( string connectionString, string aObject, string objectField, string fieldValue )
      {
         // fieldValue must not be null. Replace is called on it before the try block, so a null
         // throws to the caller.
         string sql = string.Format( "set_val '{0}', '{1}', 0, '{2}'", EscapeSqlString(aObject), EscapeSqlString(objectField), 
                                     fieldValue.Replace("'","''") );
         try
         {
            SqlHelper.ExecuteNonQuery( connectionString, CommandType.Text, sql, Utils.ExtSqlCmdTimeout(connectionString) );

            return true;
         }
         catch (SqlException ex)
         {
            Logger.Error( string.Format("{0} {1}", Utils.GetConnParams(connectionString), sql), ex );
         }
         catch (Exception ex)
         {
            Logger.Error( string.Format("{0} {1}", Utils.GetConnParams(connectionString), sql), ex );
         }

         // Reached only after one of the catches has logged the error.
         return false;
      }

      public static bool ExecuteScripts( SqlConnection sqlConnection, string[] scripts )
      {
         try
         {
            // Scripts run in array order on the given connection. The first SqlException stops the
            // loop, and earlier scripts stay executed because no transaction is used here. An
            // empty array returns true.
            foreach (string script in scripts)
            {
               SqlHelper.ExecuteNonQuery( sqlConnection , CommandType.Text , script,
                                          Utils.ExtSqlCmdTimeout(sqlConnection.ConnectionString) );
            }

            return true;
         }
         catch (SqlException ex)
         {
            Logger.Error( "Ошибка при выполнении группы SQL команд. "+Utils.GetConnParams(sqlConnection.ConnectionString), ex );

            // The SqlException is rethrown after logging, unlike the other helpers. Other
            // exception types propagate without being logged.
            throw;
         }
      }

      public static string DetailedSqlExceptionMessage( SqlException ex )
      {
         if (ex == null)
             throw new ArgumentNullException("ex", "Передано не инициализированное значение SqlException" );

         // Produces one bracketed group per SqlError with no separator, for example "[Message: a,
         // Procedure: p, LineNumber: 3][Message: b, ...]".
         StringBuilder sb = new StringBuilder();
         foreach (SqlError err in ex.Errors)
         {
            sb.AppendFormat( "[Message: {0}, Procedure: {1}, LineNumber: {2}]",
                             err.Message, err.Procedure, err.LineNumber );
         }

         return sb.ToString();
      }

      /// <summary>
      /// Экранирование значения для подстановки в строковый литерал SQL
      /// </summary>
      internal static string EscapeSqlString( string value )
      {
         // Only doubles single quotes, so it's becomes it''s. The result is meant to sit inside
         // '...' literals. null passes through, and string.Format then inserts nothing for it.
         return value != null ? value.Replace("'","''") : null;
      }
   }
}
