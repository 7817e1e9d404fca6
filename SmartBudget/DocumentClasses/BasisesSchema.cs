/*
 * Builds a schema for a grid of basis rows tied to one alias. Before the base model is built, it
 * supplies an empty document-values table shaped like the given table and, if none exists, a grid
 * class row of fixed size. After a successful build it points every control column and the
 * relation at that alias.
 */
using System;
using LanvoNo.SmartBudget.DocumentClasses;
using System.Data;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.KSCore;

namespace LanvoNo.SmartBudget.DocumentClasses
{
    public class BasisesSchema : DocumentSchema
    {
        private const string OBJ_CODE = "BASISES";
        private readonly string m_aliasName;
        private readonly DataTable m_docValuesTable;

        public readonly int GridHeight = 200;
        public readonly int GridWidth = 500;

        public BasisesSchema(string aliasName, DataTable docValuesTable)
            :base(OBJ_CODE)
        {
            m_aliasName = aliasName;
            m_docValuesTable = docValuesTable;
        }

        protected override object InitModel(LanvoNo.SmartBudget.WelraLor.ObjectSchema schemaObject)
        {
            DataRow[] gridClasses = schemaObject.ObjectFields.Tables[1].Select("CLASS_NAME = 'GRID_CLASS'");

            if (schemaObject.DocumentValues == null)
            {
                schemaObject.DocumentValues = new DataSet();
                // The copy keeps the columns of the given table, while Clear and AcceptChanges
                // leave it with no rows and no pending changes.
                DataTable docTable = m_docValuesTable.Copy();
                docTable.TableName = m_aliasName;
                docTable.Rows.Clear();
                docTable.AcceptChanges();
                schemaObject.DocumentValues.Tables.Add(docTable);
            }

            if (gridClasses.Length == 0)
            {
                // The grid row is added only when no row has the class name GRID_CLASS. Its
                // attributes size it from GridWidth and GridHeight (500 by 200) and let it stretch
                // right and down.
                DataRow gridClass = schemaObject.ObjectFields.Tables[1].NewRow();
                gridClass["OBJ_CODE"] = "GRID_BASISES";
                gridClass["CLASS_NAME"] = "GRID_CLASS";
                gridClass["ATTRIBUTES"] = "<?xml version=\"1.0\" encoding=\"windows-1251\" ?><Attr><Ctrl><prop name=\"width\">" + GridWidth + "</prop><prop name=\"height\">" + GridHeight + "</prop><prop name=\"extendtoright\">true</prop>" + 
                    "    <prop name=\"extendtobottom\">true</prop></Ctrl></Attr>"; 
                schemaObject.ObjectFields.Tables[1].Rows.Add(gridClass);
                schemaObject.ObjectFields.Tables[1].AcceptChanges();
            }

            object initResult = base.InitModel(schemaObject);
            // A null result from the base build skips the alias setup and is returned as is.
            if (initResult != null)
            {
                foreach (LanvoNo.SmartBudget.Classes.ColumnDescription column in this.ControlsList)
                {
                    column.Alias = m_aliasName;
                }
                // When the relations lack the alias, all of them are replaced by a single relation
                // for it.
                if (!Relations.Contains(m_aliasName))
                {
                    Relations.Clear();
                    Relations.Add(new LanvoNo.SmartBudget.Classes.Relation(m_aliasName, 0, "", "1"));
                }
            }

            return initResult;
        }
    }
}
