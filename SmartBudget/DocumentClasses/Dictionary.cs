/*
 * Loads a dictionary's rows and lets the user pick from them in a modal list. Rows come from the
 * server through GetDictionaryView, or from the cache under the id built by GetSaveId. In marker
 * mode the user checks several rows, which yields SelectedLinks from the LINK column. In single
 * mode the user picks one row, which yields Values for the requested fields. Both modes set
 * DisplayString. MacroProcessor collects the distinct dictionary codes that a schema's fields
 * refer to.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using KSCommon.Services;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Service;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.DocumentClasses
{
    /// <summary>
    /// Параметры вызова справочника: код и значение (условие отбора)
    /// </summary>
    public class DictionaryCallParametres
    {
        public string DictionaryCode { get; set; }
        /// <summary>
        /// Selection condition. When it is non-empty it is sent to the server and becomes part of
        /// the cache key.
        /// </summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// Справочники, на которые ссылаются поля вида документа
    /// </summary>
    public static class MacroProcessor
    {
        /// <summary>
        /// Each code appears once even if several fields use it. Value is left unset, so the cache
        /// key is the bare code.
        /// </summary>
        public static DictionaryCallParametres[] GetCallParams(DocumentSchema schema)
        {
            return schema.ControlsList.Where(c => !Misc.IsStringEmpty(c.Dictionary)).Select(c => c.Dictionary).Distinct()
                         .Select(code => new DictionaryCallParametres { DictionaryCode = code }).ToArray();
        }
    }

    /// <summary>
    /// Справочник: строки GetDictionaryView (для справочников документов — GET_DOC_LIST: LINK, NAME) в окне выбора,
    /// с отметками (MarkerEnabled) или выбором одной строки; в кэше — DICTIONARIES\&lt;КОД&gt;\&lt;код сохранения&gt;
    /// </summary>
    public class Dictionary : ILoadResult, IManagableObject, IGetable, ICacheable
    {
        /// <summary>
        /// Columns copied into Values in single-row mode, in this order. The default is just LINK.
        /// </summary>
        private string[] m_fields = { "LINK" };
        /// <summary>
        /// LINK values of rows that are shown pre-checked in the list.
        /// </summary>
        private string[] m_checked = new string[0];
        /// <summary>
        /// Set by GetFromWebService, LoadCached or GetDictionaryWithProgress. Rows, Choose and Show
        /// read it, so one of the loaders must run first.
        /// </summary>
        private DataTable m_table;
        private DocumentSchema m_schema;

        public DictionaryCallParametres CallParams { get; private set; }
        public IDataCoordinates Coord { get; private set; }
        public ServerResult LoadResult { get; set; }
        public bool IsCacheable { get; set; }
        public bool MarkerEnabled { get; set; }
        public bool Filtered { get; set; }
        public string CustomFilter { get; set; }
        public string PreselectedValue { get; set; }
        public string DisplayString { get; private set; }
        public string[] Values { get; private set; }
        public string[] SelectedLinks { get; private set; }

        /// <param name="coord">Поле документа, для которого выбирается значение</param>
        /// <param name="callParams">Параметры вызова</param>
        public Dictionary(IDataCoordinates coord, DictionaryCallParametres callParams)
        {
            Coord = coord;
            CallParams = callParams;
            // New dictionaries default to multi-select with check boxes and to caching. The
            // PrepareDictionary factories keep these defaults.
            MarkerEnabled = true;
            IsCacheable = true;
        }

        public static Dictionary PrepareDictionary(string code, string[] fields)
        {
            return new Dictionary(DataCoordinates.Empty, new DictionaryCallParametres { DictionaryCode = code }) { m_fields = fields };
        }

        public static Dictionary PrepareDictionary(string code, string checkedLinks)
        {
            // For example, "12,,15" gives the links "12" and "15". Empty entries are dropped, but
            // spaces are not trimmed, so "12, 15" yields " 15".
            return new Dictionary(DataCoordinates.Empty, new DictionaryCallParametres { DictionaryCode = code })
                       { m_checked = (checkedLinks ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) };
        }

        /// <summary>
        /// Код справочника в кэше (с условием отбора)
        /// </summary>
        public string SaveCode
        {
            // For example, code CURR with Value 5 gives "CURR_5", and GetSaveId then gives
            // "DICTIONARIES/CURR/CURR_5". Without Value both parts are "CURR".
            get { return Misc.IsStringEmpty(CallParams.Value) ? CallParams.DictionaryCode : CallParams.DictionaryCode + "_" + CallParams.Value; }
        }

        /// <summary>
        /// Схема справочника (имя)
        /// </summary>
        public DocumentSchema Schema
        {
            get { return m_schema ?? (m_schema = new DocumentSchema(CallParams.DictionaryCode)); }
        }

        /// <summary>
        /// Shows the wait cursor while loading. It reports false if no manager is prepared or Load
        /// returns something other than a DataTable.
        /// </summary>
        public bool GetDictionaryWithProgress()
        {
            Cursor.Current = Cursors.WaitCursor;
            ObjectManager manager = ObjectManager.PrepareManager(this);
            m_table = manager == null ? null : manager.Load() as DataTable;
            Cursor.Current = Cursors.Default;
            return m_table != null;
        }

        #region IManagableObject, IGetable

        public Type[] GetSerializeTypes()
        {
            return new[] { typeof(DataTable) };
        }

        public string GetSaveId()
        {
            return string.Format("DICTIONARIES/{0}/{1}", CallParams.DictionaryCode, SaveCode);
        }

        /// <summary>
        /// Stores the cached object only if it is a DataTable, otherwise m_table becomes null. The
        /// stored value is also returned.
        /// </summary>
        public object LoadCached(object data)
        {
            return m_table = data as DataTable;
        }

        public ServerResult GetFromWebService(KSSmartService service)
        {
            ServerQueryResult result = service.GetDictionaryView(SmartClientSettings.ConnectionString, CallParams.DictionaryCode, "",
                                                                 "", CallParams.Value ?? "", "");
            // On failure the server result is passed back unchanged, and m_table keeps its
            // previous value.
            if (!result.S)
                return result;
            // Only the first table of the unpacked DataSet is used.
            m_table = Misc.UnPackData<DataSet>(result.D as byte[]).Tables[0];
            return ServiceWrapper.GetResultObject(m_table, true);
        }

        #endregion

        /// <summary>Строки справочника для окна выбора (с учетом фильтра)</summary>
        public DataRow[] Rows
        {
            // The filter applies only when Filtered is set and CustomFilter is non-empty. It uses
            // DataTable.Select expression syntax.
            get { return Filtered && !string.IsNullOrEmpty(CustomFilter) ? m_table.Select(CustomFilter) : m_table.Select(); }
        }

        /// <summary>Выбор: строка row (без отметок) или отмеченные строки</summary>
        public void Choose(DataRow row, DataRow[] marked)
        {
            // Text shown for a choice comes from NAME, or from the last column when there is no
            // NAME.
            string name = m_table.Columns.Contains("NAME") ? "NAME" : m_table.Columns[m_table.Columns.Count - 1].ColumnName;
            if (MarkerEnabled)
            {
                // Marker mode requires a LINK column. Checking nothing gives empty SelectedLinks
                // and an empty DisplayString.
                SelectedLinks = marked.Select(r => r["LINK"].ToString()).ToArray();
                DisplayString = string.Join(", ", marked.Select(r => r[name].ToString()).ToArray());
            }
            else
            {
                // Single mode reads every column in m_fields from the chosen row. Values and
                // SelectedLinks are filled only by their own mode.
                Values = m_fields.Select(f => row[f].ToString()).ToArray();
                DisplayString = row[name].ToString();
            }
        }

        public bool Show()
        {
            var form = new Form { Name = "FormDictionary", Text = "Справочник", Size = new Size(500, 400), StartPosition = FormStartPosition.CenterParent };
            var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, CheckBoxes = MarkerEnabled, MultiSelect = false, HideSelection = false };
            foreach (DataColumn c in m_table.Columns) list.Columns.Add(c.ColumnName, 150);
            foreach (DataRow r in Rows)
            {
                var item = new ListViewItem(r.ItemArray.Select(v => v.ToString()).ToArray()) { Tag = r };
                // A row starts checked only if the table has LINK and its link appeared in the
                // checkedLinks passed to PrepareDictionary.
                item.Checked = m_table.Columns.Contains("LINK") && m_checked.Contains(r["LINK"].ToString());
                // A row is preselected when any of its cells, as text, equals PreselectedValue
                // exactly.
                item.Selected = PreselectedValue != null && r.ItemArray.Any(v => v.ToString() == PreselectedValue);
                list.Items.Add(item);
            }
            var ok = new Button { Text = "Выбрать", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            form.Controls.Add(list);
            form.Controls.Add(ok);
            form.AcceptButton = ok;
            // Double-clicking a row closes the dialog as if the button were pressed.
            list.DoubleClick += (s, e) => form.DialogResult = DialogResult.OK;
            // Cancel returns false. In single mode, closing with no selected row also returns
            // false. In marker mode an OK with nothing checked still counts as a choice.
            if (form.ShowDialog() != DialogResult.OK || (!MarkerEnabled && list.SelectedItems.Count == 0))
                return false;
            // Each list item's Tag holds its DataRow. A selected row is passed only in single
            // mode, and the checked rows are always passed.
            Choose(MarkerEnabled ? null : (DataRow)list.SelectedItems[0].Tag,
                   list.CheckedItems.Cast<ListViewItem>().Select(i => (DataRow)i.Tag).ToArray());
            return true;
        }
    }
}
