/*
 * Collects a date range, a target folder and a "skip empty files" flag, then runs the server
 * procedure EOD_TAX_OUT through the application service. It unpacks the returned data set and
 * writes the TEXT of each row to a file named by FILENAME in the chosen folder. Each written path
 * and its CNT go to the read-only protocol box. A failure to get the service or run the query is
 * reported by CommonUtils.ShowErrMsg and ends the run, and any exception is logged and appended to
 * the protocol.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using KSCommon.Services;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Выгрузка документов 28н: за период по файлу на налоговую инспекцию (процедура EOD_TAX_OUT) в выбранный каталог
    /// </summary>
    public class FormExport28n : Form
    {
        #region Поля

        private readonly DateTimePicker m_beginDate = new DateTimePicker();
        private readonly DateTimePicker m_endDate = new DateTimePicker();
        private readonly TextBox m_folder = new TextBox();
        private readonly CheckBox m_notEmpty = new CheckBox();
        private readonly TextBox m_protocol = new TextBox();
        private readonly Button m_exportButton = new Button();

        #endregion

        public FormExport28n()
        {
            Text = "Выгрузка документов 28н";
            ClientSize = new System.Drawing.Size(460, 300);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            DateTime now = DateTime.Today;
            // The period starts on the first day of the current month, so on the 15th the range is
            // the 1st through the 15th.
            m_beginDate.Value = new DateTime(now.Year, now.Month, 1);
            m_endDate.Value = now;
            // SpecialFolder.Personal is the user's Documents folder, used until a folder is
            // picked.
            m_folder.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            m_notEmpty.Text = "Не создавать пустые файлы";
            m_notEmpty.Checked = true;
            m_protocol.Multiline = true;
            m_protocol.ReadOnly = true;
            m_protocol.ScrollBars = ScrollBars.Vertical;
            m_exportButton.Text = "Выгрузить";
            m_exportButton.Click += exportButton_Click;
            var browse = new Button { Text = "...", Width = 30 };
            // The folder dialog opens at the current path, and the text changes only when the user
            // confirms with OK.
            browse.Click += delegate
            {
                using (var dialog = new FolderBrowserDialog { SelectedPath = m_folder.Text })
                    if (dialog.ShowDialog(this) == DialogResult.OK) m_folder.Text = dialog.SelectedPath;
            };
            // As the form's CancelButton, this button also answers Esc, and its DialogResult
            // closes the form when it is shown modally.
            var close = new Button { Text = "Закрыть", DialogResult = DialogResult.Cancel };
            CancelButton = close;

            // There are three columns: 110 px for captions, the remaining width for inputs and 40
            // px for the browse button.
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, Padding = new Padding(8) };
            layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(SizeType.Absolute, 110));
            layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(SizeType.Percent, 100));
            layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(SizeType.Absolute, 40));
            AddRow(layout, "Период с", m_beginDate, null);
            AddRow(layout, "по", m_endDate, null);
            AddRow(layout, "Каталог", m_folder, browse);
            // The post-increment places the checkbox in the current row of the input column and
            // then advances RowCount for the protocol row.
            layout.Controls.Add(m_notEmpty, 1, layout.RowCount++);
            // The protocol box spans all three columns of the next row and is docked to fill its
            // cell.
            layout.Controls.Add(m_protocol, 0, layout.RowCount);
            layout.SetColumnSpan(m_protocol, 3);
            m_protocol.Dock = DockStyle.Fill;
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            layout.RowCount++;
            // Right-to-left flow puts the first-added Close button at the right edge, with Export
            // to its left.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            buttons.Controls.Add(close);
            buttons.Controls.Add(m_exportButton);
            // The fill-docked layout is added before the bottom-docked button strip, so the strip
            // takes its height first and the table fills the rest.
            Controls.Add(layout);
            Controls.Add(buttons);
        }

        /// <summary>
        /// Takes the next row index by post-increment, puts a caption in column 0 and the filling
        /// control in column 1, and adds the optional extra control to column 2 only when it is not
        /// null.
        /// </summary>
        private static void AddRow(TableLayoutPanel layout, string title, Control control, Control extra)
        {
            int row = layout.RowCount++;
            layout.Controls.Add(new Label { Text = title, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            control.Dock = DockStyle.Fill;
            layout.Controls.Add(control, 1, row);
            if (extra != null) layout.Controls.Add(extra, 2, row);
        }

        #region Выгрузка

        private void exportButton_Click(object sender, EventArgs e)
        {
            // Dates become yyyy-MM-dd text and the checkbox becomes "1" or "0", ready to be
            // formatted into the procedure call.
            var parameters = new ExportParameters
            {
                beginDate = m_beginDate.Value.ToString("yyyy-MM-dd"),
                endDate = m_endDate.Value.ToString("yyyy-MM-dd"),
                notCreateEmptyFiles = m_notEmpty.Checked ? "1" : "0"
            };
            // The protocol is cleared on each click, so it shows only the latest run.
            m_protocol.Clear();
            try
            {
                ServerGetResult service = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                // A true result from ShowErrMsg ends the click without touching the folder.
                if (CommonUtils.ShowErrMsg(service, "Ошибка выгрузки документов 28н")) return;
                // With the checkbox on, the call ends in "@nNotEmpty = 1", and the two dates go in
                // as quoted yyyy-MM-dd strings.
                string sql = string.Format("exec EOD_TAX_OUT @dBegin = '{0}', @dEnd = '{1}', @nNotEmpty = {2}",
                                           parameters.beginDate, parameters.endDate, parameters.notCreateEmptyFiles);
                // The SQL text is serialized and compressed before it is sent, and the reply
                // carries a packed data set in result.D.
                ServerQueryResult result = service.Service.ExecutePackedDataSet(SmartClientSettings.ConnectionString,
                                                                                Misc.SerializeAndCompress(sql));
                if (CommonUtils.ShowErrMsg(result, "Ошибка выгрузки документов 28н")) return;

                // Only the first table is read, and each row must supply the FILENAME, TEXT and
                // CNT columns used below.
                DataTable files = Misc.UnPackData<DataSet>((byte[])result.D).Tables[0];
                // CreateDirectory creates any missing part of the path and does nothing if the
                // folder already exists.
                Directory.CreateDirectory(m_folder.Text);
                foreach (DataRow row in files.Rows)
                {
                    string path = Path.Combine(m_folder.Text, row["FILENAME"].ToString());
                    // The text is encoded with code page 1251, and WriteAllBytes overwrites any
                    // existing file of the same name.
                    File.WriteAllBytes(path, Encoding.GetEncoding(1251).GetBytes(row["TEXT"].ToString()));
                    m_protocol.AppendText(string.Format("{0}: документов {1}\r\n", path, row["CNT"]));
                }
                // When the procedure returns no rows, no files are written and the protocol
                // reports a count of 0.
                m_protocol.AppendText(string.Format("Выгружено файлов: {0}\r\n", files.Rows.Count));
                ClientLogger.Debug(string.Format("Выгрузка 28н за {0} - {1}: файлов {2}", parameters.beginDate, parameters.endDate, files.Rows.Count));
            }
            catch (Exception ex)
            {
                // Files written before an exception stay in the folder, so the protocol lists them
                // ahead of the error line.
                ClientLogger.Error("Ошибка выгрузки документов 28н", ex);
                m_protocol.AppendText(string.Format("Ошибка выгрузки документов 28н. {0}\r\n", ex.Message));
            }
        }

        #endregion
    }
}
