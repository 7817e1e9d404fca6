/*
 * Shows the reasons documents were rejected, for a comma-separated list of document links. The
 * links are checked, written into a SQL Server temporary table, and passed to the stored procedure
 * web_temp_collection in one batch. The HTML in the first row's htmlcode column is then opened in
 * a FormPrint dialog. Empty input and links held only locally stop it early with a message box.
 */
using System.Data;
using System.Windows.Forms;
using KSCommon.Services;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.Forms;

namespace LanvoNo.SmartBudget.Classes {
    /// <summary>
    /// Класс для отображения причин браковки
    /// </summary>
    public class BreakReasons 
    {
        #region static методы
        /// <summary>
        /// Показывает причины браковки документов
        /// </summary>
        /// <param name="selectedLinks">Массив ссылок на документы</param>
        public static void Show(string selectedLinks)
		{
			string[] links = null;
            if (!Misc.IsStringEmpty(selectedLinks))
                links = selectedLinks.Split(',');

            // links stays null when the input is judged empty, so this branch covers a missing
            // selection.
            if (links == null || links.Length == 0)
            {
                MessageBox.Show(
                    "Выберите документы",
                    "Внимание",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                return;
            }

            // The warning tells the user that negative links are local documents that must first
            // be saved to the server.
            if (Utils.HasNegativeLinks(links))
            {
                MessageBox.Show(
                    "Предварительно сохраните локальные документы на сервер",
                    "Внимание",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            links = Utils.FilterNegativeLinks(links);

            // The filter may still leave nothing, and then the method ends without any message.
            if (links.Length == 0)
                return;

            // The table is dropped first so that a repeated call on the same connection starts
            // empty. Creation, inserts and exec run as one batch because a # table exists only
            // within its session.
            string sMySQL =
                "IF object_id('tempdb..#iia_temp_link_table') is not null DROP TABLE #iia_temp_link_table " +
                "CREATE TABLE #iia_temp_link_table (LINK int) ";
    
            foreach (string sLinkDoc in links)
            {
                int link;
                // Entries that do not parse are skipped. For example "12, abc, 34" inserts 12 and
                // 34. If none parse, the procedure still runs on an empty table.
                if (int.TryParse(sLinkDoc.Trim(), out link))
                    sMySQL += string.Format("INSERT INTO #iia_temp_link_table (LINK) VALUES ({0}) ", link);
            }

            sMySQL += @"exec web_temp_collection @nMode = 3, @cTable = '#iia_temp_link_table'";

            // Пояснения к запросу:
            // # Добавляем список выделенных документов во временную таблицу #iia_temp_link_table

			var sr = CommonUtils.GetDataSet(SmartClientSettings.ConnectionString, sMySQL);
			// A failed query ends the method with no message.
			if (!sr.S) {
				return;
			}

			var ds = ((ServerQueryResult)sr).D as DataSet;
            // The result needs a first table with an htmlcode column and at least one row. Only
            // the first row is shown.
            if (ds == null || ds.Tables.Count < 1 || !ds.Tables[0].Columns.Contains("htmlcode") || ds.Tables[0].Rows.Count < 1)
            {
                ClientLogger.Error("Нет информации о браковке");
                return;
            }

        	var frmPrint = new FormPrint(ds.Tables[0].Rows[0]["htmlcode"].ToString(), true);
            frmPrint.ShowDialog();
		}

		#endregion
	}
}
