using System;
using System.Collections.ObjectModel;
using System.Data;

namespace LanvoNo.SmartBudget.Classes
{
    /// <summary>
    /// Описание поля документа (строка наборов GET_OBJECT_FIELDS: колонка журнала или элемент формы)
    /// </summary>
    public class ColumnDescription
    {
        /// <summary>
        /// Every property goes through Read, so a column that is missing or DBNull gives "" and
        /// never null.
        /// </summary>
        public ColumnDescription(DataRow row)
        {
            Row = row;
            ObjCode = Read(row, "OBJ_CODE");
            ClassName = Read(row, "CLASS_NAME");
            ParentCode = Read(row, "PARENT_CODE");
            // Alias is stored lowercased.
            Alias = Read(row, "ALIAS").ToLower();
            FieldKey = Read(row, "FIELD_KEY");
            FieldData = Read(row, "FIELD_DATA");
            ControlSourceEdit = Read(row, "CONTROL_SOURCE_EDIT");
            Title = Read(row, "TITLE");
            AspType = Read(row, "ASP_TYPE");
            Dictionary = Read(row, "DICTIONARY");
            Attributes = Read(row, "ATTRIBUTES");
        }

        /// <summary>
        /// Строка описания, из которой создано поле
        /// </summary>
        public DataRow Row { get; private set; }

        public string ObjCode { get; set; }
        public string ClassName { get; set; }
        public string ParentCode { get; set; }
        public string Alias { get; set; }
        public string FieldKey { get; set; }
        public string FieldData { get; set; }
        public string ControlSourceEdit { get; set; }
        public string Title { get; set; }
        public string AspType { get; set; }
        public string Dictionary { get; set; }
        public string Attributes { get; set; }

        private static string Read(DataRow row, string column)
        {
            // A missing column and DBNull both give "". Other values are converted to string and
            // trimmed.
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value ? Convert.ToString(row[column]).Trim() : "";
        }
    }

    /// <summary>
    /// Связь таблицы документа с шапкой
    /// </summary>
    public class Relation
    {
        /// <param name="childTable">Алиас таблицы</param>
        /// <param name="number">Номер набора строк документа (с 0)</param>
        /// <param name="childField">Поле ссылки на шапку</param>
        /// <param name="multirow">"1" — таблица строк</param>
        public Relation(string childTable, int number, string childField, string multirow)
        {
            ChildTable = childTable;
            Number = number;
            // A null field is stored as "".
            ChildField = childField ?? "";
            // Only the exact string "1" marks a table of rows. Null, "0" and " 1" all give false.
            MultiRow = multirow == "1";
        }

        public string ChildTable { get; private set; }
        public int Number { get; private set; }
        public string ChildField { get; private set; }
        public bool MultiRow { get; private set; }
    }

    /// <summary>
    /// Связи таблиц документа по алиасу (без учета регистра)
    /// </summary>
    public class RelationsCollection : KeyedCollection<string, Relation>
    {
        /// <summary>
        /// Keys ignore case, so "Head" and "HEAD" are the same table. Adding both throws
        /// ArgumentException.
        /// </summary>
        public RelationsCollection() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        protected override string GetKeyForItem(Relation item)
        {
            // ChildTable has a private setter, so an item's key cannot change while it is in the
            // collection.
            return item.ChildTable;
        }
    }
}
