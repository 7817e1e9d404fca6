/*
 * Holds five DataSet references: ObjectProperties, ObjectFields, ObjectAliases, DocumentValues and
 * SchemaTables. It carries the same four sets as SchemaTransferObject, plus ObjectAliases. There
 * is no logic linking them. Each property stores and returns whatever reference is assigned, and
 * each stays null until set.
 */
using System.Data;

namespace LanvoNo.SmartBudget.WelraLor
{
    public class ObjectSchema
    {
        private DataSet m_objectProperties;

        public DataSet ObjectProperties
        {
            get { return m_objectProperties; }
            set { m_objectProperties = value; }
        }

        private DataSet m_objectFields;

        public DataSet ObjectFields
        {
            get { return m_objectFields; }
            set { m_objectFields = value; }
        }

        private DataSet m_objectAliases;

        public DataSet ObjectAliases
        {
            get { return m_objectAliases; }
            set { m_objectAliases = value; }
        }

        private DataSet m_documentValues;

        public DataSet DocumentValues
        {
            get { return m_documentValues; }
            set { m_documentValues = value; }
        }

        private DataSet m_schemaTables;

        public DataSet SchemaTables
        {
            get { return m_schemaTables; }
            set { m_schemaTables = value; }
        }
    }

}
