/*
 * Builds a TableSchema for every table in a schema DataSet, keyed by table name without regard to
 * case. It combines their CREATE TABLE scripts into one script.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Data;

namespace LanvoNo.SmartBudget.KSBase
{
	public class TableSchemaCollection : IEnumerable
	{
		private readonly Dictionary<string, TableSchema> m_tableSchemas = new Dictionary<string, TableSchema>(StringComparer.InvariantCultureIgnoreCase);
		
		public int Count
		{
			get { return this.m_tableSchemas.Count; }
		}

		/// <summary>
		/// Возвращает строку, используемую для создания таблиц валидации
		/// </summary>
		public string SqlScriptCreate
		{
			get
			{
				StringBuilder script = new StringBuilder();
				// Iterates through this collection's own enumerator over the schema map and puts
				// each table's script on its own line.
				foreach (TableSchema tableSchema in this)
				{
					script.AppendLine(tableSchema.SqlScriptCreate);
				}

				return script.ToString();
			}
		}

		public TableSchemaCollection(DataSet schemaDataSet)
		{
			if (schemaDataSet == null)
			{
				ClientLogger.Error("Датасет с таблицами схемами schemaDataSet == null");
				// A null DataSet is logged and then rejected with a NullReferenceException.
				throw new NullReferenceException();
			}
			foreach (DataTable schemaTable in schemaDataSet.Tables)
			{
				// Table names that differ only in case collide here and make Add throw
				// ArgumentException.
				this.m_tableSchemas.Add(schemaTable.TableName, new TableSchema(schemaTable));
			}
		}

		public bool Contains(string tableName)
		{
			return this.m_tableSchemas.ContainsKey(tableName);
		}

		public TableSchema this[string tableName]
		{
			get { return m_tableSchemas[tableName]; }
		}

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return new TableSchemaEnumerator(this.m_tableSchemas);
		}

		#endregion
	}
}
