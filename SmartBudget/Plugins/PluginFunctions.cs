/*
 * Static entry points that the document list and document forms call for their toolbar operations.
 * Most of them take the selected document links as one comma-separated string and split it. When
 * nothing is selected or a precondition fails, they show a message box and return null; otherwise
 * they pass the links to a form, the list object or a server call. The offline-document handlers
 * share static state: InitPaths fills m_paths with one row of field values per selected document.
 * Signing then runs as two chained background stages over those rows, and each operation writes a
 * per-row result into column 4 before GetAutonomSignHtml renders all rows into an HTML protocol
 * that LastOfflineDocSign can show again. Only one offline operation's rows and protocol are held
 * at a time, so each new run replaces the previous one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.Service;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.KSBase;
using Excel = Microsoft.Office.Interop.Excel;
using Infragistics.Win.UltraWinGrid.ExcelExport;
using Infragistics.Win.UltraWinGrid;

using Infragistics.Win;
using LanvoNo.SmartBudget.Interfaces;
using System.Windows.Forms;
using System.Data;
using System.IO;
using KSCrypto;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using KSCommon.Services;
using LanvoNo.SmartBudget.KSCore;
namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// Статический класс PluginFunctions содержит базовые сценарии и функции, которые можно вызвать из подключенных в него библиотек.
    /// </summary>
    public static class PluginFunctions
    {

        /// <summary>
        /// Обработка операции копирования документа в черновик.
        /// </summary>
        /// <param name="form">форма</param>
        /// <param name="activeLink">линк выделенного документа</param>
        /// <param name="schema">тип документа</param>
        /// <returns>null</returns>
        public static object CopyDocumentLinkedToDraft(FormDocList form, string activeLink, DocumentSchema schema)
        {

            // An empty link means no row is active, so the user is prompted to pick a document and
            // nothing is copied.
            if (Misc.IsStringEmpty(activeLink))
            {
                MessageBox.Show("Выберите документ для копирования.", "Сообщение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }

            // Copying is refused when the schema is already a draft schema. The object code is
            // logged for diagnosis, while the user only sees a generic call-parameter error.
            if (CommonUtils.IsDraftSchema(schema))
            {
                ClientLogger.Error("Невозможно скопировать в черновики " + schema.ObjectCode);
                MessageBox.Show("Некорректные параметры вызова модуля.", "Ошибка вызова модуля", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            // Only the single active link is passed, wrapped in a one-element array. The
            // asynchronous copy is not awaited here, so the handler returns null at once.
            form.CopyToDraftAsync(new string[]{activeLink},true);
            return null;
        }

        /// <summary>
        /// Отобразить документ в контролах (Бюджет по документу, Реквизиты платежа и др.).
        /// </summary>
        /// <param name="doc">объект Document</param>
        /// <param name="arguments">аргументы вызова: видимость контролов, добавление строк</param>
        /// <param name="coords">объект, хранящий координаты выделенного документа и закладки</param>
        public static object ShowBK(IDocument doc, string[] arguments, IDataCoordinates coords)
        {
            // Defaults apply when the arguments are not exactly two values: all 7 tabs visible and
            // adding rows allowed. Accepted tab values are 1 to 7, as the range check below
            // enforces.
            int visibleTabs = 7;            
            bool allowAdd = true;

            //обработка аргументов
            if (arguments != null && arguments.Length ==2)
            {
                bool success = false; 
                int arg;

                // On a parse failure int.TryParse sets visibleTabs to 0. A bad first argument such
                // as "x" is therefore logged here and then rejected by the range check below,
                // rather than falling back to 7.
                success = int.TryParse(arguments[0], out visibleTabs);
                if(!success)
                    ClientLogger.Error(String.Format("Ошибочное значение аргумента _видимость закладок_ [{0}]",arguments[0]));
                
                // Adding rows is enabled only when the second argument parses to exactly 1, so "0"
                // or "2" give false. An unparsable value keeps the default true and is only
                // logged.
                success = int.TryParse(arguments[1],out arg);
                if(success)
                    allowAdd = (arg == 1 ? true : false);
                else
                    ClientLogger.Error(String.Format("Ошибочное значение аргумента _возможность добавления строк БК_ [{0}]", arguments[1]));                    
            }

            // Range guard for the tab count. With arguments {"9","1"}, visibleTabs is 9, the value
            // is logged at debug level, an error box is shown and the dialog is never opened.
            if (visibleTabs < 1 || visibleTabs > 7)
            {
                ClientLogger.Debug(String.Format("Некорректное значение аругмента _видимость закладок_ [{0}]", visibleTabs));
                MessageBox.Show("Некорректные аргумент вызова модуля.", "Ошибка вызова модуля", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;

            }

            // The dialog gets the document, the coordinates of the selected document and tab, the
            // tab count and the add flag. It is modal, so the handler returns only after it
            // closes.
            FormBC bc = new FormBC(doc, coords, visibleTabs,allowAdd);
            bc.ShowDialog();
            return null;
        }

        /// <summary>
        /// Просмотр первичного документа
        /// </summary>
        public static object ViewPrimaryDocument(IDocumentSchema documentSchema, string linksStr, FormDocList formDocList)
        {
            // Links stay null for an empty selection string; otherwise "a,b" becomes {"a","b"}.
            // The null test below is what detects an empty selection.
            string[] links = null;
            if (!Misc.IsStringEmpty(linksStr))
                links = linksStr.Split(new char[] { ',' });

            if (links == null)
            {
                MessageBox.Show("Выберите документы для просмотра", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }

            // For the primary-document list itself, only the first selected link is opened through
            // the current list form, and any further selected links are not shown.
            if (documentSchema is PrimaryDocumentSchema)
            {
                formDocList.ShowPrimaryDocument(links[0]);
                return null;
            }
            // Each selected link is loaded as a Document to see whether it exists only locally.
            // The first cached or new document stops the scan, because one such document is enough
            // to refuse the operation.
            bool hasLocalDocuments = false;
            foreach (string link in links)
            {
                Document doc = new Document(documentSchema, link, null);

                if (doc.IsCached || doc.IsNewDocument)
                {
                    hasLocalDocuments = true;
                    break;
                }
            }

            // Primary documents are only available for documents stored on the server, so any
            // local document in the selection blocks the whole request with a warning.
            if (hasLocalDocuments)
            {
                MessageBox.Show("Для работы с первичными документами необходимо сохранить документ(ы) на сервер", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }


            // The primary documents for all selected links open in a new non-modal list form, so
            // this handler returns immediately.
            FormDocList primaryForm;
            //Первичный документ
            primaryForm = new FormDocList(new PrimaryDocumentSchema(), links);

            primaryForm.Show();
            return null;
        }

        /// <summary>
        /// Обработка операции печати реестра.
        /// </summary>
        /// <param name="tmpLinks">Строка линков документов</param>
        /// <param name="schema">Тип документа</param>
        /// <returns>null</returns>
        public static object PrintReestr(string tmpLinks, DocumentSchema schema)
        {
            // Only a null string counts as no selection here. An empty string splits into a single
            // empty link, which then goes through the filter below.
            string[] links = null;
            if (tmpLinks != null)
                links = tmpLinks.Split(new char[] { ',' });

            if (links == null)
            {
                MessageBox.Show("Выберите документы для печати.", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }

            //фильтруем отрицательные линки
            links = Utils.FilterNegativeLinks(links);

            // If the filter leaves nothing, the operation ends with a request to save the
            // documents to the server first.
            if (links == null || links.Length == 0)
            {
                MessageBox.Show("Предварительно сохраните документы на сервер.", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }

            // When some selected documents are still local, the user must answer Yes to print the
            // rest; any other answer cancels printing.
            if (CommonUtils.HasLocalDocuments(schema, links))
                if (MessageBox.Show("Документы не сохраненные на сервер напечатаны не будут.\r\nПродолжить?", "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                    return null;

            // The print form receives only the filtered links and is shown non-modally.
            FormPrint fPrint = new FormPrint(links);
            fPrint.Show();

            return null;
        }

        /// <summary>
        /// Удалить локальные документы
        /// </summary>
        /// <param name="links">Линки выбранных документов</param>
        /// <param name="docList">список документов</param>
        /// <param name="form">форма списка</param>
        public static object DeleteLocalDocuments(string links, DocumentList docList, FormDocList form)
        {
            string[] linksArray = null;
            if (!Misc.IsStringEmpty(links))
                linksArray = links.Split(new char[] { ',' });

            // A null array is the only form of empty selection detected here; the list is not
            // touched in that case.
            if (linksArray == null)
            {
                MessageBox.Show("Выберите документы для удаления", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }

            string[] deletedDocs;
            bool hasLocal;
            // The list reports through the out parameter hasLocal whether any selected document
            // was local; the decision below uses only that flag.
            docList.DeleteLocalDocuments(linksArray, out deletedDocs, out hasLocal);

            // When no selected document was local, the list is left as it is and not refreshed.
            if (!hasLocal)
            {
                MessageBox.Show("Нет локальных документов для удаления", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            // The list is refreshed asynchronously with the argument false so that the removed
            // local rows disappear from view.
            docList.RefreshAsync(false);
            
            return null;
        }


        /// <summary>
        /// Обработка операции вызова модуля обработки.
        /// </summary>
        /// <param name="documentSchema">тип документа</param>
        /// <param name="toolCode">код кнопки</param>
        /// <param name="links">линки выбранных документов</param>
        /// <param name="args">аргументы для передачи в запускаемый метод</param>
        /// <returns>null</returns>
        public static object ServiceModule(DocumentSchema documentSchema, string toolCode, string links, string[] args)
        {

            string[] linksArray = null;
            if (!Misc.IsStringEmpty(links))
                linksArray = links.Split(new char[] { ',' });

            // The links are required even though the service module decides for itself what to do
            // with them.
            if (linksArray == null)
            {
                MessageBox.Show("Выберите документы", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }

            // An optional first argument is the confirmation text shown to the user, and anything
            // other than Yes cancels. With args null or empty, the module runs without asking.
            if (args != null)
                if (args.Length > 0)
                {
                    if (MessageBox.Show(args[0], "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                        return null;
                }

            // The service module is identified by the schema's object code together with the
            // button code, and it receives every selected link.
            CommonUtils.ExecServiceModule(documentSchema.ObjectCode, toolCode, linksArray);


            return null;
        }

        /// <summary>
        /// Обработка операции редактирования документа-первоисточника
        /// </summary>
        /// <param name="links">линки выделенных документов</param>
        /// <param name="docList">список документов</param>
        public static object EditInitialForm(string links, DocumentList docList)
        {

            string[] linksArray = null;
            if (!Misc.IsStringEmpty(links))
                linksArray = links.Split(new char[] { ',' });

            // Nothing is loaded or opened when the selection is empty.
            if (linksArray == null)
            {
                MessageBox.Show("Выберите документы для редактирования", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }

            // The manager for the initial-document schema is prepared and loaded, with a progress
            // display, before the InitialDocument is built over this list and the selected links.
            DocumentSchema schemaInit = new DocumentSchema("DOCUMENTS_X401002_SHOW");
            ObjectManager initManager = ObjectManager.PrepareManager(schemaInit);
            initManager.LoadWithProgress();
            InitialDocument doc = new InitialDocument(schemaInit, docList, linksArray);

            // The edit form is modal. After it closes, every row check in the list is cleared
            // whatever the user did in the form.
            FormDocument fInitial = new FormDocument(doc, true);
            fInitial.ShowDialog();
            docList.SetAllChecks(false);
            return null;
        }

        /// <summary>
        /// Обработка операции редактирования документа.
        /// </summary>
        /// <param name="links">линки редактируемых документов</param>
        /// <param name="schema">тип редактируемого документа</param>
        /// <param name="list">список документов</param>
        /// <returns>null</returns>
        public static object EditDocument(string links, IDocumentSchema schema, IDocumentList list)
        {

            // Both null and empty strings stop here, so at least one character of links reaches
            // the split below.
            if (Misc.IsStringEmpty(links))
            {
                MessageBox.Show("Выберите документ  для редактирования", "Сообщение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            
            // Trailing commas are trimmed first, so "a,b," opens two forms rather than a third one
            // for an empty link. Each link gets its own non-modal form, and the handler does not
            // wait for any of them.
            string[] arrayLinks = links.TrimEnd(new char[] { ',' }).Split(new char[] { ',' });
            foreach (string link in arrayLinks)
            {
                FormDocument fdoc = new FormDocument(schema, link, list);
                fdoc.Show();

            }
            return null;
        }

        /// <summary>
        /// Обработка операции удаление с сервера документов
        /// </summary>
        /// <param name="links">линки выбранных документов</param>
        /// <param name="formDocumentList">форма, на которой вызвана функция</param>
        public static object DeleteDocuments(string links, FormDocList formDocumentList)
        {
            string[] linksArray = null;
            if (!Misc.IsStringEmpty(links))
                linksArray = links.Split(new char[] { ',' });

            if (linksArray == null)
            {
                MessageBox.Show("Выберите документы для удаления", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }

            // Everything after the selection check, including any confirmation and list refresh,
            // is left to the list form.
            formDocumentList.DeleteDocuments(linksArray);

            return null;
        }

        /// <summary>
        /// Выгрузить документы на сервер
        /// </summary>
        /// <param name="documentSchema">тип документа</param>
        /// <param name="links">Линки документов. "link1,link2,link3"</param>
        /// <param name="docList">список документов</param>
        /// <param name="formDocumentList">форма списка</param>
        public static object TransferToServer(IDocumentSchema documentSchema, string links, DocumentList docList, FormDocList formDocumentList)
        {
            string[] linksArray = null;
            if (!Misc.IsStringEmpty(links))
                linksArray = links.Split(new char[] { ',' });

            if (linksArray == null)
            {
                MessageBox.Show("Выберите документы для сохранения", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }

            // Local data checks run only for non-primary schemas. Any returned error group
            // triggers a Yes/No warning, and only Yes continues to the transfer dialog.
            if (!(documentSchema is PrimaryDocumentSchema))
            {
                string[][][] errors = Document.CheckLocalDocs(documentSchema.ObjectCode, linksArray);
                if (errors.Length > 0)
                {
                    if (MessageBox.Show(" Среди выбранных для сохранения документов возможно\r\nприсутствуют документы с некорректными данными.\r\nПродолжить?", "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                        return null;
                }
            }

            // The transfer dialog is modal; HasSavedDocuments is read after it closes to decide
            // whether the list must be reloaded from the server.
            FormTransferDocumets formTransfer = new FormTransferDocumets(docList, documentSchema, linksArray);
            formTransfer.ShowDialog();

            //Если были сохранённые документы - перезагружаем список
            if (formTransfer.HasSavedDocuments)
                formDocumentList.LoadDocumentListFromServer();

            // Row checks are cleared whether or not anything was saved.
            docList.SetAllChecks(false);

            return null;
        }

        /// <summary>
        /// Получение значений списка документов для набора полей.
        /// </summary>
        private static string[][] GetListFieldsValues(DocumentList docList,string[] links,IEnumerable<string> fields)
        {
            // Returns one string array per list row whose link is among the selected links, with
            // one entry per requested field in field order. Rows come in list order, not selection
            // order. Any exception is logged and turns the result into null, so every caller must
            // test for null.
            try
            {
                List<string[]> values = new List<string[]>();

                int count = docList.GetDocumentsCount();
                // Array.Sort reorders the caller's array in place so that BinarySearch can be used
                // for each row. Callers see their links array sorted afterwards, for example
                // {"30","12"} becomes {"12","30"}.
                Array.Sort(links);

                for (int i = 0; i < count; i++)
                {
                    // The link of row i is read from the column named by the schema's CloseCode.
                    // Rows whose link is empty are never matched.
                    string doc = docList.GetText(docList.Schema.CloseCode, i);

                    if ( !Misc.IsStringEmpty(doc) &&  Array.BinarySearch(links, doc) >= 0)
                    {
                       List<string> list = new List<string>();
                        foreach (string field in fields)
                        {
                            object val = docList.GetValue(field, i);
                            string str;

                            // Values that Misc.IsStringEmpty treats as empty become "", dates lose
                            // their time part through ToShortDateString, and everything else is
                            // converted with ToString.
                            if (Misc.IsStringEmpty(val))
                            {
                                str = "";
                            }
                            else if (val is DateTime)
                            {
                                str = ((DateTime) val).ToShortDateString();
                            }
                            else
                            {
                                str = val.ToString();
                            }


                            list.Add(str);
                        }
                        
                        values.Add(list.ToArray());
                    }
                }

                // An empty array, not null, is returned when no list row matches the selection;
                // null signals only a failure.
                return values.ToArray();
            }
            catch (Exception e)
            {
                ClientLogger.Error("Ошибка получения значений списка документов.", e);

                return null;
            }
        }

        /// <summary>
        /// Обработка операции подписания для документа из списка выбранных.
        /// </summary>
        /// <param name="documentSchema">тип документа</param>
        /// <param name="links">линки выбранных документов</param>
        /// <param name="documentList">список документов</param>
        /// <param name="form">форма на которой вызывается метод</param>
        /// <returns>null</returns>
        public static object SignDocumentList(IDocumentSchema documentSchema, string links, DocumentList documentList, FormDocList form)
        {
            string[] linksArray = null;
            if (!Misc.IsStringEmpty(links))
                linksArray = links.Split(new char[] { ',' });

            // Signing needs at least one selected link.
            if (linksArray == null)
            {
                MessageBox.Show("Выберите документы для подписи", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }


            //каждый документ для подписи должен быть сохранен на сервере
            if (Utils.HasNegativeLinks(linksArray))
            {
                MessageBox.Show("Предварительно сохраните локальные документы на сервер", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            FormCrypto cryptoForm;

            // For primary documents the crypto form also gets each matching row's path and
            // filename values. GetListFieldsValues has sorted linksArray in place, so the links
            // passed here are in sorted order.
            if (documentSchema is PrimaryDocumentSchema)
            {
                string[][] values = GetListFieldsValues(documentList, linksArray, new string[] { "path", "filename" });
                cryptoForm = new FormCrypto(documentSchema.ObjectCode, linksArray, values);
            }
            else
            {
                // Other schemas pass only the links and the object code; the crypto form reads
                // whatever else it needs by itself.
                cryptoForm = new FormCrypto(linksArray, documentSchema.ObjectCode);    
            }
            
            // The signing dialog is modal.
            cryptoForm.ShowDialog();

            // When something was signed, the list is reloaded from the server; otherwise only the
            // row checks are cleared.
            if (cryptoForm.HasSigned)
                form.LoadDocumentListFromServer();
            else
                documentList.SetAllChecks(false);

            return null;
        }



        /// <summary>
        /// Обработка операции выгрузки списка документов в Excel.
        /// </summary>
        /// <param name="ultraGrid">содержит список документов</param>
        /// <param name="schema">тип документа</param>
        /// <returns>null</returns>
        public static object ExportListToExcell(UltraGrid ultraGrid, DocumentSchema schema)
        {
            // The user picks a target folder; cancelling ends the operation and no file is
            // written.
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            if (dlg.ShowDialog() != DialogResult.OK)
                return null;

            // The file is named after the schema's object name with an .xls extension in the
            // chosen folder; for example, folder D:\Export and name Orders give
            // D:\Export\Orders.xls.
            string file = String.Format("{0}{1}{2}.xls", dlg.SelectedPath, Path.DirectorySeparatorChar, schema.ObjectName);

            UltraGridExcelExporter exporter = new UltraGridExcelExporter();
            try
            {
                // The grid is exported as it is currently shown. Failures are logged and reported
                // to the user, and the handler returns null either way.
                exporter.Export(ultraGrid, file);
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка при экспорте списка документов в Excel", exception);
                MessageBox.Show("Не удалось выгрузить список документов в Excel", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return null;
        }
        /// <summary>
        /// Обработка операции установки аналитических признаков.
        /// </summary>
        /// <param name="selectedLinks">линки выбранных документов</param>
        /// <param name="docList">список документов</param> 
        /// <returns>null</returns>
        public static object SetAnaliticSigns(string selectedLinks, FormDocList docList, string code)
        {

            string[] links = null;

            if (!Misc.IsStringEmpty(selectedLinks))
                links = selectedLinks.Split(new char[] { ',' });

            // Analytic signs are only set on a non-empty selection.
            if (links == null)
            {
                MessageBox.Show("Выберите документы", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }

            //каждый документ для подписи должен быть сохранен на сервере
            if (Utils.HasNegativeLinks(links))
            {
                MessageBox.Show("Предварительно сохраните локальные документы на сервер", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            // The analytics dialog gets the code passed by the caller and the selected saved
            // links. The list is reloaded only when the dialog closes with DialogResult.Yes, not
            // with OK.
            FormAnalitics form = new FormAnalitics(code, links);

            if (form.ShowDialog() != DialogResult.Yes)
                return null;

            docList.LoadDocumentListFromServer();
            return null;
        }

        /// <summary>
        /// Обработка запуска установки аналитических признаков.
        /// </summary>
        /// <param name="selectedLinks">линки выбранных документов</param>
        /// <param name="formDocList">форма списка документов</param>
        /// <param name="docList">список документов</param>
        /// <returns>null</returns>
        public static object RunAnaliticSigns(string selectedLinks, FormDocList formDocList, DocumentList docList)
        {

            string[] links = null;

            if (!Misc.IsStringEmpty(selectedLinks))
                links = selectedLinks.Split(new char[] { ',' });

            if (links == null)
            {
                MessageBox.Show("Выберите документы", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            //каждый документ для подписи должен быть сохранен на сервере
            if (Utils.HasNegativeLinks(links))
            {
                MessageBox.Show("Предварительно сохраните локальные документы на сервер", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            // RunSigns is called with the flag false; UndoAnaliticSigns calls the same method with
            // true.
            ServerResult result = AnaliticSigns.RunSigns(docList, links, false);

            // A true result from CommonUtils.ShowErrMsg ends the handler without the success
            // message and without reloading the list.
            if (CommonUtils.ShowErrMsg(result, "Ошибка простановки аналитических признаков. "))
                return null;

            MessageBox.Show("Простановка аналитических признаков прошла успешно!", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
            formDocList.LoadDocumentListFromServer();
            return null;
        }

        /// <summary>
        /// Обработка отмены последних аналитических признаков выбранных документов.
        /// </summary>
        /// <param name="selectedLinks">линки выбранных документов</param>
        /// <param name="form">форма списка документов</param>
        /// <param name="docList">список документов</param>
        /// <returns>null</returns>
        public static object UndoAnaliticSigns(string selectedLinks, FormDocList form, DocumentList docList)
        {
            string[] links = null;

            if (!Misc.IsStringEmpty(selectedLinks))
                links = selectedLinks.Split(new char[] { ',' });

            if (links == null)
            {
                MessageBox.Show("Выберите документы", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            //каждый документ для подписи должен быть сохранен на сервере
            if (Utils.HasNegativeLinks(links))
            {
                MessageBox.Show("Предварительно сохраните локальные документы на сервер", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            // Same server call as in RunAnaliticSigns, here with the flag true, which undoes the
            // last sign.
            ServerResult result = AnaliticSigns.RunSigns(docList, links, true);

            if (CommonUtils.ShowErrMsg(result, "Ошибка отмены последнего аналитического признака. "))
                return null;

            MessageBox.Show("Последний аналитический признак отменен успешно!", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
            form.LoadDocumentListFromServer();
            return null;
        }

        /// <summary>
        /// Обработка сброса аналитических признаков выбранных документов.
        /// </summary>
        /// <param name="selectedLinks">линки выбранных документов</param>
        /// <param name="formDocList">форма списка документов</param>
        /// <param name="docList">список документов</param>
        /// <returns>null</returns>
        public static object ResetAnaliticSigns(string selectedLinks, FormDocList formDocList, DocumentList docList)
        {
            string[] links = null;

            if (!Misc.IsStringEmpty(selectedLinks))
                links = selectedLinks.Split(new char[] { ',' });

            if (links == null)
            {
                MessageBox.Show("Выберите документы", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            //каждый документ для подписи должен быть сохранен на сервере
            if (Utils.HasNegativeLinks(links))
            {
                MessageBox.Show("Предварительно сохраните локальные документы на сервер", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            // ResetSigns takes no mode flag; the error check, the success message and the reload
            // follow the same pattern as in the other two analytic handlers.
            ServerResult result = AnaliticSigns.ResetSigns(docList, links);

            if (CommonUtils.ShowErrMsg(result, "Ошибка сброса аналитических признаков. "))
                return null;

            MessageBox.Show("Аналитические признаки сброшены успешно!", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
            formDocList.LoadDocumentListFromServer();

            return null;
        }

        /// <summary>
        /// Обработка операции просмотра оффлайн документа.
        /// </summary>
        /// <param name="selectedLinks">линки выбранных документов</param>
        /// <param name="docList">список документов</param>
        /// <returns>null</returns>
        public static object ViewOfflineDoc(string selectedLinks, DocumentList docList)
        {
            // With nothing selected, this handler returns silently without a message.
            if (Misc.IsStringEmpty(selectedLinks))
            {
                return null;
            }

            //линки выбранных документов
            string[] links = selectedLinks.Split(new char[] { ',' });

            // Only the file_name field is fetched, so each row holds one path. A null result from
            // a failed read ends the handler.
            string[][] files = GetListFieldsValues(docList, links, new string[] { "file_name" });
            if (files == null)
                return null;

            foreach (string[] row in files)
            {
                if (row.Length < 1)
                    continue;

                // Missing files are only logged and the user gets no message for them. Existing
                // files are opened one after another through Utils.OpenFile.
                if (!File.Exists(row[0]))
                {
                    ClientLogger.Error(String.Format("Файл {0} не найден.", row[0]));
                    continue;
                }
                Utils.OpenFile("Ошибка просмотра файла.", row[0]);
            }

            return null;
        }

        /// <summary>
        /// Инициализация параметров оффлайн документа:
        /// link - link документа
        /// squery_object - object_id документа
        /// status - статус документа
        /// sig_count - кол-во подписей документа
        /// sig_names - строка cert_id подписей(разделены символом ",")
        /// date_exc - дата выгрузки
        /// file_name - имя файла
        /// </summary>
        private static void InitPaths(DocumentList docList, string[] docLinks)
        {
            // The field order fixes the column indexes used by every offline handler: 0 link, 1
            // squery_object, 2 sig_count, 3 sig_names, 4 status (overwritten with each row's
            // result text), 5 date, 6 date_exec, 7 doc_name, 8 name_bp and 9 file_name. The file
            // name is read as row[row.Length - 1]. Any rows left from an earlier operation are
            // replaced.
            m_paths = GetListFieldsValues(docList, docLinks, new string[] { "link", "squery_object", "sig_count", "sig_names", "status", "date", "date_exec", "doc_name", "name_bp", "file_name" });
        }

        /// <summary>
        /// Обработка операции подписания оффлайн документа.
        /// </summary>
        /// <param name="selectedLinks">линки выбранных документов</param>
        /// <param name="docList">список документов</param>
        /// <returns>null</returns>
        public static object SignOfflineDoc(string selectedLinks, DocumentList docList)
        {
            if (Misc.IsStringEmpty(selectedLinks))
            {
                return null;
            }

            //линки выбранных документов
            string[] links = selectedLinks.Split(new char[] { ',' });

            // m_paths must be filled before the background stages start, because both stages and
            // the protocol builder work on its rows.
            InitPaths(docList, links);

            // A failed read, which gives null, or a selection with no matching rows is only logged
            // and nothing is signed.
            if (m_paths == null || m_paths.Length == 0)
            {
                ClientLogger.Error("Не найдены файлы по указанным линкам");
                return null;
            }

            // The wait form is assigned before the work starts so that the completion handler can
            // close it. ShowDialog keeps the user waiting until that happens.
            m_messageForm = new FormMessage("Ждите", "Получение данных");
            Utils.StartToWork(prepareDataWork, prepareDataComplete, m_paths);
            m_messageForm.ShowDialog();

            return null;
        }

        /// <summary>
        /// Получение данных для подписывания и формирования списка "Приостановленных" файлов(файлов для которых не выполнились условия).
        /// Условия:
        /// - файл, с которым работали по SOAP должен быть существующим
        /// - при подписании файла пользователь должен иметь максимальный уровень подписи, равный последнему уровню +- 1
        /// - документ не должен быть подписан указанным кол-вом подписей, т.е. указанное кол-во подписей в колонке "Уровень подписи" должна соответствовать
        /// текущему уровню подписи пользователя - их быть не должно, т.е. схема обложки=схемерудокумента+1
        /// </summary>
        private static void prepareDataWork(object sender, DoWorkEventArgs e)
        {
            // Runs as background work on the rows passed to Utils.StartToWork, which are the
            // m_paths rows. Rows that pass every check are collected into ret. Rows that fail only
            // get a reason in column 4 but stay in m_paths, so they still appear in the final
            // protocol.
            try
            {
                String[][] files = (String[][])e.Argument;
                List<String[]> ret = new List<string[]>();

                // A failure to obtain the service aborts the whole stage through the catch below,
                // and no row is checked.
                ServerGetResult result = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);

                if (!result.S)
                {
                    throw new Exception(result.L);
                }


                foreach (string[] row in files)
                {
                    // The file name is the last column; surrounding whitespace is trimmed before
                    // the existence check and everywhere the path is used here.
                    string path = row[row.Length - 1].Trim();

                    if (!File.Exists(path))
                    {
                        row[4] = "Файл не найден.";
                        continue;
                    }

                    //первый запрос - получить уровень на сервисе
                    //второй запрос - проверить, имеет ли пользователь нужный уровень подписи
                    ServerQueryResult res = result.Service.GetSignLevel(SmartClientSettings.ConnectionString, row[1]);
                    // GetSignLevel is asked with the document's squery_object value from column 1.
                    // On failure, the user-facing text U is stored in the row and the row is left
                    // out of signing.
                    if (!res.S)
                    {
                        row[4] = "Ошибка подписывания. " + res.U;
                        continue;
                    }


                    int maxLevel;
                    // D must be a string holding an integer maximum level; anything else marks the
                    // row and skips it.
                    if (!int.TryParse(res.D as string, out maxLevel))
                    {
                        ClientLogger.Error("Не удалось определить уровень подписывания.");
                        row[4] = "Ошибка подписывания.";
                        continue;
                    }

                    //проверить кол-во подписей
                    int signCount;
                    // A missing or unparsable sig_count counts as zero signatures.
                    if (Misc.IsStringEmpty(row[2]) || !int.TryParse(row[2], out signCount))
                    {
                        signCount = 0;
                    }
                    // Example: with maxLevel 3 and sig_count "3", the document needs no more
                    // signatures and is skipped. With sig_count "1", processing continues with a
                    // check for level 2.
                    if (signCount >= maxLevel)
                    {
                        ClientLogger.Error("Документ уже подписан необходимым количеством подписей.");
                        row[4] = "Документ уже подписан необходимым количеством подписей.";
                        continue;
                    }

                    // CheckSignLevel is asked about the next level, signCount + 1, that the user
                    // would have to sign at.
                    res = result.Service.CheckSignLevel(SmartClientSettings.ConnectionString, signCount+1);
                    if (!res.S)
                    {
                        ClientLogger.Error("Ошибка проверки на сервисе. " + res.L);
                        row[4] = "Ошибка подписывания. " + res.U;
                        continue;
                    }

                    // D is cast directly to bool. A non-bool value throws and ends the whole stage
                    // through the outer catch rather than skipping this row.
                    bool value = (bool)res.D;
                    if (!value)
                    {
                        row[4] = string.Format("Пользователь не имеет {0} уровня подписи.",signCount+1);
                        continue; //если нет нужного уровня подписи - пропустить такой документ
                    }
                    // The same row array is added, not a copy, so later writes to column 4 in the
                    // signing stage also show up in m_paths.
                    ret.Add(row);
                }

                // The result is a three-slot array: the accepted rows, the server result carrying
                // the crypto settings, and an empty slot that the completion handler fills with
                // the certificate.
                ServerResult data = CryptoSettings.GetCryptoSettings();
                e.Result = new object[3]
                           {
                               ret.ToArray(),
                               data,
                               null
                           };

            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка получения данных. ", exception);
                // On failure, the rows slot is null and slot 1 carries an error result built from
                // the exception, which the completion handler passes to CommonUtils.ShowErrMsg.
                e.Result = new object[3]
                           {
                               null,
                               ServiceWrapper.GetResultObject(null, exception),
                               null
                           };
            }
        }

        /// <summary>
        /// Completion of the preparation stage: closes the first wait form, checks the settings,
        /// selects a certificate and only then starts the signing stage.
        /// </summary>
        private static void prepareDataComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (m_messageForm != null)
            {
                m_messageForm.Hide();
                m_messageForm.Close();
            }
            object[] result = (object[])e.Result;

            // A true answer from CommonUtils.ShowErrMsg stops the chain here, so signing never
            // starts after a failed preparation.
            if (CommonUtils.ShowErrMsg(result[1] as ServerResult, "Ошибка получения данных."))
                return;

            // получить ссылку на сертификат
            CryptoSettings setting = (CryptoSettings)((ServerQueryResult) result[1]).D;

            // Without a certificate id in the settings there is nothing to sign with, so the user
            // is told and the chain ends without a protocol.
            if (Misc.IsStringEmpty(setting.CertID))
            {
                ClientLogger.Error("Не задан сертификат для подписывания.");
                MessageBox.Show("Не задан сертификат для подписывания. ", "Ошибка", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                return;
            }
            try
            {
                // The certificate is selected by the settings' CertID. Slot 1 is then replaced by
                // the settings object itself and slot 2 by the certificate string, matching the
                // order in which filesSignWork unpacks them.
                CDigSigClass sig = new CDigSigClass();
                string certificate = sig.SelectCertificate(setting.CertID);
                result[1] = setting;
                result[2] = certificate;
            }
            catch (Exception exception)
            {
                // A failure to select the certificate ends the chain, and no file is signed.
                ClientLogger.Error("Ошибка получения сертификата. ", exception);
                MessageBox.Show("Ошибка получения сертификата. ", "Ошибка", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                return;
            }

            // For the second stage, a new wait form replaces the reference in m_messageForm, and
            // the signing work receives the same three-slot array.
            m_messageForm = new FormMessage("Ждите", "Подписывание данных");
            Utils.StartToWork(filesSignWork, filesSignComplete, result);
            m_messageForm.ShowDialog();
        }

        /// <summary>
        /// Signs each accepted row's file with the selected certificate and records the new
        /// signature on the service. Per-row outcomes go into column 4 of the shared row, so they
        /// reach the protocol through m_paths. A failure before the loop, such as a missing
        /// service, is only logged.
        /// </summary>
        private static void filesSignWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ServerGetResult getService = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);

                if (!getService.S)
                {
                    throw new Exception(getService.L);
                }

                // Argument layout: 0 the accepted rows, 1 the CryptoSettings, 2 the certificate
                // string.
                object[] argument = (object[])e.Argument;

                String[][] files = (String[][])argument[0];
                CryptoSettings setting = (CryptoSettings)argument[1];
                String certificate = (String)argument[2];

                CDigSigClass sig = new CDigSigClass();

                foreach (string[] file in files)
                {
                    //получить линк файла
                    string path = file[file.Length - 1].Trim();

                    // если документ уже был подписан - проверить его целостность перед добавлением
                    int signCount;
                    // sig_count is parsed the same way as in the preparation stage.
                    if (Misc.IsStringEmpty(file[2]) || !int.TryParse(file[2], out signCount))
                    {
                        signCount = 0;
                    }

                    // A file that already carries signatures is verified first, on a copy because
                    // decrypt is false. A non-empty message from VerifyFile becomes the row's
                    // status and the row is skipped.
                    if (signCount > 0)
                    {
                        string res = VerifyFile("Ошибка подписывания.", getService.Service, path, false);
                        if (!Misc.IsStringEmpty(res))
                        {
                            file[4] = res;
                            continue;
                        }
                    }

                    string fName;

                    // Each signature wraps the file and adds one .p7s suffix. For example,
                    // d.xml.p7s with count 1 becomes d.xml.p7s.p7s with count 2, and
                    // CheckOfflineDocSign relies on this suffix count.
                    try
                    {
                        //выполнить подпись файла
                        sig.SignFile(path, certificate);
                            
                        //получить имя подписанного файла
                        fName = path + ".p7s";
                        signCount++;
                    }
                    catch (COMException e1)
                    {
                        // A COM failure takes its message from the signing object's last error,
                        // while any other exception gets a generic text. In both cases the row is
                        // skipped and no service call is made.
                        string errorMessage = sig.GetLastError();
                        ClientLogger.Error("Ошибка подписывания. " + errorMessage, e1);
                        file[4] = "Ошибка подписывания. " + errorMessage;
                        continue;
                    }
                    catch (Exception exception)
                    {
                        ClientLogger.Error("Ошибка подписывания. ", exception);
                        file[4] = "Ошибка подписывания. ";
                        continue;
                    }
 

                    // если подписей пока нет - получить их из информации о сертификате

                    if (Misc.IsStringEmpty(file[3]))
                    {
                        // sig_names is a comma-separated list of certificate ids. The first
                        // signature sets it and later ones append, so "A" becomes "A,B".
                        file[3] = setting.CertID;
                    }
                    else
                    {
                        file[3] += "," + setting.CertID;
                    }

                    //Отправка сервису процесса загрузки данных в ПС 401.002.х.
                    try
                    {
                        // The service receives the new count as text, the updated id list, the
                        // document link from column 0 and the name of the signed file.
                        ServerQueryResult upload = getService.Service.SaveAuttonomSign(SmartClientSettings.ConnectionString, signCount.ToString(), file[3], file[0], fName);

                        if (!upload.S)
                        {
                            throw new Exception(upload.L);
                        }
                    }
                    catch(Exception ex)
                    {
                        ClientLogger.Error("Ошибка сохранения подписи. ", ex);
                        file[4] = "Ошибка подписывания. ";
                        // When saving the signature fails, the new .p7s file is deleted, so the
                        // file on disk stays at its previous signing level.
                        File.Delete(fName);
                        continue;
                    }
                    // On success the unsigned input file is deleted, leaving only the signed one,
                    // and the row records which certificate was used.
                    file[4] = string.Format("Наложена ЭЦП, сертификат '{0}'. Установлен признак готовности к отправке.", setting.CertID);
                    File.Delete(path);

                }
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка подписания файлов", exception);
                // The completion handler does not read e.Result; it renders whatever m_paths holds
                // at that point.
                e.Result = null;
            }
        }

        /// <summary>
        /// Completion of the signing stage: closes the second wait form and shows the protocol for
        /// every row of m_paths, including rows rejected during preparation.
        /// </summary>
        private static void filesSignComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (m_messageForm != null)
            {
                m_messageForm.Hide();
                m_messageForm.Close();
            }

            // Building the protocol also stores it in m_autonomProtocol, so LastOfflineDocSign can
            // show it again later.
            FormPrint form = new FormPrint(GetAutonomSignHtml("Результат подписывания"), false);
            form.ShowDialog();
        }

        /// <summary>
        /// Renders m_paths as an HTML table with six headings and one table row per m_paths row.
        /// The result is both stored in m_autonomProtocol and returned.
        /// </summary>
        private static string GetAutonomSignHtml(string header)
        {
            //подготоваливем протокол обработки документов
            string res = "<HTML><HEAD><STYLE type=\"text/css\">.myClass {font-family: 'Arial',sans-serif; font-size: 9pt; color:black}</STYLE></HEAD><BODY>";
            res += string.Format("<P class=myClass><B><LEFT>{0}</LEFT></B></P>", header);
            // The six headings line up with columns 4 to 9 of the InitPaths layout: status, date,
            // date_exec, doc_name, name_bp and file_name.
            string[] header_cols = new string[] { "Результат", "Дата", "Дата выгрузки", "Наименование", "Наименование бюджетополучателя", "Файл" };
            res += string.Format("<TABLE class=myClass border=1 frame=border><COLGROUP span=\"{0}\" width=\"0*\">",
                                 header_cols.Length);
            res += "<TR>";
            foreach (string col in header_cols)
            {
                res += "<TH NOWRAP class=myClass>" + col;
            }
            res += "</TR>";

            // перебираем строки
            foreach (string[] row in m_paths)
            {
                res += "<TR>";
                // Starting at index 4 skips link, squery_object, sig_count and sig_names; with the
                // 10 fields from InitPaths this yields 6 cells, one per heading.
                for (int i = 4; i < row.Length; i++)
                {
                    res += string.Format("<TD>{0}</TD>", row[i]);
                }
                res += "</TR>";
            }
            m_autonomProtocol = res + "</TABLE></BODY></HTML>";
            return m_autonomProtocol;
        }

        /// <summary>
        /// Returns an empty string when verification passes and an error text otherwise, sometimes
        /// extended with the signing object's last error. With decrypt false a copy is verified;
        /// with decrypt true the given file itself is passed on.
        /// </summary>
        private static string VerifyFile(string errMess, KSSmartService serv, string path, bool decrypt)
        {
            int mode;
            try
            {
                // The verification mode comes from the service's revocation-list setting.
                ServerQueryResult revocationResult = serv.CheckRevocationList(SmartClientSettings.ConnectionString);

                // A service error ends the check with errMess before any file is touched.
                if (!revocationResult.S)
                {
                    ClientLogger.Error("Ошибка на сервисе при получении настройки. " + revocationResult.L);
                    return errMess;
                }
                
                // Only the part before the first '#' is parsed, so "2#..." gives mode 2 and an
                // unparsable value falls back to 1. A D value that is not a string throws and is
                // reported through the catch below.
                string s = (string)revocationResult.D;
                s = s.Split(new[] { '#' })[0];
                if (!int.TryParse(s, out mode))
                {
                    mode = 1;
                }
            }
            catch (Exception e)
            {
                ClientLogger.Error("Ошибка получения настройки. ", e);
                return errMess;
            }

            KSCrypto.CDigSigClass sig = new CDigSigClass();
            try
            {
                string fileToDecrypt = path;
                // With decrypt false, a copy under a unique name is verified and the original file
                // is left as it is.
                if (!decrypt)
                {
                    //копируем файл чтобы не создавать проверки на декодирование для не подписанных файлов
                    fileToDecrypt = Utils.GetUniqueFileName(path);
                    File.Copy(path, fileToDecrypt);
                }
                
                //проверить корректность файла
                sig.VerifyFile(fileToDecrypt, mode);
            }
            catch (COMException e)
            {
                // COM failures carry the signing object's last error text in both the log and the
                // returned message.
                string lastError = sig.GetLastError();
                ClientLogger.Error(errMess + lastError, e);
                return errMess + lastError;
            }
            catch (Exception e)
            {
                ClientLogger.Error(errMess, e);
                return errMess;
            }
            // An empty string is the success signal that every caller tests with
            // Misc.IsStringEmpty.
            return "";
        }
        /// <summary>
        /// Обработка операции проверки подписи оффлайн документа.
        /// </summary>
        /// <param name="selectedLinks">линки выбранных документов</param>
        /// <param name="docList">список документов</param>
        /// <param name="unsignMode">True - режим "Снятие подписи", False - "Проверка подписи"</param>
        /// <returns>null</returns>
        public static object CheckOfflineDocSign(string selectedLinks, DocumentList docList, bool unsignMode)
        {
            // Checks or removes signatures for each row synchronously, writing the outcome into
            // column 4, then shows the same HTML protocol as signing. Any exception, including an
            // unavailable service, is logged and shown instead of the protocol.
            try
            {
                if (Misc.IsStringEmpty(selectedLinks))
                    return null;

                //линки выбранных документов
                string[] links = selectedLinks.Split(new char[] { ',' });

                //Заполняем m_paths информацией о файлах, информацией о сертификате и количестве подписей
                InitPaths(docList, links);

                // A failed read or a selection with no matching rows is only logged, and no
                // protocol is shown.
                if (m_paths == null || m_paths.Length == 0)
                {
                    ClientLogger.Error("Не найдены файлы по указанным линкам");
                    return null;
                }

                // The service is obtained once. Its success is only tested after the per-row file
                // checks, so an unavailable service throws on the first row that passes them.
                ServerGetResult res = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                
                foreach (string[] row in m_paths)
                {
                    //Путь к файлу
                    string path = row[row.Length - 1];

                    // A missing file is recorded in the row and the next row is checked.
                    if (!File.Exists(path))
                    {
                        row[4] = "Файл " + path + " не найден.";
                        continue;
                    }

                    //Колличество подписей документа
                    int signCount;
                    // An empty or unparsable sig_count gives 0, and such a row is reported as not
                    // signed.
                    if (!int.TryParse(row[2], out signCount))
                    {
                        signCount = 0;
                    }

                    if (signCount == 0)
                    {
                        row[4] = String.Format("Файл {0} не подписан.",path);
                        continue;
                    }

                    //Проверка целостности .p7s файлов
                    string[] pathParts = Regex.Split(path, "p7s");
                    // The path must contain "p7s" exactly signCount times. For example,
                    // Regex.Split("d.xml.p7s.p7s", "p7s") gives {"d.xml.", ".", ""}, three parts,
                    // so the count is 2.
                    if (pathParts.Length-1 != signCount)
                    {
                        row[4] = String.Format("Файл {0} не соотвествует указанному числу подписей {1}",path,signCount);
                        continue;
                    }

                    if (!res.S)
                    {
                        throw new Exception("Ошибка на сервисе. " + res.L);
                    }

                    // In check mode the file is copied into a fresh temporary folder and path is
                    // switched to the copy. The first argument of File.Copy is evaluated before
                    // the assignment in the second, so the original is copied and keeps all its
                    // signatures.
                    if (!unsignMode)
                    {
                        //промежуточные .p7s подписывание удалило: уровни проверяются снятием подписей с копии файла
                        string copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                        Directory.CreateDirectory(copy);
                        File.Copy(path, path = Path.Combine(copy, Path.GetFileName(path)));
                    }

                    int i;
                    // Levels are walked from the outermost signature inwards. In check mode with
                    // signCount 2, d.xml.p7s.p7s is verified first, then d.xml.p7s, and i then
                    // reaches 0.
                    for (i = signCount; i > 0; i--)
                    {
                        string errMess = unsignMode ? string.Format("При снятии подписи уровня {0} произошла ошибка. ", i)
                         : string.Format("При проверке подписи уровня {0} произошла ошибка. ", i);
                        //Проверка подписи
                        string errVer = VerifyFile(errMess, res.Service, path, true);
                        // A failing level records its message and breaks with i still above 0, so
                        // no success text is written for this row.
                        if (!Misc.IsStringEmpty(errVer))
                        {
                            row[4] = errVer;
                            break;
                        }
                        // One ".p7s" is dropped from the name, so the next pass verifies the file
                        // one level further in.
                        path = path.Substring(0, path.Length - ".p7s".Length);
                        // Unsign mode handles only the outermost level: i is forced to 0 after one
                        // successful verification so that the success branch below runs.
                        if (unsignMode)
                        {
                            i = 0;
                            break;
                        }

                    }

                    // i equals 0 only when every level passed in check mode, or when the outer
                    // level passed in unsign mode.
                    if (i == 0)
                    {
                        if (unsignMode)
                        {
                            // Reports the level that was removed, which is the original signCount.
                            row[4] = string.Format("ЭЦП  уровня {0} снята.", signCount);
                        }
                        else
                        {
                            row[4] = "Все наложенные подписи верны.";
                        }
                    }
                }


                string autonomFormHeader;
                if (unsignMode)
                    autonomFormHeader = "Результат снятия подписи";
                else
                    autonomFormHeader = "Результат проверки";

                // The protocol covers all rows, including those skipped early, and is stored for
                // LastOfflineDocSign.
                FormPrint form = new FormPrint(GetAutonomSignHtml(autonomFormHeader), false);
                form.ShowDialog();

            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка проверки подписи. ", exception);
                MessageBox.Show("Ошибка проверки подписи.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return null;
        }

        /// <summary>
        /// Обработка операции просмотра протокола для оффлайн документов.
        /// </summary>
        /// <param name="selectedLinks">линки выбранных документов</param>
        /// <param name="docList">список документов</param>
        /// <returns>null</returns>
        public static object LastOfflineDocSign(string selectedLinks, DocumentList docList)
        {
            // Shows the protocol of the last offline signing or checking run since the class was
            // loaded. Before any such run the field is empty and nothing is shown.
            if (Misc.IsStringEmpty(m_autonomProtocol))
            {
                return null;
            }
            
            FormPrint form = new FormPrint(m_autonomProtocol, false);
            form.ShowDialog();                        
            return null;
        }

        /// <summary>
        /// Обработка добавления документа.
        /// </summary>
        /// <param name="form">форма</param>
        /// <param name="doc">добавляемый документ</param>
        /// <param name="args">не используется</param>
        /// <returns>null</returns>
        public static object AddDocSave(FormDocument form, Document doc, object[] args)
        {
            // Saving is delegated to the document, and its return value is passed back to the
            // caller unchanged.
            return doc.AddDocSave(form, args);
        }

        /// <summary>
        /// Обработка редактирования документа.
        /// </summary>
        /// <param name="form">форма</param>
        /// <param name="doc">редактируемый документ</param>
        /// <param name="args">не используется</param>
        /// <returns>null</returns>
        public static object EditDocSave(FormDocument form, Document doc, object[] args)
        {
            // The same delegation for edits, passing "-1" as the second argument of EditDocSave.
            return doc.EditDocSave(form, "-1", args);
        }

        /// <summary>
        /// Обработка сохранения нового документа или изменений в созданном документа перед их отправкой на сервер.
        /// </summary>
        /// <param name="doc">документ</param>
        public static object SaveOtherOrganisation(Document doc)
        {
            // Form data is pushed into the document before saving so that the server receives the
            // current values. The result is true when the save returns a non-empty Ln.
            doc.UpdateData();
            SaveDocumentResult res = doc.SaveToServer();
            return !Misc.IsStringEmpty(res.Ln);

        }

        /// <summary>
        /// Wait form of the current offline signing stage; each stage assigns a new one and its
        /// completion handler closes it.
        /// </summary>
        private static FormMessage m_messageForm = null;
        /// <summary>
        /// Rows of the current offline operation in the InitPaths column layout. They are shared by
        /// both signing stages, the signature check and the protocol builder, and replaced by each
        /// new operation.
        /// </summary>
        private static String[][] m_paths = null;
        /// <summary>
        /// Last rendered HTML protocol; it stays empty until the first offline signing or check
        /// produces one.
        /// </summary>
        private static string m_autonomProtocol = "";
    }
}
