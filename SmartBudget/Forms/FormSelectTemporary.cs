/*
 * Shows the local cache folders as a checkbox tree. The user marks entries for deletion, export or
 * refresh from the server, then applies all marks at once, and can also import a previously
 * exported package. The tree is built from the shared base folder and the current user's cache
 * folder, and two pattern tables match folder and file names to set each node's label and the
 * states it may take. Marks live in the NodeData attached to each node's Tag; the exec tool
 * collects marked leaf nodes and hands them to background workers started through
 * Utils.StartToWork. Each worker has a completion handler that closes the shared modal progress
 * form, so the ShowDialog call that started the job returns only after the work ends. Import runs
 * as a chain: unpack to a temporary folder, compare the package description with the current
 * settings, copy into the cache, then rebuild the tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinTree;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Forms.Properties;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.Service;
using Resources = LanvoNo.SmartBudget.Forms.Properties.Resources;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Form hosting the cache tree. The two constructor flags are read only while the tree is
    /// built: one lists the contents of the local data folder, the other adds the configuration
    /// file node.
    /// </summary>
    public class FormSelectTemporary : BoundsStorableForm
    {
        /// <summary>
        /// Pattern entry used by BuildTree. ItemName is matched against a folder or file name,
        /// either exactly or as a prefix ending in '*'; for files it can also be a suffix starting
        /// with '*'. ItemAlias is the label shown instead of the name.
        /// </summary>
        internal sealed class TreeItemDescription
        {
            /// <summary>
            /// When true, the matched pattern prefix is cut from the name before it becomes the
            /// label suffix. When false, the whole name is used (for files, without anything after
            /// the first '.').
            /// </summary>
            public bool RemoveNoUniquePart;
            /// <summary>
            /// For folder patterns, false stops BuildTree from descending into the matched folder,
            /// so the folder appears as a single leaf that is marked and processed as a whole.
            /// </summary>
            public bool SearchSubDirs;
            /// <summary>
            /// Bit set read by contextMenu_Opening to decide which menu commands are offered for
            /// the node.
            /// </summary>
            public NodeState VisibleStates;

            /// <summary>
            /// Base constructor: no prefix removal and subfolders searched. The longer overloads
            /// chain here and then override these two values.
            /// </summary>
            public TreeItemDescription(string itemname, string itemalias, NodeState allowedstates,
                                       NodeState visiblestates)
            {
                ItemName = itemname;
                ItemAlias = itemalias;
                AllowedStates = allowedstates;
                VisibleStates = visiblestates;
                RemoveNoUniquePart = false;
                SearchSubDirs = true;
            }

            public TreeItemDescription(string itemname, string itemalias, NodeState allowedstates,
                                       NodeState visiblestates, bool subdirs)
                : this(itemname, itemalias, allowedstates, visiblestates)
            {
                SearchSubDirs = subdirs;
            }

            public TreeItemDescription(string itemname, string itemalias, NodeState allowedstates,
                                       NodeState visiblestates, bool subdirs, bool noUnique)
                : this(itemname, itemalias, allowedstates, visiblestates, subdirs)
            {
                RemoveNoUniquePart = noUnique;
            }

            /// <summary>
            /// Bit set handed to NodeData together with VisibleStates. Every entry in both pattern
            /// tables passes the same value for both.
            /// </summary>
            public NodeState AllowedStates { get; private set; }

            /// <summary>
            /// Display label. A trailing '*' is replaced by the name suffix, which is shown as the
            /// cached readable name in brackets when m_nameCache knows it.
            /// </summary>
            public string ItemAlias { get; private set; }

            public string ItemName { get; private set; }
        }

        /// <summary>
        /// Password used both when packing exported data and when unpacking an import, so both
        /// sides depend on the same value.
        /// </summary>
        private const string ZIP_PASSWORD = "<zip-password>";
        /// <summary>
        /// Written into the package root by CreateDescription and read back by AskLoadSettings;
        /// ROOT_NAME is its root element in both places.
        /// </summary>
        private const string DESCRIPTION_FILE_NAME = "description.xml";
        private const string ROOT_NAME = "description";
        /// <summary>
        /// Path of the package being written or read. It is set on the UI thread before a worker
        /// starts and then read by that worker; UnloadDataDoWork appends .smdz when the extension
        /// is missing.
        /// </summary>
        private string m_workingFile = "";
        /// <summary>
        /// Folder an imported package is unpacked into. UnpackDataDoWork, AskLoadSettings and
        /// LoadDataDoWork share it, and it is deleted after a load or when the user declines.
        /// </summary>
        private string m_tempPath = "";
        /// <summary>
        /// Modal progress form of the current background job. The matching completion handler
        /// closes it, which ends the ShowDialog call that started the job.
        /// </summary>
        private FormMessage m_messageForm;
        /// <summary>
        /// Set by UpdateCachedRunWorkerCompleted so UpdateItems can tell, after ShowDialog returns,
        /// that the update ran to its end.
        /// </summary>
        private bool m_updated = false;

        private readonly bool m_showLocalData = false;
        private readonly bool m_allowConfigDelete = false;

        /// <summary>
        /// Folder patterns checked in order by BuildTree; the first match wins and the search
        /// stops. A folder matching no entry keeps the default Delete-only states and shows its own
        /// name.
        /// </summary>
        private readonly TreeItemDescription[] m_dirDescr = new[]
                                                                {
                                                                    new TreeItemDescription("ACC_STATE", "Состояние ЛС",
                                                                                            NodeState.Base,
                                                                                            NodeState.Base, false, false),
                                                                    new TreeItemDescription("BO_EXEC", "Исполнение БО",
                                                                                            NodeState.Base,
                                                                                            NodeState.Base, false, false),
                                                                    new TreeItemDescription("DICTIONARIES",
                                                                                            "Справочники",
                                                                                            NodeState.Base,
                                                                                            NodeState.Base, true),
                                                                    new TreeItemDescription("DICTIONARY_*", "Справочник *",
                                                                                            NodeState.Base,
                                                                                            NodeState.Base, false, false),
                                                                    new TreeItemDescription("Doclists",
                                                                                            "Списки документов",
                                                                                            NodeState.Base,
                                                                                            NodeState.Base, true),
                                                                    new TreeItemDescription("PrimDoclists",
                                                                                            "Списки первичных документов",
                                                                                            NodeState.Base,
                                                                                            NodeState.Base, false),
                                                                    new TreeItemDescription("Layouts",
                                                                                            "Настройки колонок",
                                                                                            NodeState.Base, NodeState.Base,
                                                                                            true),
                                                                    new TreeItemDescription("DOCUMENTS_*", "Документ *",
                                                                                            NodeState.Base,
                                                                                            NodeState.Base, false, false),
                                                                    new TreeItemDescription("LOCALDOCS",
                                                                                            "Локальные документы",
                                                                                            NodeState.Base,
                                                                                            NodeState.Base, true),
                                                                    new TreeItemDescription("PROTOCOLS", "Протоколы",
                                                                                            NodeState.Delete,
                                                                                            NodeState.Delete, false),
                                                                    new TreeItemDescription("DBF", "Данные отчетов",
                                                                                            NodeState.Base,
                                                                                            NodeState.Base, false),
                                                                    new TreeItemDescription("Reps", "Схемы отчетов",
                                                                                            NodeState.Base,
                                                                                            NodeState.Base, false),
                                                                    new TreeItemDescription("Schemes", "Схемы документов",
                                                                                            NodeState.AllNotEdit,
                                                                                            NodeState.AllNotEdit, true),
                                                                    new TreeItemDescription("Toolbars",
                                                                                            "Панели инструментов",
                                                                                            NodeState.AllNotEdit,
                                                                                            NodeState.AllNotEdit, true),
                                                                    new TreeItemDescription("Toolbar_*",
                                                                                            "Панель инструментов *",
                                                                                            NodeState.AllNotEdit,
                                                                                            NodeState.AllNotEdit, false)
                                                                };

        /// <summary>
        /// File patterns checked in order by BuildTree. A name beginning with '*' matches by
        /// suffix, one ending with '*' by prefix, and any other exactly, all ignoring case. Unlike
        /// folders, a file that matches no entry is not added to the tree at all.
        /// </summary>
        private readonly TreeItemDescription[] m_fileDescr = new[]
                                                                 {
                                                                     new TreeItemDescription("*_local.xml",
                                                                                             "Локальный справочник *",
                                                                                             NodeState.Base, NodeState.Base
                                                                         ),
                                                                     new TreeItemDescription("*_list.xml",
                                                                                             "Список документов *",
                                                                                             NodeState.Base, NodeState.Base
                                                                         ),
                                                                     new TreeItemDescription("schema_*",
                                                                                             "Схема документа *",
                                                                                             NodeState.AllNotEdit,
                                                                                             NodeState.AllNotEdit),
                                                                     new TreeItemDescription("DOCUMENTS_*",
                                                                                             "Документ *",
                                                                                             NodeState.None |
                                                                                             NodeState.Delete |
                                                                                             NodeState.Unload |
                                                                                             NodeState.Edit, NodeState.None 
                                                                                             | NodeState.Delete | NodeState.Unload | NodeState.Edit, false, false),
                                                                     new TreeItemDescription("complexdata.xml",
                                                                                             "Параметры комплекса",
                                                                                             NodeState.AllNotEdit,
                                                                                             NodeState.AllNotEdit),
                                                                     new TreeItemDescription("dates.xml",
                                                                                             "Расчетный период",
                                                                                             NodeState.AllNotEdit,
                                                                                             NodeState.AllNotEdit),
                                                                     new TreeItemDescription("defaultPA.xml",
                                                                                             "Лицевой счет по умолчанию",
                                                                                             NodeState.AllNotEdit,
                                                                                             NodeState.AllNotEdit),
                                                                     new TreeItemDescription("navigator.xml", "Навигатор",
                                                                                             NodeState.Base,
                                                                                             NodeState.Base)
                                                                 };

        /// <summary>
        /// Maps object codes to readable names used in labels. FillNameCache fills it from the
        /// schema files, and the constructor seeds the navigator entry. StringDictionary keys
        /// ignore case.
        /// </summary>
        private readonly StringDictionary m_nameCache = new StringDictionary();

        /// <summary>
        /// Import options chosen in FormLoadCompare. The first merges local dictionary records
        /// instead of overwriting the file; the second overwrites existing cache files instead of
        /// keeping them.
        /// </summary>
        private bool m_mergeDictionaries = true;
        private bool m_replaceFiles = true;
        /// <summary>
        /// Re-entrancy guards for cacheTree_AfterCheck. m_dontCheck makes the handler ignore the
        /// parent uncheck it triggers itself. m_uncheckParent is switched off while an uncheck is
        /// pushed down to the children.
        /// </summary>
        private bool m_dontCheck;
        private bool m_uncheckParent = true;

        private IContainer components;
        private UltraTree cacheTree;
        private ContextMenuStrip contextMenu;
        private ToolStripMenuItem cancelFileItem;
        private ToolStripMenuItem cancelDirectoryItem;
        private ToolStripMenuItem deleteFileItem;
        private ToolStripMenuItem deleteDirectoryItem;
        private ToolStripMenuItem unloadFileItem;
        private ToolStripMenuItem unloadDirectoryItem;
        private SaveFileDialog saveFileDialog;
        private OpenFileDialog openFileDialog;
        private UltraToolbarsManager toolbarsManager;
        private UltraToolbarsDockArea _FormSelectTemporary_Toolbars_Dock_Area_Left;
        private UltraToolbarsDockArea _FormSelectTemporary_Toolbars_Dock_Area_Right;
        private UltraToolbarsDockArea _FormSelectTemporary_Toolbars_Dock_Area_Top;
        private UltraToolbarsDockArea _FormSelectTemporary_Toolbars_Dock_Area_Bottom;
        private ToolStripMenuItem openMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem refreshFileItem;
        private ToolStripMenuItem refreshDirectoryItem;

        /// <summary>
        /// Only stores the options. The tree is built later in the Load handler, so both values are
        /// fixed by the time the form is shown.
        /// </summary>
        public FormSelectTemporary(bool showLocalData, bool allowConfigDelete)
        {
            InitializeComponent();
            m_showLocalData = showLocalData;
            m_allowConfigDelete = allowConfigDelete;
            m_nameCache.Add("navigator", "Навигатор");
        }

        /// <summary>
        /// Builds the tree first, then enables the server-dependent commands only when
        /// SmartClientSettings.Authorized is true. The dictionary update button is created here
        /// rather than in InitializeComponent and appended to the first toolbar; its key must match
        /// the dictionaryupdate case in toolbarsManager_ToolClick.
        /// </summary>
        private void FormSelectTemporary_Load(object sender, EventArgs e)
        {
            InitCacheManager();
            toolbarsManager.Tools["loadData"].SharedProps.Enabled = SmartClientSettings.Authorized;
            toolbarsManager.Tools["markUnload"].SharedProps.Enabled = SmartClientSettings.Authorized;
            unloadFileItem.Enabled = SmartClientSettings.Authorized;
            unloadDirectoryItem.Enabled = SmartClientSettings.Authorized;
            openMenuItem.Image = AssemblyHandler.GetImage("edit");
            openMenuItem.Visible = false;
            openMenuItem.Enabled = SmartClientSettings.Authorized;
            toolbarsManager.Tools["refreshTool"].SharedProps.Enabled = SmartClientSettings.Authorized;
            var dictionaryTool = new ButtonTool("dictionaryUpdate");
            dictionaryTool.SharedProps.Caption = "Обновление справочников...";
            dictionaryTool.SharedProps.Enabled = SmartClientSettings.Authorized;
            toolbarsManager.Tools.Add(dictionaryTool);
            toolbarsManager.Toolbars[0].Tools.AddTool("dictionaryUpdate");
        }

        /// <summary>
        /// Fills the name cache before building the tree because BuildTree reads it for labels.
        /// Also called to rebuild after delete, update and import, after the caller has cleared the
        /// nodes.
        /// </summary>
        private void InitCacheManager() 
        {
            FillNameCache();
            BuildCacheTree();
        }

        private void FormSelectTemporary_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// Loads every file in the schemes folder as a DocumentSchema and records its code and
        /// name. Files that fail to load are skipped, and the first schema with a given code wins.
        /// An exception, such as a missing folder, is only logged; the cache stays partly filled
        /// and labels fall back to raw codes.
        /// </summary>
        private void FillNameCache()
        {
            try
            {
                var files = Directory.GetFiles(Mapper.SchemesPath);
                foreach (var path in files)
                {
                    var schema = new DocumentSchema("");
                    if (ObjectManager.LoadCached(schema, path) == null) continue;
                    if (!m_nameCache.ContainsKey(schema.ObjectCode))
                    {
                        m_nameCache.Add(schema.ObjectCode, schema.ObjectName);
                    }
                }
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка заполнения кэша имен", ex);
            }
        }

        /// <summary>
        /// Builds two roots. The shared root has an empty path and holds the print cache and local
        /// data when those folders exist, plus the configuration file when allowed. The user root
        /// covers Mapper.UserCachePath through BuildTree. BindChilds is called on each parent after
        /// its children are added. Any failure is logged and reported, and the nodes added so far
        /// remain.
        /// </summary>
        private void BuildCacheTree()
        {
            try
            {
                var treeNode = cacheTree.Nodes.Add("basic", "Общий кэш");
                var mainNode = new NodeData(treeNode, "", false, NodeState.Unload, NodeState.Base);
                treeNode.Tag = mainNode;
                EvalIcon(treeNode);
                // The print cache is added as one node without its contents, and it can only be
                // marked for deletion.
                string newrepPath = Mapper.BasePath + Path.DirectorySeparatorChar + "new_rep";
                if (Directory.Exists(newrepPath))
                {
                    var printNode = treeNode.Nodes.Add("new_rep", "Кэш печати");
                    printNode.Tag = new NodeData(printNode, newrepPath, false, NodeState.Delete, NodeState.Delete);
                    EvalIcon(printNode);
                }
                string localPath = Mapper.BasePath + Path.DirectorySeparatorChar + "local";
                if (Directory.Exists(localPath))
                {
                    var localNode = treeNode.Nodes.Add("local", "Локальные данные");
                    var data = new NodeData(localNode, localPath, false, NodeState.Unload, NodeState.Unload);
                    localNode.Tag = data;
                    // The local folder's contents are listed only when requested; otherwise the
                    // single node stands for the whole folder when it is marked.
                    if (m_showLocalData)
                    {
                        BuildTree(localNode, localPath, true);
                    }
                    data.BindChilds();
                    EvalIcon(localNode);
                }
                if (m_allowConfigDelete)
                {
                    // treeNode now points at the configuration node. It is reassigned to the user
                    // root below, so the order of these steps matters.
                    treeNode = treeNode.Nodes.Add("smart_config", "Конфигурация программы");
                    NodeState allowedStates = NodeState.Unload;
                    allowedStates |= NodeState.Delete;
                    // A file node that can be unloaded or deleted. This lets an export include the
                    // configuration, which LoadDataDoWork later restores from the package's Common
                    // part.
                    var configNode = new NodeData(treeNode, Mapper.BasePath + @"\smartbudget.config", true, allowedStates,
                                                  allowedStates);
                    treeNode.Tag = configNode;
                    EvalIcon(treeNode);
                }
                mainNode.BindChilds();
                treeNode = cacheTree.Nodes.Add("main", "Кэш текущего пользователя");
                var userNodeData = new NodeData(treeNode, "", false, NodeState.AllNotEdit, NodeState.AllNotEdit);
                treeNode.Tag = userNodeData;
                EvalIcon(treeNode);
                BuildTree(treeNode, Mapper.UserCachePath, true);
                userNodeData.BindChilds();
                // Only the user root is expanded; the shared root stays collapsed.
                treeNode.Expanded = true;
            }
            catch (Exception e)
            {
                ClientLogger.Error("Ошибка построения кэша", e);
                MessageBox.Show(string.Format("Ошибка построения кэша. \r\n{0}", e.Message), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Picks the node's left image from its state. Marked files and folders get the delete,
        /// unload or update image, and unmarked ones the plain image. An unmarked folder with a
        /// path gets folder_notempty only when it has neither child nodes nor files directly
        /// inside. The image replaces slot 0, or is added when the node has none, so repeated calls
        /// don't stack images.
        /// </summary>
        public static void EvalIcon(UltraTreeNode node)
        {
            var data = node.Tag as NodeData;
            if (data == null) return;
            if (data.IsFile)
            {
                object fileImage;
                switch (data.State)
                {
                    case NodeState.Delete:
                        fileImage = AssemblyHandler.GetImage("doc_del");
                        break;
                    case NodeState.Unload:
                        fileImage = Resources.doc_unload;
                        break;
                    case NodeState.Update:
                        fileImage = Resources.doc_update;
                        break;
                    default:
                        fileImage = Resources.doc;
                        break;
                }
                if (node.LeftImages.Count == 0)
                {
                    node.LeftImages.Add(fileImage);
                }
                else
                {
                    node.LeftImages[0] = fileImage;
                }
                return;
            }
            object dirImage;
            switch (data.State)
            {
                case NodeState.Delete:
                    dirImage = Resources.folder_del;
                    break;
                case NodeState.Unload:
                    dirImage = Resources.folder_unload;
                    break;
                case NodeState.Update:
                    dirImage = Resources.folder_update;
                    break;
                default:
                    if (Misc.IsStringEmpty(data.Path))
                    {
                        dirImage = Resources.folder;
                    }
                    else
                    {
                        // Reads the disk on every call, so a folder that no longer exists makes
                        // this throw.
                        var files = Directory.GetFiles(data.Path);
                        if (node.HasNodes || files.Length > 0)
                        {
                            dirImage = Resources.folder;
                        }
                        else
                        {
                            dirImage = Resources.folder_notempty;
                        }
                    }
                    break;
            }
            if (node.LeftImages.Count == 0)
            {
                node.LeftImages.Add(dirImage);
            }
            else
            {
                node.LeftImages[0] = dirImage;
            }
        }

        /// <summary>
        /// Adds one node per non-empty subfolder of path, then one node per file that matches
        /// m_fileDescr. Once any matched folder has SearchSubDirs false, showSubDirs stays false
        /// for it, and the folder is shown as one node with no children. BindChilds is called on a
        /// folder node only when its children were built.
        /// </summary>
        private void BuildTree(UltraTreeNode parent, string path, bool showSubDirs)
        {
            var dirs = Directory.GetDirectories(path);
            foreach (var sdir in dirs)
            {
                var subDirs = Directory.GetDirectories(sdir);
                var subFiles = Directory.GetFiles(sdir);
                // Empty folders are skipped. A folder that holds only empty subfolders is still
                // shown, but those subfolders are not.
                if (subDirs.Length == 0 && subFiles.Length == 0) continue;
                var dirname = Path.GetFileName(sdir);
                bool realShowSubDirs = showSubDirs;
                NodeState allowedStates = NodeState.Delete;
                NodeState visibleStates = NodeState.Delete;
                foreach (var itemDescr in m_dirDescr)
                {
                    bool conditionEquals;
                    if (itemDescr.ItemName.EndsWith("*"))
                    {
                        // Example: "DOCUMENTS_ORD" matches "DOCUMENTS_*". With RemoveNoUniquePart
                        // false the suffix is the whole name, so unless m_nameCache has
                        // DOCUMENTS_ORD the label is the alias text before '*' followed by
                        // DOCUMENTS_ORD.
                        conditionEquals = dirname.StartsWith(itemDescr.ItemName.TrimEnd('*'),
                                                             StringComparison.InvariantCultureIgnoreCase);
                    }
                    else
                    {
                        conditionEquals = dirname.Equals(itemDescr.ItemName,
                                                         StringComparison.InvariantCultureIgnoreCase);
                    }
                    if (conditionEquals)
                    {
                        // The && keeps the flag false once any level has turned it off.
                        realShowSubDirs = realShowSubDirs && itemDescr.SearchSubDirs;
                        allowedStates = itemDescr.AllowedStates;
                        visibleStates = itemDescr.VisibleStates;
                        if (itemDescr.ItemAlias.EndsWith("*"))
                        {
                            string nameSuf;
                            if (itemDescr.RemoveNoUniquePart)
                            {
                                // Cuts the pattern's prefix length: for a pattern "ABC_*" and a
                                // folder "ABC_X" the suffix becomes "X".
                                nameSuf = dirname.Substring(itemDescr.ItemName.TrimEnd('*').Length);
                            }
                            else
                            {
                                nameSuf = dirname;
                            }
                            if (m_nameCache.ContainsKey(nameSuf))
                            {
                                nameSuf = string.Format("[{0}]", m_nameCache[nameSuf]);
                            }
                            dirname = itemDescr.ItemAlias.TrimEnd('*') + nameSuf;
                        }
                        else
                        {
                            dirname = itemDescr.ItemAlias;
                        }
                        break;
                    }
                }
                // The node key is the full path; the text is the computed label.
                var dirnode = parent.Nodes.Add(sdir, dirname);
                var data = new NodeData(dirnode, sdir, false, allowedStates, visibleStates);
                dirnode.Tag = data;
                if (realShowSubDirs)
                {
                    BuildTree(dirnode, sdir, realShowSubDirs);
                    data.BindChilds();
                }
                EvalIcon(dirnode);
            }
            var files = Directory.GetFiles(path);
            foreach (var sfile in files)
            {
                var filename = Path.GetFileName(sfile);
                bool fileDescribed = false;
                NodeState allowedStates = NodeState.Delete;
                NodeState visibleStates = NodeState.Delete;
                foreach (var itemDescr in m_fileDescr)
                {
                    // Suffix pattern. Example: "PAY_list.xml" against "*_list.xml". Removing the
                    // 9-character "_list.xml" leaves "PAY", which becomes "[name]" when
                    // m_nameCache knows PAY.
                    if (itemDescr.ItemName.StartsWith("*") &&
                        filename.EndsWith(itemDescr.ItemName.TrimStart('*'), StringComparison.InvariantCultureIgnoreCase))
                    {
                        allowedStates = itemDescr.AllowedStates;
                        visibleStates = itemDescr.VisibleStates;
                        var nameSuf = filename.Substring(0, filename.Length - itemDescr.ItemName.TrimStart('*').Length).Split('.')[0];
                        if (m_nameCache.ContainsKey(nameSuf))
                        {
                            nameSuf = string.Format("[{0}]", m_nameCache[nameSuf]);
                        }
                        filename = itemDescr.ItemAlias.TrimEnd('*') + nameSuf;
                        fileDescribed = true;
                        break;
                    }
                    // Prefix pattern. Example: "DOCUMENTS_ORD#12.xml" against "DOCUMENTS_*" with
                    // RemoveNoUniquePart false. The part before the first '.' is
                    // "DOCUMENTS_ORD#12"; it splits at '#' into "DOCUMENTS_ORD" and id "12", so
                    // the label is the alias plus "DOCUMENTS_ORD [12]".
                    if (itemDescr.ItemName.EndsWith("*") &&
                        filename.StartsWith(itemDescr.ItemName.TrimEnd('*'), StringComparison.InvariantCultureIgnoreCase))
                    {
                        allowedStates = itemDescr.AllowedStates;
                        visibleStates = itemDescr.VisibleStates;
                        string nameSuf;
                        if (itemDescr.RemoveNoUniquePart)
                        {
                            nameSuf = filename.Substring(itemDescr.ItemName.TrimEnd('*').Length).Split('.')[0];
                        }
                        else
                        {
                            nameSuf = filename.Split('.')[0];
                        }
                        var id = "";
                        if (nameSuf.Contains("#"))
                        {
                            var customNameSuf = nameSuf.Split('#');
                            nameSuf = customNameSuf[0];
                            customNameSuf[0] = "";
                            // Joining from index 1 keeps only the parts after the first '#',
                            // separated by commas: "A#1#2" gives id "1,2".
                            id = String.Join(",", customNameSuf, 1, customNameSuf.Length - 1);
                        }
                        if (m_nameCache.ContainsKey(nameSuf))
                        {
                            nameSuf = string.Format("[{0}]", m_nameCache[nameSuf]);
                        }
                        if (!Misc.IsStringEmpty(id))
                        {
                            nameSuf = string.Format("{0} [{1}]", nameSuf, id);
                        }
                        filename = itemDescr.ItemAlias.TrimEnd('*') + nameSuf;
                        fileDescribed = true;
                        break;
                    }
                    // Exact-name entries such as dates.xml show only the alias.
                    if (filename.Equals(itemDescr.ItemName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        allowedStates = itemDescr.AllowedStates;
                        visibleStates = itemDescr.VisibleStates;
                        filename = itemDescr.ItemAlias;
                        fileDescribed = true;
                        break;
                    }
                }
                // Unmatched files are not shown, so they cannot be marked.
                if (!fileDescribed) continue;
                var fnode = parent.Nodes.Add(sfile, filename);
                fnode.Tag = new NodeData(fnode, sfile, true, allowedStates, visibleStates);
                EvalIcon(fnode);
            }
        }
        
        /// <summary>
        /// Total bytes of all files under path, recursing into subfolders. Throws if path doesn't
        /// exist, which LoadDataDoWork reports as a load error.
        /// </summary>
        private static long GetDirectorySize(string path)
        {
            long result = 0;
            foreach (var file in Directory.GetFiles(path))
            {
                result += new FileInfo(file).Length;
            }
            foreach (var dir in Directory.GetDirectories(path))
            {
                result += GetDirectorySize(dir);
            }
            return result;
        }

        /// <summary>
        /// Sets the mark on the node under the context menu. Does nothing when there is no active
        /// node, when the node has no NodeData, or when the state is already the requested one.
        /// </summary>
        private void AttemptSetNodeState(NodeState state)
        {
            if (cacheTree.ActiveNode == null) return;
            var data = cacheTree.ActiveNode.Tag as NodeData;
            if (data == null || data.State == state) return;
            data.State = state;
        }

        /// <summary>
        /// Handles both the file and the folder delete menu items.
        /// </summary>
        private void deleteItem_Click(object sender, EventArgs e)
        {
            AttemptSetNodeState(NodeState.Delete);
        }

        /// <summary>
        /// Handles both cancel items by clearing the mark back to None.
        /// </summary>
        private void unDeleteItem_Click(object sender, EventArgs e)
        {
            AttemptSetNodeState(NodeState.None);
        }

        /// <summary>
        /// Also wired to the folder unload item.
        /// </summary>
        private void unloadFileItem_Click(object sender, EventArgs e)
        {
            AttemptSetNodeState(NodeState.Unload);
        }

        /// <summary>
        /// Cancels the menu when no node with NodeData is active. Otherwise it shows only the items
        /// whose state bit is set in VisibleStates, split into file and folder variants. Unload and
        /// refresh also require authorization, and Cancel appears when either delete or unload is
        /// available. Edit appears only for local document files that allow it.
        /// </summary>
        private void contextMenu_Opening(object sender, CancelEventArgs e)
        {
            if (cacheTree.ActiveNode == null)
            {
                e.Cancel = true;
                return;
            }
            var data = cacheTree.ActiveNode.Tag as NodeData;
            if (data == null)
            {
                e.Cancel = true;
                return;
            }
            bool allowDelete = ((data.VisibleStates & NodeState.Delete) > 0);
            bool allowUnload = SmartClientSettings.Authorized &&
                               ((data.VisibleStates & NodeState.Unload) > 0);
            bool allowUpdate = ((data.VisibleStates & NodeState.Update) > 0);
            bool allowEdit = ((data.VisibleStates & NodeState.Edit) > 0);
            cancelFileItem.Visible = data.IsFile && ((allowDelete) ||
                                                     (allowUnload));
            deleteFileItem.Visible = data.IsFile && allowDelete;
            cancelDirectoryItem.Visible = !data.IsFile && ((allowDelete) ||
                                                           (allowUnload));
            deleteDirectoryItem.Visible = !data.IsFile && allowDelete;
            unloadFileItem.Visible = data.IsFile && allowUnload;
            unloadDirectoryItem.Visible = !data.IsFile && allowUnload;
            openMenuItem.Visible = IsLocalDocument(data) && allowEdit;
            refreshFileItem.Visible = SmartClientSettings.Authorized && data.IsFile && allowUpdate;
            refreshDirectoryItem.Visible = SmartClientSettings.Authorized && !data.IsFile && allowUpdate;
        }

        /// <summary>
        /// A right click activates and selects the node under the cursor before showing the menu,
        /// so the Opening handler and the menu commands act on that node. Clicks outside any node
        /// show nothing.
        /// </summary>
        private void cacheTree_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;
            var node = cacheTree.GetNodeFromPoint(e.Location);
            if (node != null)
            {
                cacheTree.ActiveNode = node;
                node.Selected = true;
                contextMenu.Show(cacheTree, e.X + 5, e.Y);
            }
        }

        /// <summary>
        /// Recursively collects the NodeData of leaf nodes whose state equals state. A node with
        /// children is never collected itself; only its descendants are checked.
        /// </summary>
        private static NodeData[] GetNodesData(TreeNodesCollection nodesColl, NodeState state)
        {
            var res = new List<NodeData>();
            foreach (var node in nodesColl)
            {
                if (node.HasNodes)
                {
                    res.AddRange(GetNodesData(node.Nodes, state));
                }
                else
                {
                    var data = node.Tag as NodeData;
                    if (data != null && data.State == state)
                    {
                        res.Add(data);
                    }
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Returns false when nothing is marked or the user declines. Otherwise it deletes in the
        /// background behind the modal progress form and returns true, which tells the exec tool to
        /// rebuild the tree.
        /// </summary>
        private bool DeleteItems()
        {
            var nodesToDelete = GetNodesData(cacheTree.Nodes, NodeState.Delete);
            if (nodesToDelete.Length == 0) return false;
            var choice = MessageBox.Show("Вы действительно хотите удалить все выделенные элементы?", "Внимание",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (choice != DialogResult.Yes) return false;
            m_messageForm = new FormMessage("Подождите", "Удаление из кэша");
            Utils.StartToWork(DeleteDataDoWork, DeleteDataCompleted, nodesToDelete);
            m_messageForm.ShowDialog();

            return true;
        }

        /// <summary>
        /// Runs on the worker thread. Files are deleted, and folders are deleted with their
        /// contents. A failure on one item is logged and the loop continues, so the remaining items
        /// are still removed; no result is set.
        /// </summary>
        private static void DeleteDataDoWork(object sender, DoWorkEventArgs args)
        {
            var data = args.Argument as NodeData[];
            if (data == null) return;
            foreach (var nodeData in data)
            {
                try
                {
                    if (nodeData.IsFile)
                    {
                        File.Delete(nodeData.Path);
                    }
                    else
                    {
                        Directory.Delete(nodeData.Path, true);
                    }
                }
                catch (Exception e)
                {
                    ClientLogger.Error(string.Format("Ошибка удаления из кэша {0}", e.Message));                    
                }
            }
        }

        /// <summary>
        /// Closing the progress form ends the ShowDialog call in DeleteItems.
        /// </summary>
        private void DeleteDataCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            m_messageForm.Close();            
        }

        /// <summary>
        /// Recursively copies srcDir into destDir, creating folders as needed; subfolders are
        /// copied before files. With skipExisting, files already at the destination are kept;
        /// otherwise they are overwritten. A missing source does nothing.
        /// </summary>
        public static void CopyDirectory(string srcDir, string destDir, bool skipExisting)
        {
            if (!Directory.Exists(srcDir)) return;
            // Trailing separators are removed so the joined paths below get exactly one separator.
            destDir = destDir.TrimEnd(Path.DirectorySeparatorChar);
            if (!Directory.Exists(destDir))
            {
                Directory.CreateDirectory(destDir);
            }
            var dirs = Directory.GetDirectories(srcDir);
            foreach (var path in dirs)
            {
                CopyDirectory(path, string.Format("{0}{1}{2}",destDir, Path.DirectorySeparatorChar, Path.GetFileName(path)),
                              skipExisting);
            }
            var files = Directory.GetFiles(srcDir);
            foreach (var path in files)
            {
                var destPath = string.Format("{0}{1}{2}",destDir, Path.DirectorySeparatorChar, Path.GetFileName(path));
                if (skipExisting && File.Exists(destPath)) continue;
                File.Copy(path, destPath, true);
            }
        }

        /// <summary>
        /// Imports local dictionary files. When the target folder is missing, the whole source is
        /// copied. Otherwise only top-level files are handled: a file is overwritten when merging
        /// is off or the target has no such file, and merged record by record otherwise.
        /// </summary>
        private void CopyLocalDictionaries(string srcDir, string destDir)
        {
            if (!Directory.Exists(srcDir)) return;
            if (!Directory.Exists(destDir))
            {
                CopyDirectory(srcDir, destDir, false);
                return;
            }
            // Trim('\\') strips backslashes from both ends before the path is joined with a single
            // backslash.
            destDir = destDir.Trim('\\');
            var files = Directory.GetFiles(srcDir);
            foreach (var path in files)
            {
                var destPath = string.Format("{0}\\{1}", destDir, Path.GetFileName(path));
                if (!m_mergeDictionaries || !File.Exists(destPath))
                {
                    File.Copy(path, destPath, true);
                    continue;
                }
                var dictSource = LocalDictionary.LoadLocalDictionary(path);
                var dictDest = LocalDictionary.LoadLocalDictionary(destPath);
                int count = 0;
                // Records that HasRecord does not find in the destination are appended. The file
                // is saved only when at least one record was added, so an identical dictionary is
                // left untouched.
                foreach (LocalDictionaryRecord rec in dictSource.Records)
                {
                    if (!dictDest.Records.HasRecord(rec))
                    {
                        dictDest.Records.Add(rec);
                        count++;
                    }
                }
                if (count>0)
                {
                    dictDest.Save();
                }
            }
        }

        /// <summary>
        /// Writes description.xml into the package root: a root element with one child per setting,
        /// each holding its value in a data attribute. AskLoadSettings reads these five element
        /// names back ignoring case, so the names here and there must stay in step.
        /// </summary>
        private static void CreateDescription(string tempFolderPath)
        {
            string bksVersion = CommonUtils.GetBksVersion();
            string[][] data = new[]
                                  {
                                      new[] {"sqlserver", SmartClientSettings.SqlServer},
                                      new[] {"database", SmartClientSettings.DataBase},
                                      new[] {"appserver", SmartClientSettings.AppServer},
                                      new[] {"smartVersion", Application.ProductVersion},
                                      new[] {"bksVersion", bksVersion}
                                  };
            var xmlDoc = new XmlDocument();
            var rootElement = xmlDoc.CreateElement(ROOT_NAME);
            xmlDoc.AppendChild(rootElement);
            foreach (var parameters in data)
            {
                var element = xmlDoc.CreateElement(parameters[0]);
                var xmlAttr = xmlDoc.CreateAttribute("data");
                xmlAttr.Value = parameters[1];
                element.Attributes.Append(xmlAttr);
                rootElement.AppendChild(element);
            }
            xmlDoc.Save(string.Format("{0}{1}{2}", tempFolderPath, Path.DirectorySeparatorChar, DESCRIPTION_FILE_NAME));
        }

        /// <summary>
        /// Returns false only when nothing is marked for export. Otherwise it suggests a file name
        /// built from the database name and today's date. It returns true whether the user saved,
        /// cancelled or got an error message, and the exec tool then clears the marks.
        /// </summary>
        private bool UnloadItems()
        {
            try
            {
                var nodesToUnload = GetNodesData(cacheTree.Nodes, NodeState.Unload);
                if (nodesToUnload.Length == 0) return false;

                saveFileDialog.FileName = string.Format("smart_[{0}]_[{1}]", SmartClientSettings.DataBase,
                                                        DateTime.Now.ToString("dd_MM_yyyy"));
                // A cancelled dialog still returns true.
                if (saveFileDialog.ShowDialog() != DialogResult.OK) return true;
                m_workingFile = saveFileDialog.FileName;
                m_messageForm = new FormMessage("Подождите", "Выгрузка данных в файл");
                Utils.StartToWork(UnloadDataDoWork, UnloadDataCompleted, nodesToUnload);
                m_messageForm.ShowDialog();
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("Ошибка выгрузки файлов. \r\n{0}", e.Message), "Ошибка",
                                MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return true;
            }
        }

        /// <summary>
        /// Stages the marked items under Temporary\Unload in the user cache. Paths inside
        /// Mapper.UserCachePath go to User, the rest to Common, each relative to its root. It then
        /// writes the description and zips the staging folder with ZIP_PASSWORD. Result is an empty
        /// string on success and an error message otherwise, which UnloadDataCompleted shows.
        /// </summary>
        private void UnloadDataDoWork(object sender, DoWorkEventArgs args)
        {
            var nodeDatas = args.Argument as NodeData[];
            if (nodeDatas == null || nodeDatas.Length == 0)
            {
                args.Result = "Нет файлов для выгрузки";
                return;
            }
            try
            {
                if (!m_workingFile.EndsWith(".smdz", StringComparison.InvariantCultureIgnoreCase))
                {
                    m_workingFile += ".smdz";
                }
                var zipRoot = string.Format(@"{0}{1}Temporary{1}Unload", Mapper.UserCachePath,
                                            Path.DirectorySeparatorChar);
                if (!Directory.Exists(zipRoot))
                {
                    Directory.CreateDirectory(zipRoot);
                }
                var zipRootCommon = string.Format("{0}{1}Common", zipRoot, Path.DirectorySeparatorChar);
                if (!Directory.Exists(zipRootCommon))
                {
                    Directory.CreateDirectory(zipRootCommon);
                }
                var zipRootCurrent = string.Format("{0}{1}User", zipRoot, Path.DirectorySeparatorChar);
                if (!Directory.Exists(zipRootCurrent))
                {
                    Directory.CreateDirectory(zipRootCurrent);
                }
                var curUserCacheStr = Mapper.UserCachePath;
                var basePathStr = Mapper.BasePath;
                foreach (var nodeData in nodeDatas)
                {
                    // The Substring keeps the part after the cache root, so an item at
                    // <cache>\Schemes lands under User\Schemes. LoadDataDoWork copies User back
                    // into the same cache root.
                    if (nodeData.Path.StartsWith(curUserCacheStr))
                    {
                        var dest = nodeData.Path.Substring(curUserCacheStr.Length);
                        dest = string.Format("{0}{1}{2}", zipRootCurrent, 
                                             Path.DirectorySeparatorChar, dest);
                        var destDir = Path.GetDirectoryName(dest);
                        if (!Directory.Exists(destDir))
                        {
                            Directory.CreateDirectory(destDir);
                        }
                        if (Directory.Exists(nodeData.Path))
                        {
                            CopyDirectory(nodeData.Path, dest, false);
                        }
                        else
                        {
                            File.Copy(nodeData.Path, dest, true);
                        }
                    }
                    else
                    {
                        // Other paths are cut by the length of Mapper.BasePath and placed under
                        // Common. LoadDataDoWork looks there for DICTIONARIES and
                        // smartbudget.config.
                        var dest = nodeData.Path.Substring(basePathStr.Length);
                        dest = string.Format("{0}{1}{2}", zipRootCommon, 
                                             Path.DirectorySeparatorChar, dest);
                        var destDir = Path.GetDirectoryName(dest);
                        if (!Directory.Exists(destDir))
                        {
                            Directory.CreateDirectory(destDir);
                        }
                        if (Directory.Exists(nodeData.Path))
                        {
                            CopyDirectory(nodeData.Path, destDir, false);
                        }
                        else
                        {
                            File.Copy(nodeData.Path, dest, true);
                        }
                    }
                }
                CreateDescription(zipRoot);
                // The staging folder is removed only after a successful zip; after a failure it
                // stays on disk.
                if (ZipHelper.ZipDirectory(zipRoot, m_workingFile, ZIP_PASSWORD))
                {
                    Directory.Delete(zipRoot, true);
                    args.Result = "";
                }
                else
                {
                    args.Result = "Ошибка упаковки файлов";
                }
            }
            catch (Exception e)
            {
                ClientLogger.Error("Ошибка упаковки файлов", e);
                args.Result = string.Format("Ошибка упаковки выгружаемых файлов.\r\n{0}", e.Message);
            }
        }

        /// <summary>
        /// Closes the progress form, which ends ShowDialog in UnloadItems, then shows any error
        /// text the worker returned.
        /// </summary>
        private void UnloadDataCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            m_messageForm.Close();
            var errStr = args.Result as string;
            if (!Misc.IsStringEmpty(errStr))
            {
                MessageBox.Show(errStr, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Turns each item marked for update into server objects via CreateUpdatingObjects and
        /// reloads them in the background. Returns false when nothing is marked, when no marked
        /// path maps to an object, or when an exception is logged. Otherwise it returns m_updated,
        /// which the completion handler sets before closing the progress form, so it is true once
        /// ShowDialog returns even if some objects failed.
        /// </summary>
        private bool UpdateItems()
        {
            try
            {
                var nodesToUpdate = GetNodesData(cacheTree.Nodes, NodeState.Update);
                if (nodesToUpdate.Length == 0) return false;
                var updateObjs = new List<IManagableObject>();
                foreach (var nodeData in nodesToUpdate)
                {
                    var objs = CreateUpdatingObjects(nodeData.Path);
                    if (objs != null)
                    {
                        updateObjs.AddRange(objs);
                    }
                }
                if (updateObjs.Count == 0) return false;
                m_updated = false;
                m_messageForm = new FormMessage("Подождите", "Обновление объектов...");
                Utils.StartToWork(UpdateCachedDoWork, UpdateCachedRunWorkerCompleted, updateObjs.ToArray());
                m_messageForm.ShowDialog();
                return m_updated;
            }
            catch (Exception e)
            {
                ClientLogger.Error("Ошибка обновления элементов кэша. ", e);
            }
            return false;
        }

        /// <summary>
        /// Maps a cache path to the objects whose reload refreshes it, using the file or folder
        /// name without extension; unknown names give null and are skipped by the caller. The
        /// schema_ and toolbar_ prefixes are compared case-sensitively, the fixed names ignoring
        /// case. A schema path yields one DocumentSchema with the code after the 7-character
        /// prefix: "schema_ORD.xml" gives "ORD".
        /// </summary>
        private static IManagableObject[] CreateUpdatingObjects(string path)
        {
            if (Misc.IsStringEmpty(path)) return null;
            string fName = Path.GetFileNameWithoutExtension(path.TrimEnd(Path.DirectorySeparatorChar));
            if (fName.StartsWith("schema_"))
            {
                string code = fName.Substring(7);
                var schema = new DocumentSchema(code);
                return new IManagableObject[] {schema};
            }
            // Each file in a toolbar folder whose name contains '#' yields one manager. The
            // 13-character "toolbar_edit_" or 8-character "toolbar_" prefix is cut and the rest
            // split at '#': "toolbar_edit_PAY#3" gives code "PAY", edit true and "3" as the last
            // argument. The navigator code uses the overload that also takes the main menu key.
            if (fName.StartsWith("toolbar_"))
            {
                if (!Directory.Exists(path)) return null;
                var files = Directory.GetFiles(path);
                var list = new List<IManagableObject>();
                foreach (string file in files)
                {
                    string code = Path.GetFileNameWithoutExtension(file);
                    if (!code.Contains("#")) continue;
                    bool edit = code.StartsWith("toolbar_edit_");
                    if (edit)
                    {
                        code = code.Substring(13);
                    }
                    else
                    {
                        code = code.Substring(8);
                    }
                    var parts = code.Split('#');
                    code = parts[0];
                    ToolBarManager tbm;
                    if (code.Equals("navigator", StringComparison.InvariantCultureIgnoreCase))
                    {
                        tbm = ToolBarManager.PrepareToolBarManager("MAIN_MENU_WEB", code, edit, parts[1]);
                    }
                    else
                    {
                        tbm = ToolBarManager.PrepareToolBarManager(code, edit, parts[1]);
                    }
                    list.Add(tbm);
                }
                return list.ToArray();
            }
            if (fName.Equals("complexdata", StringComparison.InvariantCultureIgnoreCase))
            {
                return new IManagableObject[] {new ComplexData()};
            }
            if (fName.Equals("dates", StringComparison.InvariantCultureIgnoreCase))
            {
                return new IManagableObject[] {DateManager.GetDateManager()};
            }
            if (fName.Equals("defaultPA", StringComparison.InvariantCultureIgnoreCase))
            {
                return new IManagableObject[] {new PersonalAccount()};
            }
            return null;
        }

        /// <summary>
        /// Forces a download from the server for one object. Returns true when a manager exists and
        /// Load returns a non-null result.
        /// </summary>
        private static bool UpdateCachedFromServer(ILoadResult obj)
        {
            var manager = ObjectManager.PrepareManager(obj);
            if (manager == null) return false;
            manager.ForceDownload = true;
            return (manager.Load() != null);
        }

        /// <summary>
        /// Reloads each object on the worker thread. Because the call comes before &amp;&amp;,
        /// every object is attempted even after a failure, while the result stays false once any
        /// has failed. An exception stops the loop and yields false.
        /// </summary>
        private static void UpdateCachedDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                var updated = (IManagableObject[]) e.Argument;
                bool result = true;
                foreach (var obj in updated)
                {
                    result = UpdateCachedFromServer(obj) && result;
                }
                e.Result = result;
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка обновления объектов кэша", ex);
                e.Result = false;
            }
        }

        /// <summary>
        /// Sets m_updated before closing the form so UpdateItems reads it after ShowDialog returns.
        /// e.Result is unboxed as bool, which both worker paths supply.
        /// </summary>
        private void UpdateCachedRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_updated = true;
            m_messageForm.Close();
            if (!(bool) e.Result)
            {
                MessageBox.Show("Ошибка обновления объектов кэша", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Reads the unpacked description and lists each setting whose package value differs,
        /// ignoring case, from the current one as [caption, package value, current value]. Elements
        /// absent from the file compare as empty strings. FormLoadCompare shows the list, and only
        /// a Yes answer stores its replace and merge options and returns true. A missing root
        /// element throws ArgumentException, and a child without a data attribute also throws.
        /// </summary>
        private bool AskLoadSettings(string tempPath)
        {
            var xmlDoc = new XmlDocument();
            // A null XmlResolver keeps the loader from resolving external resources referenced in
            // the package's XML.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(string.Format("{0}{1}{2}", tempPath, Path.DirectorySeparatorChar, DESCRIPTION_FILE_NAME));
            var rootNodes = xmlDoc.GetElementsByTagName(ROOT_NAME);
            if (rootNodes.Count == 0)
            {
                ClientLogger.Error("В XML описании не найден корневой элемент");
                throw new ArgumentException("Неверная структура пакета");
            }
            var rootNode = rootNodes[0];
            string curDb = "", curSql = "", curApp = "", curSmartVersion = "", curBksVersion = "";
            foreach (XmlNode node in rootNode.ChildNodes)
            {
                if (node.Name.Equals("sqlserver", StringComparison.InvariantCultureIgnoreCase))
                {
                    curSql = node.Attributes["data"].Value;
                }
                else if (node.Name.Equals("database", StringComparison.InvariantCultureIgnoreCase))
                {
                    curDb = node.Attributes["data"].Value;
                }
                else if (node.Name.Equals("appserver", StringComparison.InvariantCultureIgnoreCase))
                {
                    curApp = node.Attributes["data"].Value;
                }
                else if (node.Name.Equals("smartversion", StringComparison.InvariantCultureIgnoreCase))
                {
                    curSmartVersion = node.Attributes["data"].Value;
                }
                else if (node.Name.Equals("bksversion", StringComparison.InvariantCultureIgnoreCase))
                {
                    curBksVersion = node.Attributes["data"].Value;
                }
            }
            string bksVersion = CommonUtils.GetBksVersion();
            var list = new List<string[]>();
            if (!SmartClientSettings.SqlServer.Equals(curSql, StringComparison.InvariantCultureIgnoreCase))
            {
                list.Add(new[] { "Сервер базы данных", curSql, SmartClientSettings.SqlServer });
            }
            if (!SmartClientSettings.DataBase.Equals(curDb, StringComparison.InvariantCultureIgnoreCase))
            {
                list.Add(new[] { "База данных", curDb, SmartClientSettings.DataBase });
            }
            if (!SmartClientSettings.AppServer.Equals(curApp, StringComparison.InvariantCultureIgnoreCase))
            {
                list.Add(new[] { "Сервер приложений", curApp, SmartClientSettings.AppServer });
            }
            if (!Application.ProductVersion.Equals(curSmartVersion, StringComparison.InvariantCultureIgnoreCase))
            {
                list.Add(new[] { "Версия SmartБюджет", curSmartVersion, Application.ProductVersion });
            }
            if (!bksVersion.Equals(curBksVersion, StringComparison.InvariantCultureIgnoreCase))
            {
                list.Add(new[] { "Версия ФинКомплекс", curBksVersion, bksVersion });
            }
            var dialog = new FormLoadCompare(list.ToArray());
            if (dialog.ShowDialog() == DialogResult.Yes)
            {
                m_replaceFiles = dialog.ReplaceFiles;
                m_mergeDictionaries = dialog.MergeDictionaries;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts the import chain. After a file is chosen, unpacking runs in the background and
        /// UnpackDataCompleted continues with the comparison and copying. The argument 1 only
        /// serves as a non-null marker that the worker echoes back on success.
        /// </summary>
        private void LoadData()
        {
            if (openFileDialog.ShowDialog() != DialogResult.OK) return;
            try
            {
                m_workingFile = openFileDialog.FileName;
                m_tempPath = string.Format("{0}{1}Temporary{1}Load",Mapper.UserCachePath, Path.DirectorySeparatorChar);
                m_messageForm = new FormMessage("Подождите", "Распаковка данных");
                Utils.StartToWork(UnpackDataDoWork, UnpackDataCompleted, 1);
                m_messageForm.ShowDialog();
            }
            catch (Exception e)
            {
                ClientLogger.Error("Ошибка загрузки файлов ", e);
                MessageBox.Show(string.Format("Ошибка загрузки файлов. \r\n{0}",e.Message), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Unzips into m_tempPath with the shared password. On success Result is the non-null
        /// argument. A failed unzip or an exception leaves it null, which the completion handler
        /// treats as an error.
        /// </summary>
        private void UnpackDataDoWork(object sender, DoWorkEventArgs args)
        {
            try
            {
                if (!ZipHelper.UnZipToDirectory(openFileDialog.FileName, m_tempPath, ZIP_PASSWORD))
                {
                    ClientLogger.Error("Ошибка распаковки файлов");                    
                    args.Result = null;
                    return;
                }
                args.Result = args.Argument;
            }
            catch (Exception e)
            {
                ClientLogger.Error("Ошибка распаковки", e);                
            }
        }

        /// <summary>
        /// Checks the unpack result, asks the user through AskLoadSettings, and on consent starts
        /// LoadDataDoWork behind a new progress form. A declined import deletes the unpacked
        /// folder. The unpack form is closed and cleared first so the next job gets its own form.
        /// </summary>
        private void UnpackDataCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            m_messageForm.Hide();
            m_messageForm.Close();
            m_messageForm = null;
            if (args.Result == null)
            {
                MessageBox.Show("Ошибка распаковки файлов.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            if (!AskLoadSettings(m_tempPath))
            {
                Directory.Delete(m_tempPath, true);
                return;
            }
            m_messageForm = new FormMessage("Подождите", "Загрузка файлов");
            Utils.StartToWork(LoadDataDoWork, LoadDataCompleted, args.Result);
            m_messageForm.ShowDialog();
        }

        /// <summary>
        /// Copies the unpacked data into place. Common\DICTIONARIES is merged into the local
        /// dictionaries. Common\smartbudget.config is copied over the program's config only when
        /// replacing is on or no config exists. User is copied into the user cache, keeping
        /// existing files unless replacing is on. Both Common and User must exist, otherwise
        /// GetDirectorySize throws. An error sets Result to its message; success leaves Result
        /// null.
        /// </summary>
        private void LoadDataDoWork(object sender, DoWorkEventArgs args)
        {
            try
            {
                string srcCommon = string.Format(@"{0}\Common", m_tempPath);
                string srcCurrent = string.Format(@"{0}\User", m_tempPath);
                long commonSize = GetDirectorySize(srcCommon);
                long currentSize = GetDirectorySize(srcCurrent);
                // A package with no file bytes in either part is discarded without copying
                // anything.
                if (commonSize + currentSize == 0)
                {
                    Directory.Delete(m_tempPath, true);
                    return;
                }
                if (commonSize > 0)
                {
                    string dictDir = string.Format(@"{0}\DICTIONARIES", srcCommon);
                    if (Directory.Exists(dictDir))
                    {
                        CopyLocalDictionaries(dictDir, string.Format(@"{0}\local\DICTIONARIES", Mapper.BasePath));
                    }
                    string configSrc = string.Format(@"{0}\smartbudget.config", srcCommon);
                    if(File.Exists(configSrc) && (m_replaceFiles || !File.Exists(string.Format(@"{0}\smartbudget.config", Mapper.BasePath))))
                    {
                        File.Copy(configSrc, string.Format(@"{0}\smartbudget.config", Mapper.BasePath), m_replaceFiles);
                    }
                }
                if (currentSize > 0)
                {
                    CopyDirectory(srcCurrent, Mapper.UserCachePath, !m_replaceFiles);
                }
                // Deleted only after all copying succeeded; after an error the unpacked folder
                // stays in place.
                Directory.Delete(m_tempPath, true);
            }
            catch (Exception e)
            {
                ClientLogger.Error("Ошибка загрузки кэша. ", e);
                args.Result = e.Message;
            }
        }

        /// <summary>
        /// A non-null Result is an error message. On success the tree is rebuilt from disk and a
        /// restart is recommended.
        /// </summary>
        private void LoadDataCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            m_messageForm.Hide();
            m_messageForm.Close();
            if (args.Result != null)
            {
                MessageBox.Show(string.Format("Ошибка загрузки файлов. \r\n{0}",args.Result as string), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            cacheTree.Nodes.Clear();
            InitCacheManager();
            MessageBox.Show("Для корректной работы программы с новыми данными,\r\nнастоятельно рекомендуется перезапустить SmartБюджет",
                "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Sets the node's state to None, first recursing into its children when resetChilds is
        /// true. The cast throws for a node without NodeData; the clear-all case catches that.
        /// </summary>
        private static void ResetLeafState(UltraTreeNode node, bool resetChilds)
        {
            if (node.HasNodes  && resetChilds)
            {
                foreach (var childnode in node.Nodes)
                {
                    ResetLeafState(childnode, resetChilds);
                }
            }
            ((NodeData) node.Tag).State = NodeState.None;
        }

        /// <summary>
        /// Returns the top-most checked nodes. A checked node is taken without looking at its
        /// children, and an unchecked one is searched further, so each checked subtree appears
        /// once, through its root.
        /// </summary>
        private static UltraTreeNode[] GetCheckedNodes(TreeNodesCollection nodes)
        {
            var list = new List<UltraTreeNode>();
            foreach (var node in nodes)
            {
                if (node.CheckedState == CheckState.Checked)
                {
                    list.Add(node);
                }
                else
                {
                    list.AddRange(GetCheckedNodes(node.Nodes));
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Copies the tree's current selection into an array, used as the fallback when nothing is
        /// checked.
        /// </summary>
        private UltraTreeNode[] GetSelectedNodes()
        {
            var list = new List<UltraTreeNode>();
            foreach (UltraTreeNode node in cacheTree.SelectedNodes.All)
            {
                list.Add(node);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Checking sets only the given level and relies on cacheTree_AfterCheck to push the check
        /// down to children. Unchecking also recurses explicitly through all levels.
        /// </summary>
        private static void SetNodesState(TreeNodesCollection nodes, bool state)
        {
            foreach (var node in nodes)
            {
                node.CheckedState = state ? CheckState.Checked : CheckState.Unchecked;
                if (!state && node.HasNodes)
                {
                    SetNodesState(node.Nodes, state);
                }
            }
        }

        /// <summary>
        /// Tool keys are compared in lower case, so designer keys such as "markDelete" match
        /// "markdelete". The mark commands apply to the checked nodes, or to the selection when
        /// nothing is checked. Clear-all resets whole subtrees for checked nodes but only the
        /// selected nodes themselves.
        /// </summary>
        private void toolbarsManager_ToolClick(object sender, ToolClickEventArgs e)
        {
            switch (e.Tool.Key.ToLower())
            {
                case "closetool":
                    Close();
                    break;
                case "selectall":
                    SetNodesState(cacheTree.Nodes, true);
                    break;
                case "deselectall":
                    SetNodesState(cacheTree.Nodes, false);
                    break;
                case "clearall":
                {
                    try
                    {
                        bool resetChilds = true;
                        var checkedNodes = GetCheckedNodes(cacheTree.Nodes);
                        if (checkedNodes == null || checkedNodes.Length == 0)
                        {
                            checkedNodes = GetSelectedNodes();
                            resetChilds = false;
                        }
                        foreach (var node in checkedNodes)
                        {
                            ResetLeafState(node, resetChilds);
                        }
                    }
                    catch (Exception ex)
                    {
                        ClientLogger.Error("Ошибка сброса состояния.", ex);
                        MessageBox.Show(string.Format("Ошибка сброса. \r\n{0}", ex.Message),
                                        "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                    break;
                }
                case "markdelete":
                {
                    try
                    {
                        var checkedNodes = GetCheckedNodes(cacheTree.Nodes);
                        if (checkedNodes == null || checkedNodes.Length == 0)
                        {
                            checkedNodes = GetSelectedNodes();
                        }
                        foreach (var node in checkedNodes)
                        {
                            ((NodeData) node.Tag).State = NodeState.Delete;
                        }
                    }
                    catch (Exception ex)
                    {
                        ClientLogger.Error("Ошибка отметки для удаления.", ex);
                        MessageBox.Show(string.Format("Ошибка отметки для удаления. \r\n{0}", ex.Message),
                                        "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                    break;
                }
                case "markunload":
                {
                    try
                    {
                        var checkedNodes = GetCheckedNodes(cacheTree.Nodes);
                        if (checkedNodes == null || checkedNodes.Length == 0)
                        {
                            checkedNodes = GetSelectedNodes();
                        }
                        foreach (var node in checkedNodes)
                        {
                            ((NodeData)node.Tag).State = NodeState.Unload;
                        }
                    }
                    catch (Exception ex)
                    {
                        ClientLogger.Error("Ошибка отметки для выгрузки.", ex);
                        MessageBox.Show(string.Format("Ошибка отметки для выгрузки. \r\n{0}", ex.Message),
                                        "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                    break;
                }
                case "refreshtool":
                {
                    try
                    {
                        var checkedNodes = GetCheckedNodes(cacheTree.Nodes);
                        if (checkedNodes == null || checkedNodes.Length == 0)
                        {
                            checkedNodes = GetSelectedNodes();
                        }
                        foreach (var node in checkedNodes)
                        {
                            ((NodeData)node.Tag).State = NodeState.Update;
                        }
                    }
                    catch (Exception ex)
                    {
                        ClientLogger.Error("Ошибка отметки для выгрузки.", ex);
                        MessageBox.Show(string.Format("Ошибка отметки для выгрузки. \r\n{0}", ex.Message),
                                        "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                    break;
                }
                case "loaddata":
                    LoadData();
                    break;
                case "dictionaryupdate":
                    new FormDictionaryUpdateNew().ShowDialog(this);
                    break;
                // Applies all marks in a fixed order: delete first, then update and export when
                // authorized. Each step shows its own modal progress form and returns after that
                // form closes. A delete or update rebuilds the tree from disk; an export on its
                // own only clears the marks.
                case "exectool":
                {
                    bool executedDelete = DeleteItems();
                    bool executedUpdate = false;
                    bool executedUnload = false;
                    if (SmartClientSettings.Authorized)
                    {
                        executedUpdate = UpdateItems();
                        executedUnload = UnloadItems();
                    }
                    if (executedDelete || executedUpdate)
                    {
                        cacheTree.Nodes.Clear();
                        InitCacheManager();
                    }
                    else if (executedUnload)
                    {
                        foreach (var node in cacheTree.Nodes)
                        {
                            ResetLeafState(node, true);
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// KeyPreview is set in InitializeComponent, so Escape closes the form even while the tree
        /// has focus.
        /// </summary>
        private void FormSelectTemporary_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// Pushes a node's check state to its children, and when a node is unchecked, also unchecks
        /// its parent. Example: unchecking A, which sits under P and has children C1 and C2.
        /// m_uncheckParent is turned off so C1 and C2 don't uncheck A again, then it is restored. P
        /// is then unchecked with m_dontCheck set, so P's handler returns at once and P's other
        /// children and P's own parent stay as they were.
        /// </summary>
        private void cacheTree_AfterCheck(object sender, NodeEventArgs e)
        {
            if (m_dontCheck) return;
            bool skipUncheckParent = false;
            if (m_uncheckParent && e.TreeNode.CheckedState == CheckState.Unchecked)
            {
                m_uncheckParent = false;
                skipUncheckParent = true;
            }
            foreach (var node in e.TreeNode.Nodes)
            {
                node.CheckedState = e.TreeNode.CheckedState;
            }
            if (skipUncheckParent)
            {
                m_uncheckParent = true;
            }
            if (e.TreeNode.CheckedState == CheckState.Unchecked && m_uncheckParent && e.TreeNode.Parent != null)
            {
                m_dontCheck = true;
                e.TreeNode.Parent.CheckedState = CheckState.Unchecked;
                m_dontCheck = false;
            }
        }

        /// <summary>
        /// A local document is a file whose name without extension starts with DOCUMENTS_, ignoring
        /// case, and contains '#', for example "DOCUMENTS_ORD#12".
        /// </summary>
        private static bool IsLocalDocument(NodeData data)
        {
            if (data == null) return false;
            string name = Path.GetFileNameWithoutExtension(data.Path);
            if (!data.IsFile || !name.StartsWith("DOCUMENTS_", StringComparison.InvariantCultureIgnoreCase) || !name.Contains("#")) return false;
            return true;
        }

        /// <summary>
        /// A left double click opens a local document for editing when authorized; OpenEdit does
        /// the remaining checks.
        /// </summary>
        private void cacheTree_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || !SmartClientSettings.Authorized) return;
            var node = cacheTree.GetNodeFromPoint(e.Location);
            if (node == null) return;
            OpenEdit(node.Tag as NodeData);
        }

        /// <summary>
        /// Requires the Edit bit in VisibleStates. The name is split at '#' and the first two parts
        /// passed on, so "DOCUMENTS_ORD#12" gives "DOCUMENTS_ORD" and "12".
        /// </summary>
        private static void OpenEdit(NodeData data)
        {
            if (!IsLocalDocument(data) || (data.VisibleStates & NodeState.Edit) == 0) return;
            string name = Path.GetFileNameWithoutExtension(data.Path);
            var parts = name.Split('#');
            FormDocument.ShowDocument(parts[0], parts[1]);
        }

        /// <summary>
        /// Same path as the double click, for the context menu item.
        /// </summary>
        private void openMenuItem_Click(object sender, EventArgs e)
        {
            if (cacheTree.ActiveNode == null) return;
            OpenEdit(cacheTree.ActiveNode.Tag as NodeData);
        }

        /// <summary>
        /// The refresh items only mark the node; the reload happens when the exec tool runs.
        /// </summary>
        private void refreshFileItem_Click(object sender, EventArgs e)
        {
            AttemptSetNodeState(NodeState.Update);
        }

        private void refreshDirectoryItem_Click(object sender, EventArgs e)
        {
            AttemptSetNodeState(NodeState.Update);
        }

        /// <summary>
        /// Disposes the components created with the components container, such as the context menu
        /// and the toolbar manager.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls and wires all events. The tree uses checkbox nodes, which
        /// GetCheckedNodes and cacheTree_AfterCheck depend on. Tool keys here must match the
        /// lower-case cases in toolbarsManager_ToolClick, and "loadData" sits inside the exec
        /// popup. KeyPreview lets the form see Escape first.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            Infragistics.Win.UltraWinTree.Override treeOverride = new Infragistics.Win.UltraWinTree.Override();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSelectTemporary));
            Infragistics.Win.UltraWinToolbars.UltraToolbar ultraToolbar1 = new Infragistics.Win.UltraWinToolbars.UltraToolbar("UltraToolbar1");
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuToolExec = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("execTool");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonToolSelectAll = new Infragistics.Win.UltraWinToolbars.ButtonTool("selectAll");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonToolDeselectAll = new Infragistics.Win.UltraWinToolbars.ButtonTool("deselectAll");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonToolClearAll = new Infragistics.Win.UltraWinToolbars.ButtonTool("clearAll");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonToolMarkDelete = new Infragistics.Win.UltraWinToolbars.ButtonTool("markDelete");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonToolMarkUnload = new Infragistics.Win.UltraWinToolbars.ButtonTool("markUnload");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonToolRefresh = new Infragistics.Win.UltraWinToolbars.ButtonTool("refreshTool");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonToolCloseForm = new Infragistics.Win.UltraWinToolbars.ButtonTool("closeTool");
            Infragistics.Win.Appearance appearance11 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool4 = new Infragistics.Win.UltraWinToolbars.ButtonTool("deselectAll");
            Infragistics.Win.Appearance appearance13 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool5 = new Infragistics.Win.UltraWinToolbars.ButtonTool("markDelete");
            Infragistics.Win.Appearance appearance14 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool6 = new Infragistics.Win.UltraWinToolbars.ButtonTool("markUnload");
            Infragistics.Win.Appearance appearance15 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool7 = new Infragistics.Win.UltraWinToolbars.ButtonTool("closeTool");
            Infragistics.Win.Appearance appearance19 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool11 = new Infragistics.Win.UltraWinToolbars.ButtonTool("clearAll");
            Infragistics.Win.Appearance appearance24 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool1 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("execTool");
            Infragistics.Win.Appearance appearance16 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance18 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool9 = new Infragistics.Win.UltraWinToolbars.ButtonTool("loadData");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool10 = new Infragistics.Win.UltraWinToolbars.ButtonTool("loadData");
            Infragistics.Win.Appearance appearance34 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("selectAll");
            Infragistics.Win.Appearance appearance40 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("refreshTool");
            Infragistics.Win.Appearance appearance42 = new Infragistics.Win.Appearance();
            cacheTree = new Infragistics.Win.UltraWinTree.UltraTree();
            contextMenu = new System.Windows.Forms.ContextMenuStrip(components);
            openMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            cancelFileItem = new System.Windows.Forms.ToolStripMenuItem();
            cancelDirectoryItem = new System.Windows.Forms.ToolStripMenuItem();
            deleteFileItem = new System.Windows.Forms.ToolStripMenuItem();
            deleteDirectoryItem = new System.Windows.Forms.ToolStripMenuItem();
            unloadFileItem = new System.Windows.Forms.ToolStripMenuItem();
            unloadDirectoryItem = new System.Windows.Forms.ToolStripMenuItem();
            refreshFileItem = new System.Windows.Forms.ToolStripMenuItem();
            refreshDirectoryItem = new System.Windows.Forms.ToolStripMenuItem();
            saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            openFileDialog = new System.Windows.Forms.OpenFileDialog();
            toolbarsManager = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(components);
            _FormSelectTemporary_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            _FormSelectTemporary_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            _FormSelectTemporary_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            _FormSelectTemporary_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            ((System.ComponentModel.ISupportInitialize)(cacheTree)).BeginInit();
            contextMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(toolbarsManager)).BeginInit();
            SuspendLayout();
            // 
            // cacheTree
            // 
            cacheTree.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            cacheTree.ImageTransparentColor = System.Drawing.Color.Transparent;
            cacheTree.Location = new System.Drawing.Point(12, 29);
            cacheTree.Name = "cacheTree";
            cacheTree.NodeConnectorColor = System.Drawing.SystemColors.ControlDark;
            treeOverride.AllowCopy = Infragistics.Win.DefaultableBoolean.False;
            treeOverride.AllowCut = Infragistics.Win.DefaultableBoolean.False;
            treeOverride.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
            treeOverride.AllowPaste = Infragistics.Win.DefaultableBoolean.False;
            treeOverride.NodeStyle = Infragistics.Win.UltraWinTree.NodeStyle.CheckBox;
            cacheTree.Override = treeOverride;
            cacheTree.ScrollBounds = Infragistics.Win.UltraWinTree.ScrollBounds.ScrollToFill;
            cacheTree.Size = new System.Drawing.Size(520, 256);
            cacheTree.TabIndex = 0;
            cacheTree.MouseClick += new System.Windows.Forms.MouseEventHandler(cacheTree_MouseClick);
            cacheTree.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(cacheTree_MouseDoubleClick);
            cacheTree.AfterCheck += new Infragistics.Win.UltraWinTree.AfterNodeChangedEventHandler(cacheTree_AfterCheck);
            // 
            // contextMenu
            // 
            contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
                openMenuItem,
                toolStripSeparator1,
                cancelFileItem,
                cancelDirectoryItem,
                deleteFileItem,
                deleteDirectoryItem,
                unloadFileItem,
                unloadDirectoryItem,
                refreshFileItem,
                refreshDirectoryItem
            });
            contextMenu.Name = "contextMenu";
            contextMenu.Size = new System.Drawing.Size(165, 208);
            contextMenu.Opening += new System.ComponentModel.CancelEventHandler(contextMenu_Opening);
            // 
            // openMenuItem
            // 
            openMenuItem.Name = "openMenuItem";
            openMenuItem.Size = new System.Drawing.Size(164, 22);
            openMenuItem.Text = "Редактировать";
            openMenuItem.Click += new System.EventHandler(openMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(161, 6);
            // 
            // cancelFileItem
            // 
            cancelFileItem.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.doc;
            cancelFileItem.Name = "cancelFileItem";
            cancelFileItem.Size = new System.Drawing.Size(164, 22);
            cancelFileItem.Text = "Отменить";
            cancelFileItem.Click += new System.EventHandler(unDeleteItem_Click);
            // 
            // cancelDirectoryItem
            // 
            cancelDirectoryItem.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.folder;
            cancelDirectoryItem.Name = "cancelDirectoryItem";
            cancelDirectoryItem.Size = new System.Drawing.Size(164, 22);
            cancelDirectoryItem.Text = "Отменить";
            cancelDirectoryItem.Click += new System.EventHandler(unDeleteItem_Click);
            // 
            // deleteFileItem
            // 
            deleteFileItem.Image = ((System.Drawing.Image)(resources.GetObject("deleteFileItem.Image")));
            deleteFileItem.Name = "deleteFileItem";
            deleteFileItem.Size = new System.Drawing.Size(164, 22);
            deleteFileItem.Text = "Удалить";
            deleteFileItem.Click += new System.EventHandler(deleteItem_Click);
            // 
            // deleteDirectoryItem
            // 
            deleteDirectoryItem.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.folder_del;
            deleteDirectoryItem.Name = "deleteDirectoryItem";
            deleteDirectoryItem.Size = new System.Drawing.Size(164, 22);
            deleteDirectoryItem.Text = "Удалить";
            deleteDirectoryItem.Click += new System.EventHandler(deleteItem_Click);
            // 
            // unloadFileItem
            // 
            unloadFileItem.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.doc_unload;
            unloadFileItem.Name = "unloadFileItem";
            unloadFileItem.Size = new System.Drawing.Size(164, 22);
            unloadFileItem.Text = "Выгрузить";
            unloadFileItem.Click += new System.EventHandler(unloadFileItem_Click);
            // 
            // unloadDirectoryItem
            // 
            unloadDirectoryItem.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.folder_unload;
            unloadDirectoryItem.Name = "unloadDirectoryItem";
            unloadDirectoryItem.Size = new System.Drawing.Size(164, 22);
            unloadDirectoryItem.Text = "Выгрузить";
            unloadDirectoryItem.Click += new System.EventHandler(unloadFileItem_Click);
            // 
            // refreshFileItem
            // 
            refreshFileItem.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.doc_update;
            refreshFileItem.Name = "refreshFileItem";
            refreshFileItem.Size = new System.Drawing.Size(164, 22);
            refreshFileItem.Text = "Обновить";
            refreshFileItem.Click += new System.EventHandler(refreshFileItem_Click);
            // 
            // refreshDirectoryItem
            // 
            refreshDirectoryItem.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.folder_update;
            refreshDirectoryItem.Name = "refreshDirectoryItem";
            refreshDirectoryItem.Size = new System.Drawing.Size(164, 22);
            refreshDirectoryItem.Text = "Обновить";
            refreshDirectoryItem.Click += new System.EventHandler(refreshDirectoryItem_Click);
            // 
            // saveFileDialog
            // 
            saveFileDialog.Filter = "Пакет файлов SmartБюджет (*.smdz)|*.smdz";
            // 
            // openFileDialog
            // 
            openFileDialog.Filter = "Пакет файлов SmartБюджет (*.smdz)|*.smdz";
            // 
            // toolbarsManager
            // 
            toolbarsManager.DesignerFlags = 1;
            toolbarsManager.DockWithinContainer = this;
            toolbarsManager.LockToolbars = true;
            toolbarsManager.ShowFullMenusDelay = 500;
            ultraToolbar1.DockedColumn = 0;
            ultraToolbar1.DockedRow = 0;
            ultraToolbar1.FloatingLocation = new System.Drawing.Point(50, 162);
            ultraToolbar1.FloatingSize = new System.Drawing.Size(100, 88);
            ultraToolbar1.Text = "UltraToolbar1";
            popupMenuToolExec.InstanceProps.IsFirstInGroup = true;
            buttonToolSelectAll.InstanceProps.IsFirstInGroup = true;
            buttonToolClearAll.InstanceProps.IsFirstInGroup = true;
            buttonToolCloseForm.InstanceProps.IsFirstInGroup = true;
            ultraToolbar1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[]
            {
                popupMenuToolExec,
                buttonToolSelectAll,
                buttonToolDeselectAll,
                buttonToolClearAll,
                buttonToolMarkDelete,
                buttonToolMarkUnload,
                buttonToolRefresh,
                buttonToolCloseForm
            });
            toolbarsManager.Toolbars.AddRange(new Infragistics.Win.UltraWinToolbars.UltraToolbar[]
            {
                ultraToolbar1
            });
            toolbarsManager.ToolbarSettings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
            toolbarsManager.ToolbarSettings.AllowDockBottom = Infragistics.Win.DefaultableBoolean.False;
            toolbarsManager.ToolbarSettings.AllowDockLeft = Infragistics.Win.DefaultableBoolean.False;
            toolbarsManager.ToolbarSettings.AllowDockRight = Infragistics.Win.DefaultableBoolean.False;
            toolbarsManager.ToolbarSettings.AllowDockTop = Infragistics.Win.DefaultableBoolean.False;
            toolbarsManager.ToolbarSettings.AllowFloating = Infragistics.Win.DefaultableBoolean.False;
            toolbarsManager.ToolbarSettings.AllowHiding = Infragistics.Win.DefaultableBoolean.False;
            appearance11.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.unmark;
            buttonTool4.SharedProps.AppearancesSmall.Appearance = appearance11;
            buttonTool4.SharedProps.Caption = "Снять выделение";
            appearance13.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.folder_del;
            buttonTool5.SharedProps.AppearancesSmall.Appearance = appearance13;
            buttonTool5.SharedProps.Caption = "Отметить для удаления";
            appearance14.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.folder_unload;
            buttonTool6.SharedProps.AppearancesSmall.Appearance = appearance14;
            buttonTool6.SharedProps.Caption = "Отметить для выгрузки";
            appearance15.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.exit;
            buttonTool7.SharedProps.AppearancesSmall.Appearance = appearance15;
            buttonTool7.SharedProps.Caption = "Закрыть";
            appearance19.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.folder;
            buttonTool11.SharedProps.AppearancesSmall.Appearance = appearance19;
            buttonTool11.SharedProps.Caption = "Сбросить состояние";
            popupMenuTool1.DropDownArrowStyle = Infragistics.Win.UltraWinToolbars.DropDownArrowStyle.None;
            appearance16.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.eod;
            popupMenuTool1.Settings.Appearance = appearance16;
            popupMenuTool1.Settings.ToolDisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.ImageOnlyOnToolbars;
            appearance18.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.eod;
            popupMenuTool1.SharedProps.AppearancesSmall.Appearance = appearance18;
            popupMenuTool1.SharedProps.Caption = "Выполнить";
            popupMenuTool1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[]
            {
                buttonTool9
            });
            appearance34.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.folder_open;
            buttonTool10.SharedProps.AppearancesSmall.Appearance = appearance34;
            buttonTool10.SharedProps.Caption = "Загрузить...";
            appearance40.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.galka;
            buttonTool1.SharedProps.AppearancesSmall.Appearance = appearance40;
            buttonTool1.SharedProps.Caption = "Выделить все";
            buttonTool1.SharedProps.DisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.ImageOnlyOnToolbars;
            appearance42.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.folder_update;
            buttonTool2.SharedProps.AppearancesSmall.Appearance = appearance42;
            buttonTool2.SharedProps.Caption = "Отметить для обновления";
            toolbarsManager.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[]
            {
                buttonTool4,
                buttonTool5,
                buttonTool6,
                buttonTool7,
                buttonTool11,
                popupMenuTool1,
                buttonTool10,
                buttonTool1,
                buttonTool2
            });
            toolbarsManager.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(toolbarsManager_ToolClick);
            // 
            // _FormSelectTemporary_Toolbars_Dock_Area_Right
            // 
            _FormSelectTemporary_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            _FormSelectTemporary_Toolbars_Dock_Area_Right.BackColor = System.Drawing.SystemColors.Control;
            _FormSelectTemporary_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
            _FormSelectTemporary_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
            _FormSelectTemporary_Toolbars_Dock_Area_Right.Location = new System.Drawing.Point(544, 23);
            _FormSelectTemporary_Toolbars_Dock_Area_Right.Name = "_FormSelectTemporary_Toolbars_Dock_Area_Right";
            _FormSelectTemporary_Toolbars_Dock_Area_Right.Size = new System.Drawing.Size(0, 270);
            _FormSelectTemporary_Toolbars_Dock_Area_Right.ToolbarsManager = toolbarsManager;
            // 
            // _FormSelectTemporary_Toolbars_Dock_Area_Left
            // 
            _FormSelectTemporary_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            _FormSelectTemporary_Toolbars_Dock_Area_Left.BackColor = System.Drawing.SystemColors.Control;
            _FormSelectTemporary_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
            _FormSelectTemporary_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
            _FormSelectTemporary_Toolbars_Dock_Area_Left.Location = new System.Drawing.Point(0, 23);
            _FormSelectTemporary_Toolbars_Dock_Area_Left.Name = "_FormSelectTemporary_Toolbars_Dock_Area_Left";
            _FormSelectTemporary_Toolbars_Dock_Area_Left.Size = new System.Drawing.Size(0, 270);
            _FormSelectTemporary_Toolbars_Dock_Area_Left.ToolbarsManager = toolbarsManager;
            // 
            // _FormSelectTemporary_Toolbars_Dock_Area_Bottom
            // 
            _FormSelectTemporary_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            _FormSelectTemporary_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.SystemColors.Control;
            _FormSelectTemporary_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            _FormSelectTemporary_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
            _FormSelectTemporary_Toolbars_Dock_Area_Bottom.Location = new System.Drawing.Point(0, 293);
            _FormSelectTemporary_Toolbars_Dock_Area_Bottom.Name = "_FormSelectTemporary_Toolbars_Dock_Area_Bottom";
            _FormSelectTemporary_Toolbars_Dock_Area_Bottom.Size = new System.Drawing.Size(544, 0);
            _FormSelectTemporary_Toolbars_Dock_Area_Bottom.ToolbarsManager = toolbarsManager;
            // 
            // _FormSelectTemporary_Toolbars_Dock_Area_Top
            // 
            _FormSelectTemporary_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            _FormSelectTemporary_Toolbars_Dock_Area_Top.BackColor = System.Drawing.SystemColors.Control;
            _FormSelectTemporary_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
            _FormSelectTemporary_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
            _FormSelectTemporary_Toolbars_Dock_Area_Top.Location = new System.Drawing.Point(0, 0);
            _FormSelectTemporary_Toolbars_Dock_Area_Top.Name = "_FormSelectTemporary_Toolbars_Dock_Area_Top";
            _FormSelectTemporary_Toolbars_Dock_Area_Top.Size = new System.Drawing.Size(544, 23);
            _FormSelectTemporary_Toolbars_Dock_Area_Top.ToolbarsManager = toolbarsManager;
            // 
            // FormSelectTemporary
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(544, 293);
            Controls.Add(cacheTree);
            Controls.Add(_FormSelectTemporary_Toolbars_Dock_Area_Left);
            Controls.Add(_FormSelectTemporary_Toolbars_Dock_Area_Right);
            Controls.Add(_FormSelectTemporary_Toolbars_Dock_Area_Top);
            Controls.Add(_FormSelectTemporary_Toolbars_Dock_Area_Bottom);
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            KeyPreview = true;
            MinimumSize = new System.Drawing.Size(540, 300);
            Name = "FormSelectTemporary";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Менеджер кэша";
            Load += new System.EventHandler(FormSelectTemporary_Load);
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(FormSelectTemporary_FormClosing);
            KeyDown += new System.Windows.Forms.KeyEventHandler(FormSelectTemporary_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(cacheTree)).EndInit();
            contextMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(toolbarsManager)).EndInit();
            ResumeLayout(false);
        }
    }
}
