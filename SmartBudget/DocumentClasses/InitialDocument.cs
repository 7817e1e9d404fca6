/*
 * Builds a new document (link "0") whose values the server takes from the marked documents in
 * m_links. The constructor loads it straight away through an object manager. GetFromWebService
 * asks GetDocumentValues in initial mode with those links and unpacks the returned DataSet.
 */
using KSCommon.Services;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.DocumentClasses
{
    /// <summary>
    /// Первоисточник: новый документ, значения которого сервер берет из отмеченных документов
    /// (GetDocumentValues в режиме initialMode — #TMP_LOOK_PLAT(REF2))
    /// </summary>
    public class InitialDocument : Document, IGetable
    {
        private readonly string[] m_links;

        public InitialDocument(DocumentSchema schema, DocumentList list, string[] links)
            : base(schema, "0", list)
        {
            m_links = links;
            IsCacheable = false;
            Service.ObjectManager manager = Service.ObjectManager.PrepareManager(this);
            if (manager != null)
                manager.Load();
        }

        public new ServerResult GetFromWebService(KSSmartService service)
        {
            ServerQueryResult result = service.GetDocumentValues(SmartClientSettings.ConnectionString, Schema.ObjectCode, "0", true, m_links);
            if (!result.S)
                return result;
            m_documentValues = Misc.UnPackData<System.Data.DataSet>(result.D as byte[]);
            // A failed query is returned unchanged. Otherwise the result counts as successful only
            // when m_documentValues ends up non-null.
            return ServiceWrapper.GetResultObject(m_documentValues, m_documentValues != null);
        }
    }
}
