/*
 * Publishes the application server as ASMX SOAP operations. Each web method hands its arguments
 * unchanged to one static method of a service class, Utils, SqlCommon or a report class, and
 * returns that method's result as it comes back. The class keeps no fields, so every call is
 * self-contained and carries the database connection string it needs. Report operations served by
 * NewReportService or reportData first run InitReports, so the report logger has its configuration
 * path before the report code can log.
 */
using System.Web.Services;
using System.Xml.Serialization;
using Allabex.Reports;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Services
{
    /// <summary>
    /// Веб-сервис комплекса: каждый метод передаёт вызов статическому классу сервиса.
    /// Строка соединения с БД приходит от клиента в каждом вызове.
    /// </summary>
    [WebService(Namespace = KSSmartService.ServiceNamespace, Description = "СмартБюджет: сервер приложений")]
    [WebServiceBinding(ConformsTo = WsiProfiles.None)]
    [XmlInclude(typeof(ServerQueryResult))]
    [XmlInclude(typeof(string[]))]
    public class KSSmartService : WebService
    {
        /// <summary>
        /// Used as the namespace in the WebService attribute. SOAP messages and the service
        /// description are qualified by it, so existing clients depend on the value staying as it
        /// is.
        /// </summary>
        public const string ServiceNamespace = "http://tempuri.org/";

        #region Соединение
        [WebMethod]
        public string TestConnection(string connectionString, bool testDBConnection)
        {
#pragma warning disable 618
            return AuthorizationService.TestConnection(connectionString, testDBConnection);
#pragma warning restore 618
        }

        [WebMethod]
        public SqCnTrOb TestSqlConnection(string connectionString)
        { return AuthorizationService.TestSqlConnection(connectionString); }

        [WebMethod]
        public ServerQueryResult GetDateTime(string connectionString)
        { return DateTimeService.GetDateTime(connectionString); }

        /// <summary>
        /// The client's date-time text is handed over as one string and is not parsed here.
        /// </summary>
        [WebMethod]
        public ServerQueryResult SetDateTime(string connectionString, string clientDateTimes)
        { return DateTimeService.SetDateTime(connectionString, clientDateTimes); }

        /// <summary>
        /// Answered by Utils, not by a service class.
        /// </summary>
        [WebMethod]
        public ServerQueryResult GetBksVersion(string connectionString)
        { return Utils.GetBksVersion(connectionString); }
        #endregion

        #region Общие запросы
        /// <summary>
        /// The command arrives as a byte array and is not decoded here; SqlCommon works out its
        /// content. ExecutePackedDataSet below takes the same form.
        /// </summary>
        [WebMethod]
        public ServerQueryResult ExecNonQuery(string connectionString, byte[] cmd)
        { return SqlCommon.ExecNonQuery(connectionString, cmd); }

        [WebMethod]
        public ServerQueryResult ExecutePackedDataSet(string connectionString, byte[] cmd)
        { return SqlCommon.ExecutePackedDataSet(connectionString, cmd); }

        /// <summary>
        /// Reads one field of an object as a string. SetObjectPropertyValue below writes one and
        /// reports success as a bool.
        /// </summary>
        [WebMethod]
        public string GetUserObjectPropertyValue(string connectionString, string aObject, string objectField)
        { return SqlCommon.GetUserObjectPropertyValue(connectionString, aObject, objectField); }

        [WebMethod]
        public bool SetObjectPropertyValue(string connectionString, string aObject, string objectField, string fieldValue)
        { return SqlCommon.SetObjectPropertyValue(connectionString, aObject, objectField, fieldValue); }
        #endregion

        #region Навигатор, панели, справочники
        /// <summary>
        /// Navigator, toolbar and dictionary calls carry only strings. Values such as visibility1,
        /// visibility2 and nLink reach their service classes unparsed.
        /// </summary>
        [WebMethod]
        public ServerQueryResult GetNavigatorTree(string connectionString)
        { return NavigatorService.GetNavigatorTree(connectionString); }

        [WebMethod]
        public ServerQueryResult GetToolBar(string connectionString, string code, string visibility1, string visibility2, string nLink)
        { return ToolbarService.GetToolBar(connectionString, code, visibility1, visibility2, nLink); }

        /// <summary>
        /// sFields, sFrom and sWhere pass through as plain text; DictionaryService decides how they
        /// are used.
        /// </summary>
        [WebMethod]
        public ServerQueryResult GetDictionaryView(string connectionString, string dictionaryCode, string sFields, string sFrom, string sWhere, string refDocCode)
        { return DictionaryService.GetDictionaryView(connectionString, dictionaryCode, sFields, sFrom, sWhere, refDocCode); }
        #endregion

        #region Документы
        /// <summary>
        /// Document operations all go to DocumentService, in the same parameter order as they are
        /// declared here.
        /// </summary>
        [WebMethod]
        public ServerQueryResult GetSchema(string connectionString, string objectCode)
        { return DocumentService.GetSchema(connectionString, objectCode); }

        [WebMethod]
        public ServerQueryResult GetDocumentValues(string connectionString, string documentCode, string documentLink, bool initialMode, string[] links)
        { return DocumentService.GetDocumentValues(connectionString, documentCode, documentLink, initialMode, links); }

        [WebMethod]
        public ServerQueryResult GetBKFields(string connectionString)
        { return DocumentService.GetBKFields(connectionString); }

        [WebMethod]
        public ServerQueryResult GetDocumentsList(string connectionString, string gateLink)
        { return DocumentService.GetDocumentsList(connectionString, gateLink); }

        /// <summary>
        /// saveData comes as bytes and guidStr as text. Both reach DocumentService untouched, and
        /// the result has its own type, SaveDocumentResult.
        /// </summary>
        [WebMethod]
        public SaveDocumentResult SaveDocument(string connectionString, string link, string objectCode, byte[] saveData, bool skipControl, bool newSave, string guidStr)
        { return DocumentService.SaveDocument(connectionString, link, objectCode, saveData, skipControl, newSave, guidStr); }

        /// <summary>
        /// deleteMethod is a string chosen by the client and read by DocumentService.
        /// </summary>
        [WebMethod]
        public ServerQueryResult DeleteDocuments(string connectionString, string objLink, string[] links, string deleteMethod)
        { return DocumentService.DeleteDocuments(connectionString, objLink, links, deleteMethod); }

        [WebMethod]
        public ServerQueryResult SetAddAttr(string connectionString, string corrLink)
        { return DocumentService.SetAddAttr(connectionString, corrLink); }

        [WebMethod]
        public ServerQueryResult SaveExecDoc(string connectionString, string docCode, string query)
        { return DocumentService.SaveExecDoc(connectionString, docCode, query); }

        [WebMethod]
        public ServerQueryResult GetObjectName(string connectionString, string code)
        { return DocumentService.GetObjectName(connectionString, code); }

        [WebMethod]
        public ServerQueryResult GetObjectFlags(string connectionString, string code, string link)
        { return DocumentService.GetObjectFlags(connectionString, code, link); }

        [WebMethod]
        public ServerQueryResult GetSearchSettings(string connectionString)
        { return DocumentService.GetSearchSettings(connectionString); }
        #endregion

        #region Первичные документы
        /// <summary>
        /// servicePath is supplied by the client in the call, as in RemovePrimaryDocuments; this
        /// class adds no path of its own.
        /// </summary>
        [WebMethod]
        public ServerQueryResult GetPrimaryDocumentsList(string connectionString, string servicePath, string[] links)
        { return DocumentService.GetPrimaryDocumentsList(connectionString, servicePath, links); }

        /// <summary>
        /// Whether the file content is compressed is set by the boolean passed with it, not decided
        /// here.
        /// </summary>
        [WebMethod]
        public ServerQueryResult GetPrimaryDocument(string connectionString, string filename, bool useCompression)
        { return DocumentService.GetPrimaryDocument(connectionString, filename, useCompression); }

        [WebMethod]
        public ServerQueryResult AddPrimaryDocument(string connectionString, byte[] bytes, string fileName, bool usedCompression)
        { return DocumentService.AddPrimaryDocument(connectionString, bytes, fileName, usedCompression); }

        [WebMethod]
        public ServerQueryResult RemovePrimaryDocuments(string connectionString, string servicePath, string docLink, string linkAll)
        { return DocumentService.RemovePrimaryDocuments(connectionString, servicePath, docLink, linkAll); }
        #endregion

        #region Аналитические признаки и подпись
        /// <summary>
        /// GetDocsSigns and SetDocsSigns take the same docCode and links; the setter adds a
        /// string[][] of checks.
        /// </summary>
        [WebMethod]
        public ServerQueryResult GetDocsSigns(string connectionString, string docCode, string[] links)
        { return DocumentService.GetDocsSigns(connectionString, docCode, links); }

        [WebMethod]
        public ServerQueryResult SetDocsSigns(string connectionString, string docCode, string[] links, string[][] checks)
        { return DocumentService.SetDocsSigns(connectionString, docCode, links, checks); }

        [WebMethod]
        public ServerQueryResult AutoSetDocsSigns(string connectionString, string[] docLinks, bool modeUndo)
        { return DocumentService.AutoSetDocsSigns(connectionString, docLinks, modeUndo); }

        [WebMethod]
        public ServerQueryResult ResetDocsSigns(string connectionString, string[] docLinks)
        { return DocumentService.ResetDocsSigns(connectionString, docLinks); }

        /// <summary>
        /// IsUseSigning is answered by DocumentService; the signature region below uses
        /// SignatureService.
        /// </summary>
        [WebMethod]
        public ServerQueryResult IsUseSigning(string connectionString)
        { return DocumentService.IsUseSigning(connectionString); }
        #endregion

        #region ЭОД
        /// <summary>
        /// The SOAP operation is named GEdeFileText while it calls EDEService.GetFile. Clients
        /// address it by this method's name, so renaming the method changes the contract.
        /// </summary>
        [WebMethod]
        public ServerQueryResult GEdeFileText(string connectionString, string docCode, string stringLinks)
        { return EDEService.GetFile(connectionString, docCode, stringLinks); }

        [WebMethod]
        public ServerQueryResult GetEDEFormat(string connectionString)
        { return EDEService.GetEDEFormat(connectionString); }

        [WebMethod]
        public ServerQueryResult EDEGetDocumentList(string connectionString, byte[] data, string objectCode)
        { return EDEService.EDEGetDocumentList(connectionString, data, objectCode); }

        [WebMethod]
        public ServerQueryResult EDESaveDocuments(string connectionString, byte[] data, string objectCode)
        { return EDEService.EDESaveDocuments(connectionString, data, objectCode); }

        [WebMethod]
        public ServerQueryResult GetReplaceSetting(string connectionString, string nastrCode)
        { return EDEService.GetReplaceSetting(connectionString, nastrCode); }
        #endregion

        #region Лицевые счета и состояние
        /// <summary>
        /// Account calls go to PersonalAccountService and state calls to StateService.
        /// SetDefaultAccount sends both the old and the new value.
        /// </summary>
        [WebMethod]
        public ServerQueryResult GetDefaultAccount(string connectionString)
        { return PersonalAccountService.GetDefaultAccount(connectionString); }

        [WebMethod]
        public ServerQueryResult SetDefaultAccount(string connectionString, string oldValue, string newValue)
        { return PersonalAccountService.SetDefaultAccount(connectionString, oldValue, newValue); }

        [WebMethod]
        public ServerQueryResult GetState(string connectionString, string command)
        { return StateService.GetState(connectionString, command); }

        /// <summary>
        /// bkValues arrives as a string array and is passed on as received, as in GetLimit below.
        /// </summary>
        [WebMethod]
        public ServerQueryResult GetRospis(string connectionString, string docLink, string account, string date, string[] bkValues)
        { return StateService.GetRospis(connectionString, docLink, account, date, bkValues); }

        [WebMethod]
        public ServerQueryResult GetUserInfo(string connectionString)
        { return StateService.GetUserInfo(connectionString); }

        [WebMethod]
        public ServerQueryResult GetPlan(string connectionString, string docLink, string docCode, string corr2, string account, string dateStr, string period)
        { return StateService.GetPlan(connectionString, docLink, docCode, corr2, account, dateStr, period); }

        [WebMethod]
        public ServerQueryResult GetLimit(string connectionString, string docLink, string objCode, string account, string corr2, string baccount, string date, string[] bkValues)
        { return StateService.GetLimit(connectionString, docLink, objCode, account, corr2, baccount, date, bkValues); }
        #endregion

        #region Подпись
        [WebMethod]
        public ServerQueryResult GetCryptoSettings(string connectionString)
        { return SignatureService.GetCryptoSettings(connectionString); }

        [WebMethod]
        public ServerQueryResult GetSignatures(string connectionString, string docCode, string[] links)
        { return SignatureService.GetSignatures(connectionString, docCode, links); }

        /// <summary>
        /// Returns its own result type, SignDocumentResult, instead of ServerQueryResult.
        /// </summary>
        [WebMethod]
        public SignDocumentResult SetSignatures(string connectionString, string docCode, string[] links, string[] signatures)
        { return SignatureService.SetSignatures(connectionString, docCode, links, signatures); }

        [WebMethod]
        public ServerQueryResult GetSignLevel(string connectionString, string squeryObject)
        { return SignatureService.GetSignLevel(connectionString, squeryObject); }

        /// <summary>
        /// One of the few operations with a typed integer parameter. A value that is not an integer
        /// fails during SOAP deserialization before this method runs.
        /// </summary>
        [WebMethod]
        public ServerQueryResult CheckSignLevel(string connectionString, int level)
        { return SignatureService.CheckSignLevel(connectionString, level); }

        [WebMethod]
        public ServerQueryResult SaveAuttonomSign(string connectionString, string signCount, string certIds, string link, string signedFile)
        { return SignatureService.SaveAuttonomSign(connectionString, signCount, certIds, link, signedFile); }

        [WebMethod]
        public ServerQueryResult CheckRevocationList(string connectionString)
        { return SignatureService.CheckRevocationList(connectionString); }
        #endregion

        #region Настройки документов
        /// <summary>
        /// Operations in this region match DocumentSettingsService method for method, with the same
        /// names and parameter order. A new settings method is reachable by clients only once a
        /// matching web method is added here.
        /// </summary>
        [WebMethod]
        public ServerQueryResult GetDocumentSettings(string connectionString, string documentCode)
        { return DocumentSettingsService.GetDocumentSettings(connectionString, documentCode); }

        [WebMethod]
        public ServerQueryResult GetUserList(string connectionString, bool getSelects)
        { return DocumentSettingsService.GetUserList(connectionString, getSelects); }

        [WebMethod]
        public ServerQueryResult SaveParamValue(string connectionString, string[] codes, string value)
        { return DocumentSettingsService.SaveParamValue(connectionString, codes, value); }

        [WebMethod]
        public ServerQueryResult GetOperData(string connectionString, string settingCode, string propertyCode)
        { return DocumentSettingsService.GetOperData(connectionString, settingCode, propertyCode); }

        [WebMethod]
        public ServerQueryResult GetConditionCheckedCodes(string connectionString, string settingCode, string automatLink, string elemLink)
        { return DocumentSettingsService.GetConditionCheckedCodes(connectionString, settingCode, automatLink, elemLink); }

        /// <summary>
        /// Declared as ServerResult while DocumentSettingsService.OperDelete builds a
        /// ServerQueryResult. The class-level XmlInclude makes that type known to the serializer
        /// for this declared return type.
        /// </summary>
        [WebMethod]
        public ServerResult OperDelete(string connectionString, string automatLink, string settingCode, string[] vals)
        { return DocumentSettingsService.OperDelete(connectionString, automatLink, settingCode, vals); }

        [WebMethod]
        public ServerQueryResult DeleteOperItem(string connectionString, string link)
        { return DocumentSettingsService.DeleteOperItem(connectionString, link); }

        [WebMethod]
        public ServerQueryResult InsertOperation(string connectionString, string automatLink, string propertyCode, string[] ops)
        { return DocumentSettingsService.InsertOperation(connectionString, automatLink, propertyCode, ops); }

        [WebMethod]
        public ServerQueryResult FuncInsert(string connectionString, string funcType, string parentLink, string[] childObjects)
        { return DocumentSettingsService.FuncInsert(connectionString, funcType, parentLink, childObjects); }

        [WebMethod]
        public ServerQueryResult FuncUpdate(string connectionString, string parentLink, string oid, string funcType)
        { return DocumentSettingsService.FuncUpdate(connectionString, parentLink, oid, funcType); }

        [WebMethod]
        public ServerQueryResult InsertCondition(string connectionString, string[] condParams, string[] checks, string parentLink)
        { return DocumentSettingsService.InsertCondition(connectionString, condParams, checks, parentLink); }

        [WebMethod]
        public ServerQueryResult UpdateCondition(string connectionString, string oid, string[] condParams, string[] checks, string parentLink)
        { return DocumentSettingsService.UpdateCondition(connectionString, oid, condParams, checks, parentLink); }

        [WebMethod]
        public ServerQueryResult ExportAutomat(string connectionString, string automatLink, string propertyCode, string[] operLinks, bool allExport)
        { return DocumentSettingsService.ExportAutomat(connectionString, automatLink, propertyCode, operLinks, allExport); }

        /// <summary>
        /// importData is plain text in the line format that ExportAutomat writes, although
        /// ExportAutomat returns that text packed.
        /// </summary>
        [WebMethod]
        public ServerQueryResult ImportAutomat(string connectionString, string automatLink, string propertyCode, string importData, bool replace)
        { return DocumentSettingsService.ImportAutomat(connectionString, automatLink, propertyCode, importData, replace); }

        /// <summary>
        /// D holds the generated SQL as plain text, not packed.
        /// </summary>
        [WebMethod]
        public ServerQueryResult GenerateAutomatSql(string connectionString, string automatLink, string propertyCode)
        { return DocumentSettingsService.GenerateAutomatSql(connectionString, automatLink, propertyCode); }

        [WebMethod]
        public ServerQueryResult GetFmtData(string connectionString, string settingCode, string propertyCode, string uid)
        { return DocumentSettingsService.GetFmtData(connectionString, settingCode, propertyCode, uid); }

        /// <summary>
        /// fmtData must hold three strings: headers, descriptions and formats, as SaveFmtPrim
        /// splits them.
        /// </summary>
        [WebMethod]
        public ServerQueryResult SaveFmtPrim(string connectionString, string settingCode, string propertyCode, string[] fmtData, string uid)
        { return DocumentSettingsService.SaveFmtPrim(connectionString, settingCode, propertyCode, fmtData, uid); }

        [WebMethod]
        public ServerQueryResult SetFmtQueryId(string connectionString, string settingCode, string queryId, string uid)
        { return DocumentSettingsService.SetFmtQueryId(connectionString, settingCode, queryId, uid); }

        [WebMethod]
        public ServerQueryResult ExportFmtPrim(string connectionString, string[] exportParams)
        { return DocumentSettingsService.ExportFmtPrim(connectionString, exportParams); }
        #endregion

        #region Отчеты
        /// <summary>Конструктор NewReportService задает журналу отчетов (Allabex.Loggers) путь к log.config сайта</summary>
        private static void InitReports()
        { if (Allabex.Loggers.Logger.configPath == null) new NewReportService(); }

        /// <summary>
        /// InitReports runs before the call so that Allabex.Loggers.Logger.configPath is set before
        /// the report code first logs. Logger reads the path only when it creates its log on the
        /// first Error, never afterwards. Once the path is set, InitReports does nothing.
        /// </summary>
        [WebMethod]
        public ServerQueryResult GetReportSettings(string connectionString, string gateLink, string variant1, string user1, string squeryCode)
        { InitReports(); return NewReportService.GetReportSettings(connectionString, gateLink, variant1, user1, squeryCode); }

        [WebMethod]
        public ServerQueryResult GetReportVariant(string connectionString, string link, string variant, string user)
        { InitReports(); return NewReportService.GetReportVariant(connectionString, link, variant, user); }

        /// <summary>
        /// A void web method: an exception thrown below reaches the client as a SOAP fault.
        /// </summary>
        [WebMethod]
        public void SaveReportSettings(string connectionString, string variant, string link, string user, ReportControls rc, string[] nastrValues)
        { InitReports(); NewReportService.SaveReportSettings(connectionString, variant, link, user, rc, nastrValues); }

        /// <summary>
        /// Two operations cannot share a name in SOAP, so this overload of SaveReportSettings is
        /// published as SaveReportControls. It takes the settings as bytes with connectionString
        /// second, and goes to reportData instead of NewReportService.
        /// </summary>
        [WebMethod(MessageName = "SaveReportControls")]
        public bool SaveReportSettings(byte[] rcCompr, string connectionString)
        { InitReports(); return reportData.SaveReportSettings(rcCompr, connectionString); }

        /// <summary>
        /// lnk is typed object, so its runtime type travels in the SOAP message. string[] and
        /// ServerQueryResult are among the types that the class-level XmlInclude attributes make
        /// known to the serializer. The connection string comes last here, as conString.
        /// </summary>
        [WebMethod]
        public ServerQueryResult GetGroup(object lnk, string repNum, string parent, string conString)
        { InitReports(); return NewReportService.GetGroup(lnk, repNum, parent, conString); }

        /// <summary>
        /// The widest report call: fourteen strings and a byte array, passed in this order to
        /// reportData.GetReportData, with the user name first.
        /// </summary>
        [WebMethod]
        public ServerResult GetReportData(string userName, string connectionString, string repCode, string links, string pathTempl, string pathDbf, string nastr, string otbors, string repName, string tree, string currTree, string currGroup, string gateLink, string variant, byte[] rcCompr)
        { InitReports(); return reportData.GetReportData(userName, connectionString, repCode, links, pathTempl, pathDbf, nastr, otbors, repName, tree, currTree, currGroup, gateLink, variant, rcCompr); }

        /// <summary>
        /// This call and GetDocType skip InitReports, so neither touches the report logger's
        /// configuration.
        /// </summary>
        [WebMethod]
        public ServerQueryResult GetUserSqueryAccess(string connectionString, string squeryKey, string userName)
        { return ReportProject.ReportUsers.ReportService.GetUserSqueryAccess(connectionString, squeryKey, userName); }

        /// <summary>
        /// code comes before the connection string here, the reverse of most operations. Parameter
        /// names and order make up this operation's request message.
        /// </summary>
        [WebMethod]
        public ServerResult GetDocType(string code, string connectionString)
        { return ReportProject.ReportUsers.ReportService.GetDocType(code, connectionString); }
        #endregion
    }
}
