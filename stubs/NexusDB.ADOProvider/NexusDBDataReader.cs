// Stand-in for a NexusDB data reader: hands on to Npgsql's reader. NexusDB's one-byte Byte columns are kept
// as smallint in PostgreSQL and read back as byte here, as NexusDB gives them.
using System.Collections;
using System.Data;
using System.Data.Common;

namespace NexusDB.ADOProvider
{
    public sealed class NexusDBDataReader : DbDataReader
    {
        private readonly DbDataReader _inner;

        internal NexusDBDataReader(DbDataReader inner) { _inner = inner; }

        /// <summary>
        /// Any smallint column counts as a Byte column, so a column that really holds 16-bit
        /// numbers is reported as byte too.
        /// </summary>
        private bool IsByte(int ordinal) => _inner.GetFieldType(ordinal) == typeof(short);

        public override object GetValue(int ordinal)
        {
            var value = _inner.GetValue(ordinal);
            // Convert.ToByte throws OverflowException for a smallint value below 0 or above 255,
            // where a NexusDB Byte column could never hold such a value.
            return value is short s && IsByte(ordinal) ? Convert.ToByte(s) : value;
        }

        public override int GetValues(object[] values)
        {
            var count = Math.Min(values.Length, FieldCount);
            for (var i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }
            return count;
        }

        public override Type GetFieldType(int ordinal) => IsByte(ordinal) ? typeof(byte) : _inner.GetFieldType(ordinal);

        public override DataTable GetSchemaTable()
        {
            var schema = _inner.GetSchemaTable();
            if (schema != null)
            {
                foreach (DataRow row in schema.Rows)
                {
                    // The schema table reports byte for every smallint column, matching
                    // GetFieldType, so the DataType seen through either one agrees.
                    if (row["DataType"] as Type == typeof(short))
                    {
                        row["DataType"] = typeof(byte);
                    }
                }
            }
            return schema;
        }

        public override byte GetByte(int ordinal) => Convert.ToByte(_inner.GetValue(ordinal));
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int Depth => _inner.Depth;
        public override int FieldCount => _inner.FieldCount;
        public override bool HasRows => _inner.HasRows;
        public override bool IsClosed => _inner.IsClosed;
        public override int RecordsAffected => _inner.RecordsAffected;
        public override bool GetBoolean(int ordinal) => _inner.GetBoolean(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => _inner.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => _inner.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => _inner.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => _inner.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => _inner.GetDouble(ordinal);
        public override float GetFloat(int ordinal) => _inner.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => _inner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => _inner.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => _inner.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => _inner.GetInt64(ordinal);
        public override string GetName(int ordinal) => _inner.GetName(ordinal);
        public override int GetOrdinal(string name) => _inner.GetOrdinal(name);
        public override string GetString(int ordinal) => _inner.GetString(ordinal);
        public override bool IsDBNull(int ordinal) => _inner.IsDBNull(ordinal);
        public override bool NextResult() => _inner.NextResult();
        public override bool Read() => _inner.Read();
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        public override void Close() => _inner.Close();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
