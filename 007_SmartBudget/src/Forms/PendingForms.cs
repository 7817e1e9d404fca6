// Временные замены форм, которые открывает навигатор, пока их файлы не собираются
// (журнал, отчеты, настройки документа, менеджер кэша приходят со своими задачами).
// Каждый класс удаляется из этого файла, когда в SmartBudget.csproj включается его настоящий файл:
//   FormDocList         -> 003_Source/src/SmartBudget/SmartBudget/Client/FormDocList.cs (+Designer)
//   FormSelectTemporary -> 007_SmartBudget/src/Forms/FormSelectTemporary.cs
//   Settings.FormDocumentSettings -> задача настроек
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LanvoNo.SmartBudget.KSBase;

namespace LanvoNo.SmartBudget.Forms
{
    #region Журнал документов

    /// <summary>
    /// Журнал документов узла навигатора (временная замена: окно с кодом объекта и link узла)
    /// </summary>
    public class FormDocList : BaseMDIChildForm
    {
        private readonly string m_objectCode;
        private readonly string m_link;

        public FormDocList(string objectCode, string link)
        {
            m_objectCode = objectCode;
            m_link = link;
            Name = "FormDocList";
            Text = string.Format("Журнал документов [{0}]", objectCode);
            Size = new Size(600, 400);
            var label = new Label();
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Text = string.Format("Журнал документов {0} (узел навигатора {1}) в разработке.", objectCode, link);
            Controls.Add(label);
            ClientLogger.Debug(string.Format("Открыт журнал [{0}, {1}]", objectCode, link));
        }

        public void LoadDocumentListFromServer()
        {
            ClientLogger.Debug(string.Format("Обновление журнала [{0}, {1}]", m_objectCode, m_link));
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

    #region Выгрузка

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
