// Замена Infragistics UltraWinDataSource (stubs/Infragistics): UltraDataSource — привязываемый список строк
// (IBindingList + ITypedList) с колонками-дескрипторами, событиями ListChanged и сохранением в XML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using Infragistics.Win;

namespace Infragistics.Win.UltraWinDataSource
{
    /// <summary>Источник данных: одна полоса колонок и список строк UltraDataRow.</summary>
    public class UltraDataSource : Component, IBindingList, ITypedList, ISupportInitialize
    {
        readonly UltraDataBand band;
        readonly UltraDataRowsCollection rows;

        public UltraDataSource()
        {
            band = new UltraDataBand(this);
            rows = new UltraDataRowsCollection(this);
        }
        public UltraDataSource(IContainer container) : this() { if (container != null) container.Add(this); }

        public UltraDataBand Band { get { return band; } }
        public UltraDataRowsCollection Rows { get { return rows; } }
        public object Tag { get; set; }

        public event ListChangedEventHandler ListChanged;
        internal void OnListChanged(ListChangedType type, int index)
        {
            var h = ListChanged;
            if (h != null) h(this, new ListChangedEventArgs(type, index));
        }

        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>Сохраняет колонки и строки в XML-файл.</summary>
        public void SaveAsXml(string fileName)
        {
            var doc = new XmlDocument();
            var root = doc.AppendChild(doc.CreateElement("UltraDataSource"));
            var cols = root.AppendChild(doc.CreateElement("Columns"));
            foreach (UltraDataColumn c in band.Columns)
            {
                var e = (XmlElement)cols.AppendChild(doc.CreateElement("Column"));
                e.SetAttribute("Key", c.Key);
                e.SetAttribute("DataType", c.DataType.FullName);
                e.SetAttribute("ReadOnly", c.ReadOnly.ToString());
            }
            var rs = root.AppendChild(doc.CreateElement("Rows"));
            foreach (UltraDataRow r in rows)
            {
                var re = rs.AppendChild(doc.CreateElement("Row"));
                for (int i = 0; i < band.Columns.Count; i++)
                {
                    var ce = (XmlElement)re.AppendChild(doc.CreateElement("Cell"));
                    object v = r[i];
                    if (v == null || v is DBNull) ce.SetAttribute("Null", "true");
                    else ce.InnerText = Convert.ToString(v, CultureInfo.InvariantCulture);
                }
            }
            doc.Save(fileName);
        }

        /// <summary>Загружает колонки и строки, ранее сохранённые SaveAsXml (прежнее содержимое заменяется).</summary>
        public void LoadFromXml(string fileName)
        {
            var doc = new XmlDocument();
            doc.Load(fileName);
            rows.ClearSilently();
            band.Columns.ClearSilently();
            foreach (XmlElement e in doc.SelectNodes("/UltraDataSource/Columns/Column"))
            {
                var c = band.Columns.Add(e.GetAttribute("Key"));
                c.DataType = Type.GetType(e.GetAttribute("DataType")) ?? typeof(string);
                DefaultableBoolean ro;
                if (Enum.TryParse(e.GetAttribute("ReadOnly"), out ro)) c.ReadOnly = ro;
            }
            foreach (XmlElement re in doc.SelectNodes("/UltraDataSource/Rows/Row"))
            {
                var r = new UltraDataRow(this);
                int i = 0;
                foreach (XmlElement ce in re.SelectNodes("Cell"))
                {
                    if (i >= band.Columns.Count) break;
                    if (ce.GetAttribute("Null") != "true")
                        r.SetRaw(i, ConvertTo(ce.InnerText, band.Columns[i].DataType, CultureInfo.InvariantCulture));
                    i++;
                }
                rows.AddSilently(r);
            }
            OnListChanged(ListChangedType.PropertyDescriptorChanged, -1);
            OnListChanged(ListChangedType.Reset, -1);
        }

        internal static object ConvertTo(object value, Type type, CultureInfo culture)
        {
            if (value == null || value is DBNull || type == null || type == typeof(object) || type.IsInstanceOfType(value)) return value;
            var s = value as string;
            if (s != null && s.Length == 0 && type != typeof(string)) return null;
            try
            {
                Type t = Nullable.GetUnderlyingType(type) ?? type;
                if (t == typeof(string)) return Convert.ToString(value, culture);
                return Convert.ChangeType(value, t, culture);
            }
            catch (Exception) { return value; }
        }

        // --- ITypedList ---
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            var list = new List<PropertyDescriptor>();
            foreach (UltraDataColumn c in band.Columns) list.Add(new UltraDataColumnDescriptor(c));
            return new PropertyDescriptorCollection(list.ToArray());
        }
        public string GetListName(PropertyDescriptor[] listAccessors) { return band.Key; }

        // --- IList ---
        public object this[int index] { get { return rows[index]; } set { throw new NotSupportedException(); } }
        public bool IsReadOnly { get { return false; } }
        public bool IsFixedSize { get { return false; } }
        public int Count { get { return rows.Count; } }
        public object SyncRoot { get { return this; } }
        public bool IsSynchronized { get { return false; } }
        public int Add(object value) { var r = value as UltraDataRow; if (r == null) throw new ArgumentException("UltraDataRow expected"); rows.Insert(rows.Count, r); return rows.Count - 1; }
        public void Clear() { rows.Clear(); }
        public bool Contains(object value) { return rows.IndexOf(value as UltraDataRow) >= 0; }
        public int IndexOf(object value) { return rows.IndexOf(value as UltraDataRow); }
        public void Insert(int index, object value) { rows.Insert(index, (UltraDataRow)value); }
        public void Remove(object value) { rows.Remove(value as UltraDataRow); }
        public void RemoveAt(int index) { rows.RemoveAt(index); }
        public void CopyTo(Array array, int index) { foreach (var r in rows) array.SetValue(r, index++); }
        public IEnumerator GetEnumerator() { return rows.GetEnumerator(); }

        // --- IBindingList ---
        public bool AllowNew { get { return true; } }
        public bool AllowEdit { get { return true; } }
        public bool AllowRemove { get { return true; } }
        public bool SupportsChangeNotification { get { return true; } }
        public bool SupportsSearching { get { return false; } }
        public bool SupportsSorting { get { return false; } }
        public bool IsSorted { get { return false; } }
        public PropertyDescriptor SortProperty { get { return null; } }
        public ListSortDirection SortDirection { get { return ListSortDirection.Ascending; } }
        public object AddNew() { return rows.Add(); }
        public void AddIndex(PropertyDescriptor property) { }
        public void ApplySort(PropertyDescriptor property, ListSortDirection direction) { throw new NotSupportedException(); }
        public int Find(PropertyDescriptor property, object key) { throw new NotSupportedException(); }
        public void RemoveIndex(PropertyDescriptor property) { }
        public void RemoveSort() { }
    }

    /// <summary>Полоса источника: набор колонок.</summary>
    public class UltraDataBand
    {
        readonly UltraDataColumnsCollection columns;
        internal UltraDataBand(UltraDataSource owner) { columns = new UltraDataColumnsCollection(owner); Key = "Band 0"; }
        public string Key { get; set; }
        public UltraDataColumnsCollection Columns { get { return columns; } }
    }

    /// <summary>Колонка источника.</summary>
    public class UltraDataColumn
    {
        Type dataType = typeof(string);
        internal UltraDataColumn(string key) { Key = key; }
        public string Key { get; set; }
        public Type DataType { get { return dataType; } set { dataType = value ?? typeof(string); } }
        public DefaultableBoolean ReadOnly { get; set; }
        public object DefaultValue { get; set; }
        public object Tag { get; set; }
        public int Index { get; internal set; }
        public override string ToString() { return Key; }
    }

    public class UltraDataColumnsCollection : IEnumerable
    {
        readonly UltraDataSource owner;
        readonly List<UltraDataColumn> items = new List<UltraDataColumn>();
        internal UltraDataColumnsCollection(UltraDataSource owner) { this.owner = owner; }

        public int Count { get { return items.Count; } }
        public UltraDataColumn this[int index] { get { return items[index]; } }
        public UltraDataColumn this[string key]
        {
            get
            {
                int i = IndexOf(key);
                if (i < 0) throw new ArgumentException("Колонка не найдена: " + key);
                return items[i];
            }
        }
        public int IndexOf(string key)
        {
            for (int i = 0; i < items.Count; i++)
                if (string.Equals(items[i].Key, key, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }
        public bool Exists(string key) { return IndexOf(key) >= 0; }

        /// <summary>Добавляет колонку; существующие строки получают пустое значение.</summary>
        public UltraDataColumn Add(string key)
        {
            if (IndexOf(key) >= 0) throw new ArgumentException("Колонка уже есть: " + key);
            var c = new UltraDataColumn(key) { Index = items.Count };
            items.Add(c);
            foreach (UltraDataRow r in owner.Rows) r.GrowTo(items.Count);
            owner.OnListChanged(ListChangedType.PropertyDescriptorAdded, -1);
            return c;
        }
        public UltraDataColumn Add(string key, Type dataType) { var c = Add(key); c.DataType = dataType; return c; }
        internal void ClearSilently() { items.Clear(); }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class UltraDataRowsCollection : IEnumerable
    {
        readonly UltraDataSource owner;
        readonly List<UltraDataRow> items = new List<UltraDataRow>();
        internal UltraDataRowsCollection(UltraDataSource owner) { this.owner = owner; }

        public int Count { get { return items.Count; } }
        public UltraDataRow this[int index] { get { return items[index]; } }
        public int IndexOf(UltraDataRow row) { return row == null ? -1 : items.IndexOf(row); }

        /// <summary>Добавляет пустую строку в конец списка.</summary>
        public UltraDataRow Add()
        {
            var r = new UltraDataRow(owner);
            Insert(items.Count, r);
            return r;
        }
        public UltraDataRow Add(object[] values)
        {
            var r = new UltraDataRow(owner);
            for (int i = 0; values != null && i < values.Length && i < owner.Band.Columns.Count; i++) r.SetRaw(i, values[i]);
            Insert(items.Count, r);
            return r;
        }
        internal void Insert(int index, UltraDataRow r)
        {
            items.Insert(index, r);
            owner.OnListChanged(ListChangedType.ItemAdded, index);
        }
        internal void AddSilently(UltraDataRow r) { items.Add(r); }
        internal void ClearSilently() { items.Clear(); }
        public void Remove(UltraDataRow row) { int i = IndexOf(row); if (i >= 0) RemoveAt(i); }
        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
            owner.OnListChanged(ListChangedType.ItemDeleted, index);
        }
        public void Clear()
        {
            items.Clear();
            owner.OnListChanged(ListChangedType.Reset, -1);
        }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    /// <summary>Строка источника. Запись по индексу или ключу колонки сообщает источнику об изменении.</summary>
    public class UltraDataRow
    {
        readonly UltraDataSource owner;
        object[] values;
        internal UltraDataRow(UltraDataSource owner)
        {
            this.owner = owner;
            values = new object[owner.Band.Columns.Count];
        }
        public object Tag { get; set; }
        public UltraDataBand Band { get { return owner.Band; } }
        public int Index { get { return owner.Rows.IndexOf(this); } }

        public object this[int index]
        {
            get { GrowTo(owner.Band.Columns.Count); return values[index]; }
            set
            {
                GrowTo(owner.Band.Columns.Count);
                values[index] = UltraDataSource.ConvertTo(value, owner.Band.Columns[index].DataType, CultureInfo.CurrentCulture);
                int i = Index;
                if (i >= 0) owner.OnListChanged(ListChangedType.ItemChanged, i);
            }
        }
        public object this[string key]
        {
            get { return this[owner.Band.Columns.IndexOf(key)]; }
            set
            {
                int i = owner.Band.Columns.IndexOf(key);
                if (i < 0) throw new ArgumentException("Колонка не найдена: " + key);
                this[i] = value;
            }
        }
        public object GetCellValue(UltraDataColumn column) { return this[column.Index]; }
        public void SetCellValue(UltraDataColumn column, object value) { this[column.Index] = value; }

        internal void SetRaw(int index, object value) { GrowTo(owner.Band.Columns.Count); values[index] = value; }
        internal void GrowTo(int n) { if (values.Length < n) Array.Resize(ref values, n); }
    }

    /// <summary>Дескриптор колонки для привязки (DataGridView, UltraGrid).</summary>
    internal class UltraDataColumnDescriptor : PropertyDescriptor
    {
        readonly UltraDataColumn column;
        public UltraDataColumnDescriptor(UltraDataColumn column) : base(column.Key, null) { this.column = column; }
        public UltraDataColumn Column { get { return column; } }
        public override Type ComponentType { get { return typeof(UltraDataRow); } }
        public override bool IsReadOnly { get { return column.ReadOnly == DefaultableBoolean.True; } }
        public override Type PropertyType { get { return column.DataType; } }
        public override bool CanResetValue(object component) { return false; }
        public override object GetValue(object component) { return ((UltraDataRow)component)[column.Index]; }
        public override void ResetValue(object component) { }
        public override void SetValue(object component, object value) { ((UltraDataRow)component)[column.Index] = value is DBNull ? null : value; }
        public override bool ShouldSerializeValue(object component) { return false; }
    }
}
