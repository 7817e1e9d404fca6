/*
 * Integration tests that call KSSmartService, obtained from Server.Service(), against a live SQL
 * Server database reached through the Server.Budget connection string. They check three things:
 * the connection-test status strings, a setting that is written and then read back, and a packed
 * SQL batch whose DataSet comes back compressed.
 */
using System;
using System.Data;
using KSCommon.Services;
using LanvoNo.SmartBudget.WelraLor;
using Xunit;

namespace SmartBudget.Tests
{
    /// <summary>База комплекса через веб-сервис и замену SQL Server.</summary>
    public class SqlServerTests
    {
        [Fact]
        public void TestSqlConnectionTellsSuccessLoginFailureAndFailure()
        {
            KSSmartService service = Server.Service();
            // A valid connection string answers "SUCCESS", while a wrong password must produce the
            // separate "LOGIN FAILED" status rather than the generic "FAILED".
            Assert.Equal("SUCCESS", service.TestSqlConnection(Server.Budget).Rt);
            Assert.Equal("LOGIN FAILED", service.TestSqlConnection(Server.ConnectionString("budget", "wrong")).Rt);
            // на этом порту SQL Server не слушает
            string stopped = "Data Source=127.0.0.1,1;Initial Catalog=smartbudget;User ID=budget;Password=budget;Connect Timeout=3";
            // Port 1 combined with a 3-second connect timeout makes the unreachable-server case
            // fail quickly instead of stalling the test.
            Assert.Equal("FAILED", service.TestSqlConnection(stopped).Rt);
        }

        [Fact]
        public void SettingWrittenIsReadBack()
        {
            KSSmartService service = Server.Service();
            // The "N" format gives 32 hex digits with no dashes, and a fresh value each run means
            // a leftover value from an earlier run cannot make the check pass.
            string value = Guid.NewGuid().ToString("N");
            Assert.True(service.SetObjectPropertyValue(Server.Budget, "NASTR_REPORT_USER_PHONE", "CHAR_VALUE", value));
            Assert.Equal(value, service.GetUserObjectPropertyValue(Server.Budget, "NASTR_REPORT_USER_PHONE", "CHAR_VALUE"));
        }

        [Fact]
        public void PackedSqlWithTempTableReturnsItsRows()
        {
            const string sql = @"create table #links (link int, name varchar(20))
insert #links (link, name) values (1, 'первый')
insert into #links (link, name) values (2, 'второй')
select link, name from #links order by link";
            // The batch creates a temp table, inserts with and without "into", and selects, so the
            // rows come back only if all statements run in one session.
            ServerQueryResult result = Server.Service().ExecutePackedDataSet(Server.Budget, Misc.SerializeAndCompress(sql));
            // On failure, result.L is shown as the assertion message.
            Assert.True(result.S, result.L);
            DataTable table = Misc.UnPackData<DataSet>((byte[])result.D).Tables[0];
            Assert.Equal(new[] { "link", "name" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName });
            Assert.Equal(2, table.Rows.Count);
            // Because the query orders by link, the row with link 2 lands at index 1.
            Assert.Equal("второй", table.Rows[1]["name"]);
        }
    }
}
