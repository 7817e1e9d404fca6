/*
 * Checks a call that carries an argument array and a document, then hands the arguments to the
 * document's AddDocAlias. Only an array of exactly six strings is accepted; anything else is
 * logged, reported to the user and ends the call.
 */
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;
using System.Windows.Forms;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Classes;

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// Класс добавления запаси в реестр наложений.
    /// </summary>
    [CallParameters("ARGS, DOCUMENT")]
    public class AddDocAlias : IPluginInterface
    {
        #region IPluginInterface Members

        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 2);

            string[] args = callParameters[0] as string[];
            // A null array and a wrong count are logged with different messages. For example, five
            // or seven entries take the second branch.
            if (args == null || args.Length != 6)
            {
                if (args == null)
                    ClientLogger.Error("Ошибка вызова плагина AddDocAlias. args == null");
                else
                    ClientLogger.Error("Ошибка вызова плагина AddDocAlias. Неверное число параметров args");
                MessageBox.Show("Некорректные параметры вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            Document doc = callParameters[1] as Document;
            if (doc != null)
                doc.AddDocAlias(args);
            return null;
        }

        #endregion
    }
}
