/*
 * Static logging facade over a single log4net logger, built on first use from "log.config" in the
 * web application root. Each level method first checks whether log4net has that level enabled and
 * only then builds the text, so disabled levels cost no stack walk. Most methods pass the message
 * through ExtractInfo, which prefixes the client address and host and the calling file and method.
 * Both first use and ExtractInfo read HttpContext.Current, so calls must run inside an ASP.NET
 * request.
 */
using System;
using System.Web;
using System.IO;
using System.Diagnostics;
using LanvoNo.SmartBudget.WelraLor;
using Microsoft.ApplicationBlocks.Data;
using log4net;
using log4net.Config;
using log4net.Repository.Hierarchy;
using log4net.Appender;
using log4net.Layout;

namespace LanvoNo.SmartBudget.Services
{
    public class Logger
    {
        /// <summary>
        /// Volatile so that the unlocked null check in Current never sees a half-built instance
        /// from another thread.
        /// </summary>
        private static volatile Logger m_current = null;
        private static readonly object syncRoot = new object();
        private readonly ILog log;

        /// Prevents a default instance of the Logger class from being created.

        private Logger()
        {
            // MapPath needs a live request; if HttpContext.Current is null here, this throws and
            // no instance is stored, so the next call tries again.
            XmlConfigurator.Configure(new FileInfo( HttpContext.Current.Server.MapPath("~/log.config")));
            log = LogManager.GetLogger("SmartBudget.Logging");
        }

        /// Gets the current.
        /// Getting Singleton.
        /// The current.

        public static Logger Current
        {
            get
            {
                // The first check skips the lock once the instance exists; the second, inside the
                // lock, stops two threads that both saw null from each building a logger.
                if (m_current == null)
                {
                    lock (syncRoot)
                    {
                        if (m_current == null)
                        {
                            m_current = new Logger();
                        }

                    }
                }

                return m_current;
            }
        }

        /// Debugs the specified message.
        /// For debug only!
        /// The message.

        public static void Debug(String message)
        {
            // Checking the level first avoids the stack frame lookup in ExtractInfo when debug
            // output is off.
            if (Current.log.IsDebugEnabled)
            {
                Current.log.Debug(ExtractInfo(message));
            }
        }

        /// Infoes the specified message.
        /// The message.

        public static void Info(String message)
        {
            if (Current.log.IsInfoEnabled)
            {
                Current.log.Info(ExtractInfo(message));
            }
        }

        /// Warns the specified message.
        /// The message.

        public static void Warn(String message)
        {
            if (Current.log.IsWarnEnabled)
            {
                Current.log.Warn(ExtractInfo(message));
            }
        }

        /// Errors the specified message.
        /// The message.
        /// The e.

        public static void Error(String message, Exception e)
        {
            if (Current.log.IsErrorEnabled)
            {
                Current.log.Error(ExtractInfo(message), e);
            }
        }

        /// Errors the specified message.
        /// The message.

        public static void Error(String message)
        {
            if (Current.log.IsErrorEnabled)
            {
                Current.log.Error(ExtractInfo(message));
            }
        }

        /// Errors the message of the specified exception.
        /// The exception.

        public static void Error(Exception ex)
        {
            if(Current.log.IsErrorEnabled)
            {
                // Logs only the exception text, with no caller prefix and no stack trace, unlike
                // Error(message, e).
                Current.log.Error(ex.Message);
            }
        }

        public static void Fatal(String message)
        {
            if (Current.log.IsFatalEnabled)
            {
                Current.log.Fatal(ExtractInfo(message));
            }
        }

        /// Extracts the info.
        /// The message.

        private static String ExtractInfo(String message)
        {
            // Frame 0 is ExtractInfo and frame 1 is the public level method, so frame 2 is the
            // code that called Logger; for example, a Save method calling Logger.Info is reported
            // as Save.
            StackFrame frame = new StackFrame(2, true);
            string name = frame.GetMethod().ToString();
            // GetFileName returns null when no debug symbols are loaded, and Path.GetFileName
            // passes null through, so the file slot is then empty.
            string filename = Path.GetFileName(frame.GetFileName());
            return String.Format("[{0}@{1}] [{2} - {3}] {4}",
                HttpContext.Current.Request.UserHostAddress,
                HttpContext.Current.Request.UserHostName,
                filename,
                name,
                message);
        }
    }
}
