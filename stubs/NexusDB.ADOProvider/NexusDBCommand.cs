// Stand-in for a NexusDB command: rewrites NexusDB's own SQL (NexusDBSql) and runs it through Npgsql.
using System.Data;
using System.Data.Common;
using Npgsql;

namespace NexusDB.ADOProvider
{
    public sealed class NexusDBCommand : DbCommand
    {
        private readonly NpgsqlCommand _inner;
        private DbConnection _connection;

        internal NexusDBCommand(NpgsqlCommand inner, DbConnection connection)
        {
            _inner = inner;
            _connection = connection;
        }

        public override string CommandText { get; set; } = "";
        public override int CommandTimeout { get => _inner.CommandTimeout; set => _inner.CommandTimeout = value; }
        public override CommandType CommandType { get => _inner.CommandType; set => _inner.CommandType = value; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get => _inner.UpdatedRowSource; set => _inner.UpdatedRowSource = value; }
        /// <summary>
        /// In ADO.NET a command runs on the connection assigned to it; here setting Connection only
        /// changes what this property returns, and the wrapped Npgsql command keeps running on the
        /// connection it was created with.
        /// </summary>
        protected override DbConnection DbConnection { get => _connection; set => _connection = value; }
        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;
        protected override DbTransaction DbTransaction { get => _inner.Transaction; set => _inner.Transaction = (NpgsqlTransaction)value; }

        public override void Cancel() => _inner.Cancel();

        protected override DbParameter CreateDbParameter() => _inner.CreateParameter();

        public override void Prepare()
        {
            Rewrite();
            _inner.Prepare();
        }

        public override int ExecuteNonQuery()
        {
            Rewrite();
            return _inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            Rewrite();
            return _inner.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            Rewrite();
            return new NexusDBDataReader(_inner.ExecuteReader(behavior));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }

        private void Rewrite()
        {
            _inner.CommandText = NexusDBSql.ToPostgres(CommandText);
            // NexusDB takes an enum value for a number parameter as its number; Npgsql does not.
            foreach (NpgsqlParameter parameter in _inner.Parameters)
            {
                if (parameter.Value is Enum value)
                {
                    parameter.Value = Convert.ChangeType(value, value.GetTypeCode());
                }
                // NexusDB takes a null value as NULL; Npgsql wants DBNull.
                parameter.Value ??= DBNull.Value;
            }
        }
    }
}
