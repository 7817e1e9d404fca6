/*
 * A fixed-size dialog that edits a budget account value and a correction value stored in a parent
 * IDocument. The constructor resolves which alias and field of the parent to use, and Load starts
 * an asynchronous schema load. schema_OnLoaded then builds a BudgetModeDocument in docPanel and
 * fills it from the parent's field and its bcorr field. The Save button copies both values back
 * through SaveBudgetMode before closing, while Exit closes without writing.
 */
using System;
using System.Windows.Forms;

using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Service;

using Infragistics.Win;
using Infragistics.Win.UltraWinStatusBar;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinToolTip;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Форма редактирования признака бюджета.
    /// </summary>
    public class FormBudgetMode : BoundsStorableForm
    {
        /// <summary>
        /// Менеджер статусбара формы
        /// </summary>
        private readonly StatusBarManager m_statusmanager;

        private System.ComponentModel.IContainer components;
        private UltraStatusBar statusBar;
        private UltraToolbarsManager utm;
        /// <summary>
        /// Родительский документ
        /// </summary>
        private readonly IDocument m_document;

        /// <summary>
        /// Поле имя, в котором лежат данные счета бюджета для этой формы
        /// </summary>
        private readonly string m_alias;

        /// <summary>
        /// Поле, в котором лежат данные счета бюджета для этой формы
        /// </summary>
        private readonly string m_field;

        /// <summary>
        /// Stays null until the schema loads successfully; the Save handler checks it, so a form
        /// whose schema never loaded closes without writing to the parent.
        /// </summary>
        private BudgetModeDocument m_budgetDocument;

        private UltraToolbarsDockArea _FormBudgetMode_Toolbars_Dock_Area_Left;
        private UltraToolbarsDockArea _FormBudgetMode_Toolbars_Dock_Area_Right;
        private UltraToolbarsDockArea _FormBudgetMode_Toolbars_Dock_Area_Top;
        private UltraToolbarsDockArea _FormBudgetMode_Toolbars_Dock_Area_Bottom;
        private Panel docPanel;
        private UltraToolTipManager ultraToolTipManager;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Infragistics.Win.UltraWinStatusBar.UltraStatusPanel status = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel();
            Infragistics.Win.UltraWinStatusBar.UltraStatusPanel progress = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel();
            Infragistics.Win.UltraWinStatusBar.UltraStatusPanel period = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel();
            Infragistics.Win.UltraWinToolbars.UltraToolbar mainToolbar = new Infragistics.Win.UltraWinToolbars.UltraToolbar("mainToolbar");
            Infragistics.Win.UltraWinToolbars.ButtonTool saveTool = new Infragistics.Win.UltraWinToolbars.ButtonTool("saveTool");
            Infragistics.Win.UltraWinToolbars.ButtonTool quitTool = new Infragistics.Win.UltraWinToolbars.ButtonTool("quitTool");
            Infragistics.Win.UltraWinToolbars.ButtonTool saveTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("saveTool");
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool quitTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("quitTool");
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormBudgetMode));
            this.statusBar = new Infragistics.Win.UltraWinStatusBar.UltraStatusBar();
            this.utm = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
            this._FormBudgetMode_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._FormBudgetMode_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._FormBudgetMode_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._FormBudgetMode_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this.docPanel = new System.Windows.Forms.Panel();
            this.ultraToolTipManager = new Infragistics.Win.UltraWinToolTip.UltraToolTipManager(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.utm)).BeginInit();
            this.SuspendLayout();
            // 
            // statusBar
            // 
            this.statusBar.Location = new System.Drawing.Point(0, 243);
            this.statusBar.Name = "statusBar";
            status.Key = "status";
            status.SizingMode = Infragistics.Win.UltraWinStatusBar.PanelSizingMode.Automatic;
            status.WrapText = Infragistics.Win.DefaultableBoolean.False;
            progress.Key = "progress";
            progress.ProgressBarInfo.Label = "Кэширование";
            progress.ProgressBarInfo.Maximum = 500;
            progress.ProgressBarInfo.Value = 50;
            progress.Style = Infragistics.Win.UltraWinStatusBar.PanelStyle.ProgressBar;
            progress.Width = 300;
            period.Key = "period";
            period.SizingMode = Infragistics.Win.UltraWinStatusBar.PanelSizingMode.Automatic;
            period.ToolTipText = "Расчетный период";
            period.WrapText = Infragistics.Win.DefaultableBoolean.False;
            this.statusBar.Panels.AddRange(new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel[] {
            status,
            progress,
            period});
            this.statusBar.Size = new System.Drawing.Size(447, 23);
            this.statusBar.TabIndex = 31;
            this.statusBar.ViewStyle = Infragistics.Win.UltraWinStatusBar.ViewStyle.Office2007;
            // 
            // utm
            // 
            this.utm.DesignerFlags = 1;
            this.utm.DockWithinContainer = this;
            this.utm.LockToolbars = true;
            this.utm.RuntimeCustomizationOptions = Infragistics.Win.UltraWinToolbars.RuntimeCustomizationOptions.None;
            this.utm.ShowFullMenusDelay = 500;
            this.utm.ShowQuickCustomizeButton = false;
            this.utm.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.WindowsXP;
            mainToolbar.DockedColumn = 0;
            mainToolbar.DockedRow = 0;
            mainToolbar.Settings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
            mainToolbar.Settings.AllowDockBottom = Infragistics.Win.DefaultableBoolean.False;
            mainToolbar.Settings.AllowDockLeft = Infragistics.Win.DefaultableBoolean.False;
            mainToolbar.Settings.AllowDockRight = Infragistics.Win.DefaultableBoolean.False;
            mainToolbar.Settings.AllowFloating = Infragistics.Win.DefaultableBoolean.False;
            mainToolbar.Settings.AllowHiding = Infragistics.Win.DefaultableBoolean.False;
            mainToolbar.Text = "mainToolbar";
            quitTool.InstanceProps.IsFirstInGroup = true;
            mainToolbar.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            saveTool,
            quitTool});
            this.utm.Toolbars.AddRange(new Infragistics.Win.UltraWinToolbars.UltraToolbar[] {
            mainToolbar});
            this.utm.ToolbarSettings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
            this.utm.ToolbarSettings.AllowHiding = Infragistics.Win.DefaultableBoolean.False;
            appearance1.Image = global::KSCore.Properties.Resources.Save;
            saveTool1.SharedProps.AppearancesSmall.Appearance = appearance1;
            saveTool1.SharedProps.Caption = "Сохранить";
            appearance2.Image = global::KSCore.Properties.Resources.exit;
            quitTool1.SharedProps.AppearancesSmall.Appearance = appearance2;
            quitTool1.SharedProps.Caption = "Выход";
            this.utm.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            saveTool1,
            quitTool1});
            this.utm.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.utm_ToolClick);
            // 
            // _FormBudgetMode_Toolbars_Dock_Area_Left
            // 
            this._FormBudgetMode_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._FormBudgetMode_Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(229)))), ((int)(((byte)(215)))));
            this._FormBudgetMode_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
            this._FormBudgetMode_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
            this._FormBudgetMode_Toolbars_Dock_Area_Left.Location = new System.Drawing.Point(0, 26);
            this._FormBudgetMode_Toolbars_Dock_Area_Left.Name = "_FormBudgetMode_Toolbars_Dock_Area_Left";
            this._FormBudgetMode_Toolbars_Dock_Area_Left.Size = new System.Drawing.Size(0, 217);
            this._FormBudgetMode_Toolbars_Dock_Area_Left.ToolbarsManager = this.utm;
            // 
            // _FormBudgetMode_Toolbars_Dock_Area_Right
            // 
            this._FormBudgetMode_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._FormBudgetMode_Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(229)))), ((int)(((byte)(215)))));
            this._FormBudgetMode_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
            this._FormBudgetMode_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
            this._FormBudgetMode_Toolbars_Dock_Area_Right.Location = new System.Drawing.Point(447, 26);
            this._FormBudgetMode_Toolbars_Dock_Area_Right.Name = "_FormBudgetMode_Toolbars_Dock_Area_Right";
            this._FormBudgetMode_Toolbars_Dock_Area_Right.Size = new System.Drawing.Size(0, 217);
            this._FormBudgetMode_Toolbars_Dock_Area_Right.ToolbarsManager = this.utm;
            // 
            // _FormBudgetMode_Toolbars_Dock_Area_Top
            // 
            this._FormBudgetMode_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._FormBudgetMode_Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(229)))), ((int)(((byte)(215)))));
            this._FormBudgetMode_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
            this._FormBudgetMode_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
            this._FormBudgetMode_Toolbars_Dock_Area_Top.Location = new System.Drawing.Point(0, 0);
            this._FormBudgetMode_Toolbars_Dock_Area_Top.Name = "_FormBudgetMode_Toolbars_Dock_Area_Top";
            this._FormBudgetMode_Toolbars_Dock_Area_Top.Size = new System.Drawing.Size(447, 26);
            this._FormBudgetMode_Toolbars_Dock_Area_Top.ToolbarsManager = this.utm;
            // 
            // _FormBudgetMode_Toolbars_Dock_Area_Bottom
            // 
            this._FormBudgetMode_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._FormBudgetMode_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(229)))), ((int)(((byte)(215)))));
            this._FormBudgetMode_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            this._FormBudgetMode_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
            this._FormBudgetMode_Toolbars_Dock_Area_Bottom.Location = new System.Drawing.Point(0, 243);
            this._FormBudgetMode_Toolbars_Dock_Area_Bottom.Name = "_FormBudgetMode_Toolbars_Dock_Area_Bottom";
            this._FormBudgetMode_Toolbars_Dock_Area_Bottom.Size = new System.Drawing.Size(447, 0);
            this._FormBudgetMode_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.utm;
            // 
            // docPanel
            // 
            this.docPanel.Location = new System.Drawing.Point(0, 22);
            this.docPanel.Name = "docPanel";
            this.docPanel.Size = new System.Drawing.Size(447, 221);
            this.docPanel.TabIndex = 32;
            // 
            // ultraToolTipManager
            // 
            this.ultraToolTipManager.AutoPopDelay = 15000;
            this.ultraToolTipManager.ContainingControl = this;
            this.ultraToolTipManager.ToolTipImage = Infragistics.Win.ToolTipImage.Info;
            this.ultraToolTipManager.ToolTipTitle = "Информация";
            // 
            // FormBudgetMode
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(447, 266);
            this.Controls.Add(this.docPanel);
            this.Controls.Add(this._FormBudgetMode_Toolbars_Dock_Area_Left);
            this.Controls.Add(this._FormBudgetMode_Toolbars_Dock_Area_Right);
            this.Controls.Add(this._FormBudgetMode_Toolbars_Dock_Area_Top);
            this.Controls.Add(this._FormBudgetMode_Toolbars_Dock_Area_Bottom);
            this.Controls.Add(this.statusBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(300, 100);
            this.Name = "FormBudgetMode";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Счет бюджета";
            this.Load += new System.EventHandler(this.FormBudgetMode_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormBudgetMode_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.utm)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        public FormBudgetMode(IDocument doc, string[] args)
        {
            ClientLogger.Debug("Создание экземпляра формы счет бюджета");
            if (doc == null)
            {
                throw new ArgumentNullException("doc", "Передан неинициализированный документ в форму редактирования счета бюджета");
            }
            InitializeComponent();

            m_document = doc;

            // args is optional: args[0] names the parent field (default baccount) and args[1] is
            // the alias key resolved through the parent schema (default "1"). For args = {"acc"},
            // the field is acc and the alias comes from key "1".
            m_field = (args == null || (args.Length) < 1) ? "baccount" : args[0];

            // Необходимо, чтобы текущая схема документа вела себя как обычный ручной бюджет
            m_alias = (args == null || (args.Length) < 2) ? doc.Schema.ResolveAlias("1") : doc.Schema.ResolveAlias(args[1]);

            m_statusmanager = new StatusBarManager(statusBar, null);
        }

        private void FormBudgetMode_Load(object sender, EventArgs e)
        {
            BudgetModeSchema schemaLoaded = new BudgetModeSchema();
            // With no manager the form stays empty and shows no progress, and Save then only
            // closes it.
            var manager = LanvoNo.SmartBudget.Service.ObjectManager.PrepareManager(schemaLoaded);
            if (manager == null)
            {
                return;
            }

            manager.Loaded += this.schema_OnLoaded;
            manager.LoadAsync();
            // Progress starts after LoadAsync is called, and schema_OnLoaded hides it whether or
            // not loading failed.
            m_statusmanager.StartProgress("Загрузка схемы", false);
            m_statusmanager.ShowProgress = true;
        }

        private void schema_OnLoaded(ILoadResult managedObject, object data)
        {
            m_statusmanager.ShowProgress = false;
            // When ShowErrMsg returns true the handler stops here, leaving m_budgetDocument null.
            if (CommonUtils.ShowErrMsg(managedObject, "Ошибка загрузки схемы счета бюджета"))
                return;

            m_budgetDocument = new BudgetModeDocument(managedObject as BudgetModeSchema, "-1", null);
            m_budgetDocument.Init();
            m_budgetDocument.Draw(docPanel, ultraToolTipManager, true);
            
            // Keeps the current border and caption size and makes the client area fit docPanel
            // plus 40 pixels of height: a 447x221 panel with a 16x39 gap between Size and
            // ClientSize gives a 463x300 form.
            this.Size = new System.Drawing.Size(docPanel.Width + this.Size.Width - this.ClientSize.Width, docPanel.Height + this.Size.Height - this.ClientSize.Height + 40);
            
            string budgetMode = m_document.GetText(new DataCoordinates(m_alias, m_field));
            string correction = m_document.GetText(new DataCoordinates(m_alias, "bcorr"));
            
            // The correction is always read from the fixed field bcorr of the same alias, whatever
            // m_field is.
            m_budgetDocument.FillDocument(budgetMode, correction);
        }

        private void utm_ToolClick(object sender, ToolClickEventArgs e)
        {
            switch (e.Tool.Key)
            {
                case "saveTool":
                    if (m_budgetDocument != null)
                        SaveBudgetMode();
                    this.Close();
                    break;

                case "quitTool":
                    this.Close();
                    break;
            }            
        }

        private void SaveBudgetMode()
        {
            ColumnDescription ameta = null;

            // Finds the account and correction columns by case-insensitive ObjCode, using only the
            // first match of each.
            foreach (ColumnDescription cd in this.m_budgetDocument.Schema.ControlsList)
            {
                if (cd.ObjCode.Equals("column_doc_budg_account", StringComparison.InvariantCultureIgnoreCase))
                {
                    ameta = cd;
                    break;
                }
            }

            ColumnDescription cmeta = null;
            foreach (ColumnDescription cd in this.m_budgetDocument.Schema.ControlsList)
            {
                if (cd.ObjCode.Equals("column_doc_budg_ccorr", StringComparison.InvariantCultureIgnoreCase))
                {
                    cmeta = cd;
                    break;
                }
            }

            // If a column is not found its value stays null, and null is still passed to SetValue
            // for that parent field.
            object value = null;
            if (ameta != null)
            {
                value = this.m_budgetDocument.GetValue(new DataCoordinates(ameta.Alias, ameta.FieldKey));
            }

            this.m_document.SetValue(new DataCoordinates(m_alias, m_field), value);

            object correction = null;
            if (cmeta != null)
            {
                correction = this.m_budgetDocument.GetValue(new DataCoordinates(cmeta.Alias, cmeta.FieldKey));
            }
            this.m_document.SetValue(new DataCoordinates(m_alias, "bcorr"), correction);
        }

        /// <summary>
        /// Runs on every close, whether by the toolbar buttons or the window frame, so bounds are
        /// stored each time.
        /// </summary>
        private void FormBudgetMode_FormClosing(object sender, FormClosingEventArgs e)
        {
            base.SaveBounds();
        }
    }
}
