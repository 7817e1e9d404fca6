/*
 * Reads and writes a database's date settings and wraps every outcome in a ServerQueryResult.
 * GetDateTime runs the stored procedure "[dbo].[WEB_GET_CUSTOMDATES]", takes its scalar result as
 * a string and returns it UTF-16 encoded and compressed through ZipHelper. SetDateTime parses a
 * "$"-separated list of "key_value" pairs and saves each recognised key to a fixed setting name
 * via SqlCommon.SetObjectPropertyValue. Failures and exceptions come back as an unsuccessful
 * result carrying a message instead of being thrown.
 */
using LanvoNo.SmartBudget.WelraLor;
using System;
using System.Data;
using System.Text;
using Microsoft.ApplicationBlocks.Data;

namespace LanvoNo.SmartBudget.Services
{
    /// <summary>
    /// Определение даты
    /// </summary>
    public static class DateTimeService
    {
        public static ServerQueryResult GetDateTime(string connectionString)
        {
            try
            {
                object obj = SqlHelper.ExecuteScalar(connectionString, CommandType.StoredProcedure, "[dbo].[WEB_GET_CUSTOMDATES]", Utils.ExtSqlCmdTimeout(connectionString));
                // DBNull.ToString() is empty, so a NULL from the procedure is treated like a
                // missing or blank value and reported as empty data.
                if (obj != null && obj.ToString().Trim() != string.Empty)
                {
                    // The text is encoded with Encoding.Unicode (UTF-16) before compression, so
                    // the receiver must decompress and decode with the same encoding.
                    return new ServerQueryResult(ZipHelper.Compress(Encoding.Unicode.GetBytes(obj.ToString())), true);
                }
                else
                {
                    return new ServerQueryResult(null, false, string.Empty, "Получен пустой объект с данными");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка получения рассчетного периода [{0}] [{1}]  {2}", Utils.CleanConnectionString(connectionString), "[dbo].[WEB_GET_CUSTOMDATES]", Utils.GetConnParams(connectionString)), ex);
                return new ServerQueryResult(null, false, string.Empty, ex.Message);
            }
        }

        
        public static ServerQueryResult SetDateTime(string connectionString, string clientDateTimes)
        {
            if (string.IsNullOrEmpty(clientDateTimes))
            {
                return new ServerQueryResult(null, false, string.Empty, "Не задан даты для сохранения");
            }
            
            try
            {
                bool saved = true;
                // E.g. "current_V$cded_1" gives "current_V" and "cded_1". A segment whose value
                // contains "_" splits into three parts and is skipped, as are empty segments and
                // unknown keys.
                string[] parts = clientDateTimes.Split('$');
                foreach (string part in parts)
                {
                    string[] nameValuePair = part.Split('_');
                    if (nameValuePair.Length == 2)
                    {                        
                        switch(nameValuePair[0])
                        {
                            // The non-short-circuit "&=" attempts every write even after one
                            // fails. Any false result makes the total false, and a repeated key is
                            // written again in order.
                            case "current": saved &= SqlCommon.SetObjectPropertyValue(connectionString, "NASTR_RASH_DATE", "DATE_VALUE", nameValuePair[1]); break;
                            case "begin": saved &= SqlCommon.SetObjectPropertyValue(connectionString, "NASTR_BEGIN_DATE", "DATE_VALUE", nameValuePair[1]); break;
                            case "end": saved &= SqlCommon.SetObjectPropertyValue(connectionString, "NASTR_END_DATE", "DATE_VALUE", nameValuePair[1]); break;
                            case "cded": saved &= SqlCommon.SetObjectPropertyValue(connectionString, "NASTR_RASH_CHANGE_DATE", "BIT_VALUE", nameValuePair[1]); break;
                            case "list": saved &= SqlCommon.SetObjectPropertyValue(connectionString, "NASTR_SHOW_DOC_SPISOK", "CASE_VALUE", nameValuePair[1]); break;
                        }                        
                    }
                }
                // If no segment matched a known key, nothing is written and saved stays true, so
                // success is returned.
                return saved ? new ServerQueryResult(null, true) : new ServerQueryResult(null, false, string.Empty, "Не удалось сохранить даты");
            }
            catch(Exception ex)
            {
                // An exception from any write stops processing of the remaining pairs.
                Logger.Error("Ошибка установки даты. " + Utils.GetConnParams(connectionString), ex);
                return new ServerQueryResult(null, false, string.Empty, ex.Message);
            }
        }

    }
}
