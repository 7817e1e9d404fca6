using System.Windows.Forms;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// There is a single DOCUMENT argument, so the count checked below is 1.
    /// </summary>
    [CallParameters("DOCUMENT")]
    public class SaveOtherOrganisation : IPluginInterface
    {
        /// <summary>
        /// Сохраняет информацию о том что документ будет использоваться на другой организации
        /// </summary>
        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 1);
            // Index 0 must be a Document, or the cast throws.
            return PluginFunctions.SaveOtherOrganisation((Document)callParameters[0]);
        }
    }
}
