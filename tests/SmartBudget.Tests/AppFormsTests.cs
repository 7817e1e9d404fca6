/*
 * Tests that drive the program's own WinForms forms against a logged-in server session. The forms
 * are shown non-modally and checked through the server, grid data sources and files on disk. Most
 * tests start with MainWindowTests.LoggedIn and then work the form the same way each time: Find
 * gets controls by name, Field gets private fields by reflection, buttons are clicked and the
 * results are asserted. Modal questions and file dialogs open inside a click that blocks. WinForms
 * timers (AnswerYes, DriveDialogs) answer them on the UI thread every 200 ms. Tests that change
 * database rows, server settings or cache files put them back after their assertions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinTree;
using KSCommon.Services;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Service;
using LanvoNo.SmartBudget.WelraLor;
using Xunit;

namespace SmartBudget.Tests
{
    /// <summary>Собственные формы программы: настройки, о программе, состояние ЛС, исполнение БО (немодально под Xvfb).</summary>
    public class AppFormsTests
    {
        /// <summary>
        /// Searches the whole control tree, not only direct children, and takes the first control
        /// with that name. A missing name throws IndexOutOfRangeException, and a control of another
        /// type throws InvalidCastException.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Reads the budget's working-date settings from the server. It asserts success, using r.U
        /// as the failure text, then decompresses the byte payload and decodes it as UTF-16. The
        /// resulting string has the same form that SetDateTime accepts, so it can be written back
        /// unchanged.
        /// </summary>
        private static string ServerDates()
        {
            ServerQueryResult r = Server.Service().GetDateTime(Server.Budget);
            Assert.True(r.S, r.U);
            return Encoding.Unicode.GetString(ZipHelper.Decompress((byte[])r.D));
        }

        [Fact]
        public void SettingsReadAndSaveWorkingDatesAndDefaultAccount()
        {
            MainWindowTests.LoggedIn();
            // Taken before the form saves anything, so the original dates can be restored at the
            // end of the test.
            string savedDates = ServerDates();
            using (var form = new FormSettings())
            {
                form.Show();
                // The end date and the account list come from the test database, not from the
                // form's defaults.
                Assert.Equal(new DateTime(2024, 12, 31), Find<DateTimePicker>(form, "endDate").Value);
                Assert.Equal("101", Find<ComboBox>(form, "defaultAccount").Text);
                Assert.Contains("102", Find<ComboBox>(form, "defaultAccount").Items.Cast<object>());

                Find<DateTimePicker>(form, "currentDate").Value = new DateTime(2024, 3, 15);
                Find<ComboBox>(form, "defaultAccount").Text = "102";
                // okButton saves the settings; the DialogResult check confirms the save path ran
                // and the form did not cancel.
                Find<Button>(form, "okButton").PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
            // The server string joins the fields with '$'. Only the current date changed to
            // 2024-03-15, and the begin and end dates stay as they were.
            Assert.StartsWith("current_20240315$begin_20240101$end_20241231$", ServerDates());
            string[] account = (string[])Server.Service().GetDefaultAccount(Server.Budget).D;
            // Only the first two entries of the returned array are compared, so any further
            // entries are ignored.
            Assert.Equal(new[] { "102", "2" }, new[] { account[0], account[1] });

            // вернуть данные базы, как были
            Assert.True(Server.Service().SetDateTime(Server.Budget, savedDates).S);
            Assert.True(Server.Service().SetDefaultAccount(Server.Budget, "102", "101").S);
        }

        [Fact]
        public void InfoShowsComplexAndConnection()
        {
            MainWindowTests.LoggedIn();
            using (var form = new FormInfo())
            {
                form.Show();
                // The checks are substring matches, so the order of lines and any other lines in
                // the text box do not matter.
                string info = Find<TextBox>(form, "info").Text;
                Assert.Contains("Пользователь: budget", info);
                Assert.Contains("Сервер приложений: " + Server.Url, info);
                Assert.Contains("Режим работы: Соединенный", info);
            }
        }

        [Fact]
        public void ExecBoShowsPlanLimitsAndSpendingOfAccount()
        {
            MainWindowTests.LoggedIn();
            using (var form = new FormState())
            {
                form.Show();
                Assert.Equal("101", Find<ComboBox>(form, "account").Text);
                Find<DateTimePicker>(form, "date").Value = new DateTime(2024, 12, 31);
                // The plan grid is filled only after showButton, for the account and date set
                // above.
                Find<Button>(form, "showButton").PerformClick();
                var plan = (DataTable)Find<UltraGrid>(form, "grid").DataSource;
                // Select takes a DataTable filter expression, and [0] throws if the KBK row is
                // missing.
                DataRow row = plan.Select("kbk = '90101040100000000244'")[0];
                // The m suffix matters: the boxed cell must hold a decimal for Assert.Equal to
                // match, so a double column would fail here.
                Assert.Equal(150000m, row["rospis"]);
                Assert.Equal(13490m, row["rashod"]);
                Assert.Equal(106510m, row["ostatok"]);
            }
        }

        [Fact]
        public void ExecLsEvaluatesAccountStateAndExportsItToExcel()
        {
            MainWindowTests.LoggedIn();
            using (var form = new FormLsState())
            {
                form.Show();
                // This test works through the form's LsDocument and DataCoordinates instead of
                // controls, addressing values by alias and field name.
                LsDocument doc = form.Document;
                string alias = doc.Schema.ResolveAlias("0");
                Assert.Equal("101", doc.GetText(new LanvoNo.SmartBudget.Classes.DataCoordinates(alias, "CACCOUNT")));
                doc.SetValue(new LanvoNo.SmartBudget.Classes.DataCoordinates(alias, "DDATE"), new DateTime(2024, 12, 31));
                var grid = Find<UltraGrid>(form, "grid");
                // кнопка вычисления — из схемы (BUTTON_CLASS), ее находит LsDocumentView
                form.Controls.Find("panel", true)[0].Controls.OfType<Button>().Single(b => b.Text == "Вычислить").PerformClick();
                // Evaluation does not finish inside PerformClick, so the message loop is pumped
                // until the grid gets a data source.
                Assert.True(MainWindowTests.Pump(() => grid.DataSource != null));
                DataRow row = ((DataTable)grid.DataSource).Select("KBK = '90101040100000000244'")[0];
                Assert.Equal(150000m, row["ROSPIS"]);
                Assert.Equal(13490m, row["RASHOD"]);
                Assert.Equal("LS_STATE_GRID", doc.GetGridCode());

                var plugin = new LanvoNo.SmartBudget.Plugins.ExportAccStateExcel();
                // One second is subtracted so that an export written within the same second still
                // passes the LastWriteTime >= started filter, despite timestamp resolution.
                DateTime started = DateTime.Now.AddSeconds(-1);
                // Each argument name is turned into a value through the form's ArgResolver, with
                // null for the other two parameters, and the plugin gets the resulting array.
                plugin.Execute(new[] { "GRID", "CODE", "EXPORT_DATA" }.Select(a => form.ArgResolver(a, null, null)).ToArray());
                // Single fails when no new export file exists and also when more than one matches,
                // so exactly one file must be written.
                string xls = new DirectoryInfo(Mapper.ProtocolsPath).GetFiles("LS_STATE_GRID*.xls")
                    .Where(f => f.LastWriteTime >= started).Select(f => f.FullName).Single();
                Assert.True(new FileInfo(xls).Length > 0);
                // After the export the checked-mark column must still be visible in the grid's
                // first band.
                Assert.False(grid.DisplayLayout.Bands[0].Columns[LsDocument.CHECKED_KEY].Hidden);
            }
        }

        [Fact]
        public void ExecLsShowsGridWhenSchemaHasColumnMissingFromResult()
        {
            MainWindowTests.LoggedIn();
            // Removing the cached schema file makes the form read the schema again from the
            // database, including the field inserted below.
            string cached = Path.Combine(Mapper.SchemesPath, "schema_LS_STATE_GRID.xml");
            // Adds a schema field 'summa' that the evaluation result does not contain. The grid
            // must still bind and show the existing columns.
            ActionsTests.Scalar("insert into dbo.doc_fields (object, calias, field, title, ftype, orders, width) values (dbo.obj_id('LS_STATE_GRID'), 'rows', 'summa', 'Сумма', 'NUMBER', 7, 110)");
            File.Delete(cached);
            try
            {
                using (var form = new FormLsState())
                {
                    form.Show();
                    var grid = Find<UltraGrid>(form, "grid");
                    form.Controls.Find("panel", true)[0].Controls.OfType<Button>().Single(b => b.Text == "Вычислить").PerformClick();
                    Assert.True(MainWindowTests.Pump(() => grid.DataSource != null));
                    Assert.False(grid.DisplayLayout.Bands[0].Columns["ROSPIS"].Hidden);
                }
            }
            finally
            {
                // Removes the extra field and the cached schema in finally, so other tests load
                // the normal schema again even if this one fails.
                ActionsTests.Scalar("delete from dbo.doc_fields where object = dbo.obj_id('LS_STATE_GRID') and field = 'summa'");
                File.Delete(cached);
            }
        }

        /// <summary>
        /// Reads a private instance field by name. GetField on the form's runtime type does not
        /// return private fields declared in base classes, so the name must be declared on that
        /// type itself.
        /// </summary>
        private static T Field<T>(Form form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        /// <summary>
        /// Depth-first search over the tree that returns the first node with a matching key, or
        /// null if none matches. In the cache tree, keys are either full file or directory paths or
        /// fixed names such as "main" and "local".
        /// </summary>
        private static UltraTreeNode Node(TreeNodesCollection nodes, string key)
        {
            foreach (UltraTreeNode node in nodes)
            {
                if (node.Key == key) return node;
                var found = Node(node.Nodes, key);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>Ответ «Да» на вопрос MessageBox, пока он открыт</summary>
        private static Timer AnswerYes()
        {
            // A System.Windows.Forms.Timer fires on the UI thread, so its ticks still run while a
            // modal message box runs its own message loop.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // ToArray copies the list first, because setting DialogResult closes a modal form
                // and would change OpenForms during the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    if (f.GetType().Name == "MessageBoxForm") f.DialogResult = DialogResult.Yes;
            };
            timer.Start();
            return timer;
        }

        [Fact]
        public void CacheManagerRefreshesMarkedObjectsAndDeletesMarkedFiles()
        {
            MainWindowTests.LoggedIn();
            // Loading the date manager's object must succeed before the cache manager opens, so
            // the cache holds the data it lists.
            Assert.NotNull(ObjectManager.PrepareManager(DateManager.GetDateManager()).Load());
            string dates = Path.Combine(Mapper.UserCachePath, "dates.xml");
            string protocols = Mapper.ProtocolsPath;   // свойство создает каталог: проверка удаления — по пути
            string protocol = Path.Combine(protocols, "test.txt");
            File.WriteAllText(protocol, "протокол");
            // Overwriting dates.xml with junk lets the later check prove that the refresh fetched
            // it again from the server.
            File.WriteAllText(dates, "испорчен");
            string entries = Path.Combine(Mapper.AdditionalEntriesPath, "DOCUMENTS_TEST_additional_data.xml");
            File.WriteAllText(entries, "<data/>");
            using (var form = new FormSelectTemporary(true, false))
            {
                form.Show();
                var tree = Field<UltraTree>(form, "cacheTree");
                Assert.Equal("Кэш текущего пользователя", tree.Nodes["main"].Text);
                // Cache nodes are keyed by full path, so the node for dates.xml is found with the
                // path itself.
                Assert.Equal("Расчетный период", Node(tree.Nodes, dates).Text);

                // «Открыть» на файле DOCUMENTS_* без линка (дополнительные реквизиты) — не локальный документ
                tree.ActiveNode = Node(tree.Nodes, entries);
                // Calls the private menu handler directly with a null sender. The test passes as
                // long as opening this non-document file throws nothing.
                form.GetType().GetMethod("openMenuItem_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
                File.Delete(entries);

                // обновление с сервера: отметка узла, «Выполнить»
                Node(tree.Nodes, dates).CheckedState = CheckState.Checked;
                ActionsTests.Click(form, "refreshTool");
                Node(tree.Nodes, dates).CheckedState = CheckState.Unchecked;
                ActionsTests.Click(form, "execTool");
                Assert.Contains("current_", File.ReadAllText(dates));

                // удаление отмеченного каталога протоколов (вопрос — «Да»)
                Node(tree.Nodes, protocols).Selected = true;
                ActionsTests.Click(form, "markDelete");
                // Disposing the timer after the click returns stops it, so it cannot answer later
                // questions in other tests.
                using (AnswerYes())
                    ActionsTests.Click(form, "execTool");
                Assert.False(Directory.Exists(protocols));
                // After the deletion the node must also be gone from the tree, not just the
                // directory from disk.
                Assert.Null(Node(tree.Nodes, protocols));
            }
        }

        /// <summary>Модальные окна выгрузки и загрузки: файловый диалог получает путь, сравнение — «Да», сообщения закрываются (их текст — в messages)</summary>
        private static Timer DriveDialogs(Form form, string file, List<string> messages, bool replace = true)
        {
            // On each tick the timer first looks for a visible file dialog on the form. The
            // FileDialog here is backed by a form reached through the private fields form,
            // fileNameComboBox and openSaveButton. The timer types the path into that form and
            // presses its button.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (var name in new[] { "saveFileDialog", "openFileDialog" })
                {
                    var dialog = Field<FileDialog>(form, name);
                    var dialogForm = (Form)typeof(FileDialog).GetField("form", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
                    if (dialogForm == null || !dialogForm.Visible) continue;
                    ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).Text = file;
                    ((Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).PerformClick();
                    // Only one dialog is handled per tick, so the compare form and message boxes
                    // are left for later ticks.
                    return;
                }
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // The compare form's first label text is recorded and its replace-files
                    // checkbox is set from the replace argument. Answering Yes then continues the
                    // load.
                    if (f is FormLoadCompare) { messages.Add(f.Controls.OfType<Label>().First().Text); f.Controls.OfType<CheckBox>().First(c => c.Text == "Заменять существующие файлы").Checked = replace; f.DialogResult = DialogResult.Yes; }
                    // Message box text is read from the private msgbox_text field and recorded
                    // before OK closes the box, so tests can assert on it.
                    if (f.GetType().Name == "MessageBoxForm") { messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f)); f.DialogResult = DialogResult.OK; }
                }
            };
            timer.Start();
            return timer;
        }

        [Fact]
        public void CacheManagerOpensWithoutErrorForUserWithoutCache()
        {
            string user = SmartClientSettings.UserName;
            // An empty user name points Mapper.UserCachePath at a directory with no user cache
            // yet, and that directory is deleted before the form opens.
            SmartClientSettings.UserName = "";   // до первого входа: каталога кэша пользователя еще нет
            string cache = Mapper.UserCachePath;
            if (Directory.Exists(cache)) Directory.Delete(cache, true);
            var messages = new List<string>();
            try
            {
                using (var form = new FormSelectTemporary(true, true))
                using (DriveDialogs(form, null, messages))
                {
                    form.Show();
                    // Lets the form handle pending messages after Show, so errors raised during
                    // start-up run before the form is disposed.
                    Application.DoEvents();
                }
                Assert.Empty(messages);
            }
            finally
            {
                SmartClientSettings.UserName = user;
                if (Directory.Exists(cache)) Directory.Delete(cache, true);
            }
        }

        [Fact]
        public void CacheManagerExportsUserDataToSmdzAndImportsItMergingLocalDictionaries()
        {
            MainWindowTests.LoggedIn();
            Assert.NotNull(ObjectManager.PrepareManager(DateManager.GetDateManager()).Load());
            string dates = Path.Combine(Mapper.UserCachePath, "dates.xml");
            string datesText = File.ReadAllText(dates);
            string dictDir = Path.Combine(Path.Combine(Mapper.BasePath, "local"), "DICTIONARIES");
            string dict = Path.Combine(dictDir, "TEST_SMDZ_local.xml");
            // The Guid in "N" format is 32 hex digits without hyphens, which gives each run its
            // own package file in the temp directory.
            string file = Path.Combine(Path.GetTempPath(), "smdz_test_" + Guid.NewGuid().ToString("N") + ".smdz");
            Directory.CreateDirectory(dictDir);
            // The local dictionary starts with record 1, the one that goes into the package.
            File.WriteAllText(dict, "<dictionary><record code=\"1\" name=\"Первая\" /></dictionary>");
            var messages = new List<string>();
            try
            {
                using (var form = new FormSelectTemporary(false, false))
                {
                    form.Show();
                    var tree = Field<UltraTree>(form, "cacheTree");
                    // выгрузка: локальные данные и расчетный период
                    Node(tree.Nodes, "local").CheckedState = CheckState.Checked;
                    Node(tree.Nodes, dates).CheckedState = CheckState.Checked;
                    // markUnload marks the checked nodes for export, and execTool then asks for
                    // the target file, which DriveDialogs fills in.
                    ActionsTests.Click(form, "markUnload");
                    using (DriveDialogs(form, file, messages))
                        ActionsTests.Click(form, "execTool");
                    Assert.Empty(messages);
                    Assert.True(File.Exists(file));

                    // после выгрузки: справочник изменен, период испорчен; загрузка возвращает период и объединяет справочник
                    File.WriteAllText(dict, "<dictionary><record code=\"2\" name=\"Вторая\" /></dictionary>");
                    File.WriteAllText(dates, "испорчен");
                    // The package stays open for reading on another handle during the load, so the
                    // load must open it with read sharing.
                    using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))   // пакет открыт и в другой программе
                    using (DriveDialogs(form, file, messages))
                    {
                        ActionsTests.Click(form, "loadData");
                        // Waits for exactly two messages, the compare question and the final
                        // notice. Their text is joined into the failure message if the wait times
                        // out.
                        Assert.True(MainWindowTests.Pump(() => messages.Count == 2), string.Join(" | ", messages));
                    }
                    Assert.Equal("Пакет выгружен с теми же настройками. Загрузить данные?", messages[0]);
                    Assert.Contains("рекомендуется перезапустить", messages[1]);
                }
                Assert.Equal(datesText, File.ReadAllText(dates));
                // The merged dictionary keeps local record 2 first and then adds record 1 from the
                // package, instead of replacing the file.
                Assert.Equal(new[] { "2 Вторая", "1 Первая" },
                             LocalDictionary.LoadLocalDictionary(dict).Records.Select(r => r.Code + " " + r.Name).ToArray());
                // The temporary unpack directory must be removed once the load is done.
                Assert.False(Directory.Exists(Path.Combine(Path.Combine(Mapper.UserCachePath, "Temporary"), "Load")));
            }
            finally
            {
                File.Delete(dict);
                File.Delete(file);
            }
        }

        [Fact]
        public void CacheManagerImportWithoutReplacingKeepsConfigAndCopiesMissingUserFiles()
        {
            MainWindowTests.LoggedIn();
            Assert.NotNull(ObjectManager.PrepareManager(DateManager.GetDateManager()).Load());
            string dates = Path.Combine(Mapper.UserCachePath, "dates.xml");
            string datesText = File.ReadAllText(dates);
            string config = Path.Combine(Mapper.BasePath, SmartClientSettings.ConfigFileName);
            bool hadConfig = File.Exists(config);
            // If there is no config file yet, Save(false) must create one so that its text can be
            // compared later. In that case the finally block deletes the file again.
            Assert.True(hadConfig || SmartClientSettings.Save(false));
            string configText = File.ReadAllText(config);
            string file = Path.Combine(Path.GetTempPath(), "smdz_test_" + Guid.NewGuid().ToString("N") + ".smdz");
            var messages = new List<string>();
            try
            {
                using (var form = new FormSelectTemporary(false, true))
                {
                    form.Show();
                    var tree = Field<UltraTree>(form, "cacheTree");
                    Node(tree.Nodes, "smart_config").CheckedState = CheckState.Checked;
                    Node(tree.Nodes, dates).CheckedState = CheckState.Checked;
                    ActionsTests.Click(form, "markUnload");
                    using (DriveDialogs(form, file, messages))
                        ActionsTests.Click(form, "execTool");
                    Assert.Empty(messages);

                    // без замены существующих файлов: конфигурация остается, отсутствующий период загружается
                    File.Delete(dates);
                    using (DriveDialogs(form, file, messages, false))
                    {
                        ActionsTests.Click(form, "loadData");
                        Assert.True(MainWindowTests.Pump(() => messages.Count == 2), string.Join(" | ", messages));
                    }
                    // Only the second message is checked here; the first is the compare form's
                    // label.
                    Assert.Contains("рекомендуется перезапустить", messages[1]);
                }
                Assert.Equal(datesText, File.ReadAllText(dates));
                Assert.Equal(configText, File.ReadAllText(config));
            }
            finally
            {
                File.Delete(file);
                if (!hadConfig) File.Delete(config);
            }
        }

        [Fact]
        public void DictionaryUpdateListsDictionariesOfCachedSchemasAndReloadsChecked()
        {
            MainWindowTests.LoggedIn();
            // Putting this document schema in the cache makes the dictionary list show it along
            // with the dictionaries it references.
            Assert.NotNull(ObjectManager.PrepareManager(new DocumentSchema("DOCUMENTS_0401060")).Load());
            // The correspondents dictionary is deleted from the cache, so its file appearing at
            // the end proves the reload wrote it.
            string corr = Path.Combine(Mapper.UserCachePath, "DICTIONARIES", "DICTIONARY_CORR", "DICTIONARY_CORR.xml");
            if (File.Exists(corr)) File.Delete(corr);
            using (var form = new FormDictionaryUpdateNew())
            {
                form.Show();
                var grid = Field<UltraGrid>(form, "cacheGrid");
                Assert.True(MainWindowTests.Pump(() => grid.DataSource != null));
                var data = (DataSet)grid.DataSource;
                // Table 0 holds cached schemas, and the "rel" relation links each one to the rows
                // of the dictionaries it uses.
                DataRow schema = data.Tables[0].Select("obj_code = 'DOCUMENTS_0401060'")[0];
                // The dictionary codes are sorted first, so the assertion does not depend on the
                // order the form lists them in.
                Assert.Equal(new[] { "DICTIONARY_CORR", "DICTIONARY_KBK", "DICTIONARY_PERSONAL_ACCOUNT" },
                             schema.GetChildRows("rel").Select(r => (string)r["obj_code"]).OrderBy(c => c).ToArray());

                ActionsTests.Click(form, "selectAllTool");
                ActionsTests.Click(form, "refreshTool");
                // The status cell is DBNull until reloading ends and then becomes a string, so the
                // loop pumps until it is set.
                Assert.True(MainWindowTests.Pump(() => schema["status"] is string));
                // Expects all three checked dictionaries to load, as a count of three out of
                // three.
                Assert.Equal("Загружено 3 из 3", schema["status"]);
                Assert.Equal("Корреспонденты", schema.GetChildRows("rel").First(r => (string)r["obj_code"] == "DICTIONARY_CORR")["obj_name"]);
            }
            Assert.True(File.Exists(corr));
        }
    }
}
