/*
 * Drives the main window through start, navigator, window-style switch, refresh, backup and exit,
 * pumping window messages instead of running a message loop. LoggedIn fills the client settings as
 * a completed login would and then connects. ShowMain opens the main form and waits until its
 * navigator child, tree, status bar and title have all settled. AnsweredExit must run before any
 * close, so the navigator's exit question does not stop the test. Private navigator fields are
 * reached by reflection, so renaming them breaks these tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Infragistics.Win.UltraWinTree;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Plugins;
using LanvoNo.SmartBudget.Service;
using Xunit;

namespace SmartBudget.Tests
{
    /// <summary>Главное окно, навигатор и выход из комплекса (формы показываются немодально под Xvfb).</summary>
    public class MainWindowTests
    {
        /// <summary>Состояние клиента после успешного входа (как его оставляет FormLogin).</summary>
        internal static void LoggedIn()
        {
            SmartClientSettings.UserName = "budget";
            // The SQL server value is the local host and the SB_SQL_PORT port joined by a comma,
            // which is the form the title check in the first test expects after "budget@".
            SmartClientSettings.SqlServer = "127.0.0.1," + Server.SqlPort;
            SmartClientSettings.DataBase = "smartbudget";
            SmartClientSettings.Authorized = true;
            // The login values are set first, and Server.Connect then adds the app server, the
            // connection string and the connected state on top of them.
            Server.Connect();
        }

        /// <summary>Обработка сообщений окон, пока не выполнится условие.</summary>
        internal static bool Pump(Func<bool> condition, int timeoutMs = 20000)
        {
            var watch = Stopwatch.StartNew();
            // The condition is checked before each pass, so one that is already true returns
            // without pumping. Otherwise each pass processes pending messages and sleeps 20 ms,
            // which gives roughly a thousand passes at the default 20 s limit.
            while (!condition() && watch.ElapsedMilliseconds < timeoutMs)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // The condition is evaluated once more after the loop, so one that became true during
            // the last sleep still counts. A timeout simply yields false for the caller's Assert.
            return condition();
        }

        private static FormMain ShowMain(out FormNavigator navigator)
        {
            var main = new FormMain();
            main.Show();
            FormNavigator nav = null;
            // The lambda assigns nav as a side effect, so when Pump returns true nav holds the
            // first navigator among the MDI children. On a timeout the assertion fails before nav
            // is used.
            Assert.True(Pump(() => (nav = main.MdiChildren.OfType<FormNavigator>().FirstOrDefault()) != null));
            navigator = nav;
            // загрузки навигатора и данных комплекса асинхронны: окно закрывается только после них
            var tree = (UltraTree)typeof(FormNavigator).GetField("utNavigator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(nav);
            // All three must hold at the same moment: nodes in the tree, no progress shown in the
            // status bar, and a title starting with the complex title followed by " : ".
            Assert.True(Pump(() => tree.Nodes.Count > 0 && !StatusBusy(nav) && main.Text.StartsWith(ComplexData.Title + " : ")));
            return main;
        }

        /// <summary>Закрытие главного окна после ответа "Да" на вопрос навигатора "Завершить сеанс?".</summary>
        private static void AnsweredExit(FormNavigator navigator)
        {
            // Setting this private flag makes the navigator treat the exit question as already
            // answered yes, which lets main.Close and ExitComplecs go on without a dialog.
            typeof(FormNavigator).GetField("m_exitAsked", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(navigator, true);
        }

        [Fact]
        public void MainWindowShowsComplexTitleAndKeepsMdiStyleOnExit()
        {
            LoggedIn();
            // Tabbed view is switched on before showing, so the settings reload at the end can
            // show that exit stored the non-tabbed style chosen by the menu command.
            SmartClientSettings.TabbedMdiView = true;
            FormNavigator navigator;
            FormMain main = ShowMain(out navigator);
            string title = string.Format("СмартБюджет: исполнение бюджета : [budget@127.0.0.1,{0}::smartbudget, Соединенный]", Server.SqlPort);
            Assert.True(Pump(() => main.Text.StartsWith(title)), main.Text);
            Assert.Equal(FormWindowState.Maximized, navigator.WindowState);

            // "Окно" -> "Отображать" -> "Окна": FormMain передает FormMenuCommand свое имя и ключ инструмента
            new FormMenuCommand().Execute(new object[] { main.Name, "mds_default" });
            // Leaving tabbed view shows up as the navigator no longer being maximized, while the
            // title must stay exactly the same.
            Assert.NotEqual(FormWindowState.Maximized, navigator.WindowState);
            Assert.Equal(title, main.Text);

            AnsweredExit(navigator);
            main.Close();
            // Reloading from storage proves the style was written during close, not just held in
            // memory.
            SmartClientSettings.Load();
            Assert.False(SmartClientSettings.TabbedMdiView);
        }

        [Fact]
        public void NavigatorRefreshesFromServerMakesBackupAndKeepsAlive()
        {
            LoggedIn();
            string backups = Path.Combine(Mapper.BasePath, "__backups");
            // Removing old backups means the zip found later must have been made during this run.
            if (Directory.Exists(backups))
                Directory.Delete(backups, true);
            // A file in the local folder gives the backup something to pack; the folder is created
            // first if it is absent.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Mapper.BasePath, "local")).FullName, "doc.xml"), "<doc/>");
            FormNavigator navigator;
            FormMain main = ShowMain(out navigator);
            var tree = (UltraTree)typeof(FormNavigator).GetField("utNavigator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(navigator);
            Assert.True(Pump(() => tree.Nodes.Count > 0));
            var timer = (System.Windows.Forms.Timer)typeof(FormNavigator).GetField("pingTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(navigator);
            Assert.True(timer.Enabled);
            // Once the main window is shown, the keep-alive ping timer must be running with a 45 s
            // interval.
            Assert.Equal(45000, timer.Interval);

            // кнопка "Обновить" навигатора: SmartBudget.GetServerDocumentsList(FORM)
            string navigatorCache = Path.Combine(Mapper.UserCachePath, "navigator.xml");
            // Deleting the cached navigator file makes its reappearance the sign that the refresh
            // command wrote it. The wait that follows lets the first load finish before the
            // command runs.
            File.Delete(navigatorCache);
            Assert.True(Pump(() => tree.Nodes.Count > 0 && !StatusBusy(navigator)));
            new GetServerDocumentsList().Execute(new object[] { navigator });
            Assert.True(Pump(() => File.Exists(navigatorCache) && tree.Nodes.Count > 0));

            // Month and day are not zero padded: month 3, day 5 gives a name ending in _3_5_.zip
            // inside the backups folder.
            string zip = Path.Combine(backups, string.Format("loc_{0}_{1}_{2}_.zip", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day));
            Assert.True(Pump(() => File.Exists(zip)), zip);
            AnsweredExit(navigator);
            main.Close();
        }

        private static bool StatusBusy(FormNavigator navigator)
        {
            var status = (StatusBarManager)typeof(FormNavigator).GetField("m_statusmanager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(navigator);
            // ShowProgress of the navigator's status manager serves as the busy signal: it is true
            // while a load is shown in progress.
            return status.ShowProgress;
        }

        [Fact]
        public void ExitComplecsClosesMainWindowAndRestartsLogin()
        {
            LoggedIn();
            FormNavigator navigator;
            FormMain main = ShowMain(out navigator);
            AnsweredExit(navigator);
            // The flag is cleared first, so a true value afterwards can only come from the exit
            // command.
            Program.RestartApp = false;

            // кнопка "Выход из комплекса" навигатора: SmartBudget.ExitComplecs(FORM)
            new ExitComplecs().Execute(new object[] { navigator });
            // The command closes the main window synchronously: the window is already disposed
            // when Execute returns, with no pumping.
            Assert.True(main.IsDisposed);
            Assert.True(Program.RestartApp);
        }
    }
}
