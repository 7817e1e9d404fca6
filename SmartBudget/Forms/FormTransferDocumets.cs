/*
 * Sends a list of locally cached documents to the server one at a time and shows the control, save
 * and signing protocols that come back for each. The Load handler builds the grid rows, fills
 * m_documents from the cache, and either starts saving at once or first fetches crypto settings
 * when primary documents are to be signed. The save runs on bwSaveDocument: DoWork saves, and
 * signs if needed, the document at m_currentDocument, and RunWorkerCompleted records the result in
 * the grid row's Tag, advances the index and starts the next run. Row activation writes the
 * protocols to HTML files and loads them into the three browser tabs, which the toolbar can print,
 * save or open in Excel or Word.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using System.Data.OleDb;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinDataSource;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.KSCore;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.Service;
using LanvoNo.SmartBudget.Interfaces;
using System.Threading;
using Word = Microsoft.Office.Interop.Word;
using KSCommon.Services;
namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Представляет окно передачи документов
    /// </summary>
    /// <remarks>
    /// Используется для передачи документов
    /// </remarks>
    public partial class FormTransferDocumets : BoundsStorableForm
    {
        /// <summary>
        /// Column keys of the grid's data source; LINK is hidden and is the key used to find a
        /// document's row.
        /// </summary>
        private const string LINK = "LINK";
        private const string MESSAGE = "MESSAGE";
        private const string STATUS = "STATUS";
        private const string NUMBER = "NUMBER";
        private const string SIGN_STATUS = "SIGN_STATUS";

        /// <summary>
        /// Texts shown in the STATUS column as a document moves from waiting to saving to saved or
        /// not saved.
        /// </summary>
        private const string ERROR_STATUS = "Не сохранен";
        private const string WAIT_STATUS = "Ожидание";
        private const string SAVE_STATUS = "Сохранение";
        private const string SAVED_STATUS = "Сохранен";

        /// <summary>
        /// Links passed by the caller; null together with m_documentSchema when either constructor
        /// argument was null, which makes the Load handler close the form.
        /// </summary>
        private readonly string[] m_links;
        /// <summary>
        /// Cached documents keyed by link, so the save order is the sorted order of the links, not
        /// the order of m_links: for links "b" and "a", "a" is saved first. Links must be distinct,
        /// because SortedList.Add throws on a repeated key.
        /// </summary>
        private readonly SortedList m_documents = new SortedList();
        private readonly DocumentList m_docList;
        private readonly IDocumentSchema m_documentSchema;

        /// <summary>
        /// Position in m_documents of the document being saved; set by StartSave and advanced by
        /// bwSaveDocument_RunWorkerCompleted, and read by DoWork on the worker thread.
        /// </summary>
        private int m_currentDocument;
        
        /// <summary>
        /// Параметры криптографии (настройки ЭЦП)
        /// </summary>
        private CryptoSettings m_cryptoSettings = null;
        /// <summary>Результат подписи ЭПЦ первичного документа</summary>
        private SignDocumentResult m_signDocumentsResult = null;
        /// <summary>Текущий документ</summary>
        private Document CurrentDocument
        {
            // Resolves the position to its link key and then to the Document; throws if
            // m_documents is empty, so it is only read after the Load handler has found at least
            // one document.
            get { return m_documents[m_documents.GetKey(m_currentDocument)] as Document; }
        }
        /// <summary>
        /// Признак подписи
        /// </summary>
        private bool m_useSigning = false;

        /// <summary>
        /// Set when the user closes the form during a save; the current document finishes and the
        /// form then closes without starting the rest.
        /// </summary>
        private bool m_closeAfterCurrent;
        /// <summary>
        /// Becomes true once any document gets a link back from the server, so the caller can tell
        /// after closing whether anything changed.
        /// </summary>
        private bool m_hasSavedDocuments;
        public Boolean HasSavedDocuments
        {
            get { return m_hasSavedDocuments; }
        }
        /// <summary>
        /// Drives the status bar progress; it is given IsBusy to check whether a save is running.
        /// </summary>
        private readonly StatusBarManager m_statusmanager;

        /// <summary>
        /// Exported by XCrypt10.ocx; the code treats an empty return as the user declining to
        /// choose a certificate.
        /// </summary>
        [DllImport("XCrypt10.ocx", EntryPoint = "SelectCertificate")]
        private static extern string SelectCertificate(string signerName);

        [DllImport("XCrypt10.ocx", EntryPoint = "CalcURL")]
        private static extern string CalcURL(string url, string signerName);

        /// <summary>
        /// Создает объект класса <see cref="FormTransferDocumets"/>
        /// </summary>
        /// <param name="docList">Список документов</param>
        /// <param name="documentSchema">Схема документа</param>
        /// <param name="documentLinks">Линки</param>
        public FormTransferDocumets(DocumentList docList, IDocumentSchema documentSchema, string[] documentLinks)
        {
            // Schema and links are kept only as a pair; if either is null both fields stay null
            // and the form closes itself on load.
            if (documentSchema != null && documentLinks != null)
            {
                m_documentSchema = documentSchema;
                m_links = documentLinks;
            }
            m_docList = docList;

            InitializeComponent();

            // Created after InitializeComponent because it needs the designer-built statusBar.
            m_statusmanager = new StatusBarManager(statusBar, new StatusBarManager.checkDelegate(IsBusy));
            // Загружаем координаты формы (должно быть последним)
            LoadBounds();
        }

        /// <summary>
        /// Loads every link from the cache, lists it in the grid and starts the save chain, going
        /// through the crypto settings first when signing applies.
        /// </summary>
        private void FormTransferDocumets_Load(object sender, EventArgs e)
        {
            if (m_documentSchema == null || m_links == null)
            {
                Close();
                return;
            }
            // The signature tab stays hidden until a signing result is shown for some row.
            tabControl.Tabs[2].Visible = false;
            m_hasSavedDocuments = false;

            // The grid gets a new data source with the five columns built here; rows are added
            // later with AddDocumentToTransferList.
            ultraDataSource = new UltraDataSource();
            ultraDataSource.Band.Columns.Add(LINK);
            ultraDataSource.Band.Columns.Add(NUMBER);
            ultraDataSource.Band.Columns.Add(MESSAGE);
            ultraDataSource.Band.Columns.Add(STATUS);
            ultraDataSource.Band.Columns.Add(SIGN_STATUS);
            ultraGrid.DataSource = ultraDataSource;

            ultraGrid.DisplayLayout.Bands[0].Columns[LINK].Hidden = true;
            ultraGrid.DisplayLayout.Bands[0].Columns[NUMBER].Header.Caption = @"№ Документа";
            ultraGrid.DisplayLayout.Bands[0].Columns[MESSAGE].Header.Caption = @"Сообщение";
            ultraGrid.DisplayLayout.Bands[0].Columns[STATUS].Header.Caption = @"Статус";
            ultraGrid.DisplayLayout.Bands[0].Columns[SIGN_STATUS].Header.Caption = @"ЭЦП";
            ultraGrid.DisplayLayout.Bands[0].Columns[SIGN_STATUS].Hidden = true;
            // Integer division of the default widths: a 120-pixel NUMBER column becomes 20 and a
            // 120-pixel STATUS column becomes 30.
            ultraGrid.DisplayLayout.Bands[0].Columns[NUMBER].Width /= 6;
            ultraGrid.DisplayLayout.Bands[0].Columns[STATUS].Width /= 4;

            Document document;
            foreach (string link in m_links)
            {
                document = new Document(m_documentSchema, link, m_docList);
                // Only cached documents are loaded, listed and queued; SetStatus for an uncached
                // link finds no row, so such a link gets no grid row.
                if (ObjectManager.IsCached(document))
                {
                    ObjectManager.LoadCached(document);
                    document.FillDocument();
                    AddDocumentToTransferList(link, document.Number, "", WAIT_STATUS);
                    m_documents.Add(link, document);
                }
                else
                {
                    SetStatus(link, ERROR_STATUS);
                }
            }

            // With no loadable documents nothing is started, and the close button is enabled.
            if (m_documents.Count > 0)
            {
                // Если подписывать первичку (а также если есть ЭПЦ и документ - из множества первичек)
                if (SmartClientSettings.SignPrimarySave && CurrentDocument.Schema is DocumentSchema 
                    && CurrentDocument.Schema is PrimaryDocumentSchema)
                {
                    // The schema test looks only at the document at position 0, so that one
                    // document decides whether signing is set up for the whole batch.
                    GetCryptoSettings();
                    return; // сохранение продолжится в bwGetSettings_RunWorkerCompleted
                }
                else 
                    StartSave(); // Стандартное поведение
            }
            else ubClose.Enabled = true;
        }

        /// <summary>
        /// Загрузка параметров криптографии с Сервиса
        /// </summary>
        private void GetCryptoSettings()
        {
            // Starts the background request for crypto settings and shows progress while it runs.
            ClientLogger.Debug("Получаем криптонастройки для подписывания первички");
            m_statusmanager.ShowProgress = true;
            Utils.StartToWork(bwGetSettings_DoWork, bwGetSettings_RunWorkerCompleted, null);
            m_statusmanager.StartProgress("Получение крипто-настроек для подписи документа", false);
        }
        /// <summary>
        /// Получение криптопараметров с сервиса
        /// </summary>
        private static void bwGetSettings_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs off the UI thread; the ServerResult is passed back whole so the completed
            // handler can report errors.
            ServerResult result = CryptoSettings.GetCryptoSettings();
            if (!result.S)
                ClientLogger.Error(@"Не удалось получить крипто-настройки: алгоритм подписывания, идентификатор ключа. " + result.L);
            e.Result = result;
        }
        /// <summary>
        /// Окончание получения параметров криптографии с Сервиса
        /// </summary>
        private void bwGetSettings_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // When ShowErrMsg reports a failed result the form closes and no document is saved.
            // Otherwise the settings are taken from the result's D payload.
            m_statusmanager.ShowProgress = false;
            ServerResult serverResult = e.Result as ServerResult;

            if (CommonUtils.ShowErrMsg(serverResult, "Не удалось получить крипто-настройки. "))
            {
                Close();
                return;
            }
            m_cryptoSettings = (CryptoSettings)((ServerQueryResult)serverResult).D;
            // Если настройка ID-а не задана - запросим пользователя выбор сертификата
            if (Misc.IsStringEmpty(m_cryptoSettings.CertID))
                m_cryptoSettings.CertID = SelectCertificate("");
            // Signing is turned on even when the ID is still empty; DoWork then logs the missing
            // ID for each document and saves it without a signature.
            if (Misc.IsStringEmpty(m_cryptoSettings.CertID))
                ClientLogger.Debug("Пользователь отказался от подписывания документа.");

            m_useSigning = true; // будем подписывать
            ultraGrid.DisplayLayout.Bands[0].Columns[SIGN_STATUS].Hidden = false;

            StartSave();

        }
        /// <summary>
        /// Starts the chain at position 0; each completed save starts the next, so only one save
        /// runs at a time.
        /// </summary>
        private void StartSave()
        {
            m_currentDocument = 0;
            SetStatus(CurrentDocument.Link, SAVE_STATUS);
            bwSaveDocument.RunWorkerAsync();
            m_statusmanager.StartProgress("Передача документов", false);
        }

        /// <summary>
        /// Reported as not busy once the status bar is disposed, so the status bar manager stops
        /// checking after the form is torn down.
        /// </summary>
        private bool IsBusy()
        {
            if (statusBar == null || statusBar.IsDisposed)
                return false;
            return bwSaveDocument.IsBusy;
        }

        /// <summary>
        /// While a save runs the close is cancelled and deferred to
        /// bwSaveDocument_RunWorkerCompleted. Once closing goes ahead, the browsers are disposed
        /// and the form's bounds are stored.
        /// </summary>
        private void FormTransferDocumets_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (bwSaveDocument.IsBusy)
            {
                m_closeAfterCurrent = true;
                e.Cancel = true;
                return;
            }
            // Уничтожаем контролы
            if(controlWebBrowser != null && !controlWebBrowser.IsDisposed)
                controlWebBrowser.Dispose();
            if (saveWebBrowser != null && !saveWebBrowser.IsDisposed)
                saveWebBrowser.Dispose();
            if (cryptoWebBrowser != null && !cryptoWebBrowser.IsDisposed)
                cryptoWebBrowser.Dispose();

            SaveBounds();
        }

        /// <summary>
        /// Runs on the worker thread. It saves CurrentDocument to the server and, when signing is
        /// on, signs the saved file and sends the signature, leaving the save result in e.Result
        /// and the signing result in m_signDocumentsResult.
        /// </summary>
        private void bwSaveDocument_DoWork(object sender, DoWorkEventArgs e)
        {
            SaveDocumentResult result;
            // Reset first so a signing result from the previous document is never shown for this
            // one.
            m_signDocumentsResult = null;

            // Проверяем, разрешено ли сохранение документа на сервере
            if (CurrentDocument.IsServerDocument && !CommonUtils.IsAllowServerSave(CurrentDocument.Schema.ObjectCode, CurrentDocument.Link))
            {
                // A server document that may not be saved gets a result with only an error text,
                // which shows as not saved.
                result = new SaveDocumentResult();
                result.Er = "Сохранение запрещено";
                e.Result = result;
                return;
            }
            // --- Если будем подписывать первичку - запомним имя файла документа
            string cryptoXmlFileName = "";
            if (m_useSigning)
            {
                // The path of the file to sign is read from the "filename" field of the table that
                // alias "1" resolves to; it is read before the server save.
                string valuesTableName = CurrentDocument.Schema.ResolveAlias("1");
                cryptoXmlFileName = CurrentDocument.GetText(new DataCoordinates(valuesTableName, "filename"));
            }
            // Сохраняем на Сервере
            e.Result = CurrentDocument.SaveToServer();
            // Each early return below leaves m_signDocumentsResult null, so the grid gets no
            // signature status for that document.
            SaveDocumentResult sdr = e.Result as SaveDocumentResult;            
            // !!! --- Если документ не подписываем - выходим, иначе подписываем документ после передачи
            if (!m_useSigning)
                return;
            if (m_cryptoSettings == null)
            {
                ClientLogger.Error("Не заданы настройки подписывания документов");
                return;
            }

            if (Misc.IsStringEmpty(m_cryptoSettings.CertID))
            {
                ClientLogger.Error("Идентификатор ключа для подписывания не задан.");
                return;
            }
            // Without a link from the server there is no document to attach the signature to.
            if (sdr == null || String.IsNullOrEmpty(sdr.Ln))
            {
                ClientLogger.Error("Подписываемый документ не корректно сохранен");
                return;
            }
            ClientLogger.Debug("Подписываем первичный документ " + sdr.Ln);
            // Created before signing so the failure branches below can put an error text in E.
            m_signDocumentsResult = new SignDocumentResult();

            // Подписываем копию документа во временном файле
            string tempFileName = Utils.GetUniqueFileName("temp.tmp");
            File.Copy(cryptoXmlFileName, tempFileName, true);
            string signPKCS7 = CalcURL(String.Format(@"file:///{0}", tempFileName), m_cryptoSettings.CertID);
            try
            {
                // Waits 100 ms before deleting the copy; a failed delete is only logged and
                // signing goes on.
                Thread.Sleep(100);
                File.Delete(tempFileName);
            }
            catch (Exception ex)
            {
                ClientLogger.Error(@"Не удалось удалить временный файл после подписания", ex);
            }
            if (Misc.IsStringEmpty(signPKCS7))
            {
                m_signDocumentsResult.E = @"Ошибка подписания первичного документа";
                return;
            }
            
            // Передаем подпись на Сервер и ее результат записываем в m_signDocumentsResult
            try
            {
                // The service call sends the new link and its signature as one-element arrays that
                // match by position, and its result replaces m_signDocumentsResult.
                ServerGetResult sgr = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                if (!sgr.S)
                {
                    m_signDocumentsResult.E = sgr.U;
                    return;
                }
                m_signDocumentsResult = sgr.Service.SetSignatures(SmartClientSettings.ConnectionString, CurrentDocument.Schema.ObjectCode, new[] { sdr.Ln }, new[] { signPKCS7 });
                if (!m_signDocumentsResult.S)
                    ClientLogger.Error(String.Format("Ошибка на сервисе при подписании документа {0}", m_signDocumentsResult.E));
            }
            catch (Exception ex)
            {
                // Any exception from the service is turned into an error text on the signing
                // result instead of failing the worker.
                m_signDocumentsResult.E = ex.Message;
            }
        }

        /// <summary>
        /// Runs on the UI thread after each save. It records the result, then either closes on
        /// request or starts the next document.
        /// </summary>
        private void bwSaveDocument_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_statusmanager.ShowProgress = false;
            // An exception from DoWork is turned into a result that has only the error text, so
            // the row shows not saved with that message.
            SaveDocumentResult result = e.Error != null ? new SaveDocumentResult { Er = e.Error.Message } : (SaveDocumentResult)e.Result;

            if (result != null && !String.IsNullOrEmpty(result.Ln))
            {
                // A document is taken out of the local cache only when the server returned a link
                // for it.
                ObjectManager.DeleteFromCache(CurrentDocument);
                m_hasSavedDocuments = true;
            }
            UpdateTransferList(CurrentDocument.Link, result, m_signDocumentsResult);

            // A deferred close happens after the current document's result is recorded; the
            // remaining documents are left unsaved and stay in the cache.
            if (m_closeAfterCurrent)
            {
                Close();
                return;
            }
            // With three documents the positions 0, 1 and 2 are saved and the chain stops when the
            // index reaches 3; the progress bar was already hidden above.
            m_currentDocument++;
            if (m_currentDocument >= m_documents.Count)
                return;

            SetStatus(CurrentDocument.Link, SAVE_STATUS);
            bwSaveDocument.RunWorkerAsync();
        }

        /// <summary>
        /// Adds a row for a queued document; the signature column stays empty until a signing
        /// result arrives.
        /// </summary>
        private void AddDocumentToTransferList(string link, string number, string message, string status)
        {
            UltraDataRow dataRow = ultraDataSource.Rows.Add();
            dataRow[LINK] = link;
            dataRow[NUMBER] = number;
            dataRow[MESSAGE] = message;
            dataRow[STATUS] = status;
            ultraGrid.DataSource = ultraDataSource;
        }
        /// <summary>
        /// Writes the results into the document's row and shows its protocols.
        /// </summary>
        private void UpdateTransferList(string link, SaveDocumentResult result, SignDocumentResult crRes)
        {
            UltraGridRow ultraGridRow = GetUltraGridRowByLink(link);
            if (ultraGridRow == null)
            {
                ClientLogger.Error("Не удалось найти строку для документа с таким линком");
                return;
            }

            UltraDataRow dataRow = (UltraDataRow)ultraGridRow.ListObject;
            // The Tag keeps the save result first and the signing result second; ShowProtocol and
            // SaveProtocol read them from there by position.
            dataRow.Tag = new object[] {result, crRes};


            if (result != null && !String.IsNullOrEmpty(result.Ln))
            {
                dataRow[MESSAGE] = "Документ сохранен";
                dataRow[STATUS] = SAVED_STATUS;
            }
            else
            {
                // On failure the previous message is kept unless the result carries an error text.
                dataRow[STATUS] = ERROR_STATUS;
                if (result != null && !String.IsNullOrEmpty(result.Er))
                    dataRow[MESSAGE] = result.Er;
            }
            // --- Статус с Сервера по подписи ---
            if (crRes != null)
            {
                // "OK" means the signing result has no error text; otherwise the error itself is
                // shown.
                dataRow[SIGN_STATUS] = Misc.IsStringEmpty(crRes.E) ? "OK" : crRes.E;
            }
            // -------

            if (ultraGrid.ActiveRow != null && ultraGrid.ActiveRow.Equals(ultraGridRow))
            {
                // Setting ActiveRow to the row that is already active does not raise
                // AfterRowActivate, so the protocol is shown directly; in any other case
                // activating the row shows it through ultraGrid_AfterRowActivate.
                ShowProtocol(ultraGridRow);
                return;
            }
            ultraGrid.ActiveRow = ultraGridRow;
        }

        /// <summary>
        /// Returns the first grid row whose hidden LINK value equals the link, or null.
        /// </summary>
        private UltraGridRow GetUltraGridRowByLink(string link)
        {
            foreach (UltraGridRow row in ultraGrid.Rows)
            {
                UltraDataRow dataRow = (UltraDataRow)row.ListObject;
                if (dataRow[LINK].ToString() == link)
                    return row;
            }
            return null;
        }

        /// <summary>
        /// Changes the status of the first data row with this link; it does nothing when no row
        /// matches.
        /// </summary>
        private void SetStatus(string link, string status)
        {
            foreach (UltraDataRow dataRow in ultraDataSource.Rows)
            {
                if (dataRow[LINK].ToString() == link)
                {
                    dataRow[STATUS] = status;
                    return;
                }
            }
        }

        /// <summary>
        /// Writes the text in windows-1251 and replaces any existing file. A failure is logged and
        /// shown to the user and is not passed to the caller.
        /// </summary>
        private static void SaveText(string path ,string saveData)
        {
            StreamWriter stream = null;
            try
            {
                stream = new StreamWriter(path, false, Encoding.GetEncoding("windows-1251"));
                stream.Write(saveData);
                stream.Close();
            }
            catch(Exception ex)
            {
                ClientLogger.Error("Не удалось сохранить html протокол контроля", ex);
                MessageBox.Show(String.Format("Не удалось сохранить протокол контроля{0}{1}", Environment.NewLine, ex.Message), 
                    "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (stream != null)
                    stream.Dispose();
            }
            
        }

        #region Отображение протокола

        /// <summary>
        /// Every activation rewrites the protocol files from the row's Tag and reloads the
        /// browsers.
        /// </summary>
        private void ultraGrid_AfterRowActivate(object sender, EventArgs e)
        {
            ShowProtocol(ultraGrid.ActiveRow);
        }

        /// <summary>
        /// Protocol files go under Mapper.ProtocolsPath, one per link and kind: link "X" gives
        /// "control_protocol#X.html".
        /// </summary>
        private static string GetControlProtocolPath(string link)
        {
            return string.Format(@"{0}\control_protocol#{1}.html", Mapper.ProtocolsPath, link);
        }
        private static string GetCryptoProtocolPath(string link)
        {
            return string.Format(@"{0}\crypto_protocol#{1}.html", Mapper.ProtocolsPath, link);
        }
        private static string GetSaveProtocolPath(string link)
        {
            return string.Format(@"{0}\save_protocol#{1}.html", Mapper.ProtocolsPath, link);
        }

        /// <summary>
        /// Unpacks each protocol from the row's Tag, writes it to its file and points its browser
        /// at that file. Rows without a Tag, which have no save result yet, are skipped.
        /// </summary>
        private void ShowProtocol(UltraGridRow ultraGridRow)
        {
            try
            {
                UltraDataRow userRow = ultraGridRow.ListObject as UltraDataRow;
                if (userRow == null || userRow.Tag == null)
                    return;

                object[] tag = (object[])userRow.Tag;
                string linkKey = ((UltraDataRow)ultraGridRow.ListObject)[LINK].ToString();

                // Вывод результата проверки и сохранения
                SaveDocumentResult documentResult = tag[0] as SaveDocumentResult;

                if (documentResult != null)
                {
                    // Вывод контроля
                    string controlPath = GetControlProtocolPath(linkKey);
                    string protocolHtml;
                    
                    // The control protocol is only written and shown when the server returned a
                    // control result; otherwise the control tab keeps whatever it showed before.
                    if (documentResult.CDR != null)
                    {
                        protocolHtml = documentResult.CDR.Ht == null ? "" : Misc.UnPackData<String>(documentResult.CDR.Ht);
                        SaveText(controlPath, protocolHtml);
                        // Отображаем
                        if (controlWebBrowser.Url == null ||
                            controlWebBrowser.Url.AbsoluteUri.Equals("about:blank", StringComparison.InvariantCultureIgnoreCase) ||
                            !controlWebBrowser.Url.AbsoluteUri.Equals(controlPath, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // It navigates when the browser is empty or shows another address;
                            // otherwise it refreshes so that the rewritten file is read again.
                            controlWebBrowser.Url = new Uri(controlPath);
                        }
                        else
                        {
                            controlWebBrowser.Refresh();
                        }
                    }

                    // Вывод сохранения
                    string savePath = GetSaveProtocolPath(linkKey);
                    // The save tab stays hidden from design time until some row has a save result.
                    tabControl.Tabs[1].Visible = true;
                    protocolHtml = documentResult.Ht == null ? "" : Misc.UnPackData<String>(documentResult.Ht);
                    SaveText(savePath, protocolHtml);
                    // Отображаем
                    if (saveWebBrowser.Url == null ||
                        saveWebBrowser.Url.AbsoluteUri.Equals("about:blank", StringComparison.InvariantCultureIgnoreCase) ||
                        !saveWebBrowser.Url.AbsoluteUri.Equals(savePath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        saveWebBrowser.Url = new Uri(savePath);
                    }
                    else
                    {
                        saveWebBrowser.Refresh();
                    }
                }

                // Вывод результата подписи документа
                if (m_useSigning && tag.Length > 1)
                {
                    // The signature tab is shown only when this row has a signing result.
                    SignDocumentResult cryResult = tag.Length > 1 ? tag[1] as SignDocumentResult : null;
                    if (cryResult != null)
                    {
                        string cryptoPath = GetCryptoProtocolPath(linkKey);
                        string protocolHtml = cryResult.H == null ? "" : Misc.UnPackData<String>(cryResult.H);
                        SaveText(cryptoPath, protocolHtml);
                        // Отображаем
                        if (cryptoWebBrowser.Url == null ||
                            cryptoWebBrowser.Url.AbsoluteUri.Equals("about:blank", StringComparison.InvariantCultureIgnoreCase) ||
                            !cryptoWebBrowser.Url.AbsoluteUri.Equals(cryptoPath, StringComparison.InvariantCultureIgnoreCase))
                        {
                            cryptoWebBrowser.Url = new Uri(cryptoPath);
                        }
                        else
                        {
                            cryptoWebBrowser.Refresh();
                        }

                        tabControl.Tabs[2].Visible = m_useSigning;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure while building or loading a protocol is logged and reported with a
                // message box, and the grid stays usable.
                ClientLogger.Error("Ошибка инициализации webBrowser полученным значением", ex);
                MessageBox.Show(@"Ошибка просмотра протокола", @"Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        /// <summary>
        /// Открытие протокола в Microsoft Excel
        /// </summary>
        private void OpenWithExcel(string fileName)
        {
            // Копируем протокол в файл с добавленным к имени временем и открываем его
            string excelFile = Utils.GetUtcAppendedFileName(fileName);

            try
            {
                // The protocol is opened from a copy whose name has the UTC time added, not from
                // the file the browser shows. If the copy fails, Excel is not started.
                File.Copy(fileName, excelFile);
            }
            catch (Exception ex)
            {
                {
                    ClientLogger.Error("Не удалось скопировать файл протокола перед открытием в Excel", ex);
                    MessageBox.Show(@"Ошибка открытия протокола в MS Excel", @"Внимание",
                                    MessageBoxButtons.OK, MessageBoxIcon.Question);
                    return;
                }
            }
            ExcelWrapper.OpenFile(excelFile);
        }
        /// <summary>
        /// Открытие протокола в Word
        /// </summary>
        public static void OpenWithWord(string fileName)
        {
            // Copies the protocol to a name with the UTC time added, starts a visible Word
            // instance and opens the copy. Type.Missing fills every optional argument of
            // Documents.Open.
            string wordFile = Utils.GetUtcAppendedFileName(fileName);
            try
            {
                File.Copy(fileName, wordFile);
                Word.Application wordApp = new Word.Application();
                wordApp.Visible = true;
                object docFile = wordFile;
                object nullobj = System.Type.Missing;
                wordApp.Documents.Open(ref docFile,
                    ref nullobj, ref nullobj, ref nullobj, ref nullobj, ref nullobj,
                    ref nullobj, ref nullobj, ref nullobj, ref nullobj, ref nullobj,
                    ref nullobj, ref nullobj, ref nullobj, ref nullobj, ref nullobj
                    );
            }
            catch (Exception ex)
            {
                // A failure in the copy or in the Word calls is logged and shown as a warning; it
                // is not thrown.
                ClientLogger.Error("Ошибка при попытке открыть протокол контроля в Word", ex);
                MessageBox.Show(@"Ошибка открытия протокола в MS Word", @"Внимание",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void ubClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Handles the toolbar buttons by tool key. The tab indexes 0, 1 and 2 match the order of
        /// the tabs added in the designer: control, save and signature.
        /// </summary>
        private void ultraToolbarsManager_ToolClick(object sender, ToolClickEventArgs e)
        {
            switch (e.Tool.Key)
            {
                case "btPrint":
                    PrintProtocol();
                    break;
                case "btSave":
                    SaveProtocol();
                    break;
                case "btExcel":
                    // Url.LocalPath turns the browser's file URL back into the protocol file path
                    // written by ShowProtocol.
                    if (controlWebBrowser.Url != null && tabControl.ActiveTab.Index == 0)
                        OpenWithExcel(controlWebBrowser.Url.LocalPath);
                    if (saveWebBrowser.Url != null && tabControl.ActiveTab.Index == 1)
                        OpenWithExcel(saveWebBrowser.Url.LocalPath);
                    if (cryptoWebBrowser.Url != null && tabControl.ActiveTab.Index == 2)
                        OpenWithExcel(cryptoWebBrowser.Url.LocalPath);
                    break;
                case "btWord":
                    if (controlWebBrowser.Url != null && tabControl.ActiveTab.Index == 0)
                        OpenWithWord(controlWebBrowser.Url.LocalPath);
                    if (saveWebBrowser.Url != null && tabControl.ActiveTab.Index == 1)
                        OpenWithWord(saveWebBrowser.Url.LocalPath);
                    if (cryptoWebBrowser.Url != null && tabControl.ActiveTab.Index == 2)
                        OpenWithWord(cryptoWebBrowser.Url.LocalPath);
                    break;
                case "btExit":
                    Close();
                    break;
            }
        }
        /// <summary>
        /// Opens the print dialog of the browser on the active tab.
        /// </summary>
        private void PrintProtocol()
        {
            if (tabControl.ActiveTab.Index == 0)
                controlWebBrowser.ShowPrintDialog();
            if (tabControl.ActiveTab.Index == 1)
                saveWebBrowser.ShowPrintDialog();
            if (tabControl.ActiveTab.Index == 2)
                cryptoWebBrowser.ShowPrintDialog();
        }

        /// <summary>
        /// Saves the active tab's protocol for the active row to a file the user picks, with the
        /// schema's object code as the default name. The HTML is unpacked again from the row's Tag
        /// rather than copied from the files on disk.
        /// </summary>
        private void SaveProtocol()
        {
            if (ultraGrid.ActiveRow == null)
                return;
            UltraDataRow userRow = ultraGrid.ActiveRow.ListObject as UltraDataRow;
            if (userRow == null || userRow.Tag == null)
                return;
            
            object[] tag = (object[])userRow.Tag;
            var sfd = new SaveFileDialog();
            sfd.Filter = @"HTML протокол|*.html";
            sfd.FileName = m_documentSchema.ObjectCode;
            
            var result = sfd.ShowDialog();
            if (result != DialogResult.OK)
                return;
            
            SaveDocumentResult documentResult = tag[0] as SaveDocumentResult;
            SignDocumentResult cryptoResult = tag.Length > 1 ? tag[1] as SignDocumentResult : null;
            // When the active tab has no matching result, an empty file is written.
            string protocolHtml = "";
            if (tabControl.ActiveTab.Index == 0 && documentResult != null && documentResult.CDR != null)
                protocolHtml = documentResult.CDR.Ht == null ? "" : Misc.UnPackData<String>(documentResult.CDR.Ht);
            if (tabControl.ActiveTab.Index == 1 && documentResult != null)
                protocolHtml = documentResult.Ht == null ? "" : Misc.UnPackData<String>(documentResult.Ht);
            if (tabControl.ActiveTab.Index == 2 && cryptoResult != null)
                protocolHtml = cryptoResult.H == null ? "" : Misc.UnPackData<String>(cryptoResult.H);
            SaveText(sfd.FileName, protocolHtml);
        }
    }
}
