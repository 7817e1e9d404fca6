/*
 * Client SOAP proxy through which the program calls the application server. Every method except
 * the void SaveReportSettings packs its arguments into an object array and hands it to
 * SoapHttpClientProtocol.Invoke with an operation name. It then casts the first element of the
 * returned array to the declared result type. Attributes on each method fix the SOAPAction, the
 * request and response namespaces and the document/literal wrapped format. The class-level
 * XmlInclude list tells the serializer which types may stand where object is declared. Url, set in
 * a constructor, picks the server; the class declares no other state, and Invoke reports transport
 * failures as WebException and server faults as SoapException.
 */
using Allabex.Reports;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using LanvoNo.SmartBudget.KSCommon;

namespace KSCommon.Services
{
    /// <summary>
    /// Клиентский прокси веб-сервиса KSSmartService (в духе сгенерированного wsdl.exe).
    /// Имена методов, имена параметров и пространство имен SOAP совпадают с серверным классом
    /// LanvoNo.SmartBudget.Services.KSSmartService (document/literal, http://tempuri.org/).
    /// </summary>
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "KSSmartServiceSoap", Namespace = ServiceNamespace)]
    [XmlInclude(typeof(ServerResult))]
    [XmlInclude(typeof(ServerQueryResult))]
    [XmlInclude(typeof(string[]))]
    public class KSSmartService : SoapHttpClientProtocol
    {
        #region Константы

        /// <summary>
        /// Namespace that qualifies the wrapped request and response elements and the binding. It
        /// must match the namespace the service expects, or the wrapped elements will not be
        /// recognised.
        /// </summary>
        public const string ServiceNamespace = "http://tempuri.org/";
        /// <summary>
        /// Put in front of each operation name to form the SOAPAction header, for example this
        /// prefix followed by TestConnection. It is a separate constant from ServiceNamespace even
        /// though the values are equal, so changing one does not change the other.
        /// </summary>
        private const string ActionPrefix = "http://tempuri.org/";

        #endregion

        #region Конструкторы

        /// <summary>
        /// Прокси с адресом сервера приложений из настроек клиента
        /// </summary>
        public KSSmartService()
        {
            // Reads SmartClientSettings.AppServer once, at construction. A later change to that
            // setting does not affect a proxy that already exists.
            Url = SmartClientSettings.AppServer;
        }

        /// <summary>
        /// Прокси с явно заданным адресом сервера приложений
        /// </summary>
        /// <param name="url">Адрес KSSmartService.asmx</param>
        public KSSmartService(string url)
        {
            // The address is not checked here. A wrong value only shows up when Invoke first runs.
            Url = url;
        }

        #endregion

        #region Соединение
        /// <summary>
        /// Invoke finds the operation by the name string, so it must stay equal to this method's
        /// name. Values go out in array order, which must follow the parameter list. There is no
        /// return attribute, so the reply is read from the default TestConnectionResult element;
        /// LoginManager compares it with KSS::OK.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "TestConnection", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string TestConnection(string connectionString, bool testDBConnection)
        {
            object[] results = Invoke("TestConnection", new object[] {connectionString, testDBConnection});
            // Invoke returns the return value at index 0, followed by any out values. None of
            // these methods has out parameters, so only index 0 is read.
            return (string)results[0];
        }

        /// <summary>
        /// Reply is read from the default result element and cast to SqCnTrOb. LoginManager reads
        /// its Rt and Er, and treats a null reply as Failed.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "TestSqlConnection", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public SqCnTrOb TestSqlConnection(string connectionString)
        {
            object[] results = Invoke("TestSqlConnection", new object[] {connectionString});
            return (SqCnTrOb)results[0];
        }

        /// <summary>
        /// The return element is named SQR and is nullable, so a nil reply reaches the caller as
        /// null instead of failing. Callers must check for null before use. Most methods below use
        /// the same pair of attributes.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetDateTime", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetDateTime(string connectionString)
        {
            object[] results = Invoke("GetDateTime", new object[] {connectionString});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// clientDateTimes travels as plain text, so any date format is fixed by the caller, not
        /// here.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "SetDateTime", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult SetDateTime(string connectionString, string clientDateTimes)
        {
            object[] results = Invoke("SetDateTime", new object[] {connectionString, clientDateTimes});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Sends only the connection string and returns the SQR element.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetBksVersion", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetBksVersion(string connectionString)
        {
            object[] results = Invoke("GetBksVersion", new object[] {connectionString});
            return (ServerQueryResult)results[0];
        }
        #endregion
        #region Общие запросы
        /// <summary>
        /// cmd is a byte array, which the serializer sends as base64 text. That text is about a
        /// third larger: 300 bytes become 400 characters.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "ExecNonQuery", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult ExecNonQuery(string connectionString, byte[] cmd)
        {
            object[] results = Invoke("ExecNonQuery", new object[] {connectionString, cmd});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Same argument shape as ExecNonQuery; only the operation name, and so the SOAPAction,
        /// differs. Swapping the two name strings would quietly call the other operation.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "ExecutePackedDataSet", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult ExecutePackedDataSet(string connectionString, byte[] cmd)
        {
            object[] results = Invoke("ExecutePackedDataSet", new object[] {connectionString, cmd});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Returns a bare string read from the default GetUserObjectPropertyValueResult element,
        /// not a ServerQueryResult.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetUserObjectPropertyValue", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetUserObjectPropertyValue(string connectionString, string aObject, string objectField)
        {
            object[] results = Invoke("GetUserObjectPropertyValue", new object[] {connectionString, aObject, objectField});
            return (string)results[0];
        }

        /// <summary>
        /// The reply is unboxed directly to bool. Arguments go in order: connection string, object,
        /// field, then the new value.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "SetObjectPropertyValue", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool SetObjectPropertyValue(string connectionString, string aObject, string objectField, string fieldValue)
        {
            object[] results = Invoke("SetObjectPropertyValue", new object[] {connectionString, aObject, objectField, fieldValue});
            return (bool)results[0];
        }
        #endregion
        #region Навигатор, панели, справочники
        /// <summary>
        /// Only the connection string is sent; the result comes back in the nullable SQR element.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetNavigatorTree", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetNavigatorTree(string connectionString)
        {
            object[] results = Invoke("GetNavigatorTree", new object[] {connectionString});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Five strings are sent by position. visibility1 and visibility2 differ only by position,
        /// so nothing here would notice if a caller swapped them.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetToolBar", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetToolBar(string connectionString, string code, string visibility1, string visibility2, string nLink)
        {
            object[] results = Invoke("GetToolBar", new object[] {connectionString, code, visibility1, visibility2, nLink});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// sFields, sFrom and sWhere go through as text with no checking on this side. Their order
        /// within the array must stay as in the parameter list.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetDictionaryView", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetDictionaryView(string connectionString, string dictionaryCode, string sFields, string sFrom, string sWhere, string refDocCode)
        {
            object[] results = Invoke("GetDictionaryView", new object[] {connectionString, dictionaryCode, sFields, sFrom, sWhere, refDocCode});
            return (ServerQueryResult)results[0];
        }
        #endregion
        #region Документы
        /// <summary>
        /// objectCode is sent after the connection string; the reply is the nullable SQR element.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetSchema", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetSchema(string connectionString, string objectCode)
        {
            object[] results = Invoke("GetSchema", new object[] {connectionString, objectCode});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// The bool initialMode and the string array links are sent after the two strings, in
        /// declared order.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetDocumentValues", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetDocumentValues(string connectionString, string documentCode, string documentLink, bool initialMode, string[] links)
        {
            object[] results = Invoke("GetDocumentValues", new object[] {connectionString, documentCode, documentLink, initialMode, links});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Sends only the connection string and returns the SQR element.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetBKFields", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetBKFields(string connectionString)
        {
            object[] results = Invoke("GetBKFields", new object[] {connectionString});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// gateLink is the only argument besides the connection string.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetDocumentsList", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetDocumentsList(string connectionString, string gateLink)
        {
            object[] results = Invoke("GetDocumentsList", new object[] {connectionString, gateLink});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// The reply element is SvDR and is read as SaveDocumentResult, not ServerQueryResult, so
        /// callers work with a different result type here. saveData goes as base64, and the two
        /// flags and guidStr follow it in order.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "SaveDocument", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SvDR", IsNullable = true)]
        public SaveDocumentResult SaveDocument(string connectionString, string link, string objectCode, byte[] saveData, bool skipControl, bool newSave, string guidStr)
        {
            object[] results = Invoke("SaveDocument", new object[] {connectionString, link, objectCode, saveData, skipControl, newSave, guidStr});
            return (SaveDocumentResult)results[0];
        }

        /// <summary>
        /// Sends one object link, an array of document links and a deleteMethod string, in that
        /// order.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "DeleteDocuments", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult DeleteDocuments(string connectionString, string objLink, string[] links, string deleteMethod)
        {
            object[] results = Invoke("DeleteDocuments", new object[] {connectionString, objLink, links, deleteMethod});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// corrLink is the only argument besides the connection string.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "SetAddAttr", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult SetAddAttr(string connectionString, string corrLink)
        {
            object[] results = Invoke("SetAddAttr", new object[] {connectionString, corrLink});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// query is passed through as plain text; nothing on this side checks it.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "SaveExecDoc", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult SaveExecDoc(string connectionString, string docCode, string query)
        {
            object[] results = Invoke("SaveExecDoc", new object[] {connectionString, docCode, query});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Sends the connection string and a code; the result comes back in the nullable SQR
        /// element.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetObjectName", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetObjectName(string connectionString, string code)
        {
            object[] results = Invoke("GetObjectName", new object[] {connectionString, code});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// code comes before link in the array, matching the parameter list.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetObjectFlags", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetObjectFlags(string connectionString, string code, string link)
        {
            object[] results = Invoke("GetObjectFlags", new object[] {connectionString, code, link});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Sends only the connection string.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetSearchSettings", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetSearchSettings(string connectionString)
        {
            object[] results = Invoke("GetSearchSettings", new object[] {connectionString});
            return (ServerQueryResult)results[0];
        }
        #endregion
        #region Первичные документы
        /// <summary>
        /// servicePath is sent as a string before the links array.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetPrimaryDocumentsList", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetPrimaryDocumentsList(string connectionString, string servicePath, string[] links)
        {
            object[] results = Invoke("GetPrimaryDocumentsList", new object[] {connectionString, servicePath, links});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// useCompression is only forwarded. Nothing here unpacks the returned data.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetPrimaryDocument", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetPrimaryDocument(string connectionString, string filename, bool useCompression)
        {
            object[] results = Invoke("GetPrimaryDocument", new object[] {connectionString, filename, useCompression});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// The whole file travels in one message as base64, so a 3 MB file becomes about 4 MB of
        /// text and large files lengthen the call. usedCompression is forwarded unchanged.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "AddPrimaryDocument", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult AddPrimaryDocument(string connectionString, byte[] bytes, string fileName, bool usedCompression)
        {
            object[] results = Invoke("AddPrimaryDocument", new object[] {connectionString, bytes, fileName, usedCompression});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// docLink and linkAll are single strings, not arrays, unlike the list call above.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "RemovePrimaryDocuments", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult RemovePrimaryDocuments(string connectionString, string servicePath, string docLink, string linkAll)
        {
            object[] results = Invoke("RemovePrimaryDocuments", new object[] {connectionString, servicePath, docLink, linkAll});
            return (ServerQueryResult)results[0];
        }
        #endregion
        #region Аналитические признаки и подпись
        /// <summary>
        /// links is sent as an array element after docCode.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetDocsSigns", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetDocsSigns(string connectionString, string docCode, string[] links)
        {
            object[] results = Invoke("GetDocsSigns", new object[] {connectionString, docCode, links});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// checks is a jagged array and is sent as nested array elements. Nothing here checks its
        /// shape against links.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "SetDocsSigns", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult SetDocsSigns(string connectionString, string docCode, string[] links, string[][] checks)
        {
            object[] results = Invoke("SetDocsSigns", new object[] {connectionString, docCode, links, checks});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Takes document links as an array and a modeUndo flag, with no document code.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "AutoSetDocsSigns", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult AutoSetDocsSigns(string connectionString, string[] docLinks, bool modeUndo)
        {
            object[] results = Invoke("AutoSetDocsSigns", new object[] {connectionString, docLinks, modeUndo});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Sends only the connection string and the docLinks array.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "ResetDocsSigns", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult ResetDocsSigns(string connectionString, string[] docLinks)
        {
            object[] results = Invoke("ResetDocsSigns", new object[] {connectionString, docLinks});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Sends only the connection string; the answer is inside the SQR result.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "IsUseSigning", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult IsUseSigning(string connectionString)
        {
            object[] results = Invoke("IsUseSigning", new object[] {connectionString});
            return (ServerQueryResult)results[0];
        }
        #endregion
        #region ЭОД
        /// <summary>
        /// The operation name is spelled GEdeFileText in both the method and the Invoke string, and
        /// the two must stay identical. stringLinks is one string, unlike the string arrays named
        /// links elsewhere.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GEdeFileText", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GEdeFileText(string connectionString, string docCode, string stringLinks)
        {
            object[] results = Invoke("GEdeFileText", new object[] {connectionString, docCode, stringLinks});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Sends only the connection string.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetEDEFormat", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetEDEFormat(string connectionString)
        {
            object[] results = Invoke("GetEDEFormat", new object[] {connectionString});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// data is sent as base64, followed by objectCode.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "EDEGetDocumentList", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult EDEGetDocumentList(string connectionString, byte[] data, string objectCode)
        {
            object[] results = Invoke("EDEGetDocumentList", new object[] {connectionString, data, objectCode});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Same argument shape as EDEGetDocumentList; only the operation name tells the two calls
        /// apart.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "EDESaveDocuments", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult EDESaveDocuments(string connectionString, byte[] data, string objectCode)
        {
            object[] results = Invoke("EDESaveDocuments", new object[] {connectionString, data, objectCode});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// nastrCode is the only argument besides the connection string.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetReplaceSetting", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetReplaceSetting(string connectionString, string nastrCode)
        {
            object[] results = Invoke("GetReplaceSetting", new object[] {connectionString, nastrCode});
            return (ServerQueryResult)results[0];
        }
        #endregion
        #region Лицевые счета и состояние
        /// <summary>
        /// Sends only the connection string.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetDefaultAccount", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetDefaultAccount(string connectionString)
        {
            object[] results = Invoke("GetDefaultAccount", new object[] {connectionString});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// oldValue and newValue are both strings next to each other, so their order in the array
        /// decides which is which.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "SetDefaultAccount", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult SetDefaultAccount(string connectionString, string oldValue, string newValue)
        {
            object[] results = Invoke("SetDefaultAccount", new object[] {connectionString, oldValue, newValue});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// command is forwarded as text.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetState", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetState(string connectionString, string command)
        {
            object[] results = Invoke("GetState", new object[] {connectionString, command});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// date is a string, so no date formatting happens here. bkValues goes last, as an array.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetRospis", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetRospis(string connectionString, string docLink, string account, string date, string[] bkValues)
        {
            object[] results = Invoke("GetRospis", new object[] {connectionString, docLink, account, date, bkValues});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Sends only the connection string.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetUserInfo", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetUserInfo(string connectionString)
        {
            object[] results = Invoke("GetUserInfo", new object[] {connectionString});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Seven strings in a fixed order: docLink, docCode, corr2, account, dateStr, period.
        /// Swapping any of them would still serialize without error.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetPlan", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetPlan(string connectionString, string docLink, string docCode, string corr2, string account, string dateStr, string period)
        {
            object[] results = Invoke("GetPlan", new object[] {connectionString, docLink, docCode, corr2, account, dateStr, period});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Eight arguments. account, corr2 and baccount are neighbouring strings, so only their
        /// position tells them apart, and bkValues comes last as an array.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetLimit", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetLimit(string connectionString, string docLink, string objCode, string account, string corr2, string baccount, string date, string[] bkValues)
        {
            object[] results = Invoke("GetLimit", new object[] {connectionString, docLink, objCode, account, corr2, baccount, date, bkValues});
            return (ServerQueryResult)results[0];
        }
        #endregion
        #region Подпись
        /// <summary>
        /// Sends only the connection string.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetCryptoSettings", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetCryptoSettings(string connectionString)
        {
            object[] results = Invoke("GetCryptoSettings", new object[] {connectionString});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// docCode and the links array are sent after the connection string.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetSignatures", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetSignatures(string connectionString, string docCode, string[] links)
        {
            object[] results = Invoke("GetSignatures", new object[] {connectionString, docCode, links});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// The reply element is SnDR and is read as SignDocumentResult. links and signatures go as
        /// two separate arrays, and nothing here checks that their lengths agree.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "SetSignatures", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SnDR", IsNullable = true)]
        public SignDocumentResult SetSignatures(string connectionString, string docCode, string[] links, string[] signatures)
        {
            object[] results = Invoke("SetSignatures", new object[] {connectionString, docCode, links, signatures});
            return (SignDocumentResult)results[0];
        }

        /// <summary>
        /// squeryObject is the only argument besides the connection string.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetSignLevel", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetSignLevel(string connectionString, string squeryObject)
        {
            object[] results = Invoke("GetSignLevel", new object[] {connectionString, squeryObject});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// The only method in this proxy with an int parameter; it is sent as an XML integer.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "CheckSignLevel", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult CheckSignLevel(string connectionString, int level)
        {
            object[] results = Invoke("CheckSignLevel", new object[] {connectionString, level});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// signCount is a string, not a number. The spelling SaveAuttonomSign is the same in the
        /// method and the Invoke string, and both must stay that way.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "SaveAuttonomSign", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult SaveAuttonomSign(string connectionString, string signCount, string certIds, string link, string signedFile)
        {
            object[] results = Invoke("SaveAuttonomSign", new object[] {connectionString, signCount, certIds, link, signedFile});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Sends only the connection string.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "CheckRevocationList", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult CheckRevocationList(string connectionString)
        {
            object[] results = Invoke("CheckRevocationList", new object[] {connectionString});
            return (ServerQueryResult)results[0];
        }
        #endregion
        #region Настройки документов
        /// <summary>
        /// documentCode is the only argument besides the connection string.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetDocumentSettings", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetDocumentSettings(string connectionString, string documentCode)
        {
            object[] results = Invoke("GetDocumentSettings", new object[] {connectionString, documentCode});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// getSelects is sent as an XML boolean.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetUserList", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetUserList(string connectionString, bool getSelects)
        {
            object[] results = Invoke("GetUserList", new object[] {connectionString, getSelects});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Several codes travel with a single value string.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "SaveParamValue", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult SaveParamValue(string connectionString, string[] codes, string value)
        {
            object[] results = Invoke("SaveParamValue", new object[] {connectionString, codes, value});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// settingCode comes before propertyCode.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetOperData", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetOperData(string connectionString, string settingCode, string propertyCode)
        {
            object[] results = Invoke("GetOperData", new object[] {connectionString, settingCode, propertyCode});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Three strings follow the connection string in the order settingCode, automatLink,
        /// elemLink.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetConditionCheckedCodes", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetConditionCheckedCodes(string connectionString, string settingCode, string automatLink, string elemLink)
        {
            object[] results = Invoke("GetConditionCheckedCodes", new object[] {connectionString, settingCode, automatLink, elemLink});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Returns ServerResult under the SR element, unlike the neighbouring methods that return
        /// ServerQueryResult under SQR. Here automatLink comes before settingCode.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "OperDelete", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SR", IsNullable = true)]
        public ServerResult OperDelete(string connectionString, string automatLink, string settingCode, string[] vals)
        {
            object[] results = Invoke("OperDelete", new object[] {connectionString, automatLink, settingCode, vals});
            return (ServerResult)results[0];
        }

        /// <summary>
        /// link is the only argument besides the connection string.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "DeleteOperItem", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult DeleteOperItem(string connectionString, string link)
        {
            object[] results = Invoke("DeleteOperItem", new object[] {connectionString, link});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// ops goes last, as a string array.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "InsertOperation", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult InsertOperation(string connectionString, string automatLink, string propertyCode, string[] ops)
        {
            object[] results = Invoke("InsertOperation", new object[] {connectionString, automatLink, propertyCode, ops});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// funcType comes first and childObjects is an array.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "FuncInsert", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult FuncInsert(string connectionString, string funcType, string parentLink, string[] childObjects)
        {
            object[] results = Invoke("FuncInsert", new object[] {connectionString, funcType, parentLink, childObjects});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// The order is parentLink, oid, funcType, which differs from FuncInsert where funcType is
        /// first. Each caller must follow its own method's parameter list.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "FuncUpdate", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult FuncUpdate(string connectionString, string parentLink, string oid, string funcType)
        {
            object[] results = Invoke("FuncUpdate", new object[] {connectionString, parentLink, oid, funcType});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Two string arrays come before parentLink.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "InsertCondition", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult InsertCondition(string connectionString, string[] condParams, string[] checks, string parentLink)
        {
            object[] results = Invoke("InsertCondition", new object[] {connectionString, condParams, checks, parentLink});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// oid is inserted as the second argument, which shifts every later argument by one
        /// position compared with InsertCondition.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "UpdateCondition", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult UpdateCondition(string connectionString, string oid, string[] condParams, string[] checks, string parentLink)
        {
            object[] results = Invoke("UpdateCondition", new object[] {connectionString, oid, condParams, checks, parentLink});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// operLinks is an array, and allExport is a flag sent last.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "ExportAutomat", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult ExportAutomat(string connectionString, string automatLink, string propertyCode, string[] operLinks, bool allExport)
        {
            object[] results = Invoke("ExportAutomat", new object[] {connectionString, automatLink, propertyCode, operLinks, allExport});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// importData is plain text, and replace is a flag sent last.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "ImportAutomat", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult ImportAutomat(string connectionString, string automatLink, string propertyCode, string importData, bool replace)
        {
            object[] results = Invoke("ImportAutomat", new object[] {connectionString, automatLink, propertyCode, importData, replace});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Sends automatLink and propertyCode after the connection string.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GenerateAutomatSql", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GenerateAutomatSql(string connectionString, string automatLink, string propertyCode)
        {
            object[] results = Invoke("GenerateAutomatSql", new object[] {connectionString, automatLink, propertyCode});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// uid goes last after the two codes.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetFmtData", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetFmtData(string connectionString, string settingCode, string propertyCode, string uid)
        {
            object[] results = Invoke("GetFmtData", new object[] {connectionString, settingCode, propertyCode, uid});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// fmtData is an array placed before uid.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "SaveFmtPrim", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult SaveFmtPrim(string connectionString, string settingCode, string propertyCode, string[] fmtData, string uid)
        {
            object[] results = Invoke("SaveFmtPrim", new object[] {connectionString, settingCode, propertyCode, fmtData, uid});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Arguments in order: settingCode, queryId, uid.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "SetFmtQueryId", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult SetFmtQueryId(string connectionString, string settingCode, string queryId, string uid)
        {
            object[] results = Invoke("SetFmtQueryId", new object[] {connectionString, settingCode, queryId, uid});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// exportParams is the only array argument and comes after the connection string.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "ExportFmtPrim", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult ExportFmtPrim(string connectionString, string[] exportParams)
        {
            object[] results = Invoke("ExportFmtPrim", new object[] {connectionString, exportParams});
            return (ServerQueryResult)results[0];
        }
        #endregion
        #region Отчеты
        /// <summary>
        /// Four strings follow the connection string: gateLink, variant1, user1, squeryCode.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetReportSettings", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetReportSettings(string connectionString, string gateLink, string variant1, string user1, string squeryCode)
        {
            object[] results = Invoke("GetReportSettings", new object[] {connectionString, gateLink, variant1, user1, squeryCode});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// The order is link, variant, user. SaveReportSettings below uses variant, link, user, so
        /// the two must not be filled the same way.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetReportVariant", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetReportVariant(string connectionString, string link, string variant, string user)
        {
            object[] results = Invoke("GetReportVariant", new object[] {connectionString, link, variant, user});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Returns nothing, but Invoke still waits for the response and throws on a fault. rc is
        /// serialized as a whole ReportControls object graph, so that type must be
        /// XML-serializable.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "SaveReportSettings", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SaveReportSettings(string connectionString, string variant, string link, string user, ReportControls rc, string[] nastrValues)
        {
            Invoke("SaveReportSettings", new object[] {connectionString, variant, link, user, rc, nastrValues});
        }

        /// <summary>
        /// A second overload also named SaveReportSettings. MessageName gives it the separate name
        /// SaveReportControls, which Invoke and the SOAPAction use, so the two overloads reach
        /// different operations. Here the byte array comes first and the connection string last.
        /// </summary>
        [WebMethod(MessageName = "SaveReportControls")]
        [SoapDocumentMethod(ActionPrefix + "SaveReportControls", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool SaveReportSettings(byte[] rcCompr, string connectionString)
        {
            object[] results = Invoke("SaveReportControls", new object[] {rcCompr, connectionString});
            return (bool)results[0];
        }

        /// <summary>
        /// lnk is typed object, so the serializer writes its runtime type. This works for
        /// primitives and for types it knows, such as those in the class-level XmlInclude list. The
        /// connection string goes last here, under the name conString.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetGroup", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetGroup(object lnk, string repNum, string parent, string conString)
        {
            object[] results = Invoke("GetGroup", new object[] {lnk, repNum, parent, conString});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// Fifteen arguments, with userName first and connectionString second, unlike most methods.
        /// rcCompr goes last as base64, and the result is ServerResult under SR.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetReportData", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SR", IsNullable = true)]
        public ServerResult GetReportData(string userName, string connectionString, string repCode, string links, string pathTempl, string pathDbf, string nastr, string otbors, string repName, string tree, string currTree, string currGroup, string gateLink, string variant, byte[] rcCompr)
        {
            object[] results = Invoke("GetReportData", new object[] {userName, connectionString, repCode, links, pathTempl, pathDbf, nastr, otbors, repName, tree, currTree, currGroup, gateLink, variant, rcCompr});
            return (ServerResult)results[0];
        }

        /// <summary>
        /// userName follows squeryKey.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetUserSqueryAccess", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SQR", IsNullable = true)]
        public ServerQueryResult GetUserSqueryAccess(string connectionString, string squeryKey, string userName)
        {
            object[] results = Invoke("GetUserSqueryAccess", new object[] {connectionString, squeryKey, userName});
            return (ServerQueryResult)results[0];
        }

        /// <summary>
        /// code is sent before the connection string, and the reply is ServerResult under the SR
        /// element.
        /// </summary>
        [SoapDocumentMethod(ActionPrefix + "GetDocType", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("SR", IsNullable = true)]
        public ServerResult GetDocType(string code, string connectionString)
        {
            object[] results = Invoke("GetDocType", new object[] {code, connectionString});
            return (ServerResult)results[0];
        }
        #endregion
    }
}
