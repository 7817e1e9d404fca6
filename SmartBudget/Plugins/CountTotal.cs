/*
 * Opens a dialog for working out totals over a grid's columns, passing it the visible columns of
 * the first band and the display text of every top-level row. Returns null in every case,
 * including when the grid is missing or has no rows.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.Settings;

namespace LanvoNo.SmartBudget.Plugins
{
    /// <summary>
    /// Плагин настройки формул грида (Подсчет итогов в тех или иных колонках)
    /// </summary>
    [CallParameters("GRID")]
    public class CountTotal : IPluginInterface
    {
        /// <summary>
        /// Логика плагина
        /// </summary>
        /// <param name="callParameters">параметры вызова</param>
        /// <returns>объект - отчет</returns>
        public object Execute(object[] callParameters)
        {
            PluginUtils.CheckCallParameters(callParameters, 1);
            var grid = (UltraGrid)callParameters[0];

            if (grid == null || grid.Rows.Count == 0)
            {
                return null;
            }

            var columnsNames = new List<string[]>();
            // Each visible column becomes {"empty", caption, index, key}, where index counts all
            // columns including hidden ones, so with column 1 hidden the third column is stored as
            // "2".
            for (var i = 0; i < grid.DisplayLayout.Bands[0].Columns.Count; i++)
            {
                if (!grid.DisplayLayout.Bands[0].Columns[i].Hidden)
                {
                    columnsNames.Add(new[] { "empty", grid.DisplayLayout.Bands[0].Columns[i].Header.Caption,
                                             i.ToString(), grid.DisplayLayout.Bands[0].Columns[i].Key });
                }
            }

            var countValues = new List<string[]>();
            foreach (UltraGridRow row in grid.Rows)
            {
                // Rows keep every column, hidden ones too, so the index stored in columnsNames
                // points straight into each row array.
                var row_list = new string[grid.DisplayLayout.Bands[0].Columns.Count];
                for (var i = 0; i < grid.DisplayLayout.Bands[0].Columns.Count; i++)
                {
                    row_list[i] = row.Cells[grid.DisplayLayout.Bands[0].Columns[i]].Text;
                }
                countValues.Add(row_list);
            }

            var frm = new FormDocumentSettingsReferUtils(columnsNames, countValues);
            // The dialog is modal, so Dispose runs only after the user closes it.
            frm.ShowDialog();
            frm.Dispose();
            return null;
        }
    }
}
