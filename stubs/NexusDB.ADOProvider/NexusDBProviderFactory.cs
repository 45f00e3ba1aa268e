// Stand-in for NexusDB's ADO.NET provider factory (NexusDB can't be had here): the one member 006 calls.
// Its connections hand on to a local PostgreSQL through Npgsql (see NexusDBConnection).
using System.Data.Common;

namespace NexusDB.ADOProvider
{
    public sealed class NexusDBProviderFactory : DbProviderFactory
    {
        public static readonly NexusDBProviderFactory Instance = new();

        static NexusDBProviderFactory()
        {
            // NexusDB DATETIME values carry no time zone: read and write them as plain timestamps whatever their Kind.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        public override DbConnection CreateConnection() => new NexusDBConnection();
    }
}
