using System.Xml;
using System.Xml.Serialization;

namespace LanvoNo.SmartBudget.WelraLor
{
    /// <summary>
    /// Объект возвразщаемый серверным методом ControlDocument
    /// </summary>
    [XmlRoot("CnDR")]
    public class ControlDocumentResult
    {
        /// <summary>
        /// Идентификатор состояния документа
        /// </summary>
        private int? m_state;
        /// <summary>
        /// Текст ошибки, воникшей при проведении контроля
        /// </summary>
        private string m_errorMessage;
        /// <summary>
        /// Хтмл документа
        /// </summary>
        private byte[] m_html;

        /// <summary>
        /// XmlSerializer uses these short element names rather than the property names. Renaming an
        /// element breaks reading XML written with the old name.
        /// </summary>
        [XmlElement("St")]
        public int? St 
        {
            // St is nullable, so a missing St element stays null rather than turning into 0.
            get { return m_state; }
            set { m_state = value; }
        }

        [XmlElement("Er")]
        public string Er
        {
            get { return m_errorMessage; }
            set { m_errorMessage = value; }
        }
        
        /// <summary>
        /// XmlSerializer writes a byte array as base64 text inside the Ht element.
        /// </summary>
        [XmlElement("Ht")]
        public byte[] Ht
        {
            get { return m_html; }
            set { m_html = value; }
        }


    }
}
