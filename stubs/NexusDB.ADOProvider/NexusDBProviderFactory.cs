// Stand-in for NexusDB's ADO.NET provider factory (NexusDB can't be had here): the one member 006 calls.
using System.Data.Common;

namespace NexusDB.ADOProvider
{
    public sealed class NexusDBProviderFactory : DbProviderFactory
    {
        public static readonly NexusDBProviderFactory Instance = new();

        public override DbConnection CreateConnection() => throw new NotImplementedException();
    }
}
