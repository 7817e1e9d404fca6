/*
 * Loads the navigator tree as a DataTable, through ObjectManager, from the GetNavigatorTree
 * service or the navigator cache file, then turns it into UltraTree nodes. GetFromWebService or
 * LoadCached must fill the table before BuildTree is called; otherwise BuildTree only clears the
 * tree. Rows are joined by link and link_up, and rows whose parent is absent from the table become
 * roots.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Infragistics.Win.UltraWinTree;
using KSCommon.Services;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.Forms.Properties;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Service
{
    /// <summary>
    /// Дерево навигатора: процедура Navigator (GetNavigatorTree), кэш navigator.xml.
    /// Строки: link, link_up, name, code, parent ('1' — ветвь), orders.
    /// </summary>
    public class TreeManager : IManagableObject, IGetable
    {
        #region Константы

        /// <summary>
        /// Serves both as the cache file name (navigator.xml in the user cache folder) and as the
        /// DataTable name.
        /// </summary>
        private const string SaveId = "navigator";

        #endregion

        #region Поля

        private ServerResult m_loadResult;
        private DataTable m_tree;

        #endregion

        #region Создание

        private TreeManager()
        {
        }

        /// <summary>
        /// Менеджер дерева навигатора
        /// </summary>
        public static TreeManager GetTreeManager()
        {
            // Each call returns a new empty manager; no tree data is shared between instances.
            return new TreeManager();
        }

        #endregion

        #region ILoadResult

        public ServerResult LoadResult
        {
            get { return m_loadResult; }
            set { m_loadResult = value; }
        }

        #endregion

        #region IManagableObject

        public Type[] GetSerializeTypes()
        {
            return new[] { typeof(DataTable) };
        }

        public string GetSaveId()
        {
            return SaveId;
        }

        public object LoadCached(object data)
        {
            // Anything that is not a DataTable leaves m_tree null and returns null, which
            // ObjectManager records as a failed cache read.
            m_tree = data as DataTable;
            return m_tree;
        }

        #endregion

        #region IGetable

        public ServerResult GetFromWebService(KSSmartService service)
        {
            ClientLogger.Debug("Загрузка дерева навигатора с сервера");
            ServerQueryResult result = service.GetNavigatorTree(SmartClientSettings.ConnectionString);
            if (!result.S)
                return result;

            m_tree = Misc.UnPackData<DataTable>(result.D as byte[]);
            if (m_tree == null)
                return ServiceWrapper.GetResultObject(null, false, "Дерево навигатора не получено.", "Navigator не вернул данных");
            // A DataTable must have a name to be XML-serialized, and ObjectManager serializes this
            // table into the cache.
            m_tree.TableName = SaveId;
            return ServiceWrapper.GetResultObject(m_tree, true);
        }

        #endregion

        #region Построение дерева

        /// <summary>
        /// Построение дерева навигатора: Tag узла — TreeLeaf (код объекта), Key — link узла
        /// </summary>
        /// <param name="tree">Дерево навигатора</param>
        public void BuildTree(UltraTree tree)
        {
            // Existing nodes are always removed first, so a missing table leaves an empty tree.
            tree.Nodes.Clear();
            if (m_tree == null)
                return;

            // Sorting by orders and then name fixes the order of the roots, and also of the
            // children, because AddNode scans this same array.
            DataRow[] rows = m_tree.Select("", "orders, name");
            // If two rows share a link, the later one in sort order wins here, but the map is used
            // only to decide which parents exist.
            var links = new Dictionary<string, DataRow>();
            foreach (DataRow row in rows)
                links[Convert.ToString(row["link"])] = row;

            // Корни: узлы без родителя в выборке; потомки — по порядку orders внутри родителя
            int added = 0;
            foreach (DataRow row in rows)
            {
                string parentLink = Convert.ToString(row["link_up"]);
                // Example: rows A (no link_up), B (link_up A) and C (link_up X, not present) make
                // A and C roots, and B is placed under A.
                if (Misc.IsStringEmpty(parentLink) || !links.ContainsKey(parentLink))
                    added += AddNode(tree.Nodes, row, rows);
            }

            // Rows never reached from a root, such as rows whose parents form a loop, are not
            // added; only their count is logged. Example: 10 rows with 8 added logs 2.
            if (added < rows.Length)
                ClientLogger.Error(string.Format("В навигаторе {0} узлов не попали в дерево", rows.Length - added));
        }

        /// <summary>
        /// Recursively adds a row and all its descendants and returns how many nodes it created.
        /// Each level scans the whole array for children, so the work grows with the square of the
        /// row count.
        /// </summary>
        private static int AddNode(TreeNodesCollection parentNodes, DataRow row, DataRow[] rows)
        {
            string link = Convert.ToString(row["link"]);
            string isParent = Convert.ToString(row["parent"]);
            UltraTreeNode node = parentNodes.Add(link, Convert.ToString(row["name"]));
            node.Tag = new TreeLeaf(Convert.ToString(row["code"]), isParent);
            // Only '1' in parent marks a folder; any other value, including empty, shows the
            // document icon.
            node.Override.NodeAppearance.Image = isParent == "1" ? Resources.folder : Resources.doc;

            int added = 1;
            foreach (DataRow child in rows)
            {
                // The child != row test stops a row whose link_up equals its own link from being
                // added as its own child.
                if (Convert.ToString(child["link_up"]) == link && child != row)
                    added += AddNode(node.Nodes, child, rows);
            }
            return added;
        }

        #endregion
    }
}
