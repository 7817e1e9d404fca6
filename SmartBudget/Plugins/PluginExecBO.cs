/*
 * Shows FormState modally without reading the call parameters and disposes it once it is closed;
 * the empty attribute declares no parameters.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using System.Windows.Forms;
    using LanvoNo.SmartBudget.Forms;
    using LanvoNo.SmartBudget.KSBase;

    [CallParameters("")]
    public class ExecBO : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            FormState f = new FormState();
            f.ShowDialog();
            f.Dispose();
            return null;
        }
    }
}
