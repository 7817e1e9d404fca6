using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Allabex.Reports
{
    /// <summary>
    /// Элементы управления отчета: деревья группировки, общие контролы и отборы.
    /// Клиент передает его серверу упакованным (Misc.SerializeAndCompress, на сервере Misc.UnPackData),
    /// поэтому состав хранится в открытых списках, которые читает и пишет XmlSerializer.
    /// </summary>
    public class ReportControls
    {
        /// <summary>
        /// Пользователь отчета (uid)
        /// </summary>
        public string m_user;

        /// <summary>
        /// The lists start non-null, so a new instance or XML without one of the arrays still gives
        /// empty lists.
        /// </summary>
        private List<ReportTree> m_trees = new List<ReportTree>();
        private List<ReportCommonControl> m_common_controls = new List<ReportCommonControl>();
        private List<ReportOtbor> m_otbors = new List<ReportOtbor>();

        public ReportControls()
        {

        }

        [XmlArray("Trees")]
        [XmlArrayItem("ReportTree")]
        public List<ReportTree> TreeList
        {
            get { return m_trees; }
            // Assigning null stores an empty list instead, so TreeList, Trees() and the other
            // members never return or iterate null.
            set { m_trees = value ?? new List<ReportTree>(); }
        }

        [XmlArray("CommonControls")]
        [XmlArrayItem("ReportCommonControl")]
        public List<ReportCommonControl> CommonControlList
        {
            get { return m_common_controls; }
            set { m_common_controls = value ?? new List<ReportCommonControl>(); }
        }

        [XmlArray("Otbors")]
        [XmlArrayItem("ReportOtbor")]
        public List<ReportOtbor> OtborList
        {
            get { return m_otbors; }
            set { m_otbors = value ?? new List<ReportOtbor>(); }
        }

        /// <summary>
        /// Деревья отчета в порядке их следования на форме
        /// </summary>
        public ReportTree[] Trees()
        {
            // ToArray copies the list, so changing the returned array leaves the list intact. The
            // elements are the same objects, though, so edits to an element show through.
            return m_trees.ToArray();
        }

        /// <summary>
        /// Общие контролы отчета
        /// </summary>
        public ReportCommonControl[] CommonControls()
        {
            return m_common_controls.ToArray();
        }

        /// <summary>
        /// Отборы отчета
        /// </summary>
        public ReportOtbor[] Otbors()
        {
            return m_otbors.ToArray();
        }
    }
}
