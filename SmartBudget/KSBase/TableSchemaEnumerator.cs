/*
 * Non-generic enumerator over the values of a table-schema dictionary, in the dictionary's own
 * enumeration order.
 */
using System.Collections;
using System.Collections.Generic;

namespace LanvoNo.SmartBudget.KSBase
{
	/// <summary>
	/// Перебор схем таблиц коллекции TableSchemaCollection
	/// </summary>
	public class TableSchemaEnumerator : IEnumerator
	{
		private readonly IEnumerator<TableSchema> m_values;

		public TableSchemaEnumerator(Dictionary<string, TableSchema> tableSchemas)
		{
			// Changing the dictionary afterwards invalidates this enumerator, and MoveNext then
			// throws.
			m_values = tableSchemas.Values.GetEnumerator();
		}

		public object Current
		{
			get { return m_values.Current; }
		}

		public bool MoveNext()
		{
			return m_values.MoveNext();
		}

		public void Reset()
		{
			m_values.Reset();
		}
	}
}
