/*
 * Removes entries from the document's alias registry by passing the argument array to the
 * document's DelDocAlias. Unlike adding or editing, it accepts a non-empty array of any length.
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
    /// Класс удаления записи из реестра наложений.
    /// </summary>
    [CallParameters("ARGS, DOCUMENT")]
    public class DelDocAlias : IPluginInterface
    {
        #region IPluginInterface Members        

        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 2);

            string[] args = callParameters[0] as string[];
            // A null or empty array is logged and reported, and the document is not touched.
            if (args == null || args.Length == 0)
            {
                ClientLogger.Error("Не заданы аргументы вызова плагина DelDocAlias");
                MessageBox.Show("Некорректные параметры вызова модуля AddDocAlias.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            // The document is cast directly, so a non-Document parameter raises
            // InvalidCastException instead of being skipped.
            Document doc = (Document)callParameters[1];
            doc.DelDocAlias(args);            
            return null;
        }

        #endregion
    }
}
