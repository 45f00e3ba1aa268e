/*
 * Builds and caches connection strings for one product, one per database alias type. The memory
 * types give embedded in-memory databases. The file-based types read server, port and database
 * alias from the Database section of the product's INI file and hand them to
 * RagNexusDbConnectionStringBuilder. Each result, even an empty one, is stored on first request
 * and returned unchanged after that.
 */
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.GlobalTypes;
using Valrarix.Components.IniFileAccess.Interfaces;
using Valrarix.Components.IniFileAccess;
using System.Collections.Generic;

namespace Valrarix.Components.DataAccess
{
    internal class RagAliasResolverContext : IRagAliasResolverContext
    {
        #region Constants

        public const string RagMemoryDatabaseName = "RagMemoryDatabase";
        private const string DatabaseSectionName = "Database";
        private const string ServerAppDbKeyName = "ServerAppDb";
        private const string ServerRacSysDbKeyName = "ServerRacSysDb";
        private const string PortAppDbKeyName = "PortAppDb";
        private const string PortRacSysDbKeyName = "PortRacSysDb";
        private const string AliasAppDbKeyName = "AliasAppDb";
        private const string AliasFixDataDbKeyName = "AliasFixDataDb";
        private const string AliasRacSysDbKeyName = "AliasRacSysDb";
        private const string AliasRagSharedDbKeyName = "AliasRagSharedDb";

        #endregion Constants

        #region Private Fields

        /// <summary>
        /// Holds every resolved string, including empty ones, so each alias type is built at most
        /// once per context and later INI edits are not picked up.
        /// </summary>
        private readonly Dictionary<RagDbAliasType, string> _connectionStrings;

        #endregion Private Fields

        #region Protected Fields

        private readonly RagProduct _context;
        /// <summary>
        /// May be null; then every INI-based alias type resolves to an empty string.
        /// </summary>
        private readonly IRagIniFile? _iniFile;

        #endregion Protected Fields

        #region Public Constructors

        public RagAliasResolverContext(RagProduct context, IRagIniFile? iniFile)
        {
            _connectionStrings = [];
            _iniFile = iniFile;
            _context = context;
        }

        /// <summary>
        /// Converts the product name to the enum through ProductHelper before delegating.
        /// </summary>
        public RagAliasResolverContext(string context, IRagIniFile? iniFile) : this(ProductHelper.ContextNameToProduct(context), iniFile)
        { }

        #endregion Public Constructors

        #region Private Methods

        private string GetConnectionStringFromIniByKeyName(string serverKeyName, string portKeyName, string databaseKeyName)
        {
            if (_iniFile != null)
            {
                var server = _iniFile.Read(serverKeyName, DatabaseSectionName);
                // A missing or non-numeric port falls back to 16000; for example, a stored value
                // of "abc" yields port=16000 in the result.
                if (!int.TryParse(_iniFile.Read(portKeyName, DatabaseSectionName), out int port))
                {
                    port = 16000;
                }

                var database = _iniFile.Read(databaseKeyName, DatabaseSectionName);

                // The builder trims and upper-cases server and database, so a server value of "
                // srv1 " ends up as "SRV1".
                return RagNexusDbConnectionStringBuilder.GetConnectionString(server, port, database);
            }

            return string.Empty;
        }

        #endregion Private Methods

        #region IRagAliasResolverContext Member

        public string ResolveConnectionString(RagDbAliasType dbAliasType)
        {
            if (!_connectionStrings.TryGetValue(dbAliasType, out var connectionString))
            {
                switch (dbAliasType)
                {
                    case RagDbAliasType.Memory:
                        connectionString = RagNexusDbConnectionStringBuilder.GetConnectionStringEmbeddedMemory(RagMemoryDatabaseName + _context.ToString());
                        break;

                    case RagDbAliasType.MemoryShared:
                        connectionString = RagNexusDbConnectionStringBuilder.GetConnectionStringEmbeddedMemory(RagMemoryDatabaseName);
                        break;

                    case RagDbAliasType.AppDb:
                        // AppDb, FixData and RagShared share the AppDb server and port keys and
                        // differ only in the database alias key, while RacSys has its own server
                        // and port keys.
                        connectionString = GetConnectionStringFromIniByKeyName(ServerAppDbKeyName, PortAppDbKeyName, AliasAppDbKeyName);
                        break;

                    case RagDbAliasType.FixData:
                        connectionString = GetConnectionStringFromIniByKeyName(ServerAppDbKeyName, PortAppDbKeyName, AliasFixDataDbKeyName);
                        break;

                    case RagDbAliasType.RacSys:
                        connectionString = GetConnectionStringFromIniByKeyName(ServerRacSysDbKeyName, PortRacSysDbKeyName, AliasRacSysDbKeyName);
                        break;

                    case RagDbAliasType.RagShared:
                        connectionString = GetConnectionStringFromIniByKeyName(ServerAppDbKeyName, PortAppDbKeyName, AliasRagSharedDbKeyName);
                        break;

                    default:
                        // Unknown and any other type give an empty string, which is cached like
                        // any other result.
                        connectionString = string.Empty;
                        break;
                }

                _connectionStrings.Add(dbAliasType, connectionString);
            }

            return connectionString;
        }

        #endregion IRagAliasResolverContext Member
    }
}
