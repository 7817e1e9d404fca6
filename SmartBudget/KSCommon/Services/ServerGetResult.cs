using System.Xml.Serialization;

namespace KSCommon.Services
{
    /// <summary>
    /// Результат получения прокси веб-сервиса: успех, сообщения и сам прокси
    /// </summary>
    public class ServerGetResult : ServerResult
    {
        /// <summary>
        /// Not serialized because Service is marked XmlIgnore, so only S, L and U are written when
        /// this result goes to XML.
        /// </summary>
        private KSSmartService m_service;

        /// <summary>
        /// Прокси веб-сервиса (null, если получить его не удалось)
        /// </summary>
        [XmlIgnore]
        public KSSmartService Service
        {
            get { return m_service; }
            set { m_service = value; }
        }
    }
}
