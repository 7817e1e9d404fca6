/*
 * Builds and runs a form for refreshing cached dictionaries. A background scan reads every
 * schema_DOCUMENT*.xml schema from the schemes folder and collects the dictionaries each schema
 * calls into the shared treeData map, keyed by schema code. It shows them as a two-level grid of
 * schema rows with dictionary child rows. The user ticks rows, and ticking a schema row ticks its
 * dictionaries. Refresh gathers the ticked codes, force-downloads each dictionary on a second
 * background job, then writes per-dictionary statuses and a per-schema count back into the grid.
 * Refresh relies on treeData and m_statusManager, so the Load-time scan must have run first.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinStatusBar;
using Infragistics.Win.UltraWinToolbars;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Forms.Properties;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.Service;
using ColumnStyle = Infragistics.Win.UltraWinGrid.ColumnStyle;

#endregion

namespace LanvoNo.SmartBudget.Forms
{
	/// <summary>
	/// Форма обновления справочников
	/// </summary>
	public class FormDictionaryUpdateNew : BoundsStorableForm
	{
		/// <summary>
		/// Контейнер для элементов управления и компонентов
		/// </summary>
		private IContainer components;

		/// <summary>
		/// Метод обработки нажатия кнопок на панели инструментов
		/// </summary>
		/// <param name="sender">Объект, отославший сообщение</param>
		/// <param name="e">Параметры события</param>
		private void toolbarsManager_ToolClick(object sender, ToolEventArgs e)
		{
			// Each key matches a ButtonTool key created in InitializeComponent; any other key is
			// ignored.
			switch (e.Tool.Key)
			{
				case "selectAllTool":
					SetAllChecks(true);
					break;

				case "unselectAllTool":
					SetAllChecks(false);
					break;

				case "refreshTool":
					RefreshDictionaries();
					break;

				case "exitTool":
					Close();
					break;
			}
		}

		#region Код, автоматически добавленный Windows Forms Designer

		/// <summary>
		/// Список иконок для дерева
		/// </summary>
		private ImageList ilNodes;

		/// <summary>
		/// Очистка всех используемых ресурсов
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components owns the image list and the toolbar manager created with it, so disposing
			// it releases them before the base form is disposed.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// Панель инструментов
		/// </summary>
		private UltraToolbarsManager toolbarsManager;

		/// <summary>
		/// Область закрепления контейнера панелей инструментов
		/// </summary>
		private UltraToolbarsDockArea _FormDictionaryUpdateNew_Toolbars_Dock_Area_Left;

		/// <summary>
		/// Область закрепления контейнера панелей инструментов
		/// </summary>
		private UltraToolbarsDockArea _FormDictionaryUpdateNew_Toolbars_Dock_Area_Right;

		/// <summary>
		/// Область закрепления контейнера панелей инструментов
		/// </summary>
		private UltraToolbarsDockArea _FormDictionaryUpdateNew_Toolbars_Dock_Area_Top;

		/// <summary>
		/// Область закрепления контейнера панелей инструментов
		/// </summary>
		private UltraToolbarsDockArea _FormDictionaryUpdateNew_Toolbars_Dock_Area_Bottom;

		/// <summary>
		/// Панель главного приложения
		/// </summary>
		private Panel FormDictionaryUpdateNew_Fill_Panel;

		/// <summary>
		/// Обязательный метод для поддержки конструктора - не изменяйте
		/// содержимое данного метода при помощи редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormDictionaryUpdateNew));
			Infragistics.Win.UltraWinToolbars.UltraToolbar ultraToolbar1 = new Infragistics.Win.UltraWinToolbars.UltraToolbar("mainToolbar");
			Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("selectAllTool");
			Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("unselectAllTool");
			Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool3 = new Infragistics.Win.UltraWinToolbars.ButtonTool("refreshTool");
			Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool4 = new Infragistics.Win.UltraWinToolbars.ButtonTool("exitTool");
			Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool5 = new Infragistics.Win.UltraWinToolbars.ButtonTool("selectAllTool");
			Infragistics.Win.Appearance appearance18 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool6 = new Infragistics.Win.UltraWinToolbars.ButtonTool("unselectAllTool");
			Infragistics.Win.Appearance appearance17 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool7 = new Infragistics.Win.UltraWinToolbars.ButtonTool("refreshTool");
			Infragistics.Win.Appearance appearance15 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool8 = new Infragistics.Win.UltraWinToolbars.ButtonTool("exitTool");
			Infragistics.Win.Appearance appearance16 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance7 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance9 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance8 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance13 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance10 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance12 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance11 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance14 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinStatusBar.UltraStatusPanel ultraStatusPanel1 = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel();
			Infragistics.Win.UltraWinStatusBar.UltraStatusPanel ultraStatusPanel2 = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel();
			Infragistics.Win.UltraWinStatusBar.UltraStatusPanel ultraStatusPanel3 = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel();
			this.ilNodes = new System.Windows.Forms.ImageList(this.components);
			this.toolbarsManager = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this.cacheGrid = new Infragistics.Win.UltraWinGrid.UltraGrid();
			this.FormDictionaryUpdateNew_Fill_Panel = new System.Windows.Forms.Panel();
			this.statusBar = new Infragistics.Win.UltraWinStatusBar.UltraStatusBar();
			((System.ComponentModel.ISupportInitialize)(this.toolbarsManager)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cacheGrid)).BeginInit();
			this.FormDictionaryUpdateNew_Fill_Panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// ilNodes
			// 
			this.ilNodes.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilNodes.ImageStream")));
			this.ilNodes.TransparentColor = System.Drawing.Color.Transparent;
			this.ilNodes.Images.SetKeyName(0, "dictionary.gif");
			this.ilNodes.Images.SetKeyName(1, "dictionarymodified.gif");
			// 
			// toolbarsManager
			// 
			this.toolbarsManager.DesignerFlags = 1;
			this.toolbarsManager.DockWithinContainer = this;
			this.toolbarsManager.LockToolbars = true;
			ultraToolbar1.DockedColumn = 0;
			ultraToolbar1.DockedRow = 0;
			ultraToolbar1.Settings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
			ultraToolbar1.Settings.AllowDockLeft = Infragistics.Win.DefaultableBoolean.False;
			ultraToolbar1.Text = "mainToolbar";
			buttonTool3.InstanceProps.IsFirstInGroup = true;
			buttonTool4.InstanceProps.IsFirstInGroup = true;
			ultraToolbar1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool1,
            buttonTool2,
            buttonTool3,
            buttonTool4});
			this.toolbarsManager.Toolbars.AddRange(new Infragistics.Win.UltraWinToolbars.UltraToolbar[] {
            ultraToolbar1});
			appearance18.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.galka;
			buttonTool5.SharedProps.AppearancesSmall.Appearance = appearance18;
			buttonTool5.SharedProps.Caption = "Выделить все";
			appearance17.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.unmark;
			buttonTool6.SharedProps.AppearancesSmall.Appearance = appearance17;
			buttonTool6.SharedProps.Caption = "Снять выделение";
			appearance15.Image = resources.GetObject("appearance15.Image");
			buttonTool7.SharedProps.AppearancesSmall.Appearance = appearance15;
			buttonTool7.SharedProps.Caption = "Обновить";
			appearance16.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.exit;
			buttonTool8.SharedProps.AppearancesSmall.Appearance = appearance16;
			buttonTool8.SharedProps.Caption = "Выход";
			this.toolbarsManager.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool5,
            buttonTool6,
            buttonTool7,
            buttonTool8});
			this.toolbarsManager.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.toolbarsManager_ToolClick);
			// 
			// _FormDictionaryUpdateNew_Toolbars_Dock_Area_Left
			// 
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Left.BackColor = System.Drawing.SystemColors.Control;
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Left.Location = new System.Drawing.Point(0, 23);
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Left.Name = "_FormDictionaryUpdateNew_Toolbars_Dock_Area_Left";
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Left.Size = new System.Drawing.Size(0, 412);
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Left.ToolbarsManager = this.toolbarsManager;
			// 
			// _FormDictionaryUpdateNew_Toolbars_Dock_Area_Right
			// 
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Right.BackColor = System.Drawing.SystemColors.Control;
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Right.Location = new System.Drawing.Point(712, 23);
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Right.Name = "_FormDictionaryUpdateNew_Toolbars_Dock_Area_Right";
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Right.Size = new System.Drawing.Size(0, 412);
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Right.ToolbarsManager = this.toolbarsManager;
			// 
			// _FormDictionaryUpdateNew_Toolbars_Dock_Area_Top
			// 
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Top.BackColor = System.Drawing.SystemColors.Control;
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Top.Location = new System.Drawing.Point(0, 0);
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Top.Name = "_FormDictionaryUpdateNew_Toolbars_Dock_Area_Top";
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Top.Size = new System.Drawing.Size(712, 23);
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Top.ToolbarsManager = this.toolbarsManager;
			// 
			// _FormDictionaryUpdateNew_Toolbars_Dock_Area_Bottom
			// 
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.SystemColors.Control;
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Bottom.Location = new System.Drawing.Point(0, 435);
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Bottom.Name = "_FormDictionaryUpdateNew_Toolbars_Dock_Area_Bottom";
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Bottom.Size = new System.Drawing.Size(712, 0);
			this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.toolbarsManager;
			// 
			// cacheGrid
			// 
			appearance4.BackColor = System.Drawing.SystemColors.Window;
			appearance4.BorderColor = System.Drawing.SystemColors.InactiveCaption;
			this.cacheGrid.DisplayLayout.Appearance = appearance4;
			this.cacheGrid.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
			this.cacheGrid.DisplayLayout.BorderStyle = Infragistics.Win.UIElementBorderStyle.Solid;
			this.cacheGrid.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
			appearance5.BackColor = System.Drawing.SystemColors.ActiveBorder;
			appearance5.BackColor2 = System.Drawing.SystemColors.ControlDark;
			appearance5.BackGradientStyle = Infragistics.Win.GradientStyle.Vertical;
			appearance5.BorderColor = System.Drawing.SystemColors.Window;
			this.cacheGrid.DisplayLayout.GroupByBox.Appearance = appearance5;
			appearance7.ForeColor = System.Drawing.SystemColors.GrayText;
			this.cacheGrid.DisplayLayout.GroupByBox.BandLabelAppearance = appearance7;
			this.cacheGrid.DisplayLayout.GroupByBox.BorderStyle = Infragistics.Win.UIElementBorderStyle.Solid;
			appearance6.BackColor = System.Drawing.SystemColors.ControlLightLight;
			appearance6.BackColor2 = System.Drawing.SystemColors.Control;
			appearance6.BackGradientStyle = Infragistics.Win.GradientStyle.Horizontal;
			appearance6.ForeColor = System.Drawing.SystemColors.GrayText;
			this.cacheGrid.DisplayLayout.GroupByBox.PromptAppearance = appearance6;
			this.cacheGrid.DisplayLayout.MaxColScrollRegions = 1;
			this.cacheGrid.DisplayLayout.MaxRowScrollRegions = 1;
			appearance9.BackColor = System.Drawing.SystemColors.Window;
			appearance9.ForeColor = System.Drawing.SystemColors.ControlText;
			this.cacheGrid.DisplayLayout.Override.ActiveCellAppearance = appearance9;
			appearance8.BackColor = System.Drawing.SystemColors.Highlight;
			appearance8.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.cacheGrid.DisplayLayout.Override.ActiveRowAppearance = appearance8;
			this.cacheGrid.DisplayLayout.Override.BorderStyleCell = Infragistics.Win.UIElementBorderStyle.Dotted;
			this.cacheGrid.DisplayLayout.Override.BorderStyleRow = Infragistics.Win.UIElementBorderStyle.Dotted;
			appearance13.BackColor = System.Drawing.SystemColors.Window;
			this.cacheGrid.DisplayLayout.Override.CardAreaAppearance = appearance13;
			appearance10.BorderColor = System.Drawing.Color.Silver;
			appearance10.TextTrimming = Infragistics.Win.TextTrimming.EllipsisCharacter;
			this.cacheGrid.DisplayLayout.Override.CellAppearance = appearance10;
			this.cacheGrid.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.CellSelect;
			this.cacheGrid.DisplayLayout.Override.CellPadding = 0;
			appearance12.BackColor = System.Drawing.SystemColors.Control;
			appearance12.BackColor2 = System.Drawing.SystemColors.ControlDark;
			appearance12.BackGradientAlignment = Infragistics.Win.GradientAlignment.Element;
			appearance12.BackGradientStyle = Infragistics.Win.GradientStyle.Horizontal;
			appearance12.BorderColor = System.Drawing.SystemColors.Window;
			this.cacheGrid.DisplayLayout.Override.GroupByRowAppearance = appearance12;
			appearance11.TextHAlignAsString = "Left";
			this.cacheGrid.DisplayLayout.Override.HeaderAppearance = appearance11;
			this.cacheGrid.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortMulti;
			this.cacheGrid.DisplayLayout.Override.HeaderStyle = Infragistics.Win.HeaderStyle.WindowsXPCommand;
			appearance2.BackColor = System.Drawing.SystemColors.Window;
			appearance2.BorderColor = System.Drawing.Color.Silver;
			this.cacheGrid.DisplayLayout.Override.RowAppearance = appearance2;
			this.cacheGrid.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
			appearance14.BackColor = System.Drawing.SystemColors.ControlLight;
			this.cacheGrid.DisplayLayout.Override.TemplateAddRowAppearance = appearance14;
			this.cacheGrid.DisplayLayout.ScrollStyle = Infragistics.Win.UltraWinGrid.ScrollStyle.Immediate;
			this.cacheGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.cacheGrid.Location = new System.Drawing.Point(0, 0);
			this.cacheGrid.Name = "cacheGrid";
			this.cacheGrid.Size = new System.Drawing.Size(712, 412);
			this.cacheGrid.TabIndex = 1;
			this.cacheGrid.Text = "ultraGrid1";
			this.cacheGrid.CellChange += new Infragistics.Win.UltraWinGrid.CellEventHandler(this.cacheGrid_CellChange);
			// 
			// FormDictionaryUpdateNew_Fill_Panel
			// 
			this.FormDictionaryUpdateNew_Fill_Panel.Controls.Add(this.cacheGrid);
			this.FormDictionaryUpdateNew_Fill_Panel.Cursor = System.Windows.Forms.Cursors.Default;
			this.FormDictionaryUpdateNew_Fill_Panel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.FormDictionaryUpdateNew_Fill_Panel.Location = new System.Drawing.Point(0, 23);
			this.FormDictionaryUpdateNew_Fill_Panel.Name = "FormDictionaryUpdateNew_Fill_Panel";
			this.FormDictionaryUpdateNew_Fill_Panel.Size = new System.Drawing.Size(712, 412);
			this.FormDictionaryUpdateNew_Fill_Panel.TabIndex = 0;
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 435);
			this.statusBar.Name = "statusBar";
			ultraStatusPanel1.Key = status_column;
			ultraStatusPanel1.SizingMode = Infragistics.Win.UltraWinStatusBar.PanelSizingMode.Automatic;
			ultraStatusPanel1.Width = 200;
			ultraStatusPanel1.WrapText = Infragistics.Win.DefaultableBoolean.False;
			ultraStatusPanel2.Key = "progress";
			ultraStatusPanel2.ProgressBarInfo.Label = "Загрузка дерева";
			ultraStatusPanel2.ProgressBarInfo.Maximum = 500;
			ultraStatusPanel2.ProgressBarInfo.Value = 20;
			ultraStatusPanel2.Style = Infragistics.Win.UltraWinStatusBar.PanelStyle.ProgressBar;
			ultraStatusPanel2.Text = "Кэширование";
			ultraStatusPanel2.ToolTipText = "Кэширование данных...";
			ultraStatusPanel2.Width = 200;
			ultraStatusPanel3.Key = "period";
			ultraStatusPanel3.SizingMode = Infragistics.Win.UltraWinStatusBar.PanelSizingMode.Automatic;
			ultraStatusPanel3.ToolTipText = "Расчетный период";
			ultraStatusPanel3.WrapText = Infragistics.Win.DefaultableBoolean.False;
			this.statusBar.Panels.AddRange(new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel[] {
            ultraStatusPanel1,
            ultraStatusPanel2,
            ultraStatusPanel3});
			this.statusBar.Size = new System.Drawing.Size(712, 23);
			this.statusBar.TabIndex = 5;
			this.statusBar.ViewStyle = Infragistics.Win.UltraWinStatusBar.ViewStyle.Office2007;
			// 
			// FormDictionaryUpdateNew
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(712, 458);
			this.Controls.Add(this.FormDictionaryUpdateNew_Fill_Panel);
			this.Controls.Add(this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Left);
			this.Controls.Add(this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Right);
			this.Controls.Add(this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Top);
			this.Controls.Add(this._FormDictionaryUpdateNew_Toolbars_Dock_Area_Bottom);
			this.Controls.Add(this.statusBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FormDictionaryUpdateNew";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Обновление справочников";
			this.Load += new System.EventHandler(this.FormDictionaryUpdate_Load);
			((System.ComponentModel.ISupportInitialize)(this.toolbarsManager)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cacheGrid)).EndInit();
			this.FormDictionaryUpdateNew_Fill_Panel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		/// <summary>
		/// Таблица кэша
		/// </summary>
		private UltraGrid cacheGrid;

		/// <summary>
		/// Индикатор задания
		/// </summary>
		private UltraStatusBar statusBar;

		/// <summary>
		/// These column keys are shared by the DataTable building, the grid layout and the check
		/// and status handlers. link and link_self join schema rows to dictionary rows, and
		/// status_column also keys the first status bar panel.
		/// </summary>
		private const string checked_column = "checked";
		private const string link_column = "link";
		private const string link_self_column = "link_self";
		private const string obj_name_column = "obj_name";
		private const string obj_code_column = "obj_code";
		private const string status_column = "status";

		/// <summary>
		/// Pairs a loaded schema with its dictionaries keyed by SaveCode; that key becomes the
		/// child row's obj_code and is looked up again in WorkHandler.
		/// </summary>
		private class CacheData
		{
			public object BaseObject;
			public readonly Dictionary<string, Dictionary> Dicts;

			public CacheData()
			{
				Dicts = new Dictionary<string, Dictionary>();
			}
		}

		/// <summary>
		/// Данные для построения дерева для обновления справочников
		/// </summary>
		private Dictionary<string, CacheData> treeData;

		/// <summary>
		/// Менеджер индикатора задания
		/// </summary>
		private StatusBarManager m_statusManager;

		public FormDictionaryUpdateNew()
		{
			InitializeComponent();
            LoadBounds();
		}

		/// <summary>
		/// Обрабочик события перед первым появлением окна на экране
		/// </summary>
		/// <param name="sender">Объект, отославший сообщене</param>
		/// <param name="e">Аргументы события</param>
		private void FormDictionaryUpdate_Load(object sender, EventArgs e)
		{
			LoadDictionariesData();
		}

		/// <summary>
		/// Загрузка рабочих данных
		/// </summary>
		private void LoadDictionariesData()
		{
			// The status manager is created here, before any work starts; RefreshDictionaries and
			// both completion handlers use it without a null check.
			m_statusManager = new StatusBarManager(statusBar, null);
			// The handler pair takes DoWorkEventArgs and RunWorkerCompletedEventArgs; the third
			// argument becomes e.Argument and is null here because the scan needs no input.
			Utils.StartToWork(ScanDoWork, ScanComplete, null);
			m_statusManager.ShowProgress = true;
			m_statusManager.StartProgress("Получение списка справочников", false, false);
		}

		/// <summary>
		/// Обработка событий асинхронного вычисления
		/// </summary>
		/// <param name="sender">Объект, отославший сообщение</param>
		/// <param name="e">Аргументы события</param>
		private void ScanDoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			try
			{
				var schemesWithDictionaries = new List<DocumentSchema>();

				// Only files matching schema_DOCUMENT*.xml are read, and a schema whose cached
				// load returns null is skipped.
				string[] files = Directory.GetFiles(Mapper.SchemesPath, "schema_DOCUMENT*.xml");
				foreach (string filename in files)
				{
					var obj = new DocumentSchema("");
					if(ObjectManager.LoadCached(obj, filename) != null)
					{
						schemesWithDictionaries.Add(obj);
					}
				}

				// получение полного списка словарей
				treeData = new Dictionary<string, CacheData>();
				// treeData is rebuilt on every scan, and a schema with no call parameters gets no
				// entry and never reaches the grid.
				foreach (DocumentSchema schema in schemesWithDictionaries)
				{
					DictionaryCallParametres[] dicts = MacroProcessor.GetCallParams(schema);
					if(!(dicts == null || dicts.Length == 0))
					{
						var data = new CacheData();
						data.BaseObject = schema;
						foreach (var d in dicts)
						{
							var dict = new Dictionary(DataCoordinates.Empty, d);
							// When two call parameters produce the same SaveCode, the first
							// Dictionary is kept and later ones are dropped.
							if(!data.Dicts.ContainsKey(dict.SaveCode))
							{
								data.Dicts.Add(dict.SaveCode, dict);
							}
						}

						// Add throws on a repeated ObjectCode; the catch below then nulls
						// treeData, so the whole scan is reported as failed.
						treeData.Add(schema.ObjectCode, data);
					}
				}


				// The first table holds one row per schema (parent), and the second holds one row
				// per dictionary (child).
				var dataset = new DataSet();
				var table_schema = new DataTable();
				var table_dict = new DataTable();
				dataset.Tables.Add(table_schema);
				dataset.Tables.Add(table_dict);

				table_schema.Columns.Add(link_column);
				table_dict.Columns.Add(link_self_column);
				// Columns are added without a type, so they store strings and checked holds "True"
				// or "False" text. That is why later code can bool.Parse the cell Text. Moving
				// checked to ordinal 0 puts the checkbox first.
				for (int i = 0; i < dataset.Tables.Count; i++)
				{
					dataset.Tables[i].Columns.Add(checked_column);
					dataset.Tables[i].Columns.Add(obj_name_column);
					dataset.Tables[i].Columns.Add(obj_code_column);
					dataset.Tables[i].Columns.Add(status_column);
					dataset.Tables[i].Columns[checked_column].SetOrdinal(0);
					dataset.Tables[i].Columns[checked_column].Caption = "M";
					dataset.Tables[i].Columns[obj_name_column].Caption = "Объект";
					dataset.Tables[i].Columns[obj_code_column].Caption = "";
					dataset.Tables[i].Columns[status_column].Caption = "Статус";
				}

				// The grid shows this relation as a child band under each schema row, so
				// ChildBands[0] is always the dictionary list.
				dataset.Relations.Add(new DataRelation("rel", table_schema.Columns[link_column], table_dict.Columns[link_self_column]));
				DataRow drow_schema, drow_dict;

				// The counter gives each schema row a distinct link value, e.g. the third schema
				// gets 3 and all its dictionary rows get link_self 3. A schema row is added even
				// when every dictionary is skipped below.
				int schema_counter = 1;
				foreach (var schema_pair in treeData)
				{
					drow_schema = table_schema.NewRow();
					drow_schema[link_column] = schema_counter;
					drow_schema[checked_column] = false;
					drow_schema[obj_code_column] = schema_pair.Key; // схема
					if (schema_pair.Value.BaseObject is IDocumentSchema)
					{
						drow_schema[obj_name_column] = ((IDocumentSchema) schema_pair.Value.BaseObject).ObjectName;
					}

					table_schema.Rows.Add(drow_schema);

					foreach (var dict in schema_pair.Value.Dicts)
					{
						// Entries with an empty DictionaryCode get no grid row but stay in Dicts.
						if(Misc.IsStringEmpty(dict.Value.CallParams.DictionaryCode))
						{
							continue;
						}

						drow_dict = table_dict.NewRow();
						drow_dict[link_self_column] = schema_counter;
						drow_dict[checked_column] = false;
						drow_dict[obj_code_column] = dict.Key; // словарь
						// The status cell is filled only for cached dictionaries; uncached ones
						// are left empty.
						if(ObjectManager.IsCached(dict.Value))
						{
							drow_dict[status_column] = "В кэше";
						}
						// The display name falls back in order: the cached schema's name, then the
						// name CommonUtils finds by dictionary code, then Schema.ObjectName.
						if (ObjectManager.IsCached(dict.Value.Schema) && ObjectManager.LoadCached(dict.Value.Schema) != null)
						{
							drow_dict[obj_name_column] = dict.Value.Schema.ObjectName;
						}
						else
						{
							string name = CommonUtils.GetObjectName(dict.Value.CallParams.DictionaryCode);
							if(Misc.IsStringEmpty(name))
							{
								name = dict.Value.Schema.ObjectName;
							}
							drow_dict[obj_name_column] = name;
						}

						table_dict.Rows.Add(drow_dict);
					}

					schema_counter++;
				}

				// Marks all rows as unchanged before the DataSet is handed to the grid.
				dataset.AcceptChanges();	

				e.Result = dataset;
			}
			catch(Exception ex)
			{
				// On any failure e.Result is never set and treeData is nulled; ScanComplete checks
				// both.
				ClientLogger.Error("Ошибка построения дерева справочников", ex);
				treeData = null;
			}
		}

		/// <summary>
		/// Обработка события окончания асинхронного вычисления
		/// </summary>
		/// <param name="sender">Объект, отославший сообщение</param>
		/// <param name="e">Аргументы события загрузки</param>
		private void ScanComplete(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			m_statusManager.ShowProgress = false;

			// If either value is missing, the reason is logged, an error box is shown and the grid
			// stays unbound.
			if (treeData == null || e.Result == null)
			{
				if(treeData == null)
				{
					ClientLogger.Error("Ошибка построения дерева справочников. treeData == null");
				}
				else if(e.Result == null)
				{
					ClientLogger.Error("Ошибка построения дерева справочников. e.Result == null");
				}
				MessageBox.Show("Ошибка построения дерева справочников", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			cacheGrid.DataSource = e.Result;
			// In each band every column except name, status and checked is hidden; link and code
			// values stay in the rows for lookups.
			foreach (UltraGridBand band in cacheGrid.DisplayLayout.Bands)
			{
				foreach(UltraGridColumn col in band.Columns)
				{
					band.Columns[col.Key].Hidden = 
						(!col.Key.Equals(obj_name_column, StringComparison.InvariantCultureIgnoreCase)) &&
						(!col.Key.Equals(status_column, StringComparison.InvariantCultureIgnoreCase)) &&
						(!col.Key.Equals(checked_column, StringComparison.InvariantCultureIgnoreCase));
				}
				
				// The checkbox style with Edit click action lets a single click toggle the tick,
				// unlike the other cells, which use CellSelect.
				band.Columns[checked_column].Style = ColumnStyle.CheckBox;
				band.Columns[checked_column].CellClickAction = CellClickAction.Edit;
				band.Columns[checked_column].Width = 15;
			}
		}

		#region Checked

		/// <summary>
		/// Установка cache-меток для всех элементов
		/// </summary>
		/// <param name="val">Значение</param>
		private void SetAllChecks(bool val)
		{
			SetAllChecks(cacheGrid.Rows, val);
		}

		/// <summary>
		/// Установка cache-меток для детей
		/// </summary>
		/// <param name="rows">Набор строк</param>
		/// <param name="val">Значение</param>
		static private void SetAllChecks(RowsCollection rows, bool val)
		{
			// The method recurses only into the first child band, which with the single relation
			// covers both levels.
			foreach (UltraGridRow row in rows)
			{
				row.Cells[checked_column].Value = val;
				if (row.HasChild())
				{
					SetAllChecks(row.ChildBands[0].Rows, val);
				}
			}
		}

		/// <summary>
		/// Обработчик события изменения ячейки
		/// </summary>
		/// <param name="sender">Объект, отославший сообщение</param>
		/// <param name="e">Аргументы события</param>
		private void cacheGrid_CellChange(object sender, CellEventArgs e)
		{
			// CellChange reads e.Cell.Text, which carries the value being edited. Only rows with
			// children pass it on, so ticking a dictionary row affects nothing else.
			if (e.Cell.Row.HasChild())
			{
				SetAllChecks(e.Cell.Row.ChildBands[0].Rows, bool.Parse(e.Cell.Text));
			}
		}

		#endregion

		#region обновление

		private void RefreshDictionaries()
		{
			// The ticked codes are collected from the grid here and passed as the worker argument,
			// so WorkHandler reads only this map and treeData.
			var checkedItems = GetChecked();
			m_statusManager.ShowProgress = true;
			m_statusManager.StartProgress("Обновление справочников", false, false);
			Utils.StartToWork(WorkHandler, CompleteHandler, checkedItems);
		}

		/// <summary>
		/// Получение помеченных словарей
		/// </summary>
		private Dictionary<string, string[]> GetChecked()
		{
			var dictselected = new Dictionary<string, string[]>();

			// Only child-row ticks count; a schema tick matters only through the children it set.
			// A schema with no ticked dictionaries is left out. Example: schema A with
			// dictionaries X and Y, only Y ticked, gives {"A": ["Y"]}.
			foreach (UltraGridRow row in cacheGrid.Rows)
			{
				if (row.HasChild())
				{
					var selected_dicts = new List<string>();
					foreach (UltraGridRow sub_row in row.ChildBands[0].Rows)
					{
						if (bool.Parse(sub_row.Cells[checked_column].Text))
						{
							selected_dicts.Add(sub_row.Cells[obj_code_column].Text);
						}
					}
					if(selected_dicts.Count > 0)
					{
						dictselected.Add(row.Cells[obj_code_column].Text, selected_dicts.ToArray());
					}
				}
			}

			return dictselected;
		}

		/// <summary>
		/// Загрузка помеченных словарей
		/// </summary>
		/// <param name="sender">Объект, отославший сообщение</param>
		/// <param name="e">Аргументы события</param>
		private void WorkHandler(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			var checkedItems = (Dictionary<string, string[]>)e.Argument;
			// The result maps schema code to dictionary code to error text, where an empty string
			// means the load succeeded.
			var resultItems = new Dictionary<string, Dictionary<string, string>>();

			foreach (var pair in checkedItems)
			{
				// Both codes come from the grid, which was built from treeData's keys, so the
				// lookups match the scan that filled the grid.
				var cacheData = treeData[pair.Key];
				var item = new Dictionary<string, string>();
				resultItems.Add(pair.Key, item);

				foreach (string dictionaryCode in pair.Value)
				{
					var dict = cacheData.Dicts[dictionaryCode];
					var manager = ObjectManager.PrepareManager(dict);
					if (manager == null)
					{
						ClientLogger.Error(String.Format("Ошибка обновления {0}. manager == null", dictionaryCode));
						item.Add(dictionaryCode, "Ошибка соединения");
					}
					else
					{
						// ForceDownload is set before Load so the dictionary is fetched again
						// rather than served from the cache.
						manager.ForceDownload = true;
						if (manager.Load() == null)
						{
							ClientLogger.Error(String.Format("Ошибка обновления {0}. manager.Load() == null", dictionaryCode));
							item.Add(dictionaryCode, "Ошибка загрузки");
						}
						else
						{
							item.Add(dictionaryCode, "");
						}
					}
				}
			}

			e.Result = resultItems;
		}

		/// <summary>
		/// Отображение результатов загрузки
		/// </summary>
		/// <param name="sender">Объект, отославший сообщение</param>
		/// <param name="e">Аргументы события выполнения задания</param>
		private void CompleteHandler(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			m_statusManager.ShowProgress = false;
			var updatedItems = (Dictionary<string, Dictionary<string, string>>)e.Result;

			foreach (UltraGridRow row in cacheGrid.Rows)
			{
				if (row.HasChild())
				{
					var schCode = row.Cells[obj_code_column].Text;
					if (updatedItems.ContainsKey(schCode))
					{
						// Only dictionaries present in the result are counted; e.g. three ticked
						// with one load error gives "Загружено 2 из 3". Unticked rows keep their
						// old status.
						int loaded = 0;
						int total = 0;
						foreach (UltraGridRow cell_row in row.ChildBands[0].Rows)
						{
							var dict_code = cell_row.Cells[obj_code_column].Text;
							if (updatedItems[schCode].ContainsKey(dict_code))
							{
								total++;
								if (Misc.IsStringEmpty(updatedItems[schCode][dict_code]))
								{
									cell_row.Cells[status_column].Value = "Загружен";
									loaded++;
								}
								else
								{
									cell_row.Cells[status_column].Value = updatedItems[schCode][dict_code];
								}
							}
						}

						row.Cells[status_column].Value = String.Format("Загружено {0} из {1}", loaded, total);
					}
				}
			}

			// All ticks are cleared afterwards, so the next Refresh starts from an empty
			// selection.
			SetAllChecks(false);
		}

		#endregion
	}
}
