// Stand-in for the OLE DB provider (the Access engine) off Windows: the Access file named by
// Data Source is stood in for by the PostgreSQL database of that name on this machine, and every
// command is handed on to it through Npgsql; ? parameters go on by position.
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using BELSABEX.Stubs;
using Npgsql;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal NpgsqlConnection conn;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder access = new DbConnectionStringBuilder { ConnectionString = connectionString };
            conn = new NpgsqlConnection(new NpgsqlConnectionStringBuilder { Host = "localhost", Database = (string)access["Data Source"], Username = (string)access["User ID"], Password = (string)access["Password"] }.ToString());
        }

        public ConnectionState State
        {
            get { return conn.State; }
        }

        public void Open()
        {
            conn.Open();
        }

        public void Close()
        {
            conn.Close();
        }

        public void Dispose()
        {
            conn.Dispose();
        }
    }

    public class OleDbCommand
    {
        private string commandText;
        private OleDbConnection connection;

        public List<OleDbParameter> Parameters = new List<OleDbParameter>();
        /// <summary>
        /// CommandType is stored but never read, so StoredProcedure changes nothing here, unlike
        /// OLE DB, which then calls the text as a procedure.
        /// </summary>
        public CommandType CommandType = CommandType.Text;

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            this.commandText = commandText;
            this.connection = connection;
        }

        public int ExecuteNonQuery()
        {
            return ToNpgsql().ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            return ToNpgsql().ExecuteScalar();
        }

        internal NpgsqlCommand ToNpgsql()
        {
            int n = 0;
            NpgsqlCommand cmd = new NpgsqlCommand(SqlDialect.ToPostgres(Regex.Replace(commandText, @"'[^']*'|\?", m => m.Value == "?" ? "@p" + n++ : m.Value)), connection.conn);
            for (int i = 0; i < Parameters.Count; i++)
                cmd.Parameters.AddWithValue("p" + i, Parameters[i].Value);
            return cmd;
        }
    }

    public class OleDbParameter
    {
        public object Value;

        /// <summary>
        /// The name is dropped, whereas OLE DB keeps it as ParameterName; with ? placeholders, both
        /// bind only by position in Parameters.
        /// </summary>
        public OleDbParameter(string name, object value)
        {
            Value = value;
        }
    }

    public class OleDbDataAdapter
    {
        private OleDbCommand command;

        public OleDbDataAdapter(OleDbCommand command)
        {
            this.command = command;
        }

        public int Fill(DataSet dataSet)
        {
            return new NpgsqlDataAdapter(command.ToNpgsql()).Fill(dataSet);
        }
    }
}
