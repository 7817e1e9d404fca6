/*
 * Builds a report filter description from database rows. The main constructor reads the filter row
 * and turns an optional table of selected records into a comma-separated id list, a display text
 * and a checked flag. It then reads the dictionary, code and extra parameters from property rows
 * in one of two layouts, chosen by squeryType. Certain dictionary codes then make the filter
 * required and set Own. SetSqueryProperty can later refresh the selection from a new links table
 * and store a selected link. The remaining members are plain accessors over the same fields.
 */
using System;
using System.Data;
using System.Linq;

namespace Allabex.Reports
{
    public class ReportOtbor
    {
        private int m_link;
        private int m_otbor_selected;
        private string m_name;
        private int m_orders;
        private int m_link_self;
        private int m_link_state;

        private string m_otbor_dictionary;
        private string m_otbor_code;
        private string m_otbor_close_code;
        private string m_otbor_open_code;
        private string m_otbor_parameters;

        //Value to show 'Otbora'
        private string m_otbor_value;
        /// <summary>
        /// Comma-separated record ids. It starts empty so the constructor can append to it, and it
        /// stays empty when no links table is given.
        /// </summary>
        private string m_otbor_links = String.Empty;
        /// <summary>
        /// True only when the links table had at least one row.
        /// </summary>
        private bool m_otbor_check;

        private bool fill;
        private bool m_enabled = true;
        private bool m_required;
        /// <summary>
        /// Stays -1 unless the constructor sees one of the account-type dictionaries and the name
        /// lacks "бюджет"; it is then set to 1.
        /// </summary>
        private int m_own = -1;

        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public bool Required
        {
            get { return m_required; }
            set { m_required = value; }
        }

        public int Own
        {
            get { return m_own; }
            set { m_own = value; }
        }

        public ReportOtbor()
        {

        }

        public ReportOtbor(DataRow otbor, DataRow[] otborProperties, bool squeryType, DataTable links, DataRow dictParam)
        {
            // On missing input the error is logged and the object keeps its defaults: Enabled is
            // true, Own is -1, and every string field except SelectedLinks is null.
            if (otbor == null || otborProperties == null || otborProperties.Length == 0)
            {
                Loggers.Logger.Error("Данные по контролу отчета незаполнены!");
                return;
            }

            m_link = Convert.ToInt32(otbor["link"]);
            m_name = otbor["name"].ToString();
            m_orders = Convert.ToInt32(otbor["orders"]);
            m_link_self = Convert.ToInt32(otbor["link_self"]);

            if (links != null)
            {
                string selected = String.Format("Отобрано элементов:{0}", links.Rows.Count);
                if (links.Rows.Count == 0)
                    selected = "Не отобрано";

                m_otbor_value = selected;

                m_otbor_check = links.Rows.Count > 0;

                // For records 5, 7 and 9 this builds "5,7,9,". TrimEnd drops the final comma to
                // give "5,7,9", and Value becomes "Отобрано элементов:3".
                foreach (DataRow row in links.Rows)
                {
                    m_otbor_links += row["record"] + ",";
                }

                m_otbor_links = m_otbor_links.TrimEnd(',');
            }
            else
            {
                m_otbor_value = "Не отобрано";
                m_otbor_check = false;
            }

            // The squery layout also reads link_state. Either layout must run before the
            // dictionary checks below, because they depend on DictCode.
            if (squeryType)
            {
                m_link_state = Convert.ToInt32(otbor["link_state"]);
                SetSqueryOtborProperty(otborProperties);
            }
            else
                SetQueryOtborProperty(otborProperties);

            // The dictionary comparison is trimmed and case-insensitive. The name test lowercases
            // first, so a name starting "Бюджетный" also leaves Own and Required unchanged.
            if (m_otbor_dictionary.Trim().ToUpper() == "DICTIONARY_PERSONAL_ACCOUNT" || m_otbor_dictionary.Trim().ToUpper() == "DICTIONARY_ACCOUNT" || m_otbor_dictionary.Trim().ToUpper() == "DICTIONARY_CORR")
            {
                if (m_name.ToLower().IndexOf("бюджет") == -1)
                {
                    m_own = 1;
                    m_required = true;
                }
            }

            if (m_otbor_dictionary.Trim().ToUpper() == "DICTIONARY_BACCOUNT")
            {
                m_required = true;
            }

            // Open and close codes come from the separate dictionary parameter row, not from the
            // property rows.
            m_otbor_open_code = dictParam["opencode"].ToString();
            m_otbor_close_code = dictParam["closecode"].ToString();

            fill = true;
        }

        public ReportOtbor(int link)
        {
            m_link = link;
        }

        private void SetQueryOtborProperty(DataRow[] otborProperties)
        {
            // Property codes are matched trimmed and case-insensitively. If a code repeats, the
            // last row wins, and a code that is absent leaves its field null.
            foreach (DataRow row in otborProperties)
            {
                if (row["prop_code"].ToString().Trim().ToUpper() == "QUERY_OTBOR_FIELD")
                    m_otbor_parameters = row["value"].ToString();
                if (row["prop_code"].ToString().Trim().ToUpper() == "QUERY_OTBOR_DICTIONARY_CODE")
                    m_otbor_dictionary = row["value"].ToString();
            }

            // The code depends only on Orders; for example, orders 3 gives "otbor3".
            m_otbor_code = "otbor"+ m_orders.ToString();
        }

        private void SetSqueryOtborProperty(DataRow[] otborProperties)
        {
            foreach (DataRow row in otborProperties)
            {
                // Every "@" is removed from the key and Orders is appended, so "@period" with
                // orders 2 gives "period2". Without a SQUERY_KEY row, Code stays null.
                if (row["prop_code"].ToString().Trim().ToUpper() == "SQUERY_KEY")
                    m_otbor_code=row["value"].ToString().Replace("@","")+m_orders.ToString();

                if (row["prop_code"].ToString().Trim().ToUpper() == "SQUERY_OTBOR_DICTIONARY")
                    m_otbor_dictionary = row["value"].ToString();

                if (row["prop_code"].ToString().Trim().ToUpper() == "SQUERY_DICT_WHERE")
                    m_otbor_parameters = row["value"].ToString();
            }
        }

        /// <summary>
        /// Refreshes the selection by the same rules as the constructor, but clears SelectedLinks
        /// first so repeated calls do not pile up ids. With a null links table, the earlier
        /// SelectedLinks text is kept. The row's link goes into SelectedUserSquery, not Link.
        /// </summary>
        public void SetSqueryProperty(DataRow otbor, DataRow[] otborProperties, DataTable links)
        {
            m_otbor_selected = Convert.ToInt32(otbor["link"]);

            if (links != null)
            {
                string selected = String.Format("Отобрано элементов:{0}", links.Rows.Count);
                if (links.Rows.Count == 0)
                    selected = "Не отобрано";

                m_otbor_value = selected;

                m_otbor_check = links.Rows.Count > 0;
                m_otbor_links = String.Empty;

                foreach (DataRow row in links.Rows)
                {
                    m_otbor_links += row["record"] + ",";
                }

                m_otbor_links = m_otbor_links.TrimEnd(',');
            }
            else
            {
                m_otbor_value = "Не отобрано";
                m_otbor_check = false;
            }
            
        }

        public int Orders
        {
            get { return m_orders; }
            set { m_orders = value; }
        }

        public int Link
        {
            get { return m_link; }
            set { m_link = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Code
        {
            get { return m_otbor_code; }
            set { m_otbor_code = value; }
        }

        public string Value
        {
            get { return m_otbor_value; }
            set { m_otbor_value = value; }
        }

        public string SelectedLinks
        {
            get { return m_otbor_links; }
            set { m_otbor_links = value; }
        }

        public string DictCode
        {
            get { return m_otbor_dictionary; }
            set { m_otbor_dictionary = value; }
        }

        public string AddParametrs
        {
            get { return m_otbor_parameters; }
            set { m_otbor_parameters = value; }
        }

        public string CloseCode
        {
            get { return m_otbor_close_code; }
            set { m_otbor_close_code = value; }
        }

        public string OpenCode
        {
            get { return m_otbor_open_code; }
            set { m_otbor_open_code = value; }
        }
        
        /// <summary>
        /// Set by SetSqueryProperty from the link column of the row it is given.
        /// </summary>
        public int SelectedUserSquery
        {
            get { return m_otbor_selected; }
            set { m_otbor_selected = value; }
        }
    }
}
