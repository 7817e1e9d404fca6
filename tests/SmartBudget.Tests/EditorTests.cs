/*
 * Drives the document editor form end to end against a database reached through Server.Budget.
 * Each test opens a FormDocument, either through the NewDocument or EditDocument plugin or by
 * constructing one, and then acts on it through toolbar clicks, through plugins run with arguments
 * from the form's ArgResolver, or by writing straight into the Document. It then checks the form's
 * controls, the document's state and rows read back with raw SQL. Application.DoEvents pumps the
 * message loop so synchronous loads, saves and closings settle before asserting, and a timer-based
 * helper acts inside modal windows that a call opens. Changes to existing seed rows are undone in
 * finally blocks, and rows a test creates are deleted by their link.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Win.UltraWinDataSource;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinTree;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Plugins;
using LanvoNo.SmartBudget.Service;
using Xunit;

namespace SmartBudget.Tests
{
    /// <summary>Форма документа (FormDocument) и плагины ее панели — с аргументами от ArgResolver формы.</summary>
    public class EditorTests
    {
        /// <summary>
        /// Object codes of the two document schemas under test; the asserted form titles show the
        /// first as a payment order and the second as a purchase request.
        /// </summary>
        private const string Payments = "DOCUMENTS_0401060";
        private const string Needs = "DOCUMENTS_GOS_NEED";

        #region Помощники

        private static DocumentSchema Schema(string code)
        {
            // Connects before every schema load, so each test can run on its own without a prior
            // connection.
            Server.Connect();
            // IsCacheable is switched off before loading, and the assert fails the test at once if
            // the manager's Load returns null.
            var schema = new DocumentSchema(code) { IsCacheable = false };
            Assert.NotNull(ObjectManager.PrepareManager(schema).Load());
            return schema;
        }

        /// <summary>Последняя открытая форма документа (ее загрузка синхронна)</summary>
        private static FormDocument Opened()
        {
            // Pumps pending messages first so a form shown by the preceding plugin is registered
            // in OpenForms; Last picks the most recently opened document form and throws if none
            // is open.
            Application.DoEvents();
            return Application.OpenForms.OfType<FormDocument>().Last();
        }

        /// <summary>Плагин с параметрами от ArgResolver формы, как Utils.ExecutePlugin</summary>
        private static object Run<T>(FormDocument form, params string[] args) where T : IPluginInterface, new()
        {
            // Reads the comma-separated parameter names from the plugin's CallParametersAttribute;
            // indexing [0] means a plugin without the attribute throws here.
            var names = ((CallParametersAttribute)typeof(T).GetCustomAttributes(typeof(CallParametersAttribute), false)[0]).methodParams;
            // Each trimmed name is resolved by the form in order, with an empty second argument
            // and the test's extra args, so the array lines up position by position with what
            // Execute expects.
            object[] parameters = names.Split(',').Select(n => form.ArgResolver(n.Trim(), "", args)).ToArray();
            object result = new T().Execute(parameters);
            // Pumps messages so windows the plugin opened or closed settle before the caller
            // asserts on them.
            Application.DoEvents();
            return result;
        }

        private static TextBox Field(Form form, string objCode)
        {
            // Searches the whole control tree, not just direct children; Single throws if no text
            // box or more than one has that name.
            return All(form).OfType<TextBox>().Single(t => t.Name == objCode);
        }

        private static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            // Depth-first with each parent before its descendants, built lazily by recursing into
            // every child's own Controls.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        private static object Scalar(string sql)
        {
            // Opens a new connection per query and disposes it on return; ExecuteScalar yields the
            // first column of the first row, or null when there is none, so callers also use it
            // for deletes and updates whose result they ignore.
            using (var connection = new SqlConnection(Server.Budget))
            {
                connection.Open();
                return new SqlCommand(sql, connection).ExecuteScalar();
            }
        }

        /// <summary>Закрывает окна протоколов и возвращает их число</summary>
        private static int Protocol()
        {
            Application.DoEvents();
            // Copied to an array before closing, because closing removes forms from OpenForms
            // while it would still be enumerated.
            Form[] prints = Application.OpenForms.OfType<FormPrint>().Cast<Form>().ToArray();
            foreach (Form p in prints) p.Close();
            // The count lets tests assert that exactly one protocol window appeared for an action.
            return prints.Length;
        }

        /// <summary>Действие в модальном окне T, которое откроет вызов</summary>
        private static void WhenShown<T>(Action show, Action<T> act) where T : Form
        {
            // An exception thrown in the timer callback would surface in the message loop rather
            // than here, so it is captured and rethrown after show returns.
            Exception error = null;
            // The Windows Forms timer ticks on the UI thread, including inside the modal loop that
            // show starts, so act runs while show is still blocked.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // Only a visible modal form of type T counts, which skips forms of the same type
                // that are open non-modally, such as the document form the click came from.
                T form = Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible && f.Modal);
                if (form == null) return;
                // Stopping before act keeps a later tick from handling the same window a second
                // time.
                timer.Stop();
                try { act(form); }
                catch (Exception ex) { error = ex; form.Close(); }
            };
            timer.Start();
            show();
            // Stops the timer also when no window appeared during the call.
            timer.Stop();
            if (error != null) throw new Exception("Ошибка в окне " + typeof(T).Name, error);
        }

        #endregion

        /// <summary>
        /// Follows a new request from creation to execution: a save refused by control, one
        /// specification row filled in, a local save, a server save with its totals, a
        /// recalculation and an execution that closes the form.
        /// </summary>
        [Fact]
        public void NewDocumentFilledRowSavedLocallyThenToServer_ControlRejectionShowsProtocol()
        {
            DocumentSchema schema = Schema(Needs);
            // NewDocument takes the schema and a null second argument; the form it opens is picked
            // up by Opened.
            new NewDocument().Execute(new object[] { schema, null });
            FormDocument form = Opened();
            Document doc = form.Document;
            Assert.Equal("Заявка на закупку (новый)", form.Text);

            // пустая спецификация: контроль отклоняет, протокол показан, документ не сохранен
            Assert.Equal(false, Run<SaveOtherOrganisation>(form));
            Assert.Equal(1, Protocol());
            // A link of "0" means the document has not been saved anywhere yet.
            Assert.Equal("0", doc.Link);

            // The grid is focused and messages pumped before AddLine, so the line is added to the
            // specification grid the form sees as active.
            var grid = All(form).OfType<DataGridView>().Single(g => g.Name == "GRID_SPEC");
            grid.Focus();
            Application.DoEvents();
            Run<AddLine>(form);
            Assert.Equal(1, grid.Rows.Count);
            // Values go straight into the document by alias, column and row index; 10 units at 2.5
            // give the 25 later read back from the header.
            doc.SetValue(new MultiRowCoord("spec", "NAME", 0), "Скрепки");
            doc.SetValue(new MultiRowCoord("spec", "KBK", 0), 720);
            doc.SetValue(new MultiRowCoord("spec", "KOL", 0), 10m);
            doc.SetValue(new MultiRowCoord("spec", "PRICE", 0), 2.5m);

            // поле, в котором идет ввод, записывается в документ перед сохранением с панели
            TextBox note = Field(form, "EDIT_DOC_NOTE");
            note.Focus();
            note.Text = "Тестовая заявка редактора";
            ActionsTests.Click(form, "BUTTON_SAVE");
            // A local save gives the document a negative link and keeps it in the cache.
            Assert.StartsWith("-", doc.Link);
            Assert.True(doc.IsCached);
            Assert.Equal("Тестовая заявка редактора", doc.GetText(new DataCoordinates("doc", "NOTE")));
            // Kept so the test can check that the local copy leaves the cache once the server save
            // succeeds.
            string local = doc.Link;

            // The second plugin save goes to the server and returns true; it still shows one
            // protocol window.
            Assert.Equal(true, Run<SaveOtherOrganisation>(form));
            Assert.Equal(1, Protocol());
            Assert.True(doc.IsServerDocument);
            // A new Document on the old local link serves only as the key for the cache lookup.
            Assert.False(ObjectManager.IsCached(new Document(schema, local, null)));
            // The header total is 10 × 2.5 = 25 from the single row entered above.
            Assert.Equal(25m, Convert.ToDecimal(Scalar("select summa from doc_header where link = " + doc.Link)));
            Assert.Equal("Скрепки", Scalar("select name from doc_rows where link_up = " + doc.Link));
            // сумма строки следует за количеством; форма показывает сохраненное сервером
            ActionsTests.Click(form, "BUTTON_KOL_ALL");
            // BUTTON_KOL_ALL sets every row's quantity to 1, so after the server save the row sum
            // is 1 × 2.5 = 2.5, shown as "2,50" in the header field and as 2.5 in the grid cell.
            ActionsTests.Click(form, "BUTTON_SAVE_SERVER");
            Assert.Equal(1, Protocol());
            Assert.Equal(2.5m, Convert.ToDecimal(Scalar("select summa from doc_rows where link_up = " + doc.Link)));
            Assert.Equal("2,50", Field(form, "EDIT_DOC_SUMMA").Text);
            Assert.Equal(2.5m, Convert.ToDecimal(grid.Rows[0].Cells["SUMMA"].Value));
            // Executing the document returns true and disposes the form.
            Assert.Equal(true, Run<ExecuteDocument>(form));
            Assert.True(form.IsDisposed);
            // Deletes the rows before the header they point to through link_up.
            Scalar("delete from doc_rows where link_up = " + doc.Link + "; delete from doc_header where link = " + doc.Link);
            ObjectManager.DeleteFromCache(doc);   // ExecuteDocument сохранил документ и в кэше
        }

        /// <summary>
        /// Edits an existing payment order, saves it through the plugin, checks the changed purpose
        /// in the header row, then closes the form through CloseDocument.
        /// </summary>
        [Fact]
        public void EditDocumentLoadsValuesChangesSavesThroughSaveDocAndCloses()
        {
            DocumentSchema schema = Schema(Payments);
            // The link is passed as "802," with a trailing comma; after saving, the document's
            // link reads plain "802".
            new EditDocument().Execute(new object[] { "802,", schema, null });
            FormDocument form = Opened();
            Assert.Equal("Платежное поручение № 3", form.Text);
            TextBox nazn = Field(form, "EDIT_DOC_NAZN");
            Assert.Equal("Оплата ремонта оргтехники", nazn.Text);
            Assert.Equal("ИП Петров Сергей Николаевич", Field(form, "EDIT_DOC_CORR").Text);
            nazn.Text = "Оплата ремонта принтера";
            try
            {
                Assert.Equal(true, Run<SaveOtherOrganisation>(form));
                Assert.Equal(1, Protocol());
                Assert.Equal("802", form.Document.Link);
                Assert.Equal("Оплата ремонта принтера", Scalar("select nazn from doc_header where link = 802"));
            }
            finally
            {
                // Restores the seeded purpose even when an assertion fails, so later tests read
                // this document unchanged.
                Scalar("update doc_header set nazn = 'Оплата ремонта оргтехники' where link = 802");
            }
            // Runs after the finally, so a failed assertion above leaves the form open.
            Run<CloseDocument>(form);
            Assert.True(form.IsDisposed);
        }

        /// <summary>
        /// Deletes rows from a two-row request specification in two situations, then deletes a tree
        /// node through EditControl.
        /// </summary>
        [Fact]
        public void RowsAddAndDeleteSelectedRowAndTreeControlEdits()
        {
            new EditDocument().Execute(new object[] { "810", Schema(Needs), null });
            FormDocument form = Opened();
            var grid = All(form).OfType<DataGridView>().Single(g => g.Name == "GRID_SPEC");
            // The seeded request starts with two specification rows.
            Assert.Equal(2, grid.Rows.Count);
            grid.Focus();
            Application.DoEvents();
            grid.Rows[1].Selected = true;   // выделение строки ее заголовком; текущая ячейка — в первой строке
            // Only the selected second row is removed even though the current cell sits in the
            // first row, which is the one left.
            ActionsTests.Click(form, "BUTTON_DEL_LINE");
            Assert.Equal(new[] { "Бумага А4, пачка" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value.ToString()));
            ActionsTests.Click(form, "BUTTON_ADD_LINE");
            // The count is read from the document, so the added line exists in the data and not
            // only in the grid.
            Assert.Equal(2, form.Document.GetRowCount("spec"));
            grid.CurrentCell = grid.Rows[1].Cells[0];
            grid.BeginEdit(true);   // строка удаляется во время правки ячейки
            grid.EditingControl.Text = "Ручка гелевая";
            ActionsTests.Click(form, "BUTTON_DEL_LINE");
            // Deleting the row also ends the cell edit, and the text typed into it does not
            // survive as a row: one row remains.
            Assert.False(grid.IsCurrentCellInEditMode);
            Assert.Equal(1, form.Document.GetRowCount("spec"));
            form.Close();

            // EditControl also works on a bare UltraTree; with the parent node selected, "delete"
            // removes it together with its child, leaving no nodes.
            var tree = new UltraTree();
            tree.Nodes.Add("a", "А").Nodes.Add("b", "Б");
            tree.Nodes["a"].Selected = true;
            new EditControl().Execute(new object[] { tree, new[] { "delete" } });
            Assert.Equal(0, tree.Nodes.Count);
        }

        /// <summary>
        /// Runs the basis-register, quantity, bases-to-specification and supplier-attribute buttons
        /// on a seeded request in turn and checks the document after each.
        /// </summary>
        [Fact]
        public void BasisRegisterQuantityInAllRowsSupplierAttributesAndBasesToSpecificationFromButtons()
        {
            new EditDocument().Execute(new object[] { "810", Schema(Needs), null });
            FormDocument form = Opened();
            Document doc = form.Document;
            try
            {
                // реестр оснований: строка с наименованием — обоснованием шапки и датой документа
                ActionsTests.Click(form, "BUTTON_ALIAS_ADD");
                // The seeded request has two basis rows, so the added one sits at index 2.
                Assert.Equal(3, doc.GetRowCount("basis"));
                Assert.Equal("Обеспечение канцтоварами на I квартал", doc.GetText(new MultiRowCoord("basis", "NAME", 2)));
                Assert.Equal(new DateTime(2024, 1, 20), doc.GetValue(new MultiRowCoord("basis", "BDATE", 2)));
                // After the document date changes, BUTTON_ALIAS_EDIT rewrites the date of the same
                // row instead of adding one, so the count stays at 3.
                doc.SetValue(new DataCoordinates("doc", "DATE_DOC"), new DateTime(2024, 1, 25));
                ActionsTests.Click(form, "BUTTON_ALIAS_EDIT");
                Assert.Equal(3, doc.GetRowCount("basis"));
                Assert.Equal(new DateTime(2024, 1, 25), doc.GetValue(new MultiRowCoord("basis", "BDATE", 2)));
                // Deleting the register entry brings the basis table back to its two seeded rows.
                ActionsTests.Click(form, "BUTTON_ALIAS_DEL");
                Assert.Equal(2, doc.GetRowCount("basis"));

                ActionsTests.Click(form, "BUTTON_KOL_ALL");
                // Every specification row's quantity becomes 1.
                Assert.Equal(new[] { 1m, 1m }, new[] { 0, 1 }.Select(r => Convert.ToDecimal(doc.GetValue(new MultiRowCoord("spec", "KOL", r)))));
                // Moving bases to the specification empties the basis table and appends one
                // specification row per basis after the two existing ones, four in all.
                ActionsTests.Click(form, "BUTTON_BASIS_SPEC");
                Assert.Equal(0, doc.GetRowCount("basis"));
                Assert.Equal(new[] { "Бумага А4, пачка", "Ручка шариковая", "Договор поставки канцтоваров", "Счет на оплату" },
                             All(form).OfType<DataGridView>().Single(g => g.Name == "GRID_SPEC").Rows.Cast<DataGridViewRow>().Select(r => r.Cells["NAME"].Value.ToString()));

                // Supplier attributes fill the BOSS and BUH_FIO fields of the form.
                ActionsTests.Click(form, "BUTTON_CORR_ATTR");
                Assert.Equal("Сидоров А. В.", Field(form, "EDIT_DOC_BOSS").Text);
                Assert.Equal("Кузнецова Е. П.", Field(form, "EDIT_DOC_BUH_FIO").Text);
            }
            finally
            {
                // Closes the form even when an assertion fails; this test requests no save.
                form.Close();
            }
        }

        [Fact]
        public void SaveToServerAndCloseFromButtonsOfNewPaymentOrderAndEditedRequest()
        {
            // Builds an unsaved payment order in memory (link "0") and opens it in a FormDocument
            // directly, without a plugin.
            var doc = new Document(Schema(Payments), "0", null);
            doc.SetValue(new DataCoordinates("doc", "CORR"), 701);
            doc.SetValue(new DataCoordinates("doc", "KBK"), 721);
            doc.SetValue(new DataCoordinates("doc", "SUMMA"), 100m);
            doc.SetValue(new DataCoordinates("doc", "NAZN"), "Проверка AddDocSave");
            var form = new FormDocument(doc, false);
            form.Show();
            // BUTTON_ADD_SAVE saves to the server and closes the form; the protocol window is
            // closed without counting it.
            ActionsTests.Click(form, "BUTTON_ADD_SAVE");
            Protocol();
            Assert.True(form.IsDisposed);
            Assert.True(doc.IsServerDocument);
            Assert.Equal("Проверка AddDocSave", Scalar("select nazn from doc_header where link = " + doc.Link));
            // Removes the header row the save created, found by the link the save assigned.
            Scalar("delete from doc_header where link = " + doc.Link);

            // The second half does the same for an existing request through BUTTON_EDIT_SAVE.
            new EditDocument().Execute(new object[] { "811", Schema(Needs), null });
            FormDocument edit = Opened();
            // The note is set without focusing the field.
            Field(edit, "EDIT_DOC_NOTE").Text = "Проверка EditDocSave";
            try
            {
                ActionsTests.Click(edit, "BUTTON_EDIT_SAVE");
                Protocol();
                Assert.True(edit.IsDisposed);
                Assert.Equal("Проверка EditDocSave", Scalar("select note from doc_header where link = 811"));
            }
            finally
            {
                // Restores the seeded note even if the save failed.
                Scalar("update doc_header set note = 'Картриджи для принтеров' where link = 811");
                edit.Close();
            }
        }

        /// <summary>
        /// Opens documents in separate windows from three places: a journal row, a request's
        /// new-payment button and the journal's initial-document button inside an MDI container.
        /// </summary>
        [Fact]
        public void DocumentInSeparateWindowFromJournalPaymentOrderDialogFromRequestAndInitialForm()
        {
            FormDocList journal = ActionsTests.Open(Payments);
            try
            {
                // Marks the journal row with that link before the button acts on the marked rows.
                ActionsTests.Check(journal, "801");
                // BUTTON_CHILD_NODE opens the marked document in a window of its own.
                ActionsTests.Click(journal, "BUTTON_CHILD_NODE");
                FormDocument child = Opened();
                Assert.Equal("Оплата теплоснабжения за январь 2024", Field(child, "EDIT_DOC_NAZN").Text);
                child.Close();
            }
            finally
            {
                journal.Close();
            }

            new EditDocument().Execute(new object[] { "811", Schema(Needs), null });
            FormDocument request = Opened();
            // The new payment order opens modally from the request; its width and title are
            // checked, then it is closed so the click returns.
            WhenShown<FormDocument>(() => ActionsTests.Click(request, "BUTTON_NEW_PAYMENT"),
                                    f => { Assert.Equal(320, f.Width); Assert.Equal("Платежное поручение (новый)", f.Text); f.Close(); });
            request.Close();

            // «Первоисточник по отмеченным» с панели журнала — дочернего окна MDI-контейнера, как в главном окне
            var main = new Form { IsMdiContainer = true };
            main.Show();
            journal = ActionsTests.Open(Payments);
            try
            {
                Assert.Same(main, journal.MdiParent);
                // Two rows are marked, yet one modal window opens, with a schema code that differs
                // from the journal's own.
                ActionsTests.Check(journal, "831", "803");
                WhenShown<FormDocument>(() => ActionsTests.Click(journal, "BUTTON_INITIAL"),
                                        f =>
                                            {
                                                Assert.Equal("Оплата бумаги", Field(f, "EDIT_DOC_NAZN").Text);   // 803 — меньший из линков
                                                Assert.Equal("DOCUMENTS_X401002_SHOW", f.Document.Schema.ObjectCode);
                                                f.Close();
                                            });
            }
            finally
            {
                // Closes the journal before its container.
                journal.Close();
                main.Close();
            }
        }

        /// <summary>
        /// Fills entries in the additional-entries window, then checks they reach the form fields
        /// and, after a server save, the header row.
        /// </summary>
        [Fact]
        public void ValuesWrittenByAdditionalEntriesShownInFormAndSavedToServer()
        {
            new EditDocument().Execute(new object[] { "811", Schema(Needs), null });
            FormDocument form = Opened();
            try
            {
                // The ActionsTests variant of WhenShown takes a readiness check as well, here that
                // the grid has a DataSource, so values are written only once the window has loaded
                // its rows.
                ActionsTests.WhenShown<FormAdditionalEntries>(() => ActionsTests.Click(form, "BUTTON_ADD_ATTR"), f =>
                {
                    // Each row holds a caption in column 0 and its value in column 1; Single fails
                    // if a caption is missing or repeated.
                    var rows = ((UltraDataSource)ActionsTests.Field<UltraGrid>(f, "ultraGrid").DataSource).Rows.Cast<UltraDataRow>().ToArray();
                    rows.Single(r => (string)r[0] == "Обоснование")[1] = "Картриджи на полугодие";
                    rows.Single(r => (string)r[0] == "Срок поставки")[1] = "02.05.2024";
                    ActionsTests.Press(f, "Сохранить");
                }, f => ActionsTests.Field<UltraGrid>(f, "ultraGrid").DataSource != null);
                // Values written through the window show up in the form fields as soon as it
                // closes.
                Assert.Equal("Картриджи на полугодие", Field(form, "EDIT_DOC_NOTE").Text);
                Assert.Equal("02.05.2024", Field(form, "EDIT_DOC_DATE_PLAN").Text);
                ActionsTests.Click(form, "BUTTON_SAVE_SERVER");
                Assert.Equal(1, Protocol());
                Assert.Equal("Картриджи на полугодие", Scalar("select note from doc_header where link = 811"));
                // The day-first text typed in the window is stored as the DateTime the assertion
                // builds.
                Assert.Equal(new DateTime(2024, 5, 2), Scalar("select date_plan from doc_header where link = 811"));
            }
            finally
            {
                // Restores both seeded header values even when an assertion fails.
                Scalar("update doc_header set note = 'Картриджи для принтеров', date_plan = '2024-04-01' where link = 811");
                form.Close();
            }
        }

        /// <summary>
        /// Edits the budget-mode window's account and correction fields and checks they are written
        /// back into the document, then checks that saving before the schema loads changes nothing.
        /// </summary>
        [Fact]
        public void BudgetModeButtonShowsSavedAccountAndCorrectionAndWritesEditedBack()
        {
            new EditDocument().Execute(new object[] { "800", Schema(Payments), null });
            FormDocument form = Opened();
            // The readiness check waits until the account text box exists, so the fields are read
            // only after the window has filled them.
            ActionsTests.WhenShown<FormBudgetMode>(() => ActionsTests.Click(form, "BUTTON_BUDGET_MODE"), f =>
            {
                TextBox account = Field(f, "column_doc_budg_account");
                Assert.Equal("40201810000000000001", account.Text);
                Assert.Equal("0", Field(f, "column_doc_budg_ccorr").Text);
                account.Text = "40201810000000000002";
                Field(f, "column_doc_budg_ccorr").Text = "1";
                ActionsTests.Click(f, "saveTool");
            }, f => All(f).OfType<TextBox>().Any(t => t.Name == "column_doc_budg_account"));
            // saveTool writes the edited values into the document's BACCOUNT and BCORR fields; no
            // server save follows here.
            Assert.Equal("40201810000000000002", form.Document.GetText(new DataCoordinates("doc", "BACCOUNT")));
            Assert.Equal("1", form.Document.GetText(new DataCoordinates("doc", "BCORR")));
            // «Сохранить» до загрузки схемы счета: окно закрывается, документ не меняется
            var early = new FormBudgetMode(form.Document, null);
            ActionsTests.Click(early, "saveTool");
            // Either outcome counts as closing: disposed or merely hidden.
            Assert.True(early.IsDisposed || !early.Visible);
            Assert.Equal("40201810000000000002", form.Document.GetText(new DataCoordinates("doc", "BACCOUNT")));
            form.Close();
        }

        /// <summary>Ввод текста в ячейку грида, как с клавиатуры: правка ячейки и ее окончание</summary>
        private static void Type(DataGridView grid, int row, string column, string text)
        {
            grid.Focus();
            // CurrentCell moves to the cell first; BeginEdit(true) selects the existing text so
            // the new text replaces it.
            grid.CurrentCell = grid.Rows[row].Cells[column];
            grid.BeginEdit(true);
            grid.EditingControl.Text = text;
            // EndEdit commits through the grid's parsing and validation, the same path as leaving
            // the cell.
            grid.EndEdit();
            Application.DoEvents();
        }

        /// <summary>
        /// Types a date into a text field and a date into a grid cell, saves to the server and
        /// checks both columns hold exactly those dates.
        /// </summary>
        [Fact]
        public void DatesTypedInFieldAndInCellSavedAsTheseDates()
        {
            new EditDocument().Execute(new object[] { "811", Schema(Needs), null });
            FormDocument form = Opened();
            try
            {
                TextBox plan = Field(form, "EDIT_DOC_DATE_PLAN");
                // Focused and typed but not left, so the save has to pick up the date from a field
                // still in edit.
                plan.Focus();
                plan.Text = "02.01.2030";
                var grid = All(form).OfType<DataGridView>().Single(g => g.Name == "GRID_BASIS");
                // Focusing the basis grid makes BUTTON_ADD_LINE add a basis row, the one deleted
                // again by its calias in the finally.
                grid.Focus();
                ActionsTests.Click(form, "BUTTON_ADD_LINE");
                Type(grid, 0, "NAME", "Письмо");
                Type(grid, 0, "BDATE", "05.02.2024");
                // After commit the cell still shows the day-first text it was given.
                Assert.Equal("05.02.2024", grid.Rows[0].Cells["BDATE"].FormattedValue);
                ActionsTests.Click(form, "BUTTON_SAVE_SERVER");
                Assert.Equal(1, Protocol());
                Assert.Equal(new DateTime(2030, 1, 2), Scalar("select date_plan from doc_header where link = 811"));
                Assert.Equal(new DateTime(2024, 2, 5), Scalar("select bdate from doc_rows where link_up = 811 and calias = 'basis'"));
            }
            finally
            {
                // Removes the added basis rows and restores the seeded planned date even when an
                // assertion fails.
                Scalar("delete from doc_rows where link_up = 811 and calias = 'basis'; update doc_header set date_plan = '2024-04-01' where link = 811");
                form.Close();
            }
        }

        [Fact]
        public void WrongDateInCellRefusedOnceAndEditCancelled()
        {
            new EditDocument().Execute(new object[] { "810", Schema(Needs), null });
            FormDocument form = Opened();
            var grid = All(form).OfType<DataGridView>().Single(g => g.Name == "GRID_BASIS");
            var messages = new System.Collections.Generic.List<string>();
            // Answers every visible modal window with OK and records its text, so the test can
            // count how many messages appeared.
            var timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                Form box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (box == null) return;
                messages.Add(ActionsTests.Message(box));
                ActionsTests.Press(box, "OK");
            };
            timer.Start();
            try
            {
                // The typed date does not exist in the calendar, so the commit fails validation.
                Type(grid, 0, "BDATE", "31.02.2024");
                // Moving focus away gives the grid another chance to complain; the single recorded
                // message shows it does not.
                Field(form, "EDIT_DOC_NOTE").Focus();
                MainWindowTests.Pump(() => false, 1500);
                Assert.Equal(1, messages.Count);
                Assert.StartsWith("Неверное значение", messages[0]);
                // The edit is cancelled and the document row keeps its seeded date.
                Assert.False(grid.IsCurrentCellInEditMode);
                Assert.Equal(new DateTime(2024, 1, 10), form.Document.GetValue(new MultiRowCoord("basis", "BDATE", 0)));
            }
            finally
            {
                // Stops the answering timer before closing the form.
                timer.Stop();
                form.Close();
            }
        }

        [Fact]
        public void DictionaryFieldTakesValueChosenInDictionaryWindow()
        {
            new NewDocument().Execute(new object[] { Schema(Payments), null });
            FormDocument form = Opened();
            TextBox corr = Field(form, "EDIT_DOC_CORR");
            // The dictionary opens from the only button inside the correspondent text box;
            // WhenShown<Form> matches any visible modal window.
            WhenShown<Form>(() => corr.Controls.OfType<Button>().Single().PerformClick(),
                            dict =>
                                {
                                    var list = All(dict).OfType<ListView>().Single();
                                    // The item is chosen by its second column; setting
                                    // DialogResult on the modal dictionary closes it as if OK were
                                    // pressed.
                                    list.Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == "АО «Теплосеть»").Selected = true;
                                    dict.DialogResult = DialogResult.OK;
                                });
            // The field shows the chosen name while the document holds a code for it.
            Assert.Equal("АО «Теплосеть»", corr.Text);
            Assert.Equal("701", form.Document.GetText(new DataCoordinates("doc", "CORR")));
            form.Close();
        }
    }
}
