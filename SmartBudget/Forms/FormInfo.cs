/*
 * Fills a read-only text box with the client assembly version, the complex title, the user, the
 * SQL server and database, the application server, the online or offline mode and the runtime
 * version, all read once when the form is built.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Service;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// О программе (плагин Info): версия клиента, комплекс, соединение и режим работы.
    /// </summary>
    public class FormInfo : Form
    {
        private TextBox m_info;

        public FormInfo()
        {
            InitializeComponent();
            // This is the version of the assembly that contains this form.
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            m_info.Lines = new[]
                               {
                                   "СмартБюджет",
                                   string.Format("Версия клиента: {0}", version),
                                   string.Format("Комплекс: {0}", ComplexData.Title),
                                   string.Format("Пользователь: {0}", SmartClientSettings.UserName),
                                   string.Format("SQL сервер: {0}, база данных: {1}", SmartClientSettings.SqlServer, SmartClientSettings.DataBase),
                                   string.Format("Сервер приложений: {0}", SmartClientSettings.AppServer),
                                   string.Format("Режим работы: {0}", ObjectManager.IsOnline ? "Соединенный" : "Отсоединенный"),
                                   string.Format("Среда выполнения: {0}", Environment.Version)
                               };
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The OK button is both the accept and the cancel button, so Enter and Esc both close the
        /// dialog with DialogResult.OK.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            m_info = new TextBox { Name = "info", Multiline = true, ReadOnly = true, Location = new Point(12, 12), Size = new Size(416, 150) };
            var okButton = new Button { Name = "okButton", Text = "OK", Location = new Point(348, 172), Size = new Size(80, 25), DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { m_info, okButton });
            AcceptButton = okButton;
            CancelButton = okButton;
            ClientSize = new Size(440, 209);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormInfo";
            StartPosition = FormStartPosition.CenterParent;
            Text = "О программе";
            ResumeLayout(false);
        }

        #endregion
    }
}
