/*
 * Builds reports through the client forms and the web service and checks the produced .xls
 * workbooks cell by cell. OpenFromNavigator loads the object tree into a navigator that is never
 * shown and calls its double-click handler to open a report form. Column reads one column of a
 * workbook's first sheet with row positions kept, and RazdelLink looks up a section link directly
 * in the database. The tests rely on fixed rows in the test database, such as documents 800 to 802
 * and requests 810 and 811. The first test saves a report variant and reads it back on a second
 * opening.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Allabex.Reports;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinTree;
using KSCommon.Services;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Plugins;
using LanvoNo.SmartBudget.Service;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace SmartBudget.Tests
{
    /// <summary>Отчеты из навигатора и печать через клиентский код.</summary>
    public class ReportTests
    {
        private static void Connect()
        {
            Server.Connect();
            // Server.Connect does not set a user, so the user name is set here as the login would
            // leave it.
            SmartClientSettings.UserName = "budget";
        }

        /// <summary>Двойной щелчок по узлу отчета в навигаторе: открытая форма отчета</summary>
        private static FormNewReport OpenFromNavigator(string code)
        {
            // The navigator form is created but never shown; only its tree field is filled.
            var navigator = new FormNavigator();
            var tree = (UltraTree)typeof(FormNavigator).GetField("utNavigator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(navigator);
            TreeManager treeManager = TreeManager.GetTreeManager();
            ObjectManager manager = ObjectManager.PrepareManager(treeManager);
            manager.ForceDownload = true;
            manager.Load();
            // The tree manager is prepared before the object manager, and BuildTree runs only
            // after Load, so the tree is built from the loaded objects.
            treeManager.BuildTree(tree);
            // Searches every level depth first and takes the first node whose Tag text equals the
            // report code. First throws if the code is missing, which fails the test at once.
            tree.ActiveNode = tree.Nodes.Cast<UltraTreeNode>().SelectMany(Flatten).First(n => n.Tag != null && n.Tag.ToString() == code);
            // The private double-click handler is called directly with the tree as sender, as a
            // real double click on the active node would call it.
            typeof(FormNavigator).GetMethod("UtNavigator_DoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                                 .Invoke(navigator, new object[] { tree, EventArgs.Empty });
            // Expects the handler to have opened the report form synchronously; Last picks the
            // newest form when earlier ones are still open.
            return Application.OpenForms.OfType<FormNewReport>().Last();
        }

        private static System.Collections.Generic.IEnumerable<UltraTreeNode> Flatten(UltraTreeNode node)
        {
            // Yields the node and then each child's subtree in order: a node A with children B
            // (holding C) and D gives A, B, C, D.
            return new[] { node }.Concat(node.Nodes.Cast<UltraTreeNode>().SelectMany(Flatten));
        }

        private static string[] Column(string file, int column)
        {
            using (var stream = File.OpenRead(file))
            {
                // HSSF reads the binary .xls format, and only the first sheet is read.
                ISheet sheet = new HSSFWorkbook(stream).GetSheetAt(0);
                // Rows run from 0 to LastRowNum inclusive, so LastRowNum 4 gives five entries.
                // Missing rows or cells become empty strings, which keeps each array index equal
                // to its row number.
                return Enumerable.Range(0, sheet.LastRowNum + 1).Select(i => sheet.GetRow(i))
                                 .Select(r => r == null || r.GetCell(column) == null ? "" : r.GetCell(column).ToString()).ToArray();
            }
        }

        [Fact]
        public void NavigatorReportShowsParametersSavesVariantAndBuildsExcel()
        {
            Connect();
            FormNewReport form = OpenFromNavigator("SQUERY_BUDGET_EXEC");
            try
            {
                ReportClass report = form.Report;
                Assert.True(form.Visible);
                // The report must expose exactly the two date parameters in this order, and the
                // first must hold its stored default.
                Assert.Equal(new[] { "date1", "date2" }, report.Controls.CommonControls().Select(c => c.Code).ToArray());
                Assert.Equal("01.01.2024", report.Controls.CommonControls()[0].Value);
                Assert.Single(report.Controls.Trees());
                Assert.Equal("Разделы", report.Controls.Otbors().Single().Name);
                Assert.Contains("Основной вариант", report.Variants.Rows.Cast<DataRow>().Select(r => r["VAR_NAME"].ToString()));
                Assert.NotNull(form.Toolbars.Tools["BUTTON_PRINT_REPORT"]);

                // Вариант выбран, параметр и отбор изменены, отчет построен плагином панели (PrintReport)
                string variant = report.Variants.Rows.Cast<DataRow>().First(r => r["VAR_NAME"].ToString() == "Основной вариант")["LINK"].ToString();
                // The variant is chosen by its LINK value, not by its name.
                report.ChangeVariant(variant);
                // The last date picker and the last text box of the parameter panel are set
                // directly. The text box takes filter links as a comma-separated list built from
                // two section codes.
                var date2 = form.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<DateTimePicker>().Last();
                date2.Value = new DateTime(2024, 3, 31);
                var otbor = form.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<TextBox>().Last();
                otbor.Text = RazdelLink("0100") + "," + RazdelLink("0500");
                // Clicking the toolbar tool builds the report, after which its workbook file must
                // exist.
                ActionsTests.Click(form, "BUTTON_PRINT_REPORT");

                Assert.True(File.Exists(form.ReportFile), form.ReportFile);
                // Группировка "По разделам": отбор 0100 и 0500, период по 31.03 (строка 0500 за апрель не входит)
                string[] razdel = Column(form.ReportFile, 0), summa = Column(form.ReportFile, 1);
                Assert.Equal("Исполнение бюджета", razdel[0]);
                // Each sum is found on the row of its section code in column 0, so shifted layout
                // rows do not matter. A missing code gives IndexOf -1, and indexing with -1
                // throws.
                Assert.Equal("660", summa[Array.IndexOf(razdel, "0100")]);
                Assert.Equal("500", summa[Array.IndexOf(razdel, "0500")]);
                // 0700 must be absent because it is not in the filter.
                Assert.DoesNotContain("0700", razdel);
                Assert.Contains("Руководитель ____________ Руководителев П. С.", razdel);
            }
            finally
            {
                // Closing in finally keeps a failed assertion from leaving the form open during
                // the second opening.
                form.Close();
            }

            // Вариант и параметр прочитаны обратно при новом открытии отчета
            FormNewReport again = OpenFromNavigator("SQUERY_BUDGET_EXEC");
            try
            {
                // Report.Variant holds the LINK of the variant in effect, which is mapped back to
                // its name through the variants table.
                string saved = again.Report.Variants.Rows.Cast<DataRow>().First(r => r["LINK"].ToString() == again.Report.Variant)["VAR_NAME"].ToString();
                Assert.Equal("Основной вариант", saved);
                Assert.Equal("31.03.2024", again.Report.Controls.CommonControls()[1].Value);
                // Two comma-separated links mean both filter sections were stored with the
                // variant.
                Assert.Equal(2, again.Report.Controls.Otbors().Single().SelectedLinks.Split(',').Length);
            }
            finally
            {
                again.Close();
            }
        }

        [Fact]
        public void ReportVariantCopiesOtborWithApostropheInNameToNewUser()
        {
            // Отбор отчета «Разделы 'А'»: пользователь (operator, uid 2) без своих отборов варианта получает их копию
            string rep = "(select link from object_var where code='SQUERY_BUDGET_EXEC')";
            string otbor = Convert.ToString(ActionsTests.Scalar("select link from object_var where object=dbo.obj_id('SQUERY_OTBOR') and link_self=" + rep));
            // min(link) picks the lowest user variant of the report when there are several.
            string variant = Convert.ToString(ActionsTests.Scalar("select min(link) from object_var where object=dbo.obj_id('SQUERY_USER_VARIANT') and link_self=" + rep));
            // Removing user 2's filter rows for that variant sets up the case where the service
            // must copy them.
            ActionsTests.Scalar("delete from object_var where users=2 and object=dbo.obj_id('SQUERY_USER_OTBOR') and link_self=" + variant);
            // The doubled quote is SQL escaping, so the stored name holds a single apostrophe.
            ActionsTests.Scalar("update object_var set name='Разделы ''А''' where link=" + otbor);
            try
            {
                // The report link is fetched with a select of the subquery, and the report, the
                // variant and the user "2" are passed as strings.
                ServerQueryResult res = Server.Service().GetReportVariant(Server.Budget, Convert.ToString(ActionsTests.Scalar("select " + rep)), variant, "2");
                // res.L is passed as the assertion message, so it is shown when res.S is false.
                Assert.True(res.S, res.L);
                // The copy is found by user 2, the source filter in link_state and the variant in
                // link_self, and it must keep the apostrophe.
                Assert.Equal("Разделы 'А'", ActionsTests.Scalar("select name from object_var where users=2 and link_state=" + otbor + " and link_self=" + variant));
            }
            finally
            {
                // The name is restored in finally, so the rename does not outlive the test even
                // when it fails.
                ActionsTests.Scalar("update object_var set name='Разделы' where link=" + otbor);
            }
        }

        [Fact]
        public void DocumentTypePrintGoesToReportOrToPrintForm()
        {
            Connect();
            KSSmartService service = Server.Service();
            // Вид с отчетом печати — узел навигатора отчета; без него — печатная форма по SQL_PRINT вида
            var report = (ServerQueryResult)service.GetDocType("DOCUMENTS_GOS_NEED", Server.Budget);
            // For a type that has a print report, the third element of report.D must be that
            // report's navigator code.
            Assert.Equal("SQUERY_GOS_NEED_PRINT", ((string[])report.D)[2]);
            var none = (ServerQueryResult)service.GetDocType("DOCUMENTS_0401060", Server.Budget);
            Assert.True(none.S);
            // A type without a print report must give a true S and a null D.
            Assert.Null(none.D);

            // The form takes document links as a comma-separated string; documents 800 and 802
            // must print numbers 1 and 3 but not 2.
            using (var form = new FormReport("800,802", "", "DOCUMENTS_0401060"))
            {
                // The form must report correct before its file is read.
                Assert.True(form.correct);
                string[] numbers = Column(form.ReportFile, 1);
                Assert.Contains("1", numbers);
                Assert.Contains("3", numbers);
                Assert.DoesNotContain("2", numbers);
            }
        }

        private static string RazdelLink(string code)
        {
            // Uses its own connection to the budget database, which the using block closes.
            using (var connection = new System.Data.SqlClient.SqlConnection(Server.Budget))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // The code is formatted straight into the SQL text, and callers pass only fixed
                // codes such as "0100".
                command.CommandText = string.Format("select link from rep_razdel where code='{0}'", code);
                // ExecuteScalar gives null when no row matches, and Convert.ToString turns that
                // into an empty string instead of throwing.
                return Convert.ToString(command.ExecuteScalar());
            }
        }

        [Fact]
        public void ReportDataAndSettingsGiveBackTheirConnections()
        {
            // в пуле одно соединение: сохранение параметра отчета и печатная форма возвращают его после себя
            string cs = Server.Budget + ";Max Pool Size=1";
            KSSmartService service = Server.Service();
            // The settings hold a single date parameter, bound by its link to the report's "Дата
            // с" parameter row.
            var rc = new ReportControls();
            using (var connection = new System.Data.SqlClient.SqlConnection(Server.Budget))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = "select link from object_var where name='Дата с' and link_self=(select link from object_var where code='SQUERY_BUDGET_EXEC')";
                rc.CommonControlList.Add(new ReportCommonControl { Code = "date1", ControlType = "DATE", Value = "01.01.2024", SelectedLink = Convert.ToInt32(command.ExecuteScalar()) });
            }
            // The settings are serialized and compressed once, and the same bytes are saved twice.
            byte[] packed = LanvoNo.SmartBudget.WelraLor.Misc.SerializeAndCompress(rc);
            for (int i = 0; i < 2; i++)
                Assert.True(service.SaveReportSettings(packed, cs));
            for (int i = 0; i < 2; i++)
            {
                // GetReportData gets the user, the one-connection string, the document type and
                // links 800 and 802; the other arguments are empty or null.
                var data = (ServerQueryResult)service.GetReportData("budget", cs, "DOCUMENTS_0401060", "800,802", "", "", "", "", "DOCUMENTS_0401060", null, null, null, null, "", null);
                Assert.True(data.S, data.L);
            }
        }

        [Fact]
        public void PrintDocumentsOfCheckedRequestsBuildsRequestsPrintReport()
        {
            FormDocList journal = ActionsTests.Open("DOCUMENTS_GOS_NEED");
            FormNewReport form = null;
            try
            {
                // The journal rows of requests 810 and 811 are checked before the print tool runs.
                ActionsTests.Check(journal, "810", "811");
                ActionsTests.Click(journal, "BUTTON_PRINT_DOC");
                form = Application.OpenForms.OfType<FormNewReport>().Last();
                // The opened report form must be the request print report.
                Assert.Equal("Отчет [SQUERY_GOS_NEED_PRINT]", form.Text);
                // заявки 1 и 2 выбирает период отчета: заявка 3 — от 02.04.2024
                form.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<DateTimePicker>().Last().Value = new DateTime(2024, 3, 31);
                ActionsTests.Click(form, "BUTTON_PRINT_REPORT");

                string[] numbers = Column(form.ReportFile, 0), notes = Column(form.ReportFile, 4);
                Assert.Equal("Заявки на закупку", numbers[0]);
                // Data starts on the row after the "numdoc" header. A missing header gives IndexOf
                // -1, which makes first 0 and fails the check.
                int first = Array.IndexOf(numbers, "numdoc") + 1;
                // The third entry must be empty, which shows that only two request rows follow the
                // header.
                Assert.Equal(new[] { "1", "2", "" }, numbers.Skip(first).Take(3).ToArray());
                Assert.Equal(new[] { "Обеспечение канцтоварами на I квартал", "Картриджи для принтеров" }, notes.Skip(first).Take(2).ToArray());
            }
            finally
            {
                // form stays null if the print form never opened, so only a created form is
                // closed; the journal is always closed.
                if (form != null)
                    form.Close();
                journal.Close();
            }
        }

        [Fact]
        public void PrintDocumentFromJournalGivesPrintFormOrDictionaryLinesInExcel()
        {
            FormDocList form = EdeTests.OpenJournal("DOCUMENTS_0401060");
            try
            {
                UltraGrid grid = EdeTests.Grid(form);
                // The grid row with link 800 is made the active row before printing.
                grid.ActiveRow = grid.Rows.Cast<UltraGridRow>().First(r => r.Cells["link"].Text == "800");
                string report = null;
                // The handler accepts only a FormReport, keeps its file path and closes it, so the
                // click does not stay on the open dialog. Returning true reports that the dialog
                // was handled.
                EdeTests.Dialogs(() => ActionsTests.Click(form, "BUTTON_PRINT_DOC"), dialog =>
                {
                    if (!(dialog is FormReport)) return false;
                    report = ((FormReport)dialog).ReportFile;
                    dialog.Close();
                    return true;
                });
                Assert.Contains("1", Column(report, 1));
                Assert.DoesNotContain("2", Column(report, 1));

                // код справочника: строки грида в книгу Excel во временном каталоге (переменная temp)
                string temp = Path.Combine(Path.GetTempPath(), "dict_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(temp);
                // Path.GetTempPath was read before this, so the new folder is made under the old
                // temp path. The variable then points there, so the dictionary print writes its
                // workbook into the fresh folder.
                Environment.SetEnvironmentVariable("temp", temp);
                // The arguments are the dictionary code, the document link, the grid and the form.
                new PrintDocument().Execute(new object[] { "dictionary_corr", "801", grid, form });
                // Single requires exactly one file in the fresh folder.
                string[] lines = Column(Directory.GetFiles(temp).Single(), 0);
                Assert.Equal("Платежное поручение", lines[0]);
                // From index 3 on, the rows must be only the column header and the value 2.
                Assert.Equal(new[] { "Номер", "2" }, lines.Skip(3).ToArray());
            }
            finally
            {
                form.Close();
            }
        }
    }
}
