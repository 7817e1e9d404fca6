// Замена Infragistics UltraWinGrid (stubs/Infragistics): элемент UltraGrid на основе DataGridView в виртуальном
// режиме. Источник: DataTable/DataView, DataSet со связями (иерархия полос, дочерние строки раскрываются "+"),
// UltraDataSource или любой IList. События InitializeRow, CellChange, DoubleClickRow, AfterRowActivate и др.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win;

namespace Infragistics.Win.UltraWinGrid
{
    /// <summary>Основа грида: данные, раскладка, строки и активная строка; показ — во вложенном DataGridView.</summary>
    public class UltraGridBase : Control, ISupportInitialize
    {
        internal const int Indent = 16;
        readonly GridView view;
        readonly Panel footer;
        readonly UltraGridLayout layout;
        object dataSource;
        string dataMember = "";
        IList list;
        readonly List<DataTable> hookedTables = new List<DataTable>();
        RowsCollection rows;
        readonly List<UltraGridRow> display = new List<UltraGridRow>();
        readonly HashSet<UltraGridRow> expandable = new HashSet<UltraGridRow>();
        UltraGridRow activeRow;
        UltraGridColumn sortColumn;
        bool sortDescending, firingInit, rebuilding, rebuildPending, syncing;
        int suppress, updateLevel;
        Control editingControl;

        public UltraGridBase()
        {
            layout = new UltraGridLayout(this);
            rows = new RowsCollection(layout.Bands[0], null, new List<UltraGridRow>());
            view = new GridView
            {
                Dock = DockStyle.Fill, VirtualMode = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect, BackgroundColor = SystemColors.Window,
                BorderStyle = System.Windows.Forms.BorderStyle.None, RowHeadersWidth = 24, AllowUserToResizeRows = false,
                AutoGenerateColumns = false, EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2
            };
            view.RowTemplate.Height = 20;
            footer = new Panel { Dock = DockStyle.Bottom, Height = 22, Visible = false, BackColor = SystemColors.Control };
            Controls.Add(view);
            Controls.Add(footer);

            view.CellValueNeeded += OnCellValueNeeded;
            view.CellValuePushed += OnCellValuePushed;
            view.CellFormatting += OnCellFormatting;
            view.CellPainting += OnCellPainting;
            view.CellBeginEdit += OnCellBeginEdit;
            view.CellEndEdit += (s, e) => DetachEditingControl();
            view.CurrentCellChanged += OnCurrentCellChanged;
            view.CurrentCellDirtyStateChanged += OnDirtyStateChanged;
            view.EditingControlShowing += OnEditingControlShowing;
            view.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0 && e.RowIndex < display.Count) OnDoubleClickRow(new DoubleClickRowEventArgs(display[e.RowIndex])); };
            view.RowHeaderMouseDoubleClick += (s, e) => { if (e.RowIndex >= 0 && e.RowIndex < display.Count) OnDoubleClickRow(new DoubleClickRowEventArgs(display[e.RowIndex])); };
            view.CellMouseClick += OnCellMouseClick;
            view.CellContentClick += OnCellContentClick;
            view.ColumnHeaderMouseClick += OnColumnHeaderMouseClick;
            view.ColumnWidthChanged += OnColumnWidthChanged;
            view.ColumnDisplayIndexChanged += OnColumnDisplayIndexChanged;
            view.Scroll += (s, e) => footer.Invalidate();
            view.DataError += (s, e) => { e.ThrowException = false; };
            footer.Paint += OnFooterPaint;

            view.MouseDown += (s, e) => OnMouseDown(e);
            view.MouseUp += (s, e) => OnMouseUp(e);
            view.MouseClick += (s, e) => OnMouseClick(e);
            view.MouseDoubleClick += (s, e) => OnMouseDoubleClick(e);
            view.Click += (s, e) => OnClick(e);
            view.DoubleClick += (s, e) => OnDoubleClick(e);
            view.KeyDown += (s, e) => OnKeyDown(e);
            view.KeyUp += (s, e) => OnKeyUp(e);
            view.KeyPress += (s, e) => OnKeyPress(e);
        }

        // ---------------- публичные члены ----------------

        public UltraGridLayout DisplayLayout { get { return layout; } }
        /// <summary>Строки верхней полосы в порядке показа.</summary>
        public RowsCollection Rows { get { return rows; } }
        public Selected Selected { get { return new Selected(this); } }
        /// <summary>
        /// UpdateMode is only stored and never read in this stub, unlike Infragistics, where it
        /// decides when row edits are written back to the data source.
        /// </summary>
        public UpdateMode UpdateMode { get; set; }

        public object DataSource
        {
            get { return dataSource; }
            set
            {
                if (value != null && ReferenceEquals(value, dataSource)) { RequestRebuild(); return; }
                Bind(value);
            }
        }
        public string DataMember
        {
            get { return dataMember; }
            set { dataMember = value ?? ""; if (dataSource != null) Bind(dataSource); }
        }
        public void SetDataBinding(object source, string member) { dataMember = member ?? ""; Bind(source); }

        /// <summary>Активная строка; установка из кода делает строку текущей и вызывает AfterRowActivate.</summary>
        public UltraGridRow ActiveRow
        {
            get { return activeRow; }
            // Setting ActiveRow here raises only AfterRowActivate, and nothing can cancel the
            // change; Infragistics first raises a cancelable BeforeRowActivate.
            set
            {
                if (value == activeRow) return;
                if (value != null && value.parentRow != null && !value.parentRow.Expanded) value.parentRow.Expanded = true;
                activeRow = value;
                SyncCurrentCell();
                OnAfterRowActivate(EventArgs.Empty);
            }
        }
        /// <summary>
        /// ActiveCell is read-only in this stub and is taken from the DataGridView's current cell,
        /// unlike Infragistics, where assigning ActiveCell activates that cell.
        /// </summary>
        public UltraGridCell ActiveCell
        {
            get { var c = view.CurrentCell; return c == null ? null : CellAt(c.RowIndex, c.ColumnIndex); }
        }

        public void BeginUpdate() { updateLevel++; }
        public void EndUpdate() { if (updateLevel > 0) updateLevel--; InvalidateView(); }
        /// <summary>Записывает в источник незавершённую правку.</summary>
        public void UpdateData()
        {
            CommitEdit();
            foreach (var r in rows)
            {
                var drv = r.ListObject as DataRowView;
                if (drv != null && drv.IsEdit) drv.EndEdit();
            }
        }
        public void BeginInit() { updateLevel++; }
        public void EndInit() { if (updateLevel > 0) updateLevel--; SyncColumns(); }

        // ---------------- события ----------------

        public event InitializeRowEventHandler InitializeRow;
        public event InitializeLayoutEventHandler InitializeLayout;
        public event CellEventHandler CellChange;
        public event CellEventHandler AfterCellUpdate;
        public event CellEventHandler ClickCellButton;
        public event DoubleClickRowEventHandler DoubleClickRow;
        public event EventHandler AfterRowActivate;

        protected virtual void OnInitializeRow(InitializeRowEventArgs e) { var h = InitializeRow; if (h != null) h(this, e); }
        protected virtual void OnInitializeLayout(InitializeLayoutEventArgs e) { var h = InitializeLayout; if (h != null) h(this, e); }
        protected virtual void OnCellChange(CellEventArgs e) { var h = CellChange; if (h != null) h(this, e); }
        protected virtual void OnAfterCellUpdate(CellEventArgs e) { var h = AfterCellUpdate; if (h != null) h(this, e); }
        protected virtual void OnClickCellButton(CellEventArgs e) { var h = ClickCellButton; if (h != null) h(this, e); }
        protected virtual void OnDoubleClickRow(DoubleClickRowEventArgs e) { var h = DoubleClickRow; if (h != null) h(this, e); }
        protected virtual void OnAfterRowActivate(EventArgs e) { var h = AfterRowActivate; if (h != null) h(this, e); }

        protected override void OnContextMenuStripChanged(EventArgs e) { base.OnContextMenuStripChanged(e); view.ContextMenuStrip = ContextMenuStrip; }
        protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); view.Focus(); }
        protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); SyncColumns(); }

        // ---------------- привязка ----------------

        void Bind(object source)
        {
            Unhook();
            dataSource = source;
            list = null;
            DataTable table = null;
            var set = source as DataSet;
            if (set != null)
            {
                if (dataMember.Length > 0 && set.Tables.Contains(dataMember)) table = set.Tables[dataMember];
                else foreach (DataTable t in set.Tables) if (t.ParentRelations.Count == 0) { table = t; break; }
                if (table == null && set.Tables.Count > 0) table = set.Tables[0];
            }
            else if (source is DataTable) table = (DataTable)source;
            else if (source is DataView) { list = (DataView)source; table = ((DataView)source).Table; }
            if (table != null && list == null) list = table.DefaultView;
            if (list == null && source != null) list = ListBindingHelper.GetList(source, dataMember) as IList;

            var bands = layout.Bands;
            var band = bands[0];
            band.Key = table != null ? table.TableName : (source is UltraWinDataSource.UltraDataSource ? ((UltraWinDataSource.UltraDataSource)source).Band.Key : "");
            band.RowCache.Clear();
            if (list != null) band.Columns.Bind(Fields(list, table)); else band.Columns.Unbind();
            int n = 1;
            DataTable pt = table;
            // Only the first child relation of each table becomes a band, and the chain stops at
            // eight bands; Infragistics makes a child band for every relation of a table, and its
            // depth limit comes from the layout's MaxBandDepth setting.
            while (pt != null && pt.ChildRelations.Count > 0 && n < 8)
            {
                var rel = pt.ChildRelations[0];
                var cb = bands.Ensure(n, band, rel.RelationName);
                cb.RowCache.Clear();
                cb.Columns.Bind(Fields(rel.ChildTable.DefaultView, rel.ChildTable));
                band.ChildRelation = rel; band.ChildBand = cb;
                rel.ChildTable.RowChanged += OnChildRowChanged;
                rel.ChildTable.RowDeleted += OnChildRowChanged;
                rel.ChildTable.TableCleared += OnChildTableCleared;
                hookedTables.Add(rel.ChildTable);
                band = cb; pt = rel.ChildTable; n++;
            }
            band.ChildRelation = null; band.ChildBand = null;
            bands.Truncate(n);

            var bl = list as IBindingList;
            if (bl != null) bl.ListChanged += OnListChanged;
            activeRow = null;
            sortColumn = null;
            SyncColumns();
            RebuildRows();
            OnInitializeLayout(new InitializeLayoutEventArgs(layout));
        }

        void Unhook()
        {
            var bl = list as IBindingList;
            if (bl != null) bl.ListChanged -= OnListChanged;
            foreach (var t in hookedTables)
            {
                t.RowChanged -= OnChildRowChanged;
                t.RowDeleted -= OnChildRowChanged;
                t.TableCleared -= OnChildTableCleared;
            }
            hookedTables.Clear();
        }

        static List<KeyValuePair<PropertyDescriptor, DataColumn>> Fields(IList source, DataTable table)
        {
            var result = new List<KeyValuePair<PropertyDescriptor, DataColumn>>();
            foreach (PropertyDescriptor pd in ListBindingHelper.GetListItemProperties(source))
            {
                if (typeof(IList).IsAssignableFrom(pd.PropertyType)) continue;   // связи DataRelation
                DataColumn dc = table != null && table.Columns.Contains(pd.Name) ? table.Columns[pd.Name] : null;
                result.Add(new KeyValuePair<PropertyDescriptor, DataColumn>(pd, dc));
            }
            return result;
        }

        void OnListChanged(object sender, ListChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                if (IsHandleCreated) BeginInvoke(new ListChangedEventHandler(OnListChanged), sender, e);
                return;
            }
            if (!ReferenceEquals(sender, list)) return;
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemChanged:
                    if (e.NewIndex >= 0 && e.NewIndex < list.Count)
                    {
                        UltraGridRow r;
                        if (layout.Bands[0].RowCache.TryGetValue(UltraGridBand.KeyOf(list[e.NewIndex]), out r))
                        {
                            if (!firingInit) FireInit(r, true);
                            InvalidateView();
                            return;
                        }
                    }
                    break;
                case ListChangedType.PropertyDescriptorAdded:
                case ListChangedType.PropertyDescriptorDeleted:
                case ListChangedType.PropertyDescriptorChanged:
                    var dv = list as DataView;
                    layout.Bands[0].Columns.Bind(Fields(list, dv != null ? dv.Table : null));
                    SyncColumns();
                    break;
            }
            RequestRebuild();
        }

        void OnChildRowChanged(object sender, DataRowChangeEventArgs e)
        {
            if (InvokeRequired) return;
            if (e.Action == DataRowAction.Change && !firingInit)
            {
                foreach (var b in layout.Bands)
                {
                    UltraGridRow r;
                    if (b.RowCache.TryGetValue(e.Row, out r)) { FireInit(r, true); InvalidateView(); return; }
                }
            }
            if (e.Action == DataRowAction.Add || e.Action == DataRowAction.Delete || e.Action == DataRowAction.Rollback)
                RequestRebuild();
            else InvalidateView();
        }
        void OnChildTableCleared(object sender, DataTableClearEventArgs e) { if (!InvokeRequired) RequestRebuild(); }

        // ---------------- строки ----------------

        void RequestRebuild()
        {
            if (rebuilding || firingInit) { rebuildPending = true; return; }
            RebuildRows();
        }

        void RebuildRows()
        {
            var band = layout.Bands[0];
            var created = new List<UltraGridRow>();
            var items = new List<UltraGridRow>();
            rebuilding = true;
            try
            {
                var alive = new HashSet<object>();
                if (list != null)
                    for (int i = 0; i < list.Count; i++)
                    {
                        object item = list[i];
                        var row = band.GetRow(item, created);
                        row.listIndex = i; row.parentRow = null;
                        alive.Add(UltraGridBand.KeyOf(item));
                        items.Add(row);
                    }
                var dead = new List<object>();
                foreach (var k in band.RowCache.Keys) if (!alive.Contains(k)) dead.Add(k);
                foreach (var k in dead) band.RowCache.Remove(k);
                if (sortColumn != null && sortColumn.Band == band)
                {
                    var col = sortColumn; int sign = sortDescending ? -1 : 1;
                    items.Sort((a, b) =>
                    {
                        int c = CompareValues(a.Cells[col].Value, b.Cells[col].Value) * sign;
                        return c != 0 ? c : a.listIndex.CompareTo(b.listIndex);
                    });
                }
                for (int i = 0; i < items.Count; i++) items[i].index = i;
                rows = new RowsCollection(band, null, items);
                if (activeRow != null)
                {
                    var root = activeRow;
                    while (root.parentRow != null) root = root.parentRow;
                    if (root.Band != band || !band.RowCache.ContainsValue(root)) activeRow = null;
                }
            }
            finally { rebuilding = false; }
            FireInit(created);
            RefreshDisplay();
        }

        static int CompareValues(object a, object b)
        {
            bool na = a == null || a is DBNull, nb = b == null || b is DBNull;
            if (na || nb) return na == nb ? 0 : (na ? -1 : 1);
            try { return Comparer.Default.Compare(a, b); }
            catch (ArgumentException) { return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture); }
        }

        void FireInit(List<UltraGridRow> created) { foreach (var r in created) FireInit(r, false); }
        void FireInit(UltraGridRow row, bool reInit)
        {
            bool old = firingInit;
            firingInit = true;
            try { OnInitializeRow(new InitializeRowEventArgs(row, reInit)); }
            finally { firingInit = old; }
            if (!firingInit && rebuildPending) { rebuildPending = false; RebuildRows(); }
        }

        /// <summary>Дочерние строки строки (по DataRelation), объекты строк устойчивы.</summary>
        internal RowsCollection GetChildRows(UltraGridRow parent)
        {
            var cb = parent.Band.ChildBand;
            var rel = parent.Band.ChildRelation;
            var items = new List<UltraGridRow>();
            var created = new List<UltraGridRow>();
            var drv = parent.ListObject as DataRowView;
            if (cb != null && rel != null && drv != null && drv.Row.RowState != DataRowState.Deleted && drv.Row.RowState != DataRowState.Detached)
            {
                DataView cv = drv.CreateChildView(rel);
                for (int i = 0; i < cv.Count; i++)
                {
                    var r = cb.GetRow(cv[i], created);
                    r.listIndex = i; r.index = i; r.parentRow = parent;
                    items.Add(r);
                }
            }
            FireInit(created);
            return new RowsCollection(cb, parent, items);
        }

        /// <summary>Перестраивает список показываемых строк (верхние и раскрытые дочерние).</summary>
        internal void RefreshDisplay()
        {
            if (rebuilding) { rebuildPending = true; return; }
            rebuilding = true;
            try
            {
                display.Clear();
                expandable.Clear();
                foreach (var r in rows)
                {
                    if (r.Hidden) continue;
                    display.Add(r);
                    AddChildren(r);
                }
                suppress++;
                try
                {
                    int n = view.ColumnCount > 0 ? display.Count : 0;
                    if (view.RowCount != n) { if (view.RowCount > n) view.RowCount = n; else view.RowCount = n; }
                }
                catch (Exception) { }
                finally { suppress--; }
            }
            finally { rebuilding = false; }
            SyncCurrentCell();
            InvalidateView();
            if (rebuildPending) { rebuildPending = false; RebuildRows(); }
        }

        void AddChildren(UltraGridRow row)
        {
            if (row.Band.ChildBand == null) return;
            var ch = GetChildRows(row);
            if (ch.Count == 0) return;
            expandable.Add(row);
            if (!row.Expanded) return;
            foreach (var c in ch) { if (c.Hidden) continue; display.Add(c); AddChildren(c); }
        }

        static int Level(UltraGridRow r) { int n = 0; while (r.parentRow != null) { n++; r = r.parentRow; } return n; }

        // ---------------- вид ----------------

        internal void InvalidateView()
        {
            if (updateLevel > 0) return;
            view.Invalidate();
            if (footer.Visible) footer.Invalidate();
        }

        internal void LayoutChanged(bool structural) { if (!syncing) SyncColumns(); }

        bool ColumnEditable(UltraGridColumn c)
        {
            if (c.IsReadOnly || c.CellActivation != Activation.AllowEdit) return false;
            if (layout.Override.AllowUpdate == DefaultableBoolean.False) return false;
            var a = c.ClickActionResolved;
            return a != CellClickAction.CellSelect && a != CellClickAction.RowSelect;
        }

        bool CanEdit(UltraGridCell cell)
        {
            return cell != null && ColumnEditable(cell.Column) && cell.Row.Activation == Activation.AllowEdit && cell.Activation == Activation.AllowEdit;
        }

        /// <summary>Приводит колонки DataGridView к колонкам верхней полосы.</summary>
        void SyncColumns()
        {
            if (syncing) return;
            var cols = layout.Bands[0].Columns;
            bool same = view.ColumnCount == cols.Count;
            for (int i = 0; same && i < cols.Count; i++)
                same = view.Columns[i].Tag == cols[i] && (view.Columns[i] is DataGridViewCheckBoxColumn) == cols[i].IsCheckBox
                       && (view.Columns[i] is DataGridViewButtonColumn) == IsButton(cols[i]);
            syncing = true;
            suppress++;
            try
            {
                if (!same)
                {
                    view.RowCount = 0;
                    view.Columns.Clear();
                    var arr = new DataGridViewColumn[cols.Count];
                    for (int i = 0; i < cols.Count; i++)
                    {
                        var c = cols[i];
                        DataGridViewColumn dc = c.IsCheckBox ? new DataGridViewCheckBoxColumn()
                            : IsButton(c) ? (DataGridViewColumn)new DataGridViewButtonColumn() : new DataGridViewTextBoxColumn();
                        dc.Name = c.Key; dc.Tag = c; dc.SortMode = DataGridViewColumnSortMode.Programmatic;
                        arr[i] = dc;
                    }
                    view.Columns.AddRange(arr);
                }
                bool fill = layout.AutoFitStyle == AutoFitStyle.ResizeAllColumns;
                var ov = layout.Override;
                for (int i = 0; i < cols.Count; i++)
                {
                    var c = cols[i]; var dc = view.Columns[i];
                    dc.HeaderText = c.Header.Caption;
                    dc.Visible = !c.Hidden;
                    dc.ReadOnly = !ColumnEditable(c);
                    dc.MinimumWidth = Math.Max(2, c.MinWidth);
                    if (fill) { dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill; dc.FillWeight = Math.Max(1, Math.Min(c.Width, 5000)); }
                    else
                    {
                        dc.AutoSizeMode = c.AutoSizeMode == ColumnAutoSizeMode.VisibleRows || c.AutoSizeMode == ColumnAutoSizeMode.AllRowsInBand
                            ? DataGridViewAutoSizeColumnMode.DisplayedCells : DataGridViewAutoSizeColumnMode.NotSet;
                        if (dc.AutoSizeMode == DataGridViewAutoSizeColumnMode.NotSet) dc.Width = Math.Max(dc.MinimumWidth, c.Width);
                    }
                    var ha = c.Header.Appearance.TextHAlign;
                    dc.HeaderCell.Style.Alignment = ha == HAlign.Center ? DataGridViewContentAlignment.MiddleCenter
                        : ha == HAlign.Right ? DataGridViewContentAlignment.MiddleRight : DataGridViewContentAlignment.MiddleLeft;
                }
                var order = new List<UltraGridColumn>(cols);
                order.Sort((a, b) => a.Header.VisiblePosition != b.Header.VisiblePosition
                    ? a.Header.VisiblePosition.CompareTo(b.Header.VisiblePosition) : a.Index.CompareTo(b.Index));
                for (int k = 0; k < order.Count; k++) view.Columns[order[k].Index].DisplayIndex = k;
                view.RowHeadersVisible = ov.RowSelectors != DefaultableBoolean.False;
                view.AllowUserToOrderColumns = ov.AllowColMoving != AllowColMoving.NotAllowed;
                view.AllowUserToResizeColumns = ov.AllowColSizing != AllowColSizing.None;
                view.MultiSelect = ov.SelectTypeRow != SelectType.Single && ov.SelectTypeRow != SelectType.SingleAutoDrag && ov.SelectTypeRow != SelectType.None;
                view.AutoSizeColumnsMode = fill ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
                int n = view.ColumnCount > 0 ? display.Count : 0;
                if (view.RowCount != n) view.RowCount = n;
            }
            catch (Exception) { }
            finally { suppress--; syncing = false; }
            footer.Visible = layout.Bands[0].Summaries.Count > 0;
            SyncCurrentCell();
            InvalidateView();
        }

        static bool IsButton(UltraGridColumn c) { return c.Style == ColumnStyle.Button; }

        void SyncCurrentCell()
        {
            if (syncing || rebuilding) return;
            suppress++;
            try
            {
                int di = activeRow == null ? -1 : display.IndexOf(activeRow);
                if (di < 0) { if (view.CurrentCell != null) view.CurrentCell = null; return; }
                if (view.CurrentCell != null && view.CurrentCell.RowIndex == di) return;
                int ci = FirstVisibleColumn();
                if (ci >= 0 && di < view.RowCount) view.CurrentCell = view[ci, di];
            }
            catch (Exception) { }
            finally { suppress--; }
        }

        int FirstVisibleColumn()
        {
            int best = -1;
            foreach (DataGridViewColumn c in view.Columns)
                if (c.Visible && (best < 0 || c.DisplayIndex < view.Columns[best].DisplayIndex)) best = c.Index;
            return best;
        }

        UltraGridRow RowAt(int rowIndex) { return rowIndex >= 0 && rowIndex < display.Count ? display[rowIndex] : null; }

        UltraGridColumn ColumnFor(UltraGridRow row, int colIndex)
        {
            if (row == null || colIndex < 0 || colIndex >= view.ColumnCount) return null;
            var c = view.Columns[colIndex].Tag as UltraGridColumn;
            if (c == null || c.Band == row.Band) return c;
            int i = row.Band.Columns.IndexOf(c.Key);
            return i < 0 ? null : row.Band.Columns[i];
        }

        UltraGridCell CellAt(int rowIndex, int colIndex)
        {
            var row = RowAt(rowIndex);
            var col = ColumnFor(row, colIndex);
            return col == null ? null : row.GetCell(col);
        }

        void OnCellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            try
            {
                var cell = CellAt(e.RowIndex, e.ColumnIndex);
                if (cell == null) { e.Value = null; return; }
                if (view.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn) e.Value = UltraGridCell.ToBool(cell.Value);
                else if (view.Columns[e.ColumnIndex] is DataGridViewButtonColumn) e.Value = cell.FormatValue(cell.Value);
                else e.Value = cell.FormatValue(cell.Value);
            }
            catch (Exception) { e.Value = null; }
        }

        void OnCellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            var cell = CellAt(e.RowIndex, e.ColumnIndex);
            if (!CanEdit(cell)) return;
            object v = e.Value;
            if (v is System.Windows.Forms.CheckState) v = (System.Windows.Forms.CheckState)v == System.Windows.Forms.CheckState.Checked;
            var s = v as string;
            if (s != null && (cell.StyleResolved == ColumnStyle.Date || cell.StyleResolved == ColumnStyle.DateTime))
            {
                DateTime d;
                if (DateTime.TryParse(s, out d)) v = cell.Column.DataType == typeof(DateTime) ? (object)d : (cell.StyleResolved == ColumnStyle.Date ? d.ToShortDateString() : d.ToString());
            }
            try { cell.Value = v; }
            catch (Exception) { System.Media.SystemSounds.Beep.Play(); return; }
            OnAfterCellUpdate(new CellEventArgs(cell));
            footer.Invalidate();
        }

        void OnCellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (!CanEdit(CellAt(e.RowIndex, e.ColumnIndex))) e.Cancel = true;
        }

        // Флажок: щелчок переключает значение ячейки (.NET — через "грязное" состояние, Mono — в OnContentClick);
        // в обоих случаях после этого приходит CellContentClick: там CellChange с новым текстом и запись в источник.
        void OnDirtyStateChanged(object sender, EventArgs e) { }

        void OnCheckBoxContentClick(int rowIndex, int colIndex)
        {
            var cell = CellAt(rowIndex, colIndex);
            if (cell == null || !CanEdit(cell)) return;
            OnCellChange(new CellEventArgs(cell));
            try
            {
                view.CommitEdit(DataGridViewDataErrorContexts.Commit);
                if (view.IsCurrentCellInEditMode) view.EndEdit();
            }
            catch (Exception) { }
        }

        void OnEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            DetachEditingControl();
            editingControl = e.Control;
            if (editingControl != null) editingControl.TextChanged += OnEditingTextChanged;
        }
        void DetachEditingControl()
        {
            if (editingControl != null) editingControl.TextChanged -= OnEditingTextChanged;
            editingControl = null;
        }
        void OnEditingTextChanged(object sender, EventArgs e)
        {
            var cur = view.CurrentCell;
            if (cur == null || !view.IsCurrentCellInEditMode) return;
            var cell = CellAt(cur.RowIndex, cur.ColumnIndex);
            if (cell != null) OnCellChange(new CellEventArgs(cell));
        }

        internal bool IsEditing(UltraGridCell cell)
        {
            var cur = view.CurrentCell;
            return cur != null && view.IsCurrentCellInEditMode && CellAt(cur.RowIndex, cur.ColumnIndex) == cell;
        }

        /// <summary>Текст правки, ещё не записанный в источник (для CellChange).</summary>
        internal bool TryGetEditText(UltraGridCell cell, out string text)
        {
            text = null;
            var cur = view.CurrentCell;
            if (cur == null || !(view.IsCurrentCellInEditMode || view.IsCurrentCellDirty)) return false;
            if (CellAt(cur.RowIndex, cur.ColumnIndex) != cell) return false;
            object v;
            try { v = cur.EditedFormattedValue; } catch (Exception) { return false; }
            text = cell.IsCheckBox ? (UltraGridCell.ToBool(v) ? "True" : "False") : Convert.ToString(v);
            return true;
        }

        internal void CommitEdit()
        {
            try
            {
                if (view.IsCurrentCellInEditMode) view.EndEdit();
                else if (view.IsCurrentCellDirty) view.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
            catch (Exception) { }
        }

        void OnCurrentCellChanged(object sender, EventArgs e)
        {
            if (suppress > 0 || syncing || rebuilding) return;
            var cur = view.CurrentCell;
            var row = cur == null ? null : RowAt(cur.RowIndex);
            if (row == activeRow) return;
            activeRow = row;
            OnAfterRowActivate(EventArgs.Empty);
        }

        internal List<UltraGridRow> GetSelectedRows()
        {
            var idx = new List<int>();
            foreach (DataGridViewRow r in view.SelectedRows) idx.Add(r.Index);
            idx.Sort();
            var result = new List<UltraGridRow>();
            foreach (int i in idx) if (i >= 0 && i < display.Count) result.Add(display[i]);
            return result;
        }
        internal bool IsRowSelected(UltraGridRow row)
        {
            int di = display.IndexOf(row);
            return di >= 0 && di < view.RowCount && (view.Rows.GetRowState(di) & DataGridViewElementStates.Selected) != 0;
        }
        internal void SelectRow(UltraGridRow row, bool selected)
        {
            int di = display.IndexOf(row);
            if (di >= 0 && di < view.RowCount) view.Rows[di].Selected = selected;
        }

        static Color Opaque(Color c)
        {
            if (c.A == 255) return c;
            int a = c.A;
            return Color.FromArgb((c.R * a + 255 * (255 - a)) / 255, (c.G * a + 255 * (255 - a)) / 255, (c.B * a + 255 * (255 - a)) / 255);
        }

        void OnCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            var row = RowAt(e.RowIndex);
            if (row == null) return;
            var col = ColumnFor(row, e.ColumnIndex);
            var cell = col == null ? null : row.FindCell(col);
            Color back = Color.Empty, fore = Color.Empty;
            if (cell != null && cell.HasAppearance) { back = cell.Appearance.BackColor; fore = cell.Appearance.ForeColor; }
            if (back.IsEmpty && row.HasAppearance) back = row.Appearance.BackColor;
            if (fore.IsEmpty && row.HasAppearance) fore = row.Appearance.ForeColor;
            if (!back.IsEmpty) e.CellStyle.BackColor = Opaque(back);
            if (!fore.IsEmpty) e.CellStyle.ForeColor = Opaque(fore);
            if (col != null)
            {
                var ha = cell != null && cell.HasAppearance && cell.Appearance.TextHAlign != HAlign.Default ? cell.Appearance.TextHAlign : col.CellAppearance.TextHAlign;
                if (ha == HAlign.Center) e.CellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                else if (ha == HAlign.Right) e.CellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            }
            if (layout.Bands.Count > 1 && e.ColumnIndex == FirstVisibleColumn())
            {
                var p = e.CellStyle.Padding;
                e.CellStyle.Padding = new Padding(Indent * (Level(row) + 1), p.Top, p.Right, p.Bottom);
            }
        }

        void OnCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            var row = RowAt(e.RowIndex);
            if (row == null || e.ColumnIndex < 0) return;
            var col = ColumnFor(row, e.ColumnIndex);
            var cell = col == null ? null : row.FindCell(col);
            Image img = cell != null && cell.HasAppearance ? Appearance.ResolveImage(cell.Appearance.Image, null) : null;
            bool glyph = expandable.Contains(row) && e.ColumnIndex == FirstVisibleColumn();
            if (img == null && !glyph) return;
            e.Paint(e.ClipBounds, DataGridViewPaintParts.All);
            var b = e.CellBounds;
            if (img != null)
            {
                var a = cell.Appearance;
                int x = a.ImageHAlign == HAlign.Center ? b.X + (b.Width - img.Width) / 2 : a.ImageHAlign == HAlign.Right ? b.Right - img.Width - 2 : b.X + 2;
                int y = a.ImageVAlign == VAlign.Top ? b.Y + 1 : a.ImageVAlign == VAlign.Bottom ? b.Bottom - img.Height - 1 : b.Y + (b.Height - img.Height) / 2;
                e.Graphics.DrawImage(img, x, y, img.Width, img.Height);
            }
            if (glyph)
            {
                var r = new Rectangle(b.X + Indent * Level(row) + 3, b.Y + (b.Height - 9) / 2, 8, 8);
                e.Graphics.FillRectangle(Brushes.White, r);
                e.Graphics.DrawRectangle(Pens.Gray, r);
                e.Graphics.DrawLine(Pens.Black, r.X + 2, r.Y + 4, r.Right - 2, r.Y + 4);
                if (!row.Expanded) e.Graphics.DrawLine(Pens.Black, r.X + 4, r.Y + 2, r.X + 4, r.Bottom - 2);
            }
            e.Handled = true;
        }

        void OnCellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            var row = RowAt(e.RowIndex);
            if (row == null || !expandable.Contains(row) || e.ColumnIndex != FirstVisibleColumn()) return;
            if (e.X < Indent * (Level(row) + 1)) row.Expanded = !row.Expanded;
        }

        void OnCellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex < 0 || e.RowIndex < 0) return;
            if (view.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn) { OnCheckBoxContentClick(e.RowIndex, e.ColumnIndex); return; }
            if (!(view.Columns[e.ColumnIndex] is DataGridViewButtonColumn)) return;
            var cell = CellAt(e.RowIndex, e.ColumnIndex);
            if (cell != null) OnClickCellButton(new CellEventArgs(cell));
        }

        void OnColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || layout.Override.HeaderClickAction == HeaderClickAction.Select) return;
            var col = view.Columns[e.ColumnIndex].Tag as UltraGridColumn;
            if (col == null) return;
            sortDescending = sortColumn == col && !sortDescending;
            sortColumn = col;
            foreach (DataGridViewColumn c in view.Columns) c.HeaderCell.SortGlyphDirection = SortOrder.None;
            view.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection = sortDescending ? SortOrder.Descending : SortOrder.Ascending;
            CommitEdit();
            RebuildRows();
        }

        void OnColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            footer.Invalidate();
            if (syncing || layout.AutoFitStyle == AutoFitStyle.ResizeAllColumns) return;
            var col = e.Column.Tag as UltraGridColumn;
            if (col == null) return;
            syncing = true;
            try { col.Width = e.Column.Width; } finally { syncing = false; }
        }

        void OnColumnDisplayIndexChanged(object sender, DataGridViewColumnEventArgs e)
        {
            footer.Invalidate();
            if (syncing) return;
            syncing = true;
            try
            {
                foreach (DataGridViewColumn c in view.Columns)
                {
                    var col = c.Tag as UltraGridColumn;
                    if (col != null) col.Header.VisiblePosition = c.DisplayIndex;
                }
            }
            finally { syncing = false; }
        }

        void OnFooterPaint(object sender, PaintEventArgs e)
        {
            foreach (var s in layout.Bands[0].Summaries)
            {
                var col = s.SummaryPositionColumn ?? s.SourceColumn;
                if (col == null) continue;
                int di = -1;
                foreach (DataGridViewColumn c in view.Columns) if (c.Tag == col) { di = c.Index; break; }
                if (di < 0 || !view.Columns[di].Visible) continue;
                var r = view.GetColumnDisplayRectangle(di, false);
                if (r.Width <= 0) continue;
                string text;
                try { text = s.SummaryText; } catch (Exception) { text = "#"; }
                TextRenderer.DrawText(e.Graphics, text, Font, new Rectangle(r.X, 2, r.Width - 4, footer.Height - 4), ForeColor,
                    TextFormatFlags.Right | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Unhook();
            base.Dispose(disposing);
        }

        class GridView : DataGridView
        {
            public GridView() { DoubleBuffered = true; }
        }
    }

    /// <summary>Грид UltraGrid.</summary>
    public class UltraGrid : UltraGridBase
    {
        public UltraGrid() { }
    }
}
