using System.Xml;
using System.Xml.Serialization;

namespace LanvoNo.SmartBudget.WelraLor
{
    /// <summary>
    /// Объект возвразщаемый серверным методом SaveDocument
    /// </summary>
    [XmlRoot("SvDR")]
    public class SaveDocumentResult
    {

        /// <summary>
        /// Ссылка на удаленный документ
        /// </summary>
        private string m_link;

        /// <summary>
        /// Текст ошибки сохранения
        /// </summary>
        private string m_errorText;

        /// <summary>
        /// Данные документа
        /// </summary>
        private byte[] m_data;

        /// <summary>
        /// Результат контроля документа
        /// </summary>
        private ControlDocumentResult m_controlDocumentResult;

        /// <summary>
        /// Html документ.
        /// </summary>
        private byte[] m_html;

        /// <summary>
        /// Element names here are the XML contract with the other side; renaming an XmlElement
        /// value breaks reading of existing payloads. Ln holds the link to the remote document.
        /// </summary>
        [XmlElement("Ln")]
        public string Ln
        {
            get { return m_link; }
            set { m_link = value; }
        }

        [XmlElement("Er")]
        public string Er
        {
            get { return m_errorText; }
            set { m_errorText = value; }
        }

        /// <summary>
        /// XmlSerializer writes byte arrays as base64 text; a null D or Ht is left out of the XML
        /// entirely.
        /// </summary>
        [XmlElement("D")]
        public byte[] D
        {
            get { return m_data; }
            set { m_data = value; }
        }

        /// <summary>
        /// The nested result is serialized inside the CDR element, so its type must also be
        /// serializable by XmlSerializer.
        /// </summary>
        [XmlElement("CDR")]
        public ControlDocumentResult CDR
        {
            get { return m_controlDocumentResult; }
            set { m_controlDocumentResult = value; }
        }

        // Hтмл - представление документа
        [XmlElement("Ht")]
        public byte[] Ht
        {
            get { return m_html; }
            set { m_html = value; }
        }
    }
}
