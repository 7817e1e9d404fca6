/*
 * Shows the relation tree of one operation, identified by the number given to the constructor.
 * Load disables the unused toolbar buttons and starts bwGetTree, which fetches the relations off
 * the UI thread. The completion handler checks the server result and builds the tree level by
 * level from the first returned table. Each node is tagged "link@code", and the journal button
 * splits that tag to open a journal form. Search fills a parameter list through a dialog and then
 * searches the tree. Refresh clears the nodes and reruns the Load handler.
 */
#region Using...
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Drawing;

using Infragistics.Win;
using Infragistics.Win.Printing;
using Infragistics.Shared;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win.UltraWinToolbars;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Forms.Properties;
using LanvoNo.SmartBudget.Settings;
#endregion

namespace LanvoNo.SmartBudget.Forms
{
	public partial class FormOperationTree : BoundsStorableForm
	{
		#region Fields ...
		private readonly string m_operationNum;
		private readonly OperationTree m_opTree;
		private readonly StatusBarManager m_statusmanager;
		#endregion

		#region Constructor ...
		public FormOperationTree(string operNum)
		{
			ClientLogger.Debug("Создание экземпляра формы дерева операций");
			this.InitializeComponent();
			LoadBounds();
			m_operationNum = operNum;

			m_opTree = new OperationTree(m_operationNum);
			// The status bar manager is given IsBusy as a callback rather than a fixed value.
			m_statusmanager = new StatusBarManager(statusBar, IsBusy);
		}
		#endregion

		#region Event handlers...
		private void FormOperationTree_Load(object sender, EventArgs e)
		{
			ClientLogger.Debug("Открытие(обновление) формы дерева операций");
			InitToolbar();

			bwGetTree.RunWorkerAsync();
			m_statusmanager.StartProgress(Properties.Resources.ProgressOperationTree, false);
		}
		#endregion

		#region Tree...
		/// <summary>
		/// Adds every row whose LEVELS equals level. treeNodes is the flat list of all nodes built
		/// so far, in creation order, and it spans calls. So a row's link_self is a 1-based index
		/// into that list: link_self 3 hangs the node under treeNodes[2]. A parent must therefore
		/// sit on an earlier level than its child.
		/// </summary>
		private int BuildSubTree(DataTable operTable, IList<UltraTreeNode> treeNodes, int level)
		{
			/// выборка раздела
			DataRow[] subRows = operTable.Select(string.Format("LEVELS = {0}", level));

			var LinkImage = AssemblyHandler.GetImage("doc_child");
			var DocImage = AssemblyHandler.GetImage("document");

			/// перебор всех строк раздела
			foreach (DataRow row in subRows)
			{
				/// получение индекса родительского узла
				var parNodeIndex = int.Parse(row["link_self"].ToString()) - 1;

				/// если родительский узел есть
				UltraTreeNode curNode;
				// link_self 0 gives -1, so the row becomes a top-level node.
				if (parNodeIndex >= 0)
				{
					/// добавление в текущей уровень дочернего узла
					curNode = treeNodes[parNodeIndex].Nodes.Add();
					treeNodes[parNodeIndex].Expanded = true;
				}
				/// в противном случае - текущий уровень
				else
					curNode = operTree.Nodes.Add();
				// This "link@code" format is what the journal button splits on '@'.
				curNode.Tag = string.Format("{0}@{1}", row["link"], row["code"]);

				/// установка иконки элемента
				switch (row["image_id"].ToString())
				{
					// Image ids 4 to 7 get the link icon; any other value gets the document icon.
					case "4":
					case "5":
					case "6":
					case "7":
						curNode.Override.NodeAppearance.Image = LinkImage;
						break;
					default:
						curNode.Override.NodeAppearance.Image = DocImage;
						break;
				}

				/// установка текста элемента
				curNode.Text = row["name"].ToString();

				/// добавление в буфферный список
				treeNodes.Add(curNode);
			}

			// The row count lets ShowOperTree know when every row has been placed.
			return subRows.Length;
		}

		private void ShowOperTree(DataTable operTable)
		{
			try
			{
				var nodes = new List<UltraTreeNode>();
				// Levels run from 0 upward, adding each level's row count to curIndex. The loop
				// stops once every row is counted, so an empty table builds nothing.
				int level = 0, curIndex = 0;

				/// построение дерева операций
				while (curIndex < operTable.Rows.Count)
				{
					curIndex += BuildSubTree(operTable, nodes, level);
					level++;
				}
			}
			catch (Exception ex)
			{
				// A bad link_self, for example a parse failure or an index out of range, lands
				// here and closes the form.
				ClientLogger.Error("Ошибка построения дерева операций", ex);

				MessageBox.Show("Ошибка построения дерева операций", "Ошибка", MessageBoxButtons.OK,
								MessageBoxIcon.Error);
				Close();
			}
		}
		#endregion

		#region Operrelation ...
		private bool IsBusy()
		{
			// Once the status bar is disposed, the form reports idle whatever the worker's state.
			if (statusBar == null || statusBar.IsDisposed)
				return false;

			return bwGetTree.IsBusy;
		}

		private void bwGetTree_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			// Runs on the worker thread; the result reaches the completion handler through
			// e.Result.
			e.Result = m_opTree.GetRelation();
		}

		private void bwGetTree_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			var result = e.Result as global::KSCommon.Services.ServerResult;
			// A true return means an error, so the form closes without building a tree.
			if (CommonUtils.ShowErrMsg(result, "Ошибка получения дерева операций. "))
			{
				Close();
				return; /// выход
			}

			// A successful result is assumed to be a ServerQueryResult whose D holds a DataSet.
			ShowOperTree(((DataSet)((global::KSCommon.Services.ServerQueryResult)result).D).Tables[0]);
		}
		#endregion

		#region Toolbar ...
		/// <summary>
		/// Search, journal and refresh stay enabled.
		/// </summary>
		private void InitToolbar()
		{
			utm.Tools["newListButton"].SharedProps.Enabled = false;
			utm.Tools["editButton"].SharedProps.Enabled = false;
			utm.Tools["deleteButton"].SharedProps.Enabled = false;
			utm.Tools["linkButton"].SharedProps.Enabled = false;
			utm.Tools["unlinkButton"].SharedProps.Enabled = false;
			utm.Tools["printButton"].SharedProps.Enabled = false;
			utm.Tools["unloadButton"].SharedProps.Enabled = false;
		}

		private void FormOperationTree_FormClosing(object sender, FormClosingEventArgs e)
		{
			SaveBounds();
			ClientLogger.Debug("Закрытие формы дерева операций");
		}

		/// <summary>
		/// settings[2] "1" starts from the active node, and settings[1] limits the search to it
		/// only in that case. searchData[2] "=" asks for a full match, settings[3] for case
		/// matching, and searchData[3] holds the text. Returns false without moving the selection.
		/// </summary>
		public bool Search(string[] settings, string[] searchData)
		{
			UltraTreeNode startNode = null;
			var SearchStart = settings[2] == "1";
			var SearchOnlyInStart = SearchStart && settings[1] == "1";
			var FullMatch = searchData[2] == "=";
			var MatchCase = settings[3] == "1";

			if (SearchStart && operTree.ActiveNode != null)
				startNode = operTree.ActiveNode;

			var foundNode = DocumentSettingsCommon.SearchInTree(operTree, startNode, searchData[3],
			                                                    SearchOnlyInStart, FullMatch,
								   			                    MatchCase);

			if (foundNode == null)
				return false;
			operTree.Focus();

			operTree.ActiveNode = foundNode;
			foundNode.Selected = true;
			foundNode.BringIntoView(true);

			return true;
		}

		private void SearchValue()
		{
			// Created once and kept, so the dialog reopens with the previous entries. Row 0 holds
			// the settings; row 1 describes the NAME column.
			if (m_searchParams == null)
			{
				m_searchParams = new List<string[]> { new[] { "", "", "", "", "0" } };
				m_searchParams.Add(new[] { "Название", "NAME", "", "" });
			}

			var findForm = new FormDocumentSettingsReferUtils(
				ReferFormMode.Search, m_searchParams, null);
			findForm.ShowDialog();

			// A search runs only if the dialog left "searchButton" in the first settings slot.
			if (m_searchParams[0][0] == "searchButton"
			    && !Search(m_searchParams[0], m_searchParams[1]))
			{
				MessageBox.Show("Данные не найдены", "Внимание", MessageBoxButtons.OK,
				                MessageBoxIcon.Information);
			}
		}

		private List<string[]> m_searchParams;

		private void utm_ToolClick(object sender, ToolClickEventArgs e)
		{
			switch (e.Tool.Key)
			{
				case "searchButton": /// поиск
					SearchValue();
					break;
				case "journalButton":
					if (operTree.ActiveNode == null)
					{
						MessageBox.Show("Выберите элемент дерева операций", "Внимание", MessageBoxButtons.OK,
						                MessageBoxIcon.Information);
						return;
					}

					var docKey = operTree.ActiveNode.Tag as string;
					if (docKey == null)
					{
						MessageBox.Show("Отсутствуют даные журнала", "Информация", MessageBoxButtons.OK,
						                MessageBoxIcon.Information);
						return;
					}

					var linkKeys = docKey.Split('@');
					switch (linkKeys[0].Trim().ToLower())
					{
						// A link of "null" or empty means the node has no journal.
						case "null":
						case "":
							return;
					}

					var journalForm = new FormOperationJournal(linkKeys[0], linkKeys[1]);
					journalForm.ShowDialog();
					break;
				case "refreshButton": /// обновить
					// Calling RunWorkerAsync while the worker is busy throws, so refresh is
					// ignored until the load finishes.
					if (bwGetTree.IsBusy)
						break;
					operTree.Nodes.Clear();
					FormOperationTree_Load(null, null);
					break;
			}
		}
		#endregion
	}
}
