using System;
using System.IO;
using System.Text;
using LanvoNo.SmartBudget.KSCommon;

namespace LanvoNo.SmartBudget.Service
{
    /// <summary>
    /// Пути к данным клиента: общий каталог, кэш пользователя и его разделы.
    /// Общий каталог: переменная окружения SMARTBUDGET_HOME, иначе
    /// &lt;LocalApplicationData&gt;/SmartBudget.
    /// </summary>
    public static class Mapper
    {
        #region Константы

        private const string HomeVariable = "SMARTBUDGET_HOME";

        #endregion

        #region Общие пути

        /// <summary>
        /// Общий каталог данных клиента (настройки, local, __backups, Temporary, кэш)
        /// </summary>
        public static string BasePath
        {
            get
            {
                string home = Environment.GetEnvironmentVariable(HomeVariable);
                // An empty variable is treated as unset.
                if (string.IsNullOrEmpty(home))
                    home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SmartBudget");
                // Trailing separators are trimmed, for example "D:\Data\" becomes "D:\Data".
                return home.TrimEnd(Path.DirectorySeparatorChar);
            }
        }

        /// <summary>
        /// Кэш текущего пользователя: отдельный для пользователя, сервера и базы (каталог создается)
        /// </summary>
        public static string UserCachePath
        {
            get
            {
                // For example, "user@srv\sql_db" becomes the folder "user@srv_sql_db", because
                // SafeName replaces the backslash.
                string id = string.Format("{0}@{1}_{2}", SmartClientSettings.UserName, SmartClientSettings.SqlServer,
                                          SmartClientSettings.DataBase);
                string path = Path.Combine(Path.Combine(BasePath, "cache"), SafeName(id));
                // CreateDirectory does nothing if the folder exists, but every read of this
                // property touches the disk.
                Directory.CreateDirectory(path);
                return path;
            }
        }

        #endregion

        #region Разделы кэша

        /// <summary>
        /// Схемы документов
        /// </summary>
        public static string SchemesPath
        {
            // Not created here, unlike PROTOCOLS. ObjectManager.SaveCached creates the folder
            // before writing.
            get { return Path.Combine(UserCachePath, "Schemes"); }
        }

        /// <summary>
        /// Локальные (не сохраненные на сервер) документы
        /// </summary>
        public static string LocalDocsPath
        {
            get { return Path.Combine(UserCachePath, "LOCALDOCS"); }
        }

        /// <summary>
        /// Настройки колонок
        /// </summary>
        public static string LayoutsPath
        {
            get { return Path.Combine(UserCachePath, "Layouts"); }
        }

        /// <summary>
        /// Протоколы
        /// </summary>
        public static string ProtocolsPath
        {
            get { return Directory.CreateDirectory(Path.Combine(UserCachePath, "PROTOCOLS")).FullName; }
        }

        /// <summary>
        /// Данные дополнительных реквизитов (в локальных данных пользователя; каталог создается)
        /// </summary>
        public static string AdditionalEntriesPath
        {
            get { return Directory.CreateDirectory(Path.Combine(Path.Combine(BasePath, "local"), "AdditionalEntries")).FullName; }
        }

        #endregion

        #region Вспомогательные

        private static string SafeName(string name)
        {
            var builder = new StringBuilder(name.Length);
            char[] invalid = Path.GetInvalidFileNameChars();
            foreach (char c in name)
                builder.Append(Array.IndexOf(invalid, c) >= 0 || c == '\\' || c == ':' || c == ',' ? '_' : c);
            return builder.ToString();
        }

        #endregion
    }
}
