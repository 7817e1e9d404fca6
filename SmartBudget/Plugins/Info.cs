/*
 * Shows the information dialog modally; it reads none of the call parameters it receives.
 */
using LanvoNo.SmartBudget.KSBase;
using System.Windows.Forms;
using LanvoNo.SmartBudget.Forms;

namespace LanvoNo.SmartBudget.Plugins
{
    [CallParameters("")]
    public class Info : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            FormInfo formInfo = new FormInfo();
            formInfo.ShowDialog();
            return null;
        }
    }
}
