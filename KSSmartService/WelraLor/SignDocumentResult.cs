using System.Xml.Serialization;

namespace LanvoNo.SmartBudget.WelraLor
{
    /// <summary>
    /// Результат подписи документа
    /// </summary>
    [XmlRoot("SnDR")]
    public class SignDocumentResult
    {
        /// <summary>
        /// Успех операции
        /// </summary>
        private bool m_success;
        /// <summary>
        /// Текст ошибки
        /// </summary>
        private string m_errorMessage;
        /// <summary>
        /// Хтмл документа
        /// </summary>
        private byte[] m_html;

        /// <summary>
        /// With no XmlElement attributes here, the property names S, E and H are themselves the
        /// element names.
        /// </summary>
        public bool S
        {
            get { return m_success; }
            set { m_success = value; }
        }

        public string E
        {
            get { return m_errorMessage; }
            set { m_errorMessage = value; }
        }

        public byte[] H
        {
            get { return m_html; }
            set { m_html = value; }
        }
    }
}
