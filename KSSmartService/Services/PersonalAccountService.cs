using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Data;
using System.Data.SqlClient;

using Microsoft.ApplicationBlocks.Data;

using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Services
{
   /// <summary>
   /// Сервис для работы с лицевыми счетами
   /// </summary>
   public static class PersonalAccountService
   {
      /// <summary>
      /// Получение лицевого счета по умолчанию из таблицы conf.ini.
      /// </summary>
      /// <returns>
      /// Массив строк
      /// 1 строка - значение по умолчанию,
      /// 2 строка - значение контрольного разряда для значения по умолчанию,
      /// </returns>
      public static ServerQueryResult GetDefaultAccount( string connectionString )
      {
         try
         {
            List<string> values = new List<string>();

            // One batch, two result sets: [0] the stored default account, [1] the user's accounts
            // with ACCOUNT and CACCOUNT columns.
            string cmd = "select * from dbo.get_val_rec_user('NASTR_DEFAULT_PERSONAL_ACCOUNT','USED_VALUES_02', 0) select * from corr_user_data()";
            DataSet ds = SqlHelper.ExecuteDataset( connectionString, CommandType.Text, cmd, Utils.ExtSqlCmdTimeout(connectionString) );
            
            // Slots 0 and 1 are reserved for the default and its check digit. They stay empty
            // strings when no default is stored, and accounts start at index 2. For example,
            // default "123" with check digit "4" and accounts "123", "456" gives ["123", "4",
            // "123", "456"].
            values.Add( "" );
            values.Add( "" );
            if (ds.Tables[0].Rows.Count > 0)
            {
               values[0] = ds.Tables[0].Rows[0][0].ToString();
               DataRow[] rows = ds.Tables[1].Select( string.Format( "ACCOUNT = {0}", values[0] ) );
               // A NULL CACCOUNT leaves the check digit empty.
               if (rows.Length > 0 && rows[0]["CACCOUNT"] != DBNull.Value)
                  values[1] = rows[0]["CACCOUNT"].ToString();
            }

            // Empty account values are skipped, so the array may hold only the two reserved slots.
            foreach (DataRow r in ds.Tables[1].Rows)
            {
               string s = r["account"].ToString();
               if (!Misc.IsStringEmpty( s ))
                  values.Add( s );
            }

            return new ServerQueryResult( values.ToArray(), true );
         }
         catch (Exception ex)
         {
            Logger.Error( "Ошибка получения лицевого счета по умолчанию. " + Utils.GetConnParams(connectionString), ex );
            return new ServerQueryResult( null, false, "", ex.Message );
         }
      }

      /// <summary>
      /// сохранение лицевого счета по умолчанию в таблицу Conf.ini.
      /// </summary>
      /// <param name="oldValue">
      /// Код или наименование лицевого счета для удаления в качестве ЛС по умолчанию. 
      /// Если значение oldValue не передано, то в качестве удаляемого будет выбран ЛС, установленный ранее по умолчаниюи.
      /// </param>
      /// <param name="newValue">
      /// Код или наименование лицевого счета для установки в качестве ЛС по умолчанию. 
      /// Если значение newValue не передано, то ранее установленный ЛС по умолчанию будет удален.
      /// </param>
      /// <returns>
      /// Результат сохранения: true - успешное сохранение, false - ошибка при сохранении
      /// </returns>
      public static ServerQueryResult SetDefaultAccount( string connectionString, string oldValue, string newValue )
      {
         try
         {
            // определяем UID пользователя
            int cmdTimeOut = Utils.ExtSqlCmdTimeout(connectionString);
            DataSet ds = SqlHelper.ExecuteDataset( connectionString, CommandType.Text, "g_admin_users_groups @nFlagCode = 7", cmdTimeOut );
            // If no user has the current name, rows[0] below throws. The catch then turns that
            // into an unsuccessful result.
            DataRow[] rows = ds.Tables[0].Select( String.Format( "NAME='{0}'", Utils.GetUserName(connectionString) ) );

            // устанавливаем данные
            string cmd = "create table #TMP_INS_LINKS (record int)";
            if (!Misc.IsStringEmpty( newValue ))
               cmd += "  insert into #TMP_INS_LINKS (record)values(@newValue)";

            cmd += "create table #TMP_DEL_LINKS (record int)";
            if (!Misc.IsStringEmpty( oldValue ))
               cmd += "  insert into #TMP_DEL_LINKS (record)values(@oldValue)";

            cmd += " execute SET_TFD 'NASTR_DEFAULT_PERSONAL_ACCOUNT', 'USED_VALUES_02','DICTIONARY_PERSONAL_ACCOUNT', @nUser =" + rows[0]["UID"];
            // Both parameters are always passed, with null sent as DBNull, even when their insert
            // is left out of the batch.
            SqlHelper.ExecuteNonQuery( connectionString, CommandType.Text, cmd, cmdTimeOut,
                                       new SqlParameter( "@newValue", (object)newValue ?? DBNull.Value ), new SqlParameter( "@oldValue", (object)oldValue ?? DBNull.Value ) );

            return new ServerQueryResult( null, true );
         }
         catch (Exception ex)
         {
            Logger.Error( "Ошибка при сохранении лицевого счета по умолчанию. " + Utils.GetConnParams(connectionString), ex );
            return new ServerQueryResult( null, false, "", ex.Message );
         }
      }
   }
}
