/*
 * Starts an asynchronous copy of the selected document through the FormDocList, passing true as
 * the second argument, after making sure a link is selected.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using System.Windows.Forms;
    using LanvoNo.SmartBudget.DocumentClasses;
    using LanvoNo.SmartBudget.Forms;
    using LanvoNo.SmartBudget.KSBase;
    using LanvoNo.SmartBudget.WelraLor;

    [CallParameters("FORM, LINK, DOC_SCHEMA")]
    public class CopyDocumentLinked : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 3);
            string link = callParameters[1] as string;

            // The link is read with as, so a missing or non-string value is treated like an empty
            // selection and only an information message is shown.
            if (Misc.IsStringEmpty(link) == true)
            {
                MessageBox.Show("Выберите документ для копирования.", "Сообщение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }

            FormDocList formDocList = (FormDocList)callParameters[0];
            formDocList.CopyDocumentAsync(link, true);
            return null;
        }
    }
}
