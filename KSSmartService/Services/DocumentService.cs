/*
 * Serves a document database through static methods that take the connection string on every call
 * and keep no state between calls. Schema requests chain five helpers: properties, fields and
 * aliases first, then data and column schemas, which are renamed with the alias table. Saving runs
 * a client-built command, an optional control procedure, a final save procedure and cleanup of the
 * temporary rows for the document GUID, all on one open SqlConnection. Link lists are turned into
 * temporary tables by PrepareTempTableSql at the head of the same batch as the stored procedure
 * that follows them. Results are wrapped in ServerQueryResult or SaveDocumentResult, usually after
 * Misc.SerializeAndCompress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Services
{
	/// <summary>
	/// Содержится методы обращения к серверу 
	/// </summary>
	public static class DocumentService
	{
		#region Получение схемы объекта

		/// <summary>
		/// Получения схемы объекта
		/// </summary>
		/// <param name="connectionString">Строка подключения к базе</param>
		/// <param name="objectCode">код объекта</param>
		/// <returns>Схема объекта</returns>
		public static ServerQueryResult GetSchema(string connectionString, string objectCode)
		{
			Logger.Debug(string.Format( "Получение схемы объекта [{0}, {1}]", objectCode, Utils.GetConnParams(connectionString)));

			// The schema object is filled step by step and serialized only after every step has
			// run.
			ObjectSchema objectSchema = new ObjectSchema();
			try
			{
				// Aliases must be loaded before GetValues and GetSchemaTables, because both use
				// the alias table to rename their result tables by position.
				objectSchema.ObjectProperties = GetObjectProperties(connectionString, objectCode);
				objectSchema.ObjectFields = GetObjectFields( connectionString, objectCode);
				objectSchema.ObjectAliases = GetAliases( connectionString, objectCode);
				// GetValues and GetSchemaTables both run the same EDIT call with link -1: the
				// first keeps the returned rows, the second keeps only the column descriptions of
				// each result set.
				objectSchema.DocumentValues = GetValues( connectionString, objectCode, objectSchema.ObjectAliases);
				objectSchema.SchemaTables = GetSchemaTables( connectionString, objectCode, objectSchema.ObjectAliases);
				// Each helper logs its own exceptions and returns null, so this catch mostly sees
				// failures from assigning the properties or from serialization.
				return new ServerQueryResult(Misc.SerializeAndCompress(objectSchema), true);
			}
			catch (Exception e)
			{
				Logger.Error( "Ошибка получения схемы объекта. " + Utils.GetConnParams(connectionString), e);
				return new ServerQueryResult(null, false, "", e.Message);
			}
		}

		/// <summary>
		/// Метод получения свойств объекта(карты) Текст процедуры объекта должен возвращать первой таблицей свойства объекта. 
		/// </summary>
		/// <param name="connectionString">Строка подключения к базе</param>
		/// <param name="objectCode">код объекта</param>
		/// <returns>Таблица свойств объекта</returns>
		private static DataSet GetObjectProperties(string connectionString, string objectCode)
		{
			// QuoteSql doubles apostrophes so that the code stays inside one SQL string literal;
			// for example, A'B becomes 'A''B'. The query text is built even for the two built-in
			// codes, so that it can be logged.
			string query = string.Format("exec obj '{0}'", QuoteSql(objectCode));

			try
			{
				Logger.Debug( string.Format( "Получение свойств объекта {0} [{1}] [{2}]", objectCode, query, Utils.GetConnParams(connectionString)));
				
				DataSet objectPropertiesDataset;
				// в настройке ключа используемого для  сохранения настроек колонок в запросах к сервису отсутствует инофрмация о свойствах настроек колонок таблиц и справочников. 
				// т.к. они отсутствуют в таблице свойств. Т.е. необходимо сформировать таблицу свойств.
                switch (objectCode.ToUpper())
                {
                    // The two built-in dictionary codes never reach the database: a one-table
                    // properties set is built in memory, with columns LINK, CODE, NAME and TYPE.
                    case "DICTIONARY_FMTQUERY":
                    case "DICTIONARY_SETTINGS_LOGICAL":
                        objectPropertiesDataset = new DataSet();
                        objectPropertiesDataset.Tables.Add(new DataTable("ObjectProperties"));
                        foreach (string columnName in new string[] { "LINK", "CODE", "NAME", "TYPE" })
                        {
                            objectPropertiesDataset.Tables[0].Columns.Add(columnName);
                        }
                        // Each row supplies three values, so they fill LINK, CODE and NAME, and
                        // TYPE is left as DBNull.
                        if (objectCode.Equals("DICTIONARY_SETTINGS_LOGICAL"))
                            objectPropertiesDataset.Tables[0].Rows.Add(new object[] { "-1", "DICTIONARY_SETTINGS_LOGICAL", "Справочник логических операций", });
                        if (objectCode.Equals("DICTIONARY_FMTQUERY"))
                            objectPropertiesDataset.Tables[0].Rows.Add(new object[] { "-1", "DICTIONARY_FMTQUERY", "Выбор запроса формата строки" });
                        break;
                    default:
                        // Every other code runs the obj procedure, using the command timeout from
                        // Utils.ExtSqlCmdTimeout.
                        objectPropertiesDataset = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, query, Utils.ExtSqlCmdTimeout(connectionString));
                        break;
                }

				// A result needs at least one table and one row in it; otherwise the exception
				// thrown here is caught just below, and the method returns null instead of an
				// empty set.
				if (objectPropertiesDataset == null || objectPropertiesDataset.Tables.Count < 1 || objectPropertiesDataset.Tables[0].Rows.Count < 1)
				{
					throw new NullReferenceException("Датасет не инициализирован, не содержит таблиц или в первой таблице нет строк"); 
				}

				// Only the first table is renamed; any later tables returned by obj keep their own
				// names.
				objectPropertiesDataset.Tables[0].TableName = "ObjectProperties";

				return objectPropertiesDataset;
			}
			catch (Exception e)
			{
				Logger.Error( string.Format( "Ошибка получения свойств объекта {0} [{1}] [{2}]", objectCode, query, Utils.GetConnParams(connectionString)), e);
			}

			// Reached only after an exception. GetSchema and GetObjectName both receive this null
			// and must cope with it.
			return null;
		}

        /// <summary>
        /// Возвращает dataset состоящий из четырех таблиц, в 1ой таблице содержатся поля объект которые видимы в таблице, 2ой редактируемые,3ей отображающиеся в select,4ый свойство(длина, точность,...)
        /// </summary>
        /// <param name="connectionString">строка подключения к базе</param>
        /// <param name="objectCode">код объекта</param>
        /// <returns>Dataset состоящий из четырех таблиц, в 1ой таблице содержатся поля объект которые видимы в таблице, 2ой редактируемые,3ей отображающиеся в select,4ый свойство(длина, точность,...)</returns>
        private static DataSet GetObjectFields(string connectionString, string objectCode)
        {
            // The object code is passed as the @cObj literal after doubling its apostrophes.
            string query = string.Format("exec GET_OBJECT_FIELDS @cObj = '{0}'", QuoteSql(objectCode));
            try
            {
                Logger.Debug(string.Format("Получение полей объекта {0} [{1}] [{2}]", objectCode, query, Utils.GetConnParams(connectionString)));

                DataSet objectPropertiesDataset;
                switch (objectCode.ToUpper())
                {
                    // Built-in codes get four in-memory tables: the first has FIELD_DATA and TITLE
                    // with a single NAME row, the second and third are empty, and the fourth has
                    // only a PROP_CODE column. This lets the four-table check below pass.
                    case "DICTIONARY_FMTQUERY":
                    case "DICTIONARY_SETTINGS_LOGICAL":
                        objectPropertiesDataset = new DataSet();
                        objectPropertiesDataset.Tables.Add(new DataTable(""));
                        objectPropertiesDataset.Tables[0].Columns.Add("FIELD_DATA");
                        objectPropertiesDataset.Tables[0].Columns.Add("TITLE");
                        if (objectCode.Equals("DICTIONARY_SETTINGS_LOGICAL"))
                            objectPropertiesDataset.Tables[0].Rows.Add(new object[] { "NAME", "Логическая операция" });
                        if (objectCode.Equals("DICTIONARY_FMTQUERY"))
                            objectPropertiesDataset.Tables[0].Rows.Add(new object[] { "NAME", "Название запроса" });
                        
                        objectPropertiesDataset.Tables.Add(new DataTable(""));
                        objectPropertiesDataset.Tables.Add(new DataTable(""));
                        objectPropertiesDataset.Tables.Add(new DataTable(""));
                        objectPropertiesDataset.Tables[3].Columns.Add("PROP_CODE");
                        break;
                    default:
                        objectPropertiesDataset = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, query, Utils.ExtSqlCmdTimeout(connectionString));
                        break;
                }
                // Fewer than four tables counts as a failure and leads to a null return; extra
                // tables are allowed and keep their names.
                if (objectPropertiesDataset == null || objectPropertiesDataset.Tables.Count < 4)
                {
                    throw new NullReferenceException("Датасет не инициализирован или не содержит необходимого количества таблиц");
                }

                // The tables are named purely by position, so the procedure must return the view,
                // edit, select and property sets in that order.
                objectPropertiesDataset.Tables[0].TableName = "view";
                objectPropertiesDataset.Tables[1].TableName = "edit";
                objectPropertiesDataset.Tables[2].TableName = "select";
                objectPropertiesDataset.Tables[3].TableName = "property";
                return objectPropertiesDataset;
            }
            catch (SqlException e)
            {
                Logger.Error(string.Format("Ошибка получения полей объекта {0} [{1}] [{2}]", objectCode, query, Utils.GetConnParams(connectionString)), e);
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Ошибка получения полей объекта {0} [{1}] [{2}]", objectCode, query, Utils.GetConnParams(connectionString)), e);
            }

            return null;
        }

        /// <summary>
        /// Loads the alias table whose calias and orders columns SetTableNames uses to rename
        /// result tables. Built-in codes get a single empty table, which renames nothing.
        /// </summary>
        private static DataSet GetAliases(string connectionString, string objectCode)
        {
            string query = string.Format("exec EDIT_ALIASES @ObjCode = '{0}'", QuoteSql(objectCode));
            
            try
            {
                Logger.Debug(string.Format("Получение алиасов объекта {0} [{1}] [{2}]", objectCode, query, Utils.GetConnParams(connectionString)));

                DataSet objectPropertiesDataset;
                switch (objectCode.ToUpper())
                {
                    case "DICTIONARY_FMTQUERY":
                    case "DICTIONARY_SETTINGS_LOGICAL":
                        objectPropertiesDataset = new DataSet();
                        objectPropertiesDataset.Tables.Add(new DataTable(""));
                        break;
                    default:
                        objectPropertiesDataset = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, query, Utils.ExtSqlCmdTimeout(connectionString));
                        break;
                }

                // One table is the minimum; a missing result set makes the method return null, and
                // SetTableNames then leaves every table name unchanged.
                if (objectPropertiesDataset == null || objectPropertiesDataset.Tables.Count < 1)
                    throw new NullReferenceException("DataSet не инициализирован или не содержит таблиц");

				// The first table is always named alias, and a second one, when present, is named
				// saveAlias.
				objectPropertiesDataset.Tables[0].TableName = "alias";
				if (objectPropertiesDataset.Tables.Count > 1)
					objectPropertiesDataset.Tables[1].TableName = "saveAlias";

                return objectPropertiesDataset;
            }
            catch (Exception e)
            {
                Logger.Error( string.Format( "Ошибка получения таблиц объекта {0} [{1}] [{2}]", objectCode, query, Utils.GetConnParams(connectionString)),  e);
            }

            return null;
        }

		/// <summary>
		/// Renames the tables of baseDataSet from the rows of the first alias table: orders is a
		/// 1-based table position and calias is the new name, lowercased and trimmed. For example,
		/// a row with calias " Spec " and orders "2" on a three-table set renames Tables[1] to
		/// "spec".
		/// </summary>
		private static void SetTableNames(DataSet baseDataSet, DataSet aliases)
		{
			// A null alias set, or one with no tables, leaves all table names as they are.
			if (aliases == null || aliases.Tables.Count < 1)
			{
				return;
			}
			// Rows are applied in order, so a later row for the same position overwrites an
			// earlier one. Giving two different tables the same name makes the rename throw
			// DuplicateNameException, which reaches the caller's catch.
			foreach (DataRow row in aliases.Tables[0].Rows)
			{
				string tableName = row["calias"].ToString();
				string tableIndex = row["orders"].ToString();
				short tableNumber;
				// A value in orders that is not a 16-bit integer is only logged, and that row is
				// skipped.
				if (!Int16.TryParse(tableIndex, out tableNumber))
				{
					Logger.Error(string.Format("Не удалость получить номер таблицы {0} из таблицы alias. Int16.TryParse({1}) failed", tableName, tableIndex));
				}else if (tableNumber <= baseDataSet.Tables.Count)
				{
					if (tableNumber > 0)
					{
						tableNumber -= 1;
					}
					baseDataSet.Tables[tableNumber].TableName = tableName.ToLower().Trim();
				}
			}
		}

		/// <summary>
		/// Метод получения таблиц данных объекта.
		/// </summary>
		/// <param name="connectionString">Строка подключения к базе</param>
		/// <param name="objectCode">код объекта</param>
		/// <param name="aliases">Алиасы таблиц объекта</param>
		/// <returns>Таблицы документа</returns>
		private static DataSet GetValues(string connectionString, string objectCode, DataSet aliases)
		{
			// Runs EDIT with link -1 for the object; the rows returned become the document's value
			// tables.
			string query = string.Format("exec EDIT @Link=-1, @ObjCode='{0}'", QuoteSql(objectCode));

			try
            {
                Logger.Debug(string.Format("Получение таблиц объекта {0} [{1}] [{2}]", objectCode, query, Utils.GetConnParams(connectionString)));

                DataSet objectValuesDataset;
                switch (objectCode.ToUpper())
                {
                    // Built-in codes get three empty tables in place of the database result.
                    case "DICTIONARY_FMTQUERY":
                    case "DICTIONARY_SETTINGS_LOGICAL":
                        objectValuesDataset = new DataSet();
                        objectValuesDataset.Tables.Add(new DataTable(""));
                        objectValuesDataset.Tables.Add(new DataTable(""));
                        objectValuesDataset.Tables.Add(new DataTable(""));
                        break;
                    default:
                        objectValuesDataset = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, query, Utils.ExtSqlCmdTimeout(connectionString));
                        break;
                }

                // A value set with no tables is a failure and leads to a null return.
                if (objectValuesDataset == null || objectValuesDataset.Tables.Count < 1)
                {
                    throw new NullReferenceException("DataSet не инициализирован или не содержит таблиц");
                }

				// Tables are renamed from the aliases before returning, so the names match those
				// produced by GetSchemaTables for the same object.
				SetTableNames(objectValuesDataset, aliases);

                return objectValuesDataset;
            }
            catch (Exception e)
            {
                Logger.Error( string.Format( "Ошибка получения таблиц объекта {0} [{1}] [{2}]", objectCode, query, Utils.GetConnParams(connectionString)),  e);
            }

            return null;
		}

		private static DataSet GetSchemaTables(string connectionString, string objectCode, DataSet aliases)
		{
			// Sends the same EDIT command as GetValues, but reads it through a data reader to get
			// column metadata without loading any rows.
			string query = string.Format("exec EDIT @Link=-1, @ObjCode='{0}'", QuoteSql(objectCode));

			try
			{
				Logger.Debug(string.Format("Получение схем таблиц объекта {0} [{1}] [{2}]", objectCode, query, Utils.GetConnParams(connectionString)));

				DataSet schemaTableDataSet;
                switch (objectCode.ToUpper())
                {
                    case "DICTIONARY_FMTQUERY":
                    case "DICTIONARY_SETTINGS_LOGICAL":
                        // Built-in codes get three empty in-memory tables, just as in GetValues.
                        schemaTableDataSet = new DataSet();
                        schemaTableDataSet.Tables.Add(new DataTable(""));
                        schemaTableDataSet.Tables.Add(new DataTable(""));
                        schemaTableDataSet.Tables.Add(new DataTable(""));
                        break;
                    default:
                        // The using block disposes the reader once every result set has been read.
                        using (SqlDataReader reader = SqlHelper.ExecuteReader(connectionString, CommandType.Text, query, Utils.ExtSqlCmdTimeout(connectionString)))
                        {
                            if (reader == null)
                                throw new NullReferenceException("DataReader не инициализирован");

                            schemaTableDataSet = new DataSet("SchemaTables");
                            // Each result set becomes one table of column descriptions from
                            // GetSchemaTable, named by its index: three result sets give tables
                            // "0", "1" and "2".
                            int nextIndex = 0;
                            do
                            {
                                // GetSchemaTable returns one row per column of the current result
                                // set, with properties such as ColumnName and DataType, rather
                                // than the data itself.
                                DataTable table = reader.GetSchemaTable();
                                table.TableName = (nextIndex++).ToString();
                                schemaTableDataSet.Tables.Add(table);
                            } while (reader.NextResult());
                        }
                        break;
                }

				// Alias names replace the numeric names: with an alias row whose orders is 2 and
				// calias is spec, table "1" becomes "spec".
				SetTableNames(schemaTableDataSet, aliases);

				return schemaTableDataSet;
			}
			catch (Exception e)
			{
				Logger.Error(string.Format("Ошибка получения схем таблиц объекта {0} [{1}] [{2}]", objectCode, query, Utils.GetConnParams(connectionString)), e);
			}

			return null;
		}
		#endregion Получение схемы объекта

		#region Получение данных документа

		/// <summary>
		/// Метод получения данных документа
		/// </summary>
		/// <param name="connectionString">Строка подключения к базе</param>
		/// <param name="documentCode">код документа</param>
		/// <param name="documentLink">Линк документа</param>
		/// <param name="initialMode">Является ли запрос инициализирующим?</param>
		/// <param name="links">Линки редактируемых документов</param>
		/// <returns>результат текущего запроса</returns>
		public static ServerQueryResult GetDocumentValues(string connectionString, string documentCode, string documentLink, bool initialMode, string[] links)
		{
			// SqlInteger turns the link into a literal integer or the keyword null: " 12 " becomes
			// 12, and "abc" becomes null.
			string query = string.Format("exec EDIT @Link={0}, @ObjCode='{1}'", SqlInteger(documentLink), QuoteSql(documentCode));
			Logger.Debug(string.Format("Получаем данные документа [{0}, {1}]", query, Utils.GetConnParams(connectionString)));

			try
			{
				// In initial mode the batch begins by creating #TMP_LOOK_PLAT with one row per
				// link, so the EDIT call later in the same batch runs in a session where that
				// table exists.
				if (initialMode && links != null)
				{
					string preparationQuery = "create table #TMP_LOOK_PLAT(REF2 int)\n ";
					// Each link passes through SqlInteger, so the links {"5", "x"} insert the rows
					// 5 and null.
					foreach (string link in links)
					{
						preparationQuery += string.Format(" insert into #TMP_LOOK_PLAT values({0})\n ", SqlInteger(link));
					}
					query = preparationQuery + query;
				}

				// The aliases come from a separate EDIT_ALIASES call made after the data is
				// loaded, and are applied by position just as they are for the schema.
				var documentValue = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, query, Utils.ExtSqlCmdTimeout(connectionString));
                var aliases = GetAliases(connectionString, documentCode);

				SetTableNames(documentValue, aliases);

				if (documentValue == null)
				{
					return new ServerQueryResult(null, false, "", " Получен documentValues == null");
				}

				return new ServerQueryResult(Misc.SerializeAndCompress(documentValue), true);
			}
			catch (Exception e)
			{
				Logger.Error("Ошибка при получении данных документа. " + Utils.GetConnParams(connectionString), e);
				return new ServerQueryResult(null, false, "", e.Message);
			}
		}

		#endregion Получение данных документа

		#region Получение схемы БК

		/// <summary>
		/// Метод получения схемы справочника Бюджетной Классификации
		/// </summary>
		/// <param name="connectionString">строка подключения</param>
        /// <returns>Схема справочника Бюджетной Классификации</returns>
		public static ServerQueryResult GetBKFields(string connectionString)
		{
			// Only SqlException is caught here; any other exception thrown by the call or by
			// serialization passes up to the caller.
			Logger.Debug(string.Format("Запрос схемы БК. {0}", Utils.GetConnParams(connectionString)));

			try
			{
				string query = "exec get_bk_fields";
				DataSet dataSet = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, query, Utils.ExtSqlCmdTimeout(connectionString));

				Logger.Debug("Схема БК получена. " + Utils.GetConnParams(connectionString));
				return new ServerQueryResult(Misc.SerializeAndCompress(dataSet), true);
			}
			catch (SqlException e)
			{
				// The SQL error message becomes the error text of the failed result.
				Logger.Error( "Ошибка при получении схемы БК. " + Utils.GetConnParams(connectionString), e);
				return new ServerQueryResult(null, false, "", e.Message);
			}
		}

		#endregion Получение схемы БК

		#region Получение списка документов

		/// <summary>
		/// метод получения списка документов
		/// </summary>
		/// <param name="connectionString">строка подключения</param>
		/// <param name="gateLink">ссылка на документ с которого произведен вызов списка документов</param>
		/// <returns>список документов</returns>
		public static ServerQueryResult GetDocumentsList(string connectionString, string gateLink)
		{
			// The gate link is logged as received and is normalized only when the query is built.
			Logger.Debug(string.Format("Получение списка документов [{0}] [{1}]", Utils.GetConnParams(connectionString), gateLink));

			DataSet docsList;
			try
			{
				// A gateLink that is empty or not an integer is passed as null to GET_DOC_LIST.
				string query = "exec GET_DOC_LIST @nLinkNavigator = " + SqlInteger(gateLink);
				docsList = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, query, Utils.ExtSqlCmdTimeout(connectionString));

			}
			catch (Exception e)
			{
				Logger.Error("Ошибка при получении списка документов. " + Utils.GetConnParams(connectionString), e);
				return new ServerQueryResult(null, false, "", e.Message);
			}

			// Only the first table is returned. The result counts as successful only when
			// GET_DOC_LIST produced at least one table; otherwise null is serialized with a failed
			// flag.
			DataTable docsTable = docsList.Tables.Count > 0 ? docsList.Tables[0] : null;
			return new ServerQueryResult(Misc.SerializeAndCompress(docsTable), docsTable != null);
		}

		#endregion Получение списка документов

		#region Сохранение документа

		/// <summary>
		/// Возвращает последнюю html форму хранимой в переданном dataset
		/// </summary>
		/// <param name="htmlDataSet">DataSet содержащий одну или несколько html форм</param>
		/// <returns>Последняя html формав переданном dataset</returns>
		private static string GetSaveHtml(DataSet htmlDataSet)
		{
			// Scans the tables in order and returns htmlcode from the first row of the first table
			// that has that column and at least one row.
			foreach (DataTable table in htmlDataSet.Tables)
			{
				if (table.Columns.Contains("htmlcode") && table.Rows.Count > 0)
				{
					return table.Rows[0]["htmlcode"].ToString(); 
				}
			}
			// An empty string means no table carried an htmlcode value.
			return "";
		}

        /// <summary>
        /// Очищает переданную временную таблицу.
        /// </summary>
        /// <param name="sqlConnection">sqlConnection у которого есть доступ к временной таблице и возможность выполнять запросы</param>
        /// <param name="guidStr">GUID xml документа без пробелов, содержащих верхней регистр и иных знаков, разделенных дефисом</param>
        /// <param name="objectCode">Код объекта</param>
		private static void ClearTemporary(SqlConnection sqlConnection, string guidStr, string objectCode)
		{
			// An empty GUID is sent as the SQL keyword null; any other value is sent as a quoted
			// literal.
			guidStr = Misc.IsStringEmpty(guidStr) ? "null" : string.Format("'{0}'", QuoteSql(guidStr));

            // Runs on the caller's connection, so it shares the caller's session, and any
            // exception it raises goes to the caller.
            SqlHelper.ExecuteNonQuery(
				sqlConnection,
				CommandType.Text,
				"exec dbo.[SYS_TABLE_DELETE] @RID = " + guidStr + ", @ObjCode = '" + QuoteSql(objectCode) + "'",
                Utils.ExtSqlCmdTimeout(sqlConnection.ConnectionString));
		}

		/// <summary>
		/// Метод сохранения документа
		/// </summary>
        /// <param name="connectionString">Строка подключения к базе-источнику</param>
        /// <param name="link">Линк обновляемого документа</param>
        /// <param name="objectCode">КОД объекта</param>
        /// <param name="saveData">Строка для сохранения состоящая из команды сохранения и команды контроля</param>
        /// <param name="skipControl">Признак необходимости контроля</param>
        /// <param name="newSave">Признак новизны документа</param>
        /// <param name="guidStr">GUID xml документа без пробелов, содержащих верхней регистр и иных знаков, разделенных дефисом</param>
        /// <returns>Сведения о результате сохранения</returns>
		public static SaveDocumentResult SaveDocument(string connectionString, string link, string objectCode, byte[] saveData, bool skipControl, bool newSave, string guidStr)
		{
			Logger.Debug(string.Format("Сохранение документа {0}, [{1}]", objectCode, Utils.GetConnParams(connectionString)));

			SaveDocumentResult saveResult = new SaveDocumentResult();

            // The connection is created outside the try block so that the cleanup after the catch
            // can use it as well.
            var sqlConnection = new SqlConnection(connectionString);

			try
			{
				// The payload must unpack to at least two strings: index 0 is the command for an
				// existing document and index 1 the command for a new one. A shorter array throws
				// inside the try block and is reported in Er.
				string[] commands = Misc.UnPackData<string[]>(saveData);
				string saveCommand = commands[0];
				string saveCommandInsert = commands[1];

				// The command at index 0 is always serialized into D, even when newSave means the
				// command at index 1 is the one that runs.
				saveResult.D = Misc.SerializeAndCompress(saveCommand);
                    
				sqlConnection.Open();

                int cmdTimeout = Utils.ExtSqlCmdTimeout(connectionString);
				// Only one of the two commands is run, chosen by newSave, on the connection that
				// control and the final save then reuse.
				if (newSave)
				{
					SqlHelper.ExecuteNonQuery(sqlConnection, CommandType.Text, saveCommandInsert, cmdTimeout);
				}
				else
				{
					SqlHelper.ExecuteNonQuery(sqlConnection, CommandType.Text, saveCommand, cmdTimeout);
				}

				//-------------------Выполняется контроль------------------
				if (!skipControl)
				{
					// ControlDocument runs on the same open connection, so it sees whatever the
					// save command has just written in this session.
					saveResult.CDR = ControlDocument(sqlConnection, objectCode, guidStr, link);
					
					// A missing state or a state of 2 or less stops the save: a state of 2 returns
					// with Er set, while a state of 3 goes on to the final save.
					if (!saveResult.CDR.St.HasValue || saveResult.CDR.St <= 2)
					{
						Logger.Debug(string.Format("Документ не прошел контроль State = {0}. {1}", saveResult.CDR.St, Utils.GetConnParams(connectionString)));
						
						saveResult.Er = "Не прошел контроль";
						// Only new documents have their temporary rows for the GUID cleared when
						// control fails; for existing documents nothing is cleared.
						if (newSave)
						{
							ClearTemporary( sqlConnection, guidStr, objectCode);
						}

						// The early return closes the connection itself and skips the cleanup that
						// follows the catch.
						sqlConnection.Close();
						return saveResult;
					}
				}

				// A new document calls dbo.[SAVE] with the GUID, the link as an integer and
				// PostBack=1, while an existing one calls SAVE_DOC with the object code alone. An
				// empty GUID is sent here as '' rather than null.
				string query = newSave ? string.Format("exec dbo.[SAVE] @ObjCode = '{0}', @RID = '{1}', @Link={2}, @PostBack=1", QuoteSql(objectCode), QuoteSql(guidStr), SqlInteger(link)) :
				                         string.Format("exec SAVE_DOC @cObjCode='{0}'", QuoteSql(objectCode));
				var saveResultData = SqlHelper.ExecuteDataset(sqlConnection, CommandType.Text, query, cmdTimeout);

                // The saved link is read from the link column of the first row of the first table;
                // with no tables it is empty, and a first table with no rows throws into the
                // catch.
                saveResult.Ln = saveResultData.Tables.Count > 0 ? saveResultData.Tables[0].Rows[0]["link"].ToString() : "";
				// Ht receives the first htmlcode found in the save result, serialized and
				// compressed, or an empty string if there is none.
				saveResult.Ht = Misc.SerializeAndCompress(GetSaveHtml(saveResultData));
				
				if (newSave)
				{
					ClearTemporary(sqlConnection, guidStr, objectCode);
				}
				sqlConnection.Close();

				Logger.Debug(string.Format("Линк сохраненного документа [{0}]  ", saveResult.Ln) + Utils.GetConnParams(connectionString));
                return saveResult;

			}
			catch (Exception e)
			{
				// The message is appended to any earlier Er text, with CRLF pairs removed so that
				// it stays on one line.
				saveResult.Er += string.Format("Ошибка сохранения документа [{0}]", e.Message.Replace("\r\n", ""));
				Logger.Error("Ошибка при сохранении документа. " + Utils.GetConnParams(connectionString), e);
            }
		
			// This cleanup runs after every caught exception, whatever newSave is. It sits outside
			// the try block, so an exception it throws goes to the caller.
			ClearTemporary(sqlConnection, guidStr, objectCode);

            return saveResult;
		}

		#endregion Сохранение документа

		#region Удаление документов

		/// <summary>
		/// Метод для удаления документов
		/// </summary>
        /// <param name="connectionString">строка подключения к базе-источнику</param>
        /// <param name="objLink">линк объекта удаляемых документов </param>
        /// <param name="links">линки документов</param>
        /// <param name="deleteMethod">Строка, содержащая команды для удаления</param>
		public static ServerQueryResult DeleteDocuments(string connectionString, string objLink, string[] links, string deleteMethod)
		{
			// The result starts out as a failure; only a complete deletion protocol below sets S.
			ServerQueryResult result = new ServerQueryResult(null, false);

			try
			{
                // A null list is rejected before logging, because string.Join in the log call
                // would otherwise throw.
                if (links == null)
                {
                    return new ServerQueryResult(null, false, "", "Передан не инициализированный список удаляемых документов links");
                }

				Logger.Debug(string.Format("Удаляем документы {0} из документа {1}, методом {2}, параметры: {3}", string.Join(",", links), objLink, deleteMethod, Utils.GetConnParams(connectionString)));

				// A missing object link or delete method ends the call before any SQL is built.
				if (Misc.IsStringEmpty(objLink))
				{
                    return new ServerQueryResult(null, false, "", "Не указан объект из которого удаляются документы");
				}
				if (Misc.IsStringEmpty(deleteMethod))
				{
                    return new ServerQueryResult(null, false, "", "Не задан метод удаления документов");
				}

				// U is set before each stage to describe that stage, so the catch can append the
				// exception text to it. A failure during the database call, for example, yields
				// "Ошибка запроса удаления документов из базы. " followed by the exception
				// message.
				result.U = string.Format("Ошибка подготовки запроса удаления документов {0} из документа {1}, методом {2}", string.Join(",", links), objLink, deleteMethod);
				StringBuilder queryBuilder = new StringBuilder();

				// определяем таблицу для хранения удаляемых линков
				queryBuilder.AppendLine("create table #t_doc_links(link int, object int)");
				// Each insert pairs one link with the object link, both passed through SqlInteger,
				// so any value that is not an integer is stored as null.
				foreach (var link in links)
				{
					queryBuilder.AppendFormat("insert into #t_doc_links values({0},{1}){2}", SqlInteger(link), SqlInteger(objLink), Environment.NewLine);
				}

				// The caller's delete commands are added as they are, after the inserts, so that
				// they run in the same batch where #t_doc_links already holds the links.
				queryBuilder.AppendLine(deleteMethod);

				result.U = "Ошибка запроса удаления документов из базы";
				DataSet delResultSet = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, queryBuilder.ToString(), Utils.ExtSqlCmdTimeout(connectionString));

                string errMessage;
                // The protocol must have htmlcode in table 1 and del in table 0. The checks
                // short-circuit, so errMessage holds the text of the first check that failed.
                if (CheckExistance(delResultSet, 1, "htmlcode", out errMessage) && CheckExistance(delResultSet, 0, "del", out errMessage))
				{
					// Токи, содержащие строки (documents rows) линков удаляемых документов с определенным флагом
					DataRow[] deletedLinkRows = delResultSet.Tables[0].Select("del = 1");

                    // The HTML protocol is taken from the first row of table 1; if that table has
                    // no rows, the access throws into the catch.
                    result.D = Misc.SerializeAndCompress(delResultSet.Tables[1].Rows[0]["htmlcode"].ToString());
					// S is true only when every row of table 0 has del = 1: three of three gives
					// true, two of three gives false, and an empty table gives true.
					result.S = deletedLinkRows.Length == delResultSet.Tables[0].Rows.Count;
					if (deletedLinkRows.Length > 0)
					   result.L = "Есть удаленные документы";

					errMessage = "";
				}
				else
				{
					result.U = "Ошибка чтения протокола удаления";
				}

				// This overwrites the text set in the branches above, so U ends up empty on
				// success or holds the CheckExistance message on failure.
				result.U = errMessage;
			}
			catch (Exception e)
			{
				Logger.Error( "Ошибка при удалении документов. " + Utils.GetConnParams(connectionString), e);
				// The exception text is appended to the text of the current stage, and S is reset
				// to false.
				result.U += string.Format(". {0}", e.Message);
				result.S = false;
			}

			return result;
		}

        /// <summary>
        /// Checks that a table with the given index exists and has the named column, and on failure
        /// explains which part is missing.
        /// </summary>
        private static bool CheckExistance(DataSet dataSet, int tableIndex, string columnName, out string errMessage)
        {
            if (dataSet == null)
            {
                errMessage = "Передан не инициализированный DataSet.";
                return false;
            }

            // Later messages are appended to this prefix: a one-table set checked at index 1 gives
            // "Ошибка значения DataSet." followed directly by "Отсутствует таблица с индексом 1".
            errMessage = "Ошибка значения DataSet.";

            if (dataSet.Tables.Count <= tableIndex)
            {
                errMessage += string.Format("Отсутствует таблица с индексом {0}", tableIndex);
                return false;
            }

            if (!dataSet.Tables[tableIndex].Columns.Contains(columnName))
            {
                errMessage += string.Format("Отсутствует колонка {0}", columnName);
                return false;
            }

            // On success the message is cleared, so callers can pass errMessage on as it is.
            errMessage = "";
            return true;
        }

		#endregion

		#region Контроль документа

		/// <summary>
		/// Метод контроля документа
		/// </summary>
		/// <param name="sqlConnection">sqlConnection у которого есть доступ к временным таблицам где хранится информация о документе и возможность выполнять запросы</param>
		/// <param name="objectCode">Код объекта</param>
		/// <param name="guid">GUID xml документа без пробелов, содержащих верхней регистр и иных знаков, разделенных дефисом</param>
        /// <param name="link">Линк документа</param>
        /// <returns>результат контроля</returns>
		private static ControlDocumentResult ControlDocument(SqlConnection sqlConnection, string objectCode, string guid, string link)
		{
			ControlDocumentResult controlResult = new ControlDocumentResult();
			
			try
			{
				// An empty GUID becomes the keyword null, and any other value a quoted literal,
				// just as in ClearTemporary.
				guid = Misc.IsStringEmpty(guid) ? "null" : string.Format("'{0}'", QuoteSql(guid));
				// SET ARITHABORT ON is sent in the same batch, just before dbo.[CHECK], with the
				// link as an integer or null.
				DataSet dataSet = SqlHelper.ExecuteDataset(sqlConnection, CommandType.Text, string.Format("SET ARITHABORT ON exec dbo.[CHECK] @RID = {0}, @ObjCode = '{1}', @Link={2}", guid, QuoteSql(objectCode), SqlInteger(link)),  Utils.ExtSqlCmdTimeout(sqlConnection.ConnectionString));
                string state = "0";

				// The control HTML is read from cell [0][0] and the state from cell [0][1]. A
				// first table with no rows or only one column throws an exception that is not a
				// SqlException, which goes to SaveDocument's catch.
				if (dataSet.Tables.Count > 0)
				{
					controlResult.Ht = Misc.SerializeAndCompress( dataSet.Tables[0].Rows[0][0].ToString());
					state = dataSet.Tables[0].Rows[0][1].ToString();
				}

				// No tables, or an empty state cell, gives state 0, which SaveDocument treats as a
				// failed control.
				if (Misc.IsStringEmpty(state))
				{
					state = "0";
				}

				// A state that is not an integer makes int.Parse throw FormatException, which is
				// not caught here.
				controlResult.St = int.Parse(state);

			}
			catch (SqlException e)
			{
                // Only SQL errors are turned into Er, with the text from
                // SqlCommon.DetailedSqlExceptionMessage; St is not assigned in this path.
                string errorMessage = SqlCommon.DetailedSqlExceptionMessage(e);
				Logger.Error( string.Format( "Ошибка при выполнении процедуры контроля: {0}. {1}", errorMessage, Utils.GetConnParams(sqlConnection.ConnectionString)));
				controlResult.Er = errorMessage;

			}

			return controlResult;
		}
		#endregion

        #region Получение первичных документов
		/// <summary>
		/// Метод получения списка имен первичных документов.
		/// </summary>
        /// <param name="connectionString">Строка подключения к базе-источнику</param>
        /// <param name="servicePath">Полный путь до заданного сервиса.</param>
        /// <param name="links">Линки документов</param>
        /// <returns>Список имен первичных документов.</returns>
		public static ServerQueryResult GetPrimaryDocumentsList(string connectionString, string servicePath, string[] links)
		{ 
			// A null or empty list fails at once, without any database call.
			if (links == null || links.Length == 0)
			{
				Logger.Error( "Получение списка первичных документов не возможно, линки документов пусты. " + Utils.GetConnParams(connectionString));
				return new ServerQueryResult(null, false, "", "Получение списка первичных документов не возможно, линк документа пуст.");
			}

			Logger.Debug( string.Format("Получение списка первичных документов [{0}, {1}] ", string.Join(",", links), Utils.GetConnParams(connectionString)));

			try
			{
				// Builds #iia_temp_link_table with one integer link per row, followed by
				// SET_GET_PRIMARY_IMAGE in list mode in the same batch.
				string query = PrepareTempTableSql("#iia_temp_link_table", "link int", links);
				query += string.Format(" exec SET_GET_PRIMARY_IMAGE @cMode = 'list', @cTable = '{0}'", "#iia_temp_link_table");

				var queryDataSet = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, query,  Utils.ExtSqlCmdTimeout(connectionString));

				// Only the first table is returned; a result with no tables throws and falls
				// through to the failure below.
				return new ServerQueryResult(Misc.SerializeAndCompress(queryDataSet.Tables[0]), true);
			}
			catch (Exception e)
			{
				Logger.Error( "Ошибка получения url первичных документов. " + Utils.GetConnParams(connectionString), e);
			}

			// This failure carries no error text; the exception appears only in the log.
			return new ServerQueryResult(null, false);
		}


        /// <summary>
        /// Метод получения url первичного документа.
        /// </summary>
        /// <param name="connectionString">Строка подключения к базе-источнику.</param>
        /// <param name="filename">Имя файла первичного документа.</param>
        /// <param name="useCompression">Необходимость сжатия</param>
        /// <returns>Ссылка на первичный документ</returns>
        public static ServerQueryResult GetPrimaryDocument(string connectionString, string filename, bool useCompression)
        {
            try
            {
                byte[] outByteArray;
                // In remote mode the file comes from PrimaryRemoteService, is compressed if
                // requested, and the local file system is not touched.
                if (PrimaryRemoteService.UseRemoteService)
                {
                    Logger.Debug("Получаем файл от удаленного web-сервиса");
                    outByteArray = PrimaryRemoteService.GetFile(filename);
                    if (useCompression)
                        outByteArray = ZipHelper.Compress(outByteArray);
                    return new ServerQueryResult(outByteArray, true);
                }

                Logger.Debug( string.Format( "Получаем первичный документ {0} строка подключения: {1}", filename, Utils.GetConnParams(connectionString)));

                // The path starts empty, so it falls back to FileService.DefaultSaveDirectory.
                string path = "";

                if (Misc.IsStringEmpty(path))
                {
                    path = FileService.DefaultSaveDirectory;
                    path = path.TrimEnd(System.IO.Path.DirectorySeparatorChar);
                    if (path.EndsWith("uploads", StringComparison.InvariantCultureIgnoreCase))
                    {
                        path = path.Substring(0, path.Length - 7);
                    }
                }

                // The file is looked up by name under the computed directory.
                byte[] bytes = FileService.LoadFromPathFile(path, filename);
                // A null result from FileService is reported as a failure with a user-facing
                // message.
                if (bytes == null)
                {
                    return new ServerQueryResult(null, false, "Ошибка открытия файла.", string.Format("Ошибка открытия файла {0}", filename));
                }

                if (useCompression)
                {
                    bytes = ZipHelper.Compress(bytes);
                }

                return new ServerQueryResult(bytes, true);
            }
            catch (Exception e)
            {
                Logger.Error( string.Format( "Не удалось загрузить файл {0}. {1}", filename, Utils.GetConnParams(connectionString)), e);
                return new ServerQueryResult(null, false, "Ошибка открытия файла.", string.Format("Не удалось загрузить файл {0}", filename));
            }
        }

        /// <summary>
        /// Сохранения первичного документа на сервере
        /// </summary>
        /// <param name="connectionString">Строка подключения к базе-источнику.</param>
        /// <param name="bytes">Файл первичного документа в байтовом представлении.</param>
        /// <param name="fileName">Имя файла первичного документа</param>
        /// <param name="usedCompression">Сжимался ли перед отправкой файл</param>
        /// <returns>имя файла первичного документа</returns>
        public static ServerQueryResult AddPrimaryDocument(string connectionString, byte[] bytes, string fileName, bool usedCompression)
        {
            try
            {
                Logger.Debug( string.Format("Добавляем первичный документ [filename: {0}, connectionString: {1}]", fileName, Utils.GetConnParams(connectionString)));

                string inputPath;
                // In remote mode the bytes go to the remote service as received, without
                // decompression, and the path it returns is passed back unchanged.
                if (PrimaryRemoteService.UseRemoteService)
                {
                    Logger.Debug( "Сохраняем файл на удаленный web-сервис");
                    inputPath = PrimaryRemoteService.UploadFile(fileName, bytes);
                    return new ServerQueryResult(inputPath, true);
                }

                string path = "";
                // Client-side compression is undone before the file is written locally.
                if (usedCompression)
                    bytes = ZipHelper.Decompress(bytes);

                // устанавливаем каталог 
                SqlConnectionStringBuilder sqlConnection = new SqlConnectionStringBuilder(connectionString);

                // Files are stored in a subdirectory named after the UserID of the connection
                // string. With user u1, the path becomes the default directory, then u1, then the
                // file name.
                if (Misc.IsStringEmpty(path))
                {
                    path = string.Format("{0}{1}{2}", FileService.DefaultSaveDirectory.TrimEnd(Path.DirectorySeparatorChar), Path.DirectorySeparatorChar, sqlConnection.UserID);
                }
                else
                {
                    path = string.Format("{0}{1}{2}", path.TrimEnd(Path.DirectorySeparatorChar), Path.DirectorySeparatorChar, sqlConnection.UserID);
                }
                // The file name is appended after the per-user directory, using the platform's
                // separator.
                path = string.Format("{0}{1}{2}", path, Path.DirectorySeparatorChar, fileName);

                // производим запись в файловую систему 
                string name = FileService.SaveAtPathFile(bytes, path);
                if (name == null)
                {
                    return new ServerQueryResult(null, false, "Ошибка сохранения файла первичного документа", "Ошибка сохранения файла первичного документа. name == null");
                }

                name = string.Format("uploads{1}{0}{1}{2}", sqlConnection.UserID, Path.DirectorySeparatorChar, name);
                return new ServerQueryResult(name, true);
            }
            catch (Exception e)
            {
                Logger.Error( "Ошибка добавления первичного документа. " + Utils.GetConnParams(connectionString), e);
                return new ServerQueryResult(null, false, "Ошибка загрузки файла первичного документа на сервис", e.Message);
            }
        }

        /// <summary>
        /// Удаление первичных документов
        /// </summary>
        /// <param name="connectionString">Строка подключения к базе-источнику.</param>
        /// <param name="servicePath">Полный путь до заданного сервиса.</param>
        /// <param name="docLink">Линк первичного документа</param>
        /// <param name="linkAll">содержит линки записей таблицы линков, которые необходимо удалить из таблицы линков </param>
        /// <returns>Успешность запроса</returns>
        public static ServerQueryResult RemovePrimaryDocuments(string connectionString, string servicePath, string docLink, string linkAll)
		{
			Logger.Debug( string.Format("Удаление первичных документов [{0}, {1}, {2}]", docLink, linkAll, Utils.GetConnParams(connectionString)));

			try
			{
				// Links are split on commas and each one is passed through SqlInteger, so "4, 7,x"
				// gives the rows 4, 7 and null. A null linkAll throws, and the call ends as a
				// failure.
				var links = linkAll.Split(',');
				string query = PrepareTempTableSql("#iia_temp_link_table", "link int", links);
				query += string.Format(" exec SET_GET_PRIMARY_IMAGE @cMode = 'del', @cTable = '{0}'", "#iia_temp_link_table");

				SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, query, Utils.ExtSqlCmdTimeout(connectionString));
				// Success means only that the batch ran without error; docLink is used for logging
				// only.
				return new ServerQueryResult(null, true, "", "Документ удален");
			}
			catch (Exception e)
			{
				Logger.Error( "Ошибка удаления первичного документа. " + Utils.GetConnParams(connectionString), e);
			}
			// Reached only after an exception.
			return new ServerQueryResult(null, false, "Ошибка удаления первичного документа", "Ошибка удаления первичного документа");
		}
        #endregion

		/// <summary>
		/// Метод подготавливает SQL код для создания временной таблицы на устройстве и вставки в неё данных
		/// </summary>
		/// <param name="tableName">Имя временной таблицы</param>
		/// <param name="fields">Поля таблицы (Request("TableFields"))</param>
		/// <param name="values">Значения полей таблицы (Request("TableDatas"))</param>
		/// <returns>SQL код создания таблицы и вставки в неё данных</returns>
		public static string PrepareTempTableSql(string tableName, string[] fields, IEnumerable<string[]> values)
		{
			string fieldsForInsert = "";

			// The table is dropped first if it exists in tempdb, so a table left over from an
			// earlier batch in the same session does not make CREATE TABLE fail.
			string query = string.Format("IF object_id('tempdb..{0}') is not null DROP TABLE {0}", tableName);

			query += string.Format(" CREATE TABLE {0} (", tableName);

			// The INSERT column list uses the first word of each definition: "checked int"
			// contributes checked.
			foreach (string field in fields)
			{
			    string[] tmp = field.Trim().Split(' ');
				fieldsForInsert += string.Format("{0},", tmp[0]);
			}

			// The definitions are joined exactly as given. For fields {"checked int", "NOTE int"}
			// and the row {"1", "2"}, the result ends with CREATE TABLE #T (checked int,NOTE int)
			// INSERT INTO #T (checked,NOTE) VALUES (1,2).
			query += string.Format("{0})", string.Join(",", fields));

			fieldsForInsert = fieldsForInsert.Trim(',');

			// Values are joined without quoting, so callers format each one beforehand; an empty
			// sequence creates the table with no rows.
			foreach (string[] rowValue in values)
			{
				query += string.Format(" INSERT INTO {0} ({1}) VALUES ({2})", tableName, fieldsForInsert, string.Join(",", rowValue));
			}

			return query;
		}
		
		/// <summary>
		/// Метод подготавливает SQL код для создания временной таблицы на устройстве и вставки в неё данных
		/// </summary>
		/// <param name="tableName">Имя временной таблицы</param>
		/// <param name="field">Имя поля таблицы</param>
		/// <param name="fieldValues">Значения поля таблицы</param>
		/// <returns>SQL код создания таблицы и вставки в неё данных</returns>
		private static string PrepareTempTableSql(string tableName, string field, string[] fieldValues)
		{
			// Each value passes through SqlInteger into a one-column row: {"3", "a"} gives the
			// rows (3) and (null). A null array makes Select throw ArgumentNullException.
			return PrepareTempTableSql(tableName, new[]{field}, fieldValues.Select(p => new [] {SqlInteger(p)}).ToArray());
		}

		/// <summary>
		/// Экранирует значение для вставки в строковый литерал SQL
		/// </summary>
		/// <param name="value">Значение</param>
		/// <returns>Значение с удвоенными апострофами</returns>
		private static string QuoteSql(string value)
		{
			// A null value stays null, and string.Format then renders it as empty text.
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Возвращает целое число в текстовом виде или null, если значение не является целым числом
		/// </summary>
		/// <param name="value">Значение</param>
		/// <returns>Текст целого числа для SQL</returns>
		private static string SqlInteger(string value)
		{
			long number;
			// Trims the value and parses it as a 64-bit integer: " 42 " gives 42 and "-7" gives
			// -7, while "4.5", null or a number beyond the long range gives the keyword null. The
			// output uses the invariant culture.
			return value != null && long.TryParse(value.Trim(), out number) ? number.ToString(CultureInfo.InvariantCulture) : "null";
		}


		#region Получение аналитических признаков
		/// <summary>
		/// Метод получения аналитических признаков
		/// </summary>
		/// <param name="connectionString">Строка подключения к базе-источнику</param>
		/// <param name="docCode">Код документа</param>
		/// <param name="links">Линки документов</param>
		/// <returns>DataSet аналитических признаков</returns>
		public static ServerQueryResult GetDocsSigns(string connectionString, string docCode, string[] links)
		{
		    // The SQL text is declared outside the try block so that both catches can log the
		    // batch that failed.
		    string sql = "";
			try
			{
				 Logger.Debug(string.Format("Получаем значения аналитических признаков [{0}, {1}]", docCode, Utils.GetConnParams(connectionString)));

				 string query = PrepareTempTableSql("#TEMP_SELECT_ANALITIC", "LINK int", links);
				 // The server decides between DOC_ANALITIC_SELECT and DOC_ANALITIC_SELECT_CREDIT
				 // by comparing the object's class code with DOCUMENT_GZ_CLASS. Both receive the
				 // temporary table name and the quoted document code.
				 sql = string.Format(
				 	"{0} IF dbo.obj_class_code('{2}') <> 'DOCUMENT_GZ_CLASS' exec DOC_ANALITIC_SELECT {1}, '{2}' ELSE exec DOC_ANALITIC_SELECT_CREDIT {1}, '{2}'",
				 	query, "#TEMP_SELECT_ANALITIC", QuoteSql(docCode));

				 // The drop at the end runs only if the procedure succeeds; otherwise the DROP
				 // check at the start of the next PrepareTempTableSql batch clears the leftover
				 // table in this session.
				 sql += string.Format(" DROP TABLE {0}", "#TEMP_SELECT_ANALITIC");
				 var queryResultDataSet = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, sql, Utils.ExtSqlCmdTimeout(connectionString));

				return new ServerQueryResult(Misc.SerializeAndCompress(queryResultDataSet), true);
			}
			catch (SqlException sqlEx)
			{
                Logger.Error(string.Format("SqlException получения аналитических признаков [{0}] {1}", sql, Utils.GetConnParams(connectionString)), sqlEx);
				// Only SQL errors with severity class 16 and state 1 have their message copied
				// into both text fields of the result; other SQL errors carry it only as error
				// text.
				if (sqlEx.State == 1 && sqlEx.Class == 16)
				{
					return new ServerQueryResult(null, false, sqlEx.Message, sqlEx.Message);
				}
				return new ServerQueryResult(null, false, "", sqlEx.Message);
			}
			catch (Exception ex)
			{
                Logger.Error(string.Format("Ошибка получения аналитических признаков [{0}] {1}", sql, Utils.GetConnParams(connectionString)), ex);
				return new ServerQueryResult(null, false, "", ex.Message);
			}
		}

        #endregion

		#region Установка аналитических признаков
		/// <summary>
		/// Метод сохранения аналитических признаков
		/// </summary>
		/// <param name="connectionString">Строка подключения к базе-источнику</param>
		/// <param name="docCode">Код документа</param>
		/// <param name="links">Линки документов</param>
        /// <param name="checks">Признаки аналитик</param>
		/// <returns>Успешность запроса</returns>
		public static ServerQueryResult SetDocsSigns(string connectionString, string docCode, string[] links, string[][] checks )
		{
			try
			{
				Logger.Debug(string.Format("Сохраняем значения аналитических признаков [{0}, {1}]", docCode, Utils.GetConnParams(connectionString)));

				// The links and the checks go into two separate temporary tables built at the head
				// of the same batch.
				string linksSql = PrepareTempTableSql("#TEMP_SELECT_LINKS", "LINK int", links);
				string[] fields = { "checked int", "NOTE int" };
				// Every cell of checks passes through SqlInteger, so {{"1", ""}} gives the row (1,
				// null); a null checks throws ArgumentNullException, which the general catch
				// reports.
				string checksSql = PrepareTempTableSql("#TEMP_SELECT_CHECKS", fields, checks.Select(row => row.Select(v => SqlInteger(v)).ToArray()));

				// Both tables are created before the class-dependent save procedure, which
				// receives the links table name, the document code and the checks table name.
				string sql = string.Format(
					"{0} {1} IF dbo.obj_class_code('{3}') <> 'DOCUMENT_GZ_CLASS'  exec DOC_ANALITIC_SAVE  {2}, '{3}', {4} ELSE exec DOC_ANALITIC_SAVE_CREDIT  {2}, '{3}', {4}",
					linksSql, checksSql, "#TEMP_SELECT_LINKS", QuoteSql(docCode), "#TEMP_SELECT_CHECKS");

				// Both temporary tables are dropped at the end of the batch.
				sql += string.Format(" DROP TABLE {0} DROP TABLE {1}", "#TEMP_SELECT_LINKS", "#TEMP_SELECT_CHECKS");

				// The returned data is not used; only the absence of an exception matters.
				SqlHelper.ExecuteDataset(connectionString, CommandType.Text, sql, Utils.ExtSqlCmdTimeout(connectionString));

				return new ServerQueryResult(null, true, "", "");
			}
			catch (SqlException sqlEx)
			{
				// Messages that start with #MSG# carry user text: "#MSG#Locked#x" splits into "",
				// "MSG", "Locked" and "x", so arr[2] is "Locked".
				if (sqlEx.State == 1 && sqlEx.Class == 16 && sqlEx.Message.StartsWith("#MSG#"))
				{
					string[] arr = sqlEx.Message.Split('#');
	                Logger.Error("Ошибка сохранения аналитических признаков. " + Utils.GetConnParams(connectionString), sqlEx);
					return new ServerQueryResult(null, false, arr[2], sqlEx.Message);
				}
	            Logger.Error("Ошибка сохранения аналитических признаков. " + Utils.GetConnParams(connectionString), sqlEx);
				return new ServerQueryResult(null, false, "", sqlEx.Message);
			}
			catch (Exception ex)
			{
               Logger.Error("Ошибка сохранения аналитических признаков. " + Utils.GetConnParams(connectionString), ex);
				return new ServerQueryResult(null, false, "", ex.Message);
			}
		}

		#endregion

        #region Проставление аналитических признаков

        /// <summary>
        /// Метод автоматической простановки аналитических признаков
        /// </summary>
        /// <param name="connectionString">Строка подключения к базе-источнику</param>
        /// <param name="docLinks">Линки документов</param>
        /// <param name="modeUndo">Выполнить точную или приближенную простановку аналитик </param>
        /// <returns>Успешность запроса</returns>
        public static ServerQueryResult AutoSetDocsSigns(string connectionString, string[] docLinks, bool modeUndo)
        {
            // Declared outside the try block so that the catch can log the SQL built so far.
            string sql = "";

            try
            {
                // A null docLinks throws in string.Join inside the try block, and the call ends as
                // a failure.
                Logger.Debug(string.Format("Проставляем автоматически значения аналитических признаков {0}, {1}", string.Join(",", docLinks), Utils.GetConnParams(connectionString)));

                sql = PrepareTempTableSql("#TABLE_FOR_AUTOMAT", "LINK int", docLinks);

                // modeUndo chooses P_UNDO_ANALITIC; otherwise P_SETAUTO runs with
                // 'AUTOMAT_ANALITIC'. Either way it follows the filled #TABLE_FOR_AUTOMAT in the
                // same batch.
                sql += modeUndo ? " exec P_UNDO_ANALITIC " : " exec P_SETAUTO 'AUTOMAT_ANALITIC' "; 

                SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, sql, Utils.ExtSqlCmdTimeout(connectionString));

                return new ServerQueryResult(null, true);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка автоматической простановки аналитических признаков [{0}] {1}", sql, Utils.GetConnParams(connectionString)), ex);
                return new ServerQueryResult(null, false, "", ex.Message);
            }
        }

	    #endregion

        /// <summary>
        /// Runs web_temp_collection on a temporary link table and returns its DataSet, or null
        /// after a logged exception; callers treat null as failure.
        /// </summary>
        private static DataSet WebTempCollection(string connectionString, string[] links, int mode)
        {
            string sql = "";

            try
            {
                sql = PrepareTempTableSql("#iia_temp_link_table", "LINK int", links);
                // The mode is written into the SQL as a number, and the table name is passed as a
                // string.
                sql += string.Format(" exec web_temp_collection @nMode = {0}, @cTable = '{1}'", mode, "#iia_temp_link_table");
                return SqlHelper.ExecuteDataset(connectionString, CommandType.Text, sql, Utils.ExtSqlCmdTimeout(connectionString));

            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка сброса аналитических признаков [{0}] {1}", sql, Utils.GetConnParams(connectionString)), ex);
            }

            return null;
        }

        #region Сбросить аналитические признаки

        /// <summary>
        /// Метод сброса аналитических признаков
        /// </summary>
        /// <param name="connectionString">Строка подключения к базе-источнику</param>
        /// <param name="docLinks">Линки документов</param>
        /// <returns>Успешность запроса</returns>
        public static ServerQueryResult ResetDocsSigns(string connectionString, string[] docLinks)
        {
            // This log call is outside any try block, so a null docLinks throws from string.Join
            // to the caller.
            Logger.Debug(string.Format("Сбрасываем значения аналитических признаков {0}, {1}", string.Join(",", docLinks), Utils.GetConnParams(connectionString)));

            // The call counts as successful whenever WebTempCollection returns a DataSet, whatever
            // it contains.
            return WebTempCollection(connectionString, docLinks, 1) != null ? new ServerQueryResult(null, true, "", "") : new ServerQueryResult(null, false, "", "");
        }
        #endregion

        #region Проверка возможности подписывания первичных документов

        /// <summary>
        /// Метод проверки установки признака использования подписывания первички.
        /// </summary>
        /// <param name="connectionString">Строка подключения к базе-источнику</param>
        /// <returns>Флаг использования подписывания первички</returns>
        public static ServerQueryResult IsUseSigning(string connectionString)
        {
            try
            {
                // Reads the NASTR_USE_EDS setting through dbo.get_val as a single scalar.
                DataSet dataSet = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, "select dbo.get_val('NASTR_USE_EDS','CASE_VALUE',NULL)", Utils.ExtSqlCmdTimeout(connectionString));
                // True when the trimmed text starts with "1": "1" and " 1 " give true, while "0",
                // an empty string or DBNull give false.
                return new ServerQueryResult(dataSet.Tables[0].Rows[0][0].ToString().Trim().StartsWith("1"), true);
            }
            catch (Exception e)
            {
                Logger.Error("Ошибка проверки использования подписывания первички. " + Utils.GetConnParams(connectionString), e);
                return new ServerQueryResult(null, false, "", e.Message);
            }
        }
        #endregion

        #region Получение дополнительных данных

        /// <summary>
        /// Получение дополнительных данных
        /// </summary>
        /// <param name="connectionString">Строка подключения к базе-источнику</param>
        /// <param name="corrLink">Линк корреспондента</param>
        public static ServerQueryResult SetAddAttr(string connectionString, string corrLink)
        {
            try
            {
                // A corrLink that is not an integer becomes null, and link_up = null matches no
                // rows under the default ANSI_NULLS setting, so BOSS and BUH_FIO come back null.
                string safeCorrLink = SqlInteger(corrLink);
                // One row with five columns: the two names from s_corr_app, left-trimmed and cut
                // to 254 characters, and three settings read through dbo.get_val.
                string query = "select (select left(ltrim(value), 254) from s_corr_app where object=dbo.obj_id('COLUMN_DICT_CORR_FIO_BOSS') and link_up= " + safeCorrLink + ") BOSS, " +
                               "(select left(ltrim(value), 254) from s_corr_app where object=dbo.obj_id('COLUMN_DICT_CORR_FIO_BUH') and link_up= " + safeCorrLink + ") BUH_FIO, " +
                               "dbo.get_val('NASTR_REPORT_USER_MAKER','CHAR_VALUE',0) ISP_FIO," +
                               "dbo.get_val('NASTR_REPORT_USER_DOL','CHAR_VALUE',0) ISP_DOL," +
                               "dbo.get_val('NASTR_REPORT_USER_PHONE','CHAR_VALUE',0) ISP_PHONE";
                
                DataSet dataSet = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, query, Utils.ExtSqlCmdTimeout(connectionString));

                // An empty result still counts as success, but carries no data.
                if (dataSet == null || dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0)
                    return new ServerQueryResult(null, true);

                return new ServerQueryResult(Misc.SerializeAndCompress(dataSet.Tables[0]), true);
            }
            catch (Exception e)
            {
                Logger.Error("Ошибка получения данных. " + Utils.GetConnParams(connectionString), e);
                return new ServerQueryResult(null, false, "", e.Message);
            }
        }

        #endregion

        #region Сохранение первичного образа

        /// <summary>
        /// Сохранение первичного образа
        /// </summary>
        /// <param name="connectionString">Строка подключения к базе-источнику</param>
        /// <param name="docCode">Код документа в котором содержится sql-запрос, необходимый для сохранения первичного образа</param>
        /// <param name="query">Полный код sql-запроса для сохранения документа</param>
        public static ServerQueryResult SaveExecDoc(string connectionString, string docCode, string query)
        {
            try
            {
                int cmdTimeout = Utils.ExtSqlCmdTimeout(connectionString);
                // Looks up the EXECUTE_SQL_OBJECTS value for the document code through get_val_1.
                var getExeDataset = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, "exec get_val_1 '" + QuoteSql(docCode) +"', 'EXECUTE_SQL_OBJECTS', null", cmdTimeout);

                // The text to run comes from the VALUE column of the first row; a missing row
                // throws into the catch.
                string exe = getExeDataset.Tables[0].Rows[0]["VALUE"].ToString();
                // The caller's query and the looked-up text run as one batch, separated by a
                // space, so the looked-up text runs after the query in the same session.
                var execResultSet = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, string.Format("{0} {1}", query, exe), cmdTimeout);


                return new ServerQueryResult(Misc.SerializeAndCompress(execResultSet), true);
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка сохранения первичного образа. " + Utils.GetConnParams(connectionString));
                return new ServerQueryResult(null, false, "", ex.Message);
            }
        }
        #endregion

        #region Дополнительно

        /// <summary>
        /// метод для получения имени (NAME) объекта по его коду
        /// </summary>
        /// <param name="connectionString">строка подключения к базе-источнику</param>
        /// <param name="code">код объекта, имя которого требуется получить</param>
        /// <returns>имя объекта</returns>
        public static ServerQueryResult GetObjectName(string connectionString, string code)
        {
            try
            {
                // GetObjectProperties returns null on any failure, which leaves the name empty
                // while the result still reports success.
                var propertyDataSet = GetObjectProperties(connectionString, code);

                string objectName = "";
                // The NAME column is required; for the built-in codes it comes from the row added
                // in memory.
                if (propertyDataSet != null && propertyDataSet.Tables.Count > 0 && propertyDataSet.Tables[0].Rows.Count > 0 && propertyDataSet.Tables[0].Columns.IndexOf("NAME") >= 0)
                {
                    objectName = propertyDataSet.Tables[0].Rows[0]["NAME"].ToString();
                }

                // The name is serialized and compressed even when it is empty.
                return new ServerQueryResult(Misc.SerializeAndCompress(objectName), true);
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка получения имени объекта. " + Utils.GetConnParams(connectionString));
                return new ServerQueryResult(null, false, "", ex.Message);
            }
        }

        /// <summary>
        /// Метод получения флагов редактирования объекта
        /// </summary>
        /// <param name="connectionString">Строка подключения</param>
        /// <param name="code">Код объекта</param>
        /// <param name="link">Линк объекта</param>
        /// <returns>Флаги редактирования объекта</returns>
        public static ServerQueryResult GetObjectFlags(string connectionString, string code, string link)
        {
            try
            {
                // The output parameter is read back with select @p3; the link is passed as a
                // quoted string literal rather than through SqlInteger.
                string query = string.Format("declare @p3 int set @p3=NULL exec DOC_EDIT_FLAGS @ObjCode='{0}',@link='{1}',@bFlags=@p3 output select @p3", QuoteSql(code), QuoteSql(link));

                int cmdTimeout = Utils.ExtSqlCmdTimeout(connectionString);
                var propertyDataSet = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, query, cmdTimeout);

                // The first cell is returned as plain text, not compressed; a NULL flag value
                // becomes an empty string.
                return new ServerQueryResult(propertyDataSet.Tables[0].Rows[0][0].ToString(), true);

            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка получения имени объекта. " + Utils.GetConnParams(connectionString));
                return new ServerQueryResult(null, false, "", ex.Message);
            }
        }
        /// <summary>
        /// метод для получения настроек расширенного поиска
        /// </summary>
        /// <param name="connectionString">строка подключения к базе-источнику</param>
        public static ServerQueryResult GetSearchSettings(string connectionString)
        {
            try
            {
                // A fixed call with default object and auto codes, the search document code and
                // CONTROL_DICT_METHOD as the function property.
                string query ="exec dbo.SEARCH_SETTINGS_SELECT @ObjCode=default, @AutoCode=default,@DocCode='SEARCH_DOC_REF_UP', @funcProp = 'CONTROL_DICT_METHOD'";
                
                var propertyDataSet = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, query,  Utils.ExtSqlCmdTimeout(connectionString));

                // The whole DataSet is returned, with every table the procedure produced.
                return new ServerQueryResult(Misc.SerializeAndCompress(propertyDataSet), true);
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка получения настроек поиска. " + Utils.GetConnParams(connectionString));
                return new ServerQueryResult(null, false, "", ex.Message);
            }
        }
		#endregion
	}
}
