/*
 * Turns the text of structured payment orders held in m_buffer into a T-SQL script. The script
 * fills two temporary tables: #PP holds one row per "PP|" record, and #PPST holds one row per
 * "PPST|" record. RestoreLineEnds splits run-together text so that each record starts its own
 * line. SqlScriptInsert relies on that, because it reads the buffer one line at a time.
 * SqlScriptCreate declares the tables, and their column order must match the insert statements and
 * the field order in the records.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace LanvoNo.SmartBudget.Classes
{
    /// <summary>
    /// Парсер платежных поручений.
    /// </summary>
    public class MoneyOrderParser : AbstractParser
    {
        #region Конструкторы

        /// <summary>
        /// Создает новый экземпляр класса <see cref="MoneyOrderParser"/>.
        /// </summary>
        /// <param name="fileName">Имя файла для загрузки.</param>
        public MoneyOrderParser(string fileName)
            : base(fileName)
        {
            // Sets the inherited m_nastrCode field to this parser's fixed code. The file name
            // itself is handled by the base constructor.
            m_nastrCode = "PROTOCOLS_EOD_0401002";
        }

        #endregion    

        #region Свойства

        /// <summary>
        /// Возвращает строку SQL скрипта для создания временных 
        /// таблиц платежных поручений и платежных поручений в
        /// тексте структурированного платежного поручения.
        /// </summary>
        public override string SqlScriptCreate
        {
            get
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();

                // The temporary table for order headers. Here link is a sequence number assigned
                // by SqlScriptInsert, not a value taken from the file. The other 47 columns take
                // the fields of a "PP|" record in the order they appear.
                builder.AppendLine("create table #PP (link int, " +
                    "NUM_ZVK varchar(100), " +
                    "DATE_ZVK varchar(100), " +
                    "VID_PL varchar(10), " +
                    "SUM_ZVK decimal(17, 2), " +
                    "INN_PAY varchar(120), " +
                    "KPP_PAY varchar(90), " +
                    "KOD_BP_PAY varchar(50), " +
                    "NAME_BP_PAY varchar(612), " +
                    "NAME_PAY varchar(260), " +
                    "NUM_LS_PAY varchar(110), " +
                    "KOD_TOFK_PAY varchar(40), " +
                    "INN_OK_PAY varchar(120), " +
                    "NM_OK_PAY varchar(220), " +
                    "RS_PAY varchar(200), " +
                    "BIK_PAY varchar(90), " +
                    "BANK_PAY varchar(100), " +
                    "FILIAL_PAY varchar(100), " +
                    "KS_PAY varchar(100), " +
                    "INN_RCP varchar(120), " +
                    "KPP_RCP varchar(90), " +
                    "NAME_RCP varchar(260), " +
                    "INN_OK_RCP varchar(120), " +
                    "NM_OK_RCP varchar(220), " +
                    "RS_RCP varchar(100), " +
                    "LS_RCP varchar(110), " +
                    "BIK_RCP varchar(90), " +
                    "BANK_RCP varchar(100), " +
                    "FILIAL_RCP varchar(100), " +
                    "KS_RCP varchar(100), " +
                    "TIME_PAY varchar(100), " +
                    "ORDER_PAY varchar(10), " +
                    "PURPOSE varchar(800), " +
                    "PRINT_KPP varchar(10), " +
                    "CHECK_SER varchar(30), " +
                    "CHECK_NOM varchar(15), " +
                    "CHECK_DATE varchar(15), " +
                    "DOL_DOV varchar(50), " +
                    "NAME_DOV varchar(50), " +
                    "NAME_DOC varchar(255), " +
                    "NOM_DOC varchar(20), " +
                    "ORG_DOC varchar(255), " +
                    "DATE_DOC varchar(15), " +
                    "NAME_RUK varchar(50), " +
                    "NAME_BUH varchar(50), " +
                    "COMM varchar(512), " +
                    "DOL_ISP varchar(50), " +
                    "NAME_ISP varchar(50))");

                // The temporary table for order lines. Here link_up holds the link of the #PP row
                // that the line belongs to. The 10 columns from GLAVA onward take the fields of a
                // "PPST|" record in order.
                builder.AppendLine("create table #PPST (link int, " +
                    "link_up int, " +
                    "GLAVA varchar(30), " +
                    "RAZDEL varchar(40), " +
                    "STATIA varchar(70), " +
                    "VID varchar(30), " +
                    "E_KLASS varchar(30), " +
                    "KKIVNF varchar(50), " +
                    "KKIVF varchar(50), " +
                    "ADD_KLASS varchar(50), " +
                    "KOD_FIN varchar(10),  " + 
                    "SUM_STR decimal(17, 2))");
                
                return builder.ToString();
            }
        }

        /// <summary>
        /// Возвращает строку SQL скрипта для наполнения временных таблиц 
        /// платежных поручений и платежных поручений в с форматом платежных
        /// поручений в тексте структурированного платежного поручения.
        /// </summary>
        public override string SqlScriptInsert
        {
            get
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();

                // Scans the buffer line by line. Lines that start with neither prefix, including
                // blank lines, produce no output.
                using (StringReader reader = new StringReader(m_buffer))
                {
                    // These are running 1-based numbers for the generated rows. lastPPST counts
                    // across the whole buffer and does not restart for each order.
                    int lastPP = 0;
                    int lastPPST = 0;

                    string line = reader.ReadLine();

                    while (line != null)
                    {
                        line = line.Trim();

                        // Удаляем символ, следующий за последним разделителем '|', при его наличии.
                        if (line.Length == line.LastIndexOf("|") + 2)
                        {
                            // Example: "PP|A|B|;" has its last '|' at index 6 and a length of 8,
                            // so it becomes "PP|A|B|". A line that ends in '|' or has two or more
                            // characters after it is left as is.
                            line = line.Substring(0, line.LastIndexOf("|") + 1);
                        }

                        string[] values;

                        // A "PPST|" line never matches here, because its third character is 'S'
                        // rather than '|'.
                        if (line.StartsWith("PP|"))
                        {
                            lastPP++;

                            line = line.Substring("PP|".Length);
                            // Drops the last character, expecting it to be the closing '|', so
                            // that Split yields no empty trailing field.
                            line = line.Remove(line.Length - 1, 1);
                            values = line.Split('|');

                            // The insert header is written only for the listed m_minFinVersion
                            // values. The field values below are appended regardless of the
                            // version.
                            switch (m_minFinVersion)
                            {
                                case (1):
                                case (2):
                                case (6):
                                case (7):
                                case (8):
                                case (12):
                                    // Uses "insert ... select" with literal values so that each
                                    // record becomes one statement on its own line. The current
                                    // lastPP is written as link.
                                    builder.AppendFormat(
                                        "insert #PP (link," +
                                            "NUM_ZVK," +
                                            "DATE_ZVK," +
                                            "VID_PL," +
                                            "SUM_ZVK," +
                                            "INN_PAY," +
                                            "KPP_PAY," +
                                            "KOD_BP_PAY," +
                                            "NAME_BP_PAY," +
                                            "NAME_PAY," +
                                            "NUM_LS_PAY," +
                                            "KOD_TOFK_PAY," +
                                            "INN_OK_PAY," +
                                            "NM_OK_PAY," +
                                            "RS_PAY," +
                                            "BIK_PAY," +
                                            "BANK_PAY," +
                                            "FILIAL_PAY," +
                                            "KS_PAY," +
                                            "INN_RCP," +
                                            "KPP_RCP," +
                                            "NAME_RCP," +
                                            "INN_OK_RCP," +
                                            "NM_OK_RCP," +
                                            "RS_RCP," +
                                            "LS_RCP," +
                                            "BIK_RCP," +
                                            "BANK_RCP," +
                                            "FILIAL_RCP," +
                                            "KS_RCP," +
                                            "TIME_PAY," +
                                            "ORDER_PAY," +
                                            "PURPOSE," +
                                            "PRINT_KPP," +
                                            "CHECK_SER," +
                                            "CHECK_NOM," +
                                            "CHECK_DATE," +
                                            "DOL_DOV," +
                                            "NAME_DOV," +
                                            "NAME_DOC," +
                                            "NOM_DOC," +
                                            "ORG_DOC," +
                                            "DATE_DOC," +
                                            "NAME_RUK," +
                                            "NAME_BUH," +
                                            "COMM," +
                                            "DOL_ISP," +
                                            "NAME_ISP) " + 
                                            "select {0}", lastPP);

                                    break;
                            }

                            foreach (string s in values)
                            {
                                string v = s.Trim();
                                // A blank field becomes SQL null. Any other value becomes a string
                                // literal with its quotes doubled, so O'Neil is written as
                                // 'O''Neil'. Numeric columns such as SUM_ZVK therefore receive
                                // quoted text, which the server has to convert.
                                v = string.IsNullOrEmpty(v) ? "null" : string.Format("{0}{1}{0}", "'", v.Replace("'", "''"));

                                builder.AppendFormat(", {0}", v);
                            }
                            builder.AppendLine();
                        }

                        // This test runs on the current line variable. For a PP line, that
                        // variable has already lost its prefix and last character.
                        if (line.StartsWith("PPST|"))
                        {
                            lastPPST++;

                            line = line.Substring("PPST|".Length);
                            line = line.Remove(line.Length - 1, 1);
                            values = line.Split('|');

                            switch (m_minFinVersion)
                            {
                                case (1): case (2): case (6): case (7): case (8):
                                case (12):
                                    // link_up ties the line to the most recent PP record. For the
                                    // sequence PP, PPST, PPST, PP, PPST this gives (link, link_up)
                                    // pairs of (1,1), (2,1) and (3,2). A PPST that comes before
                                    // any PP gets link_up 0.
                                    builder.AppendFormat("insert #PPST (link,link_up,GLAVA,RAZDEL,STATIA,VID,E_KLASS,KKIVNF,KKIVF,ADD_KLASS,KOD_FIN,SUM_STR) " +
                                            "select {0}, {1}", lastPPST, lastPP);
                                    break;
                            }

                            foreach (string s in values)
                            {
                                string v = s.Trim();
                                v = string.IsNullOrEmpty(v) ? "null" : string.Format("{0}{1}{0}", "'", v.Replace("'", "''"));

                                builder.AppendFormat(", {0}", v);
                            }
                            builder.AppendLine();                        
                        }

                        // Reading the next line only at the end of the loop means null ends the
                        // loop cleanly, even when the buffer is empty.
                        line = reader.ReadLine();
                    }
                }

                // The result is one statement per line, in the order of the records in the buffer.
                return builder.ToString();
            }
        }

        #endregion

        #region Переопределяемые методы

        /// <summary>
        /// Восстанавливает разделители строк в структурированном платежном поручении.
        /// </summary>
        public override void RestoreLineEnds()
        {
            // Runs only when no "PP|" record already starts a line. It then puts "\r\n" before
            // every occurrence. For example, "PP|a|PPST|b|" becomes "\r\nPP|a|PPST|b|". The
            // leading blank line this creates is ignored by SqlScriptInsert. A buffer in which
            // some records are already split is left unchanged.
            if (!m_buffer.Contains("\nPP|")) m_buffer = m_buffer.Replace("PP|", "\r\nPP|");
            // Checked separately from the PP case, so a buffer can have its PP records split
            // already and still get its PPST records split here. Continuing the example, the
            // result is "\r\nPP|a|\r\nPPST|b|".
            if (!m_buffer.Contains("\nPPST|")) m_buffer = m_buffer.Replace("PPST|", "\r\nPPST|");
        }

        #endregion
    }
}
