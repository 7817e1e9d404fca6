using System.Xml;
using System.Xml.Serialization;

namespace LanvoNo.SmartBudget.WelraLor
{
    /// <summary>
    /// Базовый класс для обработки результата выполнения операции на сервере
    /// </summary>
    [XmlRoot("SR")]
    public class ServerResult
    {
        /// <summary>
        /// Был ли успех от серверной команды
        /// </summary>
        private bool m_success;

        /// <summary>
        /// S, L and U are the element names shared by every subclass; ServerQueryResult adds D
        /// alongside them.
        /// </summary>
        [XmlElement("S")]
        public bool S
        {
            get { return m_success; }
            set { m_success = value; }
        }

        /// <summary>
        /// Текст сообщения для журнала событий
        /// </summary>
        private string m_logMessage = "";

        /// <summary>
        /// L and U start as empty strings, so a fresh result writes empty elements instead of
        /// leaving them out.
        /// </summary>
        [XmlElement("L")]
        public string L
        {
            get { return m_logMessage; }
            set { m_logMessage = value; }
        }

        /// <summary>
        /// Текст для пользователя
        /// </summary>
        private string m_userMessage = "";

        [XmlElement("U")]
        public string U
        {
            get { return m_userMessage; }
            set { m_userMessage = value; }
        }

    }

    /// <summary>
    /// Результат выполнения операции на сервере с данными
    /// </summary>
    [XmlRoot("SQR")]
    public class ServerQueryResult : ServerResult
    {

        /// <summary>
        /// Хранит данные операции
        /// </summary>
        private object m_data;

        /// <summary>
        /// D is typed object, so XmlSerializer can write only runtime types it was told about; any
        /// other type makes serialization throw.
        /// </summary>
        [XmlElement("D")]
        public object D
        {
            get { return m_data; }
            set { m_data = value; }
        }

        /// <summary>
        /// Создает пустой объект для заполнения свойств в ручную
        /// </summary>
        public ServerQueryResult() : base() { }

        /// <summary>
        /// Используется для создания класса, содержащиего данные запроса
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="success">Успех запроса</param>
        public ServerQueryResult(object data, bool success)
        {
            // Messages are reset to empty strings, matching the field defaults, so L and U are not
            // null after this constructor.
            this.S = success;
            this.L = "";
            this.U = "";
            m_data = data;
        }

        /// <summary>
        /// Используется для создания класса, содержащиего данные запроса
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="success">Успех запроса</param>
        /// <param name="usermessage">Текст сообщения для пользователя</param>
        /// <param name="logmessage">Текст сообщения, который попадет в журнал событий</param>
        public ServerQueryResult(object data, bool success, string usermessage, string logmessage)
        {
            // The arguments come as user message then log message, the reverse of the L-then-U
            // property order; a null message is left out on serialization.
            this.S = success;
            this.L = logmessage;
            this.U = usermessage;
            m_data = data;
        }

    }
}
