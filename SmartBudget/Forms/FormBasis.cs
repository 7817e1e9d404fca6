/*
 * Edits one basis table of a document in its own window. The constructor resolves the table alias
 * from a number and takes a copy of its data. The Load handler builds a schema from that copy and
 * loads it asynchronously, and the completion callback builds the editor document inside the
 * panel. Toolbar clicks add or delete rows in the editor, or write it back through SaveValues,
 * which is the only place the source document is changed.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.Forms.Properties;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Service;
using Infragistics.Win;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinStatusBar;

namespace LanvoNo.SmartBudget.Forms
{
    public class FormBasis: BoundsStorableForm
    {
        #region Поля

        private readonly IDocument m_doc;
        private readonly string m_basisAlias;
        /// <summary>
        /// Copy taken in the constructor; it feeds both the schema and the editor's initial values.
        /// </summary>
        private readonly DataTable m_basisData;
        private BasisesSchema m_basisesSchema;

        StatusBarManager m_statusmanager;
        /// <summary>
        /// Stays null until the schema has loaded, so the toolbar actions do nothing before then
        /// and Save returns false.
        /// </summary>
        private BasisesDocument m_basisDoc;

        private IContainer components;
        private UltraToolbarsManager utm;
        private UltraToolbarsDockArea _FormBasis_Toolbars_Dock_Area_Left;
        private UltraToolbarsDockArea _FormBasis_Toolbars_Dock_Area_Right;
        private UltraToolbarsDockArea _FormBasis_Toolbars_Dock_Area_Top;
        private UltraToolbarsDockArea _FormBasis_Toolbars_Dock_Area_Bottom;
        private ImageList imageList;
        internal UltraStatusBar statusBar;
        private Panel panel;
     
        #endregion

        #region Конструкторы

        public FormBasis(IDocument doc, int basisNum)
        {
            ClientLogger.Debug("Создание экземпляра формы оснований");
            if (doc == null) throw new ArgumentNullException("doc", "Передан не инициализированный документ");

            InitializeComponent();
            LoadBounds();
            
            m_doc = doc;
            // The number is turned into text and resolved to an alias, which keys the copied
            // table, the relation lookup and every row coordinate.
            m_basisAlias = m_doc.Schema.ResolveAlias(basisNum.ToString());
            m_basisData = m_doc.GetDataTableCopy(m_basisAlias);
            
               
        }
        #endregion
        #region Обработчики событий

        private void FormBasis_Load(object sender, EventArgs e)
        {
            GridUtilities.LocalizeUltraGridStrings();
            
            
            m_statusmanager = new StatusBarManager(statusBar,null);
            m_basisesSchema = new BasisesSchema(m_basisAlias,m_basisData);
            
            ObjectManager lm = ObjectManager.PrepareManager(m_basisesSchema);
            // With no manager the form stays empty and m_basisDoc remains null.
            if (lm == null)
                return;
            lm.Loaded += SchemaLoadComplete;
            lm.LoadAsync();
            m_statusmanager.ShowProgress = true;
            m_statusmanager.StartProgress("Загрузка схемы оснований",true,false);
        }
        private void SchemaLoadComplete(ILoadResult managedObject, object data)
        {
            m_statusmanager.ShowProgress = false;
            // When an error is reported the editor is not built.
            if (CommonUtils.ShowErrMsg(managedObject, "Не удалось загрузить схему оснований.")) return;
            // The editor must be initialised, drawn into the panel and given the copied values
            // before FillDocument shows them.
            m_basisDoc = new BasisesDocument(m_basisesSchema);
            m_basisDoc.Init();
            m_basisDoc.Draw(panel, true);
            m_basisDoc.LoadBasisValues(m_basisData);
            m_basisDoc.FillDocument();
        }

        private void AddNewLine()
        {
            if (m_basisDoc == null) return;
            // The row is added to the editor only; the source document is untouched until Save.
            m_basisDoc.AddRow(new DataCoordinates(m_basisAlias,""));
        }
        private void RemLine()
        {
            if (m_basisDoc == null) return;
            m_basisDoc.DeleteRow(new DataCoordinates(m_basisAlias, ""));
        }
        private void utm_ToolClick(object sender, ToolClickEventArgs e)
        {
            switch (e.Tool.Key) 
            {
                case "SAVE":
                    // The form closes only when saving succeeds, so a failed save leaves the edits
                    // open.
                    if (SaveValues())
                        Close();
                    break;
                case "ADD_LINE":
                    AddNewLine();
                    break;
                case "DEL_LINE":
                    RemLine();
                    break;
                case "EXIT":
                    Close();
                    break;
            }
        }

        private void FormBasis_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs on every close, including the Close after a successful save.
            SaveBounds();

        }
        #endregion
        #region Проц. для работы с основаниями
        private bool SaveValues()
        {
            if (m_basisDoc == null) return false;
            try
            {
                // The source rows are cleared first, so the table is rebuilt from the editor's
                // rows; if clearing fails nothing is written.
                if (!m_doc.ClearRows(m_basisAlias))
                {
                    ClientLogger.Error("Не удалось удалить значения из таблицы оснований");
                    return false;
                    
                }
                MultiRowCoord coordinates = new MultiRowCoord(m_basisAlias, "");
                int rowCount = m_basisDoc.GetRowCount(m_basisAlias);
                // Only the column names of this table are used, as the list of fields to copy for
                // each row.
                DataTable docStructure = m_basisDoc.GetDataTableCopy(1);
                
                for (int i = 0; i < rowCount; i++)
                {
                    if (!m_doc.AddRow(coordinates))
                    {
                        ClientLogger.Error("Ошибка добавления ряда в таблицу оснований");
                        return false;
                    }
                    // RowNum is set after AddRow, so with two editor rows the order is: add, write
                    // row 0, add, write row 1.
                    coordinates.RowNum = i;
                   
                    foreach (DataColumn column in docStructure.Columns)
                    {
                        coordinates.Field = column.ColumnName;

                        // A column is copied only if the source table has it. The relation's child
                        // field is skipped, so it is not overwritten with the editor's value.
                        if (m_doc.HasColumn(coordinates) &&
                            !m_doc.Schema.Relations[m_basisAlias].ChildField.Equals(
                                column.ColumnName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            m_doc.SetValue(coordinates, m_basisDoc.GetValue(coordinates));
                        }

                    }
                }
                return true;
            }
            catch(Exception ex)
            {
                // Any exception is logged and shown, and false keeps the form open.
                ClientLogger.Error("Ошибка сохранения значений оснований", ex);
                MessageBox.Show("Ошибка сохранения значений оснований", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        #endregion

        #region Код дизайнера

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                // components owns the toolbar manager and the image list.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The tool keys here must match the cases in utm_ToolClick. Images are referenced by their
        /// imageList key names.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            UltraToolbar mainToolbar = new UltraToolbar("MainToolbar");
            ButtonTool toolbarSave = new ButtonTool("SAVE");
            ButtonTool toolbarAddLine = new ButtonTool("ADD_LINE");
            ButtonTool toolbarDelLine = new ButtonTool("DEL_LINE");
            ButtonTool toolbarExit = new ButtonTool("EXIT");
            ButtonTool addLineTool = new ButtonTool("ADD_LINE");
            Infragistics.Win.Appearance addLineAppearance = new Infragistics.Win.Appearance();
            ButtonTool delLineTool = new ButtonTool("DEL_LINE");
            Infragistics.Win.Appearance delLineAppearance = new Infragistics.Win.Appearance();
            ButtonTool exitTool = new ButtonTool("EXIT");
            Infragistics.Win.Appearance exitAppearance = new Infragistics.Win.Appearance();
            ButtonTool saveTool = new ButtonTool("SAVE");
            Infragistics.Win.Appearance saveAppearance = new Infragistics.Win.Appearance();
            UltraStatusPanel statusPanel = new UltraStatusPanel();
            UltraStatusPanel progressPanel = new UltraStatusPanel();
            UltraStatusPanel periodPanel = new UltraStatusPanel();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormBasis));
            utm = new UltraToolbarsManager(components);
            imageList = new ImageList(components);
            _FormBasis_Toolbars_Dock_Area_Left = new UltraToolbarsDockArea();
            _FormBasis_Toolbars_Dock_Area_Right = new UltraToolbarsDockArea();
            _FormBasis_Toolbars_Dock_Area_Top = new UltraToolbarsDockArea();
            _FormBasis_Toolbars_Dock_Area_Bottom = new UltraToolbarsDockArea();
            statusBar = new UltraStatusBar();
            panel = new Panel();
            ((ISupportInitialize)utm).BeginInit();
            SuspendLayout();
            // 
            // utm
            // 
            utm.DesignerFlags = 1;
            utm.DockWithinContainer = this;
            utm.ImageListSmall = imageList;
            utm.LockToolbars = true;
            utm.RuntimeCustomizationOptions = RuntimeCustomizationOptions.None;
            utm.ShowFullMenusDelay = 500;
            utm.ShowQuickCustomizeButton = false;
            utm.Style = ToolbarStyle.Office2003;
            mainToolbar.DockedColumn = 0;
            mainToolbar.DockedRow = 0;
            mainToolbar.Text = "MainToolbar";
            toolbarAddLine.InstanceProps.IsFirstInGroup = true;
            toolbarExit.InstanceProps.IsFirstInGroup = true;
            mainToolbar.Tools.AddRange(new ToolBase[] { toolbarSave, toolbarAddLine, toolbarDelLine, toolbarExit });
            utm.Toolbars.AddRange(new UltraToolbar[] { mainToolbar });
            utm.ToolbarSettings.AllowCustomize = DefaultableBoolean.False;
            utm.ToolbarSettings.AllowFloating = DefaultableBoolean.False;
            utm.ToolbarSettings.AllowHiding = DefaultableBoolean.False;
            addLineAppearance.Image = "add_element.ico";
            addLineTool.SharedProps.AppearancesSmall.Appearance = addLineAppearance;
            addLineTool.SharedProps.Caption = "Добавить";
            delLineAppearance.Image = "delete_element.ico";
            delLineTool.SharedProps.AppearancesSmall.Appearance = delLineAppearance;
            delLineTool.SharedProps.Caption = "Удалить";
            exitAppearance.Image = "exit.ico";
            exitTool.SharedProps.AppearancesSmall.Appearance = exitAppearance;
            exitTool.SharedProps.Caption = "Выход";
            saveAppearance.Image = Properties.Resources.Save;
            saveTool.SharedProps.AppearancesSmall.Appearance = saveAppearance;
            saveTool.SharedProps.Caption = "Сохранить";
            utm.Tools.AddRange(new ToolBase[] { addLineTool, delLineTool, exitTool, saveTool });
            utm.ToolClick += new ToolClickEventHandler(utm_ToolClick);
            // 
            // imageList
            // 
            imageList.ImageStream = (ImageListStreamer)resources.GetObject("imageList.ImageStream");
            imageList.TransparentColor = Color.Transparent;
            imageList.Images.SetKeyName(0, "add_element.ico");
            imageList.Images.SetKeyName(1, "add_element_d.ico");
            imageList.Images.SetKeyName(2, "delete_element.ico");
            imageList.Images.SetKeyName(3, "delete_element_d.ico");
            imageList.Images.SetKeyName(4, "exit.ico");
            imageList.Images.SetKeyName(5, "Exit_d.ico");
            // 
            // _FormBasis_Toolbars_Dock_Area_Left
            // 
            _FormBasis_Toolbars_Dock_Area_Left.AccessibleRole = AccessibleRole.Grouping;
            _FormBasis_Toolbars_Dock_Area_Left.BackColor = Color.FromArgb(229, 229, 215);
            _FormBasis_Toolbars_Dock_Area_Left.DockedPosition = DockedPosition.Left;
            _FormBasis_Toolbars_Dock_Area_Left.ForeColor = SystemColors.ControlText;
            _FormBasis_Toolbars_Dock_Area_Left.Location = new Point(0, 26);
            _FormBasis_Toolbars_Dock_Area_Left.Name = "_FormBasis_Toolbars_Dock_Area_Left";
            _FormBasis_Toolbars_Dock_Area_Left.Size = new Size(0, 211);
            _FormBasis_Toolbars_Dock_Area_Left.ToolbarsManager = utm;
            // 
            // _FormBasis_Toolbars_Dock_Area_Right
            // 
            _FormBasis_Toolbars_Dock_Area_Right.AccessibleRole = AccessibleRole.Grouping;
            _FormBasis_Toolbars_Dock_Area_Right.BackColor = Color.FromArgb(229, 229, 215);
            _FormBasis_Toolbars_Dock_Area_Right.DockedPosition = DockedPosition.Right;
            _FormBasis_Toolbars_Dock_Area_Right.ForeColor = SystemColors.ControlText;
            _FormBasis_Toolbars_Dock_Area_Right.Location = new Point(512, 26);
            _FormBasis_Toolbars_Dock_Area_Right.Name = "_FormBasis_Toolbars_Dock_Area_Right";
            _FormBasis_Toolbars_Dock_Area_Right.Size = new Size(0, 211);
            _FormBasis_Toolbars_Dock_Area_Right.ToolbarsManager = utm;
            // 
            // _FormBasis_Toolbars_Dock_Area_Top
            // 
            _FormBasis_Toolbars_Dock_Area_Top.AccessibleRole = AccessibleRole.Grouping;
            _FormBasis_Toolbars_Dock_Area_Top.BackColor = Color.FromArgb(229, 229, 215);
            _FormBasis_Toolbars_Dock_Area_Top.DockedPosition = DockedPosition.Top;
            _FormBasis_Toolbars_Dock_Area_Top.ForeColor = SystemColors.ControlText;
            _FormBasis_Toolbars_Dock_Area_Top.Location = new Point(0, 0);
            _FormBasis_Toolbars_Dock_Area_Top.Name = "_FormBasis_Toolbars_Dock_Area_Top";
            _FormBasis_Toolbars_Dock_Area_Top.Size = new Size(512, 26);
            _FormBasis_Toolbars_Dock_Area_Top.ToolbarsManager = utm;
            // 
            // _FormBasis_Toolbars_Dock_Area_Bottom
            // 
            _FormBasis_Toolbars_Dock_Area_Bottom.AccessibleRole = AccessibleRole.Grouping;
            _FormBasis_Toolbars_Dock_Area_Bottom.BackColor = Color.FromArgb(229, 229, 215);
            _FormBasis_Toolbars_Dock_Area_Bottom.DockedPosition = DockedPosition.Bottom;
            _FormBasis_Toolbars_Dock_Area_Bottom.ForeColor = SystemColors.ControlText;
            _FormBasis_Toolbars_Dock_Area_Bottom.Location = new Point(0, 237);
            _FormBasis_Toolbars_Dock_Area_Bottom.Name = "_FormBasis_Toolbars_Dock_Area_Bottom";
            _FormBasis_Toolbars_Dock_Area_Bottom.Size = new Size(512, 0);
            _FormBasis_Toolbars_Dock_Area_Bottom.ToolbarsManager = utm;
            // 
            // statusBar
            // 
            statusBar.Location = new Point(0, 237);
            statusBar.Name = "statusBar";
            statusPanel.Key = "status";
            statusPanel.SizingMode = PanelSizingMode.Automatic;
            progressPanel.Key = "progress";
            progressPanel.ProgressBarInfo.Maximum = 500;
            progressPanel.Style = PanelStyle.Progress;
            progressPanel.Width = 300;
            periodPanel.Key = "period";
            periodPanel.SizingMode = PanelSizingMode.Automatic;
            periodPanel.ToolTipText = "Расчетный период";
            periodPanel.WrapText = DefaultableBoolean.False;
            statusBar.Panels.AddRange(new UltraStatusPanel[] { statusPanel, progressPanel, periodPanel });
            statusBar.Size = new Size(512, 23);
            statusBar.TabIndex = 36;
            statusBar.Text = "statusBar";
            statusBar.ViewStyle = Infragistics.Win.UltraWinStatusBar.ViewStyle.Office2003;
            // 
            // panel
            // 
            panel.Dock = DockStyle.Fill;
            panel.Location = new Point(0, 26);
            panel.Name = "panel";
            panel.Size = new Size(512, 211);
            panel.TabIndex = 37;
            // 
            // FormBasis
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(512, 260);
            Controls.Add(panel);
            Controls.Add(_FormBasis_Toolbars_Dock_Area_Left);
            Controls.Add(_FormBasis_Toolbars_Dock_Area_Right);
            Controls.Add(_FormBasis_Toolbars_Dock_Area_Top);
            Controls.Add(_FormBasis_Toolbars_Dock_Area_Bottom);
            Controls.Add(statusBar);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MinimumSize = new Size(450, 200);
            Name = "FormBasis";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Основания";
            Load += new EventHandler(FormBasis_Load);
            FormClosing += new FormClosingEventHandler(FormBasis_FormClosing);
            ((ISupportInitialize)utm).EndInit();
            ResumeLayout(false);
        }

        #endregion

    }
}
