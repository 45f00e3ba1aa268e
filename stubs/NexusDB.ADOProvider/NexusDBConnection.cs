// Stand-in for a NexusDB connection: every NexusDB database becomes a schema of one local PostgreSQL database.
//   server=<host>;port=<port>;database=<NAME>;UserName=..;PassWord=..  -> schema <name> on <host>:<port>
//   database=#<NAME>;...;Embedded=True  (embedded memory database)   -> schema mem_<pid>_<name>, dropped when the process ends
// Embedded databases use NEXUSDB_PGHOST / NEXUSDB_PGPORT (default 127.0.0.1:16000); the PostgreSQL database is
// NEXUSDB_PGDATABASE (default nexusdb). stubs/NexusDB.ADOProvider/setup-postgres.sh starts such a server.
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace NexusDB.ADOProvider
{
    public sealed class NexusDBConnection : DbConnection
    {
        private static readonly ConcurrentDictionary<string, bool> PreparedSchemas = new();
        private static readonly ConcurrentDictionary<string, string> MemorySchemas = new();

        private readonly NpgsqlConnection _inner = new();
        private string _connectionString = "";
        private string _database = "";
        private string _schema;
        private bool _memory;

        static NexusDBConnection()
        {
            AppDomain.CurrentDomain.ProcessExit += (_, _) => DropMemorySchemas();
        }

        public override string ConnectionString
        {
            get => _connectionString;
            set
            {
                var nexus = new DbConnectionStringBuilder { ConnectionString = value ?? "" };
                string Get(string key) => nexus.TryGetValue(key, out var v) ? Convert.ToString(v)?.Trim() : null;

                _connectionString = value ?? "";
                _database = Get("database") ?? "";
                _memory = _database.StartsWith('#') || string.Equals(Get("Embedded"), "true", StringComparison.OrdinalIgnoreCase);
                var name = _database.TrimStart('#').ToLowerInvariant();
                _schema = _memory ? $"mem_{Environment.ProcessId}_{name}" : name;

                var pg = new NpgsqlConnectionStringBuilder
                {
                    Host = _memory ? Environment.GetEnvironmentVariable("NEXUSDB_PGHOST") ?? "127.0.0.1" : Get("server"),
                    Port = int.TryParse(_memory ? Environment.GetEnvironmentVariable("NEXUSDB_PGPORT") ?? "16000" : Get("port"), out var port) ? port : 16000,
                    Database = Environment.GetEnvironmentVariable("NEXUSDB_PGDATABASE") ?? "nexusdb",
                    Username = Get("UserName") ?? "rag",
                    Password = Get("PassWord"),
                    SearchPath = _schema
                };
                _inner.ConnectionString = pg.ConnectionString;
            }
        }

        public override string Database => _database;
        /// <summary>
        /// DataSource and ServerVersion describe the PostgreSQL server behind the stub, not a
        /// NexusDB server, so code that reads the server version sees PostgreSQL's.
        /// </summary>
        public override string DataSource => _inner.DataSource;
        public override string ServerVersion => _inner.ServerVersion;
        public override ConnectionState State => _inner.State;
        public override int ConnectionTimeout => _inner.ConnectionTimeout;

        public override void Open()
        {
            if (string.IsNullOrEmpty(_schema))
            {
                throw new ArgumentException("NexusDB connection string names no database: " + _connectionString);
            }

            _inner.Open();
            PrepareSchema();
        }

        public override void Close() => _inner.Close();

        /// <summary>
        /// ADO.NET providers switch an open connection to another database here; this stub always
        /// throws, so reaching another database (schema) needs a new connection string.
        /// </summary>
        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) =>
            _inner.BeginTransaction(isolationLevel == IsolationLevel.Snapshot ? IsolationLevel.RepeatableRead : isolationLevel);

        protected override DbCommand CreateDbCommand() => new NexusDBCommand(_inner.CreateCommand(), this);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }

        // A database is made on first use; a memory database is made afresh once per process.
        private void PrepareSchema()
        {
            if (PreparedSchemas.ContainsKey(_schema))
            {
                return;
            }

            lock (PreparedSchemas)
            {
                if (PreparedSchemas.ContainsKey(_schema))
                {
                    return;
                }

                var quoted = "\"" + _schema + "\"";
                using var cmd = _inner.CreateCommand();
                cmd.CommandText = (_memory ? $"DROP SCHEMA IF EXISTS {quoted} CASCADE; CREATE SCHEMA {quoted};" : $"CREATE SCHEMA IF NOT EXISTS {quoted};") +
                    " CREATE COLLATION IF NOT EXISTS public.nexus_ci (provider = icu, locale = 'und-u-ks-level2', deterministic = false);";
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (PostgresException e) when (e.SqlState is PostgresErrorCodes.UniqueViolation or PostgresErrorCodes.DuplicateSchema or PostgresErrorCodes.DuplicateObject)
                {
                    // another process made it at the same moment
                }

                if (_memory)
                {
                    MemorySchemas[_schema] = _inner.ConnectionString;
                }
                PreparedSchemas[_schema] = true;
            }
        }

        private static void DropMemorySchemas()
        {
            foreach (var (schema, connectionString) in MemorySchemas)
            {
                try
                {
                    using var connection = new NpgsqlConnection(connectionString);
                    connection.Open();
                    using var cmd = connection.CreateCommand();
                    cmd.CommandText = $"DROP SCHEMA IF EXISTS \"{schema}\" CASCADE";
                    cmd.ExecuteNonQuery();
                }
                catch (NpgsqlException)
                {
                    // server already gone: the setup script clears mem_ schemas when it starts it
                }
            }
        }
    }
}
