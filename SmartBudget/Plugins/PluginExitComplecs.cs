/*
 * Closes the application's main form and sets Program.RestartApp when called with a Form argument.
 * The argument only gates the action: the form that gets closed is the first FormMain found among
 * Application.OpenForms.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using System.Windows.Forms;
    using LanvoNo.SmartBudget.Forms;
    using LanvoNo.SmartBudget.KSBase;

    [CallParameters("FORM")]
    public class ExitComplecs : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 1);
            if (callParameters[0] is Form)
            {
                FormMain mainForm = null;
                foreach (Form form in Application.OpenForms)
                {
                    if (form is FormMain)
                    {
                        mainForm = (FormMain)form;
                        break;
                    }
                }

                // Close runs after the loop has ended, so OpenForms is not changed while it is
                // being enumerated; if no FormMain is open, nothing happens.
                if (mainForm != null)
                {
                    mainForm.Close();
                    Program.RestartApp = true;
                }
            }
            return null;
        }
    }
}
