/*
 * Shows the state of a personal account. On Load the form builds a schema for DOCUMENT_LS_STATE
 * and loads it through ObjectManager, closing with an error message if that fails. Otherwise an
 * LsDocument is drawn on the top panel, initialized and filled, and after each evaluation its
 * results are bound to the grid. The Excel button runs an export plugin that asks this form for
 * the grid, grid code and header data through ArgResolver.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.DocumentClasses;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Service;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Состояние лицевого счета (плагин ExecLS): панель LsDocument (счет, дата, кнопка вычисления),
    /// грид состояния и вывод его в Excel (плагин ExportAccStateExcel: GRID, CODE, EXPORT_DATA).
    /// </summary>
    public class FormLsState : Form
    {
        #region Константы

        private const string LsObjectCode = "DOCUMENT_LS_STATE";
        private const string ExcelPlugin = "SmartBudget.ExportAccStateExcel";

        #endregion

        #region Поля

        private LsDocument m_document;
        private Panel m_panel;
        private UltraGrid m_grid;

        #endregion

        public FormLsState()
        {
            InitializeComponent();
            Load += FormLsState_Load;
        }

        /// <summary>
        /// Документ лицевого счета
        /// </summary>
        public LsDocument Document
        {
            get { return m_document; }
        }

        #region Обработчики

        private void FormLsState_Load(object sender, EventArgs e)
        {
            var schema = new DocumentSchema(LsObjectCode);
            ObjectManager manager = ObjectManager.PrepareManager(schema);
            // A null manager and a null result from Load both count as failure.
            if (manager == null || manager.Load() == null)
            {
                CommonUtils.ShowErrMsg(schema, "Ошибка загрузки схемы состояния ЛС");
                // Close is queued with BeginInvoke, so it runs after the Load handler returns
                // instead of inside it.
                BeginInvoke(new MethodInvoker(Close));
                return;
            }
            m_document = new LsDocument(schema);
            // кнопку вычисления отображение находит среди нарисованных элементов
            m_document.Draw(m_panel, false);
            m_document.Init();
            m_document.FillDocument("");
            // The wait cursor set before evaluation is reset in the AfterEvaluate handler.
            m_document.BeforeEvaluate += delegate { Cursor = Cursors.WaitCursor; };
            m_document.AfterEvaluate += delegate
                                            {
                                                Cursor = Cursors.Default;
                                                // The grid is rebound after every evaluation, so it
                                                // always reflects the latest results.
                                                m_document.BindGrid(m_grid);
                                            };
        }

        private void ExcelButton_Click(object sender, EventArgs e)
        {
            // The plugin receives no fixed arguments and pulls its values through ArgResolver.
            Utils.ExecutePlugin(ExcelPlugin, null, ArgResolver);
        }

        /// <summary>
        /// Аргументы плагинов формы: грид, код грида и {дата, счет, наименование счета}
        /// </summary>
        public object ArgResolver(string arg, string pressedToolKey, string[] args)
        {
            // The alias that the schema resolves for "0" supplies the coordinates of the date and
            // account fields.
            string alias = m_document.Schema.ResolveAlias("0");
            switch (arg)
            {
                case "GRID": return m_grid;
                case "CODE": return m_document.GetGridCode();
                // Returns three strings. A DateTime date is formatted dd.MM.yyyy, and any other
                // value goes through Convert.ToString, which gives an empty string for null.
                case "EXPORT_DATA":
                    object date = m_document.GetValue(new DataCoordinates(alias, "DDATE"));
                    return new[]
                               {
                                   date is DateTime ? ((DateTime)date).ToString("dd.MM.yyyy") : Convert.ToString(date),
                                   m_document.GetText(new DataCoordinates(alias, "CACCOUNT")),
                                   m_document.GetText(new DataCoordinates(alias, "CACCOUNT_NAME"))
                               };
            }
            // Any argument name not handled above resolves to null.
            return null;
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// The grid is added first, so it fills the space left between the bottom Excel button and
        /// the top document panel.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            m_panel = new Panel { Name = "panel", Dock = DockStyle.Top, Height = 100 };
            var excelButton = new Button { Name = "excelButton", Text = "В Excel", Dock = DockStyle.Bottom, Height = 28 };
            excelButton.Click += ExcelButton_Click;
            m_grid = new UltraGrid { Name = "grid", Dock = DockStyle.Fill };
            Controls.AddRange(new Control[] { m_grid, excelButton, m_panel });
            ClientSize = new Size(760, 420);
            Name = "FormLsState";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Состояние лицевого счета";
            ResumeLayout(false);
        }

        #endregion
    }
}
