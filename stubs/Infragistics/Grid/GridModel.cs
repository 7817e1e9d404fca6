// Замена Infragistics UltraWinGrid (stubs/Infragistics): объектная модель грида — раскладка (DisplayLayout),
// полосы, колонки, строки и ячейки. Строки — устойчивые объекты (по одному на элемент списка), Value ячейки
// пишет прямо в источник данных, Text — отображаемый текст.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Xml;
using Infragistics.Win;
using Infragistics.Win.UltraWinDataSource;

namespace Infragistics.Win.UltraWinGrid
{
    /// <summary>Раскладка грида: полосы с колонками, Override и настройки дизайнера; сохранение колонок в XML.</summary>
    public class UltraGridLayout
    {
        readonly UltraGridOverride over = new UltraGridOverride();
        readonly GroupByBox groupByBox = new GroupByBox();
        readonly BandsCollection bands;
        AutoFitStyle autoFitStyle;

        internal UltraGridLayout(UltraGridBase grid)
        {
            Grid = grid;
            bands = new BandsCollection(this);
        }
        internal UltraGridBase Grid { get; private set; }

        public UltraGridOverride Override { get { return over; } }
        public BandsCollection Bands { get { return bands; } }
        public GroupByBox GroupByBox { get { return groupByBox; } }
        public AutoFitStyle AutoFitStyle
        {
            get { return autoFitStyle; }
            set { autoFitStyle = value; if (Grid != null) Grid.LayoutChanged(true); }
        }
        public Appearance Appearance { get; set; }
        public int MaxColScrollRegions { get; set; }
        public int MaxRowScrollRegions { get; set; }
        public DefaultableBoolean CaptionVisible { get; set; }
        public ScrollBounds ScrollBounds { get; set; }
        public ScrollStyle ScrollStyle { get; set; }
        public ViewStyleBand ViewStyleBand { get; set; }
        public UIElementBorderStyle BorderStyle { get; set; }
        public int InterBandSpacing { get; set; }

        /// <summary>Сохраняет раскладку колонок (скрытие, ширина, заголовок, порядок) в XML-файл.</summary>
        public void SaveAsXml(string fileName)
        {
            var doc = new XmlDocument();
            var root = doc.AppendChild(doc.CreateElement("GridLayout"));
            foreach (UltraGridBand b in bands)
            {
                var be = (XmlElement)root.AppendChild(doc.CreateElement("Band"));
                be.SetAttribute("Index", b.Index.ToString(CultureInfo.InvariantCulture));
                be.SetAttribute("Key", b.Key ?? "");
                foreach (UltraGridColumn c in b.Columns)
                {
                    var ce = (XmlElement)be.AppendChild(doc.CreateElement("Column"));
                    ce.SetAttribute("Key", c.Key);
                    ce.SetAttribute("Hidden", c.Hidden ? "true" : "false");
                    ce.SetAttribute("Width", c.Width.ToString(CultureInfo.InvariantCulture));
                    ce.SetAttribute("Caption", c.Header.Caption ?? "");
                    ce.SetAttribute("VisiblePosition", c.Header.VisiblePosition.ToString(CultureInfo.InvariantCulture));
                }
            }
            doc.Save(fileName);
        }

        /// <summary>Применяет раскладку колонок, сохранённую SaveAsXml, к колонкам с теми же ключами.</summary>
        public void LoadFromXml(string fileName)
        {
            var doc = new XmlDocument();
            doc.Load(fileName);
            if (doc.DocumentElement == null || doc.DocumentElement.Name != "GridLayout")
                throw new FormatException("Неизвестный формат файла раскладки: " + fileName);
            foreach (XmlElement be in doc.DocumentElement.SelectNodes("Band"))
            {
                int bi;
                if (!int.TryParse(be.GetAttribute("Index"), NumberStyles.Integer, CultureInfo.InvariantCulture, out bi) || bi >= bands.Count) continue;
                var band = bands[bi];
                foreach (XmlElement ce in be.SelectNodes("Column"))
                {
                    int ci = band.Columns.IndexOf(ce.GetAttribute("Key"));
                    if (ci < 0) continue;
                    var c = band.Columns[ci];
                    int n;
                    c.Hidden = ce.GetAttribute("Hidden") == "true";
                    if (int.TryParse(ce.GetAttribute("Width"), NumberStyles.Integer, CultureInfo.InvariantCulture, out n) && n > 0) c.Width = n;
                    if (ce.HasAttribute("Caption")) c.Header.Caption = ce.GetAttribute("Caption");
                    if (int.TryParse(ce.GetAttribute("VisiblePosition"), NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) c.Header.VisiblePosition = n;
                }
            }
            if (Grid != null) Grid.LayoutChanged(true);
        }
    }

    public class BandsCollection : IEnumerable<UltraGridBand>
    {
        readonly UltraGridLayout layout;
        readonly List<UltraGridBand> items = new List<UltraGridBand>();
        internal BandsCollection(UltraGridLayout layout)
        {
            this.layout = layout;
            items.Add(new UltraGridBand(layout, null, ""));
        }
        public int Count { get { return items.Count; } }
        public UltraGridBand this[int index] { get { return items[index]; } }
        public UltraGridBand this[string key]
        {
            get { foreach (var b in items) if (string.Equals(b.Key, key, StringComparison.OrdinalIgnoreCase)) return b; return null; }
        }
        /// <summary>Оставляет count полос (первая сохраняется всегда).</summary>
        internal UltraGridBand Ensure(int index, UltraGridBand parent, string key)
        {
            if (index < items.Count) { items[index].Key = key; return items[index]; }
            var b = new UltraGridBand(layout, parent, key);
            items.Add(b);
            return b;
        }
        internal void Truncate(int count) { while (items.Count > Math.Max(1, count)) items.RemoveAt(items.Count - 1); }
        public IEnumerator<UltraGridBand> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    /// <summary>Полоса: уровень иерархии данных (таблица или дочерняя таблица по DataRelation).</summary>
    public class UltraGridBand
    {
        readonly ColumnsCollection columns;
        readonly SummarySettingsCollection summaries;
        internal readonly Dictionary<object, UltraGridRow> RowCache = new Dictionary<object, UltraGridRow>();
        /// <summary>
        /// Each band has at most one child band and one relation here, whereas Infragistics allows
        /// several child bands under one band.
        /// </summary>
        internal DataRelation ChildRelation;   // связь к дочерней полосе
        internal UltraGridBand ChildBand;

        internal UltraGridBand(UltraGridLayout layout, UltraGridBand parent, string key)
        {
            Layout = layout; ParentBand = parent; Key = key;
            columns = new ColumnsCollection(this);
            summaries = new SummarySettingsCollection(this);
        }
        internal UltraGridLayout Layout { get; private set; }
        public string Key { get; internal set; }
        public int Index { get { int i = 0; foreach (var b in Layout.Bands) { if (b == this) return i; i++; } return -1; } }
        public UltraGridBand ParentBand { get; private set; }
        public ColumnsCollection Columns { get { return columns; } }
        public SummarySettingsCollection Summaries { get { return summaries; } }
        public bool Hidden { get; set; }
        public object Tag { get; set; }

        internal void Changed() { if (Layout.Grid != null) Layout.Grid.LayoutChanged(false); }
        internal void Structure() { if (Layout.Grid != null) Layout.Grid.LayoutChanged(true); }

        /// <summary>Устойчивый объект строки для элемента списка (создаётся при первом обращении).</summary>
        internal UltraGridRow GetRow(object item, List<UltraGridRow> created)
        {
            object key = KeyOf(item);
            UltraGridRow row;
            if (!RowCache.TryGetValue(key, out row))
            {
                row = new UltraGridRow(this);
                RowCache[key] = row;
                if (created != null) created.Add(row);
            }
            row.listObject = item;
            return row;
        }
        internal static object KeyOf(object item)
        {
            var drv = item as DataRowView;
            return drv != null ? (object)drv.Row : item;
        }
    }

    /// <summary>Колонки полосы: по ключу (без учёта регистра), по номеру; Add добавляет несвязанную колонку.</summary>
    public class ColumnsCollection : IEnumerable<UltraGridColumn>
    {
        readonly UltraGridBand band;
        readonly List<UltraGridColumn> items = new List<UltraGridColumn>();
        internal ColumnsCollection(UltraGridBand band) { this.band = band; }

        public UltraGridBand Band { get { return band; } }
        public int Count { get { return items.Count; } }
        public UltraGridColumn this[int index] { get { return items[index]; } }
        public UltraGridColumn this[string key]
        {
            get
            {
                int i = IndexOf(key);
                if (i < 0) throw new ArgumentException("Колонка '" + key + "' не найдена в полосе");
                return items[i];
            }
        }
        public int IndexOf(string key)
        {
            for (int i = 0; i < items.Count; i++)
                if (string.Equals(items[i].Key, key, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }
        public int IndexOf(UltraGridColumn column) { return items.IndexOf(column); }
        public bool Exists(string key) { return IndexOf(key) >= 0; }

        /// <summary>Добавляет несвязанную колонку (или возвращает уже существующую с таким ключом).</summary>
        public UltraGridColumn Add(string key)
        {
            int i = IndexOf(key);
            if (i >= 0) return items[i];
            var c = new UltraGridColumn(band, key);
            c.Header.VisiblePosition = items.Count;
            items.Add(c);
            band.Structure();
            return c;
        }
        public UltraGridColumn Add(string key, string caption)
        {
            var c = Add(key);
            c.Header.Caption = caption;
            return c;
        }
        public void Remove(UltraGridColumn column) { if (items.Remove(column)) band.Structure(); }

        /// <summary>Сводит колонки с полями источника: совпавшие по ключу сохраняют настройки,
        /// связанные колонки без поля удаляются, несвязанные остаются.</summary>
        internal void Bind(List<KeyValuePair<PropertyDescriptor, DataColumn>> fields)
        {
            var result = new List<UltraGridColumn>();
            foreach (var f in fields)
            {
                int i = f.Value != null ? items.FindIndex(x => x.DataColumn == f.Value) : -1;
                if (i < 0) i = IndexOf(f.Key.Name);
                if (i >= 0 && result.Contains(items[i])) i = -1;
                UltraGridColumn c = i >= 0 ? items[i] : new UltraGridColumn(band, f.Key.Name);
                if (i < 0) c.Header.VisiblePosition = result.Count;
                c.Key = f.Key.Name;
                c.Descriptor = f.Key;
                c.DataColumn = f.Value;
                result.Add(c);
            }
            foreach (var c in items)
                if (c.Descriptor == null && !result.Contains(c)) result.Add(c);
            items.Clear();
            items.AddRange(result);
        }
        internal void Unbind()
        {
            items.RemoveAll(c => c.Descriptor != null);
        }

        public IEnumerator<UltraGridColumn> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public class ColumnHeader
    {
        readonly UltraGridColumn column;
        string caption;
        int visiblePosition;
        Appearance appearance;
        internal ColumnHeader(UltraGridColumn column) { this.column = column; }
        public UltraGridColumn Column { get { return column; } }
        /// <summary>Заголовок; по умолчанию Caption колонки DataTable или ключ.</summary>
        public string Caption
        {
            get { return caption ?? (column.DataColumn != null ? column.DataColumn.Caption : column.Key); }
            set { caption = value; column.Band.Changed(); }
        }
        public int VisiblePosition { get { return visiblePosition; } set { visiblePosition = value; column.Band.Changed(); } }
        public Appearance Appearance { get { if (appearance == null) appearance = new Appearance(); return appearance; } set { appearance = value; } }
        public string ToolTipText { get; set; }
    }

    /// <summary>Колонка полосы: связанная с полем источника или несвязанная (значения хранятся в строках).</summary>
    public class UltraGridColumn
    {
        readonly UltraGridBand band;
        readonly ColumnHeader header;
        bool hidden;
        int width = 100, minWidth, maxWidth;
        ColumnStyle style;
        string format;
        Type unboundType = typeof(string);
        Appearance cellAppearance;

        internal PropertyDescriptor Descriptor;
        internal DataColumn DataColumn;

        internal UltraGridColumn(UltraGridBand band, string key)
        {
            this.band = band; Key = key;
            header = new ColumnHeader(this);
        }
        public string Key { get; internal set; }
        public int Index { get { return band.Columns.IndexOf(this); } }
        public UltraGridBand Band { get { return band; } }
        public ColumnHeader Header { get { return header; } }
        public bool IsBound { get { return Descriptor != null; } }
        public object Tag { get; set; }

        public bool Hidden { get { return hidden; } set { hidden = value; band.Changed(); } }
        public int Width { get { return width; } set { width = Math.Max(1, value); band.Changed(); } }
        public int MinWidth { get { return minWidth; } set { minWidth = value; band.Changed(); } }
        public int MaxWidth { get { return maxWidth; } set { maxWidth = value; } }
        public ColumnStyle Style { get { return style; } set { style = value; band.Structure(); } }
        public string Format { get { return format; } set { format = value; band.Changed(); } }
        public CellClickAction CellClickAction { get; set; }
        public Activation CellActivation { get; set; }
        public bool AutoEdit { get; set; }
        public ColumnAutoSizeMode AutoSizeMode { get; set; }
        public Appearance CellAppearance { get { if (cellAppearance == null) cellAppearance = new Appearance(); return cellAppearance; } set { cellAppearance = value; } }
        public string NullText { get; set; }

        /// <summary>Тип данных поля (для несвязанной колонки — string, если не задан).</summary>
        public Type DataType
        {
            get { return Descriptor != null ? Descriptor.PropertyType : unboundType; }
            set { if (Descriptor == null && value != null) unboundType = value; }
        }

        internal bool IsCheckBox
        {
            get
            {
                if (style == ColumnStyle.CheckBox || style == ColumnStyle.TriStateCheckBox) return true;
                return style == ColumnStyle.Default && (DataType == typeof(bool) || DataType == typeof(bool?));
            }
        }
        internal bool IsReadOnly { get { return Descriptor != null && Descriptor.IsReadOnly; } }
        internal CellClickAction ClickActionResolved
        {
            get { return CellClickAction != CellClickAction.Default ? CellClickAction : band.Layout.Override.CellClickAction; }
        }

        /// <summary>Видимые колонки полосы в порядке показа.</summary>
        internal List<UltraGridColumn> VisibleOrdered()
        {
            var list = new List<UltraGridColumn>();
            foreach (var c in band.Columns) if (!c.Hidden) list.Add(c);
            list.Sort((a, b) => a.Header.VisiblePosition != b.Header.VisiblePosition
                ? a.Header.VisiblePosition.CompareTo(b.Header.VisiblePosition) : a.Index.CompareTo(b.Index));
            return list;
        }

        /// <summary>Первая/последняя видимая колонка полосы или соседняя с этой в порядке показа.</summary>
        public UltraGridColumn GetRelatedVisibleColumn(VisibleRelation relation)
        {
            var list = VisibleOrdered();
            if (list.Count == 0) return null;
            int i = list.IndexOf(this);
            switch (relation)
            {
                case VisibleRelation.First: return list[0];
                case VisibleRelation.Last: return list[list.Count - 1];
                case VisibleRelation.Next:
                    if (i >= 0) return i + 1 < list.Count ? list[i + 1] : null;
                    foreach (var c in list) if (c.Header.VisiblePosition > header.VisiblePosition) return c;
                    return null;
                default:
                    if (i >= 0) return i > 0 ? list[i - 1] : null;
                    for (int k = list.Count - 1; k >= 0; k--) if (list[k].Header.VisiblePosition < header.VisiblePosition) return list[k];
                    return null;
            }
        }
        public override string ToString() { return Key; }
    }

    /// <summary>Строки одного уровня в порядке показа.</summary>
    public class RowsCollection : IEnumerable<UltraGridRow>
    {
        internal readonly List<UltraGridRow> items;
        internal RowsCollection(UltraGridBand band, UltraGridRow parentRow, List<UltraGridRow> items)
        {
            Band = band; ParentRow = parentRow; this.items = items;
        }
        public UltraGridBand Band { get; private set; }
        public UltraGridRow ParentRow { get; private set; }
        public int Count { get { return items.Count; } }
        public UltraGridRow this[int index] { get { return items[index]; } }
        public int IndexOf(UltraGridRow row) { return items.IndexOf(row); }
        /// <summary>Строка по номеру элемента в привязанном списке (null, если такой нет).</summary>
        public UltraGridRow GetRowWithListIndex(int listIndex)
        {
            foreach (var r in items) if (r.ListIndex == listIndex) return r;
            return null;
        }
        public UltraGridRow[] All { get { return items.ToArray(); } }
        public IEnumerator<UltraGridRow> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public class ChildBandsCollection : IEnumerable<UltraGridChildBand>
    {
        readonly List<UltraGridChildBand> items = new List<UltraGridChildBand>();
        internal ChildBandsCollection(UltraGridRow row)
        {
            // The collection holds at most one child band, taken from the band's single ChildBand,
            // unlike Infragistics, where a row can have several child bands.
            if (row.Band.ChildBand != null) items.Add(new UltraGridChildBand(row, row.Band.ChildBand));
        }
        public int Count { get { return items.Count; } }
        public UltraGridChildBand this[int index] { get { return items[index]; } }
        public UltraGridChildBand this[string key] { get { foreach (var c in items) if (string.Equals(c.Band.Key, key, StringComparison.OrdinalIgnoreCase)) return c; return null; } }
        public IEnumerator<UltraGridChildBand> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    /// <summary>Дочерние строки одной строки в одной дочерней полосе.</summary>
    public class UltraGridChildBand
    {
        readonly UltraGridRow parent;
        internal UltraGridChildBand(UltraGridRow parent, UltraGridBand band) { this.parent = parent; Band = band; }
        public UltraGridBand Band { get; private set; }
        public UltraGridRow ParentRow { get { return parent; } }
        public RowsCollection Rows { get { return parent.GetChildRows(); } }
    }

    /// <summary>Строка грида. Один объект на элемент списка: сравнение по ссылке.</summary>
    public class UltraGridRow
    {
        readonly UltraGridBand band;
        Dictionary<UltraGridColumn, UltraGridCell> cells;
        internal Dictionary<UltraGridColumn, object> Unbound;
        Appearance appearance;
        Activation activation;
        bool expanded;
        internal object listObject;
        internal int listIndex = -1, index = -1;
        internal UltraGridRow parentRow;

        internal UltraGridRow(UltraGridBand band) { this.band = band; }
        public UltraGridBand Band { get { return band; } }
        /// <summary>Номер строки в порядке показа среди строк своего уровня.</summary>
        public int Index { get { return index; } }
        /// <summary>Номер элемента в привязанном списке.</summary>
        public int ListIndex { get { return listIndex; } }
        /// <summary>Привязанный элемент: DataRowView для таблицы, UltraDataRow для UltraDataSource.</summary>
        public object ListObject { get { return listObject; } }
        public UltraGridRow ParentRow { get { return parentRow; } }
        public CellsCollection Cells { get { return new CellsCollection(this); } }
        public Appearance Appearance
        {
            get { if (appearance == null) { appearance = new Appearance(); appearance.Changed += (s, e) => Invalidate(); } return appearance; }
            set { appearance = value; Invalidate(); }
        }
        internal bool HasAppearance { get { return appearance != null; } }
        public Activation Activation { get { return activation; } set { activation = value; Invalidate(); } }
        public ChildBandsCollection ChildBands { get { return new ChildBandsCollection(this); } }
        /// <summary>
        /// Always true here, including for the group-by and filter row subclasses, whereas in
        /// Infragistics those rows report false.
        /// </summary>
        public bool IsDataRow { get { return true; } }
        public bool Hidden { get; set; }
        public object Tag { get; set; }
        public bool IsActiveRow { get { var g = Grid; return g != null && g.ActiveRow == this; } }
        public bool Selected
        {
            get { var g = Grid; return g != null && g.IsRowSelected(this); }
            set { var g = Grid; if (g != null) g.SelectRow(this, value); }
        }
        /// <summary>Раскрыта ли строка (показаны ли дочерние строки).</summary>
        public bool Expanded
        {
            get { return expanded; }
            set { if (expanded == value) return; expanded = value; var g = Grid; if (g != null) g.RefreshDisplay(); }
        }
        internal UltraGridBase Grid { get { return band.Layout.Grid; } }
        internal DataRow DataRow
        {
            get { var drv = listObject as DataRowView; return drv != null ? drv.Row : listObject as DataRow; }
        }

        /// <summary>Есть ли у строки дочерние строки.</summary>
        public bool HasChild() { return band.ChildBand != null && GetChildRows().Count > 0; }
        /// <summary>
        /// The includeHidden argument is ignored, and hidden child rows are counted like any
        /// others.
        /// </summary>
        public bool HasChild(bool includeHidden) { return HasChild(); }
        internal RowsCollection GetChildRows()
        {
            var g = Grid;
            return g != null ? g.GetChildRows(this) : new RowsCollection(band.ChildBand, this, new List<UltraGridRow>());
        }

        /// <summary>Завершает правку строки и записывает её в источник.</summary>
        public bool Update()
        {
            var g = Grid;
            if (g != null) g.CommitEdit();
            var drv = listObject as DataRowView;
            if (drv != null && drv.IsEdit) drv.EndEdit();
            return true;
        }
        public void Refresh() { Invalidate(); }
        internal void Invalidate() { var g = Grid; if (g != null) g.InvalidateView(); }

        internal UltraGridCell GetCell(UltraGridColumn column)
        {
            if (column == null) throw new ArgumentNullException("column");
            if (column.Band != band)
            {
                int i = band.Columns.IndexOf(column.Key);
                if (i < 0) throw new ArgumentException("Колонка '" + column.Key + "' не принадлежит полосе строки");
                column = band.Columns[i];
            }
            if (cells == null) cells = new Dictionary<UltraGridColumn, UltraGridCell>();
            UltraGridCell c;
            if (!cells.TryGetValue(column, out c)) { c = new UltraGridCell(this, column); cells[column] = c; }
            return c;
        }
        internal UltraGridCell FindCell(UltraGridColumn column) { UltraGridCell c = null; if (cells != null) cells.TryGetValue(column, out c); return c; }
    }

    /// <summary>Строка группы (группировка не строится; тип нужен для проверок is).</summary>
    public class UltraGridGroupByRow : UltraGridRow
    {
        /// <summary>
        /// Nothing in this model creates group-by rows, and Rows always gives an empty collection,
        /// whereas in Infragistics a group-by row holds the rows of its group.
        /// </summary>
        internal UltraGridGroupByRow(UltraGridBand band) : base(band) { }
        public RowsCollection Rows { get { return new RowsCollection(Band, this, new List<UltraGridRow>()); } }
    }

    /// <summary>Строка фильтра (в замене не создаётся; тип нужен для проверок is).</summary>
    public class UltraGridFilterRow : UltraGridRow
    {
        /// <summary>
        /// Nothing in this model creates filter rows.
        /// </summary>
        internal UltraGridFilterRow(UltraGridBand band) : base(band) { }
    }

    public class CellsCollection : IEnumerable<UltraGridCell>
    {
        readonly UltraGridRow row;
        internal CellsCollection(UltraGridRow row) { this.row = row; }
        public int Count { get { return row.Band.Columns.Count; } }
        public UltraGridCell this[int index] { get { return row.GetCell(row.Band.Columns[index]); } }
        public UltraGridCell this[string key] { get { return row.GetCell(row.Band.Columns[key]); } }
        public UltraGridCell this[UltraGridColumn column] { get { return row.GetCell(column); } }
        public int IndexOf(string key) { return row.Band.Columns.IndexOf(key); }
        public bool Exists(string key) { return IndexOf(key) >= 0; }
        public IEnumerator<UltraGridCell> GetEnumerator() { foreach (var c in row.Band.Columns) yield return row.GetCell(c); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Ячейка: Value читает и пишет поле источника, Text — показываемый текст
    /// (для флажков "True"/"False"; во время правки — ещё не сохранённый текст).</summary>
    public class UltraGridCell
    {
        readonly UltraGridRow row;
        readonly UltraGridColumn column;
        Appearance appearance;
        ColumnStyle style;

        internal UltraGridCell(UltraGridRow row, UltraGridColumn column) { this.row = row; this.column = column; }
        public UltraGridRow Row { get { return row; } }
        public UltraGridColumn Column { get { return column; } }
        public UltraGridBand Band { get { return row.Band; } }
        public Appearance Appearance
        {
            get { if (appearance == null) { appearance = new Appearance(); appearance.Changed += (s, e) => row.Invalidate(); } return appearance; }
            set { appearance = value; row.Invalidate(); }
        }
        internal bool HasAppearance { get { return appearance != null; } }
        public ColumnStyle Style { get { return style; } set { style = value; row.Invalidate(); } }
        internal ColumnStyle StyleResolved { get { return style != ColumnStyle.Default ? style : column.Style; } }
        internal bool IsCheckBox { get { return style == ColumnStyle.Default ? column.IsCheckBox : (style == ColumnStyle.CheckBox || style == ColumnStyle.TriStateCheckBox); } }
        public Activation Activation { get; set; }
        public object Tag { get; set; }
        public bool IsInEditMode { get { var g = row.Grid; return g != null && g.IsEditing(this); } }

        /// <summary>Значение поля; запись сразу попадает в источник данных.</summary>
        public object Value
        {
            get
            {
                if (column.Descriptor == null)
                {
                    object v;
                    return row.Unbound != null && row.Unbound.TryGetValue(column, out v) ? v : null;
                }
                var dr = row.DataRow;
                if (dr != null && column.DataColumn != null)
                {
                    if (dr.RowState == DataRowState.Deleted || dr.RowState == DataRowState.Detached) return DBNull.Value;
                    return dr[column.DataColumn];
                }
                return row.ListObject == null ? null : column.Descriptor.GetValue(row.ListObject);
            }
            set
            {
                if (column.Descriptor == null)
                {
                    if (row.Unbound == null) row.Unbound = new Dictionary<UltraGridColumn, object>();
                    row.Unbound[column] = value;
                    row.Invalidate();
                    return;
                }
                var dr = row.DataRow;
                if (dr != null && column.DataColumn != null)
                {
                    object v = UltraDataSource.ConvertTo(value, column.DataColumn.DataType, CultureInfo.CurrentCulture);
                    dr[column.DataColumn] = v ?? DBNull.Value;
                }
                else if (row.ListObject != null)
                    column.Descriptor.SetValue(row.ListObject, UltraDataSource.ConvertTo(value, column.DataType, CultureInfo.CurrentCulture));
                row.Invalidate();
            }
        }

        /// <summary>Показываемый текст ячейки.</summary>
        public string Text
        {
            get
            {
                var g = row.Grid;
                string pending;
                if (g != null && g.TryGetEditText(this, out pending)) return pending;
                return FormatValue(Value);
            }
        }

        internal string FormatValue(object v)
        {
            if (IsCheckBox) return ToBool(v) ? "True" : "False";
            if (v == null || v is DBNull) return column.NullText ?? "";
            var f = v as IFormattable;
            if (f != null && !string.IsNullOrEmpty(column.Format)) return f.ToString(column.Format, CultureInfo.CurrentCulture);
            if (v is DateTime) return ((DateTime)v).ToShortDateString();
            return Convert.ToString(v, CultureInfo.CurrentCulture);
        }

        internal static bool ToBool(object v)
        {
            if (v == null || v is DBNull) return false;
            if (v is bool) return (bool)v;
            if (v is System.Windows.Forms.CheckState) return (System.Windows.Forms.CheckState)v == System.Windows.Forms.CheckState.Checked;
            var s = v as string;
            if (s != null)
            {
                s = s.Trim();
                bool b;
                if (bool.TryParse(s, out b)) return b;
                return s == "1" || s.Equals("да", StringComparison.OrdinalIgnoreCase);
            }
            try { return Convert.ToDecimal(v) != 0; } catch (Exception) { return false; }
        }
        public override string ToString() { return Text; }
    }

    /// <summary>Выделенные элементы грида.</summary>
    public class Selected
    {
        /// <summary>
        /// Only selected rows are exposed, whereas Infragistics' Selected also gives the selected
        /// cells and columns.
        /// </summary>
        readonly UltraGridBase grid;
        internal Selected(UltraGridBase grid) { this.grid = grid; }
        public SelectedRowsCollection Rows { get { return new SelectedRowsCollection(grid.GetSelectedRows()); } }
    }

    public class SelectedRowsCollection : IEnumerable<UltraGridRow>
    {
        readonly List<UltraGridRow> items;
        internal SelectedRowsCollection(List<UltraGridRow> items) { this.items = items; }
        public int Count { get { return items.Count; } }
        public UltraGridRow this[int index] { get { return items[index]; } }
        public UltraGridRow[] All { get { return items.ToArray(); } }
        public IEnumerator<UltraGridRow> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }
}
