using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Infragistics.Win.UltraWinGrid;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.Service;

namespace LanvoNo.SmartBudget.Classes
{
    /// <summary>
    /// Настройки колонок грида вида документа: раскладка в &lt;LayoutsPath&gt;/&lt;код&gt;/grid_view_&lt;код&gt;.xml
    /// </summary>
    public class GridSettings
    {
        /// <summary>
        /// Column keys are looked up without regard to case.
        /// </summary>
        private readonly Dictionary<string, int> m_orders = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Читает сохраненную раскладку колонок вида документа (если она есть)
        /// </summary>
        public GridSettings(string code)
        {
            string path = GetLayoutPath(code);
            // With no saved file there are no orders, and ColumnOrder returns -1 for every column.
            if (!File.Exists(path))
                return;
            try
            {
                var doc = new XmlDocument();
                doc.Load(path);
                // Only the columns of band 0 are read. If a Key repeats, the later element wins.
                foreach (XmlElement column in doc.SelectNodes("/GridLayout/Band[@Index='0']/Column"))
                    m_orders[column.GetAttribute("Key")] = int.Parse(column.GetAttribute("VisiblePosition"), CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                // A read error is logged, not thrown. Positions read before the error stay in
                // effect.
                ClientLogger.Error(string.Format("Ошибка чтения настроек колонок [{0}]", path), ex);
            }
        }

        /// <summary>
        /// Колонки с сохраненным порядком
        /// </summary>
        public IEnumerable<string> Columns
        {
            get { return m_orders.Keys; }
        }

        /// <summary>
        /// Сохраненное место колонки
        /// </summary>
        public int ColumnOrder(string column)
        {
            int order;
            // -1 means the column has no saved position.
            return m_orders.TryGetValue(column, out order) ? order : -1;
        }

        /// <summary>
        /// Файл раскладки колонок вида документа
        /// </summary>
        public static string GetLayoutPath(string code)
        {
            // For example, code "X" gives <LayoutsPath>/X/grid_view_X.xml.
            return Path.Combine(Path.Combine(Mapper.LayoutsPath, code), string.Format("grid_view_{0}.xml", code));
        }

        /// <summary>
        /// Сохранение раскладки колонок грида (порядок, ширина, скрытие)
        /// </summary>
        public static void SaveGridSettings(UltraGrid grid, string code)
        {
            string path = GetLayoutPath(code);
            try
            {
                // The per-code folder may not exist on the first save for that code.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // The constructor reads this file back and expects Column elements under
                // GridLayout/Band with Index 0.
                grid.DisplayLayout.SaveAsXml(path);
                ClientLogger.Debug(string.Format("Настройки колонок сохранены [{0}]", path));
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка сохранения настроек колонок", ex);
                // A failed save is shown to the user and the grid stays as it is. Nothing is
                // thrown to the caller.
                MessageBox.Show(string.Format("Ошибка сохранения настроек колонок. {0}", ex.Message), "Ошибка",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
