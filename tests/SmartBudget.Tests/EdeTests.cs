/*
 * Tests electronic document exchange end to end. Helpers write pipe-delimited cp1251 files.
 * GetList sends the parser's table script to the server to list a file's documents, and Save sends
 * the same script with the chosen links to save them. UI tests open real forms, reach private
 * fields by reflection, and answer modal windows through timer-driven steps in Dialogs. State is
 * shared through the static SmartClientSettings, the database rows created and deleted by direct
 * SQL, and temporary files, so each test removes the documents it adds.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinStatusBar;
using Infragistics.Win.UltraWinToolbars;
using KSCommon.Services;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Plugins;
using LanvoNo.SmartBudget.Service;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;
using Xunit;

namespace SmartBudget.Tests
{
    /// <summary>Электронный обмен (парсеры файлов ЭОД, прием и выгрузка на сервере), первичные документы, считыватель.</summary>
    public class EdeTests
    {
        /// <summary>
        /// Code page 1251 is used for both writing test files and reading them back.
        /// </summary>
        private static readonly Encoding Cp1251 = Encoding.GetEncoding(1251);

        public EdeTests()
        {
            // xUnit builds a new instance for each test, so these global settings are reset before
            // every test.
            SmartClientSettings.AppServer = Server.Url;
            SmartClientSettings.ConnectionString = Server.Budget;
        }

        #region Файлы и прием

        private static string WriteFile(string ext, params string[] lines)
        {
            // The random eight-character prefix keeps concurrent or repeated files apart; the
            // extension is what selects the parser and the protocol.
            string path = Path.Combine(Path.GetTempPath(), "ede_" + Guid.NewGuid().ToString("N").Substring(0, 8) + "." + ext);
            // Lines are joined with CRLF and the last one is terminated too, so the file ends with
            // a line break.
            File.WriteAllText(path, string.Join("\r\n", lines) + "\r\n", Cp1251);
            return path;
        }

        /// <summary>
        /// Builds one record: the code, then count fields, most of them empty, with pairs giving a
        /// 1-based position and its value. For example, Line("X", 3, 2, "a") fills values[1] and
        /// gives "X||a||". A position above count throws.
        /// </summary>
        private static string Line(string code, int count, params object[] pairs)
        {
            var values = Enumerable.Repeat("", count).ToArray();
            for (int i = 0; i < pairs.Length; i += 2)
                values[(int)pairs[i] - 1] = pairs[i + 1].ToString();
            return code + "|" + string.Join("|", values) + "|";
        }

        private static string Protocol(string file)
        {
            // The first two letters of the extension choose the protocol: ".ZS1" gives "ZS";
            // ".BR1" and ".LB1" give "BR"/"LB"; ".PP1" falls to the default.
            switch (Path.GetExtension(file).Substring(1, 2).ToUpper())
            {
                case "ZS": return "PROTOCOLS_EOD_0401002";
                case "BR": case "LB": return "PROTOCOLS_EOD_7700022";
                default: return "PROTOCOLS_EOD_0510033_OUT";
            }
        }

        /// <summary>Скрипт парсера и список документов файла, как их получает прием ЭОД</summary>
        private static DataTable GetList(string file, out byte[] script)
        {
            IParser parser = ParserBuilder.GetParser(file);
            // The create script is placed before the insert script, so the temporary tables exist
            // before they are filled.
            string sql = parser.SqlScriptCreate + parser.SqlScriptInsert;
            script = Misc.SerializeAndCompress(sql);
            ServerQueryResult r = Server.Service().EDEGetDocumentList(Server.Budget, script, Protocol(file));
            // The server's message L is passed as the assertion text, so a refused list shows its
            // reason.
            Assert.True(r.S, r.L);
            return Misc.UnPackData<DataSet>((byte[])r.D).Tables[0];
        }

        /// <summary>
        /// Rebuilds the parser script from the file instead of reusing GetList's output. Every row
        /// of list becomes one insert into #smartedelinks, using column 0 as the link, so only the
        /// listed documents are saved. The temporary table is created after the parser script, in
        /// the same batch.
        /// </summary>
        private static ServerQueryResult Save(string file, DataTable list)
        {
            byte[] script;
            GetList(file, out script);
            string sql = Misc.UnPackData<string>(script) + " create table #smartedelinks (link int) "
                         + string.Concat(list.Rows.Cast<DataRow>().Select(r => string.Format("insert #smartedelinks (link) values ({0}) ", r[0])));
            return Server.Service().EDESaveDocuments(Server.Budget, Misc.SerializeAndCompress(sql), Protocol(file));
        }

        private static object Scalar(string sql)
        {
            // A new connection is opened for each call and closed by using, so no connection state
            // carries between queries.
            using (var c = new SqlConnection(Server.Budget))
            {
                c.Open();
                return new SqlCommand(sql, c).ExecuteScalar();
            }
        }

        private static DataTable Table(string sql)
        {
            var table = new DataTable();
            // Fill opens and closes the adapter's connection itself.
            using (var adapter = new SqlDataAdapter(sql, Server.Budget))
                adapter.Fill(table);
            return table;
        }

        private static string Unique()
        {
            // The tick count has 18 digits at present; dropping the first 9 leaves the
            // fast-changing tail. For example, 638459712345678901 gives "345678901", a number
            // unlikely to repeat between runs.
            return DateTime.Now.Ticks.ToString().Substring(9);
        }

        [Fact]
        public void PaymentOrderFileBecomesDocumentWithReplacedSymbols()
        {
            string num = Unique();
            string file = WriteFile("PP1", "FK|2007.07|Банк|1.0||",
                Line("PP", 42, 1, num, 2, "15.03.2024", 4, "1234550", 19, "7705000005", 20, "770501001", 21, "ООО Новый поставщик",
                     32, "Оплата по счету \u2116 7\u0007"),
                Line("PPST", 14, 1, "901", 2, "0104", 3, "0100000000", 4, "244", 13, "1234550"));
            DataTable list = GetList(file, out _);
            Assert.Equal("EDE_DOCUMENTS", list.TableName);
            Assert.Equal(num, list.Rows[0]["Номер"]);
            Assert.Equal(12345.50m, list.Rows[0]["Сумма"]);

            ServerQueryResult saved = Save(file, list);
            Assert.True(saved.S, saved.L);
            Assert.Contains("создано 1", Misc.UnPackData<string>((byte[])saved.D));
            // The saved purpose shows the numero sign turned into "N" and the control character
            // removed.
            Assert.Equal("Оплата по счету N 7", Scalar("select nazn from doc_header where numdoc = '" + num + "'"));
            Assert.Equal("ООО Новый поставщик", Scalar("select c.name from doc_header h join s_corr c on c.link = h.corr where h.numdoc = '" + num + "'"));
            Assert.Equal(720, Scalar("select kbk from doc_header where numdoc = '" + num + "'"));

            // Saving the same file a second time is refused with "уже есть", so the first save
            // must be cleaned up afterwards.
            ServerQueryResult again = Save(file, list);
            Assert.False(again.S);
            Assert.Contains("уже есть", Misc.UnPackData<string>((byte[])again.D));
            Scalar("delete from doc_header where numdoc = '" + num + "' and object = obj_id('DOCUMENTS_0401060')");
        }

        [Theory]
        [InlineData("PP", "2005.08", 41, 13, 12, true)]
        [InlineData("RP", "MFRF|2005.01", 41, 10, 9, false)]
        [InlineData("PF", "MFRF|2005.02", 41, 9, 8, false)]
        [InlineData("PP", "2005.06", 41, 10, 9, false)]
        [InlineData("ZS", "2005.12", 47, 10, 10, false)]
        [InlineData("ZS", "2005.08", 47, 10, 10, false)]
        [InlineData("ZS", "MFRF|2005.01", 47, 10, 10, false)]
        [InlineData("ZS", "2005.06", 47, 10, 10, false)]
        public void PaymentFilesOfEachFormatVersionAreListed(string ext, string version, int ppFields, int ppstFields, int sumField, bool kopecks)
        {
            // MFRF versions start the header themselves; all other versions get "FK|" in front.
            string file = WriteFile(ext + "1", (version.StartsWith("MFRF") ? version : "FK|" + version) + "|Банк||",
                Line("PP", ppFields, 1, "77", 2, "2024-03-20", 4, kopecks ? "50000" : "500.00", 21, "Получатель", 19, "7701000001"),
                Line("PPST", ppstFields, 1, "901", sumField, kopecks ? "50000" : "500.00"));
            DataRow row = GetList(file, out _).Rows[0];
            Assert.Equal("77", row["Номер"]);
            Assert.Equal(500m, row["Сумма"]);
        }

        [Theory]
        [InlineData("BR1", "2006.02", 24, 3, "Бюджетная роспись")]
        [InlineData("LB1", "2008.08", 25, 4, "Лимиты бюджетных обязательств")]
        public void BudgetScheduleFilesBecomeDocumentsWithRows(string ext, string version, int rlstFields, int rloFields, string kind)
        {
            string num = Unique();
            string file = WriteFile(ext, "FK|2007.07|Финорган|" + version + "|",
                Line("RL", 17, 4, num, 5, "01.02.2024", 8, "Управление образования"),
                Line("RLO", rloFields, 1, "5", 3, "Решение о бюджете"),
                Line("RLST", rlstFields, 1, "901", 2, "0104", 3, "0100000000", 4, "244", rlstFields - 14, "100.50", rlstFields - 13, "200"),
                Line("RLST", rlstFields, 1, "902", rlstFields - 14, "10"));
            DataTable list = GetList(file, out _);
            Assert.Equal(310.5m, list.Rows[0]["Сумма"]);
            Assert.StartsWith(kind, list.Rows[0]["Назначение"].ToString());

            ServerQueryResult saved = Save(file, list);
            Assert.True(saved.S, saved.L);
            // Each RLST line becomes one document row, so both RLST lines are expected under the
            // saved header.
            Assert.Equal(2L, Convert.ToInt64(Scalar("select count(*) from doc_rows r join doc_header h on h.link = r.link_up where h.numdoc = '" + num
                                                     + "' and h.object = obj_id('DOCUMENTS_7700022')")));
        }

        [Fact]
        public void BudgetScheduleFileWithTwoRecordsKeepsNamesEndingInRecordCodes()
        {
            string num = Unique();
            // Two RL records are written, each followed by its own RLST line. Each record is
            // listed separately, with its own name and sum.
            string file = WriteFile("BR1", "FK|2007.07|Финорган|2006.02|",
                Line("RL", 17, 4, num, 5, "01.02.2024", 8, "Дирекция AUTO"),
                Line("RLST", 24, 1, "901", 10, "100"),
                Line("RL", 17, 4, num + "1", 5, "01.02.2024", 8, "Портал URL"),
                Line("RLST", 24, 1, "902", 10, "200"));
            DataTable list = GetList(file, out _);
            Assert.Equal(new[] { "Дирекция AUTO", "Портал URL" }, list.Rows.Cast<DataRow>().Select(r => (string)r["Корреспондент"]).ToArray());
            Assert.Equal(new[] { 100m, 200m }, list.Rows.Cast<DataRow>().Select(r => (decimal)r["Сумма"]).ToArray());
        }

        [Fact]
        public void TableSchemaCreatesUnicodeTextColumnsWithTheirLength()
        {
            using (var c = new SqlConnection(Server.Budget))
            {
                c.Open();
                DataTable schema;
                using (SqlDataReader r = new SqlCommand("select cast(N'Ромашка' as nvarchar(20)) as name", c).ExecuteReader())
                    schema = r.GetSchemaTable();
                schema.TableName = "names";
                // ColumnSize is read from the reader's own schema, so the expected script follows
                // whatever length the server reports for nvarchar(20).
                Assert.Equal("CREATE TABLE #names ([name] NVarChar(" + schema.Rows[0]["ColumnSize"] + "))", new TableSchema(schema).SqlScriptCreate);
            }
        }

        [Fact]
        public void UnknownFormatIsRefused()
        {
            // A known extension with an unsupported version throws and carries a user message.
            var ex = Assert.Throws<SmartException>(() => ParserBuilder.GetParser(WriteFile("PP1", "FK|2003.01|Банк||", "PP|1|")));
            Assert.Equal("Формат не поддерживается.", ex.UserMessage);
            // An extension that no parser handles gives null instead of throwing.
            Assert.Null(ParserBuilder.GetParser(WriteFile("TXT", "FK|2007.07|Банк||")));
        }

        #endregion

        #region Выгрузка

        [Fact]
        public void ExportFileOfPaymentOrdersReadsBackByParser()
        {
            ServerQueryResult r = Server.Service().GEdeFileText(Server.Budget, "DOCUMENTS_0401060", "800,801");
            Assert.True(r.S, r.L);
            // The server returns name/value rows: FILENAME holds the file name and BYTES holds the
            // content.
            DataTable t = Misc.UnPackData<DataTable>((byte[])r.D);
            string name = (string)t.Select("NAME = 'FILENAME'")[0]["DATA"];
            byte[] bytes = (byte[])t.Select("NAME = 'BYTES'")[0]["DATA"];
            Assert.Matches(@"^PP\d{4}\.PP1$", name);

            // The random prefix goes before the server's name, so the .PP1 extension and the
            // parser choice stay the same.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N").Substring(0, 6) + "_" + name);
            File.WriteAllBytes(file, bytes);
            DataTable list = GetList(file, out _);
            Assert.Equal(new[] { 12500m, 84300.50m }, list.Rows.Cast<DataRow>().Select(x => (decimal)x["Сумма"]).ToArray());
            Assert.Equal("АО «Теплосеть»", list.Rows[1]["Корреспондент"]);

            t = Misc.UnPackData<DataTable>((byte[])Server.Service().GEdeFileText(Server.Budget, "DOCUMENTS_GOS_NEED", "810").D);
            // For a kind with no export, FILENAME carries the message and BYTES is DBNull.
            Assert.Contains("не предусмотрена", (string)t.Select("NAME = 'FILENAME'")[0]["DATA"]);
            Assert.Equal(DBNull.Value, t.Select("NAME = 'BYTES'")[0]["DATA"]);
        }

        [Fact]
        public void Export28nWritesFilePerTaxInspectionWithItsPayments()
        {
            // Inserts a tax payment dated inside the chosen period, and it is deleted in finally.
            Scalar("insert into doc_header (object, numdoc, date_doc, summa, corr, kbk, nazn) values "
                   + "(obj_id('DOCUMENTS_0401060'), '28', '2023-05-10', 700.00, 705, 720, 'НДФЛ за апрель') returning link");
            string dir = Path.Combine(Path.GetTempPath(), "tax_" + Guid.NewGuid().ToString("N"));
            var form = new FormExport28n();
            form.Show();
            try
            {
                // Controls are found by type and position: the first two DateTimePickers are taken
                // as start and end, and the first single-line TextBox as the target folder.
                var all = Controls(form).ToArray();
                var dates = all.OfType<DateTimePicker>().ToArray();
                dates[0].Value = new DateTime(2023, 5, 1);
                dates[1].Value = new DateTime(2023, 5, 31);
                all.OfType<TextBox>().First(t => !t.Multiline).Text = dir;
                all.OfType<Button>().First(b => b.Text == "Выгрузить").PerformClick();
                string[] files = Directory.GetFiles(dir);
                // Only this one file is expected from the first export.
                Assert.Equal(new[] { "TX7701_0531.PP1" }, files.Select(Path.GetFileName).ToArray());
                DataRow row = GetList(files[0], out _).Rows[0];
                Assert.Equal(700m, row["Сумма"]);

                // After the first CheckBox is cleared, a second export adds a second file to the
                // same folder.
                all.OfType<CheckBox>().First().Checked = false;
                all.OfType<Button>().First(b => b.Text == "Выгрузить").PerformClick();
                Assert.Equal(2, Directory.GetFiles(dir).Length);
            }
            finally
            {
                form.Close();
                Scalar("delete from doc_header where numdoc = '28' and corr = 705");
            }
        }

        private static System.Collections.Generic.IEnumerable<Control> Controls(Control parent)
        {
            // Recursive, so controls inside panels and group boxes are found too; each control
            // comes before its children.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
        }

        #endregion

        #region Задания из журнала и навигатора

        internal static T Field<T>(object target, string name)
        {
            // GetField gives null for a missing name, and then GetValue throws
            // NullReferenceException, so a renamed field shows up as that exception.
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>Журнал вида, открытый как из навигатора; ждет панель, схему и список</summary>
        internal static FormDocList OpenJournal(string code)
        {
            MainWindowTests.LoggedIn();
            // Takes the first gate row for the kind as the journal link.
            string link = Scalar("select link from gate where object = obj_id('" + code + "') limit 1").ToString();
            var form = new FormDocList(code, link);
            form.Show();
            // The status text "Всего документов" is the signal that the list has loaded; Pump is
            // asserted true.
            Assert.True(MainWindowTests.Pump(() => Status(form).StartsWith("Всего документов")));
            return form;
        }

        internal static string Status(FormDocList form)
        {
            // Null text becomes "" so callers can call StartsWith safely.
            return Field<UltraStatusBar>(form, "statusBar").Panels["status"].Text ?? "";
        }

        internal static UltraGrid Grid(FormDocList form)
        {
            return Field<UltraGrid>(form, "documentListGrid");
        }

        /// <summary>Вызов, открывающий модальные окна одно за другим: шаг повторяется, пока не вернет true</summary>
        internal static void Dialogs(Action call, params Func<Form, bool>[] steps)
        {
            int step = 0;
            var timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (dialog != null && step < steps.Length && steps[step](dialog)) step++;
            };
            timer.Start();
            try { call(); }
            finally { timer.Stop(); }
            Assert.Equal(steps.Length, step);
        }

        /// <summary>Файловый диалог Mono: имя файла и кнопка Open/Save</summary>
        internal static Func<Form, bool> ChooseFile(string path)
        {
            return dialog =>
            {
                // Returns false until a button labelled Open or Save exists, so the step waits for
                // the file dialog itself.
                Button button = Controls(dialog).OfType<Button>().FirstOrDefault(b => b.Text == "Open" || b.Text == "Save");
                if (button == null) return false;
                // The path is typed into the editable combo box before the click.
                Controls(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                button.PerformClick();
                return true;
            };
        }

        /// <summary>Окно приема ЭОД: дождаться списка, принять (если можно), закрыть; протокол — в log</summary>
        private static Func<Form, bool> AcceptEde(Action<string> log)
        {
            return dialog =>
            {
                // Other modal windows are skipped until the exchange window opens.
                if (!(dialog is FormEDE)) return false;
                TextBox text = Controls(dialog).OfType<TextBox>().First(t => t.Multiline);
                Button accept = Controls(dialog).OfType<Button>().First(b => b.Text == "Принять");
                // Empty text means the list has not arrived yet, so the step waits.
                if (text.Text.Length == 0) return false;
                // Accept is clicked once and the step keeps returning false. When the button is no
                // longer enabled, the text is taken as the protocol. A refused file never enables
                // Accept, so its message is logged directly.
                if (accept.Enabled) { accept.PerformClick(); return false; }
                log(text.Text);
                dialog.Close();
                return true;
            };
        }

        [Fact]
        public void EdeFilesAreLoadedFromNavigatorAndJournalAndUnknownFormatIsRefused()
        {
            string num = Unique();
            string file = WriteFile("PP1", "FK|2007.07|Банк|1.0||",
                Line("PP", 42, 1, num, 2, "16.03.2024", 4, "70000", 19, "7706000006", 21, "ООО Из навигатора", 32, "Оплата"),
                Line("PPST", 14, 1, "901", 13, "70000"));
            string log = null;
            MainWindowTests.LoggedIn();
            // из навигатора DOC_LIST = null
            Dialogs(() => new EDELoadDocument().Execute(new object[] { null, null }), ChooseFile(file), AcceptEde(t => log = t));
            Assert.Contains("создано 1", log);
            Assert.Equal(700m, Scalar("select summa from doc_header where numdoc = '" + num + "'"));

            // The same load with an unsupported version: the exchange window shows only the
            // refusal message.
            Dialogs(() => new EDELoadDocument().Execute(new object[] { null, null }),
                    ChooseFile(WriteFile("PP1", "FK|2003.01|Банк||", "PP|1|")), AcceptEde(t => log = t));
            Assert.Contains("Формат не поддерживается.", log);

            // из журнала: принятый документ появляется в обновленном списке
            FormDocList form = OpenJournal("DOCUMENTS_0401060");
            try
            {
                // A ZS file of version 2005.12 is loaded from the journal; its document number is
                // num with "1" appended.
                string zs = WriteFile("ZS1", "FK|2005.12|Банк||",
                    Line("PP", 47, 1, num + "1", 2, "2024-03-20", 4, "300.00", 21, "Заявитель", 19, "7701000001"),
                    Line("PPST", 10, 1, "901", 10, "300.00"));
                Dialogs(() => ActionsTests.Click(form, "BUTTON_EDE_LOAD"), ChooseFile(zs), AcceptEde(t => log = t));
                // The new document has to appear in this journal's grid without reopening it.
                Assert.True(MainWindowTests.Pump(() => Grid(form).Rows.Cast<UltraGridRow>().Any(r => r.Cells["numdoc"].Text == num + "1")));
            }
            finally
            {
                // Waits for any reload still running before deleting the rows.
                MainWindowTests.Pump(() => Status(form).StartsWith("Всего документов"));
                Scalar("delete from doc_header where numdoc in ('" + num + "', '" + num + "1')");
                // список журнала в кэше тоже без удаленных документов: следующие журналы открываются из кэша
                bool refreshed = false;
                Field<DocumentList>(form, "m_docList").AfterRefresh += delegate { refreshed = true; };
                form.LoadDocumentListFromServer();
                MainWindowTests.Pump(() => refreshed);
                // Handles messages that are still pending before the form closes.
                Application.DoEvents();
                form.Close();
            }
        }

        [Fact]
        public void ScannedCardsBecomeEdeTextAndAreImported()
        {
            string dir = Path.Combine(Path.GetTempPath(), "aps_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The reader library is copied into its own folder; the scanner reads BPKnlApi.xml
            // from that folder, as ScannerReadsCardFromLibraryFolderOfSetting shows.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BPKnlApi.dll"), Path.Combine(dir, "BPKnlApi.dll"));
            string num = Unique();
            MainWindowTests.LoggedIn();
            SmartClientSettings.ReaderDllPath = Path.Combine(dir, "BPKnlApi.dll");
            string log = null;
            var form = new FormScannerInput(null);
            form.Show();
            try
            {
                // The input button is enabled only once the library has been loaded.
                Assert.True(MainWindowTests.Pump(() => Field<Control>(form, "inputButton").Enabled));
                // две карточки подряд: строки второй не должны склеиться с PPST первой
                foreach (string card in new[] { "1", "2" })
                {
                    // Each pass rewrites the card file before clicking. The sum f5 "152" + card +
                    // ",5" gives 1521.5 and 1522.5.
                    File.WriteAllText(Path.Combine(dir, "BPKnlApi.xml"), "<Doc DocId=\"1\"><f1>" + num + card + "</f1><f2>20.03.2024</f2><f5>152" + card + ",5</f5>"
                                      + "<f14>7709000009</f14><f16>ООО Сканер-Сервис</f16><f27>Оплата по договору 12</f27></Doc>");
                    Field<Infragistics.Win.Misc.UltraButton>(form, "inputButton").PerformClick();
                }
                Assert.True(Field<Control>(form, "applyButton").Enabled);
                // Apply opens the exchange window, and AcceptEde accepts both cards.
                Dialogs(() => Field<Infragistics.Win.Misc.UltraButton>(form, "applyButton").PerformClick(), AcceptEde(t => log = t));
                Assert.Contains("создано 2", log);
                Assert.Equal("ООО Сканер-Сервис", Scalar("select c.name from doc_header h join s_corr c on c.link = h.corr where h.numdoc = '" + num + "1'"));
                Assert.Equal(new[] { 1521.50m, 1522.50m }, Table("select summa from doc_header where numdoc in ('" + num + "1', '" + num + "2') order by numdoc")
                                                                  .Rows.Cast<DataRow>().Select(r => (decimal)r[0]).ToArray());
            }
            finally
            {
                form.Close();
                Scalar("delete from doc_header where numdoc in ('" + num + "1', '" + num + "2')");
            }
        }

        [Fact]
        public void PrimaryFilesOfCheckedDocumentAreAddedToItsPrimaryJournal()
        {
            FormDocList journal = OpenJournal("DOCUMENTS_0401060");
            FormDocList primary = null;
            try
            {
                UltraGrid grid = Grid(journal);
                // Document 800 must already exist; First throws if it is missing from the journal.
                grid.ActiveRow = grid.Rows.Cast<UltraGridRow>().First(r => r.Cells["link"].Text == "800");
                ActionsTests.Click(journal, "BUTTON_PRIMARY");
                // The primary journal is taken as the most recently opened FormDocList.
                primary = Application.OpenForms.OfType<FormDocList>().Last();
                Assert.True(MainWindowTests.Pump(() => Status(primary).StartsWith("Всего документов")));
                // The existing primary file schet15.png is the only row expected.
                Assert.Equal(new[] { "schet15.png" }, Grid(primary).Rows.Cast<UltraGridRow>().Select(r => r.Cells["filename"].Text).ToArray());

                string[] files = { WriteFile("png", "scan 1"), WriteFile("png", "scan 2") };
                Dialogs(() => ActionsTests.Click(primary, "BUTTON_ADD_PRIMARY"), dialog =>
                {
                    // AddFiles is private, so it is called by reflection with the file paths
                    // instead of going through a file dialog.
                    dialog.GetType().GetMethod("AddFiles", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { files });
                    Field<TextBox>(dialog, "m_comment").Text = "Счет и акт № 21";
                    Field<Button>(dialog, "m_okButton").PerformClick();
                    return true;
                });
                // Rows added locally get links that start with "-"; these are the files just
                // added.
                UltraGridRow[] rows = Grid(primary).Rows.Cast<UltraGridRow>().Where(r => r.Cells["link"].Text.StartsWith("-")).ToArray();
                // Filenames are sorted by their position in files, so the check does not depend on
                // grid order.
                Assert.Equal(files, rows.Select(r => r.Cells["filename"].Text).OrderBy(f => Array.IndexOf(files, f)).ToArray());
                Assert.All(rows, r => Assert.Equal("Счет и акт № 21", r.Cells["note"].Text));
                // Each local row must have a cached document under its negative link.
                Assert.All(rows, r => Assert.True(new Document(new PrimaryDocumentSchema(), r.Cells["link"].Text, null).IsCached));
            }
            finally
            {
                if (primary != null) primary.Close();
                journal.Close();
            }
        }

        [Fact]
        public void LocalPrimaryDocumentsAreTransferredViewedAndRemovedFromTheirJournal()
        {
            FormDocList journal = OpenJournal("DOCUMENTS_0401060");
            FormDocList primary = null;
            string[] files = { WriteFile("png", "scan 3"), WriteFile("png", "scan 4") };
            // site is the service's web folder, three levels above the test binaries; transferred
            // files are removed from its uploads folder in finally.
            string names = "'" + string.Join("','", files) + "'", site = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../KSSmartService");
            string browserLog = Path.Combine(Path.GetTempPath(), "browser_" + Guid.NewGuid().ToString("N") + ".log");
            // SB_BROWSER_LOG is cleared in finally, so later tests do not use it.
            Environment.SetEnvironmentVariable("SB_BROWSER_LOG", browserLog);
            try
            {
                Grid(journal).ActiveRow = Grid(journal).Rows.Cast<UltraGridRow>().First(r => r.Cells["link"].Text == "800");
                ActionsTests.Click(journal, "BUTTON_PRIMARY");
                primary = Application.OpenForms.OfType<FormDocList>().Last();
                Assert.True(MainWindowTests.Pump(() => Status(primary).StartsWith("Всего документов")));
                int count = Grid(primary).Rows.Count;
                // Links taken before adding, so the new local links can be found by difference.
                string[] before = ActionsTests.Links(primary);
                Dialogs(() => ActionsTests.Click(primary, "BUTTON_ADD_PRIMARY"), dialog =>
                {
                    dialog.GetType().GetMethod("AddFiles", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { files });
                    Field<TextBox>(dialog, "m_comment").Text = "Акт сверки";
                    Field<Button>(dialog, "m_okButton").PerformClick();
                    return true;
                });

                // передача: файлы — в uploads/<логин>/ сайта, записи — первичные документы платежного поручения 800
                string[] local = ActionsTests.Links(primary).Except(before).ToArray();
                ActionsTests.Check(primary, local);
                ActionsTests.Dialogs(() => ActionsTests.Click(primary, "BUTTON_TRANSFER"), d =>
                {
                    UltraGrid transfer = Field<UltraGrid>(d, "ultraGrid");
                    // The transfer dialog is closed only after both rows show "Сохранен".
                    ActionsTests.WaitFor(() => transfer.Rows.Count == 2 && transfer.Rows.Cast<UltraGridRow>().All(r => r.Cells["STATUS"].Text == "Сохранен"));
                    d.Close();
                });
                // After the transfer, the local rows are replaced: the count grows by two and none
                // of the old negative links remain.
                ActionsTests.WaitFor(() => Grid(primary).Rows.Count == count + 2 && !ActionsTests.Links(primary).Intersect(local).Any());
                DataTable saved = Table("select link, path, filename from doc_header where link_doc = 800 and note = 'Акт сверки' and filename in (" + names + ") order by filename");
                Assert.Equal(files.OrderBy(f => f), saved.Rows.Cast<DataRow>().Select(r => (string)r["filename"]));
                foreach (DataRow row in saved.Rows)
                {
                    // The server path is uploads/budget/ plus the file name; the download below
                    // replaces the .asmx part of the service URL with this path.
                    Assert.Equal("uploads/budget/" + Path.GetFileName((string)row["filename"]), row["path"]);
                    Assert.Equal(File.ReadAllBytes((string)row["filename"]), new System.Net.WebClient().DownloadData(Server.Url.Replace("KSSmartService.asmx", (string)row["path"])));
                }
                string[] links = saved.Rows.Cast<DataRow>().Select(r => r["link"].ToString()).ToArray();

                // просмотр: файл с сервера во временном файле, страница primary.html с ним — браузеру
                ActionsTests.Check(primary, links[0]);
                ActionsTests.Click(primary, "BUTTON_VIEW_PRIMARY");
                ActionsTests.WaitFor(() => File.Exists(browserLog));
                // The last space-separated word of the browser log is taken as the page path; the
                // page is read in the default encoding.
                string html = File.ReadAllText(File.ReadAllText(browserLog).Trim().Split(' ').Last(), Encoding.Default);
                string image = System.Text.RegularExpressions.Regex.Match(html, "src=\"file:///([^\"]+)\"").Groups[1].Value;
                // The first file in sorted order matches links[0], because the saved rows are
                // ordered by filename.
                Assert.Equal(File.ReadAllBytes(files.OrderBy(f => f).First()), File.ReadAllBytes(image));

                // удаление: записи первичных документов уходят с сервера и из журнала
                ActionsTests.Check(primary, links);
                // The confirmation is answered Yes; the grid must return to its count before the
                // files were added.
                ActionsTests.Dialogs(() => ActionsTests.Click(primary, "BUTTON_DELETE"), d => ActionsTests.Press(d, "Yes"));
                ActionsTests.WaitFor(() => Grid(primary).Rows.Count == count);
                Assert.Equal(0L, Convert.ToInt64(Scalar("select count(*) from doc_header where link in (" + string.Join(",", links) + ")")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("SB_BROWSER_LOG", null);
                if (primary != null) primary.Close();
                journal.Close();
                Scalar("delete from doc_header where filename in (" + names + ")");
                foreach (string file in files)
                    File.Delete(Path.Combine(site, "uploads/budget", Path.GetFileName(file)));
            }
        }

        [Fact]
        public void EodFileOfCheckedDocumentsIsWrittenWhereChosen()
        {
            FormDocList form = OpenJournal("DOCUMENTS_0401060");
            string file = Path.Combine(Path.GetTempPath(), "eod_" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".PP1");
            try
            {
                UltraGrid grid = Grid(form);
                // Only row 801 is made active, so the written file must hold that one document.
                grid.ActiveRow = grid.Rows.Cast<UltraGridRow>().First(r => r.Cells["link"].Text == "801");
                Dialogs(() => ActionsTests.Click(form, "BUTTON_EOD_TXT"), ChooseFile(file));
                // The written file is read back through the same server listing as an incoming
                // file.
                DataTable list = GetList(file, out _);
                Assert.Equal(new[] { 84300.50m }, list.Rows.Cast<DataRow>().Select(x => (decimal)x["Сумма"]).ToArray());
            }
            finally
            {
                form.Close();
            }
        }

        #endregion

        #region Первичные документы и считыватель

        [Fact]
        public void PrimaryDocumentIsStoredListedAndRemoved()
        {
            KSSmartService service = Server.Service();
            byte[] image = Encoding.ASCII.GetBytes("scan " + Guid.NewGuid());
            // The image is compressed before it is sent; the returned D is the stored relative
            // path.
            ServerQueryResult added = service.AddPrimaryDocument(Server.Budget, ZipHelper.Compress(image), "scan.png", true);
            Assert.True(added.S, added.L);
            string path = (string)added.D;
            Assert.StartsWith("uploads/budget/scan", path);

            ServerQueryResult got = service.GetPrimaryDocument(Server.Budget, path, true);
            // The file read back from the path matches the original bytes after decompression.
            Assert.Equal(image, ZipHelper.Decompress((byte[])got.D));

            // The record links the file to document 801, so it appears in that document's list.
            string link = Scalar(string.Format("insert into doc_header (object, numdoc, filename, path, link_doc) values "
                                               + "(obj_id('DOCUMENT_MODE_PRIMARY_IMAGE'), '2', 'scan.png', '{0}', 801) returning link", path)).ToString();
            DataTable list = Misc.UnPackData<DataTable>((byte[])service.GetPrimaryDocumentsList(Server.Budget, Server.Url, new[] { "801" }).D);
            Assert.Equal(path, list.Select("LINK = " + link)[0]["PATH"]);

            // Removal by link; the following list call must no longer contain it.
            Assert.True(service.RemovePrimaryDocuments(Server.Budget, Server.Url, "0", link).S);
            list = Misc.UnPackData<DataTable>((byte[])service.GetPrimaryDocumentsList(Server.Budget, Server.Url, new[] { "801" }).D);
            Assert.Empty(list.Select("LINK = " + link));
        }

        [Fact]
        public void ScannerReadsCardFromLibraryFolderOfSetting()
        {
            string dir = Path.Combine(Path.GetTempPath(), "aps_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string lib = Path.Combine(dir, "BPKnlApi.dll");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BPKnlApi.dll"), lib);
            SmartClientSettings.ReaderDllPath = lib;
            // Zero is expected from a successful load of the copied library.
            Assert.Equal(0L, PaymentScanner.LoadScannerLibrary(SmartClientSettings.ReaderDllPath));
            try
            {
                string xml;
                // With no XML file beside the library, the read still returns 0, with an empty
                // string.
                Assert.Equal(0, PaymentScanner.GetPaymentXMLData(out xml));
                Assert.Equal("", xml);
                File.WriteAllText(Path.Combine(dir, "BPKnlApi.xml"), "<Doc DocId=\"1\"><f1>5</f1><f9>ООО «Ромашка»</f9></Doc>");
                Assert.Equal(0, PaymentScanner.GetPaymentXMLData(out xml));
                // The file's content comes back unchanged.
                Assert.Equal("<Doc DocId=\"1\"><f1>5</f1><f9>ООО «Ромашка»</f9></Doc>", xml);
            }
            finally
            {
                // The library is closed in finally even when an assertion fails.
                PaymentScanner.CloseLibrary();
            }
        }

        #endregion
    }
}
