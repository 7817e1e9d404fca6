/*
 * Looks up an open form by name and applies a menu command key to it. The mds_default and
 * mds_tabbed keys switch the form between default and tabbed MDI display.
 */
using LanvoNo.SmartBudget.KSBase;
using System.Windows.Forms;
using LanvoNo.SmartBudget.Forms;

namespace LanvoNo.SmartBudget.Plugins
{
    [CallParameters("FORM, KEY")]
    public class FormMenuCommand : IPluginInterface
    {
        #region IPluginInterface Members

        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 2);
            Form menuForm;
            string key = callParameters[1] as string;
            // A null lookup is turned into an exception, so a missing form and any failure of the
            // lookup share one warning and end the call.
            try
            {
                menuForm = Application.OpenForms[callParameters[0] as string];
                if (menuForm == null) throw new System.ArgumentException();
            }
            catch
            {
                MessageBox.Show(string.Format("Формы {0} не существует!", callParameters[0]), "Ошибка",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
            // For the mds keys the found form must be a FormMain, because it is cast before
            // ShowMDITabbed is called.
            switch (key) 
            {
                case "v_navigator":
                    break;
                case "mds_default":
                    ((FormMain)menuForm).ShowMDITabbed(false);
                    break;
                case "mds_tabbed":
                    ((FormMain)menuForm).ShowMDITabbed(true);
                    break;
            }
            
            return null;
        }

        #endregion
    }
}
