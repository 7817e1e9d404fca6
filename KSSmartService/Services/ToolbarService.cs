/*
 * Runs a stored-procedure batch for a code and two visibility values and returns the filled
 * DataSet, serialized and compressed, inside a successful ServerQueryResult. When a link is given,
 * an extra argument is first looked up from the gate table. Any failure is logged and returned as
 * an unsuccessful result instead of being thrown.
 */
using System;
using Microsoft.ApplicationBlocks.Data;
using LanvoNo.SmartBudget.WelraLor;
using System.Web.Services.Protocols;
using System.Data.SqlClient;

namespace LanvoNo.SmartBudget.Services
{
	public static class ToolbarService
	{
        public static ServerQueryResult GetToolBar(string connectionString, string code, string visibility1, string visibility2, string nLink)
        {
            Logger.Debug("Debug = false");
            string sql = "GET_DOC_MENU @code , @visibility1, @visibility2";
            bool hasLink = !Misc.IsStringEmpty(nLink);
            if (hasLink)
            {
                // Wraps the base call so that it receives object_var for the matching gate row as
                // a fourth argument. If no row matches, @nLinkObjVar stays NULL.
                sql = string.Format("DECLARE @nLinkObjVar varchar(255) SELECT @nLinkObjVar = object_var " +
                    " FROM gate WHERE link = @nLink exec {0}, @nLinkObjVar", sql);
            }
            Logger.Debug(string.Format("Запрос тулбара [{0}]  {1}", sql, Utils.GetConnParams(connectionString)));
            try
            {
				System.Data.DataSet ds = new System.Data.DataSet();
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    command.CommandType = System.Data.CommandType.Text;
                    command.CommandTimeout = Utils.ExtSqlCmdTimeout(connectionString);
                    // Null arguments are sent as DBNull, so the procedure receives SQL NULL.
                    command.Parameters.AddWithValue("@code", (object)code ?? DBNull.Value);
                    command.Parameters.AddWithValue("@visibility1", (object)visibility1 ?? DBNull.Value);
                    command.Parameters.AddWithValue("@visibility2", (object)visibility2 ?? DBNull.Value);
                    if (hasLink)
                    {
                        // Added only when the batch text references @nLink.
                        command.Parameters.AddWithValue("@nLink", nLink);
                    }
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        // Fill adds one table to the DataSet for each result set returned.
                        adapter.Fill(ds);
                    }
                }
                return new ServerQueryResult(Misc.SerializeAndCompress(ds), true);
            }
            catch (Exception ex) 
            {                
                Logger.Error(string.Format("Ошибка загрузки тулбара. [{0}]  {1}",  sql, Utils.GetConnParams(connectionString)), ex);
                // On failure the result carries no data and includes the exception message.
                return new ServerQueryResult(null, false, "", ex.Message);
            }            
        }
	}
}
