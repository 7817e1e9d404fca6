// Временные замены форм, которые открывает навигатор, пока их файлы не собираются
// (журнал, отчеты, выгрузка 28н, настройки документа, менеджер кэша приходят со своими задачами).
// Каждый класс удаляется из этого файла, когда в SmartBudget.csproj включается его настоящий файл:
//   FormDocument        -> задача редактора документов
//   FormPrint, FormDeleteDocumentsDialog, PluginFunctions -> 003_Source/src/frmw/source/KSCore/SmartBudget/Plugins.cs
//                          и формы задачи действий журнала
//   ExcelWrapper        -> 002_KSBase/src/KSPlugins/Base.cs (с заменой Microsoft.Office.Interop.Excel)
//   FormSelectTemporary -> 007_SmartBudget/src/Forms/FormSelectTemporary.cs
//   FormNewReport, ReportClass, FormExport28n, Settings.FormDocumentSettings -> задачи отчетов, ЭОД и настроек
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;

namespace LanvoNo.SmartBudget.Forms
{
    #region Документ, печать, удаление

    /// <summary>
    /// Форма документа (временная замена: окно с кодом вида и линком документа)
    /// </summary>
    public class FormDocument : BaseMDIChildForm
    {
        public FormDocument(IDocumentSchema schema, string link, IDocumentList list)
        {
            Text = string.Format("Документ [{0}, {1}]", schema.ObjectCode, link);
            Size = new Size(500, 200);
            var label = new Label();
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Text = string.Format("Редактор документа {0} (линк {1}) в разработке.", schema.ObjectName, link);
            Controls.Add(label);
        }

        public FormDocument(Document document, bool modal) : this(document.Schema, document.Link, null)
        {
        }
    }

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

    #region Менеджер кэша

    /// <summary>
    /// Менеджер кэша (временная замена: только копирование каталога для резервной копии навигатора)
    /// </summary>
    public class FormSelectTemporary : Form
    {
        /// <summary>
        /// Копирование каталога с подкаталогами
        /// </summary>
        public static void CopyDirectory(string srcDir, string destDir, bool skipExisting)
        {
            if (!Directory.Exists(srcDir)) return;
            destDir = destDir.TrimEnd(Path.DirectorySeparatorChar);
            if (!Directory.Exists(destDir))
                Directory.CreateDirectory(destDir);
            foreach (string path in Directory.GetDirectories(srcDir))
                CopyDirectory(path, Path.Combine(destDir, Path.GetFileName(path)), skipExisting);
            foreach (string path in Directory.GetFiles(srcDir))
            {
                string destPath = Path.Combine(destDir, Path.GetFileName(path));
                if (skipExisting && File.Exists(destPath)) continue;
                File.Copy(path, destPath, true);
            }
        }
    }

    #endregion

    #region Отчеты и выгрузка

    /// <summary>
    /// Форма отчета (временная замена)
    /// </summary>
    public class FormNewReport : BaseMDIChildForm
    {
    }

    /// <summary>
    /// Построитель отчета (временная замена: сообщает, что модуль в разработке)
    /// </summary>
    public class ReportClass
    {
        private readonly FormNewReport m_form;
        private readonly string m_reportCode;
        private readonly string m_objectType;

        public ReportClass(FormNewReport form, string variant, string reportCode, string objectType, string format)
        {
            m_form = form;
            m_reportCode = reportCode;
            m_objectType = objectType;
        }

        public void getToolBar()
        {
        }

        public void getReportControls()
        {
        }

        public void Draw()
        {
            ClientLogger.Debug(string.Format("Отчет [{0}, {1}]", m_objectType, m_reportCode));
            MessageBox.Show(string.Format("Модуль отчетов ({0}) в разработке.", m_objectType), "Отчет",
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
            m_form.Dispose();
        }
    }

    /// <summary>
    /// Выгрузка документов 28н (временная замена)
    /// </summary>
    public class FormExport28n : Form
    {
        public FormExport28n()
        {
            Text = "Выгрузка документов 28н";
            Size = new Size(400, 150);
            StartPosition = FormStartPosition.CenterParent;
            var label = new Label();
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Text = "Модуль выгрузки документов 28н в разработке.";
            Controls.Add(label);
        }
    }

    #endregion
}

namespace LanvoNo.SmartBudget.Settings
{
    /// <summary>
    /// Настройки документа (временная замена)
    /// </summary>
    public class FormDocumentSettings : Form
    {
        public FormDocumentSettings(string documentCode)
        {
            Text = string.Format("Настройки документа [{0}]", documentCode);
            Size = new Size(400, 150);
            StartPosition = FormStartPosition.CenterParent;
            var label = new Label();
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Text = string.Format("Модуль настроек документа {0} в разработке.", documentCode);
            Controls.Add(label);
        }
    }
}

namespace LanvoNo.SmartBudget.KSBase
{
    /// <summary>
    /// Открытие файла в Excel (временная замена: файл открывает программа по умолчанию)
    /// </summary>
    public class ExcelWrapper
    {
        public static object OpenFile(string fileName)
        {
            Utils.ShowDocument("Ошибка открытия файла.", fileName);
            return null;
        }
    }
}

namespace LanvoNo.SmartBudget.Plugins
{
    using Infragistics.Win.UltraWinGrid;
    using Infragistics.Win.UltraWinGrid.ExcelExport;
    using LanvoNo.SmartBudget.DocumentClasses;
    using LanvoNo.SmartBudget.KSBase;

    /// <summary>
    /// Функции плагинов (временная замена: только выгрузка списка в Excel, как в Plugins.cs)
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
    }
}
