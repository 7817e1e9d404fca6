using System;

namespace LanvoNo.SmartBudget.WelraLor
{
    /// <summary>
    /// Класс - конвертер даты и времени
    /// </summary>
    public class DateTimeConverter
    {
        /// <summary>
        /// Формат даты
        /// </summary>
        public enum SmartDateFormat
        {
            YMD = 0,
            DMY = 1,
            DMYP = 2,
            YMDP = 3
        }

        /// <summary>
        /// Преобразует строку с датой из формата YYYYMMDD в формат .NET
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static DateTime ConvertDT(string s)
        {
            // Expects at least eight digits as yyyyMMdd, e.g. "20050105" gives 5 January 2005.
            // Characters after the eighth are ignored. A shorter string, non-digits or an
            // impossible date throw.
            int year    = Convert.ToInt32(s.Substring(0, 4));
            int month   = Convert.ToInt32(s.Substring(4, 2));
            int day     = Convert.ToInt32(s.Substring(6, 2));

            return new DateTime(year, month, day);
        }

        /// <summary>
        /// Преобразует объект DateTime в строку в формате yyyyMMdd
        /// </summary>
        /// <param name="dt">Объект для формата</param>
        /// <returns></returns>
        public static string ConvertToDBDate(DateTime dt)
        {
            return dt.ToString("yyyyMMdd");
        }

        /// <summary>
        /// Преобразует дату в строку формата YMD
        /// </summary>
        /// <param name="date">Дата для преобразования</param>
        /// <param name="dateFormat">Входной формат даты</param>
        /// <returns></returns>
        public static string ConvertToYMD(string date, SmartDateFormat dateFormat)
        {
            // YMD input is returned unchanged and unchecked.
            if (dateFormat == SmartDateFormat.YMD)
                return date;

            if (dateFormat == SmartDateFormat.DMY)
            {
                //  05012005
                if (date.Length != 8)
                    return "";

                // Only the length is checked: "05012005" becomes "20050105".
                string day = date.Substring(0, 2);
                string month = date.Substring(2, 2);
                string year = date.Substring(4, 4);

                return string.Format("{0}{1}{2}", year, month, day);
            }
            
            if (dateFormat == SmartDateFormat.DMYP)
            {
                //  05.01.2005
                if (date.Length != 10
                    || date.IndexOf('.') != 2
                    || date.LastIndexOf('.') != 5)
                
                    return "";

                // "05.01.2005" becomes "20050105".
                string day = date.Substring(0, 2);
                string month = date.Substring(3, 2);
                string year = date.Substring(6, 4);

                return string.Format("{0}{1}{2}", year, month, day);
            }

            if (dateFormat == SmartDateFormat.YMDP)
            {
                //  2005.01.05
                if (date.Length != 10
                    || date.IndexOf('.') != 4
                    || date.LastIndexOf('.') != 7)
                    return "";

                // "2005.01.05" becomes "20050105".
                return date.Replace(".", "");
            }

            // An unknown format gives an empty string, the same as invalid input.
            return "";
        }
    }
}
