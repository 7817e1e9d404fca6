/*
 * Shows FormSettings modally without reading any call parameters, and returns null once it is
 * closed.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using System.Windows.Forms;
    using LanvoNo.SmartBudget.Forms;
    using LanvoNo.SmartBudget.KSBase;

    [CallParameters("")]
    public class Settings : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            FormSettings f = new FormSettings();
            f.ShowDialog();
            return null;
        }
    }
}
