using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace KSCommon.Services
{
    // Классы данных прокси веб-сервиса (в духе сгенерированных wsdl.exe).
    // Имена элементов совпадают с серверными классами LanvoNo.SmartBudget.WelraLor.* (KSSmartService/WelraLor).

    #region ServerResult

    /// <summary>
    /// Результат выполнения операции на сервере
    /// </summary>
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(Namespace = KSSmartService.ServiceNamespace)]
    [XmlInclude(typeof(ServerQueryResult))]
    public class ServerResult
    {
        /// <summary>
        /// S defaults to false, so a result that is never set counts as a failure.
        /// </summary>
        private bool m_success;
        /// <summary>
        /// Both messages start as "", so an unset result returns empty strings rather than null.
        /// The setters still accept null.
        /// </summary>
        private string m_logMessage = "";
        private string m_userMessage = "";

        /// <summary>
        /// Успех серверной команды
        /// </summary>
        public bool S
        {
            get { return m_success; }
            set { m_success = value; }
        }

        /// <summary>
        /// Текст сообщения для журнала событий
        /// </summary>
        public string L
        {
            get { return m_logMessage; }
            set { m_logMessage = value; }
        }

        /// <summary>
        /// Текст сообщения для пользователя
        /// </summary>
        public string U
        {
            get { return m_userMessage; }
            set { m_userMessage = value; }
        }
    }

    #endregion

    #region ServerQueryResult

    /// <summary>
    /// Результат выполнения операции на сервере с данными
    /// </summary>
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(Namespace = KSSmartService.ServiceNamespace)]
    [XmlInclude(typeof(string[]))]
    public class ServerQueryResult : ServerResult
    {
        /// <summary>
        /// D is typed object, so the serializer can only write types it knows. The XmlInclude on
        /// this class adds string[]. The XmlInclude on ServerResult lets a ServerResult-typed reply
        /// arrive as a ServerQueryResult, which callers then cast to read D.
        /// </summary>
        private object m_data;

        /// <summary>
        /// Данные операции
        /// </summary>
        public object D
        {
            get { return m_data; }
            set { m_data = value; }
        }
    }

    #endregion

    #region SaveDocumentResult

    /// <summary>
    /// Результат серверного метода SaveDocument
    /// </summary>
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(Namespace = KSSmartService.ServiceNamespace)]
    public class SaveDocumentResult
    {
        private string m_link;
        private string m_errorText;
        private byte[] m_data;
        private ControlDocumentResult m_controlDocumentResult;
        private byte[] m_html;

        /// <summary>
        /// Ссылка на сохраненный документ
        /// </summary>
        public string Ln
        {
            get { return m_link; }
            set { m_link = value; }
        }

        /// <summary>
        /// Текст ошибки сохранения
        /// </summary>
        public string Er
        {
            get { return m_errorText; }
            set { m_errorText = value; }
        }

        /// <summary>
        /// Данные документа
        /// </summary>
        [XmlElement(DataType = "base64Binary")]
        public byte[] D
        {
            get { return m_data; }
            set { m_data = value; }
        }

        /// <summary>
        /// Результат контроля документа
        /// </summary>
        public ControlDocumentResult CDR
        {
            get { return m_controlDocumentResult; }
            set { m_controlDocumentResult = value; }
        }

        /// <summary>
        /// Html-представление документа
        /// </summary>
        [XmlElement(DataType = "base64Binary")]
        public byte[] Ht
        {
            get { return m_html; }
            set { m_html = value; }
        }
    }

    #endregion

    #region ControlDocumentResult

    /// <summary>
    /// Результат контроля документа
    /// </summary>
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(Namespace = KSSmartService.ServiceNamespace)]
    public class ControlDocumentResult
    {
        private int? m_state;
        private string m_errorMessage;
        private byte[] m_html;

        /// <summary>
        /// Идентификатор состояния документа
        /// </summary>
        [XmlElement(IsNullable = true)]
        public int? St
        {
            get { return m_state; }
            set { m_state = value; }
        }

        /// <summary>
        /// Текст ошибки контроля
        /// </summary>
        public string Er
        {
            get { return m_errorMessage; }
            set { m_errorMessage = value; }
        }

        /// <summary>
        /// Html документа
        /// </summary>
        [XmlElement(DataType = "base64Binary")]
        public byte[] Ht
        {
            get { return m_html; }
            set { m_html = value; }
        }
    }

    #endregion

    #region SignDocumentResult

    /// <summary>
    /// Результат подписи документов
    /// </summary>
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(Namespace = KSSmartService.ServiceNamespace)]
    public class SignDocumentResult
    {
        private bool m_success;
        private string m_errorMessage;
        private byte[] m_html;

        /// <summary>
        /// Успех операции
        /// </summary>
        public bool S
        {
            get { return m_success; }
            set { m_success = value; }
        }

        /// <summary>
        /// Текст ошибки
        /// </summary>
        public string E
        {
            get { return m_errorMessage; }
            set { m_errorMessage = value; }
        }

        /// <summary>
        /// Html протокола
        /// </summary>
        [XmlElement(DataType = "base64Binary")]
        public byte[] H
        {
            get { return m_html; }
            set { m_html = value; }
        }
    }

    #endregion

    #region SqCnTrOb

    /// <summary>
    /// Результат проверки соединения с SQL сервером: Rt — SUCCESS, FAILED или LOGIN FAILED; Er — текст ошибки
    /// </summary>
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(Namespace = KSSmartService.ServiceNamespace)]
    public class SqCnTrOb
    {
        private string m_result;
        private string m_error;

        /// <summary>
        /// Rt is compared as plain text against SUCCESS, FAILED or LOGIN FAILED, so spelling and
        /// case must match exactly.
        /// </summary>
        public string Rt
        {
            get { return m_result; }
            set { m_result = value; }
        }

        public string Er
        {
            get { return m_error; }
            set { m_error = value; }
        }
    }

    #endregion
}
