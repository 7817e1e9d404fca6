/*
 * DocumentController only remembers the model and view given to Bind. DocumentView builds a
 * WinForms form from the schema's ControlsList. Header fields become text boxes with labels,
 * reference fields get a button for choosing from a dictionary, and grid descriptions become
 * DataGridViews bound directly to the model's DataTables. Draw fills m_controls and m_coords, so
 * EndEdit, Refresh, SetValue and GetControl act only on what the last Draw created. Text boxes
 * write back to the DocBase on Validated. Focus and selection events keep m_activeCoord current,
 * and DocBase reads it through GetActiveCoord to learn which row to delete.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Infragistics.Win.UltraWinToolTip;
using System.Windows.Forms;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.Interfaces;

namespace LanvoNo.SmartBudget.DocumentClasses
{
    /// <summary>
    /// Контроллер документа: хранит модель и отображение
    /// </summary>
    public class DocumentController : IDocControllerBase
    {
        /// <summary>
        /// Filled by Bind, which DocBase calls from its constructor; null until then.
        /// </summary>
        protected IDocBase m_model;
        protected IDocViewBase m_view;

        public void Bind(IDocBase document, IDocViewBase view)
        {
            m_model = document;
            m_view = view;
        }

        /// <summary>
        /// Called from DocBase.Init before the view's Init. It does nothing here.
        /// </summary>
        public virtual void Init()
        {
        }
    }

    /// <summary>
    /// Отображение документа: элементы формы (m_controls) по ControlsList схемы — поля шапки с подписями
    /// (место из ATTRIBUTES), у ссылок — кнопка выбора из справочника, таблицы строк — гриды
    /// </summary>
    public class DocumentView : IDocViewBase, IDrawable
    {
        /// <summary>
        /// Set by Bind, which DocBase calls from its constructor.
        /// </summary>
        protected IDocBase m_model;
        protected readonly List<IControl> m_controls = new List<IControl>();
        /// <summary>
        /// Only text boxes are registered here, each mapped to the coordinates it edits. Grids are
        /// not registered.
        /// </summary>
        private readonly Dictionary<Control, IDataCoordinates> m_coords = new Dictionary<Control, IDataCoordinates>();
        /// <summary>
        /// Stays empty until a field or a grid gains focus.
        /// </summary>
        private IDataCoordinates m_activeCoord = DataCoordinates.Empty;

        /// <summary>
        /// Формат, в котором даты показываются и читаются
        /// </summary>
        private const string DateFormat = "dd.MM.yyyy";

        /// <summary>
        /// Элемент формы: поле шапки или грид таблицы строк
        /// </summary>
        public class ViewControl : IControl
        {
            public ColumnDescription Definition;
            public Control Control;
        }

        public void Bind(IDocBase document)
        {
            m_model = document;
        }

        public virtual void Init()
        {
        }

        /// <summary>
        /// Документ отрисован в форме
        /// </summary>
        public bool IsDrawn
        {
            // Buttons count too, so a form that holds only buttons still counts as drawn.
            get { return m_controls.Count > 0; }
        }

        /// <summary>
        /// Элемент формы по коду (OBJ_CODE)
        /// </summary>
        public Control GetControl(string objCode)
        {
            // The type filter skips buttons. The first control with the code wins, and null comes
            // back before Draw or when nothing matches.
            foreach (ViewControl c in m_controls.OfType<ViewControl>())
                if (c.Definition.ObjCode == objCode)
                    return c.Control;
            return null;
        }

        #region Отрисовка

        public void Draw(Control container)
        {
            Draw(container, null);
        }

        public virtual void Draw(Control container, UltraToolTipManager uttm)
        {
            // The view uses DocBase members, so the bound model has to be a DocBase, or the cast
            // throws.
            var doc = (DocBase)m_model;
            // The container and both lists are cleared first, so a redraw replaces the old form
            // instead of adding to it.
            container.Controls.Clear();
            m_controls.Clear();
            m_coords.Clear();
            List<ColumnDescription> list = m_model.Schema.ControlsList;
            foreach (ColumnDescription d in list)
            {
                Dictionary<string, string> attr = ReadAttributes(d.Attributes);
                // Reads a numeric attribute by its lowercase name, or returns the given default.
                Func<string, int, int> num = (n, def) => attr.ContainsKey(n) ? int.Parse(attr[n]) : def;
                Control control;
                if (d.ClassName == "GRID_COLUMN_CLASS")
                    continue;
                if (d.ClassName == "BUTTON_CLASS")
                {
                    m_controls.Add(new Controls.ControlButton(d, container));
                    continue;
                }
                if (d.ClassName == "GRID_CLASS")
                    control = CreateGrid(doc, d, list.Where(c => c.ParentCode == d.ObjCode).ToList());
                else
                {
                    control = CreateField(doc, d);
                    // The label sits at x 10, three pixels below the field's top, and ends 15
                    // pixels before the field's left edge. Example: top 40 and left 180 give a
                    // label at (10, 43), 165 wide, and a field at (180, 40) sized 200 by 22 unless
                    // width or height are set.
                    container.Controls.Add(new Label { Text = d.Title, Left = 10, Top = num("top", 10) + 3, Width = num("left", 180) - 15, AutoEllipsis = true });
                }
                control.SetBounds(num("left", 10), num("top", 10), num("width", 200), num("height", 22));
                // With extendtoright the control keeps its left edge and stretches with the
                // container. extendtobottom takes effect only together with extendtoright.
                if (attr.ContainsKey("extendtoright"))
                    control.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right
                                     | (attr.ContainsKey("extendtobottom") ? AnchorStyles.Bottom : AnchorStyles.None);
                container.Controls.Add(control);
                m_controls.Add(new ViewControl { Definition = d, Control = control });
            }
        }

        private static Dictionary<string, string> ReadAttributes(string attributes)
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(attributes))
                return result;
            var xml = new XmlDocument();
            // Text before the first "<Attr" is dropped before parsing.
            xml.LoadXml(attributes.Substring(attributes.IndexOf("<Attr", StringComparison.Ordinal)));
            foreach (XmlElement prop in xml.SelectNodes("//prop"))
                result[prop.GetAttribute("name").ToLower()] = prop.InnerText;
            return result;
        }

        private Control CreateField(DocBase doc, ColumnDescription d)
        {
            var coord = new DataCoordinates(d.Alias, d.FieldData);
            // The box is named by ObjCode, the same code that GetControl matches through the
            // definition.
            var box = new TextBox { Name = d.ObjCode, Text = FormatValue(doc.GetValue(coord)) };
            m_coords[box] = coord;
            // Focus makes this field the active coordinate. Validated writes the text back when
            // focus leaves the box.
            box.Enter += delegate { m_activeCoord = coord; };
            box.Validated += delegate { WriteField(doc, coord, d, box); };
            // Only dict fields that have a dictionary code get the chooser. All other fields stay
            // as editable text.
            if (d.AspType != "dict" || string.IsNullOrEmpty(d.Dictionary))
                return box;
            // ссылка: наименование только для чтения и выбор из справочника
            box.ReadOnly = true;
            var button = new Button { Text = "...", Dock = DockStyle.Right, Width = 24 };
            button.Click += delegate { ChooseFromDictionary(doc, d, box); };
            // The button is docked inside the box and takes 24 pixels on its right side.
            box.Controls.Add(button);
            return box;
        }

        private static string FormatValue(object value)
        {
            // Dates use the same dd.MM.yyyy format that WriteField parses. Null shows as empty
            // text.
            return value is DateTime ? ((DateTime)value).ToString(DateFormat) : value == null ? "" : value.ToString();
        }

        private static void WriteField(DocBase doc, IDataCoordinates coord, ColumnDescription d, TextBox box)
        {
            // Read-only boxes are written only by the dictionary chooser. Text that has not
            // changed is not written again, so just leaving a field fires no column-change
            // handlers.
            if (box.ReadOnly || box.Text == FormatValue(doc.GetValue(coord)))
                return;
            object value = box.Text;
            // Blank text clears the value, which SetValue stores as DBNull.
            if (box.Text.Trim() == "")
                value = null;
            else if (d.AspType == "date")
            {
                DateTime date;
                // Parsing is exact and independent of culture. Bad input shows a warning and
                // leaves the model as it was, while the box keeps the typed text.
                if (!DateTime.TryParseExact(box.Text.Trim(), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    MessageBox.Show(string.Format("Неверная дата «{0}»", box.Text), "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                value = date;
            }
            else if (d.AspType == "number")
            {
                decimal number;
                // Commas become dots and spaces are removed before an invariant parse. Example: "1
                // 234,5" turns into "1234.5" and is stored as 1234.5.
                if (!decimal.TryParse(box.Text.Replace(",", ".").Replace(" ", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                {
                    MessageBox.Show(string.Format("Неверное число «{0}»", box.Text), "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                value = number;
            }
            // Other types are written as the raw text. When the model rejects the value, the box
            // shows what the model now holds.
            if (!doc.SetValue(coord, value))
                box.Text = FormatValue(doc.GetValue(coord));
        }

        /// <summary>
        /// Выбор значения ссылки из справочника: ключ в FIELD_KEY, наименование в FIELD_DATA
        /// </summary>
        private void ChooseFromDictionary(DocBase doc, ColumnDescription d, TextBox box)
        {
            var dict = new Dictionary(new DataCoordinates(d.Alias, d.FieldKey),
                                      new DictionaryCallParametres { DictionaryCode = d.Dictionary });
            dict.MarkerEnabled = false;
            dict.PreselectedValue = doc.GetText(new DataCoordinates(d.Alias, d.FieldKey));
            // Nothing changes if loading or showing the dictionary returns false.
            if (!dict.GetDictionaryWithProgress() || !dict.Show())
                return;
            // The key is written first and the display name second, each through SetValue, so
            // handlers run for both. The box text is set directly because WriteField skips
            // read-only boxes.
            doc.SetValue(new DataCoordinates(d.Alias, d.FieldKey), dict.Values[0]);
            doc.SetValue(new DataCoordinates(d.Alias, d.FieldData), dict.DisplayString);
            box.Text = dict.DisplayString;
        }

        private Control CreateGrid(DocBase doc, ColumnDescription d, List<ColumnDescription> columns)
        {
            // With no generated columns and no new-row line, the grid shows only schema columns,
            // and rows are added through the model.
            var grid = new DataGridView { Name = d.ObjCode, AutoGenerateColumns = false, AllowUserToAddRows = false };
            foreach (ColumnDescription c in columns)
                grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = c.FieldData, Name = c.FieldData, HeaderText = c.Title, ReadOnly = c.AspType == "dict" });
            // GetTable returns null for an unknown alias, which leaves the grid empty.
            grid.DataSource = doc.GetTable(d.Alias);
            grid.CellEnter += delegate(object s, DataGridViewCellEventArgs e)
                                  { m_activeCoord = new MultiRowCoord(d.Alias, grid.Columns[e.ColumnIndex].Name, e.RowIndex); };
            grid.Enter += delegate
                              {
                                  // Without a current cell the row is -1 and the field is empty,
                                  // so DocBase.DeleteRow finds no row and returns false.
                                  m_activeCoord = grid.CurrentCell != null
                                      ? new MultiRowCoord(d.Alias, grid.Columns[grid.CurrentCell.ColumnIndex].Name, grid.CurrentCell.RowIndex)
                                      : new MultiRowCoord(d.Alias, "", -1);
                              };
            // строка, выделенная заголовком, — текущая (Mono текущую ячейку при этом не переносит)
            grid.SelectionChanged += delegate
                                         {
                                             if (grid.SelectedRows.Count > 0)
                                                 m_activeCoord = new MultiRowCoord(d.Alias, "", grid.SelectedRows[0].Index);
                                         };
            grid.CellDoubleClick += delegate(object s, DataGridViewCellEventArgs e)
                                        {
                                            // Header cells report an index of -1 and are ignored.
                                            // The grid's columns were added in the same order as
                                            // the list, so the column index finds the matching
                                            // description.
                                            ColumnDescription c = e.ColumnIndex < 0 || e.RowIndex < 0 ? null : columns[e.ColumnIndex];
                                            if (c != null && c.AspType == "dict" && !string.IsNullOrEmpty(c.Dictionary))
                                                ChooseCell(doc, c, e.RowIndex);
                                        };
            grid.DataError += delegate(object s, DataGridViewDataErrorEventArgs e)
                                  {
                                      MessageBox.Show(string.Format("Неверное значение: {0}", e.Exception.Message), "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                      // правка отменяется: иначе ячейка остается в правке и ошибка показывается снова при уходе из нее
                                      grid.CancelEdit();
                                  };
            return grid;
        }

        private static void ChooseCell(DocBase doc, ColumnDescription c, int row)
        {
            // Works like ChooseFromDictionary for one grid row. It passes the grid's row index as
            // the table row number and sets no preselected value.
            var dict = new Dictionary(new MultiRowCoord(c.Alias, c.FieldKey, row),
                                      new DictionaryCallParametres { DictionaryCode = c.Dictionary });
            dict.MarkerEnabled = false;
            if (!dict.GetDictionaryWithProgress() || !dict.Show())
                return;
            doc.SetValue(new MultiRowCoord(c.Alias, c.FieldKey, row), dict.Values[0]);
            doc.SetValue(new MultiRowCoord(c.Alias, c.FieldData, row), dict.DisplayString);
        }

        #endregion

        /// <summary>
        /// Перенос правок из элементов в модель (перед сохранением)
        /// </summary>
        public void EndEdit()
        {
            // Grids commit any pending cell edit. Text boxes go through WriteField, which writes
            // only text that has changed.
            foreach (ViewControl c in m_controls.OfType<ViewControl>())
            {
                var grid = c.Control as DataGridView;
                if (grid != null)
                    grid.EndEdit();
                else if (c.Control is TextBox)
                    WriteField((DocBase)m_model, m_coords[c.Control], c.Definition, (TextBox)c.Control);
            }
        }

        /// <summary>
        /// Заполнение полей шапки значениями модели
        /// </summary>
        public void Refresh()
        {
            // Grids are rebound to the model's current tables, which is needed after ReplaceValues
            // swaps the DataSet.
            foreach (ViewControl c in m_controls.OfType<ViewControl>())
                if (c.Control is TextBox)
                    c.Control.Text = FormatValue(m_model.GetValue(m_coords[c.Control]));
                else if (c.Control is DataGridView)
                    ((DataGridView)c.Control).DataSource = ((DocBase)m_model).GetTable(c.Definition.Alias);
        }

        /// <summary>
        /// Значение, записанное в модель: поле шапки с этими координатами показывает его (гриды связаны с таблицами)
        /// </summary>
        public virtual bool SetValue(IDataCoordinates coord, object value)
        {
            // Matching ignores the row and the letter case of alias and field. The box is
            // refreshed from the model rather than from value, so it shows what was actually
            // stored, and the result is always true.
            foreach (KeyValuePair<Control, IDataCoordinates> c in m_coords)
                if (string.Equals(c.Value.Alias, coord.Alias, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(c.Value.Field, coord.Field, StringComparison.OrdinalIgnoreCase))
                    c.Key.Text = FormatValue(m_model.GetValue(c.Value));
            return true;
        }

        public virtual void ResizeContainer(Control container)
        {
        }

        public virtual IDataCoordinates GetActiveCoord()
        {
            return m_activeCoord;
        }

        /// <summary>
        /// Hook for subclasses; the base accepts every added row.
        /// </summary>
        public virtual bool OnAfterAddRow(IDataCoordinates coords)
        {
            return true;
        }

        public virtual bool OnAfterDeleteRow(IDataCoordinates coords)
        {
            // DocBase.DeleteRow returns this value after removing the row.
            return true;
        }
    }
}
