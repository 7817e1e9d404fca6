/*
 * Imports an EDE file in two server round trips. LoadDocuments picks a parser for the file and
 * finds the protocol by the file extension in the server's format table. It sends the parser's
 * create and insert script to EDEGetDocumentList and shows the returned documents in a grid with a
 * leading checkbox column, all ticked. SaveDocuments appends a temporary table of the ticked links
 * to the same script, sends it to EDESaveDocuments and writes the returned HTML protocol into the
 * log as plain text. With showList false, loading saves every document at once; Success tells
 * whether any save succeeded.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using KSCommon.Services;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Прием файла ЭОД: разбор парсером (ParserBuilder), список документов файла (EDEGetDocumentList),
    /// создание отмеченных документов (EDESaveDocuments). Протокол приема — по коду файла из s_format (GetEDEFormat).
    /// </summary>
    public class FormEDE : Form
    {
        #region Поля

        private const string CHECK_COLUMN = "checked";
        private readonly string m_fileName;
        private readonly DocumentList m_docList;
        private readonly bool m_showList;
        /// <summary>
        /// m_protocol and m_script are set by LoadDocuments and reused by SaveDocuments, which can
        /// therefore run only after a successful load.
        /// </summary>
        private string m_protocol;
        private string m_script;
        private readonly DataGridView m_grid = new DataGridView();
        private readonly TextBox m_log = new TextBox();
        private readonly Button m_saveButton = new Button();

        #endregion

        /// <param name="fileName">Файл ЭОД</param>
        /// <param name="list">Журнал, в который принимаются документы (null — из навигатора)</param>
        /// <param name="showList">Показать список документов файла для выбора (иначе принять все)</param>
        public FormEDE(string fileName, DocumentList list, bool showList)
        {
            m_fileName = fileName;
            m_docList = list;
            m_showList = showList;
            Text = string.Format("Прием документов из файла {0}", Path.GetFileName(fileName));
            ClientSize = new System.Drawing.Size(720, 420);
            StartPosition = FormStartPosition.CenterParent;
            m_grid.Dock = DockStyle.Fill;
            m_grid.AllowUserToAddRows = m_grid.AllowUserToDeleteRows = false;
            m_grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            m_log.Dock = DockStyle.Bottom;
            m_log.Height = 110;
            m_log.Multiline = true;
            m_log.ReadOnly = true;
            m_log.ScrollBars = ScrollBars.Vertical;
            m_saveButton.Text = "Принять";
            // Enabled only once a load returns at least one document.
            m_saveButton.Enabled = false;
            m_saveButton.Click += delegate { SaveDocuments(); };
            var close = new Button { Text = "Закрыть", DialogResult = DialogResult.Cancel };
            CancelButton = close;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            buttons.Controls.AddRange(new Control[] { close, m_saveButton });
            Controls.Add(m_grid);
            Controls.Add(m_log);
            Controls.Add(buttons);
            Load += delegate { LoadDocuments(); };
        }

        /// <summary>
        /// Документы приняты
        /// </summary>
        public bool Success { get; private set; }

        #region Прием

        private void Log(string text)
        {
            m_log.AppendText(text + "\r\n");
        }

        private void LoadDocuments()
        {
            try
            {
                ServerGetResult service = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                // Failures here go to the form's own log box, not a message box, and the form
                // stays open.
                if (!service.S) { Log(service.U); return; }
                IParser parser = ParserBuilder.GetParser(m_fileName);
                // GetProtocol is skipped when no parser fits the file. An unknown file and an
                // unknown extension therefore end in the same unsupported-format message.
                m_protocol = parser == null ? null : GetProtocol(service.Service);
                if (m_protocol == null)
                {
                    Log(string.Format("Формат файла {0} не поддерживается.", Path.GetFileName(m_fileName)));
                    return;
                }
                // The combined script is kept for SaveDocuments, which sends it again with the
                // link table appended.
                m_script = parser.SqlScriptCreate + parser.SqlScriptInsert;
                ServerQueryResult result = service.Service.EDEGetDocumentList(SmartClientSettings.ConnectionString,
                                                                              Misc.SerializeAndCompress(m_script), m_protocol);
                if (!result.S)
                {
                    ClientLogger.Error(string.Format("Ошибка получения списка документов ЭОД. {0}", result.L));
                    Log(string.Format("Ошибка разбора файла. {0}", result.L));
                    return;
                }
                DataTable table = Misc.UnPackData<DataSet>((byte[])result.D).Tables[0];
                // The new bool column is moved to position 0. This shifts the server's first
                // column to index 1, which is hidden below and read as the document link in
                // SaveDocuments.
                table.Columns.Add(CHECK_COLUMN, typeof(bool)).SetOrdinal(0);
                foreach (DataRow row in table.Rows) row[CHECK_COLUMN] = true;
                m_grid.DataSource = table;
                m_grid.Columns[1].Visible = false;
                Log(string.Format("Документов в файле: {0}", table.Rows.Count));
                m_saveButton.Enabled = table.Rows.Count > 0;
                // Without the list, saving runs right after loading with every row ticked.
                if (!m_showList && table.Rows.Count > 0)
                    SaveDocuments();
            }
            catch (SmartException ex)
            {
                ClientLogger.Error("Ошибка разбора файла ЭОД", ex);
                Log(ex.UserMessage);
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка разбора файла ЭОД", ex);
                Log(string.Format("Ошибка разбора файла. {0}", ex.Message));
            }
        }

        /// <summary>
        /// Протокол приема по двум первым буквам расширения файла (s_format.xml сервиса)
        /// </summary>
        private string GetProtocol(KSSmartService service)
        {
            ServerQueryResult result = service.GetEDEFormat(SmartClientSettings.ConnectionString);
            if (!result.S) { ClientLogger.Error("Ошибка получения форматов ЭОД. " + result.L); return null; }
            // The code is the first two letters of the extension, upper-cased; "data.ab12" gives
            // "AB". It is compared with CODE ignoring case.
            string code = Path.GetExtension(m_fileName).Trim('.').Substring(0, 2).ToUpper();
            DataRow row = Misc.UnPackData<DataSet>((byte[])result.D).Tables["format"].Rows.Cast<DataRow>()
                .FirstOrDefault(r => string.Equals(r["CODE"].ToString(), code, StringComparison.OrdinalIgnoreCase));
            return row == null ? null : row["PROTOCOL"].ToString();
        }

        private void SaveDocuments()
        {
            var table = (DataTable)m_grid.DataSource;
            // true.Equals avoids a cast, so a false or DBNull cell counts as unticked. Column 1
            // holds the server's first column, the document link.
            string[] links = table.Rows.Cast<DataRow>().Where(r => true.Equals(r[CHECK_COLUMN])).Select(r => r[1].ToString()).ToArray();
            if (links.Length == 0) { Log("Отметьте документы для приема."); return; }
            try
            {
                string sql = m_script + " create table #smartedelinks (link int) "
                             + string.Concat(links.Select(l => string.Format("insert #smartedelinks (link) values ({0}) ", l)));
                ServerGetResult service = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if (!service.S) { Log(service.U); return; }
                ServerQueryResult result = service.Service.EDESaveDocuments(SmartClientSettings.ConnectionString,
                                                                            Misc.SerializeAndCompress(sql), m_protocol);
                // The protocol arrives packed in D when present; otherwise the text in L is shown.
                string html = result.D is byte[] ? Misc.UnPackData<string>((byte[])result.D) : result.L;
                // Line-ending tags (br, /p, ul, /li, /h1 and so on) become line breaks first, then
                // all remaining tags are stripped, leaving readable text.
                Log(Regex.Replace(Regex.Replace(html ?? "", "<(br|/p|ul|/li|/h\\d)[^>]*>", "\r\n", RegexOptions.IgnoreCase), "<[^>]+>", ""));
                // Success is only ever raised, so a later failed attempt cannot clear an earlier
                // success. After a failure the button stays enabled for another try.
                Success |= result.S;
                m_saveButton.Enabled = !result.S;
                ClientLogger.Debug(string.Format("Прием ЭОД {0} ({1}) в журнал {2}: {3}", m_fileName, m_protocol,
                                                 m_docList == null ? "-" : m_docList.Schema.ObjectCode, result.S ? "принято" : result.L));
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка приема документов ЭОД", ex);
                Log(string.Format("Ошибка приема документов. {0}", ex.Message));
            }
        }

        #endregion
    }
}
