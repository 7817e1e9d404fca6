/*
 * Opens the budget account dialog for a document with up to three ARGS entries, and logs and
 * rejects calls that pass more.
 */
using LanvoNo.SmartBudget.KSBase;
using System.Windows.Forms;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.Forms;

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// Выбор счета бюджета
    /// </summary>
    [CallParameters("DOCUMENT, ARGS")]
    public class ViewBudgetMode : IPluginInterface
    {
        #region IPluginInterface Members

        public object Execute(object[] callParameters)
        {
            ClientLogger.Debug("Вызов плагин счета бюджета");
            // проверяем параметры вызова:
            PluginUtils.CheckCallParameters(callParameters, 2);
            // arguments:
            string[] _budgetArguments = callParameters[1] as string[] ?? new string[0];
            //Параметри: номер таблицы ItBudget, номер справочника счета бюджета, признак запрета выбора счетов казначейства 
            if (_budgetArguments.Length > 3)
            {
                // Zero to three entries are accepted, so a missing ARGS, which becomes an empty
                // array above, still opens the dialog. Four entries are logged with the count 4
                // and reported to the user.
                ClientLogger.Error("Количество параметров вызова плагина в ARGS неверно == " + _budgetArguments.Length);
                MessageBox.Show("Неверные парметры вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            // The document is cast without a check, and the argument array is passed on as it is.
            FormBudgetMode formBudget = new FormBudgetMode((IDocument)callParameters[0], _budgetArguments);
            formBudget.ShowDialog();

            return null;
        }

        #endregion
    }
}
