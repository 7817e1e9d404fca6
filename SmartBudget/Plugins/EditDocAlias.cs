/*
 * Checks an argument array and a document, then passes the arguments to the document's
 * EditDocAlias to change an alias registry entry. As with adding, exactly six strings are
 * required.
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
    /// Класс редактирования записи в реестре наложений.
    /// </summary>
    [CallParameters("ARGS, DOCUMENT")]
    public class EditDocAlias : IPluginInterface
    {
        #region IPluginInterface Members

        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 2);

            string[] args = callParameters[0] as string[];
            // Null and wrong-length arrays log separate messages before showing the same error
            // box. For example, a three-entry array is logged as a wrong count.
            if (args == null || args.Length != 6)
            {
                if (args == null)
                    ClientLogger.Error("Ошибка вызова плагина EditDocAlias. args == null");
                else
                    ClientLogger.Error("Ошибка вызова плагина EditDocAlias. Неверное число параметров args");
                MessageBox.Show("Некорректные параметры вызова модуля AddDocAlias.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            Document doc = callParameters[1] as Document;
            // A parameter that is not a Document yields null, and the call ends without editing or
            // any message.
            if (doc != null)
                doc.EditDocAlias(args);
            
            return null;
        }

        #endregion
    }
}
