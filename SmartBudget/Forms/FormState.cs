/*
 * Shows plan figures for one of the user's accounts on a chosen date. On load, GetUserInfo fills
 * the account list from the account column of its first table and selects the first entry. Show
 * then calls GetPlan for that account and date and binds the first returned table to the grid.
 * Each step gets the service afresh and stops after a shown error.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using KSCommon.Services;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Исполнение бюджетных обязательств (плагин ExecBO): по лицевому счету пользователя на дату —
    /// роспись, лимиты, кассовый расход и остаток по КБК (StateService: GetUserInfo, GetPlan).
    /// </summary>
    public class FormState : Form
    {
        #region Константы

        /// <summary>
        /// Document code sent with every GetPlan request.
        /// </summary>
        private const string ExecDocCode = "DOCUMENTS_0401060";

        #endregion

        #region Поля

        private ComboBox m_account;
        private DateTimePicker m_date;
        private UltraGrid m_grid;

        #endregion

        public FormState()
        {
            InitializeComponent();
            Load += FormState_Load;
        }

        #region Обработчики

        private void FormState_Load(object sender, EventArgs e)
        {
            ServerGetResult ws = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            if (CommonUtils.ShowErrMsg(ws, "Ошибка получения счетов пользователя."))
                return;
            ServerResult result = ws.Service.GetUserInfo(SmartClientSettings.ConnectionString);
            if (CommonUtils.ShowErrMsg(result, "Ошибка получения счетов пользователя."))
                return;
            var info = Misc.UnPackData<DataSet>(((ServerQueryResult)result).D as byte[]);
            // Convert.ToString turns a DBNull account into an empty entry.
            foreach (DataRow row in info.Tables[0].Rows)
                m_account.Items.Add(Convert.ToString(row["account"]));
            // With no accounts nothing is selected, and Show then sends an empty account.
            if (m_account.Items.Count > 0)
                m_account.SelectedIndex = 0;
        }

        private void ShowButton_Click(object sender, EventArgs e)
        {
            ServerGetResult ws = ServiceWrapper.GetService(SmartClientSettings.ConnectionString);
            if (CommonUtils.ShowErrMsg(ws, "Ошибка расчета исполнения."))
                return;
            ClientLogger.Debug(string.Format("Исполнение БО по счету [{0}] на [{1:d}]", m_account.Text, m_date.Value));
            // The account is sent as the combo's text, and the date goes through
            // DateTimeConverter.ConvertToDBDate.
            ServerResult result = ws.Service.GetPlan(SmartClientSettings.ConnectionString, "", ExecDocCode, "", m_account.Text,
                                                     DateTimeConverter.ConvertToDBDate(m_date.Value), "0");
            if (CommonUtils.ShowErrMsg(result, "Ошибка расчета исполнения."))
                return;
            var plan = Misc.UnPackData<DataSet>(((ServerQueryResult)result).D as byte[]);
            // Only the first table is shown, and each Show replaces the previous binding.
            m_grid.DataSource = plan.Tables[0];
        }

        #endregion

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            SuspendLayout();
            var accountLabel = new Label { Text = "Лицевой счет:", Location = new Point(12, 15), Size = new Size(90, 20) };
            m_account = new ComboBox { Name = "account", Location = new Point(105, 12), Size = new Size(150, 20), DropDownStyle = ComboBoxStyle.DropDownList };
            var dateLabel = new Label { Text = "На дату:", Location = new Point(270, 15), Size = new Size(60, 20) };
            m_date = new DateTimePicker { Name = "date", Format = DateTimePickerFormat.Short, Location = new Point(330, 12), Size = new Size(110, 20) };
            var showButton = new Button { Name = "showButton", Text = "Показать", Location = new Point(455, 10), Size = new Size(90, 25) };
            showButton.Click += ShowButton_Click;
            m_grid = new UltraGrid { Name = "grid", Location = new Point(12, 45), Size = new Size(676, 300) };
            m_grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.AddRange(new Control[] { accountLabel, m_account, dateLabel, m_date, showButton, m_grid });
            AcceptButton = showButton;
            ClientSize = new Size(700, 357);
            Name = "FormState";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Исполнение БО";
            ResumeLayout(false);
        }

        #endregion
    }
}
