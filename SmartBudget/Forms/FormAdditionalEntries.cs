/*
 * Shows a document's additional entries as a two-column grid: field title and value. The list of
 * fields comes from a schema that is loaded asynchronously when the form loads. The completion
 * callback builds an UltraDataSource and tags each row with the coordinates of its document field.
 * Saving walks those rows, writes the values back into the document and writes the grid to a
 * per-schema XML file. The fill tool later reads that file to prefill values by matching titles.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Infragistics.Win.UltraWinDataSource;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinToolbars;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.Service;
using System.IO;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Доп графы документа
    /// </summary>
    public partial class FormAdditionalEntries : BoundsStorableForm
    {
        /// <summary>
        /// Выполнить инициализацию формы
        /// </summary>
        /// <param name="document"></param>
        public FormAdditionalEntries(Document document)
        {
            
            if (document == null)
            {
                throw new ArgumentNullException("document", "Не инициализирован документ.");
            }
            m_document = document;
            // The cache file name depends only on Mapper.AdditionalEntriesPath and the schema's
            // ObjectCode. Documents whose schema has the same ObjectCode therefore read and write
            // the same file.
            m_cachedDataPath = String.Format("{0}{1}{2}_additional_data.xml", Mapper.AdditionalEntriesPath, Path.DirectorySeparatorChar, m_document.Schema.ObjectCode);
            

            InitializeComponent();
            // This must follow InitializeComponent, because statusBar is only assigned there.
            m_statusmanager = new StatusBarManager(this.statusBar, null);
            LoadBounds();

        }

        readonly Document m_document;
        readonly StatusBarManager m_statusmanager;

        readonly string m_cachedDataPath;

        /// <summary>
        /// На закрытие формы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormAdditionalEntries_FormClosing(object sender, FormClosingEventArgs e)
        {
            SaveBounds();
        }

        /// <summary>
        /// При загрузке формы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormAdditionalEntries_Load(object sender, EventArgs e)
        {
            // If no manager is returned, the callback is called directly with nulls. That takes
            // its error branch, which shows a message and closes the form.
            ObjectManager manager = ObjectManager.PrepareManager(new AddtitionalEntriesShema());

            if (manager == null)
            {
                 additionalEntriesSchema_Completed(null, null);
                 return;
            }
 
            m_statusmanager.ShowProgress = true;
            manager.Loaded +=new LoadedHandler(additionalEntriesSchema_Completed);
            manager.LoadAsync();
            m_statusmanager.StartProgress("Получение схемы", false);
        }

        void additionalEntriesSchema_Completed(ILoadResult managedObject, Object result)
        {
            // Progress is hidden before the result is checked, so it also disappears on failure.
            m_statusmanager.ShowProgress = false;

            AddtitionalEntriesShema schema = managedObject as AddtitionalEntriesShema;
            // The schema is null whenever the loaded object is not an AddtitionalEntriesShema, and
            // that is treated as a failed load.
            if (result == null || managedObject == null || schema == null)
            {
                ClientLogger.Error("Не инициализирована схема доп реквизитов.");
                MessageBox.Show("Не удалось получить схему дополнительных реквизитов.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
                return;
            }

            UltraDataSource ds = new UltraDataSource();

            foreach (ColumnDescription column in schema.DocListColumns)
            {
                // Grid columns are named by schema titles in order. Later code uses indexes 0
                // (title) and 1 (value), so the schema must yield at least two columns.
                UltraDataColumn rowdesc = ds.Band.Columns.Add(column.Title);
                if (Misc.IsStringsEqual(column.FieldData, "prop"))
                {
                    rowdesc.ReadOnly = Infragistics.Win.DefaultableBoolean.True;
                }
            }

            // The hidden marker column is added after the schema columns, so indexes 0 and 1 still
            // refer to schema columns.
            ds.Band.Columns.Add("CELL_DATA_TYPE");
            // 
            // получить данные с формы, чтобы не сохранять.
            //
            foreach (ColumnDescription column in schema.ControlsList)
            {
                // Fields found in no document table get no row, so the grid can have fewer rows
                // than ControlsList.
                DataCoordinates coords = GetDataCoordinates(column.FieldData);
                if (coords == null) continue;

                UltraDataRow newrow = ds.Rows.Add();
                newrow[0] = column.Title;

                object data = m_document.GetValue(coords);
                newrow["CELL_DATA_TYPE"] = "";
                // Date values that parse are shown as short date strings. Values that don't parse
                // are shown raw, but the row is still marked DATE.
                if (m_document.GetColumnType(coords).Name == "DateTime")
                {
 
                    DateTime dtTemp;
 
                    if (!Misc.IsStringEmpty(data) && DateTime.TryParse(data.ToString(),out dtTemp))
                    {
                        data = dtTemp.ToShortDateString();
                    }
                    newrow["CELL_DATA_TYPE"] = "DATE";
                }
                
 
                newrow[1] = data;
                // The coordinates kept in Tag let SaveAdditionalEntries write each value back
                // without searching the tables again.
                newrow.Tag = coords;
            }

            this.ultraGrid.DataSource = ds;
            // Grid columns exist only after DataSource is set, so the marker column can be hidden
            // only here.
            ultraGrid.DisplayLayout.Bands[0].Columns["CELL_DATA_TYPE"].Hidden = true;
            //
            // Помечаем строки с датой
            //
            foreach (UltraGridRow row in ultraGrid.Rows)
            {
                if (row.Cells["CELL_DATA_TYPE"].Value.ToString() == "DATE")
                {
                    // The value column mixes types, so the date editor is applied per cell rather
                    // than per column.
                    row.Cells[1].Style = Infragistics.Win.UltraWinGrid.ColumnStyle.Date;
                }
                    
            }
        }

        /// <summary>
        /// Получить координаты
        /// </summary>
        /// <param name="columnName">Имя колонки в таблице документа</param>
        /// <returns></returns>
        DataCoordinates GetDataCoordinates(string columnName)
        {
            // Table numbers 1, 2, 3… are probed until GetDataTableCopy returns null, and the first
            // table that has the column wins. For example, if the column is only in table 2, table
            // 1 misses and table 2 returns its name with the column. If no table matches, the loop
            // ends at the first null and null is returned.
            DataTable table;
            int tableNumber = 1;
            do
            {
                table = m_document.GetDataTableCopy(tableNumber);
                if (table != null)
                {
                    if (table.Columns.IndexOf(columnName) >= 0)
                    {
                        return new DataCoordinates(table.TableName, columnName);
                    }
                }
                tableNumber++;
            }
            while (table != null);
            return null;
        }

        /// <summary>
        /// сохранить доп реквизиты
        /// </summary>
        void SaveAdditionalEntries()
        {
            // Pending cell edits are committed first, so a value still being typed is included.
            this.ultraGrid.UpdateData();
            
            foreach (UltraDataRow row in ((UltraDataSource)this.ultraGrid.DataSource).Rows)
            {
                DataCoordinates crd = row.Tag as DataCoordinates; 
                object data = row[1];
                DateTime dtTemp;
                if (m_document.GetColumnType(crd).Name == "DateTime")
                {
                    // An empty date is skipped, so the document keeps its previous value instead
                    // of being cleared.
                    if (data == null || Misc.IsStringEmpty(data.ToString()))
                    {
                        continue;
                    } 
                    else if (DateTime.TryParse(data.ToString(), out  dtTemp))
                    {
                        data = dtTemp;
                    }
                    else
                    {
                        // Returning here leaves the rows already processed written into the
                        // document. The XML cache is not written and the form stays open.
                        MessageBox.Show("Некорректное значение введенной даты. Дата должна быть в формате: дд.мм.гггг", "Предупреждение", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return;
                    }
                }
                m_document.SetValue (crd, data);
            }
            //сохраняем в файл
            try
            {
                ((UltraDataSource)ultraGrid.DataSource).SaveAsXml(m_cachedDataPath);
            }
            catch (Exception ex)
            {
                // A failed cache write is only logged. The document already holds the values and
                // the form still closes.
                ClientLogger.Error("Ошибка сохранения дополнительных реквизитов", ex);
            }

            this.Close();
        }

        private void ubClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void ultraToolbarsManager1_ToolClick(object sender, ToolClickEventArgs e)
        {
            // These keys match the tool keys created in InitializeComponent.
            switch (e.Tool.Key)
            {
                case "ButtonToolSave":
                    SaveAdditionalEntries();
                    break;
                case "ButtonToolExit":
                    Close();
                    break;
                case "fillButton":
                    FillEntries();
                    break;

            }
        }

        private void FillEntries()
        {
            // Autofill reads only the cache file written by SaveAdditionalEntries.
            if (!File.Exists(m_cachedDataPath))
            {
                MessageBox.Show("Нет данных для автозаполнения", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
             }
            try
            {
                UltraDataSource cachedData = new UltraDataSource();
                cachedData.LoadFromXml(m_cachedDataPath);
                foreach (UltraDataRow row in cachedData.Rows)
                {
                    // Each cached row is matched to the first grid row whose title equals it,
                    // ignoring case under the current culture. Cached rows with no match are
                    // ignored.
                    string value = row[0].ToString();
                    foreach (UltraGridRow r in ultraGrid.Rows)
                    {
                        if (String.Equals(r.Cells[0].Text, value, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Filled values are set as strings and reach the document only when
                            // the user saves.
                            r.Cells[1].Value = row[1].ToString();
                            break;
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка загрузки данных", ex);
                MessageBox.Show("Ошибка загрузки данных","Ошибка",MessageBoxButtons.OK,MessageBoxIcon.Error);
            }
        }

        private void ubSave_Click(object sender, EventArgs e)
        {
            SaveAdditionalEntries();
        }
    }
}
