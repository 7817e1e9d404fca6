using System.Data;

namespace LanvoNo.SmartBudget.WelraLor
{
    /// <summary>
    /// Служит для переноса данных модели между клиентом и сервером
    /// </summary>
    public class SchemaTransferObject
    {
        /// <summary>
        /// Значения показателей для печатной формы
        /// </summary>
        private DataSet m_documentValues;

        /// <summary>
        /// The setter keeps the caller's DataSet instance, so later changes to it show up here.
        /// Null is accepted, since there is no check.
        /// </summary>
        public DataSet DocumentValues
        {
            get { return m_documentValues; }
            set { m_documentValues = value; }
        }

        /// <summary>
        /// Свойства объектов
        /// </summary>
        private DataSet m_objectProperties;

        public DataSet ObjectProperties
        {
            get { return m_objectProperties; }
            set { m_objectProperties = value; }
        }

        /// <summary>
        /// Поля объектов
        /// </summary>
        private DataSet m_objectFields;

        public DataSet ObjectFields
        {
            get { return m_objectFields; }
            set { m_objectFields = value; }
        }

        /// <summary>
        /// Таблицы, хранящие описание схемы моделирования
        /// </summary>
        private DataSet m_schemaTables;

        public DataSet SchemaTables
        {
            get { return m_schemaTables; }
            set { m_schemaTables = value; }
        }

    }
}
