/*
 * Shows FormLsState modally without reading any call parameters, and returns null when the user
 * closes it.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using System.Windows.Forms;
    using LanvoNo.SmartBudget.Forms;
    using LanvoNo.SmartBudget.KSBase;

    [CallParameters("")]
    public class ExecLS : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            FormLsState f = new FormLsState();
            f.ShowDialog();
            return null;
        }
    }
}
