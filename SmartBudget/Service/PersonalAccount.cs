/*
 * Holds the user's default personal account, its control digit and the list of all their accounts.
 * ObjectManager loads it from the GetDefaultAccount service or from the defaultPA cache file, and
 * SaveToWebService writes it back with SetDefaultAccount. The service payload and the cached value
 * are the same string array, which Apply unpacks: ObjectManager caches the D of the result that
 * GetFromWebService returns.
 */
using System;
using System.Collections.Generic;
using KSCommon.Services;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;

namespace LanvoNo.SmartBudget.Service
{
    /// <summary>
    /// Лицевой счет по умолчанию: сервис GetDefaultAccount/SetDefaultAccount, кэш defaultPA.xml.
    /// Данные сервиса: счет по умолчанию, его контрольный разряд, затем все счета пользователя.
    /// </summary>
    public class PersonalAccount : IManagableObject, IGetable, ISetable
    {
        #region Константы

        /// <summary>
        /// Has no separator or special prefix or suffix, so ObjectManager stores it as
        /// defaultPA.xml directly in the user cache folder.
        /// </summary>
        private const string SaveId = "defaultPA";

        #endregion

        #region Поля

        private ServerResult m_loadResult;
        /// <summary>
        /// The account the server holds as default, sent as the old value by SaveToWebService; it
        /// is refreshed by every successful Apply or save.
        /// </summary>
        private string m_savedAccount = "";

        #endregion

        #region Свойства

        /// <summary>Лицевой счет по умолчанию</summary>
        public string DefaultAccount { get; set; }

        /// <summary>Контрольный разряд счета по умолчанию</summary>
        public string ControlDigit { get; private set; }

        /// <summary>Лицевые счета пользователя</summary>
        public string[] Accounts { get; private set; }

        public ServerResult LoadResult
        {
            get { return m_loadResult; }
            set { m_loadResult = value; }
        }

        #endregion

        /// <summary>
        /// Empty values keep the properties non-null before anything is loaded.
        /// </summary>
        public PersonalAccount()
        {
            DefaultAccount = "";
            ControlDigit = "";
            Accounts = new string[0];
        }

        #region IManagableObject

        public Type[] GetSerializeTypes()
        {
            return new[] { typeof(string[]) };
        }

        public string GetSaveId()
        {
            return SaveId;
        }

        public object LoadCached(object data)
        {
            // Returns the array itself on success; a malformed array gives null, which
            // ObjectManager records as a failed cache read.
            return Apply(data as string[]) ? data : null;
        }

        #endregion

        #region IGetable, ISetable

        public ServerResult GetFromWebService(KSSmartService service)
        {
            ClientLogger.Debug("Загрузка лицевого счета по умолчанию с сервера");
            ServerQueryResult result = service.GetDefaultAccount(SmartClientSettings.ConnectionString);
            // A successful call whose payload is not an array of at least two strings is reported
            // as a failure; a failed call is returned unchanged.
            if (result.S && !Apply(result.D as string[]))
                return ServiceWrapper.GetResultObject(null, false, "Лицевой счет по умолчанию не получен.", "Пустой ответ GetDefaultAccount");
            return result;
        }

        /// <summary>
        /// Сохранение лицевого счета по умолчанию на сервере (прежний снимается)
        /// </summary>
        public ServerResult SaveToWebService()
        {
            ServerGetResult ws = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            if (!ws.S)
                return ws;
            ClientLogger.Debug(string.Format("Сохранение лицевого счета по умолчанию [{0}] вместо [{1}]", DefaultAccount, m_savedAccount));
            try
            {
                // m_savedAccount advances only on success, so a retry after a failure still names
                // the same previous account.
                ServerQueryResult result = ws.Service.SetDefaultAccount(SmartClientSettings.ConnectionString, m_savedAccount, DefaultAccount);
                if (result.S)
                    m_savedAccount = DefaultAccount;
                return result;
            }
            catch (Exception ex)
            {
                return ServiceWrapper.GetResultObject(null, ex);
            }
        }

        #endregion

        private bool Apply(string[] values)
        {
            // Fewer than two items leaves all properties unchanged. Example:
            // {'401','7','401','402'} gives DefaultAccount '401', ControlDigit '7' and Accounts
            // {'401','402'}; exactly two items gives an empty Accounts.
            if (values == null || values.Length < 2)
                return false;
            m_savedAccount = DefaultAccount = values[0];
            ControlDigit = values[1];
            Accounts = new List<string>(values).GetRange(2, values.Length - 2).ToArray();
            return true;
        }
    }
}
