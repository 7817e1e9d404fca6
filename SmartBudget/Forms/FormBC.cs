/*
 * Lets the user pick a budget classification code for a document row by narrowing it segment by
 * segment. On load it fetches the segment layout (GetBKFields) and the DICTIONARY_KBK dictionary,
 * builds one tab per segment up to visibleTabs, and preselects the segments and code matching the
 * row's current KBK value. Choosing a value on a tab refills every later tab and the code list
 * through FillParts. FillParts uses Matching to keep only codes whose earlier segments equal the
 * selections. WriteCode stores the chosen code's LINK in KBK, and its NAME in KBK_NAME when that
 * column exists, in the current row or a newly added one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using KSCommon.Services;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Бюджетная классификация строки документа: закладки разрядов КБК (GetBKFields), коды справочника
    /// DICTIONARY_KBK, отобранные по выбранным разрядам; выбранный код записывается в поле KBK строки
    /// (или, если разрешено, в новую строку таблицы)
    /// </summary>
    public class FormBC : BoundsStorableForm
    {
        #region Поля

        private const string KBK_DICTIONARY = "DICTIONARY_KBK";
        private const string KBK_FIELD = "KBK";

        private readonly IDocument m_document;
        private readonly IDataCoordinates m_coord;
        private readonly int m_visibleTabs;
        private DataTable m_parts;
        private DataTable m_codes;

        private readonly TabControl tabParts = new TabControl { Name = "tabParts", Dock = DockStyle.Top, Height = 170 };
        private readonly ListBox listCodes = new ListBox { Name = "listCodes", Dock = DockStyle.Fill };
        private readonly Button buttonSelect = new Button { Name = "buttonSelect", Text = "Выбрать", Width = 90 };
        private readonly Button buttonAdd = new Button { Name = "buttonAdd", Text = "Добавить строку", Width = 120 };
        private readonly Button buttonCancel = new Button { Name = "buttonCancel", Text = "Отмена", Width = 90 };

        #endregion

        /// <param name="doc">Документ</param>
        /// <param name="coords">Координаты текущей строки</param>
        /// <param name="visibleTabs">Число видимых закладок разрядов (1..7)</param>
        /// <param name="allowAdd">Можно записать код в новую строку таблицы</param>
        public FormBC(IDocument doc, IDataCoordinates coords, int visibleTabs, bool allowAdd)
        {
            ClientLogger.Debug("Создание экземпляра формы бюджетной классификации");
            m_document = doc;
            // The coordinate is moved onto the KBK field of the row's alias, so reads and writes
            // target KBK whatever field was current.
            m_coord = coords.SmartCopy(coords.Alias, KBK_FIELD);
            m_visibleTabs = visibleTabs;

            Text = "Бюджетная классификация";
            Size = new System.Drawing.Size(560, 420);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { buttonCancel, buttonSelect, buttonAdd });
            buttonAdd.Visible = allowAdd;
            Controls.Add(listCodes);
            Controls.Add(tabParts);
            Controls.Add(buttons);

            // Select, Add and double-click close the form only when the write succeeded; after a
            // failure it stays open.
            buttonSelect.Click += delegate { if (WriteCode(false)) Close(); };
            buttonAdd.Click += delegate { if (WriteCode(true)) Close(); };
            buttonCancel.Click += delegate { Close(); };
            listCodes.DoubleClick += delegate { if (WriteCode(false)) Close(); };
            Load += FormBC_Load;
            FormClosing += delegate { SaveBounds(); };
            // Bounds are restored here, before the form is shown, so the Manual placement takes
            // effect. They are saved again on every close.
            LoadBounds();
        }

        #region Загрузка

        private void FormBC_Load(object sender, EventArgs e)
        {
            ServerGetResult srv = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            if (CommonUtils.ShowErrMsg(srv, "Ошибка подключения к серверу. "))
            {
                Close();
                return;
            }
            ServerQueryResult parts = srv.Service.GetBKFields(SmartClientSettings.ConnectionString);
            // The dictionary is requested only if the segment query succeeded. Otherwise the
            // failed segment result is reused, so one error check covers both.
            ServerQueryResult codes = parts.S ? srv.Service.GetDictionaryView(SmartClientSettings.ConnectionString, KBK_DICTIONARY, "", "", "", "") : parts;
            if (CommonUtils.ShowErrMsg(codes, "Ошибка получения бюджетной классификации. "))
            {
                Close();
                return;
            }
            m_parts = Misc.UnPackData<DataSet>(parts.D as byte[]).Tables[0];
            // Both answers are packed DataSets, and only the first table of each is used.
            m_codes = Misc.UnPackData<DataSet>(codes.D as byte[]).Tables[0];

            // текущий код строки: его разряды выбираются на закладках
            string current = m_codes.Select().Where(r => r["LINK"].ToString() == m_document.GetText(m_coord))
                                    .Select(r => r["NAME"].ToString()).FirstOrDefault() ?? "";
            // The row's KBK field holds a LINK, and the matching dictionary NAME (empty when none
            // matches) is the code whose segments get preselected. Only the first visibleTabs
            // segment rows become tabs, and each tab's Tag keeps its segment row for Part.
            foreach (DataRow part in m_parts.Rows.Cast<DataRow>().Take(m_visibleTabs))
            {
                var page = new TabPage(part["NAME"].ToString()) { Name = part["CODE"].ToString(), Tag = part };
                var list = new ListBox { Dock = DockStyle.Fill };
                // IndexOf is evaluated when the selection changes. A change on the first tab
                // (index 0) therefore calls FillParts(1), leaving that tab's own list as it is.
                list.SelectedIndexChanged += delegate { FillParts(tabParts.TabPages.IndexOf(page) + 1); };
                page.Controls.Add(list);
                tabParts.TabPages.Add(page);
            }
            // With nothing selected yet, every tab gets the segments of all codes and the code
            // list shows every code.
            FillParts(0);
            for (int i = 0; i < tabParts.TabPages.Count; i++)
                PartList(i).SelectedItem = Part(current, (DataRow)tabParts.TabPages[i].Tag);
            // The code is matched by full NAME text; if none matches, the selection is set to
            // null.
            listCodes.SelectedItem = listCodes.Items.Cast<DataRowView>().FirstOrDefault(v => v["NAME"].ToString() == current);
        }

        private ListBox PartList(int tab)
        {
            return (ListBox)tabParts.TabPages[tab].Controls[0];
        }

        /// <summary>
        /// Разряд кода (с позиции POS длиной LEN)
        /// </summary>
        private static string Part(string code, DataRow part)
        {
            // POS is 1-based and LEN is a length. POS=4, LEN=3 on "12345678" gives pos 3 and
            // "456"; a code shorter than pos+len gives an empty string.
            int pos = Convert.ToInt32(part["POS"]) - 1, len = Convert.ToInt32(part["LEN"]);
            return code.Length >= pos + len ? code.Substring(pos, len) : "";
        }

        /// <summary>
        /// Коды, подходящие под разряды, выбранные на закладках до закладки tab
        /// </summary>
        private IEnumerable<DataRow> Matching(int tab)
        {
            // A code passes when, for every tab before tab, either nothing is selected there or
            // its segment equals the selected text. tab = 0 therefore matches all codes, and tab =
            // tab count applies every selection.
            return m_codes.Select().Where(r => Enumerable.Range(0, tab).All(i =>
                PartList(i).SelectedItem == null
                || Part(r["NAME"].ToString(), (DataRow)tabParts.TabPages[i].Tag) == (string)PartList(i).SelectedItem));
        }

        /// <summary>
        /// Заполнение закладок, начиная с fromTab, и списка кодов по выбранным разрядам
        /// </summary>
        private void FillParts(int fromTab)
        {
            for (int i = fromTab; i < tabParts.TabPages.Count; i++)
            {
                ListBox list = PartList(i);
                list.Items.Clear();
                // Each refilled list holds the distinct, sorted segment values of the codes still
                // matching. Clearing it also drops its earlier selection.
                list.Items.AddRange(Matching(i).Select(r => Part(r["NAME"].ToString(), (DataRow)tabParts.TabPages[i].Tag))
                                               .Distinct().OrderBy(p => p).Cast<object>().ToArray());
            }
            // коды — таблицей: список показывает ее колонку NAME (у списка DataRowView Mono показывает имя типа)
            DataTable codes = m_codes.Clone();
            // The code list is bound to a copy holding only the matching rows. Its items are
            // therefore DataRowView, which WriteCode expects.
            foreach (DataRow r in Matching(tabParts.TabPages.Count))
                codes.ImportRow(r);
            // The list is unbound first, and DisplayMember is set before the new table is bound,
            // so the list shows the NAME column of the new data.
            listCodes.DataSource = null;
            listCodes.DisplayMember = "NAME";
            listCodes.DataSource = codes;
        }

        #endregion

        #region Запись в документ

        /// <summary>
        /// Запись выбранного кода в строку документа (newRow — в новую строку таблицы)
        /// </summary>
        private bool WriteCode(bool newRow)
        {
            var code = listCodes.SelectedItem as DataRowView;
            if (code == null)
            {
                MessageBox.Show("Выберите код бюджетной классификации", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            IDataCoordinates coord = m_coord;
            if (newRow)
            {
                // If AddRow fails, nothing is written.
                if (!m_document.AddRow(m_coord))
                    return false;
                // The new row is addressed as the last row of the alias; for example, 5 rows after
                // adding gives index 4.
                coord = new Classes.MultiRowCoord(m_coord.Alias, KBK_FIELD, m_document.GetRowCount(m_coord.Alias) - 1);
            }
            // The field receives the dictionary LINK, not the visible code text.
            if (!m_document.SetValue(coord, code["LINK"]))
                return false;
            IDataCoordinates nameCoord = coord.SmartCopy(coord.Alias, KBK_FIELD + "_NAME");
            // The name is written only when a KBK_NAME column exists, and its outcome does not
            // affect the returned result.
            if (m_document.HasColumn(nameCoord))
                m_document.SetValue(nameCoord, code["NAME"]);
            ClientLogger.Debug(string.Format("Выбран КБК {0} [{1}]", code["NAME"], coord));
            return true;
        }

        #endregion
    }
}
