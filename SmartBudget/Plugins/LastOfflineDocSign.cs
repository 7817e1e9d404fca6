using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.KSBase;

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// Плагин отображения времени последнего взаимодействия; 
    /// </summary>
    [CallParameters("ACTIVE_LINKS, DOC_LIST")]
    public class LastOfflineDocSign : IPluginInterface
    {
        /// <summary>
        /// Логика плагина
        /// </summary>
        /// <param name="callParameters">параметры вызова</param>
        /// <returns>null</returns>
        public object Execute(object[] callParameters)
        {
            // The check runs before indexing, and the 2 matches the two names in CallParameters.
            PluginUtils.CheckCallParameters(callParameters, 2);

            // Index 0 is ACTIVE_LINKS as a string and index 1 is DOC_LIST; any other type makes
            // the cast throw.
            return PluginFunctions.LastOfflineDocSign((string)callParameters[0], (DocumentList)callParameters[1]);
        }
    }
}
