/*
 * Main MDI window of the client. The constructor builds the components, chooses tabbed or classic
 * MDI from the saved setting, restores the window bounds and replaces the Infragistics menu texts
 * with Russian ones. On load it starts loading the complex data through ObjectManager, builds the
 * main menu, shows the navigator form and subscribes to manager state changes. Both the load
 * completion and each state change rebuild the window title through the overridden Text setter,
 * which moves work onto the UI thread and adds the complex prefix once the data is loaded. Every
 * menu click is forwarded to a plugin resolved by class name, and on closing the bounds and MDI
 * mode are saved.
 */
#region using

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinTabbedMdi;
using Infragistics.Win.UltraWinToolbars;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Service;
using Resources = Infragistics.Win.UltraWinToolbars.Resources;
using TabbedMdiResources = Infragistics.Win.UltraWinTabbedMdi.Resources;

#endregion

namespace LanvoNo.SmartBudget.Forms
{
    public class FormMain : BoundsStorableForm
    {
        #region Fields

        /// <summary>
        /// Last value assigned to Text, kept without the prefix and only passed on inside the
        /// setter.
        /// </summary>
        private string m_text;
        private IContainer components;
        private UltraTabbedMdiManager ultraTabbedMdiManager;
        private UltraToolbarsDockArea _FormMain_Toolbars_Dock_Area_Left;
        private UltraToolbarsManager utm;
        private UltraToolbarsDockArea _FormMain_Toolbars_Dock_Area_Right;
        private UltraToolbarsDockArea _FormMain_Toolbars_Dock_Area_Top;
        private UltraToolbarsDockArea _FormMain_Toolbars_Dock_Area_Bottom;

        #endregion

        #region Methods

        /// <summary>
        /// Adds the "Title : " prefix only when it is not already there, so reassigning an already
        /// prefixed title does not double it: with Title "SB", "x" becomes "SB : x" and "SB : x"
        /// stays unchanged.
        /// </summary>
        private void SetPrefixedTitle(string text)
        {
            // Mono пишет заголовок окна из Text и дописывает к нему " - [окно MDI]": префикс уже может быть
            base.Text = text.StartsWith(ComplexData.Title + " : ") ? text : String.Format("{0} : {1}", ComplexData.Title, text);
        }

        /// <summary>
        /// Used while the complex data is not loaded, when there is no title to prefix with.
        /// </summary>
        private void SetTitle(string text)
        {
            base.Text = text;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The getter returns the possibly prefixed base text, so reading Text and assigning it
        /// back stays stable because of the StartsWith check in SetPrefixedTitle.
        /// </summary>
        public override string Text
        {
            get { return base.Text; }
            set
            {
                m_text = value;

                // The prefix depends on ComplexData.Loaded at the moment of assignment, so titles
                // set before loading finishes stay plain until SetMainTitle runs again.
                if (ComplexData.Loaded)
                {
                    // Invoke runs the delegate on the UI thread and blocks until the title is
                    // applied, so this setter can be called from handlers that are not on the UI
                    // thread.
                    if (InvokeRequired)
                    {
                        var d = new SetFormTitleDelegate(SetPrefixedTitle);
                        Invoke(d, new object[] {m_text});
                    }
                    else
                    {
                        SetPrefixedTitle(m_text);
                    }
                }
                else
                {
                    if (InvokeRequired)
                    {
                        var d = new SetFormTitleDelegate(SetTitle);
                        Invoke(d, new object[] {m_text});
                    }
                    else
                    {
                        SetTitle(m_text);
                    }
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// InitializeComponent must come first because utm and ultraTabbedMdiManager are created
        /// there and used by the following lines.
        /// </summary>
        public FormMain() : base()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Turns off merging of MDI child toolbars into this form's toolbars manager.
            utm.MdiMergeable = false;

            // Mirrors the saved mode, the same setting BuildMainMenu uses to check the matching
            // state button.
            ShowMDITabbed(SmartClientSettings.TabbedMdiView);

            LoadBounds();

            // Replaces the built-in captions of the MDI window commands and the toolbar customize
            // menu through the library's resource customizer.
            Resources.Customizer.SetCustomizedString("MdiCommandArrangeIcons", "&Упорядочить");
            Resources.Customizer.SetCustomizedString("MdiCommandCascade", "&Каскадом");
            Resources.Customizer.SetCustomizedString("MdiCommandCloseWindows", "&Закрыть все");
            Resources.Customizer.SetCustomizedString("MdiCommandMinimizeWindows", "М&инимизировать");
            Resources.Customizer.SetCustomizedString("MdiCommandTileHorizontal", "По &горизонтали");
            Resources.Customizer.SetCustomizedString("MdiCommandTileVertical", "По &вертикали");

            Resources.Customizer.SetCustomizedString("MdiCommandTileVertical", "По &вертикали");
            Resources.Customizer.SetCustomizedString("AddRemoveButtons", "&Инструментарий");
            Resources.Customizer.SetCustomizedString("Customize", "&Настроить");
            Resources.Customizer.SetCustomizedString("ResetToolbar", "&Поумолчанию");
            Resources.Customizer.SetCustomizedString("QuickCustomizeToolTipXP", "Настроить");


            // Same replacement for the tabbed MDI tab context menu.
            TabbedMdiResources.Customizer.SetCustomizedString("MenuItemCancel", "&Отмена");
            TabbedMdiResources.Customizer.SetCustomizedString("MenuItemClose", "&Закрыть");
            TabbedMdiResources.Customizer.SetCustomizedString("MenuItemNewHorizontalGroup", "Новая &горизонтальная группа");
            TabbedMdiResources.Customizer.SetCustomizedString("MenuItemNewVerticalGroup", "Новая &вертикальная группа");
            TabbedMdiResources.Customizer.SetCustomizedString("MenuItemMoveToNextGroup", "Переместить в &следующую группу");
            TabbedMdiResources.Customizer.SetCustomizedString("MenuItemMoveToPreviousGroup", "Переместить в &предыдущую группу");
        }

        #endregion

        #region Programm tool menu - different actions

        /// <summary>
        /// The menu and the navigator are set up whether or not loading starts, so the UI appears
        /// even when the user cancels the data load.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            ObjectManager om = ObjectManager.PrepareManager(new ComplexData());

            if (om != null)
            {
                // Subscribing before LoadAsync ensures the completion callback cannot be missed.
                om.Loaded += getComplexData_Completed;
                om.LoadAsync();
            }
            else
            {
                // With no manager there is no completion callback, so the title is not rebuilt
                // until a state change arrives.
                ClientLogger.Debug("Пользователь отменил загрузку настроек комплекса  с сервера");
            }

            BuildMainMenu(utm);

            var fn = new FormNavigator();
            fn.Show();

            // Keeps the connection mode shown in the title current.
            ObjectManager.StateChanged += StateChangedHandle;
        }

        /// <summary>
        /// Tools are created and added to the manager first, then option groups, popups and the
        /// toolbar refer to them by key, so the keys here must match and the Fill calls must follow
        /// the AddRange. The result is a main menu with a "window" popup holding the "mdv_style"
        /// popup with two state buttons and the list of open child windows.
        /// </summary>
        public void BuildMainMenu(UltraToolbarsManager toolbarManager)
        {
            //Tool Bars
            UltraToolbar tbMain = UToolbarsBuilder.CreateToolbarObject(toolbarManager, UToolbarType.MainMenu, "main_menu",
                                                                       "Главное меню программы");


            //Menu Popups
            ToolBase tlMenuWindow = UToolbarsBuilder.CreateToolBase(UToolsType.MenuPopup, "window", "&Окно", null);
            ToolBase tlMDIList = UToolbarsBuilder.CreateToolBase(UToolsType.MDIWindowList, "mdilist", "Окна", null);
            ToolBase tlMenuShowAs = UToolbarsBuilder.CreateToolBase(UToolsType.MenuPopup, "mdv_style", "&Отображать",
                                                                    null);

            //Tools
            ToolBase tlShowAsMDIOldWindows = UToolbarsBuilder.CreateToolBase(UToolsType.StateButton, "mds_default", "&Окна", null);
            ToolBase tlShowAsMDITabbed = UToolbarsBuilder.CreateToolBase(UToolsType.StateButton, "mds_tabbed", "&Вкладки", null);

            // Checks the button that matches the saved mode so the menu agrees with ShowMDITabbed
            // called in the constructor.
            if (SmartClientSettings.TabbedMdiView)
            {
                ((StateButtonTool) tlShowAsMDITabbed).Checked = true;
            }
            else
            {
                ((StateButtonTool) tlShowAsMDIOldWindows).Checked = true;
            }

            toolbarManager.Toolbars.Add(tbMain);
            toolbarManager.Tools.AddRange(new[] {tlMenuWindow, tlMDIList, tlMenuShowAs, tlShowAsMDIOldWindows, tlShowAsMDITabbed});


            // Option groups
            UToolbarsBuilder.AddOptionGroup(toolbarManager, "mdi_style", false, new[] {"mds_default", "mds_tabbed"});

            // Popups
            UToolbarsBuilder.FillPopup(toolbarManager, "mdv_style", new[] {"mds_default", "mds_tabbed"});
            UToolbarsBuilder.FillPopup(toolbarManager, "window", new[] {"mdv_style", "mdilist"});

            // Toolbars buttons
            UToolbarsBuilder.FillToolbar(toolbarManager, "main_menu", new[] {"window"});

            //Events
            toolbarManager.ToolClick += utm_ToolClick;
        }

        private void utm_ToolClick(object sender, ToolClickEventArgs e)
        {
            // Passes the form name and tool key, e.g. clicking "Вкладки" sends {"FormMain",
            // "mds_tabbed"} to the plugin.
            ExecutePlugin("SmartBudget.FormMenuCommand()", new object[] {Name, e.Tool.Key});
        }

        #endregion

        #region Work with extensions

        /// <summary>
        /// Resolves the plugin class from the call string, reads its CallParametersAttribute, sizes
        /// the argument array from the comma-separated methodParams and copies the first two caller
        /// arguments into it. A missing interface only writes a debug log; a missing attribute or
        /// an exception from the call shows a message box and logs an error.
        /// </summary>
        protected virtual void ExecutePlugin(string pluginCallString, object[] args)
        {
            string clsName;
            //Разбор входной строки
            Utils.ExtractPluginArguments(pluginCallString, out clsName);

            //Получение интерфейса
            IPluginInterface pi = AssemblyHandler.GetPluginInterface(clsName);
            ClientLogger.Debug(string.Format("Получение интерфейса плагина [{0}].", clsName));

            if (pi == null)
            {
                ClientLogger.Debug(string.Format("Интерфейс не найден [{0}].", clsName));
                return;
            }

            try
            {
                var attrs = pi.GetType().GetCustomAttributes(typeof(CallParametersAttribute), false);

                // Only the first attribute declared directly on the plugin type is used; inherited
                // ones are ignored.
                var parameters = attrs.Length > 0 ? attrs[0] as CallParametersAttribute : null;

                if (parameters == null)
                {
                    MessageBox.Show("Ошибка получения параметров модуля.", "Ошибка",
                                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    ClientLogger.Error(
                        string.Format("Ошибка получения параметров модуля (CallParametersAttribute == null) [{0}].",
                                      clsName));
                    return;
                }
                // The array length follows the attribute: methodParams "form,key" gives two slots,
                // both filled from args.
                var astrParams = parameters.methodParams.Split(',');
                var oArgs = new object[astrParams.Length];

                oArgs[0] = args[0];
                oArgs[1] = args[1];

                pi.Execute(oArgs);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                ClientLogger.Error(string.Format("Ошибка вызова модуля [{0}].", pluginCallString), ex);
            }
        }

        #endregion

        #region Handling multi-document interface

        /// <summary>
        /// An enabled tabbed manager shows child forms as tabs, a disabled one leaves classic MDI
        /// windows; this Enabled value is what is saved on closing.
        /// </summary>
        public void ShowMDITabbed(bool tabbed)
        {
            ultraTabbedMdiManager.Enabled = tabbed;
        }

        #endregion

        /// <summary>
        /// Saves bounds and the current MDI mode so the next start restores them through LoadBounds
        /// and ShowMDITabbed.
        /// </summary>
        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            ClientLogger.Debug("Выход из SmartБюджет");
            SaveBounds();
            SmartClientSettings.TabbedMdiView = ultraTabbedMdiManager.Enabled;
            SmartClientSettings.Save(true);
        }

        #region Get common data

        /// <summary>
        /// The title is rebuilt even after a failed load; ComplexData.Loaded only decides whether
        /// the prefix is added and whether an error is logged.
        /// </summary>
        private void getComplexData_Completed(ILoadResult managedObject, object sender)
        {
            SetMainTitle();

            if (!ComplexData.Loaded)
            {
                ClientLogger.Error("Ошибка загрузки данных комплекса");
            }
        }

        #endregion

        #region Common form handling

        /// <summary>
        /// Builds the title from the saved connection settings and the manager state, e.g.
        /// "[user@srv::db, Соединенный]"; states not listed keep the "Неизвестный режим" label.
        /// </summary>
        private void SetMainTitle()
        {
            string mode = "Неизвестный режим";

            switch (ObjectManager.State)
            {
                case ManagerState.Connected:
                    mode = "Соединенный";
                    break;
                case ManagerState.Disconnected:
                    mode = "Отсоединенный";
                    break;
                case ManagerState.Stand:
                    mode = "Автономный";
                    break;
            }

            Text = string.Format("[{0}@{1}::{2}, {3}]", SmartClientSettings.UserName, SmartClientSettings.SqlServer,
                                 SmartClientSettings.DataBase, mode);
        }

        private void StateChangedHandle()
        {
            SetMainTitle();
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Disposing the container also disposes both managers created with it in
        /// InitializeComponent.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docking, floating and customization are all turned off, so the toolbars stay in the top
        /// dock area, the only one with non-zero height. The Load and FormClosing handlers are
        /// attached here.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(FormMain));
            ultraTabbedMdiManager = new UltraTabbedMdiManager(components);
            utm = new UltraToolbarsManager(components);
            _FormMain_Toolbars_Dock_Area_Left = new UltraToolbarsDockArea();
            _FormMain_Toolbars_Dock_Area_Right = new UltraToolbarsDockArea();
            _FormMain_Toolbars_Dock_Area_Top = new UltraToolbarsDockArea();
            _FormMain_Toolbars_Dock_Area_Bottom = new UltraToolbarsDockArea();
            ((ISupportInitialize) ultraTabbedMdiManager).BeginInit();
            ((ISupportInitialize) utm).BeginInit();
            SuspendLayout();
            // 
            // ultraTabbedMdiManager
            // 
            ultraTabbedMdiManager.AllowNestedTabGroups = Infragistics.Win.DefaultableBoolean.True;
            ultraTabbedMdiManager.MdiParent = this;
            ultraTabbedMdiManager.SplitterWidth = 3;
            ultraTabbedMdiManager.TabGroupSettings.ScrollArrowStyle = Infragistics.Win.UltraWinTabs.ScrollArrowStyle.VisualStudio;
            ultraTabbedMdiManager.TabGroupSettings.ScrollButtons = DefaultableTabScrollButtons.Always;
            ultraTabbedMdiManager.TabGroupSettings.ShowTabListButton = Infragistics.Win.DefaultableBoolean.True;
            ultraTabbedMdiManager.TabSettings.AllowDrag = MdiTabDragStyle.WithinAndAcrossTabGroups;
            ultraTabbedMdiManager.TabSettings.DisplayFormIcon = Infragistics.Win.DefaultableBoolean.True;
            ultraTabbedMdiManager.TabSettings.HotTrack = Infragistics.Win.DefaultableBoolean.True;
            // 
            // utm
            // 
            utm.DesignerFlags = 1;
            utm.DockWithinContainer = this;
            utm.LockToolbars = true;
            utm.RuntimeCustomizationOptions = RuntimeCustomizationOptions.None;
            utm.ShowFullMenusDelay = 500;
            utm.ToolbarSettings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
            utm.ToolbarSettings.AllowDockBottom = Infragistics.Win.DefaultableBoolean.False;
            utm.ToolbarSettings.AllowDockLeft = Infragistics.Win.DefaultableBoolean.False;
            utm.ToolbarSettings.AllowDockRight = Infragistics.Win.DefaultableBoolean.False;
            utm.ToolbarSettings.AllowDockTop = Infragistics.Win.DefaultableBoolean.False;
            utm.ToolbarSettings.AllowFloating = Infragistics.Win.DefaultableBoolean.False;
            // 
            // _FormMain_Toolbars_Dock_Area_Left
            // 
            _FormMain_Toolbars_Dock_Area_Left.AccessibleRole = AccessibleRole.Grouping;
            _FormMain_Toolbars_Dock_Area_Left.BackColor = SystemColors.Control;
            _FormMain_Toolbars_Dock_Area_Left.DockedPosition = DockedPosition.Left;
            _FormMain_Toolbars_Dock_Area_Left.ForeColor = SystemColors.ControlText;
            _FormMain_Toolbars_Dock_Area_Left.Location = new Point(0, 25);
            _FormMain_Toolbars_Dock_Area_Left.Name = "_FormMain_Toolbars_Dock_Area_Left";
            _FormMain_Toolbars_Dock_Area_Left.Size = new Size(0, 446);
            _FormMain_Toolbars_Dock_Area_Left.ToolbarsManager = utm;
            // 
            // _FormMain_Toolbars_Dock_Area_Right
            // 
            _FormMain_Toolbars_Dock_Area_Right.AccessibleRole = AccessibleRole.Grouping;
            _FormMain_Toolbars_Dock_Area_Right.BackColor = SystemColors.Control;
            _FormMain_Toolbars_Dock_Area_Right.DockedPosition = DockedPosition.Right;
            _FormMain_Toolbars_Dock_Area_Right.ForeColor = SystemColors.ControlText;
            _FormMain_Toolbars_Dock_Area_Right.Location = new Point(769, 25);
            _FormMain_Toolbars_Dock_Area_Right.Name = "_FormMain_Toolbars_Dock_Area_Right";
            _FormMain_Toolbars_Dock_Area_Right.Size = new Size(0, 446);
            _FormMain_Toolbars_Dock_Area_Right.ToolbarsManager = utm;
            // 
            // _FormMain_Toolbars_Dock_Area_Top
            // 
            _FormMain_Toolbars_Dock_Area_Top.AccessibleRole = AccessibleRole.Grouping;
            _FormMain_Toolbars_Dock_Area_Top.BackColor = SystemColors.Control;
            _FormMain_Toolbars_Dock_Area_Top.DockedPosition = DockedPosition.Top;
            _FormMain_Toolbars_Dock_Area_Top.ForeColor = SystemColors.ControlText;
            _FormMain_Toolbars_Dock_Area_Top.Location = new Point(0, 0);
            _FormMain_Toolbars_Dock_Area_Top.Name = "_FormMain_Toolbars_Dock_Area_Top";
            _FormMain_Toolbars_Dock_Area_Top.Size = new Size(769, 25);
            _FormMain_Toolbars_Dock_Area_Top.ToolbarsManager = utm;
            // 
            // _FormMain_Toolbars_Dock_Area_Bottom
            // 
            _FormMain_Toolbars_Dock_Area_Bottom.AccessibleRole = AccessibleRole.Grouping;
            _FormMain_Toolbars_Dock_Area_Bottom.BackColor = SystemColors.Control;
            _FormMain_Toolbars_Dock_Area_Bottom.DockedPosition = DockedPosition.Bottom;
            _FormMain_Toolbars_Dock_Area_Bottom.ForeColor = SystemColors.ControlText;
            _FormMain_Toolbars_Dock_Area_Bottom.Location = new Point(0, 471);
            _FormMain_Toolbars_Dock_Area_Bottom.Name = "_FormMain_Toolbars_Dock_Area_Bottom";
            _FormMain_Toolbars_Dock_Area_Bottom.Size = new Size(769, 0);
            _FormMain_Toolbars_Dock_Area_Bottom.ToolbarsManager = utm;
            // 
            // FormMain
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(769, 471);
            Controls.Add(_FormMain_Toolbars_Dock_Area_Left);
            Controls.Add(_FormMain_Toolbars_Dock_Area_Right);
            Controls.Add(_FormMain_Toolbars_Dock_Area_Top);
            Controls.Add(_FormMain_Toolbars_Dock_Area_Bottom);
            Icon = (System.Drawing.Icon) resources.GetObject("$this.Icon");
            IsMdiContainer = true;
            Name = "FormMain";
            Text = "Главная форма";
            WindowState = FormWindowState.Maximized;
            FormClosing += FormMain_FormClosing;
            Load += FormMain_Load;
            ((ISupportInitialize) ultraTabbedMdiManager).EndInit();
            ((ISupportInitialize) utm).EndInit();
            ResumeLayout(false);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Signature used to marshal title changes through Invoke in the Text setter.
        /// </summary>
        private delegate void SetFormTitleDelegate(string title);

        #endregion
    }
}
