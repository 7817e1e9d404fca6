/*
 * Closes the Form passed as the only call parameter and returns null; an argument that is not a
 * Form makes the cast throw InvalidCastException.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using System.Windows.Forms;
    using LanvoNo.SmartBudget.Forms;
    using LanvoNo.SmartBudget.KSBase;

    [CallParameters("FORM")]
    public class CloseDocument : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 1);
            Form form = (Form)callParameters[0];
            form.Close();
            return null;
        }
    }
}
