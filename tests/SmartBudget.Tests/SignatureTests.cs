/*
 * Runs electronic signing from document journals end to end: signing primary images and saved
 * documents through the sign dialog, signing on transfer when SignPrimarySave is set, and signing,
 * viewing, checking and unsigning offline files. Each test points SB_CRYPTO_DIR at a temporary
 * folder, opens a journal, selects rows with Check and clicks toolbar buttons. It handles the
 * windows that follow in order through Dialogs, or through Protocol for a protocol window. Rows,
 * files and settings a test changes are removed or restored in finally blocks, because other tests
 * read the same database and cache.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using KSCommon.Services;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Service;
using LanvoNo.SmartBudget.WelraLor;
using Infragistics.Win.Misc;
using LanvoNo.SmartBudget.Forms;
using Xunit;
using static SmartBudget.Tests.ActionsTests;

namespace SmartBudget.Tests
{
    /// <summary>ЭЦП из журнала: FormCrypto через плагин SignDocumentList и заглушку XCrypt10.ocx.</summary>
    public class SignatureTests
    {
        private const string Primary = "DOCUMENT_MODE_PRIMARY_IMAGE";

        /// <summary>Вызов call, во время которого протокол (FormPrint) закрывается; окна ожидания пропускаются. Возвращает HTML.</summary>
        private static string Protocol(Action call)
        {
            string html = null;
            // A WinForms timer ticks on the UI thread while call runs its modal loop. Each tick
            // looks for the last visible modal FormPrint. The html guard makes it take and close
            // only the first one; other modal windows are left alone.
            var timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                FormPrint print = Application.OpenForms.OfType<FormPrint>().LastOrDefault(f => f.Visible && f.Modal);
                if (print == null || html != null) return;
                html = print.Html;
                print.Close();
            };
            timer.Start();
            try
            {
                call();
                // The protocol can appear after call returns, so the wait follows the call. The
                // timer is stopped in finally so it does not fire during later tests.
                WaitFor(() => html != null);
            }
            finally { timer.Stop(); }
            return html;
        }

        [Fact]
        public void PrimaryImageIsSignedFromItsJournalAndAfterTransferWhenSignPrimarySaveIsOn()
        {
            // Every signing test points the crypto folder at the same temporary path before any
            // signing happens.
            Environment.SetEnvironmentVariable("SB_CRYPTO_DIR", Path.Combine(Path.GetTempPath(), "sb-crypto-actions"));
            KSSmartService service = Server.Service();
            // два образа одного документа, подписанные вместе: подпись каждого — по его файлу
            string[] scans = { "scan " + Guid.NewGuid(), "scan " + Guid.NewGuid() };
            // Each scan is uploaded compressed. A header row is then inserted with the server path
            // from D, link_doc 800 and the new link returned, so both images belong to document
            // 800.
            string[] links = scans.Select((scan, i) =>
            {
                ServerQueryResult added = service.AddPrimaryDocument(Server.Budget, ZipHelper.Compress(Encoding.ASCII.GetBytes(scan)), "act" + i + ".png", true);
                Assert.True(added.S, added.L);
                return Scalar(string.Format("insert into doc_header (object, numdoc, filename, path, link_doc) values "
                                            + "(obj_id('{0}'), '3', 'act{2}.png', '{1}', 800) returning link", Primary, added.D, i)).ToString();
            }).ToArray();
            // The comma-joined links are used in the IN clause during cleanup.
            string link = string.Join(",", links);
            string file = Path.Combine(Path.GetTempPath(), "primary_" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".png");
            File.WriteAllText(file, "scan of act 22");
            // Two more file names built from the first one, used in the last part of the test.
            string[] pair = { Path.ChangeExtension(file, ".a.png"), Path.ChangeExtension(file, ".b.png") };
            var locals = new System.Collections.Generic.List<string>();
            FormDocList journal = Open("DOCUMENTS_0401060");
            Check(journal, "800");
            // BUTTON_PRIMARY opens the images of the checked document in a new journal, which is
            // the last FormDocList open.
            Click(journal, "BUTTON_PRIMARY");
            FormDocList form = Application.OpenForms.OfType<FormDocList>().Last();
            try
            {
                WaitFor(() => Status(form).StartsWith("Всего документов"));
                Reloading(form, () => Click(form, "BUTTON_REFRESH"));   // список из кэша — без нового образа
                Check(form, links);
                string html = null;
                // Three windows follow in order: the sign window, where the button is pressed once
                // it is enabled; the protocol, whose HTML is kept; and a results grid, expected to
                // list both images.
                Reloading(form, () => Dialogs(() => Click(form, "BUTTON_SIGN"),
                    d =>
                    {
                        WaitFor(() => Field<UltraButton>(d, "ubSign").Enabled);
                        Field<UltraButton>(d, "ubSign").PerformClick();
                    },
                    d => { html = ((FormPrint)d).Html; d.Close(); },
                    d => { WaitFor(() => Field<UltraGrid>(d, "ultraGrid").Rows.Count == 2); d.Close(); }));
                Assert.Contains("ЭЦП уровня 1 установлена", html);
                // Each stored signature is checked with openssl as a detached DER signature over
                // its own scan text, with -noverify skipping the certificate check. A signature
                // made over the other image would fail here.
                for (int i = 0; i < links.Length; i++)
                {
                    string sig = Path.GetTempFileName(), content = Path.GetTempFileName();
                    File.WriteAllBytes(sig, Convert.FromBase64String((string)Scalar(string.Format("select signature from sign_signatures where doc_code = '{0}' and doc_link = {1}", Primary, links[i]))));
                    File.WriteAllText(content, scans[i]);
                    var openssl = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("openssl", string.Format("cms -verify -binary -inform DER -noverify -in {0} -content {1} -out /dev/null", sig, content)) { UseShellExecute = false, RedirectStandardError = true });
                    openssl.WaitForExit();
                    Assert.True(openssl.ExitCode == 0, "act" + i + ".png: " + openssl.StandardError.ReadToEnd());
                    File.Delete(sig);
                    File.Delete(content);
                }

                // With this setting on, transfer is expected to sign the new image; finally turns
                // it off again.
                SmartClientSettings.SignPrimarySave = true;
                // Links before the add are kept, so the new local image is found as the one link
                // not in that set.
                string[] before = Links(form);   // локальные первичные других тестов остаются в кэше
                Dialogs(() => Click(form, "BUTTON_ADD_PRIMARY"), d =>
                {
                    // The private AddFiles method is called by reflection to add the file without
                    // a file dialog.
                    d.GetType().GetMethod("AddFiles", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(d, new object[] { new[] { file } });
                    Field<Button>(d, "m_okButton").PerformClick();
                });
                Check(form, Links(form).Except(before).Single());
                SignDocumentResult signed = null;
                Reloading(form, () => Dialogs(() => Click(form, "BUTTON_TRANSFER"), d =>
                {
                    WaitFor(() => Field<SignDocumentResult>(d, "m_signDocumentsResult") != null && !Field<BackgroundWorker>(d, "bwSaveDocument").IsBusy);
                    signed = Field<SignDocumentResult>(d, "m_signDocumentsResult");
                    d.Close();
                }));
                Assert.True(signed.S, signed.E);
                // The signature row is found through the header with the added file's name and is
                // expected to name the test certificate.
                Assert.Equal("SmartBudget", Scalar(string.Format("select s.signer from sign_signatures s join doc_header h on h.link = s.doc_link "
                                                                 + "where s.doc_code = '{0}' and h.filename = '{1}'", Primary, file)));

                // два образа, файла второго (по порядку передачи) уже нет: подпись первого не показывается у второго
                foreach (string name in pair)
                {
                    File.WriteAllText(name, "scan " + name);
                    before = Links(form);
                    Dialogs(() => Click(form, "BUTTON_ADD_PRIMARY"), d =>
                    {
                        d.GetType().GetMethod("AddFiles", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(d, new object[] { new[] { name } });
                        Field<Button>(d, "m_okButton").PerformClick();
                    });
                    locals.Add(Links(form).Except(before).Single());
                }
                locals.Sort(System.Collections.Generic.Comparer<string>.Default);
                // The cached document gives the local file of the second image, and deleting that
                // file makes its transfer fail.
                var later = new Document(Field<DocumentList>(form, "m_docList").Schema, locals[1], null);
                ObjectManager.LoadCached(later);
                File.Delete(later.GetText(new LanvoNo.SmartBudget.Classes.DataCoordinates(later.Schema.ResolveAlias("1"), "FILENAME")));
                Check(form, locals.ToArray());
                string[] statuses = null;
                Reloading(form, () => Dialogs(() => Click(form, "BUTTON_TRANSFER"), d =>
                {
                    var rows = Field<UltraGrid>(d, "ultraGrid").Rows.Cast<UltraGridRow>();
                    WaitFor(() => !Field<BackgroundWorker>(d, "bwSaveDocument").IsBusy && rows.All(r => r.Cells["STATUS"].Text == "Сохранен" || r.Cells["STATUS"].Text == "Не сохранен"));
                    statuses = locals.Select(l => rows.Single(r => r.Cells["LINK"].Text == l)).Select(r => r.Cells["STATUS"].Text + ":" + r.Cells["SIGN_STATUS"].Text).ToArray();
                    d.Close();
                }));
                // The first image is expected to be saved and signed; the second is not saved and
                // has no sign status.
                Assert.Equal(new[] { "Сохранен:OK", "Не сохранен:" }, statuses);
            }
            finally
            {
                // The second image's cache entry is removed only if both images were added.
                if (locals.Count > 1)
                    ObjectManager.DeleteFromCache(new Document(Field<DocumentList>(form, "m_docList").Schema, locals[1], null));
                foreach (string name in pair)
                {
                    Scalar(string.Format("delete from sign_signatures where doc_code = '{0}' and doc_link in (select link from doc_header where filename = '{1}')", Primary, name));
                    Scalar(string.Format("delete from doc_header where filename = '{0}'", name));
                    File.Delete(name);
                }
                SmartClientSettings.SignPrimarySave = false;
                form.Close();
                journal.Close();
                // Signatures are deleted before the header rows they point to.
                // RemovePrimaryDocuments removes the uploaded images by the joined links.
                Scalar(string.Format("delete from sign_signatures where doc_code = '{0}' and doc_link in (select link from doc_header where link in ({1}) or filename = '{2}')", Primary, link, file));
                service.RemovePrimaryDocuments(Server.Budget, Server.Url, "0", link);
                Scalar(string.Format("delete from doc_header where filename = '{0}'", file));
                File.Delete(file);
                // список первичных 800 в кэше — с удаленным образом; другие тесты открывают его из кэша
                File.Delete(Path.Combine(Path.Combine(Mapper.UserCachePath, "PrimDoclists"), Primary + "#800_primlist.xml"));
            }
        }

        [Fact]
        public void OfflineFileIsViewedSignedTwiceCheckedAndUnsigned()
        {
            Environment.SetEnvironmentVariable("SB_CRYPTO_DIR", Path.Combine(Path.GetTempPath(), "sb-crypto-actions"));
            string dir = Path.Combine(Path.GetTempPath(), "offline_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "zayavka.xml");
            File.WriteAllText(file, "<zayavka num=\"12\" summa=\"1500.00\"/>");
            // The offline row points at the XML file; returning doc_link gives the link to check
            // in the journal.
            string link = Scalar("insert into sign_autonom (doc_link, squery_object, doc_name, name_bp, date_exec, file_name) values "
                                 + "(nextval('link_seq'), 'AUTONOM_0401002', 'Заявка № 12', 'Школа № 5', current_date, '" + file + "') returning doc_link").ToString();
            FormDocList form = Open("DOCUMENTS_AUTONOM_SIGN");
            try
            {
                Reloading(form, () => Click(form, "BUTTON_REFRESH"));   // список из кэша — без новой строки
                Check(form, link);
                // Просмотр: Process.Start(файл) -> xdg-open -> приложение для XML, связанное здесь с записью открытого файла
                Directory.CreateDirectory(Path.Combine(dir, "applications"));
                File.WriteAllText(Path.Combine(dir, "applications", "sbview.desktop"), "[Desktop Entry]\nType=Application\nName=sbview\nExec=sh " + dir + "/view.sh %f\n");
                File.WriteAllText(Path.Combine(dir, "applications", "mimeapps.list"), "[Default Applications]\napplication/xml=sbview.desktop\ntext/xml=sbview.desktop\n");
                File.WriteAllText(Path.Combine(dir, "view.sh"), "echo \"$1\" > " + dir + "/opened.log\n");
                string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
                // XDG_DATA_HOME is changed only around the view click and restored in finally. The
                // wait afterwards expects the script to have logged the exact file path.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
                try { Click(form, "BUTTON_VIEW_OFFLINE"); }
                finally { Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome); }
                WaitFor(() => File.Exists(Path.Combine(dir, "opened.log")) && File.ReadAllText(Path.Combine(dir, "opened.log")).Trim() == file);
                // Signs twice. After each signing the file under its previous name is gone: the
                // plain name after the first, and the name with .p7s after the second.
                foreach (string level in new[] { "", ".p7s" })
                {
                    Assert.Contains("Наложена ЭЦП, сертификат 'SmartBudget'", Protocol(() => Click(form, "BUTTON_SIGN_OFFLINE")));
                    Assert.False(File.Exists(file + level));
                    Reloading(form, () => Click(form, "BUTTON_REFRESH"));
                    Check(form, link);
                }
                // After two signatures the count is 2, and a third signing is refused.
                Assert.Equal("2", Scalar("select sig_count from sign_autonom where doc_link = " + link).ToString());
                Assert.Contains("уже подписан необходимым количеством подписей", Protocol(() => Click(form, "BUTTON_SIGN_OFFLINE")));

                Assert.Contains("Все наложенные подписи верны.", Protocol(() => Click(form, "BUTTON_CHECK_OFFLINE")));
                Assert.Contains("Все наложенные подписи верны.", Protocol(() => Click(form, "BUTTON_LAST_OFFLINE")));
                // Unsigning level 2 brings the .p7s file back and removes the .p7s.p7s one.
                Assert.Contains("ЭЦП  уровня 2 снята.", Protocol(() => Click(form, "BUTTON_UNSIGN_OFFLINE")));
                Assert.True(File.Exists(file + ".p7s"));
                Assert.False(File.Exists(file + ".p7s.p7s"));
            }
            finally
            {
                // The row and the temporary folder are removed before the journal closes, even
                // when an assertion fails.
                Scalar("delete from sign_autonom where doc_link = " + link);
                Directory.Delete(dir, true);
                form.Close();
            }
        }

        [Fact]
        public void SignDocumentListSignsSavedDocumentShowsProtocolAndIsRefusedWhenSigningIsOff()
        {
            Environment.SetEnvironmentVariable("SB_CRYPTO_DIR", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sb-crypto-actions"));
            FormDocList form = Open("DOCUMENTS_0401060");
            // Document 802 is signed through the same three-window sequence; the results grid is
            // expected to show one row with the test certificate as signer.
            Check(form, "802");
            string html = null;
            Reloading(form, () => Dialogs(() => Click(form, "BUTTON_SIGN"),
                d =>
                {
                    WaitFor(() => Field<UltraButton>(d, "ubSign").Enabled && Field<UltraGrid>(d, "ultraGrid").DataSource != null);
                    Field<UltraButton>(d, "ubSign").PerformClick();
                },
                d => { html = ((FormPrint)d).Html; d.Close(); },
                d =>
                {
                    WaitFor(() => Field<UltraGrid>(d, "ultraGrid").Rows.Count == 1);
                    Assert.Equal("SmartBudget", Field<UltraGrid>(d, "ultraGrid").Rows[0].Cells["Подписал"].Text);
                    d.Close();
                }));
            Assert.Contains("802", html);
            Assert.Equal(1L, Convert.ToInt64(Scalar("select count(*) from sign_signatures where doc_code = 'DOCUMENTS_0401060' and doc_link = 802")));

            // Setting NASTR_USE_EDS to 0 turns signing off, so the sign button is expected to stay
            // disabled.
            Scalar("update object_var_values set value = '0' where link_up = dbo.obj_id('NASTR_USE_EDS')");
            try
            {
                Check(form, "802");
                Dialogs(() => Click(form, "BUTTON_SIGN"), d =>
                {
                    WaitFor(() => Field<UltraGrid>(d, "ultraGrid").Rows.Count == 1);
                    Assert.False(Field<UltraButton>(d, "ubSign").Enabled);
                    d.Close();
                });
            }
            finally
            {
                // The setting is restored and the signatures on 802 are deleted, so this test and
                // others can sign that document again.
                Scalar("update object_var_values set value = '1' where link_up = dbo.obj_id('NASTR_USE_EDS')");
                Scalar("delete from sign_signatures where doc_link = 802");
            }
            form.Close();
        }
    }
}
