using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinDataSource;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinTree;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Plugins;
using LanvoNo.SmartBudget.Service;
using Xunit;

namespace SmartBudget.Tests
{
    /// <summary>
    /// Формы, открываемые из документа (плагины панели формы документа): документ загружается с сервера,
    /// плагин получает его, как от формы документа, значения проверяются в документе.
    /// </summary>
    public class DocumentFormsTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test connects and sets the user
        /// name again.
        /// </summary>
        public DocumentFormsTests()
        {
            Server.Connect();
            SmartClientSettings.UserName = "budget";
        }

        #region Помощники

        private static Document Load(string code, string link)
        {
            var schema = new DocumentSchema(code);
            // The schema has to load before a document is built on it. Load returns null when it
            // fails.
            Assert.NotNull(ObjectManager.PrepareManager(schema).Load());
            var doc = new Document(schema, link, null);
            Assert.NotNull(ObjectManager.PrepareManager(doc).Load());
            return doc;
        }

        private static string Text(IDocument doc, string alias, string field, int row = 0)
        {
            return doc.GetText(new MultiRowCoord(alias, field, row));
        }

        /// <summary>Вызов show (модальное окно T): когда окно готово (ready), выполняется act, затем окно закрывается.</summary>
        private static void Dialog<T>(Action show, Func<T, bool> ready, Action<T> act) where T : Form
        {
            // WhenShown takes the action before the readiness check, which is the opposite order
            // from this helper.
            ActionsTests.WhenShown(show, act, ready);
        }

        private static T Field<T>(object form, string name)
        {
            // Only private instance fields are found. After a rename GetField returns null and
            // this line throws NullReferenceException.
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        /// <summary>Нажатие инструмента панели формы через ее обработчик</summary>
        private static void Tool(Form form, string manager, string handler, string key)
        {
            var utm = Field<UltraToolbarsManager>(form, manager);
            // The form's click handler is called directly, with event args built from the tool
            // under key. The key has to exist in that manager's Tools.
            form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(form, new object[] { utm, new ToolClickEventArgs(utm.Tools[key]) });
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            // Nested controls are searched too. A missing name gives null rather than an
            // exception.
            return (T)parent.Controls.Find(name, true).FirstOrDefault();
        }

        /// <summary>Выбор строки в окне справочника (ListView) по тексту первой найденной ячейки</summary>
        private static void ChooseInDictionary(Action call, string value)
        {
            // Setting DialogResult on a modal form closes it, so the dialog returns OK with the
            // chosen row selected.
            Dialog<Form>(call, f => f.Modal && f.Controls.OfType<ListView>().Any(), f =>
            {
                ListView list = f.Controls.OfType<ListView>().First();
                // First throws when no cell matches. Only the first matching row is selected.
                list.Items.Cast<ListViewItem>().First(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Any(s => s.Text == value)).Selected = true;
                f.DialogResult = DialogResult.OK;
            });
        }

        #endregion

        [Fact]
        public void ShowBKSelectsPartsOfCurrentCodeAndWritesChosenCodeIntoRowOrNewRow()
        {
            Document doc = Load("DOCUMENTS_GOS_NEED", "810");
            var coord = new MultiRowCoord("spec", "NAME", 1);
            // The lambda captures the variable coord, not its value, so reassigning coord below
            // changes the target row of later calls.
            Action<string, string> choose = (button, rzpr) =>
                Dialog<FormBC>(() => new ShowBK().Execute(new object[] { doc, new[] { "5", "1" }, coord }),
                    f => Find<TabControl>(f, "tabParts").TabPages.Count == 5, f =>
                    {
                        var tabs = Find<TabControl>(f, "tabParts");
                        // The tabs open on the parts of the row's current code.
                        Assert.Equal("901", ((ListBox)tabs.TabPages[0].Controls[0]).SelectedItem);
                        Assert.Equal("0104", ((ListBox)tabs.TabPages[1].Controls[0]).SelectedItem);
                        ((ListBox)tabs.TabPages[1].Controls[0]).SelectedItem = rzpr;
                        var codes = Find<ListBox>(f, "listCodes");
                        Assert.Equal(1, codes.Items.Count);
                        Assert.Equal("90105020100000000244", codes.GetItemText(codes.Items[0]));
                        codes.SelectedIndex = 0;
                        Find<Button>(f, button).PerformClick();
                    });
            choose("buttonSelect", "0502");
            // KBK and KBK_NAME hold different values: 721 is stored, and the 20-digit code is its
            // text.
            Assert.Equal("721", Text(doc, "spec", "KBK", 1));
            Assert.Equal("90105020100000000244", Text(doc, "spec", "KBK_NAME", 1));

            coord = new MultiRowCoord("spec", "NAME", 0);
            // buttonAdd writes into a new row (index 2), not into row 0 from coord. Row 0 keeps
            // 720.
            choose("buttonAdd", "0502");
            Assert.Equal(3, doc.GetRowCount("spec"));
            Assert.Equal("721", Text(doc, "spec", "KBK", 2));
            Assert.Equal("720", Text(doc, "spec", "KBK", 0));
        }

        [Fact]
        public void ViewBasisAddsDeletesAndSavesBasisRowsIntoDocument()
        {
            Document doc = Load("DOCUMENTS_GOS_NEED", "810");
            Assert.Equal(2, doc.GetRowCount("basis"));
            Dialog<FormBasis>(() => new showbasises().Execute(new object[] { doc, new[] { "3" } }),
                f => Field<BasisesDocument>(f, "m_basisDoc") != null, f =>
                {
                    // Rows are edited in the form's own basis document. doc is checked only after
                    // SAVE.
                    BasisesDocument basis = Field<BasisesDocument>(f, "m_basisDoc");
                    Assert.Equal(2, basis.GetRowCount("basis"));
                    Tool(f, "utm", "utm_ToolClick", "ADD_LINE");
                    // After ADD_LINE the new row has index 2.
                    Assert.True(basis.SetValue(new MultiRowCoord("basis", "NAME", 2), "Акт сверки"));
                    var grid = Find<DataGridView>(f, "GRID_BASIS");
                    Assert.Equal(3, grid.Rows.Count);
                    // DEL_LINE removes the current row. Row 1 is made current and the message
                    // queue is pumped first, so the grid has applied the change.
                    grid.Focus();
                    grid.CurrentCell = grid.Rows[1].Cells[0];
                    Application.DoEvents();
                    Tool(f, "utm", "utm_ToolClick", "DEL_LINE");
                    Assert.Equal(new[] { "Договор поставки канцтоваров", "Акт сверки" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["NAME"].Value.ToString()));
                    Tool(f, "utm", "utm_ToolClick", "SAVE");
                });
            // The count is 2 + 1 − 1, with the second original row replaced by the added one.
            Assert.Equal(2, doc.GetRowCount("basis"));
            Assert.Equal("Договор поставки канцтоваров", Text(doc, "basis", "NAME", 0));
            Assert.Equal("15-К", Text(doc, "basis", "BNUM", 0));
            Assert.Equal("Акт сверки", Text(doc, "basis", "NAME", 1));

            // кнопки до загрузки схемы оснований (окно еще не показано): документ не меняется, окно не закрывается
            using (var form = new FormBasis(doc, 3))
            {
                // The form has not been shown, so its basis document is not loaded. Every tool
                // must be a no-op, and SAVE must not close or dispose the form.
                foreach (string key in new[] { "ADD_LINE", "DEL_LINE", "SAVE" })
                    Tool(form, "utm", "utm_ToolClick", key);
                Assert.False(form.IsDisposed);
            }
            Assert.Equal(2, doc.GetRowCount("basis"));
            Assert.Equal("15-К", Text(doc, "basis", "BNUM", 0));
        }

        [Fact]
        public void AdditionalEntriesSavesIntoDocumentAndCacheAndAutofillsAnotherDocument()
        {
            Document doc = Load("DOCUMENTS_GOS_NEED", "810");
            Func<FormAdditionalEntries, UltraDataRow> noteRow = f =>
                ((UltraDataSource)Field<UltraGrid>(f, "ultraGrid").DataSource).Rows.Cast<UltraDataRow>().Single(r => (string)r[0] == "Обоснование");
            // The grid counts as loaded once a DataSource is assigned.
            Func<FormAdditionalEntries, bool> loaded = f => Field<UltraGrid>(f, "ultraGrid").DataSource != null;
            Dialog<FormAdditionalEntries>(() => new AdditionalEntries().Execute(new object[] { doc }), loaded, f =>
            {
                Assert.Equal("Обеспечение канцтоварами на I квартал", noteRow(f)[1]);
                // The date is compared through ToShortDateString, so the expected text follows the
                // current culture.
                Assert.Equal(new DateTime(2024, 2, 15).ToShortDateString(),
                             ((UltraDataSource)Field<UltraGrid>(f, "ultraGrid").DataSource).Rows.Cast<UltraDataRow>().Single(r => (string)r[0] == "Срок поставки")[1]);
                noteRow(f)[1] = "Канцтовары на год";
                Tool(f, "ultraToolbarsManager1", "ultraToolbarsManager1_ToolClick", "ButtonToolSave");
            });
            Assert.Equal("Канцтовары на год", Text(doc, "doc", "NOTE"));
            // Saving also writes the entries to an XML file named after the schema code, which
            // other documents of the schema can fill from.
            Assert.True(File.Exists(Path.Combine(Mapper.AdditionalEntriesPath, "DOCUMENTS_GOS_NEED_additional_data.xml")));

            Document other = Load("DOCUMENTS_GOS_NEED", "811");
            Dialog<FormAdditionalEntries>(() => new AdditionalEntries().Execute(new object[] { other }), loaded, f =>
            {
                // fillButton fills the grid from the file saved for the same schema.
                Tool(f, "ultraToolbarsManager1", "ultraToolbarsManager1_ToolClick", "fillButton");
                Assert.Equal("Канцтовары на год", Field<UltraGrid>(f, "ultraGrid").Rows.Cast<UltraGridRow>()
                                                                          .Single(r => r.Cells[0].Text == "Обоснование").Cells[1].Text);
            });
            // Only the grid is filled. The form was not saved, so the other document keeps its own
            // NOTE.
            Assert.Equal("Картриджи для принтеров", Text(other, "doc", "NOTE"));
        }

        [Fact]
        public void ViewOperationTreeShowsRelatedOperationsSearchesAndNodeJournal()
        {
            Document doc = Load("DOCUMENTS_GOS_NEED", "810");
            Dialog<FormOperationTree>(
                () => new ViewOperationTree().Execute(new object[] { doc, new[] { "2", "OPER" }, new MultiRowCoord("spec", "NAME", 0) }),
                f => Field<UltraTree>(f, "operTree").Nodes.Count > 0, f =>
                {
                    UltraTreeNode root = Field<UltraTree>(f, "operTree").Nodes[0];
                    Assert.Equal("100 Принятие обязательства", root.Text);
                    Assert.Equal(new[] { "101 Поставка товаров по договору", "103 Возврат аванса" }, root.Nodes.Cast<UltraTreeNode>().Select(n => n.Text));
                    Assert.Equal("102 Оплата поставщику", root.Nodes[0].Nodes[0].Text);
                    // The search text is lowercase and still matches node 102, so the match
                    // ignores case. A match makes the node active.
                    Assert.True(f.Search(new[] { "", "0", "0", "0" }, new[] { "Название", "NAME", "=", "102 оплата поставщику" }));
                    Assert.Equal("102 Оплата поставщику", Field<UltraTree>(f, "operTree").ActiveNode.Text);
                    Assert.False(f.Search(new[] { "", "0", "0", "0" }, new[] { "Название", "NAME", "=", "999" }));
                    // The node Tag joins the two values that FormOperationJournal takes in the
                    // next test, separated by @.
                    Assert.Equal("901@DICTIONARY_OPER_PROV", root.Nodes[0].Tag);

                    // «Обновить» второй раз, пока дерево еще загружается
                    Tool(f, "utm", "utm_ToolClick", "refreshButton");
                    // A second refresh while the first is still loading must leave exactly one
                    // root. Single fails on duplicates.
                    Tool(f, "utm", "utm_ToolClick", "refreshButton");
                    ActionsTests.WaitFor(() => Field<UltraTree>(f, "operTree").Nodes.Count > 0);
                    Assert.Equal("100 Принятие обязательства", Field<UltraTree>(f, "operTree").Nodes.Cast<UltraTreeNode>().Single().Text);
                });
        }

        [Fact]
        public void OperationJournalShowsSystemEventsOfTreeNode()
        {
            var journal = new FormOperationJournal("901", "DICTIONARY_OPER_PROV");
            journal.Show();
            var grid = Field<UltraGrid>(journal, "journalGrid");
            // The journal loads asynchronously. Its rows are read only after the DataSource is
            // set.
            ActionsTests.WaitFor(() => grid.DataSource != null);
            Assert.Equal(new[] { "Операция добавлена", "Изменены счета дебета и кредита" },
                         grid.Rows.Cast<UltraGridRow>().Select(r => r.Cells["Событие"].Text));
            journal.Close();
        }

        [Fact]
        public void OperationTreeChangesAndResetsOperationOfRowAndOfAllRows()
        {
            Document doc = Load("DOCUMENTS_GOS_NEED", "810");
            string[] args = { "2", "OPER" };
            Func<int, object[]> call = row => new object[] { doc, args, new MultiRowCoord("spec", "NAME", row) };

            // Change applies only to the coord row (1). Row 0 keeps operation 101.
            ChooseInDictionary(() => new OperationTreeChange().Execute(call(1)), "102");
            // Choosing an operation also fills its short name and its debit and credit accounts.
            Assert.Equal(new[] { "102", "Оплата поставщику", "030234000", "020111000" },
                         new[] { "OPER", "OPER_SNAME", "CDEBIT", "CCREDIT" }.Select(c => Text(doc, "spec", c, 1)));
            Assert.Equal("101", Text(doc, "spec", "OPER", 0));

            // ResetAll clears every row, whichever row coord names.
            new OperationTreeResetAll().Execute(call(0));
            Assert.Equal(new[] { "", "" }, new[] { 0, 1 }.Select(r => Text(doc, "spec", "OPER", r)));

            // ChangeAll writes the chosen operation into every row.
            ChooseInDictionary(() => new OperationTreeChangeAll().Execute(call(0)), "103");
            Assert.Equal(new[] { "020634000", "020634000" }, new[] { 0, 1 }.Select(r => Text(doc, "spec", "CCREDIT", r)));

            // Reset clears only the coord row (0), including its accounts. Row 1 keeps 103.
            new OperationTreeReset().Execute(call(0));
            Assert.Equal(new[] { "", "103" }, new[] { 0, 1 }.Select(r => Text(doc, "spec", "OPER", r)));
            Assert.Equal("", Text(doc, "spec", "CDEBIT", 0));
        }
    }
}
