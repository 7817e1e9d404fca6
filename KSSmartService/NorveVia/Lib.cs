using System;
using LanvoNo.SmartBudget.Services;

namespace NorveVia
{
    /// <summary>
    /// Общие настройки модуля отчетов
    /// </summary>
    public static class Lib
    {
        /// <summary>
        /// Таймаут по умолчанию, с
        /// </summary>
        public const int DefaultCmdTimeout = 600;

        private static int m_cmdTimeout;

        /// <summary>
        /// Таймаут команд SQL модуля отчетов, с: настройка ReportCmdTimeout из appSettings web.config,
        /// при отсутствии или неверном значении - DefaultCmdTimeout
        /// </summary>
        public static int cmdTimeout
        {
            get
            {
                if (m_cmdTimeout == 0)
                {
                    // Zero means the setting has not been read yet, so the value is read once on
                    // first access and then cached. Setting 0 through the setter makes the next
                    // read parse the setting again.
                    int value;
                    // A missing or non-numeric value, zero or a negative number all fall back to
                    // DefaultCmdTimeout, which is 600 s.
                    if (!int.TryParse(Utils.GetConfigSettingValue("ReportCmdTimeout"), out value) || value <= 0)
                        value = DefaultCmdTimeout;
                    m_cmdTimeout = value;
                }
                return m_cmdTimeout;
            }
            set { m_cmdTimeout = value; }
        }
    }
}
