/*
 * Holds a document's values as a DataSet of tables keyed by alias, and routes reads, writes and
 * row changes through it for a view and a controller. The constructor copies the schema's template
 * values and then binds the controller and the view to this model. Values are addressed by
 * coordinates that give an alias, a field and a row number. A missing table, row or column yields
 * null, 0, false or the string type instead of an exception. Each successful write is reported to
 * the ColumnChangedHandler subscribers, and their answer becomes the result of SetValue.
 */
using System;
using System.Data;
using System.Windows.Forms;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;

namespace LanvoNo.SmartBudget.DocumentClasses
{
    /// <summary>
    /// Событие изменения значения модели
    /// </summary>
    public class ColumnChangeEvents
    {
        /// <summary>
        /// Subscribers decide whether a written value is accepted. With several handlers, invoking
        /// the event returns only the last handler's result.
        /// </summary>
        public event ColumnHandler ColumnChanged;

        /// <summary>
        /// With no subscribers the change counts as accepted, and true is returned.
        /// </summary>
        internal bool OnColumnChanged(IDataCoordinates coord, object value)
        {
            return ColumnChanged == null || ColumnChanged(coord, value);
        }
    }

    /// <summary>
    /// Модель документа (и списка документов): таблицы значений по алиасам, отображение и контроллер
    /// </summary>
    public class DocBase : IDocBase
    {
        #region Поля

        protected readonly IDocumentSchema m_schema;
        protected readonly IDocControllerBase m_controller;
        protected readonly IDocViewBase m_docViewBase;
        protected readonly IDocumentList m_owner;
        protected string m_link;
        protected DataSet m_documentValues;
        private readonly ColumnChangeEvents m_columnChanged = new ColumnChangeEvents();

        #endregion

        #region Конструктор

        /// <param name="schema">Схема документа</param>
        /// <param name="controller">Контроллер</param>
        /// <param name="view">Отображение</param>
        /// <param name="link">Линк документа</param>
        /// <param name="owner">Список, в котором показывается документ (может быть null)</param>
        public DocBase(IDocumentSchema schema, IDocControllerBase controller, IDocViewBase view, string link,
                       IDocumentList owner)
        {
            m_schema = schema;
            m_controller = controller;
            m_docViewBase = view;
            m_link = link;
            m_owner = owner;
            // Copying gives each document its own tables, so its edits do not reach the schema's
            // shared DataSet. When the schema has no values, the model has no tables and every
            // lookup returns null.
            if (schema.DocumentValues != null)
                m_documentValues = schema.DocumentValues.Copy();
            // The controller binds before the view, and both bind only after the values are in
            // place.
            if (controller != null)
                controller.Bind(this, view);
            if (view != null)
                view.Bind(this);
        }

        #endregion

        #region Свойства

        public IDocumentSchema Schema
        {
            get { return m_schema; }
        }

        /// <summary>
        /// Изменение значений модели
        /// </summary>
        public ColumnChangeEvents ColumnChangedHandler
        {
            get { return m_columnChanged; }
        }

        #endregion

        #region Отображение

        public virtual void Init()
        {
            if (m_controller != null)
                m_controller.Init();
            if (m_docViewBase != null)
                m_docViewBase.Init();
        }

        /// <summary>
        /// Отрисовка отображения в контейнере
        /// </summary>
        public void Draw(Control container, bool extend)
        {
            // Only views that implement IDrawable are drawn. For any other view, or for no view,
            // the call does nothing.
            var drawable = m_docViewBase as IDrawable;
            if (drawable != null)
                drawable.Draw(container);
        }

        /// <summary>
        /// Заполнение отображения значениями (отображение списка берет их из модели при отрисовке)
        /// </summary>
        public virtual void FillDocument()
        {
        }

        public IDataCoordinates GetActiveCoord()
        {
            // Without a view there is no focus to track, so the empty coordinates are returned.
            return m_docViewBase != null ? m_docViewBase.GetActiveCoord() : Classes.DataCoordinates.Empty;
        }

        #endregion

        #region Значения

        /// <summary>
        /// Замена всех таблиц модели
        /// </summary>
        public void ReplaceValues(DataSet values)
        {
            // The DataSet is taken by reference, not copied. The grids of a DocumentView keep
            // showing the old tables until its Refresh rebinds them.
            m_documentValues = values;
        }

        protected internal DataTable GetTable(string alias)
        {
            // Null is returned for a model without values, for a null alias, and for an alias that
            // has no table.
            if (m_documentValues == null || alias == null || !m_documentValues.Tables.Contains(alias))
                return null;
            return m_documentValues.Tables[alias];
        }

        private DataRow GetRow(IDataCoordinates coord)
        {
            DataTable table = GetTable(coord.Alias);
            // A row number outside 0..Count-1, such as -1 from a grid with no current cell, gives
            // null instead of an exception.
            int row = coord.GetRowNum();
            if (table == null || row < 0 || row >= table.Rows.Count)
                return null;
            return table.Rows[row];
        }

        public bool HasColumn(IDataCoordinates coord)
        {
            DataTable table = GetTable(coord.Alias);
            return table != null && table.Columns.Contains(coord.Field);
        }

        public int GetRowCount(string alias)
        {
            DataTable table = GetTable(alias);
            return table == null ? 0 : table.Rows.Count;
        }

        public virtual object GetValue(IDataCoordinates coord)
        {
            DataRow row = GetRow(coord);
            // A DBNull cell and a missing cell both come back as null, so callers cannot tell them
            // apart.
            if (row == null || !row.Table.Columns.Contains(coord.Field) || row[coord.Field] == DBNull.Value)
                return null;
            return row[coord.Field];
        }

        public string GetText(IDataCoordinates coord)
        {
            object value = GetValue(coord);
            return value == null ? "" : value.ToString();
        }

        /// <summary>
        /// Запись значения; false — значение не записано (нет ячейки, неверный тип или изменение запрещено)
        /// </summary>
        public virtual bool SetValue(IDataCoordinates coord, object value)
        {
            DataRow row = GetRow(coord);
            if (row == null || !row.Table.Columns.Contains(coord.Field))
                return false;
            try
            {
                // Null is stored as DBNull. A value the column type cannot take makes the DataRow
                // setter throw; this is logged and reported as false.
                row[coord.Field] = value ?? DBNull.Value;
            }
            catch (Exception ex)
            {
                ClientLogger.Error(string.Format("Ошибка записи значения [{0}]", coord), ex);
                return false;
            }
            // Handlers run after the value is already in the row, and their combined answer is
            // what the caller receives.
            return m_columnChanged.OnColumnChanged(coord, value);
        }

        public virtual bool AddRow(IDataCoordinates coord)
        {
            // Only the alias is used. The new row takes the column defaults and is appended at the
            // end of the table.
            DataTable table = GetTable(coord.Alias);
            if (table == null)
                return false;
            table.Rows.Add(table.NewRow());
            return true;
        }

        public virtual bool DeleteRow(IDataCoordinates coord)
        {
            // правка ячейки заканчивается до удаления строки (иначе поле правки остается у удаленной строки)
            var view = m_docViewBase as DocumentView;
            if (view != null)
                view.EndEdit();
            // координаты таблицы без строки (форма оснований) — активная строка этой таблицы в отображении
            if (!(coord is Classes.MultiRowCoord) && GetActiveCoord().Alias == coord.Alias)
                coord = GetActiveCoord();
            // Example: the coordinates name alias "lines" without a row, and the view's active
            // coordinates point to row 2 of "lines"; row 2 is removed.
            DataRow row = GetRow(coord);
            if (row == null)
                return false;
            // Rows.Remove drops the row from the collection at once, so the numbers of later rows
            // shift down by one.
            row.Table.Rows.Remove(row);
            // The view's hook decides the result. With no view, a removed row counts as success.
            return m_docViewBase == null || m_docViewBase.OnAfterDeleteRow(coord);
        }

        public DataTable GetDataTableCopy(string alias)
        {
            DataTable table = GetTable(alias);
            // A copy lets callers change the table without touching the model.
            return table == null ? null : table.Copy();
        }

        /// <summary>
        /// Копия таблицы по номеру алиаса ("1" — шапка); null — нет такой таблицы
        /// </summary>
        public DataTable GetDataTableCopy(int aliasNo)
        {
            string alias = Schema.ResolveAlias(aliasNo.ToString());
            // ResolveAlias returns its input unchanged when no relation matches, so an unchanged
            // string means there is no table. Example: 1 becomes "1", and a relation numbered 0
            // turns it into its child table name, which is then copied.
            return alias == aliasNo.ToString() ? null : GetDataTableCopy(alias);
        }

        /// <summary>
        /// Тип колонки значения (нет колонки — string)
        /// </summary>
        public Type GetColumnType(IDataCoordinates coord)
        {
            DataTable table = GetTable(coord.Alias);
            // A missing table or column falls back to string, so callers can still treat the value
            // as text.
            return table != null && table.Columns.Contains(coord.Field) ? table.Columns[coord.Field].DataType : typeof(string);
        }

        #endregion
    }
}
