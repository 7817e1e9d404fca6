#region Using...
using System;
using System.Windows.Forms;
using System.Drawing;

using Infragistics.Win;
using Infragistics.Win.Printing;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinGrid.ExcelExport;
using Infragistics.Shared;
using Infragistics.Win.Misc;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win.UltraWinStatusBar;

using Infragistics.Win.UltraWinEditors;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.KSBase;
using Infragistics.Win.UltraWinToolbars;
using System.ComponentModel;
#endregion

namespace LanvoNo.SmartBudget.Forms
{
	partial class FormOperationTree
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			UltraToolbar ultraToolbar1 = new UltraToolbar("mainToolbar");
			ButtonTool buttonTool1 = new ButtonTool("newListButton");
			ButtonTool buttonTool2 = new ButtonTool("editButton");
			ButtonTool buttonTool3 = new ButtonTool("deleteButton");
			ButtonTool buttonTool4 = new ButtonTool("linkButton");
			ButtonTool buttonTool5 = new ButtonTool("unlinkButton");
			ButtonTool buttonTool6 = new ButtonTool("searchButton");
			ButtonTool buttonTool7 = new ButtonTool("journalButton");
			ButtonTool buttonTool8 = new ButtonTool("printButton");
			ButtonTool buttonTool9 = new ButtonTool("unloadButton");
			ButtonTool buttonTool10 = new ButtonTool("refreshButton");
			ButtonTool buttonTool11 = new ButtonTool("newListButton");
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			ButtonTool buttonTool12 = new ButtonTool("editButton");
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			ButtonTool buttonTool13 = new ButtonTool("deleteButton");
			Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
			ButtonTool buttonTool14 = new ButtonTool("linkButton");
			Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
			ButtonTool buttonTool15 = new ButtonTool("unlinkButton");
			Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
			ButtonTool buttonTool16 = new ButtonTool("searchButton");
			Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
			ButtonTool buttonTool17 = new ButtonTool("journalButton");
			Infragistics.Win.Appearance appearance7 = new Infragistics.Win.Appearance();
			ButtonTool buttonTool18 = new ButtonTool("printButton");
			Infragistics.Win.Appearance appearance8 = new Infragistics.Win.Appearance();
			ButtonTool buttonTool19 = new ButtonTool("unloadButton");
			Infragistics.Win.Appearance appearance9 = new Infragistics.Win.Appearance();
			ButtonTool buttonTool20 = new ButtonTool("refreshButton");
			Infragistics.Win.Appearance appearance10 = new Infragistics.Win.Appearance();
			UltraStatusPanel ultraStatusPanel1 = new UltraStatusPanel();
			UltraStatusPanel ultraStatusPanel2 = new UltraStatusPanel();
			UltraStatusPanel ultraStatusPanel3 = new UltraStatusPanel();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormOperationTree));
			this.utm = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
			this.buttonList = new System.Windows.Forms.ImageList(this.components);
			this._FormOperationTree_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._FormOperationTree_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._FormOperationTree_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._FormOperationTree_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this.operTree = new Infragistics.Win.UltraWinTree.UltraTree();
			this.statusBar = new Infragistics.Win.UltraWinStatusBar.UltraStatusBar();
			this.bwGetTree = new System.ComponentModel.BackgroundWorker();
			((System.ComponentModel.ISupportInitialize)(this.utm)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.operTree)).BeginInit();
			this.SuspendLayout();
			// 
			// utm
			// 
			this.utm.DesignerFlags = 1;
			this.utm.DockWithinContainer = this;
			this.utm.ImageListSmall = this.buttonList;
			this.utm.LockToolbars = true;
			this.utm.RuntimeCustomizationOptions = Infragistics.Win.UltraWinToolbars.RuntimeCustomizationOptions.None;
			this.utm.ShowFullMenusDelay = 500;
			this.utm.ShowQuickCustomizeButton = false;
			this.utm.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.Office2003;
			ultraToolbar1.DockedColumn = 0;
			ultraToolbar1.DockedRow = 0;
			ultraToolbar1.Text = "mainToolbar";
			buttonTool2.InstanceProps.IsFirstInGroup = true;
			buttonTool4.InstanceProps.IsFirstInGroup = true;
			buttonTool6.InstanceProps.IsFirstInGroup = true;
			buttonTool10.InstanceProps.IsFirstInGroup = true;
			ultraToolbar1.Tools.AddRange(new ToolBase[] {
            buttonTool1,
            buttonTool2,
            buttonTool3,
            buttonTool4,
            buttonTool5,
            buttonTool6,
            buttonTool7,
            buttonTool8,
            buttonTool9,
            buttonTool10});
			this.utm.Toolbars.AddRange(new Infragistics.Win.UltraWinToolbars.UltraToolbar[] {
            ultraToolbar1});
			this.utm.ToolbarSettings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
			this.utm.ToolbarSettings.AllowDockBottom = Infragistics.Win.DefaultableBoolean.False;
			this.utm.ToolbarSettings.AllowDockLeft = Infragistics.Win.DefaultableBoolean.False;
			this.utm.ToolbarSettings.AllowDockRight = Infragistics.Win.DefaultableBoolean.False;
			this.utm.ToolbarSettings.AllowDockTop = Infragistics.Win.DefaultableBoolean.False;
			this.utm.ToolbarSettings.AllowFloating = Infragistics.Win.DefaultableBoolean.False;
			this.utm.ToolbarSettings.AllowHiding = Infragistics.Win.DefaultableBoolean.False;
			appearance1.Image = "Window_New.gif";
			buttonTool11.SharedProps.AppearancesSmall.Appearance = appearance1;
			buttonTool11.SharedProps.Caption = "Новый список";
			appearance2.Image = "edit.gif";
			buttonTool12.SharedProps.AppearancesSmall.Appearance = appearance2;
			buttonTool12.SharedProps.Caption = "Изменить";
			appearance3.Image = "delete.gif";
			buttonTool13.SharedProps.AppearancesSmall.Appearance = appearance3;
			buttonTool13.SharedProps.Caption = "Удалить";
			appearance4.Image = "rel_add.gif";
			buttonTool14.SharedProps.AppearancesSmall.Appearance = appearance4;
			buttonTool14.SharedProps.Caption = "Привязать документ";
			appearance5.Image = "rel_del.gif";
			buttonTool15.SharedProps.AppearancesSmall.Appearance = appearance5;
			buttonTool15.SharedProps.Caption = "Отвязать документ";
			appearance6.Image = "search.gif";
			buttonTool16.SharedProps.AppearancesSmall.Appearance = appearance6;
			buttonTool16.SharedProps.Caption = "Поиск...";
			appearance7.Image = "Journal.gif";
			buttonTool17.SharedProps.AppearancesSmall.Appearance = appearance7;
			buttonTool17.SharedProps.Caption = "Системный журнал";
			appearance8.Image = "print.gif";
			buttonTool18.SharedProps.AppearancesSmall.Appearance = appearance8;
			buttonTool18.SharedProps.Caption = "Печать документа";
			appearance9.Image = "Structure.gif";
			buttonTool19.SharedProps.AppearancesSmall.Appearance = appearance9;
			buttonTool19.SharedProps.Caption = "Выгрузка структуры документа";
			appearance10.Image = "refresh.gif";
			buttonTool20.SharedProps.AppearancesSmall.Appearance = appearance10;
			buttonTool20.SharedProps.Caption = "Обновить";
			this.utm.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool11,
            buttonTool12,
            buttonTool13,
            buttonTool14,
            buttonTool15,
            buttonTool16,
            buttonTool17,
            buttonTool18,
            buttonTool19,
            buttonTool20});
			this.utm.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.utm_ToolClick);
			// 
			// buttonList
			// 
			this.buttonList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("buttonList.ImageStream")));
			this.buttonList.TransparentColor = System.Drawing.Color.Transparent;
			this.buttonList.Images.SetKeyName(0, "Window_New.gif");
			this.buttonList.Images.SetKeyName(1, "edit.gif");
			this.buttonList.Images.SetKeyName(2, "delete.gif");
			this.buttonList.Images.SetKeyName(3, "rel_add.gif");
			this.buttonList.Images.SetKeyName(4, "rel_del.gif");
			this.buttonList.Images.SetKeyName(5, "search.gif");
			this.buttonList.Images.SetKeyName(6, "Journal.gif");
			this.buttonList.Images.SetKeyName(7, "print.gif");
			this.buttonList.Images.SetKeyName(8, "Structure.gif");
			this.buttonList.Images.SetKeyName(9, "refresh.gif");
			// 
			// _FormOperationTree_Toolbars_Dock_Area_Left
			// 
			this._FormOperationTree_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._FormOperationTree_Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(229)))), ((int)(((byte)(215)))));
			this._FormOperationTree_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
			this._FormOperationTree_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
			this._FormOperationTree_Toolbars_Dock_Area_Left.Location = new System.Drawing.Point(0, 26);
			this._FormOperationTree_Toolbars_Dock_Area_Left.Name = "_FormOperationTree_Toolbars_Dock_Area_Left";
			this._FormOperationTree_Toolbars_Dock_Area_Left.Size = new System.Drawing.Size(0, 374);
			this._FormOperationTree_Toolbars_Dock_Area_Left.ToolbarsManager = this.utm;
			// 
			// _FormOperationTree_Toolbars_Dock_Area_Right
			// 
			this._FormOperationTree_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._FormOperationTree_Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(229)))), ((int)(((byte)(215)))));
			this._FormOperationTree_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
			this._FormOperationTree_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
			this._FormOperationTree_Toolbars_Dock_Area_Right.Location = new System.Drawing.Point(570, 26);
			this._FormOperationTree_Toolbars_Dock_Area_Right.Name = "_FormOperationTree_Toolbars_Dock_Area_Right";
			this._FormOperationTree_Toolbars_Dock_Area_Right.Size = new System.Drawing.Size(0, 374);
			this._FormOperationTree_Toolbars_Dock_Area_Right.ToolbarsManager = this.utm;
			// 
			// _FormOperationTree_Toolbars_Dock_Area_Top
			// 
			this._FormOperationTree_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._FormOperationTree_Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(229)))), ((int)(((byte)(215)))));
			this._FormOperationTree_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
			this._FormOperationTree_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
			this._FormOperationTree_Toolbars_Dock_Area_Top.Location = new System.Drawing.Point(0, 0);
			this._FormOperationTree_Toolbars_Dock_Area_Top.Name = "_FormOperationTree_Toolbars_Dock_Area_Top";
			this._FormOperationTree_Toolbars_Dock_Area_Top.Size = new System.Drawing.Size(570, 26);
			this._FormOperationTree_Toolbars_Dock_Area_Top.ToolbarsManager = this.utm;
			// 
			// _FormOperationTree_Toolbars_Dock_Area_Bottom
			// 
			this._FormOperationTree_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._FormOperationTree_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(229)))), ((int)(((byte)(215)))));
			this._FormOperationTree_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
			this._FormOperationTree_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
			this._FormOperationTree_Toolbars_Dock_Area_Bottom.Location = new System.Drawing.Point(0, 400);
			this._FormOperationTree_Toolbars_Dock_Area_Bottom.Name = "_FormOperationTree_Toolbars_Dock_Area_Bottom";
			this._FormOperationTree_Toolbars_Dock_Area_Bottom.Size = new System.Drawing.Size(570, 0);
			this._FormOperationTree_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.utm;
			// 
			// operTree
			// 
			this.operTree.Anchor = (System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right));
			this.operTree.Location = new System.Drawing.Point(6, 27);
			this.operTree.Name = "operTree";
			this.operTree.Size = new System.Drawing.Size(558, 371);
			this.operTree.TabIndex = 4;
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 400);
			this.statusBar.Name = "statusBar";
			ultraStatusPanel1.Key = "status";
			ultraStatusPanel1.SizingMode = Infragistics.Win.UltraWinStatusBar.PanelSizingMode.Automatic;
			ultraStatusPanel1.WrapText = Infragistics.Win.DefaultableBoolean.False;
			ultraStatusPanel2.Key = "progress";
			ultraStatusPanel2.ProgressBarInfo.Label = "Кэширование";
			ultraStatusPanel2.ProgressBarInfo.Maximum = 500;
			ultraStatusPanel2.ProgressBarInfo.Value = 50;
			ultraStatusPanel2.Style = Infragistics.Win.UltraWinStatusBar.PanelStyle.Progress;
			ultraStatusPanel2.Width = 300;
			ultraStatusPanel3.Key = "period";
			ultraStatusPanel3.SizingMode = Infragistics.Win.UltraWinStatusBar.PanelSizingMode.Automatic;
			ultraStatusPanel3.ToolTipText = "Расчетный период";
			ultraStatusPanel3.WrapText = Infragistics.Win.DefaultableBoolean.False;
			this.statusBar.Panels.AddRange(new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel[] {
            ultraStatusPanel1,
            ultraStatusPanel2,
            ultraStatusPanel3});
			this.statusBar.Size = new System.Drawing.Size(570, 23);
			this.statusBar.TabIndex = 9;
			this.statusBar.Text = "ultraStatusBar1";
			this.statusBar.ViewStyle = Infragistics.Win.UltraWinStatusBar.ViewStyle.Office2003;
			// 
			// bwGetTree
			// 
			this.bwGetTree.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwGetTree_DoWork);
			this.bwGetTree.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bwGetTree_RunWorkerCompleted);
			// 
			// FormOperationTree
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(570, 423);
			this.Controls.Add(this.operTree);
			this.Controls.Add(this._FormOperationTree_Toolbars_Dock_Area_Left);
			this.Controls.Add(this._FormOperationTree_Toolbars_Dock_Area_Right);
			this.Controls.Add(this._FormOperationTree_Toolbars_Dock_Area_Top);
			this.Controls.Add(this._FormOperationTree_Toolbars_Dock_Area_Bottom);
			this.Controls.Add(this.statusBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FormOperationTree";
			this.ShowInTaskbar = false;
			this.Text = "Информация по операции";
			this.Load += new System.EventHandler(this.FormOperationTree_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormOperationTree_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.utm)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.operTree)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager utm;
		private Infragistics.Win.UltraWinTree.UltraTree operTree;
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _FormOperationTree_Toolbars_Dock_Area_Left;
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _FormOperationTree_Toolbars_Dock_Area_Right;
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _FormOperationTree_Toolbars_Dock_Area_Top;
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _FormOperationTree_Toolbars_Dock_Area_Bottom;
		private System.Windows.Forms.ImageList buttonList;
		private Infragistics.Win.UltraWinStatusBar.UltraStatusBar statusBar;
		private System.ComponentModel.BackgroundWorker bwGetTree;
	}
}
