/*
 * Holds the client's working dates in one shared instance and exchanges them with the server as a
 * single $-separated string. GetFromWebService and LoadCached both hand a string to Apply, which
 * fills the properties. SaveToWebService builds the same format from the properties and sends it
 * through its own proxy. Loaded turns true only after Apply parses a string without error.
 */
using System;
using System.Text;
using KSCommon.Services;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Service
{
    /// <summary>
    /// Рабочие даты (расчетный период): сервис GetDateTime/SetDateTime, кэш dates.xml.
    /// Строка обмена: current_ГГГГММДД$begin_ГГГГММДД$end_ГГГГММДД$cded_0|1$list_N.
    /// </summary>
    public class DateManager : IManagableObject, IGetable, ISetable
    {
        #region Константы

        private const string SaveId = "dates";

        #endregion

        #region Поля

        private static DateManager m_instance;
        private ServerResult m_loadResult;

        #endregion

        #region Свойства

        /// <summary>Текущая дата расходов</summary>
        public DateTime CurrentDate { get; set; }

        /// <summary>Начало периода</summary>
        public DateTime BeginDate { get; set; }

        /// <summary>Конец периода</summary>
        public DateTime EndDate { get; set; }

        /// <summary>Менять текущую дату</summary>
        public bool ChangeCurrentDate { get; set; }

        /// <summary>Показывать список документов</summary>
        public string ShowDocList { get; set; }

        /// <summary>Даты получены</summary>
        public bool Loaded { get; private set; }

        public ServerResult LoadResult
        {
            get { return m_loadResult; }
            set { m_loadResult = value; }
        }

        #endregion

        /// <summary>
        /// Рабочие даты клиента (один экземпляр)
        /// </summary>
        public static DateManager GetDateManager()
        {
            // Created on the first call and reused afterwards, so all callers share the same
            // dates.
            return m_instance ?? (m_instance = new DateManager());
        }

        #region IManagableObject

        public Type[] GetSerializeTypes()
        {
            // The cached value is the raw date string, the same one GetFromWebService returns as
            // data.
            return new[] { typeof(string) };
        }

        public string GetSaveId()
        {
            return SaveId;
        }

        public object LoadCached(object data)
        {
            // Returns the string only if it parsed; null marks the cached entry as unusable.
            return Apply(data as string) ? data : null;
        }

        #endregion

        #region IGetable, ISetable

        public ServerResult GetFromWebService(KSSmartService service)
        {
            ClientLogger.Debug("Загрузка рабочих дат с сервера");
            ServerQueryResult result = service.GetDateTime(SmartClientSettings.ConnectionString);
            // A failed server result is passed back unchanged.
            if (!result.S)
                return result;
            // The payload is decompressed and then decoded as UTF-16 (Encoding.Unicode), so the
            // bytes must be in that encoding.
            string dates = Encoding.Unicode.GetString(ZipHelper.Decompress(result.D as byte[]));
            if (!Apply(dates))
                return ServiceWrapper.GetResultObject(null, false, "Рабочие даты не получены.", "Неверная строка дат: " + dates);
            return ServiceWrapper.GetResultObject(dates, true);
        }

        /// <summary>
        /// Сохранение рабочих дат на сервере
        /// </summary>
        public ServerResult SaveToWebService()
        {
            // Saving gets its own proxy, and a failed ServerGetResult is returned as the result.
            ServerGetResult ws = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            if (!ws.S)
                return ws;
            // Builds the same key_value pairs that Apply reads, e.g. ChangeCurrentDate true gives
            // cded_1 and false gives cded_0; the dates go through ConvertToDBDate.
            string dates = string.Format("current_{0}$begin_{1}$end_{2}$cded_{3}$list_{4}",
                                         DateTimeConverter.ConvertToDBDate(CurrentDate), DateTimeConverter.ConvertToDBDate(BeginDate),
                                         DateTimeConverter.ConvertToDBDate(EndDate), ChangeCurrentDate ? 1 : 0, ShowDocList);
            ClientLogger.Debug(string.Format("Сохранение рабочих дат [{0}]", dates));
            try
            {
                // Exceptions from the call are turned into a failed result, so callers receive a
                // result instead of an exception.
                return ws.Service.SetDateTime(SmartClientSettings.ConnectionString, dates);
            }
            catch (Exception ex)
            {
                return ServiceWrapper.GetResultObject(null, ex);
            }
        }

        #endregion

        #region Разбор

        private bool Apply(string dates)
        {
            // Null or empty strings are rejected without touching the properties.
            if (Misc.IsStringEmpty(dates))
                return false;
            try
            {
                foreach (string part in dates.Split('$'))
                {
                    // A part must split into exactly two pieces: "cded_1" is read, while "list" or
                    // "list_a_b" is skipped. Unknown keys are ignored too, so a string with no
                    // recognised part still succeeds.
                    string[] pair = part.Split('_');
                    if (pair.Length != 2) continue;
                    switch (pair[0])
                    {
                        case "current": CurrentDate = DateTimeConverter.ConvertDT(pair[1]); break;
                        case "begin": BeginDate = DateTimeConverter.ConvertDT(pair[1]); break;
                        case "end": EndDate = DateTimeConverter.ConvertDT(pair[1]); break;
                        // Only the exact text "1" turns the flag on; any other value turns it off.
                        case "cded": ChangeCurrentDate = pair[1] == "1"; break;
                        case "list": ShowDocList = pair[1]; break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A conversion error stops parsing and returns false, but properties set from
                // earlier parts keep their new values and Loaded is left as it was.
                ClientLogger.Error(string.Format("Ошибка разбора рабочих дат [{0}]", dates), ex);
                return false;
            }
            Loaded = true;
            return true;
        }

        #endregion
    }
}
