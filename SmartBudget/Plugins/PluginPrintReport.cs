/*
 * Builds a ReportClass around the FormNewReport passed in, with empty strings for its other four
 * arguments, and runs ExecuteReport on it; unlike PrintDocument, it makes no toolbar or Draw
 * calls.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using LanvoNo.SmartBudget.Forms;
    using LanvoNo.SmartBudget.KSBase;

    [CallParameters("FORM")]
    public class PrintReport : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 1);
            FormNewReport formReportNew = (FormNewReport)callParameters[0];

            ReportClass report = new ReportClass(formReportNew, "", "", "", "");
            report.ExecuteReport();
            return null;
        }
    }
}
