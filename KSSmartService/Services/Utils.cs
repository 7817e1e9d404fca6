using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using System.Data;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Services
{
    /// <summary>
    /// Static helpers that parse SQL Server connection strings, read the BKS version and read
    /// appSettings values; most of them log a failure and return an empty or null result instead of
    /// throwing.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Runs the get_val_1 procedure for the PROJECT/RELEASE_NUMBER value and wraps the VALUE
        /// column of the first row in a successful ServerQueryResult; an empty result set or a
        /// caught exception gives an unsuccessful result with a message.
        /// </summary>
        public static ServerQueryResult GetBksVersion(string connectionString)
        {
            try
            {
                // The command timeout is taken from the connection string's Connect Timeout, so
                // "Connect Timeout=30" lets the query run for 30 seconds.
                DataSet dref = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, "exec get_val_1 'PROJECT', 'RELEASE_NUMBER',NULL", ExtSqlCmdTimeout(connectionString));
                if (dref.Tables.Count == 0)
                {
                    return new ServerQueryResult(null, false, "", "Возвращено 0 таблиц. Получение версии БКС невозможно");
                }
                // A table can come back with no rows, so indexing Rows[0] needs this check first.
                if (dref.Tables[0].Rows.Count == 0)
                {
                    return new ServerQueryResult(null, false, "", "Возвращено 0 рядов. Получение версии БКС невозможно");
                }
                return new ServerQueryResult(dref.Tables[0].Rows[0]["VALUE"], true);
            }
            catch (Exception ex)
            {
                // Only the server, database and user from GetConnParams reach the log, so the
                // password stays out of it.
                Logger.Error(string.Format("Ошибка получения версии БКС.  {0}", GetConnParams(connectionString)), ex);
                return new ServerQueryResult(null, false, "", ex.Message);
            }
        }

        /// <summary>
        /// определить таймаут команды из строки подключения
        /// </summary>
        /// <returns>
        /// Значение параметра "Connect Timeout" строки подключения
        /// </returns>
        public static int ExtSqlCmdTimeout(string connectionString)
        {
            // Empty input is rejected with an exception rather than falling back to the default.
            if (Misc.IsStringEmpty(connectionString))
            {
                throw new ArgumentNullException("connectionString", "Невозможно получить значение таймаута из неиинициализированной строки");
            }
            try
            {
                // When the key is absent, SqlConnectionStringBuilder reports its own default of 15
                // seconds, so 60 is returned only when the string cannot be parsed.
                SqlConnectionStringBuilder connection = new SqlConnectionStringBuilder(connectionString);   
                return connection.ConnectTimeout;
            }
            catch (Exception ex)
            {
                Logger.Error(@"Ошибка разбора строки подключения. Возвращаем значение по умолчанию == 60. " + GetConnParams(connectionString), ex);
                return 60;
            }
        }

        /// <summary>
        /// чиста параметра "Password" в строке подключения, если строка не валидная вернет пустую строку
        /// </summary>
        /// <returns>
        /// Строка подключения без пароля
        /// </returns>
        public static string CleanConnectionString(string connectionString)
        {
            // Callers get an exception for empty input but an empty string for input that cannot
            // be parsed.
            if (Misc.IsStringEmpty(connectionString))
            {
                throw new ArgumentNullException("connectionString", "Невозможно получить строку подключения без пароля из неиинициализированной строки");
            }
            try
            {
                SqlConnectionStringBuilder connection = new SqlConnectionStringBuilder(connectionString);
                // Only the password value is cleared; the builder rebuilds the string with every
                // other key unchanged.
                connection.Password = "";
                return connection.ConnectionString;
            }
            catch (Exception ex)
            {
                Logger.Error(@"Ошибка разбора строки подключения. " + GetConnParams(connectionString), ex);
                return "";
            }
        }

        /// <summary>
        /// Для вывода в лог лении по подключению
        /// </summary>
        /// <returns>
        /// Строка вида [сервер][база данных][пользователь] (зависит от конкретного значения)
        /// </returns>
        public static string GetConnParams(string connectionString)
        {
            // GetBksVersion and the other helpers call this from their catch blocks, so an
            // exception raised here leaves those blocks.
            if (Misc.IsStringEmpty(connectionString))
            {
                throw new ArgumentNullException("connectionString", "Невозможно получить значение таймаута из неиинициализированной строки");
            }
            try
            {
                SqlConnectionStringBuilder connection = new SqlConnectionStringBuilder(connectionString);
                // Example: "Data Source=srv;Initial Catalog=db;User ID=u" gives "[srv][db][u]"; a
                // missing key leaves an empty pair of brackets.
                return string.Format(@"[{0}][{1}][{2}]", connection.DataSource, connection.InitialCatalog, connection.UserID);
            }
            catch (Exception ex)
            {
                // The message carries no connection details, since the string could not be parsed
                // into them.
                Logger.Error(@"Ошибка разбора строки подключения.  ", ex);
                return "";
            }
        }

        /// <summary>
        /// Извлечь имя пользователя из строки подключения
        /// </summary>
        public static string GetUserName(string connectionString)
        {
            // There is no emptiness check here; a string that cannot be parsed gives an empty user
            // name.
            try
            {
                SqlConnectionStringBuilder connection = new SqlConnectionStringBuilder(connectionString);
                return connection.UserID;
            }
            catch (Exception fex)
            {
                Logger.Error(@"Неверный формат строки подключения", fex);
                return "";
            }
        }

        /// <summary>
        /// Получить значение настройки из web.config
        /// </summary>
        public static string GetConfigSettingValue(string settingCode)
        {
            try
            {
                // This reads the appSettings section through the current HTTP context, so it only
                // works inside a request; outside one the failure is caught and "" is returned.
                NameValueCollection settings = HttpContext.Current.GetSection("appSettings") as NameValueCollection;
                if (settings == null)
                {
                    return "";
                }
                // GetValues returns null for a missing key, and only the first value is used when
                // a key holds several.
                string[] values = settings.GetValues(settingCode);
                if (values != null && values.Length > 0)
                {
                    return values[0];
                }
                return "";
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format(@"Ошибка получения значения настройки {0}", settingCode), ex);
                return "";
            }
        }

    }


    /// <summary>
    /// Reads and writes whole files as byte arrays and logs any failure.
    /// </summary>
    public sealed class FileService
    {
        public static string DefaultSaveDirectory
        {
            // MapPath resolves "uploads" against the current request, and a trailing separator is
            // added so a file name can be appended directly.
            get { return string.Format("{0}{1}", HttpContext.Current.Server.MapPath("uploads"), Path.DirectorySeparatorChar); }
        }

        /// <summary>
        /// чтение бинарного файла по поному пути с обработкой ошибок
        /// </summary>
        /// <param name="path">полный путь к файлу</param>
        /// <returns>Содержимое файла</returns>
        public static byte[] LoadFromPathFile(string path, string fileName)
        {
            string fullName = "";
            FileStream fs = null;
            try
            {
                char[] DirectoryTrimChars = { ' ', '/', '\\' };
                // Example: path "C:\data\ " and fileName "/a.txt" become "C:\data\a.txt"; trimming
                // both sides keeps a single separator between them.
                fullName = string.Format("{0}{1}{2}", path.TrimEnd(DirectoryTrimChars), Path.DirectorySeparatorChar, fileName.TrimStart(DirectoryTrimChars));
                fs = new FileStream(fullName, FileMode.Open, FileAccess.Read, FileShare.Read);
                var fileInfo = new FileInfo(fullName);
                // The buffer is sized from the file length, and the stream is read into it in one
                // call.
                var contents = new byte[fileInfo.Length];
                fs.Read(contents, 0, contents.Length);
                fs.Close();
                return contents;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format(@"Ошибка открытия файла {0}", fullName), ex);
                return null;
            }
            finally
            {
                // If an exception skipped the Close in the try block, the stream is closed here;
                // closing an already closed stream has no effect.
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Сохранить файл пользователя
        /// </summary>
        /// <param name="bytes">содержимное файла</param>
        /// <param name="filepath">полный путь к файлу на диске</param>
        /// <returns>фактическое имя файла</returns>
        public static string SaveAtPathFile(byte[] bytes, string filepath)
        {
            string fileName = Path.GetFileName(filepath);
            // Each retry builds the name from the original file name, so suffixes do not pile up:
            // "dir\report.pdf" becomes "dir\report_<guid>.pdf" until no file with that name
            // exists.
            while (File.Exists(filepath))
            {
                filepath = string.Format(@"{0}{4}{1}_{2}{3}", Path.GetDirectoryName(filepath), Path.GetFileNameWithoutExtension(fileName), Guid.NewGuid(), Path.GetExtension(fileName), Path.DirectorySeparatorChar);
            }
            // Only the name is returned, which may differ from the requested one; the directory is
            // the same one the caller passed.
            string newFileName = Path.GetFileName(filepath);
            FileStream file = null;
            try
            {
                var filePathDir = Path.GetDirectoryName(filepath);
                if (!Directory.Exists(filePathDir))
                {
                    Directory.CreateDirectory(filePathDir);
                }

                // CreateNew fails if a file with this name appears after the existence check, and
                // that failure returns null instead of overwriting.
                file = new FileStream(filepath, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                file.Write(bytes, 0, bytes.Length);
                file.Close();

                Logger.Debug(string.Format(@"Сохранили файл {0} по пути {1}", fileName, filepath));
                return newFileName;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format(@"Ошибка при записи файла {0}", filepath), ex);
                return null;
            }
            finally
            {
                if (file != null)
                {
                    file.Close();
                }
            }
        }

        /// <summary>
        /// Writes one test message at each of the four log levels and reports success only if none
        /// of those calls throws.
        /// </summary>
        public static string LogTest()
        {
            try
            {
                Logger.Debug(@"Тест записи в лог");
                Logger.Info(@"Тест записи в лог");
                Logger.Warn(@"Тест записи в лог");
                Logger.Error(@"Тест записи в лог");
                return @"Тесты успешно пройдены";
            }
            catch(Exception ex)
            {
                return @"Ошибка сохранения в лог. " + ex.Message;
            }
        }

    }
}
