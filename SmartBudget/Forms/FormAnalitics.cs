/*
 * Shows a dialog of checkable analytic signs for a document kind and a set of document links. On
 * load it fetches the signs through AnaliticSigns.LoadSigns and lists each row's NAME, ticked when
 * its checked value is "1". Save sends back one pair per row, the tick flag and the row's NOTE,
 * matched by row index. A failed load sets DialogResult to Cancel and a successful save sets Yes.
 */
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using KSCommon.Services;
using LanvoNo.SmartBudget.Classes;
using LanvoNo.SmartBudget.KSCommon;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Ручная установка аналитических признаков документов: признаки вида (DOC_ANALITIC_SELECT) с отметками,
    /// сохранение отметок (DOC_ANALITIC_SAVE). ShowDialog() == Yes — признаки сохранены.
    /// </summary>
    public class FormAnalitics : Form
    {
        private readonly string m_code;
        private readonly string[] m_links;
        private readonly CheckedListBox m_signs = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private DataTable m_table;

        public FormAnalitics(string code, string[] links)
        {
            m_code = code;
            m_links = links;
            Text = "Аналитические признаки";
            Size = new Size(400, 350);
            StartPosition = FormStartPosition.CenterParent;
            var save = new Button { Text = "Сохранить", Dock = DockStyle.Bottom };
            save.Click += delegate { Save(); };
            Controls.Add(m_signs);
            Controls.Add(save);
            Load += delegate { LoadSigns(); };
        }

        private void LoadSigns()
        {
            ServerResult result = AnaliticSigns.LoadSigns(m_code, m_links);
            if (CommonUtils.ShowErrMsg(result, "Ошибка получения аналитических признаков. "))
            {
                DialogResult = DialogResult.Cancel;
                return;
            }
            // Items are added in table row order. Save relies on this to pair list item i with
            // table row i.
            m_table = ((DataSet)((ServerQueryResult)result).D).Tables[0];
            foreach (DataRow row in m_table.Rows)
                m_signs.Items.Add(row["NAME"].ToString(), row["checked"].ToString() == "1");
        }

        private void Save()
        {
            var checks = new List<string[]>();
            for (int i = 0; i < m_table.Rows.Count; i++)
                checks.Add(new[] { m_signs.GetItemChecked(i) ? "1" : "0", m_table.Rows[i]["NOTE"].ToString() });
            if (CommonUtils.ShowErrMsg(AnaliticSigns.SaveSigns(m_code, m_links, checks.ToArray()), "Ошибка сохранения аналитических признаков. "))
                return;
            DialogResult = DialogResult.Yes;
        }
    }
}
