// Замена Microsoft.ApplicationBlocks.Data.SqlHelper (stubs/SqlHelper): реестры его не раздают,
// поэтому здесь только вызываемые проектом члены, написанные по местам вызова, поверх System.Data.SqlClient.
// Перегрузки с int-таймаутом, ExecuteReader, отдающий SqlDataReader, и статический PreSqlCommand,
// который выполняется перед каждой командой. Соединение, открытое помощником для вызывающего
// (переданное неоткрытым), остаётся открытым: временные таблицы живут между вызовами.
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.ApplicationBlocks.Data
{
    public sealed class SqlHelper
    {
        private const int DefaultTimeout = 30;

        /// <summary>Команда, выполняемая перед каждым запросом (настройка SqlInitCommand).</summary>
        public static string PreSqlCommand { get; set; }

        private SqlHelper() { }

        #region ExecuteNonQuery
        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText)
        { return ExecuteNonQuery(connectionString, commandType, commandText, DefaultTimeout, null); }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        { return ExecuteNonQuery(connectionString, commandType, commandText, DefaultTimeout, commandParameters); }

        /// <summary>
        /// Unlike the library, which throws ArgumentNullException for a null or empty connection
        /// string, the string goes straight to SqlConnection and fails only when PrepareCommand
        /// calls Open.
        /// </summary>
        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, int timeout, params SqlParameter[] commandParameters)
        {
            using (var connection = new SqlConnection(connectionString))
                return ExecuteNonQuery(connection, commandType, commandText, timeout, commandParameters);
        }

        public static int ExecuteNonQuery(SqlConnection connection, CommandType commandType, string commandText)
        { return ExecuteNonQuery(connection, commandType, commandText, DefaultTimeout, null); }

        public static int ExecuteNonQuery(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        { return ExecuteNonQuery(connection, commandType, commandText, DefaultTimeout, commandParameters); }

        public static int ExecuteNonQuery(SqlConnection connection, CommandType commandType, string commandText, int timeout, params SqlParameter[] commandParameters)
        {
            using (SqlCommand cmd = PrepareCommand(connection, commandType, commandText, timeout, commandParameters))
                return cmd.ExecuteNonQuery();
        }
        #endregion

        #region ExecuteDataset
        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText)
        { return ExecuteDataset(connectionString, commandType, commandText, DefaultTimeout, null); }

        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        { return ExecuteDataset(connectionString, commandType, commandText, DefaultTimeout, commandParameters); }

        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, int timeout, params SqlParameter[] commandParameters)
        {
            using (var connection = new SqlConnection(connectionString))
                return ExecuteDataset(connection, commandType, commandText, timeout, commandParameters);
        }

        public static DataSet ExecuteDataset(SqlConnection connection, CommandType commandType, string commandText)
        { return ExecuteDataset(connection, commandType, commandText, DefaultTimeout, null); }

        public static DataSet ExecuteDataset(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        { return ExecuteDataset(connection, commandType, commandText, DefaultTimeout, commandParameters); }

        public static DataSet ExecuteDataset(SqlConnection connection, CommandType commandType, string commandText, int timeout, params SqlParameter[] commandParameters)
        {
            using (SqlCommand cmd = PrepareCommand(connection, commandType, commandText, timeout, commandParameters))
            using (var adapter = new SqlDataAdapter(cmd))
            {
                var ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            }
        }
        #endregion

        #region ExecuteScalar
        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText)
        { return ExecuteScalar(connectionString, commandType, commandText, DefaultTimeout, null); }

        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        { return ExecuteScalar(connectionString, commandType, commandText, DefaultTimeout, commandParameters); }

        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, int timeout, params SqlParameter[] commandParameters)
        {
            using (var connection = new SqlConnection(connectionString))
                return ExecuteScalar(connection, commandType, commandText, timeout, commandParameters);
        }

        public static object ExecuteScalar(SqlConnection connection, CommandType commandType, string commandText, int timeout, params SqlParameter[] commandParameters)
        {
            using (SqlCommand cmd = PrepareCommand(connection, commandType, commandText, timeout, commandParameters))
                return cmd.ExecuteScalar();
        }
        #endregion

        #region ExecuteReader
        /// <summary>Читатель закрывает соединение, открытое для него.</summary>
        public static SqlDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText, int timeout, params SqlParameter[] commandParameters)
        {
            var connection = new SqlConnection(connectionString);
            try
            {
                SqlCommand cmd = PrepareCommand(connection, commandType, commandText, timeout, commandParameters);
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }
        #endregion

        /// <summary>Открывает соединение (если закрыто), выполняет PreSqlCommand и готовит команду.</summary>
        private static SqlCommand PrepareCommand(SqlConnection connection, CommandType commandType, string commandText, int timeout, SqlParameter[] commandParameters)
        {
            // Unlike the library, which throws ArgumentNullException for a null connection or
            // empty command text, this stub has no such checks, so a null connection fails here
            // with NullReferenceException.
            if (connection.State != ConnectionState.Open)
                connection.Open();
            if (!string.IsNullOrEmpty(PreSqlCommand))
                using (var pre = new SqlCommand(PreSqlCommand, connection))
                    pre.ExecuteNonQuery();
            var cmd = new SqlCommand(commandText, connection) { CommandType = commandType, CommandTimeout = timeout };
            // Null entries are skipped as in the library, but a parameter whose Value is null is
            // added as it is, whereas the library sets Input and InputOutput parameters with a
            // null Value to DBNull.Value.
            if (commandParameters != null)
                foreach (SqlParameter p in commandParameters)
                    if (p != null)
                        cmd.Parameters.Add(p);
            return cmd;
        }
    }
}
