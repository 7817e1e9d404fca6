// Замена Infragistics UltraWinGrid (stubs/Infragistics): перечисления, делегаты и аргументы событий грида,
// настройки Override/GroupByBox (настройки дизайнера без поведения — простые свойства) и итоги (Summaries).
using System;
using System.Collections;
using System.Collections.Generic;
using Infragistics.Win;

namespace Infragistics.Win.UltraWinGrid
{
    public enum CellClickAction { Default, Edit, EditAndSelectText, RowSelect, CellSelect }
    public enum ColumnStyle { Default, Edit, EditButton, CheckBox, TriStateCheckBox, DropDown, DropDownList, DropDownValidate, Button, DropDownCalendar, Date, DateTime, Time, Integer, Double, Currency, URL, Image }
    public enum AutoFitStyle { None, ResizeAllColumns, ExtendLastColumn }
    public enum HeaderClickAction { Default, Select, SortSingle, SortMulti, ExternalSortSingle, ExternalSortMulti }
    public enum ScrollBounds { ScrollToLastItem, ScrollToFill }
    public enum ScrollStyle { Deferred, Immediate }
    public enum ViewStyleBand { Horizontal, Vertical, OutlookGroupBy }
    public enum VisibleRelation { First, Last, Next, Previous }
    public enum AllowAddNew { Default, No, Yes, TemplateOnBottom, TemplateOnTop, TemplateOnTopWithTabRepeat, FixedAddRowOnTop, FixedAddRowOnBottom }
    public enum SelectType { Default, None, Single, Extended, SingleAutoDrag, ExtendedAutoDrag }
    public enum UpdateMode { OnRowChange, OnCellChange, OnUpdate, OnRowChangeOrLostFocus, OnCellChangeOrLostFocus }
    public enum ColumnAutoSizeMode { Default, None, VisibleRows, SiblingRowsOnly, AllRowsInBand }
    public enum SummaryType { Average, Count, Custom, Formula, Maximum, Minimum, Sum }
    public enum SummaryPosition { Left, Center, Right, UseSummaryPositionColumn }
    public enum AllowColMoving { Default, NotAllowed, WithinBand, WithinGroup }
    public enum AllowColSwapping { Default, NotAllowed, WithinBand, WithinGroup }
    [Flags] public enum AllowMultiCellOperation { None = 0, Copy = 1, CopyWithHeaders = 2, Cut = 4, Delete = 8, Paste = 16, Undo = 32, Redo = 64, All = 127, Default = 128 }
    public enum Activation { AllowEdit, ActivateOnly, NoEdit, Disabled }
    public enum AllowRowSummaries { Default, False, True, BasedOnDataType, SingleSummary, SingleSummaryBasedOnDataType }
    public enum AllowColSizing { Default, None, Free, Synchronized }
    public enum RowSelectorHeaderStyle { Default, None, ExtendFirstColumn, SeparateElement, ColumnChooserButton, ColumnChooserButtonFixedSize }
    public enum FilterUIType { Default, HeaderIcons, FilterRow }
    public enum FilterEvaluationTrigger { Default, OnCellValueChange, OnEnterKey, OnEnterKeyOrLeaveCell, OnEnterKeyOrLeaveRow, OnLeaveCell, OnLeaveRow }
    public enum FilterOperatorDefaultValue { Default, Equals, NotEquals, LessThan, LessThanOrEqualTo, GreaterThan, GreaterThanOrEqualTo, Like, NotLike, Match, DoesNotMatch, StartsWith, DoesNotStartWith, EndsWith, DoesNotEndWith, Contains, DoesNotContain }
    public enum FilterClearButtonLocation { Default, Hidden, Row, RowAndCell, Cell }

    public delegate void InitializeRowEventHandler(object sender, InitializeRowEventArgs e);
    public delegate void CellEventHandler(object sender, CellEventArgs e);
    public delegate void DoubleClickRowEventHandler(object sender, DoubleClickRowEventArgs e);
    public delegate void InitializeLayoutEventHandler(object sender, InitializeLayoutEventArgs e);

    public class InitializeRowEventArgs : EventArgs
    {
        public InitializeRowEventArgs(UltraGridRow row, bool reInitialize) { Row = row; ReInitialize = reInitialize; }
        public UltraGridRow Row { get; private set; }
        public bool ReInitialize { get; private set; }
    }
    public class CellEventArgs : EventArgs
    {
        public CellEventArgs(UltraGridCell cell) { Cell = cell; }
        public UltraGridCell Cell { get; private set; }
    }
    public class DoubleClickRowEventArgs : EventArgs
    {
        public DoubleClickRowEventArgs(UltraGridRow row) { Row = row; }
        public UltraGridRow Row { get; private set; }
    }
    public class InitializeLayoutEventArgs : EventArgs
    {
        public InitializeLayoutEventArgs(UltraGridLayout layout) { Layout = layout; }
        public UltraGridLayout Layout { get; private set; }
    }

    /// <summary>Настройки по умолчанию для полос. CellClickAction, AllowUpdate, RowSelectors, SelectTypeRow
    /// и AllowColSizing/AllowColMoving влияют на вид и правку; остальное — настройки дизайнера.</summary>
    public class UltraGridOverride
    {
        /// <summary>
        /// Every Appearance property here is a plain auto-property that starts as null. In
        /// Infragistics, these getters create an Appearance object on first read, so code like
        /// Override.CellAppearance.BackColor = ... works without setup there, but in this stub it
        /// throws NullReferenceException unless an Appearance has been assigned first.
        /// </summary>
        public Appearance CardAreaAppearance { get; set; }
        public Appearance CellAppearance { get; set; }
        public Appearance HeaderAppearance { get; set; }
        public Appearance RowAppearance { get; set; }
        public Appearance ActiveCellAppearance { get; set; }
        public Appearance ActiveRowAppearance { get; set; }
        public Appearance GroupByRowAppearance { get; set; }
        public Appearance TemplateAddRowAppearance { get; set; }
        public Appearance RowSelectorAppearance { get; set; }
        public Appearance SelectedRowAppearance { get; set; }
        public Appearance SelectedCellAppearance { get; set; }
        public Appearance RowAlternateAppearance { get; set; }
        public DefaultableBoolean AllowDelete { get; set; }
        public DefaultableBoolean AllowGroupBy { get; set; }
        public DefaultableBoolean AllowUpdate { get; set; }
        public DefaultableBoolean AllowRowFiltering { get; set; }
        public DefaultableBoolean RowSelectors { get; set; }
        public UIElementBorderStyle BorderStyleCell { get; set; }
        public UIElementBorderStyle BorderStyleRow { get; set; }
        public CellClickAction CellClickAction { get; set; }
        public int CellPadding { get; set; }
        public HeaderClickAction HeaderClickAction { get; set; }
        public HeaderStyle HeaderStyle { get; set; }
        public AllowAddNew AllowAddNew { get; set; }
        public AllowColMoving AllowColMoving { get; set; }
        public AllowColSizing AllowColSizing { get; set; }
        public AllowColSwapping AllowColSwapping { get; set; }
        public AllowMultiCellOperation AllowMultiCellOperations { get; set; }
        public AllowRowSummaries AllowRowSummaries { get; set; }
        public FilterClearButtonLocation FilterClearButtonLocation { get; set; }
        public FilterEvaluationTrigger FilterEvaluationTrigger { get; set; }
        public FilterOperatorDefaultValue FilterOperatorDefaultValue { get; set; }
        public FilterUIType FilterUIType { get; set; }
        public RowSelectorHeaderStyle RowSelectorHeaderStyle { get; set; }
        public SelectType SelectTypeCol { get; set; }
        public SelectType SelectTypeRow { get; set; }
        public SelectType SelectTypeCell { get; set; }
    }

    /// <summary>Область группировки (группировка не поддерживается, настройки хранятся).</summary>
    public class GroupByBox
    {
        /// <summary>
        /// As in UltraGridOverride, these Appearance properties start as null in this stub, whereas
        /// Infragistics creates them on first read. Assign an Appearance before setting any of its
        /// members.
        /// </summary>
        public Appearance Appearance { get; set; }
        public Appearance BandLabelAppearance { get; set; }
        public Appearance PromptAppearance { get; set; }
        public UIElementBorderStyle BorderStyle { get; set; }
        public bool Hidden { get; set; }
        public string Prompt { get; set; }
    }

    /// <summary>Собственный расчёт итога: Begin, затем Aggregate для каждой строки, затем End.</summary>
    public interface ICustomSummaryCalculator
    {
        void BeginCustomSummary(SummarySettings summarySettings, RowsCollection rows);
        void AggregateCustomSummary(SummarySettings summarySettings, UltraGridRow row);
        object EndCustomSummary(SummarySettings summarySettings, RowsCollection rows);
    }

    /// <summary>Итог по колонке: показывается в подвале грида под колонкой SourceColumn.</summary>
    public class SummarySettings
    {
        internal SummarySettings(UltraGridBand band, string key, SummaryType type, UltraGridColumn source)
        {
            Band = band; Key = key; SummaryType = type; SourceColumn = source;
            DisplayFormat = "{0}";
        }
        public UltraGridBand Band { get; private set; }
        public string Key { get; set; }
        public SummaryType SummaryType { get; set; }
        public UltraGridColumn SourceColumn { get; set; }
        public UltraGridColumn SummaryPositionColumn { get; set; }
        public SummaryPosition SummaryPosition { get; set; }
        public ICustomSummaryCalculator CustomSummaryCalculator { get; set; }
        public string DisplayFormat { get; set; }
        public object Tag { get; set; }

        /// <summary>Итог по строкам верхней полосы грида.</summary>
        public object Value
        {
            get
            {
                var grid = Band.Layout.Grid;
                RowsCollection rows = grid != null ? grid.Rows : new RowsCollection(Band, null, new List<UltraGridRow>());
                return Calculate(rows);
            }
        }

        internal object Calculate(RowsCollection rows)
        {
            if (SummaryType == SummaryType.Custom)
            {
                if (CustomSummaryCalculator == null) return null;
                CustomSummaryCalculator.BeginCustomSummary(this, rows);
                foreach (UltraGridRow r in rows) CustomSummaryCalculator.AggregateCustomSummary(this, r);
                return CustomSummaryCalculator.EndCustomSummary(this, rows);
            }
            if (SummaryType == SummaryType.Count) return rows.Count;
            decimal sum = 0, min = decimal.MaxValue, max = decimal.MinValue; int n = 0;
            if (SourceColumn == null) return null;
            foreach (UltraGridRow r in rows)
            {
                object v = r.Cells[SourceColumn].Value;
                decimal d;
                if (v == null || v is DBNull) continue;
                try { d = Convert.ToDecimal(v); } catch (Exception) { continue; }
                sum += d; n++;
                if (d < min) min = d;
                if (d > max) max = d;
            }
            switch (SummaryType)
            {
                case SummaryType.Sum: return sum;
                case SummaryType.Average: return n == 0 ? (object)null : sum / n;
                case SummaryType.Minimum: return n == 0 ? (object)null : min;
                case SummaryType.Maximum: return n == 0 ? (object)null : max;
                default: return null;
            }
        }

        /// <summary>Текст итога с учётом DisplayFormat ("{0}", "Сумма = {0:N2}").</summary>
        public string SummaryText
        {
            get
            {
                object v = Value;
                try { return string.Format(string.IsNullOrEmpty(DisplayFormat) ? "{0}" : DisplayFormat, v); }
                catch (FormatException) { return Convert.ToString(v); }
            }
        }
    }

    public class SummarySettingsCollection : IEnumerable<SummarySettings>
    {
        readonly UltraGridBand band;
        readonly List<SummarySettings> items = new List<SummarySettings>();
        internal SummarySettingsCollection(UltraGridBand band) { this.band = band; }

        public int Count { get { return items.Count; } }
        public SummarySettings this[int index] { get { return items[index]; } }
        public SummarySettings this[string key] { get { int i = IndexOf(key); return i < 0 ? null : items[i]; } }
        public int IndexOf(string key)
        {
            for (int i = 0; i < items.Count; i++)
                if (string.Equals(items[i].Key, key, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }
        public SummarySettings Add(string key, SummaryType summaryType, UltraGridColumn sourceColumn)
        {
            var s = new SummarySettings(band, key, summaryType, sourceColumn);
            items.Add(s);
            band.Changed();
            return s;
        }
        public SummarySettings Add(SummaryType summaryType, UltraGridColumn sourceColumn)
        {
            return Add(sourceColumn != null ? sourceColumn.Key : null, summaryType, sourceColumn);
        }
        public SummarySettings Add(string key, SummaryType summaryType, ICustomSummaryCalculator customSummaryCalculator,
                                   UltraGridColumn sourceColumn, SummaryPosition summaryPosition, UltraGridColumn summaryPositionColumn)
        {
            var s = Add(key, summaryType, sourceColumn);
            s.CustomSummaryCalculator = customSummaryCalculator;
            s.SummaryPosition = summaryPosition;
            s.SummaryPositionColumn = summaryPositionColumn;
            return s;
        }
        public void Remove(SummarySettings s) { items.Remove(s); band.Changed(); }
        public void Clear() { items.Clear(); band.Changed(); }
        public IEnumerator<SummarySettings> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }
}
