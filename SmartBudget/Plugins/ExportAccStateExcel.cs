/*
 * Exports a grid to Excel through LsDocument.ExportExcel under a named export setting and returns
 * whatever that call returns. An empty grid, a missing setting name or an exception during export
 * each end in a message box and a null result.
 */
using System;
using System.Windows.Forms;

using Infragistics.Win.UltraWinGrid;

using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.Settings;

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// Плагин печати грида в Excel
    /// </summary>
    [CallParameters("GRID, CODE, EXPORT_DATA")]
    public class ExportAccStateExcel : IPluginInterface
    {
        /// <summary>
        /// Логика плагина
        /// </summary>
        /// <param name="callParameters">параметры вызова</param>
        /// <returns>объект c выводимым документом</returns>
        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 3);

            UltraGrid grid = (UltraGrid)callParameters[0];

            // The row check comes first, so an empty grid is reported as having nothing to export
            // even when the setting name is also missing.
            if (grid.Rows.Count == 0)
            {
                ClientLogger.Debug("Грид, не содержит строк, экспортировать в Excel нечего");

                MessageBox.Show("Нет данных для экспорта", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return null;
            }

            var settingName = callParameters[1] as string;

            if (Misc.IsStringEmpty(settingName))
            {
                ClientLogger.Error("Нет указан код экспорта");

                MessageBox.Show("Некорректные параметры вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            try
            {
                // The third parameter must be a string array; a wrong type throws here and is
                // caught below like any other export failure.
                return LsDocument.ExportExcel(grid, settingName, (string[])callParameters[2]);
            }
            catch (Exception ex)
            {
                ClientLogger.Error(String.Format("Ошибка при выводе {0} в Excel", settingName), ex);
                MessageBox.Show("Не удалость вывести в Excel", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }
    }
}
