/*
 * Helpers for list grids: setting or inverting the check column, picking rows by a link column,
 * and preparing columns before a saved layout is applied. Column lookups use only the first band,
 * and only the top-level rows in grid.Rows are visited. The check helpers and the row lookup
 * return quietly when the column they need is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;

namespace LanvoNo.SmartBudget.Service
{
    /// <summary>
    /// Действия с гридами списков: отметки строк, поиск строк по линкам, настройки колонок
    /// </summary>
    public static class GridUtilities
    {
        /// <summary>
        /// Колонка отметок строк
        /// </summary>
        private const string CHECKED_COLUMN = "checked";

        /// <summary>
        /// Русские надписи грида (у грида-замены они русские изначально)
        /// </summary>
        public static void LocalizeUltraGridStrings()
        {
        }

        #region Отметки

        public static void SetAllChecks(UltraGrid grid, bool state)
        {
            // Only band 0 is checked for the column; without it nothing is changed.
            if (grid.DisplayLayout.Bands[0].Columns.IndexOf(CHECKED_COLUMN) < 0)
                return;
            foreach (UltraGridRow row in grid.Rows)
                row.Cells[CHECKED_COLUMN].Value = state ? "1" : "0";
        }

        public static void InverseSelection(UltraGrid grid)
        {
            if (grid.DisplayLayout.Bands[0].Columns.IndexOf(CHECKED_COLUMN) < 0)
                return;
            foreach (UltraGridRow row in grid.Rows)
            {
                string text = row.Cells[CHECKED_COLUMN].Text;
                // Cell text "1", or "true" in any case, counts as checked; anything else,
                // including an empty cell, becomes "1".
                bool state = text == "1" || text.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                row.Cells[CHECKED_COLUMN].Value = state ? "0" : "1";
            }
        }

        #endregion

        /// <summary>
        /// Строки грида с указанными линками
        /// </summary>
        public static UltraGridRow[] GetRowsByLinks(UltraGrid grid, string linkColumn, string[] links)
        {
            var result = new List<UltraGridRow>();
            // A missing link column yields an empty array rather than an error.
            if (grid.DisplayLayout.Bands[0].Columns.IndexOf(linkColumn) < 0)
                return result.ToArray();
            foreach (UltraGridRow row in grid.Rows)
                if (Array.IndexOf(links, row.Cells[linkColumn].Text) >= 0)
                    result.Add(row);
            return result.ToArray();
        }

        /// <summary>
        /// Настройка колонок списка документов: изменяются только отметки, сохраненная раскладка вида документа
        /// </summary>
        public static void SetColumnSettings(IDocumentSchema schema, UltraGrid grid)
        {
            UltraGridBand band = grid.DisplayLayout.Bands[0];
            // Every column becomes read-only except the check column, whose key is compared
            // case-insensitively.
            foreach (UltraGridColumn column in band.Columns)
                column.CellActivation = column.Key.Equals(CHECKED_COLUMN, StringComparison.OrdinalIgnoreCase)
                                            ? Activation.AllowEdit : Activation.NoEdit;
            if (band.Columns.IndexOf(CHECKED_COLUMN) >= 0)
            {
                UltraGridColumn columnChecked = band.Columns[CHECKED_COLUMN];
                // The check column is shown as a checkbox column of width 30 with the caption M.
                columnChecked.Style = ColumnStyle.CheckBox;
                columnChecked.Hidden = false;
                columnChecked.Header.Caption = "M";
                columnChecked.Header.Appearance.TextHAlign = HAlign.Center;
                columnChecked.Width = 30;
            }

            // The saved layout is loaded last, so it is applied over the settings made above;
            // without a layout file those settings stand.
            string layoutPath = GridSettings.GetLayoutPath(schema.ObjectCode);
            if (!File.Exists(layoutPath))
                return;
            try
            {
                grid.DisplayLayout.LoadFromXml(layoutPath);
            }
            catch (Exception ex)
            {
                // A layout that fails to load is only logged, and the method does not rethrow.
                ClientLogger.Error("Ошибка загрузки настроек колонок. ", ex);
            }
        }
    }
}
