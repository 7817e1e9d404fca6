/*
 * Runs the Navigator procedure and returns its first result table, serialized and compressed,
 * inside a successful ServerQueryResult; any failure is logged and returned as an unsuccessful
 * result carrying the exception message.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using Microsoft.ApplicationBlocks.Data;
using LanvoNo.SmartBudget.WelraLor;
using System.Data;

namespace LanvoNo.SmartBudget.Services
{
    public static class NavigatorService
    {
        public static ServerQueryResult GetNavigatorTree(string connectionString)
        {
            try
            {
                // The command timeout is taken per connection string.
                var ds = SqlHelper.ExecuteDataset(connectionString, 
                                                    CommandType.Text,
                                                    "exec [dbo].[Navigator] @nCut = 1",
                                                    Utils.ExtSqlCmdTimeout(connectionString));

                // Only the first table is used; a result with no tables throws here and ends in
                // the catch.
                return new ServerQueryResult(ZipHelper.Compress(ObjectSerializer.Serialize(ds.Tables[0]).ToArray()), true);
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка получения навигатора. " + Utils.GetConnParams(connectionString), ex);
                return new ServerQueryResult(null, false, "", ex.Message);
            }
        }
    }
}
