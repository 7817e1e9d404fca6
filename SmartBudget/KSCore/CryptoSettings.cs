/*
 * Reads crypto settings from the server service as one '$'-separated string and turns it into a
 * CryptoSettings object wrapped in a result. The first part becomes CertID, and the second is
 * parsed into Provider. Results whose S is false are returned as they are, and any exception is
 * logged and returned as a result holding it.
 */
using System;

using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.KSBase;
using KSCommon.Services;

namespace LanvoNo.SmartBudget.KSCore
{
    /// <summary>
    /// Класс для работы с настройками по криптозащете
    /// </summary>
    public class CryptoSettings
    {
        public String CertID
        {
            get
            {
                return m_certID;
            }
            set
            {
                m_certID = value;
            }
        }

        /// <summary>
        /// Read-only from outside; it is set only while GetCryptoSettings parses, where a
        /// non-numeric value leaves it at 0.
        /// </summary>
        public Int32 Provider
        {
            get
            {
                return m_provider;
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        private CryptoSettings()
        {
        }

        #region Доступ к базе

        /// <summary>
        /// Получает настройки из БД
        /// </summary>
        public static ServerResult GetCryptoSettings()
        {
            ClientLogger.Debug("Получаем крипто-настройки");

            try
            {
                ServerGetResult r = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if (!r.S)
                {
                    return r;
                }

                ServerResult sr = r.Service.GetCryptoSettings(SmartClientSettings.ConnectionString);
                if (!sr.S)
                {
                    ClientLogger.Error(String.Format("Ошибка на сервисе при получении крипто-настроек.{0}", sr.L));
                    return sr;
                }

                // D is read with "as String", so a value of any other type gives null here.
                string strSettigns = ((ServerQueryResult)sr).D as String;

                if (Misc.IsStringEmpty(strSettigns))
                {
                    ClientLogger.Error(String.Format("Получена пустая строка с крипто-настройками [{0}]", strSettigns));
                    // The error is reported on the earlier result r, with its S set to false and U
                    // set, rather than on sr.
                    r.S = false;
                    r.U = "Получена пустая строка с крипто-настройками.";
                    return r;
                }

                // Only the first two parts are used: "ABC$75" gives CertID "ABC" and Provider 75.
                // A string with no '$' makes mas[1] throw, and the catch turns that into an error
                // result.
                string[] mas = strSettigns.Split(new char[] { '$' });
                CryptoSettings crSetts = new CryptoSettings();
                crSetts.m_certID = mas[0];
                int.TryParse(mas[1], out crSetts.m_provider);

                return ServiceWrapper.GetResultObject(crSetts, true);
            }
            catch (Exception e)
            {
                ClientLogger.Error("Ошибка при получении крипто настроек.", e);
                return ServiceWrapper.GetResultObject(null, e);
            }
        }
        #endregion

        #region Поля
        private String m_certID;
        private Int32 m_provider;
        #endregion
    }
}
