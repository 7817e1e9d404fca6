/*
 * Shows HTML in a browser control with buttons to print it or save it as a UTF-8 file. The
 * two-argument constructor builds the window. The links constructor reuses it with an empty page
 * and then fetches a document register from the server. Every page goes through Html, which keeps
 * the text that SaveAs writes.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using KSCommon.Services;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Просмотр HTML (протоколы, справки, реестр документов) с печатью и сохранением в файл HTML
    /// </summary>
    public class FormPrint : Form
    {
        private readonly WebBrowser m_browser = new WebBrowser();
        /// <summary>
        /// Never null once set, because the setter turns null into an empty string.
        /// </summary>
        private string m_html;

        /// <summary>Протокол</summary>
        public FormPrint(string html) : this(html, false)
        {
        }

        /// <param name="html">Текст HTML</param>
        /// <param name="reference">Справка (true) или протокол (false): заголовок окна</param>
        public FormPrint(string html, bool reference)
        {
            Text = reference ? "Справка" : "Протокол";
            Size = new Size(700, 500);
            StartPosition = FormStartPosition.CenterScreen;
            m_browser.Dock = DockStyle.Fill;
            var tools = new ToolStrip();
            tools.Items.Add("Печать", null, delegate { m_browser.ShowPrintDialog(); });
            tools.Items.Add("Сохранить как HTML", null, delegate { SaveAs(); });
            Controls.Add(m_browser);
            // The browser, added first, fills whatever space the top-docked toolstrip leaves.
            Controls.Add(tools);
            Html = html;
        }

        /// <summary>
        /// Реестр документов: HTML с сервера (web_temp_collection @nMode = 2 по линкам)
        /// </summary>
        public FormPrint(string[] links) : this("", false)
        {
            Text = "Реестр документов";
            // The whole request is one batch: drop any leftover temp table, recreate it, insert a
            // row per link, then run web_temp_collection on it.
            string query = "IF object_id('tempdb..#iia_temp_link_table') is not null DROP TABLE #iia_temp_link_table " +
                           "create table #iia_temp_link_table (LINK int) ";
            foreach (string link in links)
            {
                int value;
                // Links that don't parse as integers after trimming are skipped, and only the
                // parsed values enter the SQL text. Example: {" 12", "x"} inserts 12 only.
                if (int.TryParse(link.Trim(), out value))
                    query += string.Format("insert into #iia_temp_link_table (LINK) values ({0}) ", value);
            }
            query += "exec web_temp_collection @nMode = 2, @cTable = '#iia_temp_link_table'";
            ServerResult result = CommonUtils.GetDataSet(SmartClientSettings.ConnectionString, query);
            DataSet ds = result.S ? ((ServerQueryResult)result).D as DataSet : null;
            // The page is the htmlcode value of the first row of the first table. If any part is
            // missing, the error is logged and the empty page from the chained constructor stays.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Columns.Contains("htmlcode") && ds.Tables[0].Rows.Count > 0)
                Html = ds.Tables[0].Rows[0]["htmlcode"].ToString();
            else
                ClientLogger.Error("Реестр документов не получен. " + result.L);
        }

        /// <summary>Показываемый HTML</summary>
        public string Html
        {
            get { return m_html; }
            private set
            {
                m_html = value ?? "";
                m_browser.DocumentText = m_html;
            }
        }

        private void SaveAs()
        {
            // The suggested file name is the window title plus .html.
            var dlg = new SaveFileDialog { Filter = "HTML|*.html", FileName = Text + ".html" };
            if (dlg.ShowDialog() != DialogResult.OK)
                return;
            try
            {
                // Writes the stored text, not the browser's document. A failure is logged and
                // reported, and the form stays open.
                File.WriteAllText(dlg.FileName, m_html, Encoding.UTF8);
            }
            catch (Exception e)
            {
                ClientLogger.Error("Не удалось сохранить HTML", e);
                MessageBox.Show("Не удалось сохранить файл " + dlg.FileName, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
