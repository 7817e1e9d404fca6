/*
 * Sums the summary's source column over only those rows whose INC cell parses as zero, as an
 * Infragistics grid custom summary. The grid calls Begin to reset the running total, Aggregate
 * once per row, then End to read it.
 */
using System;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Итог колонки грида по строкам, у которых колонка INC равна 0
    /// </summary>
    class IncZeroRowsSummary : Infragistics.Win.UltraWinGrid.ICustomSummaryCalculator
    {
        /// <summary>
        /// Running total shared by the three calls.
        /// </summary>
        private double m_sum = 0;
        public void BeginCustomSummary(Infragistics.Win.UltraWinGrid.SummarySettings summarySettings, Infragistics.Win.UltraWinGrid.RowsCollection rows)
        { m_sum = 0; }
        public void AggregateCustomSummary(Infragistics.Win.UltraWinGrid.SummarySettings summarySettings, Infragistics.Win.UltraWinGrid.UltraGridRow row)
        {
            // Rows from bands without an INC column never count.
            if (row.Band.Columns.IndexOf("INC") < 0) { return; }
            double result;
            if (!double.TryParse(row.Cells["INC"].Value.ToString(), out result)) { return; }
            if (result != 0) { return; }
            // result is reused, so a row with INC 0 and source "12.5" adds 12.5, while unparsable
            // source text adds nothing.
            if (double.TryParse(row.Cells[summarySettings.SourceColumn].Value.ToString(), out result))
            { m_sum += result; }
        }
        /// <summary>
        /// Returns 0 when no row qualified.
        /// </summary>
        public object EndCustomSummary(Infragistics.Win.UltraWinGrid.SummarySettings summarySettings, Infragistics.Win.UltraWinGrid.RowsCollection rows)
        { return m_sum; }
    }
}
