/*
 * Builds a report form for a navigator node. getReportControls unpacks the server's report
 * settings into a DataSet and turns its "obj" rows into common parameters, trees and filters. Draw
 * then puts one editor per item on the form. SaveVariant and ExecuteReport read the editors back
 * into m_controls, save the chosen variant and ask the server for report data, which WriteToExcel
 * writes to a workbook. An instance built with an empty gateLink keeps no state of its own and
 * forwards its properties and both public actions to the report already attached to the form.
 * Calls must run in this order: getReportControls, then Draw, then the editor-based methods.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Allabex.Reports;
using KSCommon.Services;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Service;
using LanvoNo.SmartBudget.WelraLor;
using Excel = Microsoft.Office.Interop.Excel;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Отчет (SQUERY_*/QUERY_*) на форме FormNewReport: панель инструментов, параметры и варианты отчета
    /// с сервера (GetReportSettings, GetReportVariant), сохранение варианта и параметров (SaveReportSettings)
    /// и построение отчета в книгу Excel (GetReportData).
    /// </summary>
    public class ReportClass
    {
        #region Поля

        /// <summary>
        /// Used both to parse stored values into date pickers and to write picker values back, with
        /// the invariant culture, so a date survives the round trip unchanged.
        /// </summary>
        private const string DateFormat = "dd.MM.yyyy";

        /// <summary>
        /// Parameters are added to this form, and the result file name is stored on it.
        /// </summary>
        private readonly FormNewReport m_form;
        /// <summary>
        /// Set only by the proxy constructor. When it is not null, the properties, SaveVariant and
        /// ExecuteReport use that instance instead of this one.
        /// </summary>
        private readonly ReportClass m_drawn;
        private readonly string m_gateLink;
        private readonly string m_objectType;
        private readonly string m_format;
        /// <summary>
        /// Variant link as text, or the literal "null" when no variant is chosen.
        /// </summary>
        private string m_variant;
        /// <summary>
        /// link_self of the last SQUERY_NASTR row read. It is the key for variant lookups and
        /// saves.
        /// </summary>
        private string m_repNum;
        /// <summary>
        /// User link taken from the first row of the "user" settings table.
        /// </summary>
        private string m_uid;
        /// <summary>
        /// Stays null until getReportControls succeeds. Draw uses that null to close the form
        /// instead of showing it.
        /// </summary>
        private DataSet m_settings;
        /// <summary>
        /// Replaced on each getReportControls call, so loading again does not duplicate the lists.
        /// </summary>
        private ReportControls m_controls = new ReportControls();
        /// <summary>
        /// Keyed by the ReportCommonControl, ReportTree or ReportOtbor object itself. ReadEditors
        /// and ChangeVariant cast the key to find out which kind of item an editor belongs to.
        /// </summary>
        private readonly Dictionary<object, Control> m_editors = new Dictionary<object, Control>();
        private ComboBox m_variants;

        #endregion

        /// <summary>
        /// Отчет узла навигатора на форме
        /// </summary>
        /// <param name="form">Форма отчета</param>
        /// <param name="variant">Вариант отчета ("null" — текущий вариант пользователя)</param>
        /// <param name="gateLink">link узла навигатора отчета; пусто — отчет, уже выведенный на форму</param>
        /// <param name="objectType">Код отчета</param>
        /// <param name="format">Формат результата ("excel")</param>
        public ReportClass(FormNewReport form, string variant, string gateLink, string objectType, string format)
        {
            m_form = form;
            // An empty gateLink means the report already on the form is reused. All other fields
            // stay null here.
            if (Misc.IsStringEmpty(gateLink))
            {
                m_drawn = form.Report;
                return;
            }
            m_variant = variant;
            m_gateLink = gateLink;
            m_objectType = objectType;
            m_format = format;
            // Registers this instance on the form, so a later proxy built for the same form finds
            // it.
            form.Report = this;
        }

        #region Свойства

        /// <summary>
        /// Элементы управления отчета (общие контролы, деревья, отборы)
        /// </summary>
        public ReportControls Controls
        {
            get { return (m_drawn ?? this).m_controls; }
        }

        /// <summary>
        /// Текущий вариант отчета (link) или "null"
        /// </summary>
        public string Variant
        {
            get { return (m_drawn ?? this).m_variant; }
        }

        /// <summary>
        /// Варианты отчета: link и наименование
        /// </summary>
        public DataTable Variants
        {
            // Returns null before settings are loaded.
            get { var r = m_drawn ?? this; return r.m_settings == null ? null : r.m_settings.Tables["variants"]; }
        }

        #endregion

        #region Панель и параметры

        /// <summary>
        /// Панель инструментов формы отчета с сервера (меню REPORT_MENU, место report)
        /// </summary>
        public void getToolBar()
        {
            ToolBarManager toolbar = ToolBarManager.PrepareToolBarManager("REPORT_MENU", "report", false, m_gateLink);
            ObjectManager manager = ObjectManager.PrepareManager(toolbar);
            // With no manager the toolbar is silently skipped.
            if (manager == null)
                return;
            manager.Load();
            // ShowErrMsg returns true after it has shown the error, so the toolbar is not built.
            if (CommonUtils.ShowErrMsg(toolbar, "Ошибка загрузки панели инструментов отчета. "))
                return;
            toolbar.BuildToolBar(m_form.Toolbars, 7);
        }

        /// <summary>
        /// Параметры, деревья, отборы и варианты отчета с сервера
        /// </summary>
        public void getReportControls()
        {
            ServerGetResult service = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            if (CommonUtils.ShowErrMsg(service, "Ошибка получения параметров отчета. "))
                return;
            ServerQueryResult res = service.Service.GetReportSettings(SmartClientSettings.ConnectionString, m_gateLink, m_variant,
                                                                      SmartClientSettings.UserName, m_objectType);
            if (CommonUtils.ShowErrMsg(res, "Ошибка получения параметров отчета. "))
                return;
            m_settings = Misc.UnPackData<DataSet>(res.D as byte[]);
            // Assumes the "user" table has at least one row.
            m_uid = Convert.ToString(m_settings.Tables["user"].Rows[0]["link"]);
            m_controls = new ReportControls { m_user = m_uid };

            // The property table's rows point to their object row through link_up = obj.link.
            DataTable props = m_settings.Tables[1];
            // Sorting by "orders" fixes the order of the lists, and that is the order the editors
            // appear on the form.
            foreach (DataRow row in m_settings.Tables["obj"].Select("", "orders"))
            {
                int link = Convert.ToInt32(row["link"]);
                DataRow[] p = props.Select("link_up=" + link);
                // Codes are compared trimmed and upper-cased. Rows with any other code are
                // ignored.
                switch (Convert.ToString(row["obj_code"]).Trim().ToUpper())
                {
                    case "SQUERY_NASTR":
                        m_repNum = Convert.ToString(row["link_self"]);
                        m_controls.CommonControlList.Add(new ReportCommonControl
                        {
                            SelectedLink = link, Code = Prop(p, "SQUERY_KEY").TrimStart('@'),
                            ControlType = Prop(p, "SQUERY_CONTROL_TYPE"), Source = Prop(p, "SQUERY_CONTROL_SOURCE"),
                            Value = Prop(p, "SQUERY_NASTR_VALUE")
                        });
                        break;
                    case "SQUERY_LINK_TREE":
                        int selected;
                        // A missing or non-numeric value leaves the selected link at 0.
                        int.TryParse(Prop(p, "SQUERY_NASTR_VALUE"), out selected);
                        m_controls.TreeList.Add(new ReportTree { LinkForSave = link, SelectedLink = selected, SelectedName = Convert.ToString(row["name"]) });
                        break;
                    case "SQUERY_USER_OTBOR":
                        DataRow[] dict = m_settings.Tables["DictParam"].Select("link=" + link);
                        // The filter's records come from table "O" + link. The matching DictParam
                        // row is passed only when one exists.
                        var otbor = new ReportOtbor(row, p, true, m_settings.Tables["O" + link], dict.Length > 0 ? dict[0] : null);
                        otbor.SelectedUserSquery = link;
                        m_controls.OtborList.Add(otbor);
                        break;
                }
            }
            // Вариант пользователя, сохраненный для отчета (SQUERY_USER_VARIANT)
            if (Misc.IsStringEmpty(m_variant) || m_variant == "null")
            {
                // The user's saved variant is the SQUERY_USER_VARIANT property of the SQUERY_NASTR
                // row. The result is "" when there is no such row or property.
                string saved = m_repNum == null ? "" : Prop(props.Select("link_up=" + m_repNum), "SQUERY_USER_VARIANT");
                // The saved link is kept only if the variants table has it. For example, saved
                // "15" with a variant LINK 15 gives "15", and saved "15" with no such row gives
                // "null".
                m_variant = m_settings.Tables["variants"].Select("LINK=" + (saved == "" ? "0" : saved)).Length > 0 ? saved : "null";
            }
            ClientLogger.Debug(string.Format("Параметры отчета [{0}, {1}]: контролов {2}, деревьев {3}, отборов {4}, вариант {5}",
                m_objectType, m_gateLink, m_controls.CommonControlList.Count, m_controls.TreeList.Count, m_controls.OtborList.Count, m_variant));
        }

        /// <summary>
        /// Вывод параметров на форму и показ формы
        /// </summary>
        public void Draw()
        {
            // Settings are missing when loading failed, so the form is disposed and never shown.
            if (m_settings == null)
            {
                m_form.Dispose();
                return;
            }
            m_form.Text = string.Format("Отчет [{0}]", m_objectType);

            m_variants = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            foreach (DataRow row in m_settings.Tables["variants"].Rows)
            {
                // A variant is preselected only when its LINK text equals m_variant. With "null",
                // nothing is selected.
                int i = m_variants.Items.Add(new ListItem(Convert.ToString(row["LINK"]), Convert.ToString(row["VAR_NAME"])));
                if (Convert.ToString(row["LINK"]) == m_variant)
                    m_variants.SelectedIndex = i;
            }
            // The handler is attached after the preselection, so filling the list does not call
            // ChangeVariant.
            m_variants.SelectedIndexChanged += delegate { ChangeVariant(((ListItem)m_variants.SelectedItem).Value); };
            m_form.AddParameter("Вариант отчета", m_variants);

            DataRow[] names = m_settings.Tables["obj"].Select();
            foreach (ReportCommonControl control in m_controls.CommonControlList)
                AddEditor(control, NameOf(names, control.SelectedLink), CreateEditor(control));
            foreach (ReportTree tree in m_controls.TreeList)
            {
                var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                // The tree's root is the link_state of its obj row. That root row is left out of
                // the list.
                string root = Convert.ToString(m_settings.Tables["obj"].Select("link=" + tree.LinkForSave)[0]["link_state"]);
                // Tree items come from table "T" + link, sorted by LINK.
                foreach (DataRow row in m_settings.Tables["T" + tree.LinkForSave].Select("LINK<>" + root, "LINK"))
                {
                    int i = combo.Items.Add(new ListItem(Convert.ToString(row["LINK"]), Convert.ToString(row["NAME"])));
                    // Links are compared as integers here, while ChangeVariant compares them as
                    // strings.
                    if (Convert.ToInt32(row["LINK"]) == tree.SelectedLink)
                        combo.SelectedIndex = i;
                }
                AddEditor(tree, tree.SelectedName, combo);
            }
            foreach (ReportOtbor otbor in m_controls.OtborList)
                AddEditor(otbor, string.Format("{0} ({1})", otbor.Name, otbor.Value), new TextBox { Text = otbor.SelectedLinks });
            m_form.Show();
        }

        private void AddEditor(object control, string caption, Control editor)
        {
            // The indexer replaces any editor already stored for the same key. AddParameter still
            // adds a new row to the form.
            m_editors[control] = editor;
            m_form.AddParameter(caption, editor);
        }

        private static Control CreateEditor(ReportCommonControl control)
        {
            // A null ControlType counts as "", so it falls through to a plain text box.
            switch ((control.ControlType ?? "").Trim().ToUpper())
            {
                case "DATE":
                    var date = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = DateFormat };
                    DateTime value;
                    // If the value does not parse in DateFormat, the picker keeps its default
                    // value.
                    if (DateTime.TryParseExact(control.Value, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
                        date.Value = value;
                    return date;
                case "CHECKBOX":
                    // Checked only when the stored value is exactly "Вкл.".
                    return new CheckBox { Checked = control.Value == "Вкл." };
                case "COMBOBOX":
                case "OPTIONGROUP":
                    var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                    combo.Items.AddRange((control.Source ?? "").Split(','));
                    // The selection is the position of Value among the comma-separated Source
                    // items, or the first item when it is absent. For example, Source "A,B,C" with
                    // Value "B" selects index 1, and Value "X" selects index 0. An empty Source
                    // still yields one empty item, so index 0 is valid.
                    combo.SelectedIndex = Math.Max(0, Array.IndexOf((control.Source ?? "").Split(','), control.Value));
                    return combo;
                default:
                    return new TextBox { Text = control.Value };
            }
        }

        /// <summary>
        /// Значения элементов формы — в элементы управления отчета
        /// </summary>
        private void ReadEditors()
        {
            // Copies each editor's current state into its item. Editors are matched by editor type
            // first and item type second.
            foreach (KeyValuePair<object, Control> pair in m_editors)
            {
                var control = pair.Key as ReportCommonControl;
                var tree = pair.Key as ReportTree;
                var otbor = pair.Key as ReportOtbor;
                if (control != null && pair.Value is DateTimePicker)
                    control.Value = ((DateTimePicker)pair.Value).Value.ToString(DateFormat, CultureInfo.InvariantCulture);
                else if (control != null && pair.Value is CheckBox)
                    control.Value = ((CheckBox)pair.Value).Checked ? "1" : "0";
                else if (control != null && pair.Value is ComboBox)
                    control.Value = (((ComboBox)pair.Value).SelectedIndex + 1).ToString();
                else if (control != null)
                    control.Value = pair.Value.Text;
                else if (tree != null && ((ComboBox)pair.Value).SelectedItem != null)
                    tree.SelectedLink = Convert.ToInt32(((ListItem)((ComboBox)pair.Value).SelectedItem).Value);
                else if (otbor != null)
                    otbor.SelectedLinks = pair.Value.Text.Replace(" ", "").Trim(',');
            }
        }

        #endregion

        #region Варианты

        /// <summary>
        /// Выбор варианта отчета: его параметры, деревья и отборы (GetReportVariant) выводятся на форму
        /// </summary>
        public void ChangeVariant(string variant)
        {
            ServerGetResult service = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            if (CommonUtils.ShowErrMsg(service, "Ошибка получения варианта отчета. "))
                return;
            // The variant is requested by report number, variant link and user.
            ServerQueryResult res = service.Service.GetReportVariant(SmartClientSettings.ConnectionString, m_repNum, variant, m_uid);
            if (CommonUtils.ShowErrMsg(res, "Ошибка получения варианта отчета. "))
                return;
            DataSet ds = Misc.UnPackData<DataSet>(res.D as byte[]);
            // m_variant changes only after the variant was fetched without error.
            m_variant = variant;
            DataTable props = ds.Tables[1];
            foreach (KeyValuePair<object, Control> pair in m_editors)
            {
                var control = pair.Key as ReportCommonControl;
                var tree = pair.Key as ReportTree;
                var otbor = pair.Key as ReportOtbor;
                if (control != null)
                {
                    // A parameter with no stored value in the variant gets "".
                    control.Value = Prop(props.Select("link_up=" + control.SelectedLink), "SQUERY_NASTR_VALUE");
                    // A throw-away editor converts the value the same way Draw does. Its state is
                    // then copied into the existing editor, so the form keeps the same controls.
                    Control editor = CreateEditor(control);
                    if (pair.Value is DateTimePicker) ((DateTimePicker)pair.Value).Value = ((DateTimePicker)editor).Value;
                    else if (pair.Value is CheckBox) ((CheckBox)pair.Value).Checked = ((CheckBox)editor).Checked;
                    else if (pair.Value is ComboBox) ((ComboBox)pair.Value).SelectedIndex = ((ComboBox)editor).SelectedIndex;
                    else pair.Value.Text = editor.Text;
                }
                else if (tree != null)
                {
                    // If no item's Value equals the stored link, the tree's selection stays as it
                    // was.
                    string selected = Prop(props.Select("link_up=" + tree.LinkForSave), "SQUERY_NASTR_VALUE");
                    foreach (ListItem item in ((ComboBox)pair.Value).Items)
                        if (item.Value == selected)
                            ((ComboBox)pair.Value).SelectedItem = item;
                }
                else if (otbor != null)
                {
                    // Отбор варианта — пользовательский отбор варианта с тем же отбором отчета (link_state)
                    string state = Convert.ToString(m_settings.Tables["obj"].Select("link=" + otbor.SelectedUserSquery)[0]["link_state"]);
                    var links = new List<string>();
                    // All records of every matching user filter in the variant are collected. A
                    // match whose "O" table is absent adds nothing.
                    foreach (DataRow row in ds.Tables[0].Select("obj_code='SQUERY_USER_OTBOR' and link_state=" + state))
                        if (ds.Tables.Contains("O" + row["link"]))
                            foreach (DataRow rec in ds.Tables["O" + row["link"]].Rows)
                                links.Add(Convert.ToString(rec["record"]));
                    // An empty result clears both the text box and the filter's SelectedLinks.
                    pair.Value.Text = otbor.SelectedLinks = string.Join(",", links.ToArray());
                }
            }
            ClientLogger.Debug(string.Format("Выбран вариант отчета [{0}, {1}]", m_objectType, variant));
        }

        /// <summary>
        /// Сохранение варианта пользователя и значений параметров отчета (SaveReportSettings)
        /// </summary>
        public void SaveVariant()
        {
            if (m_drawn != null)
            {
                m_drawn.SaveVariant();
                return;
            }
            // The editors are read before the variant check, so m_controls reflects the form even
            // when nothing is saved. ExecuteReport relies on this.
            ReadEditors();
            if (Misc.IsStringEmpty(m_variant) || m_variant == "null")
                return;
            var values = new StringBuilder();
            foreach (ReportCommonControl control in m_controls.CommonControlList)
                values.AppendFormat("{0}={1},", control.Code, (control.ControlType ?? "").Trim().ToUpper() == "CHECKBOX"
                                                               ? (control.Value == "1" ? "true" : "false") : control.Value);
            var trees = new StringBuilder();
            var treeNames = new StringBuilder();
            foreach (ReportTree tree in m_controls.TreeList)
            {
                // Tree links end with ',' and names with '|', so two trees give links such as
                // "12,40,".
                trees.Append(tree.SelectedLink).Append(',');
                treeNames.Append(tree.SelectedName).Append('|');
            }
            // {шапка, дата с, даты по, представление, запрос дерева, имена деревьев, link-и деревьев, параметры, ...}
            var nastrValues = new string[] { null, null, null, null, "", treeNames.ToString(), trees.ToString(),
                                             values.ToString().TrimEnd(','), null, null, null };
            ServerGetResult service = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            if (CommonUtils.ShowErrMsg(service, "Ошибка сохранения варианта отчета. "))
                return;
            // m_controls goes to the server together with the 11-element array built above.
            service.Service.SaveReportSettings(SmartClientSettings.ConnectionString, m_variant, m_repNum, m_uid, m_controls, nastrValues);
            ClientLogger.Debug(string.Format("Сохранен вариант отчета [{0}, {1}]", m_objectType, m_variant));
        }

        #endregion

        #region Построение отчета

        /// <summary>
        /// Построение отчета по параметрам формы: вариант и параметры сохраняются, данные отчета с сервера
        /// записываются в книгу Excel (FormNewReport.ReportFile)
        /// </summary>
        public void ExecuteReport()
        {
            if (m_drawn != null)
            {
                m_drawn.ExecuteReport();
                return;
            }
            // Besides saving the variant, this reads the editors into m_controls, which the
            // strings below are built from.
            SaveVariant();
            var nastr = new StringBuilder();
            foreach (ReportCommonControl control in m_controls.CommonControlList)
                nastr.AppendFormat("{0}={1};", control.Code, control.Value);
            var otbors = new StringBuilder();
            foreach (ReportOtbor otbor in m_controls.OtborList)
                otbors.AppendFormat("{0}={1};", otbor.Code, otbor.SelectedLinks);
            var currTree = new StringBuilder();
            for (int i = 0; i < m_controls.TreeList.Count; i++)
                currTree.AppendFormat("tree{0}={1};", i + 1, m_controls.TreeList[i].SelectedLink);

            ServerGetResult service = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            if (CommonUtils.ShowErrMsg(service, "Ошибка построения отчета. "))
                return;
            ServerResult res = service.Service.GetReportData(SmartClientSettings.UserName, SmartClientSettings.ConnectionString,
                m_objectType, "", "", "", nastr.ToString(), otbors.ToString(), m_form.Text, null, currTree.ToString(), null,
                m_gateLink, "null", Misc.SerializeAndCompress(m_controls));
            if (CommonUtils.ShowErrMsg(res, "Ошибка построения отчета. "))
                return;
            // On success the result is treated as a ServerQueryResult whose D holds the packed
            // DataSet.
            DataSet data = Misc.UnPackData<DataSet>(((ServerQueryResult)res).D as byte[]);
            m_form.ReportFile = WriteToExcel(data, m_objectType);
            ClientLogger.Debug(string.Format("Отчет [{0}] построен в файл {1} ({2})", m_objectType, m_form.ReportFile, m_format));
        }

        /// <summary>
        /// Книга Excel с данными отчета или печатной формы документа: заголовок и параметры (таблица data1),
        /// строки таблицы data, подписи (c_nastr); файл — в каталоге REPORTS кэша пользователя
        /// </summary>
        /// <returns>Имя файла книги</returns>
        public static string WriteToExcel(DataSet data, string code)
        {
            // Starts a new Excel instance with a new workbook and writes only to its first sheet.
            var excel = new Excel.ApplicationClass();
            Excel.Workbook book = excel.Workbooks.Add(Type.Missing);
            var sheet = (Excel.Worksheet)book.Worksheets.get_Item(1);
            DataTable nastr = data.Tables["c_nastr"];
            DataTable head = data.Tables["data1"];
            // A one-based row cursor that advances as each block is written.
            int row = 1;
            if (head != null && head.Rows.Count > 0)
            {
                // Each non-empty column of the first data1 row gets its own row in column A.
                // Without data1 rows, only the report code is written.
                foreach (DataColumn column in head.Columns)
                    if (!Misc.IsStringEmpty(head.Rows[0][column]))
                        Cell(sheet, row++, 1, head.Rows[0][column]);
            }
            else
                Cell(sheet, row++, 1, code);
            // Leaves one empty row before the table. For example, two header rows put the column
            // names on row 4.
            row++;
            DataTable table = data.Tables["data"];
            if (table != null)
            {
                for (int c = 0; c < table.Columns.Count; c++)
                    Cell(sheet, row, c + 1, table.Columns[c].ColumnName);
                foreach (DataRow r in table.Rows)
                {
                    row++;
                    for (int c = 0; c < table.Columns.Count; c++)
                        Cell(sheet, row, c + 1, r[c] is DBNull ? null : r[c]);
                }
                // Leaves one empty row after the last data row, so the signatures start two rows
                // below it.
                row += 2;
            }
            if (nastr != null)
                foreach (string[] sign in new[] { new[] { "Boss_FIO", "Руководитель" }, new[] { "Buh_FIO", "Главный бухгалтер" } })
                    foreach (DataRow r in nastr.Select(string.Format("Nastr='{0}'", sign[0])))
                        if (!Misc.IsStringEmpty(r["Value"]))
                            Cell(sheet, row++, 1, string.Format("{0} ____________ {1}", sign[1], r["Value"]));

            string name = code;
            // The file name comes from the templName setting without its extension, or else from
            // the report code.
            DataRow[] templ = nastr == null ? new DataRow[0] : nastr.Select("Nastr='templName'");
            if (templ.Length > 0 && !Misc.IsStringEmpty(templ[0]["Value"]))
                name = Path.GetFileNameWithoutExtension(Convert.ToString(templ[0]["Value"]));
            string folder = Path.Combine(Mapper.UserCachePath, "REPORTS");
            // Creates the REPORTS folder in the user cache when it is missing.
            Directory.CreateDirectory(folder);
#pragma warning disable 612
            // Warning 612, the obsolete-member warning, is suppressed only around this call.
            string file = Utils.GetUtcAppendedFileName(Path.Combine(folder, name + ".xls"));
#pragma warning restore 612
            book.SaveAs(file);
            // The workbook is saved first and then shown. The Excel instance is left open for the
            // user.
            excel.Visible = true;
            return file;
        }

        /// <summary>
        /// Row and column are one-based Excel indexes. Value2 writes the raw value.
        /// </summary>
        private static void Cell(Excel.Worksheet sheet, int row, int column, object value)
        {
            ((Excel.Range)sheet.Cells[row, column]).Value2 = value;
        }

        #endregion

        #region Вспомогательные

        /// <summary>
        /// Returns the value of the first row whose trimmed, upper-cased prop_code equals code, so
        /// code must already be upper case. "" means not found, and callers treat it as a missing
        /// value.
        /// </summary>
        private static string Prop(DataRow[] props, string code)
        {
            foreach (DataRow row in props)
                if (Convert.ToString(row["prop_code"]).Trim().ToUpper() == code)
                    return Convert.ToString(row["value"]);
            return "";
        }

        /// <summary>
        /// Caption lookup by link. An unknown link gives an empty caption.
        /// </summary>
        private static string NameOf(DataRow[] rows, int link)
        {
            foreach (DataRow row in rows)
                if (Convert.ToInt32(row["link"]) == link)
                    return Convert.ToString(row["name"]);
            return "";
        }

        /// <summary>
        /// Элемент списка: значение (link) и подпись
        /// </summary>
        private class ListItem
        {
            /// <summary>
            /// The link, compared as text. The combo box shows ToString, which is the caption.
            /// </summary>
            public readonly string Value;
            private readonly string m_text;

            public ListItem(string value, string text)
            {
                Value = value;
                m_text = text;
            }

            public override string ToString()
            {
                return m_text;
            }
        }

        #endregion
    }
}
