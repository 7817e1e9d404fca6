/*
 * Starts the client and runs sessions in a loop. Each pass shows the login dialog, runs the main
 * window until it closes, then clears authorization, the connection string and the manager state.
 * The setup before the loop runs once. A new pass starts only when RestartApp becomes true during
 * the session, and cancelling login ends the program.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Service;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Точка входа клиента СмартБюджет: вход, главное окно; после "Выхода из комплекса" — снова вход.
    /// </summary>
    public static class Program
    {
        #region Поля

        /// <summary>
        /// Reset at the start of each pass, so only a request made during the current session
        /// repeats the loop.
        /// </summary>
        private static bool m_restartApp;

        #endregion

        #region Свойства

        /// <summary>
        /// Вернуться к окну входа после закрытия главного окна (устанавливает ExitComplecs)
        /// </summary>
        public static bool RestartApp
        {
            get { return m_restartApp; }
            set { m_restartApp = value; }
        }

        #endregion

        #region Main

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Attached once, before any message loop starts, so it serves every session.
            Application.ThreadException += OnThreadException;

            ClientLogger.Info("Запуск СмартБюджет");
            SmartClientSettings.Load();
            PrepareFolders();

            do
            {
                m_restartApp = false;

                using (var formLogin = new FormLogin())
                {
                    // Cancel leaves the loop at once, even on a restart pass.
                    if (formLogin.ShowDialog() != DialogResult.OK)
                    {
                        ClientLogger.Debug("Вход отменен пользователем");
                        break;
                    }
                }

                ClientLogger.Info(string.Format("Вход выполнен [{0}@{1}::{2}], режим {3}", SmartClientSettings.UserName,
                                                SmartClientSettings.SqlServer, SmartClientSettings.DataBase,
                                                ObjectManager.State));
                // Blocks until the main window closes; each pass creates a new FormMain.
                Application.Run(new FormMain());

                // Reset after every session so that a restart begins unauthorized and without a
                // connection.
                SmartClientSettings.Authorized = false;
                SmartClientSettings.ConnectionString = "";
                ObjectManager.State = ManagerState.Stand;
            } while (m_restartApp);

            ClientLogger.Info("Завершение работы СмартБюджет");
        }

        #endregion

        #region Каталоги

        /// <summary>
        /// Каталог локальных данных пользователя (его ежедневно архивирует навигатор)
        /// </summary>
        private static void PrepareFolders()
        {
            try
            {
                // CreateDirectory succeeds if the folder already exists. A failure is only logged,
                // and startup goes on.
                Directory.CreateDirectory(Path.Combine(Mapper.BasePath, "local"));
            }
            catch (Exception ex)
            {
                ClientLogger.Error(string.Format("Ошибка создания каталога данных [{0}]", Mapper.BasePath), ex);
            }
        }

        #endregion

        #region Необработанные ошибки

        private static void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ClientLogger.Error("Необработанная ошибка", e.Exception);
            // Окна уже закрыты (Application.Exit из навигатора, Mono доделывает закрытие MDI): цикл окна сообщения
            // забрал бы WM_QUIT, и Application.Run остался бы без окон
            if (Application.OpenForms.Count == 0)
                return;
            // The handler shows the message and returns, so the application keeps running.
            MessageBox.Show(string.Format("Произошла ошибка: {0}", e.Exception.Message), "Ошибка",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #endregion
    }
}
