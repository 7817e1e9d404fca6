/*
 * Turns a schema table describing columns into SQL Server column type strings and a CREATE TABLE
 * script for a temporary table. The constructor reads ColumnName, ProviderType and ColumnSize from
 * each row into a case-insensitive map from column name to type string. SqlScriptCreate and the
 * indexer read that map.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

namespace LanvoNo.SmartBudget.KSBase
{
	public class TableSchema
	{
		private readonly Dictionary<string, string> m_columnTypes = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		private readonly string m_tableName;

		public Dictionary<string, string> ColumnTypes
		{
			get { return this.m_columnTypes; }
		}

		public string TableName
		{
			get { return this.m_tableName; }
		}

		/// <summary>
		/// Возвращает строку, которая используется для создания таблицы временных данных
		/// </summary>
		public string SqlScriptCreate
		{
			get
			{
				StringBuilder script = new StringBuilder();
				// The # prefix makes this a SQL Server temporary table. Two columns give "CREATE
				// TABLE #t ([id] Int,[name] VarChar(50))" once the last comma is trimmed.
				script.AppendFormat("CREATE TABLE #{0} (", this.TableName);
				foreach (string columnName in m_columnTypes.Keys)
				{
					script.AppendFormat("[{0}] {1},", columnName, this.m_columnTypes[columnName]);
				}
				return string.Format("{0})", script.ToString().TrimEnd(new char[] { ',' }));
			}
		}

		public string this[string columnName]
		{
			// Throws KeyNotFoundException for an unknown column; use Contains first.
			get { return this.m_columnTypes[columnName]; }
		}

		public TableSchema(DataTable schemaTable)
		{
			if (schemaTable == null)
			{
				ClientLogger.Error("Не инициализирована таблица схема schemaTable = null");
				throw new NullReferenceException("Не инициализирована таблица схема schemaTable");
			}
			this.m_tableName = schemaTable.TableName;
			string columnName;
			SqlDbType providerType;
			int columnSize;
			foreach (DataRow row in schemaTable.Rows)
			{
				// Names are lowercased and the map ignores case, so two rows whose names differ
				// only in case make Add throw ArgumentException.
				columnName = row["ColumnName"].ToString().ToLower();
				providerType = (SqlDbType) row["ProviderType"];
				columnSize = (int) row["ColumnSize"];
				// Character types keep their length, as in VarChar(50). Decimal uses ColumnSize as
				// precision with a fixed scale of 2, so 18 gives Decimal(18,2). Every other type
				// is just the enum name.
				if (providerType == SqlDbType.VarChar || providerType == SqlDbType.Char || providerType == SqlDbType.NVarChar || providerType == SqlDbType.NChar)
				{
					this.m_columnTypes.Add(columnName, string.Format("{0}({1})", providerType, columnSize));
				}
				else if(providerType == SqlDbType.Decimal)
				{
					this.m_columnTypes.Add(columnName, string.Format("{0}({1},2)", providerType, columnSize));
				}
				else
				{
					this.m_columnTypes.Add(columnName, providerType.ToString());
				}
			}
		}

		public bool Contains(string columnName)
		{
			return this.m_columnTypes.ContainsKey(columnName);
		}
	}
}
