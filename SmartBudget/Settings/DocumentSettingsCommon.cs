/*
 * Static helpers for settings screens built on Infragistics grids and trees and WinForms combos.
 * They toggle a checkbox column over a range of rows, split a condition string into parts, build
 * grid columns and rows from string arrays, select a combo item by key, deep-copy tree nodes,
 * format a row value and search a tree by regex. BuildTableColumns and BuildTableBody share one
 * int array: the column step writes the checkbox column index into param[1], and the body step
 * reads it. Tree search keeps its progress in the static fields m_skipFirst and m_foundNode across
 * recursive calls. DocPropertyFactory picks a property class from the type code in property[2].
 */
using System;
using System.Text.RegularExpressions;
using System.Data;
using System.Drawing;

using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinTabControl;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win.UltraWinEditors;

using LanvoNo.SmartBudget.KSBase;



namespace LanvoNo.SmartBudget.Settings
{
#region					документ Common
    public class DocumentSettingsCommon
	{
		/// <summary>
		/// Pixel width used as the fixed, minimum and maximum width of every CHECKED column built
		/// by BuildTableColumns.
		/// </summary>
		private const int    m_checkColumnWidth = 35;

		private static readonly Random  m_randGen  = new Random();
		/// <summary>
		/// True while SearchInNodes is still walking toward the start node; nodes passed in this
		/// phase are not tested against the pattern.
		/// </summary>
		private static bool    m_skipFirst = false;

		/// <summary>
		/// Set by SearchInNodes at the level where the match was tested, then returned by
		/// SearchInTree.
		/// </summary>
		private static UltraTreeNode m_foundNode = null;


		public static  string  GetUndefinedState()
		{
			return "<Не определено>";
		}

		/// <summary>
		/// Uses the first checkbox column of band 0 and returns false if there is none. Each mode
		/// except Inverse only chooses a row range [beg, end), and one shared loop then writes
		/// check into it. SelectAll and DeselectAll keep the full range 0..Count.
		/// </summary>
		public static  bool    SelectChecks(UltraGrid grid, ChecksSelectMode mode)
		{
            int  beg = 0;
            int  end = grid.Rows.Count;

			bool  check = true;

			int  index = -1;
			ColumnsCollection columns = grid.DisplayLayout.Bands[0].Columns;

			for (int i = 0; i < columns.Count; i++)
			{
				if (columns[i].Style == ColumnStyle.CheckBox)
				{
					index = i;
					// Setting i past the end stops the scan at the first checkbox column.
					i     = columns.Count;
				}
			}
			if (index < 0) {return false;}



			switch(mode)
			{
			case ChecksSelectMode.Inverse:
				for (int i = beg; i < end; i++)
				{
					// Flips every row regardless of the range; Boolean.Parse throws if the cell
					// text is not a boolean word, e.g. "True" becomes "False".
					grid.Rows[i].Cells[index].Value = (!Boolean.Parse(grid.Rows[i].Cells[index].Text)).ToString();
				}
				break;
			// With the active row at index 4, rows 0 through 4 are checked; with no active row,
			// all rows are.
			case ChecksSelectMode.FromBeginToCurrent:
                beg = 0;
                if (grid.ActiveRow != null)
                {
                    end = grid.ActiveRow.Index + 1;
                }
                else
                {
                    end = grid.Rows.Count;
                }
                 break;
			case ChecksSelectMode.FromCurrentToEnd:
                if (grid.ActiveRow != null)
                {
                    beg = grid.ActiveRow.Index;
                }
                else
                {
                    beg = 0;
                }
                end = grid.Rows.Count;
				break;
			// Widens the range from the active row back to the nearest checked row and forward to
			// the next checked row, which is left out because end is exclusive. With rows 2 and 7
			// checked and the active row at 5, beg goes 5→4→3→2 and end goes 6→7, so rows 2..6 are
			// checked.
			case ChecksSelectMode.BeetweenChecked:
                if (grid.ActiveRow != null)
                {
                    beg = grid.ActiveRow.Index;
                    end = grid.ActiveRow.Index + 1;


                    // The walk back stops once beg - 1 is no longer above 0, or on a row whose
                    // text is "true" in any case.
                    while (beg - 1 > 0 && grid.Rows[beg].Cells[index].Text.ToLower() != "true")
                        beg--;

                    while (end < grid.Rows.Count && grid.Rows[end].Cells[index].Text.ToLower() != "true")
                        end++;
                }
                else
                {
                    beg = 0;
                    end = grid.Rows.Count;
                }
				break;
			case ChecksSelectMode.DeselectAll:
				check = false;
				break;
			case ChecksSelectMode.SelectAll:
				break;
			}
			

			// Inverse has already written its values, so the shared fill is skipped for it.
			if (mode != ChecksSelectMode.Inverse)
			{
				for (int i = beg; i < end; i++)
				{
					grid.Rows[i].Cells[index].Value = check;
				}
			}
 
			return true;
		}

        /// <summary>
        /// Returns {left, operator, right}, each trimmed. The two-character and "= Пусто"/"= Не
        /// пусто" operators are tried first, so "Сумма &gt;= 100" gives {"Сумма", "&gt;=", "100"}
        /// and is not split at "&gt;". The greedy first group splits at the last operator found.
        /// Text with no operator goes whole into [0], with "" in the other two.
        /// </summary>
        public static string[] StripCondition(string text)
        {
            string[] result = new string[3] { "", "", "" };

            Regex reAny = new Regex(@"^(.*)(<>|<=|>=|= Пусто|= Не пусто)(.*)$");
            Regex reLgc = new Regex(@"^(.*)(<|>|=)(.*)$");
            bool  isMatched = reAny.IsMatch(text);

            if (!isMatched)
            {
                isMatched =  reLgc.IsMatch(text);
                // The fallback regex replaces reAny so that the group extraction below uses
                // whichever pattern matched.
                reAny     =  reLgc;
            }
    
             if (isMatched)
           {
                Match m   =  reAny.Match(text);
              result[0] =  m.Groups[1].Value.Trim();
                result[1] =  m.Groups[2].Value.Trim();
                result[2] =  m.Groups[3].Value.Trim();
            }
            else
            {
                result[0] = text;
            }


            return result;
        }

        /// <summary>
        /// Each entry is {key, caption, flag}, and each column is added to both the grid's band 0
        /// and the table. param[0] counts non-hidden columns, CHECKED ones included. param[1] and
        /// param[2] keep the last CHECKED and last HIDDEN index, and are left untouched when no
        /// such column exists. On an exception the error is logged and false is returned, and any
        /// columns added before the failure remain.
        /// </summary>
        public static  bool    BuildTableColumns(UltraGrid grid, DataTable table,
                                                 string[][] tableColumns, int[] param)
        {
		    try
			{
                grid.DisplayLayout.Override.AllowColSizing =  AllowColSizing.Synchronized;

                param[0] =  0;

				// DataTable.Clear removes rows only; columns already in the table stay.
				table.Clear();

				for (int i = 0; i < tableColumns.Length; i++)
				{
					// Создаем колонки
					UltraGridColumn column	= grid.DisplayLayout.Bands[0].Columns.Add(
                                                                    tableColumns[i][0], tableColumns[i][1]);
					table.Columns.Add(tableColumns[i][0]);
					column.AutoSizeMode     =  ColumnAutoSizeMode.VisibleRows;
                    column.Header.Appearance.TextHAlign = HAlign.Center;

					if (tableColumns[i][2] == "CHECKED")
					{
                        column.Style			= ColumnStyle.CheckBox;
						column.CellClickAction  = CellClickAction.EditAndSelectText;
                        column.AutoSizeMode     = ColumnAutoSizeMode.None;
                        column.Width            = DocumentSettingsCommon.m_checkColumnWidth;
						column.MaxWidth         = DocumentSettingsCommon.m_checkColumnWidth;
						column.MinWidth         = DocumentSettingsCommon.m_checkColumnWidth;
						column.AutoEdit         = true;
                        
                        param[1] = i;
					}
					if (tableColumns[i][2] == "HIDDEN")
					{
						column.Hidden = true;
						param[2] = i;
					}
					else
						param[0]++;
				}
				
				return true;
			}
			catch (Exception e)
			{
				ClientLogger.Error("Ошибка построения заголовка таблицы ", e);
			}

			return false;
        }

        /// <summary>
        /// Each string array becomes one row, matched to the table's columns by position. param[3]
        /// ends as the index of the last row whose checkbox cell is exactly "True", which is
        /// case-sensitive, unlike SelectChecks. Nothing is recorded when param[1] is negative.
        /// </summary>
        public static bool BuildTableBody(UltraGrid grid, DataTable table, string[][] tableBody, int[] param)
        {
            try
            {
                for (int i = 0; i < tableBody.Length; i++)
                {
                    table.Rows.Add(tableBody[i]);

                    if (param[1] >= 0 && tableBody[i][param[1]] == "True")
                    {
                        param[3] = i;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                ClientLogger.Error("Ошибка заполнения данными таблицы ", e);
            }

            return false;
        }

        /// <summary>
        /// Linear scan that selects the first ComboBoxItem whose Key equals key and returns true.
        /// Items of other types are skipped; false is returned when none matches or on an
        /// exception.
        /// </summary>
        public static bool SelectByKey(System.Windows.Forms.ComboBox combo, string key)
        {
            bool result = false;
            int  index  = 0;

            try
            {
                while (!result && index < combo.Items.Count)
                {
                    ComboBoxItem item = combo.Items[index] as ComboBoxItem;

                    if (item != null)
                    {
                        result = (item.Key == key);
                    }

                    if (result)
                    {
                        combo.SelectedIndex = index;
                    }
                    else
                    {
                        index++;
                    }
                }
            }
            catch (Exception e)
            {
                ClientLogger.Error("Ошибка поиска элемента класса ComboBoxItem в ComboBox", e);
                result = false;
            }

            return result;
        }


		/// <summary>
		/// Recursive deep copy of text, tag, image and all child nodes. Returns null if the tag is
		/// not a string array or on any exception.
		/// </summary>
		public static UltraTreeNode FullCopyNode(UltraTreeNode node)
		{
			try
			{
				UltraTreeNode newNode = new UltraTreeNode("Новый", node.Text);
				
				// A random number plus "new" replaces the fixed key given in the constructor.
				newNode.Key = m_randGen.Next() + "new";
				
				string[] tag = node.Tag as string[];
				if (tag == null)
				{
					ClientLogger.Error("Не определен тэг копируемого элемента");
					return null;
				}

				// The tag is copied into a new array, so changing an entry in the copy's tag
				// leaves the source node's array unchanged.
				string[] tmp = new string[tag.Length];
				for (int i = 0; i < tmp.Length; i++)
				{
					if (tag[i] != null)
						tmp[i] = tag[i];
				}

				newNode.Tag  = tmp;

				newNode.Override.NodeAppearance.Image = node.Override.NodeAppearance.Image;

				newNode.Nodes.Clear();
				foreach (UltraTreeNode nd in node.Nodes)
					newNode.Nodes.Add(DocumentSettingsCommon.FullCopyNode(nd));

				return newNode;
			}
			catch (Exception e)
			{
				ClientLogger.Error("Ошибка создания копии листа дерева", e);
			}

			return null;
		}

		/// <summary>
		/// An outer "name(args)" wrapper is reduced to its first comma-separated argument. The rest
		/// is split on '+': a "[...]" part adds its inner text and any other part adds the value of
		/// the cell with that key. With A=1, B=2 and "A + [ - ] + B", the result is "1 - 2".
		/// </summary>
		public static string  GetByMsgSelOne(UltraGridRow row, string formatString)
		{
			string result = "";

			try
			{
				// если строка содержит f(массив)
				Regex reF = new Regex(@"^\w+\((.*)\)$");
				if (reF.IsMatch(formatString))
				{
					Match m = reF.Match(formatString);
					formatString = m.Groups[1].Value;
					// реализация f только от первого элемента массива
					formatString = formatString.Split(',')[0];
				}

				string[] format = formatString.Split('+');
				foreach (string s in format)
				{
					string str = s.Trim();
					if ( str[0] == '[' )
					{
						result += str.Substring(1, str.Length-2);
					}
					else
					{
						// An empty part such as in "A++B", or a null cell value, throws here. The
						// catch then returns the format string as reduced so far.
						result += row.Cells[str].Value.ToString();
					}
				}
			}
			catch (Exception e)
			{
				ClientLogger.Error(string.Format("Ошибка извлечения формата значения строки из [{0}]" +
                    "при одном выбранном элементе", formatString), e);
				result = formatString;
			}

			return result;
		}


		/// <summary>
		/// Depth-first walk that stops at the first node whose text matches, or does not match when
		/// findEq is false. Downward it tests a node before its children; upward it goes from the
		/// last sibling and tests a node after its children, which gives reverse order.
		/// </summary>
		private static bool SearchInNodes(TreeNodesCollection nodes, Regex pattern, 
									   UltraTreeNode startNode, bool goUp, bool findEq)
		{
			bool result = false;

			int dir = goUp ? -1 : 1;
			int i   = goUp ? nodes.Count-1 : 0;
			bool  notStartNode = true;			
			bool  foundHere = false;
			UltraTreeNode node = null;

			while ( i >= 0 && i < nodes.Count  && !result )
			{
				node = nodes[i];

				// Reaching startNode ends the skip phase. That node is flagged so it is not tested
				// itself, and when going up its children are skipped too.
				if (DocumentSettingsCommon.m_skipFirst)
				{
					DocumentSettingsCommon.m_skipFirst = (node != startNode);
					notStartNode = DocumentSettingsCommon.m_skipFirst;
				}
				else if (!goUp)
				{
					if (findEq)
						result = pattern.IsMatch(node.Text);
					else
						result = !pattern.IsMatch(node.Text);
					
					foundHere = result;
				}

				if (!result)
				{
					// Going up, the start node's children lie after it in downward order, so they
					// are not searched.
					if (!(goUp && !notStartNode))
					{
						if (node.HasNodes)
						{
							result = DocumentSettingsCommon.SearchInNodes(node.Nodes, pattern, startNode, goUp, findEq);
						}
					}
				}

                // The upward test runs after the children, so a parent is tested after all of its
                // descendants.
                if (!DocumentSettingsCommon.m_skipFirst)
				{                  
                    if (notStartNode)
					{
                        if (goUp && !result)
						{
							if (findEq)
								result = pattern.IsMatch(node.Text);
							else
								result = !pattern.IsMatch(node.Text);
							
							foundHere = result;
						}
					}
				}

				i  += dir;
				notStartNode  = true;
			}

			// Only the level that tested the match records it, so an outer level does not
			// overwrite a match found deeper down.
			if (foundHere)
			{
				DocumentSettingsCommon.m_foundNode = node;
			}

			return result;
		}

		/// <summary>
		/// Case-insensitive search for the trimmed, escaped text, matched either as the whole node
		/// text or anywhere in it. For example, "sum" without fullMatch matches "Total sum". The
		/// search starts after startNode, or at the first or last root node, which is then tested
		/// itself. It returns null for an empty tree or when nothing matches.
		/// </summary>
		public  static UltraTreeNode SearchInTree(UltraTree tree, UltraTreeNode startNode, 
												    string  searchText, 
													bool    goUp, 
													bool    findEq,
													bool    fullMatch)
		{
			TreeNodesCollection nodes = tree.Nodes;

			if (nodes.Count <= 0)
				return null;
            
			// The static state is reset on every call before the recursive walk begins.
			DocumentSettingsCommon.m_skipFirst  = (startNode != null);

			if (!DocumentSettingsCommon.m_skipFirst)
			{
				if (goUp)
					startNode = nodes[nodes.Count-1];
				else
					startNode = nodes[0];
			}

			Regex re;
			if (fullMatch)
				re = new Regex(string.Format(@"^{0}$", Regex.Escape(searchText.Trim())), 
					        RegexOptions.IgnoreCase);
			else
				re = new Regex(string.Format(@"^.*{0}.*$", Regex.Escape(searchText.Trim())), 
					        RegexOptions.IgnoreCase);

			if (DocumentSettingsCommon.SearchInNodes(nodes, re, startNode, goUp, findEq))
			{
				return DocumentSettingsCommon.m_foundNode;
			}
			else
			{
				return null;
			}
		}
	}
#endregion
#region					класс фабрики свойств документов


	/// <summary>
	/// Maps the type code in property[2] to one of four IDocumentProperty classes, passing all
	/// arguments through unchanged.
	/// </summary>
	public sealed class  DocPropertyFactory
	{
		public  static IDocumentProperty  CreateProperty(string             settingCode, 
														 DocumentSettingsUsers users,  
                                                         string[]           property)
		{
		    IDocumentProperty dsp = null;

            switch(property[2])
			{
			case "NUMERIC":
			case "DATETIME":
			case "DIRPATH":
			case "SMALLINT":
            case "INT":
			case "VARCHAR":
            case "BIT":
            case "MCASE":
            case "CASE":
				dsp = new  DocPropertySimple(settingCode, users, property);
				break;

			case "REFER":
			case "SINGLE_REFER":
            case "REFER_02":
            case "LIMIT":
            case "REFER_01":
                dsp = new DocPropertyRefer(settingCode, users, property);
				break;

			case "OPERATION":
				dsp = new  DocPropertyOper(settingCode, users, property);
				break;

			case "FMT_PRIM":
				dsp = new  DocPropertyFmtPrim(settingCode, users, property);
				break;

			// An unknown or null code is logged and null is returned.
			default:
				ClientLogger.Error(string.Format("Объект типа {0} не поддерживается", property[2]));
				break;
			}

		    return dsp;
		}

	}


#endregion
}
