namespace LanvoNo.SmartBudget.KSCommon
{
    /// <summary>
    /// Plain holder for login outcomes; every property can be set freely and nothing is checked.
    /// </summary>
    public sealed class LoginResult
    {
        // Свойства класса

        #region WebServiceAccessible

        private bool m_webServiceAccessible = false;
        /// <summary>
        /// Доступен ли веб-сервис
        /// </summary>
        public bool WebServiceAccessible
        {
            get { return m_webServiceAccessible; }
            set { m_webServiceAccessible = value; }
        }

        #endregion

        #region WebServiceAccessErrorMessage

        /// <summary>
        /// Null until an error is recorded.
        /// </summary>
        private string m_webServiceAccessErrorMessage;
        /// <summary>
        /// Тект сообщения об ошибке коннекта
        /// </summary>
        public string WebServiceAccessErrorMessage
        {
            get { return m_webServiceAccessErrorMessage; }
            set { m_webServiceAccessErrorMessage = value; }
        }

        #endregion

        #region SqlConnectResult

        /// <summary>
        /// Holds the enum's default value until assigned.
        /// </summary>
        private SqlConnectResult m_sqlConnectResult;
        /// <summary>
        /// Результат подключения, одно из значений <see cref="SqlConnectResult"/>
        /// </summary>
        public SqlConnectResult SqlConnectResult
        {
            get { return m_sqlConnectResult; }
            set { m_sqlConnectResult = value; }
        }

        #endregion

        #region SqlConnectErrorMessage

        private string m_SqlConnectErrorMessage;
        /// <summary>
        /// Текст сообщения об ошибках при подключении
        /// </summary>
        public string SqlConnectErrorMessage
        {
            get { return m_SqlConnectErrorMessage; }
            set { m_SqlConnectErrorMessage = value; }
        }

        #endregion

        #region AllowOffline

        /// <summary>
        /// Offline work is not allowed unless set explicitly.
        /// </summary>
        private bool m_AllowOffline = false;
        /// <summary>
        /// Можно ли разрешить пользователю работать oффлайн
        /// </summary>
        public bool AllowOffline
        {
            get { return m_AllowOffline; }
            set { m_AllowOffline = value; }
        }

        #endregion

    }
}
