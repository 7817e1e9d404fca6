using System.Data;
using System.Drawing;
using System.Windows.Forms;
using KSCommon.Services;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Печать документов вида без отчета печати: данные печатной формы (SQL_PRINT вида) с сервера (GetReportData
    /// по link-ам документов) записываются в книгу Excel и показываются в таблице.
    /// </summary>
    public class FormReport : Form
    {
        /// <summary>
        /// Данные получены и книга построена (форму можно показывать)
        /// </summary>
        public bool correct;

        /// <param name="links">link-и документов через запятую</param>
        /// <param name="variant">Вариант печати</param>
        /// <param name="code">Код вида документов</param>
        public FormReport(string links, string variant, string code)
        {
            Text = string.Format("Печать документов [{0}]", code);
            Size = new Size(700, 400);
            ServerGetResult service = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            // On either error check the constructor returns early, leaving correct false,
            // ReportFile null and the form without controls.
            if (CommonUtils.ShowErrMsg(service, "Ошибка печати документа. "))
                return;
            ServerResult res = service.Service.GetReportData(SmartClientSettings.UserName, SmartClientSettings.ConnectionString, code,
                links, "", "", "", "", code, null, null, null, null, variant, null);
            if (CommonUtils.ShowErrMsg(res, "Ошибка печати документа. "))
                return;
            // The payload arrives as packed bytes and is unpacked into a DataSet before use.
            DataSet data = Misc.UnPackData<DataSet>(((ServerQueryResult)res).D as byte[]);
            ReportFile = ReportClass.WriteToExcel(data, code);
            // The grid binds the table named "data"; if that table is absent the grid stays empty.
            Controls.Add(new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, DataSource = data.Tables["data"] });
            Controls.Add(new Label { Dock = DockStyle.Top, Text = "Файл: " + ReportFile });
            // Set last, so it is true only when the workbook was written and both controls were
            // added.
            correct = true;
        }

        /// <summary>
        /// Имя файла книги с печатной формой
        /// </summary>
        public string ReportFile { get; private set; }
    }
}
