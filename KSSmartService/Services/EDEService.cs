// ReSharper disable InconsistentNaming
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.IO;
using System.Data.SqlClient;
using System.Data;
using System.Text;

using Microsoft.ApplicationBlocks.Data;

using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Services
{
    /// /// <summary>
    /// сервис для работы с электронным приемом документов
    /// </summary>
    public sealed class EDEService
   {
      /// <summary>
      /// Names of the two columns of the METAFILE table. NAME holds the row label and DATA holds
      /// the value.
      /// </summary>
      private const string COLUMN_NAME = "NAME";
      private const string COLUMN_DATA = "DATA";

      /// <summary>
      /// Запрос сфомированного файла для выгрузки - оригинал или отчет
      /// </summary>
      /// <param name="docCode">код документа</param>
      /// <param name="stringLinks">связи документов, разделенные запятой</param>
      public static ServerQueryResult GetFile( string connectionString, string docCode, string stringLinks )
      {
         // A null stringLinks throws NullReferenceException here, outside any try block.
         string[] arr = stringLinks.Split(',');

         // Builds one batch that creates #eodlinks and then inserts one row per link.
         string cmd = "create table #eodlinks (link int) ";
         foreach (string l in arr)
         {
            int link;
            // Each piece must parse as an int, with surrounding spaces allowed. So "12, 15"
            // inserts 12 and 15, while "5,,6" fails on the empty piece and returns an error before
            // any SQL runs.
            if (!int.TryParse( l, out link ))
               return new ServerQueryResult( null, false, "Ошибка создания временной таблицы.", "Некорректная связь документа: " + l );
            cmd += string.Format("insert {0} (link) values ({1}) ", "#eodlinks", link);
         }

         SqlConnection sqlConnection;
         try
         {
            // The SqlConnection constructor checks the connection string format, so a malformed
            // string fails here.
            sqlConnection = new SqlConnection(connectionString);
         }
         catch (Exception ex)
         {
            Logger.Error("Ошибка соединения. " + Utils.GetConnParams(connectionString), ex);
            return new ServerQueryResult(null, false, "Ошибка соединения. " + Utils.GetConnParams(connectionString), ex.Message);
         }

         int timeout = Utils.ExtSqlCmdTimeout(connectionString);

         try
         {
             // The procedure below receives the temp table name through @cTable and reads the
             // links inserted by this batch.
             SqlHelper.ExecuteNonQuery(sqlConnection, CommandType.Text, cmd, timeout);
         }
         catch (Exception ex)
         {
             Logger.Error(String.Format("Ошибка создания временной таблицы [{0}] {1}", cmd, Utils.GetConnParams(connectionString)), ex);
             return new ServerQueryResult(null, false, "Ошибка создания временной таблицы.", ex.Message);
         }

         // cmd is reused, now holding the stored procedure name.
         cmd = "web_eod_form_text";
         SqlParameter[] paramArr = new SqlParameter[4];

         paramArr[0] = new SqlParameter("@cDocCode", SqlDbType.VarChar, 30);
         paramArr[0].Direction = ParameterDirection.Input;
         paramArr[0].Value = docCode;

         paramArr[1] = new SqlParameter("@cTable", SqlDbType.VarChar, 100);
         paramArr[1].Direction = ParameterDirection.Input;
         paramArr[1].Value = "#eodlinks";

         // Output parameter of at most 12 characters. It is read only when the return code is 0.
         paramArr[2] = new SqlParameter("@filename", SqlDbType.VarChar, 12);
         paramArr[2].Direction = ParameterDirection.Output;

         paramArr[3] = new SqlParameter("@return", SqlDbType.Int);
         // Receives the procedure's return code, which decides below how the scalar text is
         // interpreted.
         paramArr[3].Direction = ParameterDirection.ReturnValue;

         string text;
         try
         {
            // The first column of the first row is cast to string. Only SqlException is caught
            // here, so any other error, such as a failed cast, propagates to the caller.
            text = (string)SqlHelper.ExecuteScalar( sqlConnection, CommandType.StoredProcedure, cmd, timeout, paramArr );
         }
         catch (SqlException ex)
         {
           Logger.Error( string.Format("Ошибка выполнения выгрузки [{0}] {1}", cmd, Utils.GetConnParams(connectionString)), ex );
           return new ServerQueryResult( null, false, "Ошибка выполнения выгрузки.", ex.Message );
         }

         // The result is a two-row table: a FILENAME row and then a BYTES row.
         DataTable schemaTable = new DataTable( "METAFILE" );
         schemaTable.Columns.Add( new DataColumn( COLUMN_NAME ) );
         schemaTable.Columns.Add( new DataColumn( COLUMN_DATA, typeof(object) ) );

         byte[] bytesArray;
         string filename;
         // A return code of 0 means text is the file content and @filename holds its name. Any
         // other code puts text in the FILENAME row and leaves BYTES null.
         if (((int)paramArr[3].Value) == 0)
         {
            filename = paramArr[2].Value.ToString();
            // The content is encoded with Windows code page 1251 before it is returned as raw
            // bytes.
            bytesArray = Encoding.GetEncoding( 1251 ).GetBytes( text );
         }
         else
         {
            filename = text;
            bytesArray = null; 
         }
         
         AddObjectRow( schemaTable, filename, "FILENAME" );
         AddObjectRow( schemaTable, bytesArray, "BYTES" );

         return new ServerQueryResult( Misc.SerializeAndCompress(schemaTable), true );
      }

      private static void AddObjectRow( DataTable schemaTable, object objectData, string objectName )
      {
         // The value goes into DATA and the label passed as objectName goes into NAME.
         DataRow dRow = schemaTable.NewRow();
         dRow[COLUMN_DATA] = objectData;
         dRow[COLUMN_NAME] = objectName;
         schemaTable.Rows.Add( dRow );
      }

      public static ServerQueryResult GetEDEFormat( string connectionString )
      {
         Logger.Debug("Читаем s_format из файла. "+Utils.GetConnParams(connectionString));
         DataSet ds = new DataSet( "s_format" );
         try
         {
            // Reads s_format.xml, with its inline schema, from the directory that MapPath gives
            // for an empty path. Outside an ASP.NET request HttpContext.Current is null, and the
            // resulting exception becomes a failed result.
            ds.ReadXml( HttpContext.Current.Server.MapPath("") + Path.DirectorySeparatorChar + "s_format.xml", XmlReadMode.ReadSchema );
            return new ServerQueryResult( Misc.SerializeAndCompress(ds), true );
         }
         catch (System.Exception ex)
         {
            Logger.Error( "Ошибка при чтении DataSet из xml файла.  "+Utils.GetConnParams(connectionString), ex );
            return new ServerQueryResult( null, false, "", ex.Message );
         }
      }                     

      /// <summary>
      /// Получение списка выписок для электронного приема
      /// </summary>
      /// <param name="data">
      ///   Запрос на получение выписок, обычно выполняет подготовку временной таблицы, Массив байт
      /// </param>
      /// <param name="connectionString">
      ///   строка подключения к серверу БД
      /// </param>
      /// <param name="objectCode">
      ///   код выполняемого документа
      /// </param>
      /// <returns>
      ///   объект DataSet, содержащий необходимую таблицу с выписками
      /// </returns>
      public static ServerQueryResult EDEGetDocumentList( string connectionString, byte[] data, string objectCode )
      {
         // The explicitly opened connection stays open across both calls below, so temp tables
         // created by the unpacked batch are visible to SIMPLEEOD.
         SqlConnection sqlConnection = new SqlConnection(connectionString);
         SqlParameter sqlObjCode = new SqlParameter("@ObjCode", SqlDbType.VarChar, 30);
         sqlObjCode.Value = objectCode;
         SqlParameter sqlListMode = new SqlParameter("@isShowList", SqlDbType.TinyInt);
         // List mode is 1 here; EDESaveDocuments calls the same procedure with 0.
         sqlListMode.Value = "1";
         // Receives a '&'-separated header: the table name followed by column captions.
         SqlParameter sqlOut = new SqlParameter("@Text", SqlDbType.VarChar, 8000);
         sqlOut.Direction = ParameterDirection.Output;
         try
         {
             string command = WelraLor.Misc.UnPackData<string>(data);

             sqlConnection.Open();
             SqlHelper.ExecuteNonQuery(sqlConnection, CommandType.Text, command, 
                                       Utils.ExtSqlCmdTimeout(connectionString) );
             // This call uses a fixed 60-second timeout, unlike the unpacked batch.
             DataSet dataSet = SqlHelper.ExecuteDataset( sqlConnection, CommandType.StoredProcedure, "SIMPLEEOD", 60 /*timeout*/,
                      new [] { sqlObjCode, sqlListMode, sqlOut } );
            sqlConnection.Close();
            // Example: "Docs&Num&Date" names the table Docs and renames columns 1 and 2 to Num and
            // Date. Column 0 keeps its own name.
            string[] arr = sqlOut.Value.ToString().Split( '&' );
            
            dataSet.Tables[0].TableName = arr[0];
            // The bound is the caption count when captions are fewer than columns, otherwise the
            // column count. With 7 parts and 4 columns, only columns 1 to 3 are renamed and the
            // extra captions are ignored.
            for (int i = 1, iMax = arr.Length-1 < dataSet.Tables[0].Columns.Count ? arr.Length : dataSet.Tables[0].Columns.Count; i < iMax; i++)
            {
               dataSet.Tables[0].Columns[i].ColumnName = arr[i];
            }

            return new ServerQueryResult( WelraLor.Misc.SerializeAndCompress( dataSet ), true );
         }
         catch (System.Exception ex)
         {
            Logger.Error( "Ошибка при получении списка документов для электронного приема. "+Utils.GetConnParams(connectionString), ex );

            return new ServerQueryResult( null, false, "", ex.Message );
         }
      }

      /// <summary>
      /// сохранение документа электронного приема на Сервер БД
      /// </summary>
      /// <param name="data">
      /// Подготовка временных таблиц для электронного приема документов
      /// </param>
      /// <param name="connectionString">
      /// Строка подключения к серверу БД
      /// </param>
      /// <param name="objectCode">
      /// код документа
      /// </param>
      public static ServerQueryResult EDESaveDocuments( string connectionString, byte[] data, string objectCode )
      {
         // Save mode 0 tells SIMPLEEOD to read links from #smartedelinks, which must already exist
         // in the session. That is why the unpacked batch runs first on the same open connection.
         string cmd = string.Format( "exec SIMPLEEOD @ObjCode = '{0}', @isShowList = 0, @TableLinks = '#smartedelinks'", SqlCommon.EscapeSqlString(objectCode) );

         Logger.Debug( String.Format( "Электронный прием документов: сохранение документов {0} [{1}]", cmd, Utils.GetConnParams(connectionString) ) );

         SqlConnection sqlConnection = new SqlConnection(connectionString);
         try
         {
            int timeOut = Utils.ExtSqlCmdTimeout(connectionString);
            string command = WelraLor.Misc.UnPackData<string>(data);
            sqlConnection.Open();
            SqlHelper.ExecuteNonQuery( sqlConnection, CommandType.Text, command, timeOut );
            DataSet ds = SqlHelper.ExecuteDataset( sqlConnection, CommandType.Text, cmd, timeOut );
            sqlConnection.Close();

            // The procedure is expected to return at least one table; with none, a failed result
            // is returned.
            if (ds.Tables.Count < 1)
            {
               Logger.Error( "Датасет возвращенный хранимкой электронного приема не содержит таблиц. "+Utils.GetConnParams(connectionString) );
               return new ServerQueryResult( null, false, "" ,"Датасет возвращенный хранимкой электронного приема не содержит таблиц"); 
            }

            string s = "";
            DataTable tableWithHtmlData = null;
            // Picks the first result set that has an htmlcode column and at least one row, and
            // takes htmlcode from its first row.
            foreach (DataTable t in ds.Tables)
            {
               if (t.Columns.Contains( "htmlcode" ) && t.Rows.Count > 0)
               {
                  s = t.Rows[0]["htmlcode"].ToString();
                  tableWithHtmlData = t;
                  break;
               }
            }

            if (tableWithHtmlData == null || WelraLor.Misc.IsStringEmpty( s ))
            {
               Logger.Error( "Ни удалось найти таблицу содержащую htmlcode. "+Utils.GetConnParams(connectionString) );
               return new ServerQueryResult( null, false, "", "Ни удалось найти таблицу содержащую htmlcode" );
            }

            // The control code is read from the second column by position, not by name.
            // Int32.Parse throws on non-numeric text, and that exception is not caught here.
            string chkCode = tableWithHtmlData.Rows[0][1].ToString();
            // Codes up to 2 count as success, for example "2". Code "3" returns a failed result
            // that still carries the HTML for display.
            if (Int32.Parse( chkCode ) <= 2)
            {
               return new ServerQueryResult( WelraLor.Misc.SerializeAndCompress(s), true );
            }

            return new ServerQueryResult( WelraLor.Misc.SerializeAndCompress(s), false, "Ошибка прохождения контроля.", "Ошибка приема документа(ов). ControlCode = " + chkCode );
         }
         catch (SqlException ex)
         {
            Logger.Error( "Ошибка при сохранении документов, электронный прием. " + Utils.GetConnParams(connectionString), ex );

            return new ServerQueryResult( null, false, "", ex.Message );
         }
      }

      /// <summary>
      /// получает настройку "Заменять на":
      ///   - "+"  -  замену выполнить,
      ///   - "-" - не менять
      ///   - ""  - значение не установлено
      /// </summary>
      /// <param name="nastrCode">код настройки</param>
      /// <returns>Строка, полученная с сервера, т.е. значение настройки ("+"/"-") или "" если не установлено</returns>
      public static ServerQueryResult GetReplaceSetting( string connectionString, string nastrCode )
      {
         try
         {
            string s = String.Format
               ( "select dbo.get_val('{0}','NASTR_CHAR_TRANSLATE',0)", SqlCommon.EscapeSqlString(nastrCode) );

            object txtObj = SqlHelper.ExecuteScalar( connectionString, CommandType.Text, s, Utils.ExtSqlCmdTimeout(connectionString) );
            
            string txt = "";
            // DBNull appears when the function yields NULL, and null when no row comes back. Both
            // map to "".
            if (txtObj != DBNull.Value && txtObj != null)
               txt = txtObj.ToString();

            // Unlike the other methods, the payload is the plain string, not serialized or
            // compressed.
            return new ServerQueryResult( txt, true );
         }
         catch (Exception ex)
         {
            Logger.Error( "Ошибка получения настройки замены. " + Utils.GetConnParams(connectionString) , ex );

            return new ServerQueryResult( null, false, "", ex.Message );
         }
      }
   }
}
