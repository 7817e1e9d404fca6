using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.KSBase;

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// Плагин просмотра оффлайн документов 
    /// </summary>
    [CallParameters("ACTIVE_LINKS, DOC_LIST")]
    public class ViewOfflineDoc : IPluginInterface
    {
        /// <summary>
        /// Логика плагина
        /// </summary>
        /// <param name="callParameters">параметры вызова</param>
        /// <returns>null</returns>
        public object Execute(object[] callParameters)
        {
            // The 2 matches the two names in CallParameters, and the check runs before any index
            // is read.
            PluginUtils.CheckCallParameters(callParameters, 2);

            // The order follows the attribute: the links string, then the document list.
            return PluginFunctions.ViewOfflineDoc((string)callParameters[0], (DocumentList)callParameters[1]);
        }
    }
}
