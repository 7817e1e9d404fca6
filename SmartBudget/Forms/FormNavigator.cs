/*
 * Works as the navigator MDI child: on load it starts a daily backup of the local data folder on a
 * worker, then loads the toolbar asynchronously, and when that finishes or is skipped it loads the
 * navigator tree. Double-click or Enter on a tree leaf sends its object type to a settings,
 * report, export or document-list form. Toolbar clicks read a plugin call string from the tool's
 * Tag and execute the matching plugin. A 45-second timer sends one keep-alive ping at a time, with
 * m_pingProcessing shared between tick and completion. Closing the form asks for confirmation once
 * and then ends the application.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Infragistics.Win.UltraWinStatusBar;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinTree;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.KSDial;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.Plugins;
using LanvoNo.SmartBudget.Forms.Properties;
using LanvoNo.SmartBudget.Service;
using Infragistics.Shared;
using Infragistics.Win;
using LanvoNo.SmartBudget.Interfaces;
using KSCommon.Services;
using Resources = LanvoNo.SmartBudget.Forms.Properties.Resources;

namespace LanvoNo.SmartBudget.Forms
{
    public partial class FormNavigator : BaseMDIChildForm
    {
        /// <summary>
        /// Set in FormNavigator_Load before any load starts. GetTreeAsync passes it to
        /// ObjectManager.PrepareManager, and buildTree_Completed checks it for errors and builds
        /// the tree from it.
        /// </summary>
        private TreeManager m_treeManager;
        /// <summary>
        /// Set once the user confirms exit. Application.Exit raises FormClosing on this form again,
        /// and this flag lets that second pass close the form without another prompt.
        /// </summary>
        private bool m_exitAsked;
        /// <summary>
        /// True from SendAsync until PingCompleted. Ping refuses a second SendAsync while one is
        /// still pending, so ticks that arrive in between are skipped.
        /// </summary>
        private bool m_pingProcessing;
        /// <summary>
        /// Its ShowProgress value also serves as a "load in progress" flag that UpdateFromServer
        /// checks.
        /// </summary>
        private readonly KSCommon.StatusBarManager m_statusmanager;
        /// <summary>
        /// One Ping instance is reused on every tick. Its completion handler is attached once in
        /// the constructor, so it is not subscribed again on each send.
        /// </summary>
        private readonly Ping m_pingAlive = new Ping();

        /// <summary>
        /// Настройка навигатора.
        /// </summary>
        public FormNavigator()
        {
            // The status bar is created here, so this call must come before the StatusBarManager
            // is built from it.
            InitializeComponent();

            m_statusmanager = new StatusBarManager(statusBar, null);
            LoadBounds();

            m_pingAlive.PingCompleted += PingCompleted;
        }

        /// <summary>
        /// Подтверждение закрытия окна навигатора, закрытие приложения.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormNavigator_FormClosing(object sender, FormClosingEventArgs e)
        {
            // This is the second pass, raised by Application.Exit after the user confirmed. Let
            // the close proceed without saving or asking again.
            if (m_exitAsked)
                return;

            // Saved before the prompt, so this also happens when the user answers No.
            SaveBounds();

            if (!m_exitAsked && MessageBox.Show("Завершить сеанс?", "Выход", MessageBoxButtons.YesNo,
                                                MessageBoxIcon.Question) == DialogResult.No)
            {
                // Cancelling keeps the application open. m_exitAsked stays false, so the next
                // close attempt asks again.
                e.Cancel = true;
                return;
            }
            m_exitAsked = true;
            
            // Closing the navigator ends the whole application, unless the close was already
            // started by Application.Exit.
            if (e.CloseReason != CloseReason.ApplicationExitCall)
                Application.Exit();
        }

        /// <summary>
        /// Runs on a worker through Utils.StartToWork and makes at most one backup per calendar
        /// day. The name is built from year, month and day without zero padding, so month 3, day 7
        /// gives a name ending in _3_7_.zip.
        /// </summary>
        private static void BackupBackground(object sender, DoWorkEventArgs e)
        {
            try
            {
                string backupFile = string.Format("loc_{0}_{1}_{2}_.zip", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                string backupPath = string.Format(@"{0}\__backups\{1}", Mapper.BasePath, backupFile);

                // An existing file means today's backup is already done.
                if (File.Exists(backupPath))
                    return;

                string tempBackupPath = string.Format(@"{0}\Temporary\Backup", Mapper.BasePath);
                string localBackupPath = string.Format(@"{0}\local", Mapper.BasePath);

                // The local folder is copied into Temporary\Backup first, and that copy, not the
                // live folder, is zipped.
                FormSelectTemporary.CopyDirectory(localBackupPath, tempBackupPath, false);

                if (!Directory.Exists(Path.GetDirectoryName(backupPath)))
                    Directory.CreateDirectory(Path.GetDirectoryName(backupPath));

                // A false result is only logged. Exceptions from any step land in the catch below,
                // so a failed backup never reaches the user.
                if (!ZipHelper.ZipDirectory(tempBackupPath, backupPath, ""))
                    ClientLogger.Error(string.Format("Ошибка архивации бэкапа {0}", backupPath));
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка создания бэкапа", ex);
            }
        }

        /// <summary>
        /// Empty completion callback, handed to StartToWork along with the work method.
        /// </summary>
        private static void BackupComplete(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Загрузка формы навигатора.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormNavigator_Load(Object sender, EventArgs e)
        {
            ClientLogger.Debug("Загрузка формы навигатора.");

            // The backup runs at the same time as the toolbar and tree loading that follow.
            Utils.StartToWork(BackupBackground, BackupComplete, null);

            // Must come before GetToolbarAsync, because every toolbar path ends in GetTreeAsync,
            // which uses m_treeManager.
            PrepareTreeManager();
            GetToolbarAsync();

            // The ping timer starts only after the loads are queued.
            pingTimer.Enabled = true;
        }

        private void PrepareTreeManager()
        {
            m_treeManager = TreeManager.GetTreeManager();
        }

        private void GetToolbarAsync()
        {
            var toolbarManager = ToolBarManager.PrepareToolBarManager("MAIN_MENU_WEB", "navigator", false, "");
            var manager = ObjectManager.PrepareManager(toolbarManager);

            // A null manager is logged as a user cancel. The tree is still requested so the
            // navigator does not stay empty.
            if (manager == null)
            {
                ClientLogger.Debug("Получение тулбара отменено пользователем");
                GetTreeAsync(false);
                return;
            }

            m_statusmanager.ShowProgress = true;
            m_statusmanager.StartProgress(Resources.ProgressNavigatorToolbar, false);

            // The handler is attached before LoadAsync so the completion is not missed.
            manager.Loaded += buildToolBar_Completed;
            manager.LoadAsync();
        }

        private void GetTreeAsync(bool forceServer)
        {
            // A null manager means nothing is loaded and no progress is shown.
            var manager = ObjectManager.PrepareManager(m_treeManager);
            
            if (manager == null)
                return;

            m_statusmanager.ShowProgress = true;
            m_statusmanager.StartProgress(Resources.ProgressNavigatorTree, false);

            manager.Loaded += buildTree_Completed;
            // True only when called from UpdateFromServer; the initial load passes false.
            manager.ForceDownload = forceServer;
            manager.LoadAsync();
        }

        /// <summary>
        /// Нажатие на элемент навигатора: формируется необходимый в элементе плагин.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UtNavigator_DoubleClick(Object sender, EventArgs e)
        {
            // Only nodes without children that carry a Tag go on.
            if (utNavigator.ActiveNode == null || utNavigator.ActiveNode.HasNodes || utNavigator.ActiveNode.Tag == null)
                return;

            // The Tag must be a TreeLeaf; any other type makes this cast throw
            // InvalidCastException.
            var treeLeaf = (TreeLeaf)utNavigator.ActiveNode.Tag;
            var objectType = treeLeaf.ToString();

            // A parent leaf whose node has no children does nothing.
            if (treeLeaf.IsParent && utNavigator.ActiveNode.Nodes.Count == 0)
                return;
            if (string.IsNullOrEmpty(objectType) && !treeLeaf.IsParent)
            {
                MessageBox.Show("Ошибка получения свойств узла навигатора.", "Ошибка", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                return;
            }

            // Prefixes are checked in this order. "QUERY" is matched case-sensitively, while
            // "SQUERY" is matched after upper-casing, so "squery_x" opens a report but "query_x"
            // falls through to the document list.
            if (objectType.StartsWith("NASTR_"))
            {
                // Получение настроек
                var settingsDocument = new ShowDocumentSettings();
                settingsDocument.Execute(new object[] { objectType });
            }
            else if (objectType.StartsWith("QUERY") || objectType.ToUpper().StartsWith("SQUERY"))
            {
                // Проверка прав на запрос
                ServerGetResult serverRes = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
                // A true result means an error was already shown, and the report is not opened.
                if (CommonUtils.ShowErrMsg(serverRes, "Ошибка открытия запроса. "))
                    return;

                // The server checks access by the key of the first selected node, together with
                // the user name.
                ServerResult res = serverRes.Service.GetUserSqueryAccess(SmartClientSettings.ConnectionString,
                                                                    utNavigator.SelectedNodes[0].Key,
                                                                    SmartClientSettings.UserName);
                if (CommonUtils.ShowErrMsg(res, "Данный запрос недоступен для текущего пользователя."))
                    return;

                ClientLogger.Debug(string.Format("Переход на форму отчета [{0}-{1}-{2}].", objectType,
                    utNavigator.SelectedNodes[0].Key, utNavigator.SelectedNodes[0].Text));

                FormNewReport formReports = new FormNewReport();

                // The key of the first selected node and the object type identify the report; the
                // other two arguments are passed as they stand.
                ReportClass rep = new ReportClass(formReports, "null", utNavigator.SelectedNodes[0].Key,
                                                  objectType, "excel");

                rep.getToolBar();
                rep.getReportControls();
                rep.Draw();
            }
            else if (objectType.Equals("PROTOCOLS_EOD_TAX_OUT", StringComparison.InvariantCultureIgnoreCase))
            {
                // Выгрузка документов 28Н
                ClientLogger.Debug("Открытие формы выгрузки документов 28Н");
                // Opens as a modal dialog and blocks the navigator until closed. The document list
                // below opens modelessly instead.
                var formExport = new FormExport28n();
                formExport.ShowDialog();
            }
            else
            {
                ClientLogger.Debug(string.Format("Открытие формы редактирования документа [{0}]", objectType));
                // Any object type not matched above opens the document list, with the node key.
                var formDocuments = new FormDocList(objectType, utNavigator.SelectedNodes[0].Key);
                formDocuments.Show();
            }
        }

        /// <summary>
        /// Заполнение дерева навигатора после получения с сервера.
        /// </summary>
        /// <param name="managedObject"></param>
        /// <param name="sender"></param>
        private void buildTree_Completed(ILoadResult managedObject, object sender)
        {
            // Progress is hidden before the error check, so the bar also clears when loading
            // fails.
            m_statusmanager.ShowProgress = false;

            if (CommonUtils.ShowErrMsg(m_treeManager, "Ошибка загрузки навигатора. "))
                return;

            // Строим дерево
            m_treeManager.BuildTree(utNavigator);

            // Only the first root node is expanded, and only when the tree has nodes.
            if (utNavigator.Nodes != null && utNavigator.Nodes.Count != 0)
                utNavigator.Nodes[0].Expanded = true;
        }

        /// <summary>
        /// Заполнение панели навигатора после получения с сервера.
        /// </summary>
        /// <param name="managedObject"></param>
        /// <param name="sender"></param>
        private void buildToolBar_Completed(ILoadResult managedObject, object sender)
        {
            m_statusmanager.ShowProgress = false;
            // The cast with "as" gives null when the loaded object is not a ToolBarManager. In
            // that case, or on a reported error, the toolbar is skipped but the tree is still
            // loaded.
            var toolBarManager = managedObject as ToolBarManager;

            if (CommonUtils.ShowErrMsg(toolBarManager, "Ошибка загрузки панели инструментов. ") || toolBarManager == null)
            {
                GetTreeAsync(false);
                return;
            }

            // Build ToolBar
            toolBarManager.BuildToolBar(utm, 63);

            // Merges again into the MDI parent's toolbars so the newly built tools appear there.
            if (utm.MdiMergeable && utm.MdiParentManager != null)
                utm.RefreshMerge();

            // Added after the build so the button's position depends on the final number of tools.
            StaticToolbarButtons();
            GetTreeAsync(false);
        }

        private void StaticToolbarButtons()
        {
            // An existing BUTTON_REFRESH on the first toolbar prevents a duplicate if this runs
            // again.
            if (utm.Toolbars != null && utm.Toolbars.Count > 0 && utm.Toolbars[0].Tools.IndexOf("BUTTON_REFRESH") < 0)
            {
                var refreshButton = new ButtonTool("BUTTON_REFRESH");
                utm.Tools.Add(refreshButton);
                // Inserted at Count - 1, just before the last tool. With 5 tools it lands at index
                // 4, and the former last tool moves to index 5.
                utm.Toolbars[0].Tools.InsertTool(utm.Toolbars[0].Tools.Count - 1, "BUTTON_REFRESH");

                // UtmNavigator_ToolClick reads Tag from utm.Tools, the root tool collection. The
                // root tool's Tag, set at the end of this block, is therefore the one it uses.
                utm.Toolbars[0].Tools["BUTTON_REFRESH"].Tag = "SmartBudget.GetServerDocumentsList";
                refreshButton.SharedProps.ToolTipText = "Обновить";
                refreshButton.SharedProps.Caption = "Обновить";
                Image imgRefresh = AssemblyHandler.GetToolIcon("SmartBudget.GetServerDocumentsList", "refresh");
                refreshButton.SharedProps.AppearancesSmall.Appearance.Image = imgRefresh;
                refreshButton.SharedProps.AppearancesLarge.Appearance.Image = imgRefresh;
                refreshButton.Tag = "SmartBudget.GetServerDocumentsList";
            }
        }

        /// <summary>
        /// Обработчик кликов по кнопкам панели навигатора.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UtmNavigator_ToolClick(object sender, ToolClickEventArgs e)
        {
            var toolBar = sender as UltraToolbarsManager;
            // The sender must be the toolbars manager and the tool key must not be blank.
            // Otherwise the user sees a generic error and the cause is logged.
            if (toolBar == null || e == null || e.Tool == null || e.Tool.Key == null || e.Tool.Key.Trim() == string.Empty)
            {
                MessageBox.Show("Ошибка вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                ClientLogger.Error("Ошибка вызова модуля, в кнопке не прописан код.");
                return;
            }
            if (toolBar.Tools[e.Tool.Key] == null)
            {
                MessageBox.Show("Ошибка вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                ClientLogger.Error(string.Format("Ошибка вызова модуля, не найдена кнопка. [{0}]", e.Tool.Key));
                return;
            }

            // The Tag holds the plugin call string, for example
            // "SmartBudget.GetServerDocumentsList" for the refresh button.
            object pluginCallingArgs = toolBar.Tools[e.Tool.Key].Tag;
            if (Misc.IsStringEmpty(pluginCallingArgs))
            {
                ClientLogger.Error("Не вызываем плагин, строка вызова плагина пуста.");
                MessageBox.Show("Ошибка вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            ExecutePlugin(pluginCallingArgs.ToString());
        }

        private void ExecutePlugin(string pluginCallString)
        {
            ClientLogger.Debug(string.Format("Получение интерфейса плагина [{0}].", pluginCallString));
            string pluginName;
            // Only the plugin name extracted from the call string is used here.
            Utils.ExtractPluginArguments(pluginCallString, out pluginName);

            IPluginInterface pluginObject = AssemblyHandler.GetPluginInterface(pluginName);
            if (pluginObject == null)
            {
                ClientLogger.Error(string.Format("Интерфейс не найден [{0}].", pluginName));
                return;
            }

            try
            {
                // The plugin's parameter list comes from a CallParametersAttribute on its type;
                // only the first such attribute is used.
                object[] attributes = pluginObject.GetType().GetCustomAttributes(typeof(CallParametersAttribute), false);
                var parms = attributes.Length > 0 ? attributes[0] as CallParametersAttribute : null;

                if (parms == null)
                {
                    MessageBox.Show("Ошибка получения параметров модуля.", "Ошибка", MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                    ClientLogger.Error(string.Format("Ошибка получения параметров модуля (CallParametersAttribute == null) [{0}].", pluginName));
                    return;
                }

                // The names are comma-separated, trimmed and upper-cased. "FORM" is given this
                // form and any other name leaves null in its slot, so "Form, Id" gives [this,
                // null].
                string[] paramNames = parms.methodParams.Split(',');
                object[] paramValues = new object[paramNames.Length];

                for (int i = 0; i < paramNames.Length; i++)
                {
                    string paramName = paramNames[i].Trim().ToUpper();
                    switch (paramName)
                    {
                        case "FORM":
                            paramValues[i] = this;
                            break;
                    }
                }

                ClientLogger.Debug(string.Format("Вызов плагина [{0}] из навигатора", pluginName));
                // Any exception from the lookup or from Execute is caught below, logged and shown
                // as a generic error.
                pluginObject.Execute(paramValues);
            }
            catch (Exception ex)
            {
                ClientLogger.Error(string.Format("Ошибка вызова модуля [{0}].", pluginName), ex);
                MessageBox.Show("Ошибка вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void utNavigator_MouseDown(object sender, MouseEventArgs e)
        {
            // A right-click selects and activates the node under the cursor, so the context menu's
            // settings item acts on that node.
            if (e.Button == MouseButtons.Right)
            {
                UltraTreeNode activeNode = utNavigator.GetNodeFromPoint(e.X, e.Y);
                if (activeNode != null)
                {
                    utNavigator.ActiveNode = activeNode;
                    activeNode.Selected = true;
                }
            }
        }

        /// <summary>
        /// Открытие настроек документа.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void contextMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem.Name == "tuningItem")
            {
                // Settings open only for leaves, that is, when the first selected node has no
                // children.
                if (utNavigator.SelectedNodes == null || utNavigator.SelectedNodes.Count == 0 || utNavigator.SelectedNodes[0].Nodes.Count != 0)
                    return;

                if (utNavigator.SelectedNodes[0].Tag == DBNull.Value || utNavigator.SelectedNodes[0].Tag == null)
                    return;

                // For TreeLeaf tags this is the same object type the double-click path uses. Here
                // it goes to the settings form whatever its prefix.
                string objectType = utNavigator.SelectedNodes[0].Tag.ToString();

                if (Misc.IsStringEmpty(objectType))
                {
                    MessageBox.Show("Ошибка получения свойств узла навигатора.", "Ошибка", MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                    return;
                }

                ClientLogger.Debug(string.Format("Открытие формы настроек документа [{0}]", objectType));

                // Получение настроек
                var settingsDocument = new ShowDocumentSettings();
                settingsDocument.Execute(new object[] { objectType });
            }
        }

        public void UpdateFromServer()
        {
            // A load already showing progress, whether toolbar or tree, makes this a no-op, so
            // requests do not overlap.
            if (m_statusmanager.ShowProgress)
                return;
            // The tree is cleared first, then reloaded with ForceDownload set.
            utNavigator.Nodes.Clear();
            GetTreeAsync(true);
        }

        private void pingTimer_Tick(object sender, EventArgs e)
        {
            // Skipped when offline, when keep-alive is off, when there is no active connection, or
            // while a previous ping is still pending.
            if (!ObjectManager.IsOnline || !SmartClientSettings.KeepAlive || !DialClass.ConnectionIsActive() || m_pingProcessing)
                return;

            try
            {
                m_pingProcessing = true;

                var uri = new UriBuilder(SmartClientSettings.AppServer);

                // Asynchronous 
                m_pingAlive.SendAsync(uri.Host, pingTimer.Interval - 5000, null);
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка пинга", ex);
                // When the send itself fails, the flag is cleared here so the next tick can retry;
                // after a successful send it is cleared in PingCompleted.
                m_pingProcessing = false;
            }
        }

        private void PingCompleted(object sender, PingCompletedEventArgs e)
        {
            // The reply and status are ignored; only the pending flag is cleared.
            m_pingProcessing = false;
        }

        private void utNavigator_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter acts the same as a double-click on the active node.
            if (e.KeyCode != Keys.Return)
                return;

            UtNavigator_DoubleClick(sender, e);
        }
    }
}
