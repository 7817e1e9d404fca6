/*
 * Prepares the schema that edits extra document attributes. When the first field table of the
 * loaded schema has no rows, it rebuilds the field set with the first three tables rotated under
 * each other's names, and only then builds the model through the base class. The rebuild needs at
 * least four tables in the field set.
 */
using LanvoNo.SmartBudget.DocumentClasses;
using System.Data;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Classes
{
    public class AddtitionalEntriesShema : DocumentSchema
    {
        private const string ADD_SCHEMA_CODE = "DOCUMENTS_EXTRA_ATTR_EDIT";

        public AddtitionalEntriesShema() : base(ADD_SCHEMA_CODE) { }

        public override string GetSaveId()
        {
            return "schema_additional_entries";
        }

        protected override object InitModel(ObjectSchema schemaObject)
        {
            if (schemaObject.ObjectFields.Tables[0].Rows.Count > 0)
            {
                return base.InitModel(schemaObject);
            }

            // Rotation: the contents of tables 1, 2 and 0 land in positions 0, 1 and 2 and take
            // the names of tables 0, 1 and 2. Code reading by position or by name therefore sees
            // the reordered data, while table 3 keeps its place and name.
            DataSet ds = new DataSet();
            DataTable table = schemaObject.ObjectFields.Tables[1].Copy();
            table.TableName = schemaObject.ObjectFields.Tables[0].TableName;
            ds.Tables.Add(table);

            table = schemaObject.ObjectFields.Tables[2].Copy();
            table.TableName = schemaObject.ObjectFields.Tables[1].TableName;
            ds.Tables.Add(table);

            table = schemaObject.ObjectFields.Tables[0].Copy();
            table.TableName = schemaObject.ObjectFields.Tables[2].TableName;
            ds.Tables.Add(table);

            table = schemaObject.ObjectFields.Tables[3].Copy();
            table.TableName = schemaObject.ObjectFields.Tables[3].TableName;
            ds.Tables.Add(table);

            // The rotated copies replace the whole field set before the base class builds the
            // model from it.
            schemaObject.ObjectFields = ds;
            return base.InitModel(schemaObject);
        }
    }
}
