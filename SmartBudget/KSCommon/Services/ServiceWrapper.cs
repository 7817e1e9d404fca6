/*
 * Creates the client proxy for the application-server web service and builds the result objects
 * that client code returns from server operations. GetService checks the configured server address
 * and the connection string before it builds a proxy, and reports problems through S, U and L on a
 * ServerGetResult instead of throwing. All the GetResultObject overloads end in the four-argument
 * one, which replaces null messages with empty strings. The exception overload turns a
 * WebException into a readable message through GetWebExceptionMessage and keeps the full exception
 * text as the log message.
 */
using System;
using System.Net;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;

namespace KSCommon.Services
{
    /// <summary>
    /// Обертка над прокси веб-сервиса: получение прокси и формирование результатов операций
    /// </summary>
    public static class ServiceWrapper
    {
        #region Константы

        /// <summary>
        /// Время ожидания ответа веб-сервиса, мс
        /// </summary>
        private const int ServiceTimeout = 600000;

        #endregion

        #region Получение сервиса

        /// <summary>
        /// Возвращает прокси веб-сервиса по адресу сервера приложений из настроек
        /// </summary>
        /// <param name="connectionString">Строка соединения с БД</param>
        public static ServerGetResult GetService(string connectionString)
        {
            // Every exit path returns this same object, so its fields are filled in by whichever
            // branch runs.
            var result = new ServerGetResult();
            try
            {
                // The server address comes from the static settings, not from the argument, and an
                // empty address stops before any proxy is built.
                if (Misc.IsStringEmpty(SmartClientSettings.AppServer))
                {
                    result.S = false;
                    result.U = "Не задан адрес сервера приложений.";
                    result.L = "SmartClientSettings.AppServer пуст";
                    return result;
                }

                // The connection string is only checked for emptiness here; it is not given to the
                // proxy.
                if (Misc.IsStringEmpty(connectionString))
                {
                    result.S = false;
                    result.U = "Не задана строка соединения с базой данных.";
                    result.L = "Строка соединения пуста";
                    return result;
                }

                var service = new KSSmartService(SmartClientSettings.AppServer);
                // 600000 ms, so a single call may wait up to ten minutes before the proxy gives
                // up.
                service.Timeout = ServiceTimeout;
                // Sends the Windows credentials of the current user, so the server authenticates
                // whoever is logged on.
                service.Credentials = CredentialCache.DefaultCredentials;

                // Service is set only on this path; on every failure path it is left unassigned
                // and S is false.
                result.Service = service;
                result.S = true;
            }
            catch (Exception ex)
            {
                // Any exception from building the proxy is logged and returned in the result
                // rather than rethrown.
                ClientLogger.Error("Ошибка создания прокси веб-сервиса", ex);
                result.S = false;
                result.U = string.Format("Ошибка подключения к серверу приложений: {0}", ex.Message);
                result.L = ex.Message;
            }
            return result;
        }

        #endregion

        #region Результаты операций

        /// <summary>
        /// Результат операции с данными
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="success">Успех</param>
        public static ServerQueryResult GetResultObject(object data, bool success)
        {
            // Passes empty strings for both messages, so a result built this way carries no text.
            return GetResultObject(data, success, "", "");
        }

        /// <summary>
        /// Результат операции с данными и сообщениями
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="success">Успех</param>
        /// <param name="userMessage">Сообщение для пользователя</param>
        /// <param name="logMessage">Сообщение для журнала</param>
        public static ServerQueryResult GetResultObject(object data, bool success, string userMessage, string logMessage)
        {
            var result = new ServerQueryResult();
            result.D = data;
            result.S = success;
            // Null messages become empty strings, so U and L on the result are never null.
            result.U = userMessage ?? "";
            result.L = logMessage ?? "";
            return result;
        }

        /// <summary>
        /// Неуспешный результат операции по исключению
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="exception">Исключение</param>
        public static ServerQueryResult GetResultObject(object data, Exception exception)
        {
            // With no exception there is nothing to describe, so a generic message is used and the
            // log text stays empty.
            if (exception == null)
                return GetResultObject(data, false, "Неизвестная ошибка.", "");

            var webException = exception as WebException;
            // Only a WebException gets a translated connection message; any other exception shows
            // its own Message.
            string userMessage = webException != null
                                     ? GetWebExceptionMessage(webException)
                                     : exception.Message;
            // The user sees the short message, while the log keeps exception.ToString(), which
            // includes the type, inner exceptions and stack trace.
            return GetResultObject(data, false, userMessage, exception.ToString());
        }

        #endregion

        #region Сообщения об ошибках связи

        /// <summary>
        /// Понятное пользователю сообщение об ошибке связи с сервером приложений
        /// </summary>
        /// <param name="exception">Исключение связи</param>
        public static string GetWebExceptionMessage(WebException exception)
        {
            // Null yields an empty string rather than an exception.
            if (exception == null)
                return "";

            switch (exception.Status)
            {
                // All three statuses mean the server could not be reached at all, so they share
                // one message that still appends the original text.
                case WebExceptionStatus.ConnectFailure:
                case WebExceptionStatus.NameResolutionFailure:
                case WebExceptionStatus.ProxyNameResolutionFailure:
                    return string.Format("Сервер приложений недоступен ({0}).", exception.Message);
                case WebExceptionStatus.Timeout:
                    return "Превышено время ожидания ответа сервера приложений.";
                case WebExceptionStatus.ProtocolError:
                    // A ProtocolError with an HTTP response reports its numeric status code and
                    // description, e.g. a 500 response gives "...: 500 Internal Server Error.";
                    // without a response the exception message is used.
                    var response = exception.Response as HttpWebResponse;
                    if (response != null)
                        return string.Format("Сервер приложений вернул ошибку: {0} {1}.",
                                             (int)response.StatusCode, response.StatusDescription);
                    return string.Format("Ошибка протокола при обращении к серверу приложений: {0}", exception.Message);
                // Every other status falls back to a general connection message with the exception
                // text.
                default:
                    return string.Format("Ошибка связи с сервером приложений: {0}", exception.Message);
            }
        }

        #endregion
    }
}
