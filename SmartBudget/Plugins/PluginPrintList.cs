/*
 * Shows a fixed informational message box and returns null, without checking or reading any call
 * parameters.
 */
namespace LanvoNo.SmartBudget.Plugins
{
    using System.Windows.Forms;
    using LanvoNo.SmartBudget.KSBase;

    [CallParameters("")]
    public class PrintList : IPluginInterface
    {
        public object Execute(object[] callParameters)
        {
            MessageBox.Show("Модуль печати списка документов в разработке");
            return null;
        }
    }
}
