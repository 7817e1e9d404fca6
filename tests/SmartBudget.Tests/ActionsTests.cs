/*
 * Tests drive the document journal FormDocList the way a user would. A journal is opened from its
 * navigator node, rows are checked by link, and toolbar tools are clicked. Modal windows are
 * answered by WinForms timers that poll Application.OpenForms while the UI thread is busy inside
 * the modal loop. Results are read from the grid, from dialog texts, from the HTML of FormPrint
 * windows and from direct SQL through Server.Budget. Tests that change database rows put them back
 * at the end. Rows whose link starts with "-" are local copies that have not been saved to the
 * server.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinStatusBar;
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
    /// <summary>Действия журнала над отмеченными документами: плагины панели FormDocList с параметрами от ее ArgResolver.</summary>
    public class ActionsTests
    {
        /// <summary>
        /// Journal code of the payment kind; it is passed both to Open and, as the schema argument,
        /// to PluginFunctions.SetAnaliticSigns.
        /// </summary>
        private const string Payments = "DOCUMENTS_0401060";
        private const string Requests = "DOCUMENTS_GOS_NEED";

        #region Помощники

        /// <summary>Ключ узла навигатора, из которого открывается журнал вида code.</summary>
        internal static string NavigatorLink(string code)
        {
            // The tree is rebuilt from a freshly loaded ObjectManager on every call, so each Open
            // pays for a full navigator build.
            Server.Connect();
            TreeManager treeManager = TreeManager.GetTreeManager();
            ObjectManager.PrepareManager(treeManager).Load();
            var tree = new UltraTree();
            treeManager.BuildTree(tree);
            Func<UltraTreeNode, UltraTreeNode> find = null;
            // Depth-first search: a node matches when its Tag's string equals code; otherwise its
            // children are searched in order, and null comes back when no node in the subtree
            // matches.
            find = n => n.Tag != null && n.Tag.ToString() == code ? n : n.Nodes.Cast<UltraTreeNode>().Select(find).FirstOrDefault(x => x != null);
            // First throws InvalidOperationException when no top-level subtree contains the code,
            // so an unknown journal fails here rather than in FormDocList.
            return tree.Nodes.Cast<UltraTreeNode>().Select(find).First(x => x != null).Key;
        }

        internal static FormDocList Open(string code)
        {
            string link = NavigatorLink(code);
            // журнал открывается со списком из кэша, оставленным другими тестами: без кэша список — серверный
            File.Delete(Path.Combine(Path.Combine(Mapper.UserCachePath, "Doclists"), code + "_list.xml"));
            var form = new FormDocList(code, link);
            form.Show();
            // The status panel text starting with "Всего документов" is taken as the sign that the
            // list has finished loading into the grid.
            WaitFor(() => Status(form).StartsWith("Всего документов"));
            return form;
        }

        internal static void WaitFor(Func<bool> condition)
        {
            // A false result from Pump fails the test through the assertion; 30000 is the limit
            // handed to it.
            Assert.True(MainWindowTests.Pump(condition, 30000));
        }

        internal static T Field<T>(object target, string name)
        {
            // GetField returns null for a missing or public field, and the call then throws
            // NullReferenceException, so a renamed form field breaks every helper that uses this.
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        internal static UltraGrid Grid(FormDocList form)
        {
            return Field<UltraGrid>(form, "documentListGrid");
        }

        internal static string Status(FormDocList form)
        {
            // The "" fallback keeps callers such as Open from calling StartsWith on null while the
            // panel is still empty.
            return Field<UltraStatusBar>(form, "statusBar").Panels["status"].Text ?? "";
        }

        internal static string[] Links(FormDocList form)
        {
            // The order matches grid row order, which Check relies on to turn a link into a row
            // index.
            return Grid(form).Rows.Cast<UltraGridRow>().Select(r => r.Cells["link"].Text).ToArray();
        }

        /// <summary>Отметки на документах с линками links (остальные снимаются); активная строка — первая из них.</summary>
        internal static void Check(FormDocList form, params string[] links)
        {
            var list = Field<DocumentList>(form, "m_docList");
            // Clearing all checks first means the call sets exactly the given set, so calls can
            // follow each other without leftovers.
            list.SetAllChecks(false);
            string[] all = Links(form);
            foreach (string link in links)
                list.SetValue(new MultiRowCoord(DocumentList.TABLE_ALIAS, "checked", Array.IndexOf(all, link)), "1");
            // With no links, only the checks are cleared and the active row stays as it was; the
            // analytic-sign test uses this to act on the active row alone.
            if (links.Length > 0)
                Grid(form).ActiveRow = Grid(form).Rows[Array.IndexOf(all, links[0])];
        }

        /// <summary>Щелчок инструмента key на панели формы (или в подменю панели), построенной заменой Infragistics, как щелчок пользователя.</summary>
        internal static void Click(Form form, string key)
        {
            Func<IEnumerable<ToolStripItem>, ToolStripItem> find = null;
            // Searches the items in order and descends into drop-down items, so a tool nested in a
            // submenu is found by its Name just like a top-level one.
            find = items => items.Select(i => i.Name == key ? i : i is ToolStripDropDownItem ? find(((ToolStripDropDownItem)i).DropDownItems.Cast<ToolStripItem>()) : null)
                                 .FirstOrDefault(i => i != null);
            // First throws when no ToolStrip on the form holds the key, which surfaces a missing
            // tool as an exception.
            ToolStripItem item = All(form).OfType<ToolStrip>().Select(s => find(s.Items.Cast<ToolStripItem>())).First(i => i != null);
            if (item is ToolStripSplitButton) ((ToolStripSplitButton)item).PerformButtonClick();   // кнопка подменю, а не его стрелка
            else item.PerformClick();
            // Processes messages queued by the click before the test reads the form state.
            Application.DoEvents();
        }

        /// <summary>Текст окна сообщения Mono (MessageBoxForm) или заголовок окна.</summary>
        internal static string Message(Form form)
        {
            FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            // Forms without the msgbox_text field fall back to their caption, so handlers can
            // still tell ordinary windows apart.
            return field != null ? (string)field.GetValue(form) : form.Text;
        }

        /// <summary>Нажатие кнопки окна по тексту (без «&amp;»): Yes, No, OK...</summary>
        internal static void Press(Form form, string text)
        {
            // Ampersands are removed before comparing, so a mnemonic caption such as "&Yes"
            // matches "Yes".
            Button button = All(form).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == text);
            if (button == null)
                throw new InvalidOperationException(string.Format("Нет кнопки {0} в окне «{1}»: {2}", text, Message(form),
                                                                  string.Join(", ", All(form).OfType<Button>().Select(b => b.Text))));
            button.PerformClick();
        }

        /// <summary>
        /// Вызов call, во время которого модальные окна обрабатываются по очереди обработчиками handlers
        /// (обработчик получает окно и должен его закрыть); возвращает тексты обработанных окон.
        /// </summary>
        internal static List<string> Dialogs(Action call, params Action<Form>[] handlers)
        {
            var seen = new List<string>();
            var queue = new Queue<Action<Form>>(handlers);
            Form last = null;
            Exception error = null;
            // This is the WinForms timer, so its ticks run on the UI thread and keep firing while
            // call is blocked in a modal loop.
            var timer = new Timer { Interval = 250 };
            timer.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                // The last check stops a handler from being run twice on the same window when it
                // has not closed by the next tick.
                if (dialog == null || dialog == last || queue.Count == 0) return;
                last = dialog;
                seen.Add(Message(dialog));
                // Handlers are used strictly in order, one per newly seen modal window; a failing
                // handler's window is closed so the modal loop returns and call can finish.
                try { queue.Dequeue()(dialog); }
                catch (Exception e) { error = e; dialog.Close(); }
            };
            timer.Start();
            try
            {
                call();
                var watch = Stopwatch.StartNew();   // окна фоновых операций появляются после возврата из call
                // Keeps pumping until every handler has run, a handler failed, or 30 s have
                // passed.
                while (queue.Count > 0 && error == null && watch.Elapsed.TotalSeconds < 30)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }
            }
            finally { timer.Stop(); }
            if (error != null) throw new Exception("Ошибка в окне", error);
            // Fails when fewer windows appeared than handlers were given, for example three
            // handlers but only the confirmation shown.
            Assert.Empty(queue);
            return seen;
        }

        /// <summary>Вызов show (модальное окно): когда откроется окно T (для которого выполнено match), выполняется act, затем окно закрывается.</summary>
        internal static void WhenShown<T>(Action show, Action<T> act, Func<T, bool> match = null) where T : Form
        {
            Exception error = null;
            var watch = Stopwatch.StartNew();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Takes the most recently opened visible form of type T that passes match, polling
                // every 100 ms.
                T form = Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible && (match == null || match(f)));
                // After 30 s without a match the tick goes on with a null form, which becomes a
                // TimeoutException.
                if (form == null && watch.Elapsed.TotalSeconds < 30) return;
                timer.Stop();
                // The form is closed in finally, so show returns even when act throws; the error
                // is kept and rethrown after show.
                try { if (form == null) throw new TimeoutException(typeof(T).Name + " не открылась"); act(form); }
                catch (Exception ex) { error = ex; }
                finally { if (form != null && !form.IsDisposed) form.Close(); }
            };
            timer.Start();
            show();
            // Stops the timer also when show returned before any tick found the form.
            timer.Stop();
            if (error != null) throw new Exception("Ошибка в окне " + typeof(T).Name, error);
        }

        internal static IEnumerable<Control> All(Control parent)
        {
            // Pre-order walk of every nested control, so a button inside panels of a dialog is
            // still found.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        internal static object Scalar(string sql)
        {
            using (var connection = new SqlConnection(Server.Budget))
            {
                connection.Open();
                // ExecuteScalar yields the first column of the first row, or null when there are
                // no rows.
                return new SqlCommand(sql, connection).ExecuteScalar();
            }
        }

        private static Action<Form> Answer(string button)
        {
            return f => Press(f, button);
        }

        /// <summary>Действие, после которого журнал перезагружается с сервера: ждет конца обновления списка (AfterRefresh).</summary>
        internal static void Reloading(FormDocList form, Action action)
        {
            var list = Field<DocumentList>(form, "m_docList");
            bool done = false;
            EventHandler refreshed = delegate { done = true; };
            // The handler is attached before action runs, so a refresh finished during action
            // itself is not missed; it is detached in finally even if the wait fails.
            list.AfterRefresh += refreshed;
            try
            {
                action();
                WaitFor(() => done);
            }
            finally { list.AfterRefresh -= refreshed; }
        }

        private static int Local(FormDocList form)
        {
            return Links(form).Count(l => l.StartsWith("-"));
        }

        #endregion

        [Fact]
        public void CopyToDraftMakesLocalCopiesAndDeleteLocalDocumentsRemovesThem()
        {
            // Requests 810 and 811 are copied to drafts, which must add exactly two local rows;
            // deleting those local rows must bring the row count back to its starting value.
            FormDocList form = Open(Requests);
            int count = Grid(form).Rows.Count;
            Check(form, "810", "811");
            Click(form, "BUTTON_COPY_TO_DRAFT");
            WaitFor(() => Local(form) == 2 && Grid(form).Rows.Count == count + 2);

            Check(form, Links(form).Where(l => l.StartsWith("-")).ToArray());
            Click(form, "BUTTON_DELETE_LOCAL");
            WaitFor(() => Local(form) == 0 && Grid(form).Rows.Count == count);
            form.Close();
        }

        [Fact]
        public void CopiesAreRefusedForRequestWithSuccessorAndForDraftSchema()
        {
            FormDocList form = Open(Requests);
            Check(form, "811");
            Click(form, "BUTTON_COPY");
            // A plain copy opens document windows, which are closed at once; only the refusals of
            // linked copies are checked afterwards.
            WaitFor(() => Application.OpenForms.OfType<FormDocument>().Any());
            Application.OpenForms.OfType<FormDocument>().ToList().ForEach(f => f.Close());

            Check(form, "810");
            List<string> seen = Dialogs(() => Click(form, "BUTTON_COPY_LINKED"), Answer("OK"));
            Assert.Contains("уже имеет последующий документ", seen[0]);
            // After the refusal the progress indicator must be off, not left running.
            Assert.False(Field<StatusBarManager>(form, "m_statusManager").ShowProgress);   // ход «Копирование документа» остановлен
            seen = Dialogs(() => Click(form, "BUTTON_DRAFT_LINKED"), Answer("OK"));
            Assert.Contains("уже имеет последующий документ", seen[0]);
            // Calling the plugin function directly with the draft schema checks its parameter
            // refusal without going through the toolbar.
            seen = Dialogs(() => PluginFunctions.CopyDocumentLinkedToDraft(form, "811", new DocumentSchema("DOCUMENTS_GOS_NEED_DRAFT")), Answer("OK"));
            Assert.Equal("Некорректные параметры вызова модуля.", seen[0]);
            Application.DoEvents();
            Assert.Equal(0, Local(form));

            // копия в черновики со ссылкой на основание
            Check(form, "811");
            Click(form, "BUTTON_DRAFT_LINKED");
            WaitFor(() => Local(form) == 1);
            string local = Links(form).Single(l => l.StartsWith("-"));
            var copy = new Document(Field<DocumentList>(form, "m_docList").Schema, local, null);
            ObjectManager.LoadCached(copy);
            // The local copy must keep the source link 811 in its LINK_CLASS field.
            Assert.Equal("811", copy.GetText(new DataCoordinates("doc", "LINK_CLASS")));
            Check(form, local);
            Click(form, "BUTTON_DELETE_LOCAL");
            WaitFor(() => Local(form) == 0);
            form.Close();
        }

        [Fact]
        public void DeleteDocumentsRemovesLocalAndServerDocumentsAndShowsServerReport()
        {
            FormDocList form = Open(Payments);
            // The row is saved as JSON so it can be restored after deletion from the server.
            string seed = (string)Scalar("select row_to_json(h)::text from doc_header h where link = 830");
            Check(form, "830");
            Click(form, "BUTTON_COPY_TO_DRAFT");
            WaitFor(() => Local(form) == 1);
            string local = Links(form).Single(l => l.StartsWith("-"));
            string html = null;
            Check(form, local, "830");
            // Three windows in order: the count confirmation, the choice of which documents to
            // delete (the radio button starting with "Все", then "Удалить"), and the HTML report
            // whose text is captured.
            List<string> seen = Dialogs(() => Click(form, "BUTTON_DELETE"),
                                        Answer("Yes"),
                                        d => { All(d).OfType<RadioButton>().Single(r => r.Text.StartsWith("Все")).Checked = true; Press(d, "Удалить"); },
                                        d => { html = ((FormPrint)d).Html; d.Close(); });
            Assert.Equal("Выбрано 2 документа для удаления. Продолжить?", seen[0]);
            Assert.Contains("удалено 1 из 1", html);
            WaitFor(() => Local(form) == 0 && !Links(form).Contains("830"));
            Assert.Equal(0L, Convert.ToInt64(Scalar("select count(*) from doc_header where link = 830")));
            // Single quotes in the JSON are doubled so it stays a valid SQL string literal.
            Scalar("insert into doc_header select * from json_populate_record(null::doc_header, '" + seed.Replace("'", "''") + "')");   // документ базы — на место
            form.Close();
        }

        [Fact]
        public void TransferToServerSavesLocalDocumentShowsProtocolsAndReloadsList()
        {
            FormDocList form = Open(Payments);
            int count = Grid(form).Rows.Count;
            Check(form, "831");
            Click(form, "BUTTON_COPY_TO_DRAFT");
            WaitFor(() => Local(form) == 1);
            string local = Links(form).Single(l => l.StartsWith("-"));
            Check(form, local);
            string control = null, save = null;
            Dialogs(() => Click(form, "BUTTON_TRANSFER"), d =>
            {
                // The transfer window must list one row whose STATUS reads "Сохранен" before the
                // protocol files are read.
                WaitFor(() => Field<UltraGrid>(d, "ultraGrid").Rows.Count == 1 && Field<UltraGrid>(d, "ultraGrid").Rows[0].Cells["STATUS"].Text == "Сохранен");
                // Protocol files are named after the local link and read in code page 1251.
                control = File.ReadAllText(Path.Combine(Mapper.ProtocolsPath, "control_protocol#" + local + ".html"), System.Text.Encoding.GetEncoding(1251));
                save = File.ReadAllText(Path.Combine(Mapper.ProtocolsPath, "save_protocol#" + local + ".html"), System.Text.Encoding.GetEncoding(1251));
                d.Close();
            });
            Assert.Contains("Контроль документа", control);
            Assert.Contains("создан", save);
            WaitFor(() => Local(form) == 0 && Grid(form).Rows.Count == count + 1);
            // Once the local row is gone every link is numeric; the largest link other than 831 is
            // taken as the newly saved document.
            string saved = Links(form).Except(new[] { "831" }).Max(l => int.Parse(l)).ToString();
            Assert.Equal("Оплата водоснабжения", Scalar("select nazn from doc_header where link = " + saved));
            Scalar("delete from doc_header where link = " + saved);
            form.Close();
        }

        [Fact]
        public void AnaliticSignsAreSetByHandRunUndoneAndResetAndLocalDocumentIsRefused()
        {
            FormDocList form = Open(Payments);
            // Builds one sorted string of link:code:batch entries for documents 800 and 801, with
            // "h" where auto_batch is null, so a single comparison checks the whole set of signs.
            Func<string> signs = () => (string)Scalar("select coalesce(string_agg(v.doc_link || ':' || s.code || ':' || coalesce(v.auto_batch::text, 'h'), ',' " +
                                                      "order by v.doc_link, s.code), '') from doc_analitic_values v join doc_analitic_signs s on s.link = v.sign where v.doc_link in (800, 801)");
            Check(form, "800", "801");
            Reloading(form, () => Dialogs(() => Click(form, "BUTTON_AN_SET"), d =>
            {
                var list = All(d).OfType<CheckedListBox>().Single();
                WaitFor(() => list.Items.Count == 3);
                list.SetItemChecked(list.Items.IndexOf("На контроле"), true);
                All(d).OfType<Button>().Single().PerformClick();
            }));
            // Setting by hand adds AN_CONTROL to both documents with no batch.
            Assert.Equal("800:AN_CONTROL:h,801:AN_CONTROL:h", signs());

            Check(form, "800", "801");
            Reloading(form, () => Dialogs(() => Click(form, "BUTTON_AN_RUN"), Answer("Yes"), Answer("OK")));
            // The run adds signs with batch numbers and keeps the hand-set ones.
            Assert.Matches("^800:AN_CONTROL:h,800:AN_LARGE:\\d+,801:AN_CONTROL:h,801:AN_LARGE:\\d+,801:AN_UTILITY:\\d+$", signs());
            Check(form, "800", "801");
            Reloading(form, () => Dialogs(() => Click(form, "BUTTON_AN_UNDO"), Answer("Yes"), Answer("OK")));
            // Undo removes only the batch-numbered signs and keeps the hand-set AN_CONTROL.
            Assert.Equal("800:AN_CONTROL:h,801:AN_CONTROL:h", signs());

            Check(form);   // без отметок — документ активной строки
            Grid(form).ActiveRow = Grid(form).Rows[Array.IndexOf(Links(form), "801")];
            List<string> seen = Dialogs(() => Click(form, "BUTTON_AN_RESET"), Answer("Yes"), Answer("OK"));
            Assert.Equal("Сбросить аналитические признаки для выбранных документов?", seen[0]);
            // The reset removes the signs of 801 only, as it was the sole active document.
            Assert.Equal("800:AN_CONTROL:h", signs());
            Scalar("delete from doc_analitic_values where doc_link = 800");

            // A list holding the negative (local) link -5 is refused with a request to save local
            // documents first.
            seen = Dialogs(() => PluginFunctions.SetAnaliticSigns("800,-5", form, Payments), Answer("OK"));
            Assert.Equal("Предварительно сохраните локальные документы на сервер", seen[0]);
            form.Close();
        }

        [Fact]
        public void ServiceModuleAsksItsConfirmationAndAcceptsDocuments()
        {
            FormDocList form = Open(Payments);
            Check(form, "831", "801");
            string html = null;
            List<string> seen = Dialogs(() => Click(form, "SERVICE_ACCEPT_DOCS"), Answer("Yes"), d => { html = ((FormPrint)d).Html; d.Close(); });
            Assert.Equal("Принять выбранные документы?", seen[0]);
            // The report must count one accepted document and name the «Принят» state.
            Assert.Contains("принято 1", html);
            Assert.Contains("в состоянии «Принят»", html);
            Assert.Equal(1, Convert.ToInt32(Scalar("select state from doc_header where link = 831")));
            // Puts 831 back into state 0 for the other tests.
            Scalar("update doc_header set state = 0 where link = 831");
            form.Close();
        }

        [Fact]
        public void BreakReasonsAndRegisterOfCheckedDocumentsAreShown()
        {
            FormDocList form = Open(Payments);
            Check(form, "803", "800");
            string html = null;
            Dialogs(() => Click(form, "BUTTON_BREAK_REASON"), d => { html = ((FormPrint)d).Html; d.Close(); });
            Assert.Contains("Неверно указан КБК получателя", html);
            Assert.Contains("Сумма превышает остаток лимита", html);

            // The register opens as a non-modal FormPrint, so it is read straight from OpenForms
            // without Dialogs.
            Click(form, "BUTTON_REESTR");
            FormPrint register = Application.OpenForms.OfType<FormPrint>().Single();
            Assert.Contains("ООО «Канцторг»", register.Html);
            Assert.Contains("Забракован", register.Html);
            register.Close();
            form.Close();
        }

        [Fact]
        public void PluginWithAnotherAttributeIsRunWithItsParameters()
        {
            // The test assembly is copied under the name TestPlugins.dll so ExecutePlugin can load
            // DescribedPlugin from the startup folder.
            File.Copy(typeof(ActionsTests).Assembly.Location, Path.Combine(Application.StartupPath, "TestPlugins.dll"), true);
            var timer = new Timer { Interval = 200 };
            // Closes any modal box that would otherwise block the plugin call.
            timer.Tick += delegate { Form box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal); if (box != null) box.Close(); };
            timer.Start();
            // The resolver answers only the parameter named "title", and the plugin returns its
            // first parameter, so "Бюджет" coming back shows that the attribute's parameter was
            // resolved despite the Description attribute placed before it.
            try { Assert.Equal("Бюджет", Utils.ExecutePlugin("TestPlugins.DescribedPlugin()", "", (name, key, args) => name == "title" ? "Бюджет" : null)); }
            finally { timer.Stop(); }
        }

        [Fact]
        public void TabOrderGoesByRowsIntoPanels()
        {
            var form = new Form();
            var panel = new Panel { Top = 40, Height = 100 };
            // lower is added first, but upper lies higher (Top 10 versus 50), so an order by
            // position must give upper the smaller TabIndex.
            var lower = new TextBox { Top = 50 };
            var upper = new TextBox { Top = 10 };
            panel.Controls.AddRange(new Control[] { lower, upper });
            form.Controls.Add(panel);
            form.Show();
            Utils.BuildTabOrder(form);
            Assert.True(upper.TabIndex < lower.TabIndex);
            form.Close();
        }
    }
}

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>Плагин теста: другой атрибут перед CallParameters</summary>
    [System.ComponentModel.Description("Плагин теста")]
    [CallParameters("title")]
    public class DescribedPlugin : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            // Returns the first resolved parameter unchanged, so the caller sees exactly what the
            // resolver gave for "title".
            return callParameters[0];
        }
    }
}
