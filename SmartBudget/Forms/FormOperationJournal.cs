/*
 * Shows a read-only grid of system journal entries for one operation. The constructor stores the
 * operation number and the dictionary name. Load checks the dictionary and starts a background
 * worker, whose DoWork builds a SQL batch and runs it through CommonUtils.GetDataSet.
 * RunWorkerCompleted then binds the first returned table to the grid. The form closes itself when
 * the dictionary is missing, the query fails or nothing comes back, and the status bar manager
 * gets IsBusy to learn the worker's state.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinStatusBar;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;
using KSCommon.Services;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Форма просмотра системного журнала операции
    /// </summary>
    public class FormOperationJournal : BoundsStorableForm
    {
        /// <summary>
        /// Менеджер статус-бара и прогресса
        /// </summary>
        private readonly StatusBarManager m_statusmanager;
        /// <summary>
        /// Set once in the constructor; an empty value makes Load close the form before any query
        /// runs.
        /// </summary>
        private readonly string operationDict = "";
        private readonly string operationNum = "";
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private UltraStatusBar statusBar;
        private BackgroundWorker bwGetJournal;
        private Infragistics.Win.UltraWinGrid.UltraGrid journalGrid;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager utm;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _FormOperationJournal_Toolbars_Dock_Area_Left;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _FormOperationJournal_Toolbars_Dock_Area_Right;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _FormOperationJournal_Toolbars_Dock_Area_Top;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _FormOperationJournal_Toolbars_Dock_Area_Bottom;

        /// <summary>
        /// InitializeComponent must run before the status bar manager is built, because it is what
        /// creates statusBar; the two string fields are assigned afterwards, which is harmless
        /// since the designer code does not read them.
        /// </summary>
        public FormOperationJournal(string opNum, string operDict)
        {
            ClientLogger.Debug(String.Format("Создание экземпляра формы opNum={0}, operDict={1}", opNum, operDict));
            InitializeComponent();
            operationDict = operDict;
            operationNum = opNum;
            m_statusmanager = new StatusBarManager(statusBar, IsBusy);
        }

        private void FormOperationJournal_Load(object sender, EventArgs e)
        {
            ClientLogger.Debug("Открытие формы просмотра журнала");
            if (Misc.IsStringEmpty(operationDict))
            {
                ClientLogger.Error(String.Format("Не указан словарь операции. opNum={0}", operationNum));
                MessageBox.Show("Не указан словарь операции", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                return;
            }
            //Запускаем асинхронное получение журнала
            bwGetJournal.RunWorkerAsync();
            // Started after RunWorkerAsync; RunWorkerCompleted is raised on the UI thread, so it
            // cannot run before this handler returns.
            m_statusmanager.StartProgress(Properties.Resources.ProgressOperationJournal, false);
        }

        /// <summary>
        /// Returns false once the status bar is gone, so a call made during or after disposal does
        /// not report the worker as busy.
        /// </summary>
        private bool IsBusy()
        {
            if (statusBar == null || statusBar.IsDisposed)
            {
                return false;
            }

            return bwGetJournal.IsBusy;
        }

        private ServerResult GetJournalData()
        {
            try
            {
                ClientLogger.Debug("Получаем журнал операций через Web-сервис");

                long opNumValue;
                // A value that parses as long is written back in canonical form, anything else
                // becomes the SQL literal Null; e.g. "0042" gives 42, "abc" gives Null.
                var safeOpNum = long.TryParse(operationNum, out opNumValue) ? opNumValue.ToString() : "Null";
                // Each single quote is doubled so the name stays inside the quoted '{0}' literal,
                // e.g. a'b becomes a''b.
                var safeDict = operationDict.Replace("'", "''");

                //объявляем сиквел запрос
                var query = string.Format(
                    "declare @NNN int select @NNN = dbo.obj_id('{0}')" +
                    "exec g_adm_sys_events 9, {1}, Null, @NNN",
                    safeDict, safeOpNum);
                return CommonUtils.GetDataSet(SmartClientSettings.ConnectionString, query);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and wrapped into a ServerResult, so failures reach the
                // completion handler as a result object rather than through e.Error.
                ClientLogger.Error(string.Format("Ошибка получения дерева операций для словаря={0}", operationDict), ex);
                return ServiceWrapper.GetResultObject(null, ex);
            }
        }

        private void bwGetjournal_DoWork(object sender, DoWorkEventArgs e)
        {
            //сохраняем результат запроса
            e.Result = GetJournalData();
        }

        private void bwGetjournal_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var result = e.Result as ServerResult;
            //закрываем форму, если результат запроса содержит ошибку
            if (CommonUtils.ShowErrMsg(result, "Ошибка получения данных журнала. "))
            {
                Close();
                return;
            }
            // Past the error check the result is taken to be a ServerQueryResult whose D holds a
            // DataSet; only its first table is used.
            var ds = (DataSet)((ServerQueryResult)result).D;
            //закрываем форму, если результат заапроса не содержит записей
            if (ds.Tables[0].Rows.Count == 0)
            {
                MessageBox.Show("Нет данных в системном журнале", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Close();
                return;
            }
            //привязываем грид к данным журнала
            journalGrid.DataSource = ds.Tables[0];
        }

        private void utm_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            // Both the toolbar button and the manager-level tool use the key exitTool; any other
            // key is ignored.
            if (e.Tool.Key == "exitTool")
            {
                Close();
            }
        }

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удало; в противном случае ложно.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here, and it owns the toolbars manager; the
            // base Form disposes the child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Infragistics.Win.UltraWinStatusBar.UltraStatusPanel ultraStatusPanel1 = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel();
            Infragistics.Win.UltraWinStatusBar.UltraStatusPanel ultraStatusPanelProgress = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel();
            Infragistics.Win.UltraWinStatusBar.UltraStatusPanel ultraStatusPanel2 = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel();
            Infragistics.Win.UltraWinToolbars.UltraToolbar mainToolbar = new Infragistics.Win.UltraWinToolbars.UltraToolbar("mainToolbar");
            Infragistics.Win.UltraWinToolbars.ButtonTool exitTool = new Infragistics.Win.UltraWinToolbars.ButtonTool("exitTool");
            Infragistics.Win.UltraWinToolbars.ButtonTool exitToolBtn = new Infragistics.Win.UltraWinToolbars.ButtonTool("exitTool");
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormOperationJournal));
            this.statusBar = new Infragistics.Win.UltraWinStatusBar.UltraStatusBar();
            this.bwGetJournal = new System.ComponentModel.BackgroundWorker();
            this.journalGrid = new Infragistics.Win.UltraWinGrid.UltraGrid();
            this.utm = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
            this._FormOperationJournal_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._FormOperationJournal_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._FormOperationJournal_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._FormOperationJournal_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            ((System.ComponentModel.ISupportInitialize)(this.journalGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.utm)).BeginInit();
            this.SuspendLayout();
            // 
            // statusBar
            // 
            this.statusBar.Location = new System.Drawing.Point(0, 302);
            this.statusBar.Name = "statusBar";
            ultraStatusPanel1.Key = "status";
            ultraStatusPanel1.SizingMode = Infragistics.Win.UltraWinStatusBar.PanelSizingMode.Spring;
            ultraStatusPanel1.WrapText = Infragistics.Win.DefaultableBoolean.False;
            ultraStatusPanelProgress.Key = "progress";
            ultraStatusPanelProgress.ProgressBarInfo.Label = "Кэширование";
            ultraStatusPanelProgress.ProgressBarInfo.Maximum = 500;
            ultraStatusPanelProgress.ProgressBarInfo.Value = 50;
            ultraStatusPanelProgress.Style = Infragistics.Win.UltraWinStatusBar.PanelStyle.ProgressBar;
            ultraStatusPanelProgress.Width = 300;
            ultraStatusPanel2.Key = "period";
            ultraStatusPanel2.SizingMode = Infragistics.Win.UltraWinStatusBar.PanelSizingMode.Spring;
            ultraStatusPanel2.ToolTipText = "Расчетный период";
            ultraStatusPanel2.WrapText = Infragistics.Win.DefaultableBoolean.False;
            this.statusBar.Panels.AddRange(new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel[] {
            ultraStatusPanel1,
            ultraStatusPanelProgress,
            ultraStatusPanel2});
            this.statusBar.Size = new System.Drawing.Size(485, 23);
            this.statusBar.TabIndex = 10;
            this.statusBar.Text = "ultraStatusBar1";
            this.statusBar.ViewStyle = Infragistics.Win.UltraWinStatusBar.ViewStyle.Office2003;
            // 
            // bwGetjournal
            // 
            this.bwGetJournal.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwGetjournal_DoWork);
            this.bwGetJournal.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bwGetjournal_RunWorkerCompleted);
            // 
            // journalGrid
            // 
            this.journalGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.journalGrid.Location = new System.Drawing.Point(12, 24);
            this.journalGrid.Name = "journalGrid";
            this.journalGrid.Size = new System.Drawing.Size(461, 272);
            this.journalGrid.TabIndex = 11;
            //
            // utm
            // 
            this.utm.DesignerFlags = 1;
            this.utm.DockWithinContainer = this;
            this.utm.LockToolbars = true;
            this.utm.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.Office2003;
            mainToolbar.DockedColumn = 0;
            mainToolbar.DockedRow = 0;
            mainToolbar.FloatingLocation = new System.Drawing.Point(207, 285);
            mainToolbar.FloatingSize = new System.Drawing.Size(100, 44);
            mainToolbar.Settings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
            mainToolbar.Settings.AllowDockBottom = Infragistics.Win.DefaultableBoolean.False;
            mainToolbar.Settings.AllowDockLeft = Infragistics.Win.DefaultableBoolean.False;
            mainToolbar.Settings.AllowDockRight = Infragistics.Win.DefaultableBoolean.False;
            mainToolbar.Settings.AllowDockTop = Infragistics.Win.DefaultableBoolean.False;
            mainToolbar.Settings.AllowFloating = Infragistics.Win.DefaultableBoolean.True;
            mainToolbar.Settings.AllowHiding = Infragistics.Win.DefaultableBoolean.False;
            mainToolbar.Text = "mainToolbar";
            mainToolbar.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            exitTool});
            this.utm.Toolbars.AddRange(new Infragistics.Win.UltraWinToolbars.UltraToolbar[] {
            mainToolbar});
            this.utm.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            exitToolBtn});
            appearance1.Image = global::LanvoNo.SmartBudget.Forms.Properties.Resources.exit;
            this.utm.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.utm_ToolClick);
            exitToolBtn.SharedProps.AppearancesSmall.Appearance = appearance1;
            exitToolBtn.SharedProps.Caption = "Выход";
            // 
            // _FormOperationJournal_Toolbars_Dock_Area_Left
            // 
            this._FormOperationJournal_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._FormOperationJournal_Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(229)))), ((int)(((byte)(215)))));
            this._FormOperationJournal_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
            this._FormOperationJournal_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
            this._FormOperationJournal_Toolbars_Dock_Area_Left.Location = new System.Drawing.Point(0, 51);
            this._FormOperationJournal_Toolbars_Dock_Area_Left.Name = "_FormOperationJournal_Toolbars_Dock_Area_Left";
            this._FormOperationJournal_Toolbars_Dock_Area_Left.Size = new System.Drawing.Size(0, 251);
            this._FormOperationJournal_Toolbars_Dock_Area_Left.ToolbarsManager = this.utm;
            // 
            // _FormOperationJournal_Toolbars_Dock_Area_Right
            // 
            this._FormOperationJournal_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._FormOperationJournal_Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(229)))), ((int)(((byte)(215)))));
            this._FormOperationJournal_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
            this._FormOperationJournal_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
            this._FormOperationJournal_Toolbars_Dock_Area_Right.Location = new System.Drawing.Point(485, 51);
            this._FormOperationJournal_Toolbars_Dock_Area_Right.Name = "_FormOperationJournal_Toolbars_Dock_Area_Right";
            this._FormOperationJournal_Toolbars_Dock_Area_Right.Size = new System.Drawing.Size(0, 251);
            this._FormOperationJournal_Toolbars_Dock_Area_Right.ToolbarsManager = this.utm;
            // 
            // _FormOperationJournal_Toolbars_Dock_Area_Top
            // 
            this._FormOperationJournal_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._FormOperationJournal_Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(229)))), ((int)(((byte)(215)))));
            this._FormOperationJournal_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
            this._FormOperationJournal_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
            this._FormOperationJournal_Toolbars_Dock_Area_Top.Location = new System.Drawing.Point(0, 0);
            this._FormOperationJournal_Toolbars_Dock_Area_Top.Name = "_FormOperationJournal_Toolbars_Dock_Area_Top";
            this._FormOperationJournal_Toolbars_Dock_Area_Top.Size = new System.Drawing.Size(485, 51);
            this._FormOperationJournal_Toolbars_Dock_Area_Top.ToolbarsManager = this.utm;
            // 
            // _FormOperationJournal_Toolbars_Dock_Area_Bottom
            // 
            this._FormOperationJournal_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._FormOperationJournal_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(229)))), ((int)(((byte)(215)))));
            this._FormOperationJournal_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            this._FormOperationJournal_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
            this._FormOperationJournal_Toolbars_Dock_Area_Bottom.Location = new System.Drawing.Point(0, 302);
            this._FormOperationJournal_Toolbars_Dock_Area_Bottom.Name = "_FormOperationJournal_Toolbars_Dock_Area_Bottom";
            this._FormOperationJournal_Toolbars_Dock_Area_Bottom.Size = new System.Drawing.Size(485, 0);
            this._FormOperationJournal_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.utm;
            // 
            // FormOperationJournal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(485, 325);
            this.Controls.Add(this.journalGrid);
            this.Controls.Add(this._FormOperationJournal_Toolbars_Dock_Area_Left);
            this.Controls.Add(this._FormOperationJournal_Toolbars_Dock_Area_Right);
            this.Controls.Add(this._FormOperationJournal_Toolbars_Dock_Area_Top);
            this.Controls.Add(this._FormOperationJournal_Toolbars_Dock_Area_Bottom);
            this.Controls.Add(this.statusBar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormOperationJournal";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Журнал операций";
            this.Load += new System.EventHandler(this.FormOperationJournal_Load);
            ((System.ComponentModel.ISupportInitialize)(this.journalGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.utm)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
