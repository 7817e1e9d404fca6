/*
 * Edits client options kept in SmartClientSettings together with two server-backed objects, the
 * working dates and the default personal account. On load, the client options go straight into the
 * controls. Each server object is loaded through ObjectManager and shown only if that load returns
 * non-null, and OK is enabled only when ObjectManager.IsOnline. OK saves the client options first,
 * then the dates, then the account, with a reload after each server save. The first failure stops
 * the sequence and keeps the dialog open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using KSCommon.Services;
using LanvoNo.SmartBudget.Interfaces;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Service;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Настройки программы (плагин Settings): рабочие даты и лицевой счет по умолчанию на сервере,
    /// параметры клиента в smartbudget.config, уровень журнала.
    /// </summary>
    public class FormSettings : Form
    {
        #region Поля

        /// <summary>
        /// Load fills these instances, and OK writes the edited values back into the same instances
        /// before saving them.
        /// </summary>
        private readonly DateManager m_dates = DateManager.GetDateManager();
        private readonly PersonalAccount m_account = new PersonalAccount();
        private DateTimePicker m_currentDate;
        private DateTimePicker m_beginDate;
        private DateTimePicker m_endDate;
        private CheckBox m_changeDate;
        private ComboBox m_defaultAccount;
        private CheckBox m_keepAlive;
        private CheckBox m_compressPrimary;
        private CheckBox m_signPrimary;
        private TextBox m_readerDll;
        private ComboBox m_logLevel;
        private Button m_okButton;

        #endregion

        public FormSettings()
        {
            InitializeComponent();
            Load += FormSettings_Load;
        }

        #region Загрузка и сохранение

        private void FormSettings_Load(object sender, EventArgs e)
        {
            m_keepAlive.Checked = SmartClientSettings.KeepAlive;
            m_compressPrimary.Checked = SmartClientSettings.CompressPrimary;
            m_signPrimary.Checked = SmartClientSettings.SignPrimarySave;
            m_readerDll.Text = SmartClientSettings.ReaderDllPath;
            m_logLevel.Text = ClientLogger.LogLevel;

            ObjectManager manager = ObjectManager.PrepareManager(m_dates);
            // A null from Load counts as failure: the error is reported from the object itself and
            // the pickers keep their defaults.
            if (manager != null && manager.Load() != null)
            {
                m_currentDate.Value = m_dates.CurrentDate;
                m_beginDate.Value = m_dates.BeginDate;
                m_endDate.Value = m_dates.EndDate;
                m_changeDate.Checked = m_dates.ChangeCurrentDate;
            }
            else
                CommonUtils.ShowErrMsg(m_dates, "Ошибка получения рабочих дат.");

            manager = ObjectManager.PrepareManager(m_account);
            if (manager != null && manager.Load() != null)
            {
                // The account list is filled only here, so after a failed load the box is empty
                // but still takes typed text.
                m_defaultAccount.Items.AddRange(m_account.Accounts);
                m_defaultAccount.Text = m_account.DefaultAccount;
            }
            else
                CommonUtils.ShowErrMsg(m_account, "Ошибка получения лицевого счета по умолчанию.");
            m_okButton.Enabled = ObjectManager.IsOnline;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            SmartClientSettings.KeepAlive = m_keepAlive.Checked;
            SmartClientSettings.CompressPrimary = m_compressPrimary.Checked;
            SmartClientSettings.SignPrimarySave = m_signPrimary.Checked;
            SmartClientSettings.ReaderDllPath = m_readerDll.Text.Trim();
            // The level changes only when an item is selected and differs from the current level.
            if (m_logLevel.SelectedIndex >= 0 && m_logLevel.Text != ClientLogger.LogLevel)
                ClientLogger.LogLevel = m_logLevel.Text;
            // Client options are saved before any server call, so they stay saved even if a server
            // save below fails.
            SmartClientSettings.Save(true);

            // .Date drops the time of day that the pickers carry.
            m_dates.CurrentDate = m_currentDate.Value.Date;
            m_dates.BeginDate = m_beginDate.Value.Date;
            m_dates.EndDate = m_endDate.Value.Date;
            m_dates.ChangeCurrentDate = m_changeDate.Checked;
            // SaveAndRefresh returns true on failure. Returning here skips the account save and
            // leaves the dialog open.
            if (SaveAndRefresh(m_dates, "Ошибка сохранения рабочих дат."))
                return;
            m_account.DefaultAccount = m_defaultAccount.Text.Trim();
            if (SaveAndRefresh(m_account, "Ошибка сохранения лицевого счета по умолчанию."))
                return;
            ClientLogger.Debug("Настройки программы сохранены");
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Сохранение на сервере и обновление кэша; true — ошибка (сообщение показано)
        /// </summary>
        private static bool SaveAndRefresh<T>(T obj, string prefix) where T : IManagableObject, ISetable
        {
            ServerResult result = obj.SaveToWebService();
            if (CommonUtils.ShowErrMsg(result, prefix))
                return true;
            ObjectManager manager = ObjectManager.PrepareManager(obj);
            manager.ForceDownload = true;
            // The && calls ShowErrMsg only when the reload returned null, and its result then
            // decides whether this counts as failure.
            return manager.Load() == null && CommonUtils.ShowErrMsg(obj, prefix);
        }

        #endregion

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            SuspendLayout();
            string[] captions = { "Текущая дата:", "Начало периода:", "Конец периода:", "Лицевой счет по умолчанию:",
                                  "Программа для чтения (dll):", "Уровень журнала:" };
            int[] tops = { 15, 45, 75, 135, 255, 285 };
            for (int i = 0; i < captions.Length; i++)
            {
                var label = new Label();
                label.Text = captions[i];
                label.Location = new Point(12, tops[i] + 2);
                label.Size = new Size(170, 20);
                label.TextAlign = ContentAlignment.MiddleLeft;
                Controls.Add(label);
            }
            m_currentDate = NewDate("currentDate", 15);
            m_beginDate = NewDate("beginDate", 45);
            m_endDate = NewDate("endDate", 75);
            m_changeDate = NewCheck("changeDate", "Менять текущую дату", 12, 105);
            m_defaultAccount = new ComboBox { Name = "defaultAccount", Location = new Point(185, 135), Size = new Size(230, 20) };
            m_keepAlive = NewCheck("keepAlive", "Поддерживать соединение", 12, 165);
            m_compressPrimary = NewCheck("compressPrimary", "Сжимать первичные документы", 12, 190);
            m_signPrimary = NewCheck("signPrimary", "Подписывать первичные документы при сохранении", 12, 215);
            m_readerDll = new TextBox { Name = "readerDll", Location = new Point(185, 255), Size = new Size(230, 20) };
            m_logLevel = new ComboBox { Name = "logLevel", Location = new Point(185, 285), Size = new Size(230, 20), DropDownStyle = ComboBoxStyle.DropDownList };
            m_logLevel.Items.AddRange(new object[] { "DEBUG", "INFO", "WARN", "ERROR", "OFF" });
            m_okButton = new Button { Name = "okButton", Text = "OK", Location = new Point(249, 325), Size = new Size(80, 25) };
            m_okButton.Click += OkButton_Click;
            var cancelButton = new Button { Name = "cancelButton", Text = "Отмена", Location = new Point(335, 325), Size = new Size(80, 25), DialogResult = DialogResult.Cancel };
            var cacheButton = new Button { Name = "cacheButton", Text = "Менеджер кэша...", Location = new Point(12, 325), Size = new Size(120, 25) };
            cacheButton.Click += (s, e) => new FormSelectTemporary(false, false).ShowDialog(this);
            Controls.AddRange(new Control[] { m_defaultAccount, m_readerDll, m_logLevel, m_okButton, cancelButton, cacheButton });
            AcceptButton = m_okButton;
            CancelButton = cancelButton;
            ClientSize = new Size(430, 362);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormSettings";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Настройки";
            ResumeLayout(false);
        }

        /// <summary>
        /// Places a short-format picker in the editor column at x 185 on the given row. It adds the
        /// picker to the form itself, because the AddRange in InitializeComponent leaves pickers
        /// out.
        /// </summary>
        private DateTimePicker NewDate(string name, int top)
        {
            var picker = new DateTimePicker { Name = name, Format = DateTimePickerFormat.Short, Location = new Point(185, top), Size = new Size(120, 20) };
            Controls.Add(picker);
            return picker;
        }

        /// <summary>
        /// Check boxes carry their own text, so they get a 400-pixel width and no label. Like the
        /// pickers, they are added to the form here.
        /// </summary>
        private CheckBox NewCheck(string name, string text, int left, int top)
        {
            var check = new CheckBox { Name = name, Text = text, Location = new Point(left, top), Size = new Size(400, 20) };
            Controls.Add(check);
            return check;
        }

        #endregion
    }
}
