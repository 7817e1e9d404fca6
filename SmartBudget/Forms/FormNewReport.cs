/*
 * Hosts a report in an MDI child window: a two-column parameter grid fills the form and a toolbars
 * manager docks on it. Parameter rows come in through AddParameter and tools through Toolbars. A
 * tool click runs the plugin named in the tool's Tag and gives this form to every plugin argument
 * named FORM, so the plugin can work with it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using LanvoNo.SmartBudget.KSBase;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Форма отчета: панель инструментов отчета (плагины с параметром FORM, например PrintReport)
    /// и параметры, которые на нее выводит ReportClass (варианты, общие контролы, деревья, отборы).
    /// </summary>
    public class FormNewReport : BaseMDIChildForm
    {
        private readonly UltraToolbarsManager m_toolbars = new UltraToolbarsManager();
        /// <summary>
        /// ColumnCount 2 plus adding the caption before the editor means each AddParameter call
        /// fills one row, with the caption in column 0 and the editor in column 1.
        /// </summary>
        private readonly TableLayoutPanel m_parameters = new TableLayoutPanel();

        public FormNewReport()
        {
            Name = "FormNewReport";
            Text = "Отчет";
            Size = new Size(520, 360);
            m_parameters.Dock = DockStyle.Fill;
            m_parameters.ColumnCount = 2;
            m_parameters.AutoScroll = true;
            m_parameters.Padding = new Padding(8);
            // Captions get a fixed 180 pixels; editors take the rest of the width.
            m_parameters.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 180));
            m_parameters.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            Controls.Add(m_parameters);
            m_toolbars.DockWithinContainer = this;
            m_toolbars.ToolClick += Toolbars_ToolClick;
        }

        /// <summary>
        /// Отчет, выведенный на форму (его строит плагин PrintReport)
        /// </summary>
        public ReportClass Report { get; set; }

        /// <summary>
        /// Панели инструментов формы
        /// </summary>
        public UltraToolbarsManager Toolbars
        {
            get { return m_toolbars; }
        }

        /// <summary>
        /// Имя последнего построенного файла отчета
        /// </summary>
        public string ReportFile { get; set; }

        /// <summary>
        /// Строка параметра: подпись и элемент ввода
        /// </summary>
        public void AddParameter(string caption, Control editor)
        {
            // A null editor throws here, before either control is added.
            editor.Dock = DockStyle.Top;
            m_parameters.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left | AnchorStyles.Top });
            m_parameters.Controls.Add(editor);
        }

        /// <summary>
        /// Вызов плагина инструмента панели (параметр FORM — эта форма)
        /// </summary>
        private void Toolbars_ToolClick(object sender, ToolClickEventArgs e)
        {
            string pluginName;
            // Convert.ToString turns a null Tag into an empty string before the plugin name is
            // parsed from it.
            Utils.ExtractPluginArguments(Convert.ToString(m_toolbars.Tools[e.Tool.Key].Tag), out pluginName);
            IPluginInterface plugin = AssemblyHandler.GetPluginInterface(pluginName);
            // An unknown plugin and a plugin lacking CallParametersAttribute both leave parms null
            // and end in the same error branch.
            var parms = plugin == null ? null
                : (CallParametersAttribute)Attribute.GetCustomAttribute(plugin.GetType(), typeof(CallParametersAttribute));
            if (parms == null)
            {
                ClientLogger.Error(string.Format("Интерфейс не найден [{0}].", pluginName));
                MessageBox.Show("Ошибка вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Values line up with the comma-separated names. Only FORM, ignoring case and
            // surrounding spaces, is filled; the rest stay null. Example: "Filter, form" gives
            // {null, this}.
            string[] names = parms.methodParams.Split(',');
            var values = new object[names.Length];
            for (int i = 0; i < names.Length; i++)
                if (names[i].Trim().ToUpper() == "FORM")
                    values[i] = this;
            try
            {
                ClientLogger.Debug(string.Format("Вызов плагина [{0}] из формы отчета", pluginName));
                // Exceptions from the plugin are logged and shown here rather than passed on.
                plugin.Execute(values);
            }
            catch (Exception ex)
            {
                ClientLogger.Error(string.Format("Ошибка вызова модуля [{0}].", pluginName), ex);
                MessageBox.Show("Ошибка вызова модуля.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
