/*
 * Writes report errors through one log4net logger named Allabex.Reports, created on first use
 * after the XML configuration at configPath is applied, if that path is set and the file exists.
 */
using System.IO;
using log4net;
using log4net.Config;

namespace Allabex.Loggers
{
    /// <summary>
    /// Журнал модуля отчетов (log4net); настройки берутся из файла configPath.
    /// </summary>
    public static class Logger
    {
        public static string configPath;

        private static ILog m_log;

        private static ILog Log
        {
            get
            {
                // configPath is read only here, when the logger is first created. A path set after
                // the first Error call is never applied.
                if (m_log == null)
                {
                    if (!string.IsNullOrEmpty(configPath) && File.Exists(configPath))
                        XmlConfigurator.Configure(new FileInfo(configPath));
                    m_log = LogManager.GetLogger("Allabex.Reports");
                }
                return m_log;
            }
        }

        public static void Error(string message)
        {
            Log.Error(message);
        }
    }
}
