using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace KSService.Lib
{
    /// <summary>
    /// Общие функции отчетов: макросы и условия в имени шаблона, даты и суммы прописью для печатных форм.
    /// </summary>
    public static class Comm
    {
        #region Макросы и условия шаблона

        /// <summary>
        /// Three alternatives, one capture group each: "[m.Name]", "&amp;m.Name" (a trailing dot is
        /// consumed), and bare "m.Name" at a word start. replParam takes whichever group matched.
        /// </summary>
        private static readonly Regex m_paramRegex = new Regex(@"\[m\.(\w+)\]|&m\.(\w+)\.?|\bm\.(\w+)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Подставляет в текст значения настроек отчета: [m.Имя], &amp;m.Имя. и m.Имя заменяются значением строки
        /// таблицы настроек (столбцы Nastr и Value, иначе первый и второй). Неизвестные имена остаются как есть.
        /// </summary>
        /// <param name="text">Текст с макросами (имя шаблона)</param>
        /// <param name="nastr">Таблица настроек отчета</param>
        public static string replParam(string text, DataTable nastr)
        {
            if (String.IsNullOrEmpty(text) || nastr == null || nastr.Columns.Count < 2)
                return text;

            // Falls back to the first and second columns when the named ones are absent. The guard
            // above ensures at least two columns exist.
            int nameColumn = nastr.Columns.Contains("Nastr") ? nastr.Columns.IndexOf("Nastr") : 0;
            int valueColumn = nastr.Columns.Contains("Value") ? nastr.Columns.IndexOf("Value") : 1;
            // Keys ignore case, so "[m.Date]" and "[M.DATE]" resolve alike. A name repeated in
            // several rows keeps the value of its last row.
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow row in nastr.Rows)
            {
                // Rows with a null or blank name are skipped. A null value is substituted as empty
                // text.
                if (row[nameColumn] == DBNull.Value)
                    continue;
                string name = row[nameColumn].ToString().Trim();
                if (name != "")
                    values[name] = row[valueColumn] == DBNull.Value ? "" : row[valueColumn].ToString();
            }

            return m_paramRegex.Replace(text, delegate(Match m)
            {
                string name = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
                string value;
                // An unknown name leaves the whole match, including brackets and dots, unchanged.
                return values.TryGetValue(name, out value) ? value : m.Value;
            });
        }

        /// <summary>
        /// Рекурсивно вычисляет условия ЕСЛИ(условие;да;нет) и IIF(условие,да,нет) в тексте.
        /// Ветви возвращаются как записаны (с кавычками или скобками), вложенные условия вычисляются.
        /// Условие: сравнения = == &lt;&gt; != # &gt; &lt; &gt;= &lt;=, связки И/AND/.AND./&amp;&amp;, ИЛИ/OR/.OR./||, НЕ/NOT/!,
        /// числа сравниваются как числа, остальное - как строки без учета регистра.
        /// </summary>
        /// <param name="text">Выражение</param>
        /// <param name="separator">Разделитель аргументов условия</param>
        public static string rekEsli(string text, char separator)
        {
            if (String.IsNullOrEmpty(text))
                return text;

            string result = text;
            int from = 0;
            int nameLength;
            int start;
            // from moves past each inserted value, so text produced by a branch is not scanned
            // again at this level. Nested conditions inside the chosen branch were already
            // resolved by the recursive call below.
            while ((start = FindCondition(result, from, out nameLength)) >= 0)
            {
                // FindCondition only returns a position whose name is followed by "(", possibly
                // after spaces, so open is that bracket.
                int open = result.IndexOf('(', start + nameLength);
                int close = FindClosing(result, open);
                // An unbalanced condition stops evaluation and leaves the rest of the text as it
                // is.
                if (close < 0)
                    break;

                List<string> args = SplitTopLevel(result.Substring(open + 1, close - open - 1), separator);
                string value;
                // SplitTopLevel always returns at least one part, so a single argument is the
                // result. The condition itself is passed through rekEsli first, so conditions
                // nested in it are resolved. A missing else branch gives empty text: ЕСЛИ(1=2;'x')
                // yields "".
                if (args.Count < 2)
                    value = args.Count == 1 ? args[0] : "";
                else if (IsTrue(rekEsli(args[0], separator)))
                    value = args[1];
                else
                    value = args.Count > 2 ? args[2] : "";

                value = rekEsli(value.Trim(), separator);
                // Example: "A ЕСЛИ(1>0;B;C) D" becomes "A B D". Branch quotes are kept, so
                // IIF(1,'x','y') gives 'x'.
                result = result.Substring(0, start) + value + result.Substring(close + 1);
                from = start + value.Length;
            }
            return result;
        }

        private static readonly string[] m_conditionNames = { "ЕСЛИ", "IIF" };

        // Кавычки ('', "" и, если brackets, []): true, если символ c внутри них или открывает их; quote - закрывающий символ открытых
        private static bool Quoted(char c, ref char quote, bool brackets)
        {
            // Inside quotes only the matching closer ends the span, so separators, brackets and
            // operators in quotes are ignored by every scanner. "[" opens a span only when
            // brackets is true.
            if (quote != '\0')
            {
                if (c == quote)
                    quote = '\0';
                return true;
            }
            if (c == '\'' || c == '"' || (brackets && c == '['))
            {
                quote = c == '[' ? ']' : c;
                return true;
            }
            return false;
        }

        // Позиция имени условия (вне кавычек, целым словом, за ним "(")
        private static int FindCondition(string text, int from, out int nameLength)
        {
            char quote = '\0';
            // The scan always starts at 0 so that quote state before from is tracked. Positions
            // before from are only skipped.
            for (int i = 0; i < text.Length; i++)
            {
                if (Quoted(text[i], ref quote, false))
                    continue;
                // A name preceded by a letter, digit, "_" or "." belongs to another identifier and
                // is not matched, e.g. "XIIF(" or "m.ЕСЛИ(".
                if (i < from || (i > 0 && (Char.IsLetterOrDigit(text[i - 1]) || text[i - 1] == '_' || text[i - 1] == '.')))
                    continue;
                foreach (string name in m_conditionNames)
                {
                    // Names are matched as a case-insensitive prefix. Spaces between the name and
                    // "(" are allowed.
                    if (String.Compare(text, i, name, 0, name.Length, StringComparison.OrdinalIgnoreCase) != 0)
                        continue;
                    int j = i + name.Length;
                    while (j < text.Length && Char.IsWhiteSpace(text[j]))
                        j++;
                    if (j < text.Length && text[j] == '(')
                    {
                        nameLength = name.Length;
                        return i;
                    }
                }
            }
            nameLength = 0;
            return -1;
        }

        // Закрывающая скобка для открывающей в позиции open (с учетом кавычек и [])
        private static int FindClosing(string text, int open)
        {
            if (open < 0)
                return -1;
            // Depth counts from the bracket at open itself, so the first ")" that returns it to
            // zero is the match. Returns -1 when open is -1 or the text is unbalanced.
            int depth = 0;
            char quote = '\0';
            for (int i = open; i < text.Length; i++)
            {
                char c = text[i];
                if (Quoted(c, ref quote, true))
                    continue;
                if (c == '(')
                    depth++;
                else if (c == ')' && --depth == 0)
                    return i;
            }
            return -1;
        }

        // Делит текст по разделителю верхнего уровня (вне скобок и кавычек)
        private static List<string> SplitTopLevel(string text, char separator)
        {
            List<string> parts = new List<string>();
            int depth = 0;
            char quote = '\0';
            int begin = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (Quoted(c, ref quote, true))
                    continue;
                if (c == '(')
                    depth++;
                else if (c == ')')
                    depth--;
                else if (depth == 0 && (c == separator || (separator == ',' && c == ';')))
                {
                    parts.Add(text.Substring(begin, i - begin));
                    begin = i + 1;
                }
            }
            // The last part is always added: empty text gives one empty part, and "a;" gives "a"
            // and "".
            parts.Add(text.Substring(begin));
            return parts;
        }

        // Первое вхождение одной из лексем на верхнем уровне (вне скобок и кавычек)
        private static int FindTopLevel(string text, string[] tokens, out int tokenLength)
        {
            int depth = 0;
            char quote = '\0';
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (Quoted(c, ref quote, true))
                    continue;
                if (c == '(')
                    depth++;
                else if (c == ')')
                    depth--;
                if (depth != 0)
                    continue;
                // Tokens are tried in array order at each position, so longer operators listed
                // first win: ">=" before ">", "<>" before "<", "==" before "=".
                foreach (string token in tokens)
                {
                    if (String.Compare(text, i, token, 0, token.Length, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        tokenLength = token.Length;
                        return i;
                    }
                }
            }
            tokenLength = 0;
            return -1;
        }

        /// <summary>
        /// The spaced word forms need surrounding spaces, so "OR" or "И" inside a word such as
        /// "ORDER" does not split the condition.
        /// </summary>
        private static readonly string[] m_orTokens = { ".OR.", " OR ", " ИЛИ ", "||" };
        private static readonly string[] m_andTokens = { ".AND.", " AND ", " И ", "&&" };
        private static readonly string[] m_compareTokens = { ">=", "<=", "<>", "!=", "==", "=", ">", "<", "#" };

        // Значение условия
        private static bool IsTrue(string condition)
        {
            string cond = condition.Trim();
            // Outer brackets are stripped only when the first "(" closes at the very end, so
            // "(a)=(b)" stays whole.
            while (cond.StartsWith("(") && FindClosing(cond, 0) == cond.Length - 1)
                cond = cond.Substring(1, cond.Length - 2).Trim();

            int length;
            // OR is split before AND, which gives AND higher precedence: "a OR b AND c" is a OR (b
            // AND c). Both sides are always evaluated.
            int pos = FindTopLevel(cond, m_orTokens, out length);
            if (pos >= 0)
                return IsTrue(cond.Substring(0, pos)) | IsTrue(cond.Substring(pos + length));
            pos = FindTopLevel(cond, m_andTokens, out length);
            if (pos >= 0)
                return IsTrue(cond.Substring(0, pos)) & IsTrue(cond.Substring(pos + length));

            string upper = cond.ToUpperInvariant();
            if (upper.StartsWith(".NOT."))
                return !IsTrue(cond.Substring(5));
            // The keyword contains no space, so the first space is the one after it.
            if (upper.StartsWith("NOT ") || upper.StartsWith("НЕ "))
                return !IsTrue(cond.Substring(cond.IndexOf(' ')));
            // A leading "!=" is a comparison with an empty left operand, not negation.
            if (cond.StartsWith("!") && !cond.StartsWith("!="))
                return !IsTrue(cond.Substring(1));

            // Comparisons are tried only after logical operators and NOT, so they bind tightest.
            // Operands are unquoted before comparing.
            pos = FindTopLevel(cond, m_compareTokens, out length);
            if (pos >= 0)
            {
                string op = cond.Substring(pos, length);
                int compare = CompareValues(Unquote(cond.Substring(0, pos)), Unquote(cond.Substring(pos + length)));
                switch (op)
                {
                    case ">=": return compare >= 0;
                    case "<=": return compare <= 0;
                    case ">": return compare > 0;
                    case "<": return compare < 0;
                    case "<>":
                    case "!=":
                    case "#": return compare != 0;
                    default: return compare == 0;
                }
            }

            // A bare value that parses as a number is true unless it is zero. Otherwise only the
            // listed words are true, ignoring case. Empty text and "ВЫКЛ." are false.
            string value = Unquote(cond).ToUpperInvariant();
            decimal number;
            if (TryParseNumber(value, out number))
                return number != 0;
            return value == ".T." || value == "T" || value == "TRUE" || value == "ДА" || value == "ВКЛ.";
        }

        private static string Unquote(string value)
        {
            string v = value.Trim();
            // Strips one pair of matching quotes or square brackets. Mismatched ends such as 'a"
            // are kept.
            if (v.Length >= 2 && ((v[0] == '\'' && v[v.Length - 1] == '\'') || (v[0] == '"' && v[v.Length - 1] == '"') || (v[0] == '[' && v[v.Length - 1] == ']')))
                v = v.Substring(1, v.Length - 2);
            return v.Trim();
        }

        private static bool TryParseNumber(string value, out decimal number)
        {
            // A comma is read as the decimal point whatever the culture, so "1,5" and "1.5" both
            // give 1.5.
            return Decimal.TryParse(value.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out number);
        }

        private static int CompareValues(string left, string right)
        {
            decimal l, r;
            // The comparison is numeric only when both sides parse. Otherwise it is text ignoring
            // case, where "10" sorts before "9a".
            if (TryParseNumber(left, out l) && TryParseNumber(right, out r))
                return l.CompareTo(r);
            return String.Compare(left, right, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Замена всех вхождений подстроки без учета регистра ("Table1" -> "data1")
        /// </summary>
        public static string replaceCsIS(string text, string oldValue, string newValue)
        {
            if (String.IsNullOrEmpty(text) || String.IsNullOrEmpty(oldValue))
                return text;

            StringBuilder sb = new StringBuilder();
            int pos = 0;
            int index;
            // The search resumes after the occurrence in the original text, so a newValue that
            // contains oldValue is not replaced again. An empty oldValue returns the text
            // unchanged.
            while ((index = text.IndexOf(oldValue, pos, StringComparison.OrdinalIgnoreCase)) >= 0)
            {
                sb.Append(text, pos, index - pos).Append(newValue);
                pos = index + oldValue.Length;
            }
            sb.Append(text, pos, text.Length - pos);
            return sb.ToString();
        }

        #endregion

        #region Дата прописью

        private static readonly string[] m_months =
        {
            "января", "февраля", "марта", "апреля", "мая", "июня",
            "июля", "августа", "сентября", "октября", "ноября", "декабря"
        };

        /// <summary>
        /// Дата для печатной формы: "05.03.24", "05.03.2024", "05 марта 24 г.", "05 марта 2024 г."
        /// </summary>
        /// <param name="date">Дата</param>
        /// <param name="longYear">Год четырьмя цифрами (NASTR_LONG_YEAR)</param>
        /// <param name="monthWord">Месяц словом (NASTR_MONTH_WORD)</param>
        public static string dateprop1(DateTime date, bool longYear, bool monthWord)
        {
            // The short year is the year modulo 100, zero-padded: 2024 gives "24", 2005 gives
            // "05".
            string year = longYear ? date.Year.ToString("0000") : (date.Year % 100).ToString("00");
            if (monthWord)
                return String.Format("{0:00} {1} {2} г.", date.Day, m_months[date.Month - 1], year);
            return String.Format("{0:00}.{1:00}.{2}", date.Day, date.Month, year);
        }

        #endregion

        #region Сумма прописью

        private static readonly string[] m_unitsMale = { "", "один", "два", "три", "четыре", "пять", "шесть", "семь", "восемь", "девять" };
        private static readonly string[] m_unitsFemale = { "", "одна", "две", "три", "четыре", "пять", "шесть", "семь", "восемь", "девять" };
        private static readonly string[] m_teens = { "десять", "одиннадцать", "двенадцать", "тринадцать", "четырнадцать", "пятнадцать", "шестнадцать", "семнадцать", "восемнадцать", "девятнадцать" };
        private static readonly string[] m_tens = { "", "", "двадцать", "тридцать", "сорок", "пятьдесят", "шестьдесят", "семьдесят", "восемьдесят", "девяносто" };
        private static readonly string[] m_hundreds = { "", "сто", "двести", "триста", "четыреста", "пятьсот", "шестьсот", "семьсот", "восемьсот", "девятьсот" };

        // Разряды: формы для 1, 2-4, 5-0 и род
        private static readonly string[][] m_scales =
        {
            new[] { "тысяча", "тысячи", "тысяч" },
            new[] { "миллион", "миллиона", "миллионов" },
            new[] { "миллиард", "миллиарда", "миллиардов" },
            new[] { "триллион", "триллиона", "триллионов" }
        };

        private static readonly string[] m_rubles = { "рубль", "рубля", "рублей" };
        private static readonly string[] m_kopecks = { "копейка", "копейки", "копеек" };

        /// <summary>
        /// Сумма для печатной формы (платежного поручения).
        /// Прописью: "Одна тысяча двести тридцать четыре рубля 56 копеек" (рубли словами, копейки цифрами);
        /// цифрами: "1234-56", у суммы в целых рублях "1234=" (sign), "1234-00" (padKop) или "1234".
        /// </summary>
        /// <param name="sum">Сумма</param>
        /// <param name="inWords">Прописью (иначе цифрами)</param>
        /// <param name="padKop">У суммы в целых рублях писать 00 копеек (NASTR_PAD_KOP)</param>
        /// <param name="sign">У суммы цифрами в целых рублях ставить знак "=" вместо копеек (NASTR_SUM_SIGN)</param>
        public static string summaprop1(double sum, bool inWords, bool padKop, bool sign)
        {
            // Rounded to kopecks half away from zero before the sign is taken: 0.125 becomes 0.13,
            // and -0.001 becomes 0 and is not shown as negative. NaN, infinity or values beyond
            // decimal range make the cast throw OverflowException.
            decimal value = Math.Round((decimal)sum, 2, MidpointRounding.AwayFromZero);
            bool negative = value < 0;
            if (negative)
                value = -value;
            // Works on the magnitude, so kopecks is 0..99: 1234.56 gives 1234 and 56. Rubles above
            // the long range make the cast throw.
            long rubles = (long)Decimal.Truncate(value);
            int kopecks = (int)((value - rubles) * 100);

            if (!inWords)
            {
                string digits = (negative ? "-" : "") + rubles.ToString(CultureInfo.InvariantCulture);
                // 1234.5 gives "1234-50". A whole 1234 gives "1234-00" with padKop, "1234=" with
                // sign, or "1234". padKop wins over sign.
                if (kopecks != 0 || padKop)
                    return String.Format("{0}-{1:00}", digits, kopecks);
                return sign ? digits + "=" : digits;
            }

            StringBuilder sb = new StringBuilder();
            if (negative)
                sb.Append("минус ");
            // Rubles are written in masculine words, with "ноль" for zero. Kopecks always stay in
            // digits.
            sb.Append(rubles == 0 ? "ноль" : NumberInWords(rubles, false));
            sb.Append(' ').Append(Plural(rubles, m_rubles));
            if (kopecks != 0 || padKop)
                sb.AppendFormat(" {0:00} {1}", kopecks, Plural(kopecks, m_kopecks));
            // Only the first letter is capitalised, "минус" included: -5 gives "Минус пять
            // рублей".
            return Char.ToUpper(sb[0]) + sb.ToString(1, sb.Length - 1);
        }

        // Форма слова для числа: 1 рубль, 2 рубля, 5 рублей
        private static string Plural(long number, string[] forms)
        {
            // Last two digits 11-14 always take the third form: 11 рублей, 21 рубль, 22 рубля, 112
            // рублей.
            long n = number % 100;
            if (n >= 11 && n <= 14)
                return forms[2];
            switch (n % 10)
            {
                case 1: return forms[0];
                case 2:
                case 3:
                case 4: return forms[1];
                default: return forms[2];
            }
        }

        // Целое число словами (род единиц - мужской или женский)
        private static string NumberInWords(long number, bool female)
        {
            List<string> words = new List<string>();
            long rest = number;
            // Splits into five groups of three digits, lowest first. This covers ones, thousands,
            // millions, billions and trillions.
            int[] groups = new int[m_scales.Length + 1];
            for (int i = 0; i < groups.Length; i++)
            {
                groups[i] = (int)(rest % 1000);
                rest /= 1000;
            }
            for (int i = groups.Length - 1; i >= 0; i--)
            {
                if (groups[i] == 0)
                    continue;
                // Thousands are feminine ("одна тысяча", "две тысячи"). The other scales are
                // masculine, and the lowest group follows the female argument.
                bool groupFemale = i == 0 ? female : i == 1;
                TriadInWords(groups[i], groupFemale, words);
                // The scale word agrees with the group through Plural: 21000 gives "двадцать одна
                // тысяча", 5000000 gives "пять миллионов".
                if (i > 0)
                    words.Add(Plural(groups[i], m_scales[i - 1]));
            }
            return String.Join(" ", words.ToArray());
        }

        private static void TriadInWords(int triad, bool female, List<string> words)
        {
            if (triad / 100 > 0)
                words.Add(m_hundreds[triad / 100]);
            int tens = triad % 100;
            // 10-19 are single words, so no units word follows. Zero groups never reach this
            // method.
            if (tens >= 10 && tens < 20)
            {
                words.Add(m_teens[tens - 10]);
                return;
            }
            if (tens / 10 > 0)
                words.Add(m_tens[tens / 10]);
            if (tens % 10 > 0)
                words.Add((female ? m_unitsFemale : m_unitsMale)[tens % 10]);
        }

        #endregion
    }
}
