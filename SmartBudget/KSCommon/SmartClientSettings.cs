using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.Service;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.KSCommon
{
    /// <summary>
    /// Настройки клиента СмартБюджет. Хранятся в файле Mapper.BasePath/smartbudget.config
    /// (пароль в файл не пишется).
    /// </summary>
    public static class SmartClientSettings
    {
        #region Константы

        /// <summary>
        /// Имя файла настроек
        /// </summary>
        public const string ConfigFileName = "smartbudget.config";

        #endregion

        #region Поля

        /// <summary>
        /// Only m_data is written to the file. The connection string and the authorization flag
        /// live in memory only.
        /// </summary>
        private static SettingsData m_data = new SettingsData();
        private static string m_connectionString = "";
        private static bool m_authorized;

        #endregion

        #region Свойства

        /// <summary>
        /// Строка соединения с БД, передается в каждом вызове веб-сервиса
        /// </summary>
        public static string ConnectionString
        {
            get { return m_connectionString; }
            // Null is stored as "", so ConnectionString never returns null.
            set { m_connectionString = value ?? ""; }
        }

        /// <summary>
        /// Адрес веб-сервиса (KSSmartService.asmx)
        /// </summary>
        public static string AppServer
        {
            get { return m_data.AppServer; }
            // Null passes through here. GetService treats an empty AppServer as not configured.
            set { m_data.AppServer = value; }
        }

        /// <summary>
        /// SQL сервер
        /// </summary>
        public static string SqlServer
        {
            get { return m_data.SqlServer; }
            set { m_data.SqlServer = value; }
        }

        /// <summary>
        /// База данных
        /// </summary>
        public static string DataBase
        {
            get { return m_data.DataBase; }
            set { m_data.DataBase = value; }
        }

        /// <summary>
        /// Имя пользователя
        /// </summary>
        public static string UserName
        {
            get { return m_data.UserName; }
            set { m_data.UserName = value; }
        }

        /// <summary>
        /// Пользователь прошел авторизацию на сервере
        /// </summary>
        public static bool Authorized
        {
            get { return m_authorized; }
            set { m_authorized = value; }
        }

        /// <summary>
        /// Поддерживать соединение (пинг сервера приложений)
        /// </summary>
        public static bool KeepAlive
        {
            get { return m_data.KeepAlive; }
            set { m_data.KeepAlive = value; }
        }

        /// <summary>
        /// Окна в виде вкладок
        /// </summary>
        public static bool TabbedMdiView
        {
            get { return m_data.TabbedMdiView; }
            set { m_data.TabbedMdiView = value; }
        }

        /// <summary>
        /// Сжимать первичные документы при передаче
        /// </summary>
        public static bool CompressPrimary
        {
            get { return m_data.CompressPrimary; }
            set { m_data.CompressPrimary = value; }
        }

        /// <summary>
        /// Подписывать первичные документы при сохранении на сервер
        /// </summary>
        public static bool SignPrimarySave
        {
            get { return m_data.SignPrimarySave; }
            set { m_data.SignPrimarySave = value; }
        }

        /// <summary>
        /// Путь к библиотеке сканера платежных поручений
        /// </summary>
        public static string ReaderDllPath
        {
            get { return m_data.ReaderDllPath; }
            set { m_data.ReaderDllPath = value; }
        }

        /// <summary>
        /// Полный путь к файлу настроек
        /// </summary>
        public static string ConfigPath
        {
            // The path is rebuilt on every read, so it follows any change to Mapper.BasePath.
            get { return Path.Combine(Mapper.BasePath, ConfigFileName); }
        }

        #endregion

        #region Загрузка и сохранение

        /// <summary>
        /// Загрузка настроек из файла; при его отсутствии остаются значения по умолчанию
        /// </summary>
        public static void Load()
        {
            string path = ConfigPath;
            try
            {
                // A missing file resets all values to defaults instead of keeping the ones
                // currently in memory.
                if (!File.Exists(path))
                {
                    ClientLogger.Debug(string.Format("Файл настроек [{0}] не найден, используются настройки по умолчанию", path));
                    m_data = new SettingsData();
                    return;
                }
                var serializer = new XmlSerializer(typeof(SettingsData));
                using (var stream = File.OpenRead(path))
                {
                    // A null from Deserialize also falls back to defaults, so m_data is never
                    // null.
                    m_data = (SettingsData)serializer.Deserialize(stream) ?? new SettingsData();
                }
                ClientLogger.Debug(string.Format("Настройки загружены из [{0}]", path));
            }
            catch (Exception ex)
            {
                // A corrupt or unreadable file is only logged, not shown to the user, and defaults
                // replace the current values.
                ClientLogger.Error(string.Format("Ошибка чтения файла настроек [{0}]", path), ex);
                m_data = new SettingsData();
            }
        }

        /// <summary>
        /// Сохранение настроек в файл
        /// </summary>
        /// <param name="showErrors">Показывать пользователю сообщение об ошибке</param>
        public static bool Save(bool showErrors)
        {
            string path = ConfigPath;
            try
            {
                // CreateDirectory does nothing if the folder exists. It lets the first save
                // succeed on a fresh machine.
                Directory.CreateDirectory(Mapper.BasePath);
                var serializer = new XmlSerializer(typeof(SettingsData));
                // FileMode.Create truncates an existing file before writing.
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    serializer.Serialize(stream, m_data);
                }
                ClientLogger.Debug(string.Format("Настройки сохранены в [{0}]", path));
                return true;
            }
            catch (Exception ex)
            {
                ClientLogger.Error(string.Format("Ошибка сохранения настроек [{0}]", path), ex);
                // With showErrors false the failure is only logged. The caller learns of it from
                // the false return value.
                if (showErrors)
                    MessageBox.Show(string.Format("Ошибка сохранения настроек программы. {0}", ex.Message), "Ошибка",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        #endregion

        #region SettingsData

        /// <summary>
        /// Сохраняемая часть настроек
        /// </summary>
        [XmlRoot("SmartBudget")]
        public class SettingsData
        {
            /// <summary>
            /// XmlRoot fixes the root element as SmartBudget, so renaming this class keeps old
            /// files readable. An element missing from a file keeps the default given here, so a
            /// new field stays compatible with older files.
            /// </summary>
            public string UserName = "";
            public string AppServer = "http://127.0.0.1:8080/KSSmartService.asmx";
            /// <summary>
            /// The comma is SQL Server's host,port notation.
            /// </summary>
            public string SqlServer = "127.0.0.1,14330";
            public string DataBase = "smartbudget";
            public bool KeepAlive = true;
            public bool TabbedMdiView = true;
            public bool CompressPrimary = true;
            public bool SignPrimarySave = false;
            public string ReaderDllPath = "";
        }

        #endregion
    }
}
