using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using KSCommon.Services;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;

namespace LanvoNo.SmartBudget.Classes
{
    /// <summary>
    /// Базовый класс конвертора 
    /// </summary>
    public abstract class AbstractParser : LanvoNo.SmartBudget.Interfaces.IParser
    {
        protected readonly string m_fileName;
        /// <summary>
        /// SQL-код для создания схемы таблиц
        /// </summary>
        public abstract string SqlScriptCreate
        {
            get;
        }

        /// <summary>
        /// SQL-код конвертирования данных в БД
        /// </summary>
        public abstract string SqlScriptInsert
        {
            get;
        }

        /// <summary>
        /// Set only by the constructor from the first line of the file. Every supported format gets
        /// one of 1, 2, 6, 8 or 12.
        /// </summary>
        protected int m_minFinVersion;

        protected string m_buffer; //хранит содержимое для обработки

        /// <summary>
        /// While this stays empty, ReplaceForbiddenSymbols leaves the buffer untouched.
        /// </summary>
        protected string m_nastrCode = "";

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        public AbstractParser(string fileName)
        {
            // Trim makes a name of only spaces count as empty.
            if (String.IsNullOrEmpty(fileName.Trim()))
                throw new ArgumentNullException("fileName","Имя файла не инициализировано или пустое");

            m_fileName = fileName;

            if (!File.Exists(m_fileName))
                throw new FileNotFoundException("Файл не найден, возможно он был удален или перемещен.", m_fileName);

            // The file is always decoded as windows-1251, whatever its real encoding.
            using (StreamReader sr = new StreamReader(m_fileName, Encoding.GetEncoding("windows-1251")))
            {
                m_buffer = sr.ReadToEnd();
                // The three replaces join wrapped lines and keep a break only before "PP".
                // Example: "A\r\nB\r\nPP1" becomes "AB\r\nPP1". Any "#PP#" already present in the
                // file also ends up as a line break before "PP".
                m_buffer = m_buffer.Replace("\r\nPP", "#PP#");
                m_buffer = m_buffer.Replace("\r\n", "");
                m_buffer = m_buffer.Replace("#PP#", "\r\nPP");
            }

            string firstLine;
            // Only the first line after joining decides the format. An empty file gives "" and
            // ends in the unsupported-format exception.
            using (StringReader sr = new StringReader(m_buffer))
                firstLine = sr.ReadLine() ?? "";

            // Checks run top to bottom and the first match wins, so a line holding several markers
            // takes the earliest matching branch.
            if (firstLine.IndexOf("|2005.08|") != -1)
                m_minFinVersion = 8;
            else
                if (firstLine.IndexOf("|2005.12|") != -1 || firstLine.IndexOf("|2007.07|") != -1 || firstLine.IndexOf("|2008.03|") != -1)
                    m_minFinVersion = 12;
                else
                    if (firstLine.IndexOf("MFRF|2005.01") != -1)
                        m_minFinVersion = 1;
                    else
                        if (firstLine.IndexOf("MFRF|2005.02") != -1)
                            m_minFinVersion = 2;
                        else
                            if (firstLine.IndexOf("|2005.06|") != -1)
                                m_minFinVersion = 6;
                            else
                                throw new SmartException("Формат не поддерживается.");
        }

        /// <summary>
        /// Возвращает символ по его коду в заданной кодировке
        /// </summary>
        /// <param name="b"></param>
        /// <param name="enc"></param>
        /// <returns></returns>
        private static char GetCharFromByte(byte b, Encoding enc)
        {
            // One byte gives one character in a single-byte encoding such as windows-1251.
            return enc.GetChars(new byte[] { b })[0];
        }

        /// <summary>
        /// Возвращает строку настройки с символами для преобразования
        /// </summary>
        /// <param name="nastrCode"></param>
        /// <returns></returns>
        private static string GetSettingCharTranslate(string nastrCode)
        {
            // Every failure (no service, an error result, an exception) returns "". The caller
            // treats "" as no setting and skips all replacement.
            ServerGetResult result = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            if (!result.S)
                return "";
            try
            {
                ServerQueryResult qr = result.Service.GetReplaceSetting(SmartClientSettings.ConnectionString, nastrCode);
                // If D is not a string, "as" yields null, which the caller also treats as no
                // setting.
                if (qr.S)
                    return qr.D as string;
                else
                    ClientLogger.Error("Ошибка на сервисе получения настройки замены символов. " + qr.L);
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка получения настройки замены символов.", ex);
            }
            return "";
        }

        /// <summary>
        /// Замена запрещенных симовлов
        /// </summary>
        public void ReplaceForbiddenSymbols()
        {
            if (String.IsNullOrEmpty(m_nastrCode))
                return;

            string settingStr = GetSettingCharTranslate(m_nastrCode);
            if (String.IsNullOrEmpty(settingStr))
                return;

            try
            {
                Encoding enc = Encoding.GetEncoding("windows-1251");
                // The setting needs at least two non-empty lines. The first holds comma-separated
                // ranges "from-to" to delete. The second holds comma-separated pairs "code=code"
                // to replace. Example: "1-3\r\n65=66" deletes bytes 1 to 3 and turns 'A' into 'B'.
                string[] rows = settingStr.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);//разделяем строки
                string[] dellist = rows[0].Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);            //банковские коды
                // Codes are decimal byte values. A value above 255, a non-number or a missing line
                // throws, and the catch below wraps it.
                string[] repllist = rows[1].Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);           //набор замен
                //перебираем коды на замену
                foreach (string item in repllist)
                {
                    //делим на пары 
                    string[] codes = item.Split("=".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    //переводим код в символ
                    char charCode = GetCharFromByte(Convert.ToByte(codes[0]), enc);
                    //переводим код в символ
                    char charOverwriteCode = GetCharFromByte(Convert.ToByte(codes[1]), enc);
                    //производим замену
                    m_buffer = m_buffer.Replace(charCode, charOverwriteCode);
                }
                //список банковских кодов, которые будут заменены
                List<char> banksymblist = new List<char>();
                //перебираем коды которые необходимо удалить
                foreach (string item in dellist)
                {
                    // делим на диапазоны с - по
                    string[] codes = item.Split("-".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);//делим на диапазоны
                    //получаем нижнюю границу 
                    int code = Convert.ToInt16(codes[0]);
                    //получаем верхнюю границу
                    int codeOver = Convert.ToInt16(codes[1]);
                    //проверяем не закоротили ли нам диапазоны
                    if (code > codeOver)
                        throw new Exception("Неверный диапазон замены " + item);

                    //наполняем список банковских кодов, которые будут заменены
                    for (int i = code; i <= codeOver; i++)
                    {
                        //добавляем символ в список замены
                        banksymblist.Add(GetCharFromByte(Convert.ToByte(i), enc));
                    }
                }
                //перебираем список банковских кодов, которые будут заменены
                foreach (char item in banksymblist)
                {
                    // Deletion runs after all replacements, so a replacement whose result falls in
                    // a deleted range is removed as well.
                    m_buffer = m_buffer.Replace(item.ToString(), "");
                }

                // Quotes are doubled last, as SQL string literals require, so no later step can
                // split a doubled pair.
                m_buffer = m_buffer.Replace("'", "''");
            }
            catch (Exception ex)
            {
                // The rethrow carries the setting code and text. m_buffer may already be partly
                // changed when this happens.
                throw new Exception(String.Format("Не корректная настройка [{0}] = [{1}]", m_nastrCode, settingStr), ex);
            }

        }

        /// <summary>
        /// Производит обратную замену концов строки в тех случаях если они требуются
        /// </summary>
        public abstract void RestoreLineEnds();
    }
}
