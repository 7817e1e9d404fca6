using System;

namespace Allabex.Reports
{
    /// <summary>
    /// Общий элемент управления отчета (дата, флажок, группа переключателей, список, поле ввода).
    /// Передается между клиентом и сервером в составе ReportControls (XmlSerializer).
    /// </summary>
    public class ReportCommonControl
    {
        private int m_selected_link;
        private string m_value;
        private string m_code;
        private string m_control_type;
        private string m_source;
        /// <summary>
        /// Save and Enabled start as true, so XML without these elements yields an enabled control
        /// whose value is saved.
        /// </summary>
        private bool m_save = true;
        private bool m_enabled = true;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor. Field initializers run before
        /// it, so every element absent from the XML keeps its default: 0, null or true.
        /// </summary>
        public ReportCommonControl()
        {

        }

        /// <summary>
        /// Линк записи, в которую сохраняется значение (object_var_values.link_up, свойство SQUERY_NASTR_VALUE)
        /// </summary>
        public int SelectedLink
        {
            get { return m_selected_link; }
            set { m_selected_link = value; }
        }

        /// <summary>
        /// Значение контрола в сохраняемом виде: "Вкл."/"Выкл." у флажка, элемент Source у группы и списка
        /// </summary>
        public string Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        /// <summary>
        /// Код параметра отчета (по нему сопоставляются пары "код=значение" настроек)
        /// </summary>
        public string Code
        {
            get { return m_code; }
            set { m_code = value; }
        }

        /// <summary>
        /// Тип контрола: CHECKBOX, OPTIONGROUP, COMBOBOX, ...
        /// </summary>
        public string ControlType
        {
            get { return m_control_type; }
            set { m_control_type = value; }
        }

        /// <summary>
        /// Значения группы переключателей или списка через запятую
        /// </summary>
        public string Source
        {
            get { return m_source; }
            set { m_source = value; }
        }

        /// <summary>
        /// Сохранять значение в настройках пользователя
        /// </summary>
        public bool Save
        {
            get { return m_save; }
            set { m_save = value; }
        }

        /// <summary>
        /// Enabled carries no XML attribute, so it is written under its own property name like the
        /// other members.
        /// </summary>
        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }
    }
}
