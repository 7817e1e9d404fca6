/*
 * Opens FormDocumentSettings modally for the document code passed as the only parameter, and
 * disposes it after it closes. An empty or non-string code is logged and reported instead.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using System.Windows.Forms;
    using LanvoNo.SmartBudget.KSBase;
    using LanvoNo.SmartBudget.WelraLor;
    using LanvoNo.SmartBudget.Settings;

    [CallParameters("CODE")]
    public class ShowDocumentSettings : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            Plugins.PluginUtils.CheckCallParameters(callParameters, 1);
            string document_code = callParameters[0] as string;

            // Because the code is read with as, a non-string parameter becomes null and fails this
            // check rather than throwing.
            if (Misc.IsStringEmpty(document_code) == true)
            {
                ClientLogger.Error("Не инициализированы или неверное количество аргументов вызова.");
                MessageBox.Show("Некорректные аргументы вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            FormDocumentSettings frDocSettings = new FormDocumentSettings(document_code);
            frDocSettings.ShowDialog();
            frDocSettings.Dispose();

            return null;
        }
    }
}
