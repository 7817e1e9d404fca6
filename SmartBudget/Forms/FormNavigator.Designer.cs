namespace LanvoNo.SmartBudget.Forms
{
    partial class FormNavigator
    {
        private System.ComponentModel.IContainer components;
        private Infragistics.Win.UltraWinStatusBar.UltraStatusBar statusBar;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager utm;
        private System.Windows.Forms.Panel FormNavigator_Fill_Panel;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea Toolbars_Dock_Area_Left;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea Toolbars_Dock_Area_Right;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea Toolbars_Dock_Area_Top;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea Toolbars_Dock_Area_Bottom;
        private Infragistics.Win.UltraWinTree.UltraTree utNavigator;
        private System.Windows.Forms.ContextMenuStrip contextMenu;
        private System.Windows.Forms.ToolStripMenuItem tuningItem;
        private System.Windows.Forms.Timer pingTimer;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Infragistics.Win.UltraWinStatusBar.UltraStatusPanel statusPanel = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel();
            Infragistics.Win.UltraWinStatusBar.UltraStatusPanel progressPanel = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel();
            Infragistics.Win.UltraWinStatusBar.UltraStatusPanel periodPanel = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel();
            Infragistics.Win.UltraWinToolbars.UltraToolbar navigatorToolbar = new Infragistics.Win.UltraWinToolbars.UltraToolbar("utNavigator");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ButtonTool1");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("ButtonTool2");
            Infragistics.Win.UltraWinToolbars.ButtonTool loadDocumentTool = new Infragistics.Win.UltraWinToolbars.ButtonTool("EDELoadDocument");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormNavigator));
            this.statusBar = new Infragistics.Win.UltraWinStatusBar.UltraStatusBar();
            this.utm = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
            this.FormNavigator_Fill_Panel = new System.Windows.Forms.Panel();
            this.utNavigator = new Infragistics.Win.UltraWinTree.UltraTree();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tuningItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this.Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this.Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this.Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this.pingTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.utm)).BeginInit();
            this.FormNavigator_Fill_Panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.utNavigator)).BeginInit();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusBar
            // 
            this.statusBar.Location = new System.Drawing.Point(0, 628);
            this.statusBar.Name = "statusBar";
            statusPanel.Key = "status";
            statusPanel.SizingMode = Infragistics.Win.UltraWinStatusBar.PanelSizingMode.Automatic;
            statusPanel.Width = 200;
            statusPanel.WrapText = Infragistics.Win.DefaultableBoolean.False;
            progressPanel.Key = "progress";
            progressPanel.ProgressBarInfo.Label = "Загрузка дерева";
            progressPanel.ProgressBarInfo.Maximum = 500;
            progressPanel.ProgressBarInfo.Value = 20;
            progressPanel.Style = Infragistics.Win.UltraWinStatusBar.PanelStyle.Progress;
            progressPanel.Text = "Кэширование";
            progressPanel.ToolTipText = "Кэширование данных...";
            progressPanel.Width = 200;
            periodPanel.Key = "period";
            periodPanel.SizingMode = Infragistics.Win.UltraWinStatusBar.PanelSizingMode.Automatic;
            periodPanel.ToolTipText = "Расчетный период";
            periodPanel.WrapText = Infragistics.Win.DefaultableBoolean.False;
            this.statusBar.Panels.AddRange(new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel[] {
                statusPanel,
                progressPanel,
                periodPanel});
            this.statusBar.Size = new System.Drawing.Size(338, 23);
            this.statusBar.TabIndex = 0;
            this.statusBar.ViewStyle = Infragistics.Win.UltraWinStatusBar.ViewStyle.Office2003;
            // 
            // utm
            // 
            this.utm.DesignerFlags = 1;
            this.utm.DockWithinContainer = this;
            this.utm.LockToolbars = true;
            this.utm.MenuAnimationStyle = Infragistics.Win.UltraWinToolbars.MenuAnimationStyle.Random;
            this.utm.RuntimeCustomizationOptions = Infragistics.Win.UltraWinToolbars.RuntimeCustomizationOptions.None;
            this.utm.ShowFullMenusDelay = 500;
            this.utm.ShowQuickCustomizeButton = false;
            this.utm.ShowShortcutsInToolTips = true;
            this.utm.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.Office2003;
            navigatorToolbar.DockedColumn = 0;
            navigatorToolbar.DockedRow = 0;
            navigatorToolbar.Text = "Навигатор";
            this.utm.Toolbars.AddRange(new Infragistics.Win.UltraWinToolbars.UltraToolbar[] {
                navigatorToolbar});
            this.utm.ToolbarSettings.AllowHiding = Infragistics.Win.DefaultableBoolean.False;
            buttonTool1.SharedProps.Caption = "ButtonTool1";
            buttonTool2.SharedProps.Caption = "ButtonTool2";
            loadDocumentTool.SharedProps.Caption = "EDELoadDocument";
            this.utm.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
                buttonTool1,
                buttonTool2,
                loadDocumentTool});
            this.utm.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.UtmNavigator_ToolClick);
            // 
            // FormNavigator_Fill_Panel
            // 
            this.FormNavigator_Fill_Panel.Controls.Add(this.utNavigator);
            this.FormNavigator_Fill_Panel.Cursor = System.Windows.Forms.Cursors.Default;
            this.FormNavigator_Fill_Panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FormNavigator_Fill_Panel.Location = new System.Drawing.Point(0, 20);
            this.FormNavigator_Fill_Panel.Name = "FormNavigator_Fill_Panel";
            this.FormNavigator_Fill_Panel.Size = new System.Drawing.Size(338, 608);
            this.FormNavigator_Fill_Panel.TabIndex = 1;
            // 
            // utNavigator
            // 
            this.utNavigator.ContextMenuStrip = this.contextMenu;
            this.utNavigator.Dock = System.Windows.Forms.DockStyle.Fill;
            this.utNavigator.Location = new System.Drawing.Point(0, 0);
            this.utNavigator.Name = "utNavigator";
            this.utNavigator.Size = new System.Drawing.Size(338, 608);
            this.utNavigator.TabIndex = 0;
            this.utNavigator.MouseDown += new System.Windows.Forms.MouseEventHandler(this.utNavigator_MouseDown);
            this.utNavigator.KeyUp += new System.Windows.Forms.KeyEventHandler(this.utNavigator_KeyUp);
            this.utNavigator.DoubleClick += new System.EventHandler(this.UtNavigator_DoubleClick);
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.tuningItem});
            this.contextMenu.Name = "contextMenuStrip";
            this.contextMenu.Size = new System.Drawing.Size(152, 26);
            this.contextMenu.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.contextMenu_ItemClicked);
            // 
            // tuningItem
            // 
            this.tuningItem.Name = "tuningItem";
            this.tuningItem.Size = new System.Drawing.Size(151, 22);
            this.tuningItem.Text = "&Настройка...";
            // 
            // Toolbars_Dock_Area_Left
            // 
            this.Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(229, 229, 215);
            this.Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
            this.Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Toolbars_Dock_Area_Left.Location = new System.Drawing.Point(0, 20);
            this.Toolbars_Dock_Area_Left.Name = "Toolbars_Dock_Area_Left";
            this.Toolbars_Dock_Area_Left.Size = new System.Drawing.Size(0, 608);
            this.Toolbars_Dock_Area_Left.ToolbarsManager = this.utm;
            // 
            // Toolbars_Dock_Area_Right
            // 
            this.Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(229, 229, 215);
            this.Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
            this.Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Toolbars_Dock_Area_Right.Location = new System.Drawing.Point(338, 20);
            this.Toolbars_Dock_Area_Right.Name = "Toolbars_Dock_Area_Right";
            this.Toolbars_Dock_Area_Right.Size = new System.Drawing.Size(0, 608);
            this.Toolbars_Dock_Area_Right.ToolbarsManager = this.utm;
            // 
            // Toolbars_Dock_Area_Top
            // 
            this.Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(229, 229, 215);
            this.Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
            this.Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Toolbars_Dock_Area_Top.Location = new System.Drawing.Point(0, 0);
            this.Toolbars_Dock_Area_Top.Name = "Toolbars_Dock_Area_Top";
            this.Toolbars_Dock_Area_Top.Size = new System.Drawing.Size(338, 20);
            this.Toolbars_Dock_Area_Top.ToolbarsManager = this.utm;
            // 
            // Toolbars_Dock_Area_Bottom
            // 
            this.Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(229, 229, 215);
            this.Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            this.Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Toolbars_Dock_Area_Bottom.Location = new System.Drawing.Point(0, 628);
            this.Toolbars_Dock_Area_Bottom.Name = "Toolbars_Dock_Area_Bottom";
            this.Toolbars_Dock_Area_Bottom.Size = new System.Drawing.Size(338, 0);
            this.Toolbars_Dock_Area_Bottom.ToolbarsManager = this.utm;
            // 
            // pingTimer
            // 
            this.pingTimer.Interval = 45000;
            this.pingTimer.Tick += new System.EventHandler(this.pingTimer_Tick);
            // 
            // FormNavigator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(338, 651);
            this.Controls.Add(this.FormNavigator_Fill_Panel);
            this.Controls.Add(this.Toolbars_Dock_Area_Left);
            this.Controls.Add(this.Toolbars_Dock_Area_Right);
            this.Controls.Add(this.Toolbars_Dock_Area_Top);
            this.Controls.Add(this.Toolbars_Dock_Area_Bottom);
            this.Controls.Add(this.statusBar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "FormNavigator";
            this.Text = "Навигатор";
            this.Load += new System.EventHandler(this.FormNavigator_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormNavigator_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.utm)).EndInit();
            this.FormNavigator_Fill_Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.utNavigator)).EndInit();
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
