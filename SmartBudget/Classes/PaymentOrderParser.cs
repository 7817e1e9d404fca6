/*
 * Turns a pipe-delimited payment order export held in m_buffer into T-SQL that fills two temporary
 * tables. #PP gets one row per PP record, and #PPST gets one row per PPST record, whose link_up
 * points at the link of the nearest preceding PP row. RestoreLineEnds splits the buffer so every
 * record starts on its own line, SqlScriptCreate supplies the table definitions, and
 * SqlScriptInsert emits the insert statements. The column list for each record is picked by
 * m_minFinVersion, so the field order in the file must match that version's list.
 */
namespace LanvoNo.SmartBudget.Classes
{
    public class PaymentOrderParser : AbstractParser
    {
        public PaymentOrderParser( string fileName ) : base( fileName )
        {
            // Stored in the base-class field m_nastrCode; nothing in this class reads it again.
            m_nastrCode = "PROTOCOLS_EOD_0510033_OUT";
        }

        /// <summary>
        /// Both tables are session temporary tables (#), and #PPST.link_up holds the #PP.link of
        /// its parent order as filled by SqlScriptInsert.
        /// </summary>
        public override string SqlScriptCreate
        {
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendLine( "create table #PP (link int, NUM_PP varchar(100), DATE_PP varchar(100), VID_PL varchar(10), SUM_PP decimal(17, 2), INN_PAY varchar(120), KPP_PAY varchar(90), KOD_BP_PAY varchar(50), NAME_BP_PAY varchar(612), NAME_PAY varchar(260), NUM_LS_PAY varchar(110), KOD_TOFK_PAY varchar(40), INN_OK_PAY varchar(120), NM_OK_PAY varchar(220), RS_PAY varchar(200), BIK_PAY varchar(90), BANK_PAY varchar(100), FILIAL_PAY varchar(100), KS_PAY varchar(100), INN_RCP varchar(120), KPP_RCP varchar(90), NAME_RCP varchar(260), INN_OK_RCP varchar(120), NM_OK_RCP varchar(220), RS_RCP varchar(100), LS_RCP varchar(110), BIK_RCP varchar(90), BANK_RCP varchar(100), FILIAL_RCP varchar(100), KS_RCP varchar(100), TIME_PAY varchar(100), ORDER_PAY varchar(10), PURPOSE varchar(800), PRINT_KPP varchar(10), PAYSTATUS varchar(20), KBKD varchar(100), PAYOKATO varchar(110), OSNPLAT varchar(20), NAL_PER varchar(100), N_DOK varchar(100), D_DOK varchar(100), TYPE_PL varchar(20), NAME_BUDG varchar(255))" );
                sb.AppendLine( "create table #PPST (link int, link_up int, GLAVA varchar(30), RAZDEL varchar(40), STATIA varchar(70), VID varchar(30), KOD_FP varchar(30), E_KLASS varchar(30), KKIVNF varchar(50), KKIVF varchar(50), KDOH varchar(50), ADD_KLASS varchar(50), KOD_FIN varchar(10), NUM_BO varchar(50), MON_FIN varchar(20), SUM_STR decimal(17, 2), FOND_P varchar(100), REZERV varchar(100))" );
                return sb.ToString();
            }
        }

        public override string SqlScriptInsert
        {
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // Running counters: ppLink is the link of the last PP row written and ppstLink
                // that of the last PPST row, and their values go into the link columns.
                int ppLink = 0;
                int ppstLink = 0;

                using (var reader = new System.IO.StringReader(m_buffer))
                {
                    string line = reader.ReadLine();

                    while (line != null)
                    {
                        // Учтем тот случай, когда XML файл сгенерирован в windows редакторе.
                        // Например Notepad, который корректно не отображает файлы с символами \n Unix формата.
                        line = line.Trim();
                        // A line that does not end with a pipe is treated as a record broken
                        // across lines, so the next line is appended and the loop restarts on the
                        // joined text. At end of input s is null, line stays unchanged and the
                        // incomplete record is processed as is.
                        if (!line.EndsWith("|"))
                        {
                            string s = reader.ReadLine();

                            line += s;
                            if (s != null)
                                continue;
                        }

                        // When exactly one character follows the last pipe, it is cut off: for
                        // "A|B|x" the last pipe is at 3 and the length 5 equals 3 + 2, giving
                        // "A|B|".
                        if (line.Length == line.LastIndexOf("|") + 2) // если последний символ '\r' (Notepad), то удалим его
                            line = line.Substring(0, line.LastIndexOf("|") + 1);

                        // Lines that are neither PP nor PPST leave sql null, and AppendLine(null)
                        // then writes only a line break.
                        string sql = null;
                        if (line.StartsWith("PP|"))
                        {
                            // Incremented before use, so the first order gets link 1, and later
                            // PPST rows refer to it until the next PP line.
                            ppLink++;
                            line = line.Substring("PP|".Length);
                            // Drops the trailing pipe so that Split gives one element per field:
                            // "PP|12|01.01.2010||" becomes "12|01.01.2010|", which splits into
                            // "12", "01.01.2010" and "".
                            line = line.Remove(line.Length - 1, 1);
                            string[] s = line.Split('|');
                            switch (m_minFinVersion)
                            {
                                case 1:
                                case 2:
                                case 6:
                                case 8:
                                    sql = string.Format("insert #PP (link, NUM_PP, DATE_PP, VID_PL, SUM_PP, INN_PAY, KPP_PAY, KOD_BP_PAY, NAME_BP_PAY, NAME_PAY, NUM_LS_PAY, KOD_TOFK_PAY, INN_OK_PAY, NM_OK_PAY, RS_PAY, BIK_PAY, BANK_PAY, FILIAL_PAY, KS_PAY, INN_RCP, KPP_RCP, NAME_RCP, INN_OK_RCP, NM_OK_RCP, RS_RCP, LS_RCP, BIK_RCP, BANK_RCP, FILIAL_RCP, KS_RCP, TIME_PAY, ORDER_PAY, PURPOSE, PRINT_KPP, PAYSTATUS, KBKD, PAYOKATO, OSNPLAT, NAL_PER, N_DOK,D_DOK, TYPE_PL) select {0}", ppLink);
                                    break;

                                case 12:
                                    sql = string.Format("insert #PP (link, NUM_PP, DATE_PP, VID_PL, SUM_PP, INN_PAY, KPP_PAY, KOD_BP_PAY, NAME_BP_PAY, NAME_PAY, NUM_LS_PAY, KOD_TOFK_PAY, INN_OK_PAY, NM_OK_PAY, RS_PAY, BIK_PAY, BANK_PAY, FILIAL_PAY, KS_PAY, INN_RCP, KPP_RCP, NAME_RCP, INN_OK_RCP, NM_OK_RCP, RS_RCP, LS_RCP, BIK_RCP, BANK_RCP, FILIAL_RCP, KS_RCP, TIME_PAY, ORDER_PAY, PURPOSE, PRINT_KPP, PAYSTATUS, KBKD, PAYOKATO, OSNPLAT, NAL_PER, N_DOK,D_DOK, TYPE_PL, NAME_BUDG) select {0}", ppLink);
                                    break;

                                // Коды МФ версии 2003 года
                                case 7:
                                    break;
                            }

                            // Values are appended by position after the link, with blank fields as
                            // null and other fields trimmed and quoted with inner single quotes
                            // doubled. The example above ends as select 1, '12', '01.01.2010',
                            // null, and the field count must equal the listed columns after link,
                            // or the insert fails.
                            for (int i = 0; i < s.Length; i++)
                                sql += string.Format(", {0}", s[i].Trim() == "" ? "null" : string.Format("'{0}'", s[i].Trim().Replace("'", "''")));
                        }

                        if (line.StartsWith("PPST|"))
                        {
                            // Each item row gets its own sequential link and takes ppLink as
                            // link_up, so items belong to the order that precedes them in the
                            // file.
                            ppstLink++;
                            line = line.Substring("PPST|".Length);
                            line = line.Remove(line.Length - 1, 1);
                            string[] s = line.Split('|');
                            // Versions differ in the classification columns: KOD_FP appears in 1,
                            // 6 and 8; KKIVNF, KKIVF and KDOH appear only in 8 and 12; ADD_KLASS,
                            // KOD_FIN and REZERV appear only in 12, which has no FOND_P.
                            switch (m_minFinVersion)
                            {
                                // Коды МФ версии 2008 года
                                case 1:
                                    sql = string.Format(" insert #PPST (link, link_up, GLAVA, RAZDEL, STATIA, VID, KOD_FP, E_KLASS, NUM_BO, MON_FIN, SUM_STR, FOND_P) select {0}, {1}", ppstLink, ppLink);
                                    break;

                                case 2:
                                    sql = string.Format(" insert #PPST (link, link_up, GLAVA, RAZDEL, STATIA, VID, E_KLASS, NUM_BO, MON_FIN, SUM_STR, FOND_P) select {0}, {1}", ppstLink, ppLink);
                                    break;

                                case 6:
                                    sql = string.Format(" insert #PPST (link, link_up, GLAVA, RAZDEL, STATIA, VID, KOD_FP, E_KLASS, NUM_BO, MON_FIN, SUM_STR, FOND_P) select {0}, {1}", ppstLink, ppLink);
                                    break;

                                // Коды МФ версии 2010 года
                                case 8:
                                    sql = string.Format(" insert #PPST (link, link_up, GLAVA, RAZDEL, STATIA, VID, KOD_FP, E_KLASS, KKIVNF, KKIVF, KDOH, NUM_BO, MON_FIN, SUM_STR, FOND_P) select {0}, {1}", ppstLink, ppLink);
                                    break;

                                case 12:
                                    sql = string.Format(" insert #PPST (link, link_up, GLAVA, RAZDEL, STATIA, VID, E_KLASS, KKIVNF, KKIVF, KDOH, ADD_KLASS, KOD_FIN, NUM_BO, MON_FIN, SUM_STR, REZERV) select {0}, {1}", ppstLink, ppLink);
                                    break;

                                // Коды МФ версии 2003 года
                                case 7:
                                    break;
                            }

                            for (int i = 0; i < s.Length; i++)
                                sql += string.Format(", {0}", s[i].Trim() == "" ? "null" : string.Format("'{0}'", s[i].Trim().Replace("'", "''")));
                        }

                        sb.AppendLine(sql);

                        line = reader.ReadLine();
                    }

                    // When no item rows are found, including an empty buffer, an error is logged
                    // and null is returned instead of a script.
                    if (ppstLink == 0)
                    {
                        LanvoNo.SmartBudget.KSBase.ClientLogger.Error("Ошибка в файле: отсутствуют строки в документах.");
                        return null;
                    }
                }

                // Runs once after all inserts, so for versions 8 and 12 every amount is divided by
                // 100: a SUM_STR of 12345 ends up as 123.45.
                switch (m_minFinVersion)
                {
                    case 8:
                    case 12:
                        sb.AppendLine("update #PP set SUM_PP = SUM_PP / 100 update #PPST set SUM_STR = SUM_STR / 100");
                        break;
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Вставка перевода на новую строку, если это требуется для парсера
        /// </summary>
        public override void RestoreLineEnds()
        {
            // Each check is independent: if no PP record already follows a line feed, CRLF is put
            // before every "PP|", and likewise for "PPST|". Since "PPST|" does not contain "PP|",
            // the first replacement leaves PPST markers alone.
            if (!m_buffer.Contains("\nPP|"))
                m_buffer = m_buffer.Replace("PP|", "\r\nPP|");
            if (!m_buffer.Contains("\nPPST|"))
                m_buffer = m_buffer.Replace("PPST|", "\r\nPPST|");
        }
    }
}
