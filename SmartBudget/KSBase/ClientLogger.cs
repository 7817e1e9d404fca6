/*
 * Lazily created singleton over a log4net logger named "SmartBudget.Logging". It is configured
 * from log.config next to the executable and also handed to Logger.Current. The static
 * Debug/Info/Warn/Error/Fatal methods check the level first and add the caller's file and method
 * to the text. LogLevel reads the effective level and writes a new one back into the config file.
 */
using System;
using System.Xml;
using System.IO;
using System.Diagnostics;


using log4net;
using log4net.Config;
using log4net.Repository;
using log4net.Appender;
using LanvoNo.SmartBudget.WelraLor;
using Allabex.Loggers;

namespace LanvoNo.SmartBudget.KSBase
{
	/// <summary>
	/// Синглтон реализующий клиентское логирование.
	/// </summary>
	public class ClientLogger
	{
		private static volatile ClientLogger m_current = null;
		private static readonly object syncRoot = new Object();
		private readonly log4net.ILog log;
		private static readonly string configFileName = string.Format("{0}{1}{2}", System.Windows.Forms.Application.StartupPath, Path.DirectorySeparatorChar, "log.config");

		private ClientLogger()
		{
			// ConfigureAndWatch reloads the configuration whenever log.config changes, which is
			// how a level saved by SetLogLevel takes effect.
			XmlConfigurator.ConfigureAndWatch(new FileInfo(configFileName));
			this.log = log4net.LogManager.GetLogger("SmartBudget.Logging");
			Logger.Current.Log = this.log;
        }

		public static string LogLevel
		{
			get 
			{
				return GetLogLevel();
			}
			set
			{
				SetLogLevel(value);
			}
		}

		#region OffLog

		/// <summary>
		/// Edits only the level value of this logger in log.config. If the logger or level node is
		/// missing, the file is saved unchanged. Failures are logged, not thrown.
		/// </summary>
		private static void SetLogLevel(string logLevel)
		{
			XmlDocument document = new XmlDocument();
			try
			{
				document.Load(configFileName);
				XmlNode loggerNode = document.SelectSingleNode("//logger[@name = 'SmartBudget.Logging']");
				if (loggerNode != null)
				{
					XmlNode levelNode = loggerNode.SelectSingleNode("level");
					if (levelNode != null)
					{
						levelNode.Attributes["value"].Value = logLevel;
					}
				}
				document.Save(configFileName);
			}
			catch (Exception x)
			{
				ClientLogger.Error("Произошла ошибка при смене уровня логгирования", x);
			}
		}

		/// <summary>
		/// Reports only three states: any level that still allows errors but not debug, such as
		/// INFO or WARN, reads as "ERROR".
		/// </summary>
		private static string GetLogLevel()
		{
			if (Current.log.IsDebugEnabled)
			{
				return "DEBUG";
			}
			if (Current.log.IsErrorEnabled)
			{
				return "ERROR";
			}
			return "OFF";
		}

		#endregion

		public static ClientLogger Current
		{
			get
			{
				// Double-checked locking: the volatile field and the second null check inside the
				// lock ensure that only one instance is built when threads race.
				if (m_current == null)
				{
					lock (syncRoot)
					{
						if (m_current == null)
						{
							m_current = new ClientLogger();
						}
					}
				}
				return m_current;
			}
		}

		public static void Debug(string message)
		{
			if (Current.log.IsDebugEnabled)
			{
				Current.log.Debug(ExtractInfo(message));
			}
		}

		public static void Info(string message)
		{
			if (Current.log.IsInfoEnabled)
			{
				Current.log.Info(ExtractInfo(message));
			}
		}

		public static void Warn(string message)
		{
			if (Current.log.IsWarnEnabled)
			{
				Current.log.Warn(ExtractInfo(message));
			}
		}

		public static void Error(string message, Exception e)
		{
			if (Current.log.IsErrorEnabled)
			{
				Current.log.Error(ExtractInfo(message), e);
			}
		}

		public static void Error(string message)
		{
			if (Current.log.IsErrorEnabled)
			{
				Current.log.Error(ExtractInfo(message));
			}
		}

		/// <summary>
		/// Logs only the exception's message, with no stack trace and no caller prefix.
		/// </summary>
		public static void Error(Exception ex)
		{
			if (Current.log.IsErrorEnabled)
			{
				Current.log.Error(ex.Message);
			}
		}

		public static void Fatal(string message)
		{
			if (Current.log.IsFatalEnabled)
			{
				Current.log.Fatal(ExtractInfo(message));
			}
		}

		/// <summary>
		/// Frame 0 is this method and frame 1 is the public logging method, so the search starts at
		/// the real caller (frame 2). If that frame has no source file name, it tries one frame
		/// further out. The result looks like "[Form1.cs - Void Save()] text".
		/// </summary>
		private static string ExtractInfo(string message)
		{
			string method = null;
			string fileName = null;
			for (int i = 2; i < 4; i++)
			{
				StackFrame frame = new StackFrame(i, true);
				if (frame.GetMethod() == null) break;
				method = frame.GetMethod().ToString();
				fileName = Path.GetFileName(frame.GetFileName());
				if (!Misc.IsStringEmpty(fileName))
				{
					break;
				}
			}
			return string.Format("[{0} - {1}] {2}", fileName, method, message);
		}
	}
}
