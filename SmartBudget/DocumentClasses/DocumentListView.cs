/*
 * Shows a document list model's "doclist_data" table in an Infragistics UltraGrid, in both
 * directions. The call order is Bind, then Init (builds the image maps from the schema), then
 * Draw, which keeps the grid and runs Refresh. Refresh takes the table, orders and captions its
 * columns, binds it, colours rows and sets up filtering. Edits in the grid go out through the
 * CellChange event as MultiRowCoord values. Model changes come back in through SetValue and
 * OnAfterAddRow, and rows are recoloured on the way.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinToolTip;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.Service;
using LanvoNo.SmartBudget.Interfaces;
namespace LanvoNo.SmartBudget.DocumentClasses {
    /// <summary>
    /// Класс для отображения списка документов
    /// </summary>
    internal class DocumentListView : IDocViewBase, IDrawable {

        #region Константы
        /// <summary> 
        /// Колонка Номер документа
        /// </summary>
        private const string NUMBER_COLUMN = "numberdoc";
        /// <summary> 
        /// Колонка Ссылка на документ
        /// </summary>
        private const string LINKDOC_COLUMN = "linkdoc";
        #endregion
        #region Переменные
        /// <summary> Данные документа для отображения </summary>
        private DataTable m_table;
        /// <summary> Документ обладает моделью и не обладает отображением</summary>
        private IDocBase m_model;
        /// <summary> Грид для отображения списка документов </summary>
        private UltraGrid m_viewGrid;

        /// <summary> Список документов для которого создается отображение</summary>
        private readonly DocumentList m_docList;

		/// <summary>
		/// Maps each image column's FieldData to a table from cell value to image name. It stays
		/// null until Init runs.
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> m_imageColumnsDictionaries;
        #endregion
        #region События
        /// <summary>
        /// Raised with the row's list index, the column key and the cell's text.
        /// </summary>
        public event ColumnHandler CellChange;
        #endregion
        #region Конструкторы

        public DocumentListView(DocumentList docList) {
            m_docList = docList;
        }

        #endregion

        #region публичные методы
        /// <summary>
        /// Привязка модели к отображению
        /// </summary>
        /// <param name="document">Модель, к которой привязывается отображение</param>
        public void Bind(IDocBase document) {
            // This must come before Init and Draw, because both read m_model.Schema.
            m_model = document;
        }
        /// <summary>
        /// Инициализация отображения до его отрисовки (например, на форме)
        /// </summary>
        public void Init() {
            // Run this before Draw. Otherwise the map is still null when rows are first
            // initialized, and no images are set.
            FillImageDictionaries();
        }
        /// <summary>
        /// Установка значения ячейки в отображении
        /// </summary>
        /// <param name="coord">Координаты значения</param>
        /// <param name="value">Устанавливаемое значение</param>
        /// <returns>true, если установка является успешной</returns>
        public bool SetValue(IDataCoordinates coord, object value) {
            // A disposed grid, or a call from another thread, is ignored and returns false; the
            // call is not marshalled. Draw must already have set m_viewGrid.
            if (m_viewGrid.IsDisposed) {
                return false;
            }
            if (m_viewGrid.InvokeRequired) {
                return false;
            }
            // Only the doclist_data alias and fields that exist in the first band are accepted.
            if (!coord.Alias.Equals("doclist_data") || m_viewGrid.DisplayLayout.Bands[0].Columns.IndexOf(coord.Field) < 0) {
                return false;
            }
            // The model's row number is mapped to a grid row index. A negative index means no
            // matching row and returns false.
            int listIndex = CommonUtils.GetRowNum(coord);
            int activeIndex = Utils.GetRowIndexByListIndex(m_viewGrid, listIndex);
			if (activeIndex < 0)
				return false;
            m_viewGrid.Rows[activeIndex].Cells[coord.Field].Value = (value == null) ? DBNull.Value : value;
            // The recolouring matters because the new value may change local_doc_column or
            // canalitic.
            ColorizeRow(m_viewGrid.Rows[activeIndex]);
            return true;
		}
        /// <summary>
        /// Изменяет размеры <see cref="container"/> согласно размерам отображения.
        /// Вызывается, например, формой, если нужно, чтобы форма изменила размер в
        /// соответствии с размером отображения, либо наоборот
        /// </summary>
        /// <param name="container">Контейнер, размеры которого будут изменены</param>
        public void ResizeContainer(Control container) {
        }
        /// <summary>
        /// Возвращает активный элемент сетки
        /// </summary>
        /// <returns>Координаты активного элемента</returns>
        public IDataCoordinates GetActiveCoord() {
            // ListIndex is the row's position in the bound table, the same index SetValue maps
            // back from.
            if (m_viewGrid.ActiveRow != null)
                return new MultiRowCoord(m_table.TableName, "", m_viewGrid.ActiveRow.ListIndex);
            return DataCoordinates.Empty;
        }
        /// <summary>
        /// Добавить пустую строку в таблицу
        /// </summary>
        /// <param name="coords">Координаты пустой строки. Важен alias</param>
        public bool OnAfterAddRow(IDataCoordinates coords) {
            if (m_viewGrid.IsDisposed) {
                return false;
            }
            if (m_viewGrid.InvokeRequired) {
                return false;
            }
            if (!coords.Alias.Equals("doclist_data")) {
                return false;
            }
            // The row is added to m_table and marked unchanged by AcceptChanges. The grid's last
            // row is then made active.
            DataRow nr = m_table.NewRow();
            m_table.Rows.Add(nr);
            m_table.AcceptChanges();
            m_viewGrid.ActiveRow = m_viewGrid.Rows[m_viewGrid.Rows.Count - 1];
            return true;
        }

        /// <summary>
        /// Удалить строку из отображения
        /// </summary>
        /// <param name="coords">Координаты удаляемой строки</param>
        /// <returns>True, если удаление выполнено</returns>
        public bool OnAfterDeleteRow(IDataCoordinates coords) {
            return true;
        }
        public void Draw(Control container) {
            Draw(container, null);

        }
		public void Draw(Control container, UltraToolTipManager uttm) {
			// Only an UltraGrid is accepted as the container; anything else throws
			// ArgumentException.
			if (!(container is UltraGrid))
				throw new ArgumentException("Неверно указан контейнер для списка документов. Должен быть", "container");
			m_viewGrid = (UltraGrid)container;
			Refresh();
		}

		/// <summary>
        /// Заполняет словари изображений
        /// </summary>
        private void FillImageDictionaries() {
            // This is rebuilt on every call, so repeated Init calls do not pile up entries.
            m_imageColumnsDictionaries = new Dictionary<string, Dictionary<string, string>>();
            foreach (ColumnDescription col in m_model.Schema.DocListColumns) {
            	if (!col.AspType.Equals("image", StringComparison.InvariantCultureIgnoreCase)) 
					continue;
            	Dictionary<string, string> dict = new Dictionary<string, string>();
            	string dictionaryExpression = col.Dictionary;
            	if (!Misc.IsStringEmpty(dictionaryExpression)) {
            		// Entries are separated by '@' and each one is split at '#'. The part after
            		// '#' becomes the key and the part before it the image name, with quotes
            		// trimmed. So "ok"#"1"@"err"#"2" gives {1: ok, 2: err}. An entry without '#'
            		// throws IndexOutOfRangeException, and a repeated key throws
            		// ArgumentException.
            		string[] keyValues = dictionaryExpression.Split('@');
            		foreach (string keyvalue in keyValues) {
            			string[] keyvalueParts = keyvalue.Split('#');
            			dict.Add(keyvalueParts[1].Trim('"'), keyvalueParts[0].Trim('"'));
            		}
            	}
            	m_imageColumnsDictionaries.Add(col.FieldData, dict);
            }
        }
        /// <summary>
        /// Обновить данные в грид-контроле
        /// </summary>
        public void Refresh()
		{
			if (m_viewGrid.IsDisposed) {
				return;
			}
			if (m_viewGrid.InvokeRequired) {
				return;
			}
			// m_table is replaced on each refresh, and any rows added before are not kept.
			m_table = m_model.GetDataTableCopy("doclist_data");
			InitializeHandlers();
			// Columns are ordered before binding, so the grid builds its columns in the table's
			// order.
			OrderColumns();
			m_viewGrid.DataSource = m_table;
			// This walks the grid rows, so it must run after DataSource is set. In highlighted
			// groups its green overwrites the colour that ColorizeRow gave during InitializeRow.
			ColorizeGrid();
			HideColumns();
			InitGrid();
			GridUtilities.SetColumnSettings(m_model.Schema, m_viewGrid);
		}

        private void ColorizeGrid() {
            string group = "";
            // Groups alternate only when there is more than one link and a linkdoc column exists.
            // For linkdoc values 5, 5, 7: "5" flips highlighted to false, and "7" flips it back to
            // true, so only the row with 7 turns green.
            bool hasMultipleGroups = m_docList.Links != null && m_docList.Links.Length > 1 && m_viewGrid.DisplayLayout.Bands[0].Columns.IndexOf(LINKDOC_COLUMN) >= 0;
            bool highlighted = true;
            foreach (UltraGridRow row in m_viewGrid.Rows) {
                if (hasMultipleGroups) {
                    if (!group.Equals(row.Cells[LINKDOC_COLUMN].Text, StringComparison.InvariantCultureIgnoreCase)) {
                        group = row.Cells[LINKDOC_COLUMN].Text;
                        highlighted = !highlighted;
                    }
                    if (highlighted) {
                        row.Appearance.BackColor = Color.FromArgb(20, 0, 200, 0);
                    }
                }
            }
        }
        /// <summary>
		/// Инициализация обработчиков событий
		/// </summary>
		private void InitializeHandlers() {
            // Removing before adding keeps exactly one subscription however often Refresh runs.
            m_viewGrid.InitializeRow -= new InitializeRowEventHandler(Grid_OnInitializeRow);
            m_viewGrid.InitializeRow += new InitializeRowEventHandler(Grid_OnInitializeRow);
            m_viewGrid.CellChange -= Grid_OnCellChange;
            m_viewGrid.CellChange += Grid_OnCellChange;
        }

        private void Grid_OnCellChange(object sender, CellEventArgs e) {
            // Filter rows and group-by rows are not data rows, so their edits are not reported.
            if (e.Cell.Row == null || e.Cell.Row is UltraGridFilterRow || e.Cell.Row is UltraGridGroupByRow)
                return;
            // The cell's Text, not its typed Value, is passed on.
            OnCellChange(new MultiRowCoord("doclist_data", e.Cell.Column.Key, e.Cell.Row.ListIndex), e.Cell.Text);
        }

        private void OnCellChange(IDataCoordinates coords, object value) {
            if (CellChange != null)
                CellChange(coords, value);
        }

        private void Grid_OnInitializeRow(object sender, InitializeRowEventArgs e) {
            // Only the first initialization colours the row and sets images; later value changes
            // are recoloured by SetValue.
            if (e.ReInitialize)
                return;
            ColorizeRow(e.Row);
            if (m_imageColumnsDictionaries == null || m_imageColumnsDictionaries.Count == 0)
                return;
            // This assumes a "checked" column, which is reset to 0 only when image columns exist.
            e.Row.Cells["checked"].Value = 0;
        	foreach (KeyValuePair<string, Dictionary<string, string>> d in m_imageColumnsDictionaries) {
                if (e.Row.Band.Columns.IndexOf(d.Key) >= 0) {
                    try {
                        UltraGridCell cell = e.Row.Cells[d.Key];
                        // The value is looked up as a string, and a match loads the image named
                        // "cell_" plus the mapped name. The value is cleared afterwards even
                        // without a match, so only the image shows. Failures are logged and the
                        // next column is tried.
                        if (d.Value.ContainsKey(cell.Value.ToString())) {
                            cell.Appearance.Image = AssemblyHandler.GetImage("cell_" + d.Value[cell.Value.ToString()]);
                            cell.Appearance.ImageHAlign = HAlign.Center;
                            cell.Appearance.ImageVAlign = VAlign.Middle;
                        }
                        cell.Value = DBNull.Value;
                    } catch (Exception ex) {
                        ClientLogger.Error("Ошибка при задании картинки", ex);
                    }
                }
        	}
        }
        /// <summary>
        /// Раскрасшивание строки списка документов
        /// </summary>
        private static void ColorizeRow(UltraGridRow gridRow)
		{
			// Group-by rows have no cells of their own, so their child rows are coloured instead.
			if (gridRow is UltraGridGroupByRow) {
				foreach (UltraGridRow row in ((UltraGridGroupByRow) gridRow).Rows) {
					ColorizeRow(row);
				}
				return;
			}
			if (gridRow.Cells["local_doc_column"].Text == "1") {
				MarkAsLocal(gridRow);
			}
			string canalitic = gridRow.Cells["canalitic"].Text;
			// canalitic is a comma-separated list. Because each match sets BackColor again, the
			// last one wins: "Забракован, локальный" ends up with the local colour.
			foreach (string p in canalitic.Split(',')) {
				if (p.Trim().Equals("локальный", StringComparison.InvariantCultureIgnoreCase)) {
					MarkAsLocal(gridRow);
				} else if (p.Trim().Equals("Забракован", StringComparison.InvariantCultureIgnoreCase)) {
					MarkAsBraked(gridRow);
				}
			}
		}
        private static void MarkAsLocal(UltraGridRow row) {
            row.Appearance.BackColor = Color.FromArgb(200, 200, 255);
        }

        private static void MarkAsBraked(UltraGridRow row)
		{
			row.Appearance.BackColor = Color.FromArgb(255, 160, 160);
		}

        /// <summary>
        /// Упорядочивает столбцы в соответствии с полем display_order
        /// </summary>
        private void OrderColumns() {
            // The schema order is applied first, then GridSettings order overrides it for the
            // columns it lists.
            CommonUtils.OrderColumns(m_table, m_model.Schema.DocListColumns);
            SortedDictionary<string, List<string>> sd = new SortedDictionary<string, List<string>>();
            int i = 0;
        	foreach (KeyValuePair<string, List<string>> pair in sd) {
        		foreach (string s in pair.Value) {
                    m_table.Columns[s].SetOrdinal(i);
                    i++;
                }
            }
            sd.Clear();
            foreach (string s in m_model.Schema.GridSettings.Columns) {
                if (m_table.Columns.IndexOf(s) >= 0) {
                    string strOrder = m_model.Schema.GridSettings.ColumnOrder(s).ToString();
                    // Single digits get a leading zero so the string keys sort in number order:
                    // "2" becomes "02" and comes before "10".
                    if (strOrder.Length == 1) {
                        strOrder = "0" + strOrder;
                    }
                    if (!sd.ContainsKey(strOrder)) {
                        sd.Add(strOrder, new List<string>());
                    }
                    sd[strOrder].Add(s);
                }
            }
            i = 0;
        	// Columns are placed from position 0 upward in key order. Columns that share an order
        	// value keep the GridSettings order.
        	foreach (KeyValuePair<string, List<string>> pair in sd) {
        		foreach (string s in pair.Value) {
                    m_table.Columns[s].SetOrdinal(i);
                    i++;
                }
            }
            // "checked" always goes first and numberdoc second, whatever the settings say.
            // "checked" must exist.
            m_table.Columns["checked"].SetOrdinal(0);
            if (m_table.Columns.Contains(NUMBER_COLUMN)) {
                m_table.Columns[NUMBER_COLUMN].SetOrdinal(1);
            }
        }
        /// <summary>
        /// Инициализация грида
        /// </summary>
        private void InitGrid()
		{
			// Edits reach the bound table when a cell changes or loses focus.
			m_viewGrid.UpdateMode = UpdateMode.OnCellChangeOrLostFocus;
			m_viewGrid.EndUpdate();
			m_viewGrid.DisplayLayout.Override.RowSelectorHeaderStyle = RowSelectorHeaderStyle.ColumnChooserButtonFixedSize;
            /* фильтрация */
            m_viewGrid.DisplayLayout.Override.AllowRowFiltering = DefaultableBoolean.True;
            // A filter row is shown that filters as the user types, using Contains by default.
            m_viewGrid.DisplayLayout.Override.FilterUIType = FilterUIType.FilterRow;
            m_viewGrid.DisplayLayout.Override.FilterEvaluationTrigger = FilterEvaluationTrigger.OnCellValueChange;
            m_viewGrid.DisplayLayout.Override.FilterOperatorDefaultValue = FilterOperatorDefaultValue.Contains;
            m_viewGrid.DisplayLayout.Override.FilterClearButtonLocation = FilterClearButtonLocation.RowAndCell;
        }
        /// <summary>
        /// Устанавливает уникальные ключи колонок
        /// </summary>
        private void HideColumns()
        {
            if (m_table == null)
                return;
            foreach (DataColumn column in m_table.Columns) {
                // Names are trimmed and lowercased before the caption lookup. A column with no
                // caption, that is one not in DocListColumns and not numberdoc, is hidden.
                column.ColumnName = column.ColumnName.Trim().ToLower();
                column.Caption = GetColumnCaption(column.ColumnName);
                if (Misc.IsStringEmpty(column.Caption) && m_viewGrid.DisplayLayout.Bands[0].Columns.IndexOf(column.ColumnName) >= 0) {
                    m_viewGrid.DisplayLayout.Bands[0].Columns[column.ColumnName].Hidden = true;
            	}
            }
        }

		private string GetColumnCaption(string columnKey)
		{
			// numberdoc has a fixed caption. Otherwise the first matching schema column's Title is
			// used, or "" if none matches.
			if (columnKey.Equals(NUMBER_COLUMN, StringComparison.InvariantCultureIgnoreCase))
				return "Номер";
			foreach (ColumnDescription col in m_model.Schema.DocListColumns) {
				if (col.FieldData.Equals(columnKey, StringComparison.InvariantCultureIgnoreCase))
					return col.Title;
			}
			return "";
		}
        #endregion
    }
}
