/*
 * On the login screen, the fields are prefilled from SmartClientSettings and the trimmed values
 * are written back when the user presses OK. A connection string is built from the user name,
 * password, SQL server and database and checked with LoginManager.TestConnection. On success the
 * client is marked authorized and connected, the settings are saved and the dialog closes with OK.
 * On failure a message is chosen by cause, and if the result allows it the user may continue
 * offline with cached data; otherwise the error is shown and the password is selected for
 * retyping.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Service;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Вход в комплекс: пользователь, пароль, сервер приложений, SQL сервер, база данных.
    /// </summary>
    public class FormLogin : Form
    {
        #region Поля

        private TextBox m_userName;
        private TextBox m_password;
        private TextBox m_appServer;
        private TextBox m_sqlServer;
        private TextBox m_dataBase;
        private Button m_okButton;
        private Button m_cancelButton;

        #endregion

        #region Конструктор

        public FormLogin()
        {
            InitializeComponent();

            m_userName.Text = SmartClientSettings.UserName;
            m_appServer.Text = SmartClientSettings.AppServer;
            m_sqlServer.Text = SmartClientSettings.SqlServer;
            m_dataBase.Text = SmartClientSettings.DataBase;
            // Focus starts on the password when a saved user name is already filled in.
            ActiveControl = Misc.IsStringEmpty(m_userName.Text) ? m_userName : m_password;
        }

        #endregion

        #region Вход

        private void OkButton_Click(object sender, EventArgs e)
        {
            // Only the user name is checked for being empty; the server and database fields may be
            // left blank.
            string userName = m_userName.Text.Trim();
            if (Misc.IsStringEmpty(userName))
            {
                MessageBox.Show("Не задано имя пользователя.", "Вход", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                m_userName.Focus();
                return;
            }

            SmartClientSettings.UserName = userName;
            SmartClientSettings.AppServer = m_appServer.Text.Trim();
            SmartClientSettings.SqlServer = m_sqlServer.Text.Trim();
            SmartClientSettings.DataBase = m_dataBase.Text.Trim();
            // The password is passed only into the connection string; it is not assigned to a
            // settings field of its own here.
            SmartClientSettings.ConnectionString = LoginManager.BuildConnectionString(userName, m_password.Text,
                                                                                       SmartClientSettings.SqlServer,
                                                                                       SmartClientSettings.DataBase);
            // Authorized is reset before the test, so any failed or offline attempt leaves it
            // false.
            SmartClientSettings.Authorized = false;

            ClientLogger.Debug(string.Format("Вход пользователя [{0}] на [{1}], сервер приложений [{2}]", userName,
                                             SmartClientSettings.SqlServer, SmartClientSettings.AppServer));

            LoginResult result;
            // The finally block restores the cursor even if TestConnection throws, and the
            // exception then propagates out of the click handler.
            Cursor = Cursors.WaitCursor;
            try
            {
                result = LoginManager.TestConnection(SmartClientSettings.ConnectionString);
            }
            finally
            {
                Cursor = Cursors.Default;
            }

            // Success needs both a reachable web service and a successful SQL connection.
            if (result.WebServiceAccessible && result.SqlConnectResult == SqlConnectResult.Success)
            {
                SmartClientSettings.Authorized = true;
                ObjectManager.State = ManagerState.Connected;
                SmartClientSettings.Save(false);
                DialogResult = DialogResult.OK;
                return;
            }

            string message;
            // Causes are checked in priority order: an unreachable application server first, then
            // rejected credentials, then any other SQL failure.
            if (!result.WebServiceAccessible)
                message = string.Format("Ошибка соединения с сервером приложений. {0}", result.WebServiceAccessErrorMessage);
            else if (result.SqlConnectResult == SqlConnectResult.LoginFailed)
                message = string.Format("Неверное имя пользователя или пароль. {0}", result.SqlConnectErrorMessage);
            else
                message = string.Format("Не удалось установить соединение с базой данных. {0}", result.SqlConnectErrorMessage);
            ClientLogger.Error(message);

            // Answering No returns and leaves the dialog open for another try. Answering Yes
            // switches to disconnected mode, saves the settings and closes with OK while
            // Authorized stays false.
            if (result.AllowOffline)
            {
                if (MessageBox.Show(message + Environment.NewLine + Environment.NewLine +
                                    "Работать в отсоединенном режиме с данными кэша?", "Вход",
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    ObjectManager.State = ManagerState.Disconnected;
                    SmartClientSettings.Save(false);
                    DialogResult = DialogResult.OK;
                }
                return;
            }

            MessageBox.Show(message, "Ошибка входа", MessageBoxButtons.OK, MessageBoxIcon.Error);
            m_password.Focus();
            m_password.SelectAll();
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds five caption and text box pairs 30 px apart, with TabIndex 0 to 4 and the buttons
        /// at 5 to 7. For example, row 2 (application server) puts its label at y = 17 + 60 = 77
        /// and its box at y = 75.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();

            string[] captions = { "Пользователь:", "Пароль:", "Сервер приложений:", "SQL сервер:", "База данных:" };
            var boxes = new TextBox[captions.Length];
            for (int i = 0; i < captions.Length; i++)
            {
                var label = new Label();
                label.AutoSize = false;
                label.Text = captions[i];
                label.Location = new Point(12, 17 + i * 30);
                label.Size = new Size(130, 20);
                label.TextAlign = ContentAlignment.MiddleLeft;
                Controls.Add(label);

                boxes[i] = new TextBox();
                boxes[i].Location = new Point(145, 15 + i * 30);
                boxes[i].Size = new Size(285, 20);
                boxes[i].TabIndex = i;
                Controls.Add(boxes[i]);
            }
            m_userName = boxes[0];
            m_userName.Name = "userName";
            m_password = boxes[1];
            m_password.Name = "password";
            m_password.UseSystemPasswordChar = true;
            m_appServer = boxes[2];
            m_appServer.Name = "appServer";
            m_sqlServer = boxes[3];
            m_sqlServer.Name = "sqlServer";
            m_dataBase = boxes[4];
            m_dataBase.Name = "dataBase";

            m_okButton = new Button();
            m_okButton.Name = "okButton";
            m_okButton.Text = "Вход";
            m_okButton.Location = new Point(264, 170);
            m_okButton.Size = new Size(80, 25);
            m_okButton.TabIndex = 5;
            m_okButton.Click += OkButton_Click;
            Controls.Add(m_okButton);

            m_cancelButton = new Button();
            m_cancelButton.Name = "cancelButton";
            m_cancelButton.Text = "Отмена";
            m_cancelButton.Location = new Point(350, 170);
            m_cancelButton.Size = new Size(80, 25);
            m_cancelButton.TabIndex = 6;
            m_cancelButton.DialogResult = DialogResult.Cancel;
            Controls.Add(m_cancelButton);

            var cacheButton = new Button { Name = "cacheButton", Text = "Кэш...", Location = new Point(12, 170), Size = new Size(80, 25), TabIndex = 7 };
            cacheButton.Click += (s, e) => new FormSelectTemporary(true, true).ShowDialog(this);
            Controls.Add(cacheButton);

            AcceptButton = m_okButton;
            CancelButton = m_cancelButton;
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(444, 207);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormLogin";
            ShowInTaskbar = true;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "СмартБюджет: вход в комплекс";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
