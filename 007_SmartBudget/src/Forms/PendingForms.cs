// Временные замены форм, которые открывает навигатор, пока их файлы не собираются
// (журнал, отчеты, настройки документа приходят со своими задачами).
// Каждый класс удаляется из этого файла, когда в SmartBudget.csproj включается его настоящий файл:
//   FormPrint, FormDeleteDocumentsDialog, PluginFunctions -> 003_Source/src/frmw/source/KSCore/SmartBudget/Plugins.cs
//                          и формы задачи действий журнала
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;

namespace LanvoNo.SmartBudget.Forms
{
    #region Печать, удаление

    /// <summary>
    /// Просмотр HTML (временная замена)
    /// </summary>
    public class FormPrint : Form
    {
        public FormPrint(string html)
        {
            Size = new Size(600, 400);
            var browser = new WebBrowser();
            browser.Dock = DockStyle.Fill;
            browser.DocumentText = html;
            Controls.Add(browser);
        }
    }

    /// <summary>
    /// Выбор удаляемых документов (временная замена: удалять все)
    /// </summary>
    public class FormDeleteDocumentsDialog : Form
    {
        public DeleteDocumentsAction DeleteAction
        {
            get { return DeleteDocumentsAction.All; }
        }
    }

    #endregion

    #region Выгрузка

    #endregion
}

namespace LanvoNo.SmartBudget.Plugins
{
    using Infragistics.Win.UltraWinGrid;
    using Infragistics.Win.UltraWinGrid.ExcelExport;
    using LanvoNo.SmartBudget.DocumentClasses;
    using LanvoNo.SmartBudget.Forms;
    using LanvoNo.SmartBudget.Interfaces;
    using LanvoNo.SmartBudget.KSBase;
    using LanvoNo.SmartBudget.Service;
    using LanvoNo.SmartBudget.WelraLor;
    using global::KSCommon.Services;

    /// <summary>
    /// Функции плагинов (временная замена: выгрузка списка в Excel и функции формы документа — копии методов Plugins.cs)
    /// </summary>
    public static class PluginFunctions
    {
        public static object ExportListToExcell(UltraGrid ultraGrid, DocumentSchema schema)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            if (dlg.ShowDialog() != DialogResult.OK)
                return null;

            string file = String.Format("{0}{1}{2}.xls", dlg.SelectedPath, Path.DirectorySeparatorChar, schema.ObjectName);

            UltraGridExcelExporter exporter = new UltraGridExcelExporter();
            try
            {
                exporter.Export(ultraGrid, file);
            }
            catch (Exception exception)
            {
                ClientLogger.Error("Ошибка при экспорте списка документов в Excel", exception);
                MessageBox.Show("Не удалось выгрузить список документов в Excel", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return null;
        }

        public static object ShowBK(IDocument doc, string[] arguments, IDataCoordinates coords)
        {
            int visibleTabs = 7;            
            bool allowAdd = true;

            //обработка аргументов
            if (arguments != null && arguments.Length ==2)
            {
                bool success = false; 
                int arg;

                success = int.TryParse(arguments[0], out visibleTabs);
                if(!success)
                    ClientLogger.Error(String.Format("Ошибочное значение аргумента _видимость закладок_ [{0}]",arguments[0]));
                
                success = int.TryParse(arguments[1],out arg);
                if(success)
                    allowAdd = (arg == 1 ? true : false);
                else
                    ClientLogger.Error(String.Format("Ошибочное значение аргумента _возможность добавления строк БК_ [{0}]", arguments[1]));                    
            }

            if (visibleTabs < 1 || visibleTabs > 7)
            {
                ClientLogger.Debug(String.Format("Некорректное значение аругмента _видимость закладок_ [{0}]", visibleTabs));
                MessageBox.Show("Некорректные аргумент вызова модуля.", "Ошибка вызова модуля", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;

            }

            FormBC bc = new FormBC(doc, coords, visibleTabs,allowAdd);
            bc.ShowDialog();
            return null;
        }
        public static object EditInitialForm(string links, DocumentList docList)
        {

            string[] linksArray = null;
            if (!Misc.IsStringEmpty(links))
                linksArray = links.Split(new char[] { ',' });

            if (linksArray == null)
            {
                MessageBox.Show("Выберите документы для редактирования", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }

            DocumentSchema schemaInit = new DocumentSchema("DOCUMENTS_X401002_SHOW");
            ObjectManager initManager = ObjectManager.PrepareManager(schemaInit);
            initManager.LoadWithProgress();
            InitialDocument doc = new InitialDocument(schemaInit, docList, linksArray);

            FormDocument fInitial = new FormDocument(doc, true);
            fInitial.ShowDialog();
            docList.SetAllChecks(false);
            return null;
        }

        public static object EditDocument(string links, IDocumentSchema schema, IDocumentList list)
        {

            if (Misc.IsStringEmpty(links))
            {
                MessageBox.Show("Выберите документ  для редактирования", "Сообщение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            
            string[] arrayLinks = links.TrimEnd(new char[] { ',' }).Split(new char[] { ',' });
            foreach (string link in arrayLinks)
            {
                FormDocument fdoc = new FormDocument(schema, link, list);
                fdoc.Show();

            }
            return null;
        }

        public static object AddDocSave(FormDocument form, Document doc, object[] args)
        {
            return doc.AddDocSave(form, args);
        }

        public static object EditDocSave(FormDocument form, Document doc, object[] args)
        {
            return doc.EditDocSave(form, "-1", args);
        }

        public static object SaveOtherOrganisation(Document doc)
        {
            doc.UpdateData();
            SaveDocumentResult res = doc.SaveToServer();
            return !Misc.IsStringEmpty(res.Ln);

        }
        /// <summary>
        /// Просмотр первичного документа
        /// </summary>
        public static object ViewPrimaryDocument(IDocumentSchema documentSchema, string linksStr, FormDocList formDocList)
        {
            string[] links = null;
            if (!Misc.IsStringEmpty(linksStr))
                links = linksStr.Split(new char[] { ',' });

            if (links == null)
            {
                MessageBox.Show("Выберите документы для просмотра", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }

            if (documentSchema is PrimaryDocumentSchema)
            {
                formDocList.ShowPrimaryDocument(links[0]);
                return null;
            }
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

            if (hasLocalDocuments)
            {
                MessageBox.Show("Для работы с первичными документами необходимо сохранить документ(ы) на сервер", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }


            FormDocList fAsp;
            //Первичный документ
            fAsp = new FormDocList(new PrimaryDocumentSchema(), links);

            fAsp.Show();
            return null;
        }
    }
}
