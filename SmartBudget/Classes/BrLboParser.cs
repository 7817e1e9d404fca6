/*
 * Turns a pipe-delimited text file into a SQL batch that loads its records into temporary tables.
 * SqlScriptCreate builds the table definitions plus a one-row #eod_doc_type flag taken from the
 * file extension. SqlScriptInsert re-splits the buffered text into records, skips FROM and TO
 * lines and emits one insert per RL, RLO or RLST record. RLO and RLST rows carry the link of the
 * latest RL row as link_up, so the three tables form a parent-child set. The header line picks one
 * of two column layouts, kept in m_minFinVersion.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;

using KSCommon.Services;

using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.KSCommon;

namespace LanvoNo.SmartBudget.Classes
{
    class BrLboParser : AbstractParser
    {
        /// <summary>
        /// The statements are appended with no separators, so the result is one batch that creates
        /// #RL, #RLO, #RLST and #eod_doc_type in that order.
        /// </summary>
        public override string SqlScriptCreate
        {
            get
            {
                StringBuilder query = new StringBuilder();
                query.Append("create table #RL (link int, PERIOD varchar(1), TYPE_RL varchar(1), VID_RL varchar(1), NUMBER varchar(15), DATE varchar(10), DATE_EXEC varchar(10), KOD_RBS varchar(5), NAME_RBS varchar(512), ACC_NUM varchar(20), ACC_SEND varchar(20), KOD_BP varchar(5), NAME_BP varchar(512), ACC_RCP varchaR(20), IST varchar(20), YEAR_GOD decimal(15,2), PRIM varchar(512), VID_IZM varchar(3))");
                query.Append("create table #RLO (link int, link_up int, NOM_OSNOV varchar(10), DATE_OSNOV varchar(10), OSNOV varchar(512), PRIM varchar(3000))");
                query.Append("create table #RLST (link int, link_up int, GLAVA varchar(30), RAZDEL varchar(40), STATIA varchar(70), VID varchar(30), E_KLASS varchar(30), KKIVNF varchar(50), KKIVF varchar(50), KOD_DOH varchar(50), ADD_KLASS varchar(50), LOCAL varchar(50), SUM1 decimal(15, 2), SUM2 decimal(15, 2), SUM3 decimal(15, 2), SUM4 decimal(15, 2), SUM5 decimal(15, 2), SUM6 decimal(15, 2), SUM7 decimal(15, 2), SUM8 decimal(15, 2), SUM9 decimal(15, 2), SUM10 decimal(15, 2), SUM11 decimal(15, 2), SUM12 decimal(15, 2), SUM_YEAR02 decimal(15, 2), SUM_YEAR03 decimal(15, 2), PRIM_STR varchar(255))");

                FileInfo fileInfo = new FileInfo(m_fileName);

                // The check ignores case and looks anywhere in the extension: ".BR1" becomes
                // ".br1" and gives 1, while ".txt" gives 0.
                bool isBr = fileInfo.Extension.ToLower().IndexOf("br") != -1;

                query.Append("create table #eod_doc_type (type int)");
                query.Append(String.Format("insert into #eod_doc_type (type) values ({0})", (isBr ? 1 : 0)));

                return query.ToString();
            }
        }

        public override string SqlScriptInsert
        {
            get
            {
                StringBuilder query = new StringBuilder();
                // Works on a copy; m_buffer itself is not changed by this getter.
                string tmpBuffer = m_buffer;

                // All existing line breaks are dropped, so records are split only at their tags
                // below, even if the source wrapped one record over several lines.
                tmpBuffer = tmpBuffer.Replace("\n", "");
                tmpBuffer = tmpBuffer.Replace("\r", "");

                // Tags are first wrapped in '#' markers, and then each marker becomes CRLF plus
                // the tag, so "a|RL|x|" ends up as "a|" and "RL|x|" on separate lines, with the
                // earlier record keeping its closing pipe.
                tmpBuffer = tmpBuffer.Replace("|FROM|", "|#FROM#|");
                tmpBuffer = tmpBuffer.Replace("|TO|", "|#TO#|");
                tmpBuffer = tmpBuffer.Replace("|RL|", "|#RL#|");
                tmpBuffer = tmpBuffer.Replace("|RLO|", "|#RLO#|");
                tmpBuffer = tmpBuffer.Replace("|RLST|", "|#RLST#|");

                tmpBuffer = tmpBuffer.Replace("#FROM#", "\r\nFROM");
                tmpBuffer = tmpBuffer.Replace("#TO#", "\r\nTO");
                tmpBuffer = tmpBuffer.Replace("#RL#", "\r\nRL");
                tmpBuffer = tmpBuffer.Replace("#RLO#", "\r\nRLO");
                tmpBuffer = tmpBuffer.Replace("#RLST#", "\r\nRLST");

                StringReader bufReader = new StringReader(tmpBuffer);
                // The first line is the header, and only it is searched for the format tag.
                string line = bufReader.ReadLine();

                // Both "|2006.02|" and an unrecognised header give layout 2; only "|2008.08|"
                // gives layout 8, which adds PRIM to #RLO and LOCAL to #RLST.
                if (line.IndexOf("|2006.02|") != -1)
                {
                    m_minFinVersion = 2;
                }
                else if (line.IndexOf("|2008.08|") != -1)
                {
                    m_minFinVersion = 8;
                }
                else
                {
                    m_minFinVersion = 2;
                }

                // These counters run over the whole file and are never reset, so RLO and RLST
                // links are numbered across the file, not per parent.
                int linkRl = 0;
                int linkRlo = 0;
                int linkRlst = 0;

                while ((line = bufReader.ReadLine()) != null)
                {
                    // This check runs before trimming, so a FROM or TO line with leading spaces is
                    // not skipped here; it then matches none of the record tags below and yields
                    // no insert.
                    if (line.StartsWith("FROM|") ||
                        line.StartsWith("TO|"))
                    {
                        continue;
                    }

                    line = line.Trim();

                    // Drops a single character left after the final pipe: "RL|a|b|x" has length 8
                    // and its last pipe at index 6, so it becomes "RL|a|b|".
                    if (line.Length == (line.LastIndexOf("|") + 2))
                    {
                        line = line.Substring(0, line.LastIndexOf("|") + 1);
                    }

                    // After this branch, line holds only the field values, so the tag tests that
                    // follow see the stripped text.
                    if (line.StartsWith("RL|"))
                    {
                        linkRl++;
                        line = line.Substring("RL|".Length);
                        // Removes the closing pipe so that Split gives no extra empty last value:
                        // "a|b|" gives "a" and "b".
                        line = line.Remove(line.Length - 1, 1);
                        string[] values = line.Split(new char[] { '|' });
                        StringBuilder localQuery = new StringBuilder();

                        switch (m_minFinVersion)
                        {
                            case 2:
                            case 8:
                                // Both layouts use the same #RL columns, and link is the 1-based
                                // running count of RL records. The field count must match the
                                // column list, because nothing here checks it.
                                localQuery.AppendFormat("\r\n insert #RL (link, PERIOD, TYPE_RL, VID_RL, NUMBER, DATE, DATE_EXEC, KOD_RBS, NAME_RBS, ACC_NUM, ACC_SEND, KOD_BP, NAME_BP, ACC_RCP, IST, YEAR_GOD, PRIM, VID_IZM) select {0}", linkRl);
                                break;
                        }

                        for (int i = 0; i < values.Length; i++)
                        {
                            // Blank fields become SQL null. Other fields are trimmed and quoted,
                            // with single quotes doubled, so a'b becomes 'a''b'. Every value is
                            // inserted as a string literal.
                            localQuery.AppendFormat(", {0}", (values[i].Trim() == "" ? "null" : "'" + values[i].Trim().Replace("'", "''") + "'"));
                        }

                        query.Append(localQuery.ToString());
                    }

                    if (line.StartsWith("RLO|"))
                    {
                        // link_up is set to linkRl, the link of the most recent RL record, so an
                        // RLO that comes before any RL gets link_up 0.
                        linkRlo++;
                        line = line.Substring("RLO|".Length);
                        line = line.Remove(line.Length - 1, 1);
                        string[] values = line.Split(new char[] { '|' });
                        StringBuilder localQuery = new StringBuilder();

                        switch (m_minFinVersion)
                        {
                            case 2:
                                // Layout 2 has no PRIM column, so PRIM stays null in #RLO.
                                localQuery.AppendFormat("\r\n insert #RLO (link, link_up, NOM_OSNOV, DATE_OSNOV, OSNOV) select {0}, {1}", linkRlo, linkRl);
                                break;
                            case 8:
                                localQuery.AppendFormat("\r\n insert #RLO (link, link_up, NOM_OSNOV, DATE_OSNOV, OSNOV, PRIM) select {0}, {1}", linkRlo, linkRl);
                                break;
                        }

                        for (int i = 0; i < values.Length; i++)
                        {
                            localQuery.AppendFormat(", {0}", (values[i].Trim() == "" ? "null" : "'" + values[i].Trim().Replace("'", "''") + "'"));
                        }

                        query.Append(localQuery.ToString());
                    }

                    if (line.StartsWith("RLST|"))
                    {
                        // Parents are linked the same way as for RLO: link_up points to the latest
                        // RL record.
                        linkRlst++;
                        line = line.Substring("RLST|".Length);
                        line = line.Remove(line.Length - 1, 1);
                        string[] values = line.Split(new char[] { '|' });
                        StringBuilder localQuery = new StringBuilder();

                        switch (m_minFinVersion)
                        {
                            case 2:
                                // Layout 2 leaves out LOCAL, so the fields must line up with this
                                // shorter column list.
                                localQuery.AppendFormat("\r\n insert #RLST (link, link_up, GLAVA, RAZDEL, STATIA, VID, E_KLASS, KKIVNF, KKIVF, KOD_DOH, ADD_KLASS, SUM1, SUM2, SUM3, SUM4, SUM5, SUM6, SUM7, SUM8, SUM9, SUM10, SUM11, SUM12, SUM_YEAR02, SUM_YEAR03, PRIM_STR) select {0}, {1}", linkRlst, linkRl);
                                break;
                            case 8:
                                localQuery.AppendFormat("\r\n insert #RLST (link, link_up, GLAVA, RAZDEL, STATIA, VID, E_KLASS, KKIVNF, KKIVF, KOD_DOH, ADD_KLASS, LOCAL, SUM1, SUM2, SUM3, SUM4, SUM5, SUM6, SUM7, SUM8, SUM9, SUM10, SUM11, SUM12, SUM_YEAR02, SUM_YEAR03, PRIM_STR) select {0}, {1}", linkRlst, linkRl);
                                break;
                        }

                        for (int i = 0; i < values.Length; i++)
                        {
                            localQuery.AppendFormat(", {0}", (values[i].Trim() == "" ? "null" : "'" + values[i].Trim().Replace("'", "''") + "'"));
                        }

                        query.Append(localQuery.ToString());
                    }
                }

                return query.ToString();
            }
        }

        /// <summary>
        /// Passes the file name to the base class and sets m_nastrCode to a fixed code for this
        /// parser.
        /// </summary>
        public BrLboParser(string fileName) : base(fileName)
        {
            m_nastrCode = "PROTOCOLS_EOD_7700022";
        }

        /// <summary>
        /// Inserts a CRLF before every FROM|, TO|, RL| and RLST| tag. Each tag is handled on its
        /// own and only when none of its occurrences already follows a newline. RLO| gets no such
        /// step.
        /// </summary>
        public override void RestoreLineEnds()
        {
            if (!m_buffer.Contains("\nFROM|"))
            {
                m_buffer = m_buffer.Replace("FROM|", "\r\nFROM|");
            }

            if (!m_buffer.Contains("\nTO|"))
            {
                m_buffer = m_buffer.Replace("TO|", "\r\nTO|");
            }

            if (!m_buffer.Contains("\nRL|"))
            {
                m_buffer = m_buffer.Replace("RL|", "\r\nRL|");
            }

            if (!m_buffer.Contains("\nRLST|"))
            {
                m_buffer = m_buffer.Replace("RLST|", "\r\nRLST|");
            }
        }
    }
}
