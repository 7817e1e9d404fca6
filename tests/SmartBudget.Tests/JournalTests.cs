/*
 * Drives the document journal form against the database and the local cache. A helper opens the
 * journal for a code under a chosen ObjectManager state and waits until the status line reports
 * the document count; others read the grid's numdoc and checked cells to compare with what a
 * toolbar click should produce. Most tests act through toolbar clicks handled by the form itself,
 * while a few call grid plugins directly, build a ToolBarManager from an in-memory table, or read
 * the exported workbook through reflection. Database rows, files and the global manager state that
 * a test changes are put back afterwards.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinToolbars;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Plugins;
using LanvoNo.SmartBudget.Service;
using Xunit;
using static SmartBudget.Tests.ActionsTests;

namespace SmartBudget.Tests
{
    /// <summary>Журнал документов (FormDocList) и плагины его панели — через обработчики самой формы.</summary>
    public class JournalTests
    {
        private const string Payments = "DOCUMENTS_0401060";

        #region Помощники

        /// <summary>Открывает журнал, как навигатор, и ждет загрузки панели, схемы и списка.</summary>
        private static FormDocList Open(string code, ManagerState state)
        {
            // Resolves the navigator link, then sets the global ObjectManager state the new form
            // reads; that state outlives the form, so a caller opening offline must set Connected
            // back.
            string link = NavigatorLink(code);
            ObjectManager.State = state;
            var form = new FormDocList(code, link);
            form.Show();
            WaitFor(() => Status(form).StartsWith("Всего документов"));
            return form;
        }

        private static string[] Checked(FormDocList form)
        {
            // A row counts as checked by its cell text; the numbers of checked rows come back in
            // grid order.
            return Grid(form).Rows.Cast<UltraGridRow>().Where(r => UltraGridCellIsTrue(r.Cells["checked"].Text))
                             .Select(r => r.Cells["numdoc"].Text).ToArray();
        }

        private static bool UltraGridCellIsTrue(string text)
        {
            // Accepts "1" and any casing of "true", the two spellings the checked cell can show;
            // anything else, including empty text, is unchecked.
            return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        private static string[] Numbers(FormDocList form)
        {
            // Document numbers in grid order, the order the mark tools work in.
            return Grid(form).Rows.Cast<UltraGridRow>().Select(r => r.Cells["numdoc"].Text).ToArray();
        }

        private static void Exec(string sql)
        {
            // Opens a new connection per statement and disposes it afterwards.
            using (var connection = new SqlConnection(Server.Budget))
            {
                connection.Open();
                new SqlCommand(sql, connection).ExecuteNonQuery();
            }
        }

        /// <summary>Действие с модальным окном, которое откроет вызов (таймер работает в цикле окна).</summary>
        private static void WithDialog(Action<Form> onDialog, Action call)
        {
            // Unlike the editor tests' WhenShown, any modal form matches and an exception in
            // onDialog is not captured; onDialog must close the window, or call never returns.
            var timer = new Timer { Interval = 300 };
            timer.Tick += delegate
                              {
                                  Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                                  if (dialog == null) return;
                                  timer.Stop();
                                  onDialog(dialog);
                              };
            timer.Start();
            call();
            timer.Stop();
        }

        private static object Call(object target, string method, int arg)
        {
            // Looks up the overload taking one int so reflection finds a single method even when
            // the name is overloaded.
            return target.GetType().GetMethod(method, new[] { typeof(int) }).Invoke(target, new object[] { arg });
        }

        private static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        private static T Find<T>(Control parent) where T : Control
        {
            // First match in depth-first order, or null when there is none.
            return All(parent).OfType<T>().FirstOrDefault();
        }

        #endregion

        [Fact]
        public void JournalShowsSchemaColumnsDocumentsToolbarCountAndCachedListOffline()
        {
            FormDocList form = Open(Payments, ManagerState.Connected);
            UltraGrid grid = Grid(form);
            Assert.Equal("Платежное поручение", form.Text);
            UltraGridBand band = grid.DisplayLayout.Bands[0];
            Assert.Equal("Сумма", band.Columns["summa"].Header.Caption);
            Assert.Equal("Получатель", band.Columns["corr_name"].Header.Caption);
            // The link column is present in the band but hidden.
            Assert.True(band.Columns["link"].Hidden);
            Assert.Contains("Оплата бумаги", grid.Rows.Cast<UltraGridRow>().Select(r => r.Cells["nazn"].Text));
            // The status line count equals the number of rows shown.
            Assert.Equal(string.Format("Всего документов: {0}", grid.Rows.Count), Status(form));
            var manager = Field<UltraToolbarsManager>(form, "toolbarsManager");
            // The tool's Tag holds the name of the plugin it runs.
            Assert.Equal("SmartBudget.GridSelectAll", manager.Tools["BUTTON_GALKA"].Tag);
            string[] online = Numbers(form);
            form.Close();

            // Offline, the journal lists the same numbers from the cached list, and the list
            // reports that it was not read from the service.
            FormDocList offline = Open(Payments, ManagerState.Disconnected);
            Assert.Equal(online, Numbers(offline));
            Assert.False(Field<DocumentList>(offline, "m_docList").IsFromService);
            offline.Close();
            // Puts back the global state that Open changed.
            ObjectManager.State = ManagerState.Connected;
        }

        [Fact]
        public void RefreshLoadsNewDocumentFromServerAndCountsIt()
        {
            // журнал открывается со списком из кэша (с сервера его читает обновление): без кэша число документов — серверное
            NavigatorLink(Payments);
            // The path is the user cache's Doclists folder plus the code and "_list.xml";
            // File.Delete does not throw when the file is already gone.
            File.Delete(Path.Combine(Path.Combine(Mapper.UserCachePath, "Doclists"), Payments + "_list.xml"));
            FormDocList form = Open(Payments, ManagerState.Connected);
            int count = Grid(form).Rows.Count;
            // Inserts a header row straight into the table; with 5 rows before, refresh has to
            // show 6 and the new number.
            Exec("insert into doc_header (link, object, numdoc, date_doc, summa, nazn, state, users) " +
                 "values (899, dbo.obj_id('DOCUMENTS_0401060'), 'T1', '2024-05-01', 10, 'Проверка обновления', 0, 1)");
            try
            {
                Click(form, "BUTTON_REFRESH");
                WaitFor(() => Status(form) == string.Format("Всего документов: {0}", count + 1));
                Assert.Contains("T1", Numbers(form));
                Assert.True(Field<DocumentList>(form, "m_docList").IsFromService);
            }
            finally
            {
                // Removes the inserted row and refreshes even if an assertion failed, so the count
                // can drop back to its starting value.
                Exec("delete from doc_header where link = 899");
                Click(form, "BUTTON_REFRESH");
            }
            WaitFor(() => Grid(form).Rows.Count == count);
            form.Close();
        }

        [Fact]
        public void CheckMarkToolsMarkRowsAroundActiveRow()
        {
            FormDocList form = Open(Payments, ManagerState.Connected);
            UltraGrid grid = Grid(form);
            string[] all = Numbers(form);
            Click(form, "BUTTON_GALKA");
            Assert.Equal(all, Checked(form));
            Click(form, "BUTTON_UNMARK");
            Assert.Empty(Checked(form));

            // With the active row at index 1, BUTTON_TO_CURRENT marks rows 0 and 1, and INVERSE
            // then leaves exactly the rows from index 2.
            grid.ActiveRow = grid.Rows[1];
            Click(form, "BUTTON_TO_CURRENT");
            Assert.Equal(all.Take(2), Checked(form));
            Click(form, "BUTTON_INVERSE");
            Assert.Equal(all.Skip(2), Checked(form));

            Click(form, "BUTTON_UNMARK");
            grid.ActiveRow = grid.Rows[2];
            // BUTTON_FROM_CURRENT with the active row at index 2 marks that row and every row
            // after it.
            Click(form, "BUTTON_FROM_CURRENT");
            Assert.Equal(all.Skip(2), Checked(form));

            Click(form, "BUTTON_UNMARK");
            var list = Field<DocumentList>(form, "m_docList");
            // Marks rows 1 and 3 in the list itself; BETWEEN then marks the span 1 to 3, three
            // rows.
            list.SetValue(new MultiRowCoord(DocumentList.TABLE_ALIAS, "checked", 1), "1");
            list.SetValue(new MultiRowCoord(DocumentList.TABLE_ALIAS, "checked", 3), "1");
            grid.ActiveRow = grid.Rows[2];
            Click(form, "BUTTON_BETWEEN");
            Assert.Equal(all.Skip(1).Take(3), Checked(form));
            form.Close();
        }

        [Fact]
        public void CheckPlacedInGridIsInvertedAndBareGridIsMarkedWithoutList()
        {
            FormDocList form = Open(Payments, ManagerState.Connected);
            UltraGrid grid = Grid(form);
            // щелчок по флажку: грид передает в список текст ячейки ("True")
            Field<DocumentList>(form, "m_docList").SetValue(new MultiRowCoord(DocumentList.TABLE_ALIAS, "checked", 0), "True");
            // Inversion must read "True" as checked, so only row 0 ends up unmarked.
            Click(form, "BUTTON_INVERSE");
            Assert.Equal(Numbers(form).Skip(1), Checked(form));

            // без списка документов (DOC_LIST = null) отметки ставятся прямо в гриде
            new GridSelectInverse().Execute(new object[] { null, grid });
            // Inverting the grid alone again marks only row 0.
            Assert.Equal(Numbers(form).Take(1), Checked(form));
            new GridUnSelectAll().Execute(new object[] { null, grid });
            Assert.Empty(Checked(form));
            form.Close();
        }

        [Fact]
        public void SavedColumnLayoutComesBackWhenJournalReopens()
        {
            FormDocList form = Open(Payments, ManagerState.Connected);
            UltraGridColumn summa = Grid(form).DisplayLayout.Bands[0].Columns["summa"];
            // Width and position are changed in the grid, then BUTTON_GRID_SETTINGS saves the
            // layout the reopened journal reads back.
            summa.Width = 177;
            summa.Header.VisiblePosition = 1;
            Click(form, "BUTTON_GRID_SETTINGS");
            form.Close();
            try
            {
                FormDocList reopened = Open(Payments, ManagerState.Connected);
                UltraGridColumn column = Grid(reopened).DisplayLayout.Bands[0].Columns["summa"];
                Assert.Equal(177, column.Width);
                Assert.Equal(1, column.Header.VisiblePosition);
                reopened.Close();
            }
            finally
            {
                // Deletes the saved layout so later tests start from the default one.
                File.Delete(GridSettings.GetLayoutPath(Payments));
            }
        }

        [Fact]
        public void ExportWritesGridToXlsFile()
        {
            FormDocList form = Open(Payments, ManagerState.Connected);
            // The export is named after the journal title with .xls; a stale file is deleted first
            // so File.Exists proves this run wrote it.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Платежное поручение.xls");
            File.Delete(file);
            WithDialog(dialog =>
                           {
                               // Picks the "Personal" node under the first root and confirms with
                               // OK.
                               TreeView tree = Find<TreeView>(dialog);
                               tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "Personal");
                               All(dialog).OfType<Button>().First(b => b.Text == "OK").PerformClick();
                           },
                       () => Click(form, "BUTTON_EXCEL"));
            try
            {
                Assert.True(File.Exists(file));
                // книга читается NPOI (сборка заменой Infragistics.Excel), через отражение
                Type type = Type.GetType("NPOI.HSSF.UserModel.HSSFWorkbook, NPOI.Core", true);
                object book;
                using (var stream = File.OpenRead(file))
                    book = Activator.CreateInstance(type, stream);
                // LastRowNum is the last row index, so the range has last + 1 items; rows and
                // cells that GetRow and GetCell return as null are dropped, and only the first 12
                // cells of each row are read.
                object sheet = Call(book, "GetSheetAt", 0);
                int last = (int)sheet.GetType().GetProperty("LastRowNum").GetValue(sheet);
                var cells = Enumerable.Range(0, last + 1).Select(i => Call(sheet, "GetRow", i)).Where(r => r != null)
                                      .SelectMany(r => Enumerable.Range(0, 12).Select(j => Call(r, "GetCell", j)))
                                      .Where(c => c != null).Select(c => c.ToString()).ToList();
                Assert.Contains("Назначение платежа", cells);
                Assert.Contains("Оплата бумаги", cells);
                Assert.Contains("ООО «Канцторг»", cells);
            }
            finally
            {
                File.Delete(file);
                form.Close();
            }
        }

        [Fact]
        public void PrintListShowsItsMessage()
        {
            FormDocList form = Open(Payments, ManagerState.Connected);
            string text = null;
            WithDialog(dialog =>
                           {
                               // Reads the message box's private msgbox_text field by reflection,
                               // then closes the box so the click returns.
                               text = (string)dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)
                                                    .GetValue(dialog);
                               dialog.Close();
                           },
                       () => Click(form, "BUTTON_PRINT_LIST"));
            Assert.Contains("Модуль печати списка документов в разработке", text);
            form.Close();
        }

        [Fact]
        public void LocalDocumentsAfterOneThatFailsToLoadAreListed()
        {
            FormDocList form = ActionsTests.Open(Payments);
            Check(form, "831");
            // Copying a marked document to draft creates a local document whose link starts with
            // "-".
            Click(form, "BUTTON_COPY_TO_DRAFT");
            WaitFor(() => Links(form).Any(l => l.StartsWith("-")));
            string local = Links(form).Single(l => l.StartsWith("-"));
            form.Close();
            // The local document's file is named code#link with any extension; Single throws if
            // there is not exactly one.
            string good = Directory.GetFiles(Mapper.LocalDocsPath, Payments + "#" + local + ".*").Single(), bad;
            for (int i = 1; ; i++)   // битый файл, который каталог перечисляет раньше документа
            {
                // Each try writes an unparseable "<DataSet>" file and keeps it only if GetFiles
                // lists it before the real document; otherwise it is deleted and the next number
                // is tried.
                bad = Path.Combine(Mapper.LocalDocsPath, Payments + "#-" + i + ".xml");
                File.WriteAllText(bad, "<DataSet>");
                string[] files = Directory.GetFiles(Mapper.LocalDocsPath, Payments + "#*");
                if (Array.IndexOf(files, bad) < Array.IndexOf(files, good)) break;
                File.Delete(bad);
            }
            try
            {
                form = ActionsTests.Open(Payments);
                // The local document is still listed although the file before it cannot be read.
                Assert.Contains(local, Links(form));
            }
            finally
            {
                File.Delete(bad);
                File.Delete(good);
                form.Close();
            }
        }

        [Fact]
        public void ToolbarRowWithoutToolCodeIsSkipped()
        {
            // A toolbar table with the columns the manager loads: one row with a tool code and one
            // whose obj_code is empty.
            var table = new System.Data.DataTable();
            foreach (string column in new[] { "obj_code", "title", "plugin", "icon", "obj_parent_code", "tool_type", "orders" })
                table.Columns.Add(column);
            table.Rows.Add("BUTTON_A", "Кнопка", "", "", "", "BUTTON", "1");
            table.Rows.Add("", "Без кода", "", "", "", "BUTTON", "2");
            var set = new System.Data.DataSet();
            set.Tables.Add(table);
            ToolBarManager manager = ToolBarManager.PrepareToolBarManager(Payments, false, "");
            // LoadCached takes the table instead of reading one; BuildToolBar fills a fresh
            // UltraToolbarsManager, and only the coded row becomes a tool.
            manager.LoadCached(set);
            var toolbars = new UltraToolbarsManager();
            manager.BuildToolBar(toolbars, 7);
            Assert.Equal(new[] { "BUTTON_A" }, toolbars.Toolbars[0].Tools.Cast<ToolBase>().Select(t => t.Key).ToArray());
        }
    }
}
