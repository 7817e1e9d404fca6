/*
 * Hands an UltraGrid and a DocumentSchema to PluginFunctions.ExportListToExcell and returns its
 * result; both are hard casts, so other types throw InvalidCastException.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using LanvoNo.SmartBudget.DocumentClasses;
    using LanvoNo.SmartBudget.KSBase;

    [CallParameters("GRID, DOC_SCHEMA")]
    public class ExportListToExcell : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 2);
            return PluginFunctions.ExportListToExcell((Infragistics.Win.UltraWinGrid.UltraGrid)callParameters[0], (DocumentSchema)callParameters[1]);
        }
    }
}
