using log4net;

namespace Allabex.Loggers
{
    /// <summary>
    /// Журнал модуля отчетов в клиенте: ClientLogger передает ему свой log4net-журнал
    /// (Logger.Current.Log), ReportOtbor пишет через Logger.Error.
    /// Серверная сборка берет свой Logger.cs из KSSmartService/Allabex/Loggers, клиентская — этот файл.
    /// </summary>
    public class Logger
    {
        private static readonly Logger m_current = new Logger();
        private ILog m_log;

        public static Logger Current
        {
            get { return m_current; }
        }

        public ILog Log
        {
            // The log4net logger is created on first read unless a caller assigned one earlier.
            // Assigning null makes the next read fall back to "Allabex.Reports".
            get { return m_log ?? (m_log = LogManager.GetLogger("Allabex.Reports")); }
            set { m_log = value; }
        }

        public static void Error(string message)
        {
            Current.Log.Error(message);
        }
    }
}
