// Stand-in for the maker's CysaRio.Helpers library: the ADO.NET helper that every provider derives from.
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace CysaRio.Helpers.Data
{
    /// <summary>
    /// Builds commands through the virtual NewCommand, falls back to the instance's Connection and
    /// Transaction, opens closed connections and closes the ones it opened itself once no
    /// transaction holds them.
    /// </summary>
    public abstract class SqlDataHelper
    {
        private SqlTransaction transaction;

        public string ConnectionString { get; set; }

        public SqlConnection Connection { get; set; }

        /// <summary>
        /// The open transaction, or null when there is none or it was committed or rolled back.
        /// </summary>
        public SqlTransaction Transaction
        {
            get { return transaction?.Connection == null ? null : transaction; }
        }

        public abstract SqlConnection NewConnection();

        public abstract SqlConnection NewConnection(string connectionString);

        /// <summary>
        /// Starts a transaction on the instance's Connection, creating and opening it when needed;
        /// later commands enlist in it.
        /// </summary>
        public SqlTransaction BeginTransaction()
        {
            Connection ??= NewConnection();
            if (Connection.State != ConnectionState.Open) Connection.Open();
            transaction = Connection.BeginTransaction();
            return transaction;
        }

        protected virtual SqlCommand NewCommand(string text, SqlConnection connection, SqlTransaction transaction)
        {
            var command = new SqlCommand(text, connection ?? Connection ?? NewConnection());
            command.Transaction = transaction ?? Transaction;
            return command;
        }

        protected SqlCommand NewCommand(string text)
        {
            var command = NewCommand(text, null, null);
            command.CommandType = CommandType.Text;
            return command;
        }

        protected SqlCommand NewQuery(string sql)
        {
            return NewCommand(sql);
        }

        protected SqlCommand NewSproc(string procName)
        {
            var command = NewCommand(procName, null, null);
            command.CommandType = CommandType.StoredProcedure;
            return command;
        }

        /// <summary>
        /// Adds an input parameter; a null value is sent as DBNull.
        /// </summary>
        protected SqlParameter AddParameter(SqlCommand command, string name, SqlDbType type, object value)
        {
            var parameter = new SqlParameter(name, type) { Value = value ?? DBNull.Value };
            command.Parameters.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Reads every row of the first result set; never null. Output parameters are readable
        /// afterwards.
        /// </summary>
        protected DataTable FillTable(SqlCommand command)
        {
            return Run(command, c =>
            {
                var table = new DataTable();
                using (var adapter = new SqlDataAdapter(c)) adapter.Fill(table);
                return table;
            });
        }

        protected int ExecuteNonQuery(SqlCommand command)
        {
            return Run(command, c => c.ExecuteNonQuery());
        }

        /// <summary>
        /// The first column of the first row, or null when there is none.
        /// </summary>
        protected object ExecuteScalar(SqlCommand command)
        {
            return Run(command, c => c.ExecuteScalar());
        }

        /// <summary>
        /// The scalar converted to T, or default(T) for null or DBNull.
        /// </summary>
        protected T ExecuteScalar<T>(SqlCommand command)
        {
            var value = ExecuteScalar(command);
            if (value == null || value is DBNull) return default;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(value, type);
        }

        private TResult Run<TResult>(SqlCommand command, Func<SqlCommand, TResult> action)
        {
            var connection = command.Connection;
            bool opened = connection.State != ConnectionState.Open;
            if (opened) connection.Open();
            try
            {
                return action(command);
            }
            finally
            {
                if (opened && command.Transaction == null && connection != Connection) connection.Dispose();
            }
        }
    }
}
