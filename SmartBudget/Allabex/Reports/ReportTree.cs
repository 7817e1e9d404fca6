using System;

namespace Allabex.Reports
{
    /// <summary>
    /// Дерево (иерархия группировки) отчета: выбранный узел и запись настройки, в которую он сохраняется.
    /// Передается между клиентом и сервером в составе ReportControls (XmlSerializer).
    /// </summary>
    public class ReportTree
    {
        private int m_selected_link;
        private string m_selected_name;
        /// <summary>
        /// Enabled defaults to true, so XML without an Enabled element deserializes as an available
        /// tree.
        /// </summary>
        private bool m_enabled = true;
        /// <summary>
        /// LinkForSave and SelectedLink stay 0 when their elements are absent.
        /// </summary>
        private int m_link_for_save;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor.
        /// </summary>
        public ReportTree()
        {

        }

        /// <summary>
        /// Линк выбранного варианта дерева
        /// </summary>
        public int SelectedLink
        {
            get { return m_selected_link; }
            set { m_selected_link = value; }
        }

        /// <summary>
        /// Наименование выбранного варианта дерева
        /// </summary>
        public string SelectedName
        {
            get { return m_selected_name; }
            set { m_selected_name = value; }
        }

        /// <summary>
        /// Дерево доступно пользователю (выбор сохраняется только у доступного)
        /// </summary>
        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        /// <summary>
        /// Линк настройки (object_var_values.link_up), в которую сохраняется выбранный вариант
        /// </summary>
        public int LinkForSave
        {
            get { return m_link_for_save; }
            set { m_link_for_save = value; }
        }
    }
}
