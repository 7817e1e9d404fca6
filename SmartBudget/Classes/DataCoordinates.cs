/*
 * Locates one value in a document by table alias and field, with a row number for multi-row
 * tables. DataCoordinates always reports row 0, the single row of a header-style table.
 * MultiRowCoord carries an explicit row. Its overrides keep that row through SmartCopy, so code
 * that retargets coordinates stays on the same row whichever type it started from.
 */
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Classes
{
    /// <summary>
    /// Координаты значения документа: таблица (алиас) и поле; строка одиночной таблицы — 0
    /// </summary>
    public class DataCoordinates : IDataCoordinates
    {
        private readonly string m_alias;

        /// <summary>
        /// Пустые координаты
        /// </summary>
        public static IDataCoordinates Empty
        {
            // Each call builds a new instance, so callers can change Field on the result without
            // affecting other users of Empty.
            get { return new DataCoordinates("", ""); }
        }

        public DataCoordinates(string alias, string field)
        {
            // A null alias or field becomes "", so ToString and IsEmpty never see null.
            m_alias = alias ?? "";
            Field = field ?? "";
        }

        public string Alias
        {
            get { return m_alias; }
        }

        public string Field { get; set; }

        public bool IsEmpty()
        {
            return Misc.IsStringEmpty(m_alias) && Misc.IsStringEmpty(Field);
        }

        /// <summary>
        /// Keeps the concrete type. MultiRowCoord overrides this to carry RowNum into the copy.
        /// </summary>
        public virtual IDataCoordinates SmartCopy(string newAlias, string newField)
        {
            return new DataCoordinates(newAlias, newField);
        }

        public virtual int GetRowNum()
        {
            return 0;
        }

        public override string ToString()
        {
            // For example, alias "head" and field "sum" give "head.sum".
            return string.Format("{0}.{1}", m_alias, Field);
        }
    }

    /// <summary>
    /// Координаты значения в таблице строк
    /// </summary>
    public class MultiRowCoord : DataCoordinates
    {
        /// <summary>
        /// Without a row argument the coordinates point at the first row (0).
        /// </summary>
        public MultiRowCoord(string alias, string field) : this(alias, field, 0)
        {
        }

        public MultiRowCoord(string alias, string field, int row) : base(alias, field)
        {
            RowNum = row;
        }

        public int RowNum { get; set; }

        public override IDataCoordinates SmartCopy(string newAlias, string newField)
        {
            return new MultiRowCoord(newAlias, newField, RowNum);
        }

        public override int GetRowNum()
        {
            return RowNum;
        }

        public override string ToString()
        {
            // For example, alias "rows", field "sum" and row 3 give "rows.sum[3]".
            return string.Format("{0}[{1}]", base.ToString(), RowNum);
        }
    }
}
