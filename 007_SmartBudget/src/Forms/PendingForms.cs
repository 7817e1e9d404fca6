// Временные замены форм, которые открывает навигатор, пока их файлы не собираются
// (журнал, отчеты, настройки документа, менеджер кэша приходят со своими задачами).
// Каждый класс удаляется из этого файла, когда в SmartBudget.csproj включается его настоящий файл:
//   FormDocument        -> задача редактора документов
//   FormBC              -> задача форм документа
//   InitialDocument, Document.AddDocSave/EditDocSave/UpdateData -> задача редактора документа
//   FormSelectTemporary -> 007_SmartBudget/src/Forms/FormSelectTemporary.cs
//   DocumentClasses.Dictionary, DictionaryCallParametres -> задача редактора документа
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

        public FormDocument(InitialDocument document, bool modal) : this(document.Schema, "0", null)
        {
        }
    }

    /// <summary>
    /// Бюджетная классификация документа (временная замена: задача форм документа)
    /// </summary>
    public class FormBC : Form
    {
        public FormBC(IDocument doc, IDataCoordinates coords, int visibleTabs, bool allowAdd)
        {
            Text = "Бюджетная классификация (в разработке)";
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

namespace LanvoNo.SmartBudget.DocumentClasses
{
    using System.Data;
    using System.Linq;
    using global::KSCommon.Services;
    using LanvoNo.SmartBudget.Interfaces;
    using LanvoNo.SmartBudget.KSCommon;
    using LanvoNo.SmartBudget.WelraLor;

    /// <summary>Документ-первоисточник (временная замена)</summary>
    public class InitialDocument : Document
    {
        public InitialDocument(DocumentSchema schema, DocumentList list, string[] links) : base(schema, "0", list)
        {
        }
    }

    /// <summary>Члены документа редактора (временная замена: методы-расширения, уступают настоящим методам)</summary>
    public static class PendingDocumentMembers
    {
        public static object AddDocSave(this Document doc, Forms.FormDocument form, object[] args) { return null; }
        public static object EditDocSave(this Document doc, Forms.FormDocument form, string link, object[] args) { return null; }
        public static void UpdateData(this Document doc) { }
    }

    /// <summary>Параметры вызова справочника (временная замена)</summary>
    public class DictionaryCallParametres
    {
        public string DictionaryCode { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Справочник (временная замена для настроек документа): строки GetDictionaryView в окне выбора,
    /// с отметками (MarkerEnabled) или выбором одной строки
    /// </summary>
    public class Dictionary : ILoadResult
    {
        private string[] m_fields = { "LINK" };
        private string[] m_checked = new string[0];
        private DataTable m_table;

        public DictionaryCallParametres CallParams { get; private set; }
        public ServerResult LoadResult { get; set; }
        public bool IsCacheable { get; set; }
        public bool MarkerEnabled { get; set; }
        public bool Filtered { get; set; }
        public string CustomFilter { get; set; }
        public string PreselectedValue { get; set; }
        public string DisplayString { get; private set; }
        public string[] Values { get; private set; }
        public string[] SelectedLinks { get; private set; }

        private Dictionary(string code)
        {
            CallParams = new DictionaryCallParametres { DictionaryCode = code };
            MarkerEnabled = true;
        }

        public static Dictionary PrepareDictionary(string code, string[] fields)
        {
            return new Dictionary(code) { m_fields = fields };
        }

        public static Dictionary PrepareDictionary(string code, string checkedLinks)
        {
            return new Dictionary(code) { m_checked = (checkedLinks ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) };
        }

        public bool GetDictionaryWithProgress()
        {
            ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            LoadResult = srv.S ? srv.Service.GetDictionaryView(SmartClientSettings.ConnectionString, CallParams.DictionaryCode, "", "", "", "") : (ServerResult)srv;
            if (LoadResult.S)
                m_table = Misc.UnPackData<DataSet>(((ServerQueryResult)LoadResult).D as byte[]).Tables[0];
            return LoadResult.S;
        }

        /// <summary>Строки справочника для окна выбора (с учетом фильтра)</summary>
        public DataRow[] Rows
        {
            get { return Filtered && !string.IsNullOrEmpty(CustomFilter) ? m_table.Select(CustomFilter) : m_table.Select(); }
        }

        /// <summary>Выбор: строка row (без отметок) или отмеченные строки</summary>
        public void Choose(DataRow row, DataRow[] marked)
        {
            string name = m_table.Columns.Contains("NAME") ? "NAME" : m_table.Columns[m_table.Columns.Count - 1].ColumnName;
            if (MarkerEnabled)
            {
                SelectedLinks = marked.Select(r => r["LINK"].ToString()).ToArray();
                DisplayString = string.Join(", ", marked.Select(r => r[name].ToString()).ToArray());
            }
            else
            {
                Values = m_fields.Select(f => row[f].ToString()).ToArray();
                DisplayString = row[name].ToString();
            }
        }

        public bool Show()
        {
            var form = new Form { Text = "Справочник", Size = new Size(500, 400), StartPosition = FormStartPosition.CenterParent };
            var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, CheckBoxes = MarkerEnabled, MultiSelect = false };
            foreach (DataColumn c in m_table.Columns) list.Columns.Add(c.ColumnName, 150);
            foreach (DataRow r in Rows)
            {
                var item = new ListViewItem(r.ItemArray.Select(v => v.ToString()).ToArray()) { Tag = r };
                item.Checked = m_table.Columns.Contains("LINK") && m_checked.Contains(r["LINK"].ToString());
                item.Selected = PreselectedValue != null && r.ItemArray.Any(v => v.ToString() == PreselectedValue);
                list.Items.Add(item);
            }
            var ok = new Button { Text = "Выбрать", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            form.Controls.Add(list);
            form.Controls.Add(ok);
            form.AcceptButton = ok;
            list.DoubleClick += (s, e) => form.DialogResult = DialogResult.OK;
            if (form.ShowDialog() != DialogResult.OK || (!MarkerEnabled && list.SelectedItems.Count == 0))
                return false;
            Choose(MarkerEnabled ? null : (DataRow)list.SelectedItems[0].Tag,
                   list.CheckedItems.Cast<ListViewItem>().Select(i => (DataRow)i.Tag).ToArray());
            return true;
        }
    }
}
