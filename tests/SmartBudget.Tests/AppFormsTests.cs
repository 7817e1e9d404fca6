using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using KSCommon.Services;
using LanvoNo.SmartBudget.Forms;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.WelraLor;
using Xunit;

namespace SmartBudget.Tests
{
    /// <summary>Собственные формы программы: настройки, о программе, состояние ЛС, исполнение БО (немодально под Xvfb).</summary>
    public class AppFormsTests
    {
        private static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        private static string ServerDates()
        {
            ServerQueryResult r = Server.Service().GetDateTime(Server.Budget);
            Assert.True(r.S, r.U);
            return Encoding.Unicode.GetString(ValmeNex.Decompress((byte[])r.D));
        }

        [Fact]
        public void SettingsReadAndSaveWorkingDatesAndDefaultAccount()
        {
            MainWindowTests.LoggedIn();
            string savedDates = ServerDates();
            using (var form = new FormSettings())
            {
                form.Show();
                Assert.Equal(new DateTime(2024, 12, 31), Find<DateTimePicker>(form, "endDate").Value);
                Assert.Equal("101", Find<ComboBox>(form, "defaultAccount").Text);
                Assert.Contains("102", Find<ComboBox>(form, "defaultAccount").Items.Cast<object>());

                Find<DateTimePicker>(form, "currentDate").Value = new DateTime(2024, 3, 15);
                Find<ComboBox>(form, "defaultAccount").Text = "102";
                Find<Button>(form, "okButton").PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
            Assert.StartsWith("current_20240315$begin_20240101$end_20241231$", ServerDates());
            string[] account = (string[])Server.Service().GetDefaultAccount(Server.Budget).D;
            Assert.Equal(new[] { "102", "2" }, new[] { account[0], account[1] });

            // вернуть данные базы, как были
            Assert.True(Server.Service().SetDateTime(Server.Budget, savedDates).S);
            Assert.True(Server.Service().SetDefaultAccount(Server.Budget, "102", "101").S);
        }

        [Fact]
        public void InfoShowsComplexAndConnection()
        {
            MainWindowTests.LoggedIn();
            using (var form = new FormInfo())
            {
                form.Show();
                string info = Find<TextBox>(form, "info").Text;
                Assert.Contains("Пользователь: budget", info);
                Assert.Contains("Сервер приложений: " + Server.Url, info);
                Assert.Contains("Режим работы: Соединенный", info);
            }
        }

        [Fact]
        public void ExecBoShowsPlanLimitsAndSpendingOfAccount()
        {
            MainWindowTests.LoggedIn();
            using (var form = new FormState())
            {
                form.Show();
                Assert.Equal("101", Find<ComboBox>(form, "account").Text);
                Find<DateTimePicker>(form, "date").Value = new DateTime(2024, 12, 31);
                Find<Button>(form, "showButton").PerformClick();
                var plan = (DataTable)Find<UltraGrid>(form, "grid").DataSource;
                DataRow row = plan.Select("kbk = '90101040100000000244'")[0];
                Assert.Equal(150000m, row["rospis"]);
                Assert.Equal(13490m, row["rashod"]);
                Assert.Equal(106510m, row["ostatok"]);
            }
        }
    }
}
