// SQL Server stand-in: a command, T-SQL text or a stored procedure's name, run by the T-SQL engine on SQLite.
namespace System.Data.SqlClient
{
    public sealed class SqlCommand
    {
        private readonly string commandText;
        private readonly SqlConnection connection;

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            commandText = cmdText;
            this.connection = connection;
        }

        public CommandType CommandType { get; set; } = CommandType.Text;

        public int CommandTimeout { get; set; }

        /// <summary>
        /// Never read here; statements join the connection's transaction, whereas SqlClient throws
        /// if this doesn't match it.
        /// </summary>
        public SqlTransaction Transaction { get; set; }

        public SqlParameterCollection Parameters { get; } = new SqlParameterCollection();

        public int ExecuteNonQuery()
        {
            return Run().RecordsAffected;
        }

        public SqlDataReader ExecuteReader()
        {
            return new SqlDataReader(Run().ResultSets);
        }

        /// <summary>
        /// Ignores the behavior, unlike SqlClient, which honours flags such as CloseConnection.
        /// </summary>
        public SqlDataReader ExecuteReader(CommandBehavior behavior)
        {
            return ExecuteReader();
        }

        public object ExecuteScalar()
        {
            foreach (ResultSet set in Run().ResultSets)
                return set.Rows.Count == 0 ? null : set.Rows[0][0];
            return null;
        }

        private BatchResult Run()
        {
            if (connection == null || connection.Sqlite == null)
                throw new InvalidOperationException("ExecuteNonQuery requires an open and available Connection.");
            var engine = new TSqlEngine(connection);
            return CommandType == CommandType.StoredProcedure
                ? engine.ExecuteProcedure(commandText, Parameters)
                : engine.ExecuteBatch(commandText, Parameters);
        }
    }
}
