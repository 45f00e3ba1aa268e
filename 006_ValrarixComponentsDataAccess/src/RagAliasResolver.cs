/*
 * Maps a product, or a product name, plus a database alias type to a connection string. Lookups go
 * through a per-key cache of resolver contexts. On a miss, a context is built from the product's
 * system INI file, which comes from a lazily created RagRacSysIniFiles, and that context builds
 * and caches the strings. For product keys, the in-memory alias types skip the contexts entirely.
 * A key whose INI file cannot be found is never cached, so it is looked up again on every call and
 * makes ResolveAlias throw each time.
 */
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.GlobalTypes;
using Valrarix.Components.IniFileAccess;
using Valrarix.Components.IniFileAccess.Interfaces;

namespace Valrarix.Components.DataAccess
{
    public class RagAliasResolver : IRagAliasResolver
    {
        #region Private Fields

        /// <summary>
        /// Contexts keyed by the product enum; only non-null contexts are stored.
        /// </summary>
        private readonly Dictionary<RagProduct, IRagAliasResolverContext> _aliasContexts;
        /// <summary>
        /// Separate cache for lookups by product name, filled only by the string overloads.
        /// </summary>
        private readonly Dictionary<string, IRagAliasResolverContext> _stringAliasContexts;

        /// <summary>
        /// Defaults to true, and the path constructor leaves it that way, so only the bool
        /// constructor can turn INI reading off.
        /// </summary>
        private readonly bool _useIniFile = true;
        /// <summary>
        /// Created on the first context lookup and reused afterwards; the path or default mode in
        /// effect at that moment holds for the resolver's lifetime.
        /// </summary>
        private IniFileAccess.Interfaces.IRagRacSysIniFiles _sysIniFiles;
        private readonly string _iniFilePath;

        #endregion Private Fields

        #region Private Constructors

        private RagAliasResolver()
        {
            _aliasContexts = new();
            _stringAliasContexts = new();
        }

        #endregion Private Constructors

        #region Public Constructors

        public RagAliasResolver(bool UseIniFile = true)
            : this()
        {
            _useIniFile = UseIniFile;
        }

        public RagAliasResolver(string pathToIniFile)
            : this()
        {
            _iniFilePath = pathToIniFile;
        }

        #endregion Public Constructors

        #region IRagAliasResolver Member

        public string ResolveAlias(RagProduct context, RagDbAliasType dbAliasType)
        {
            switch (dbAliasType)
            {
                case RagDbAliasType.Memory:
                    // The product name is appended, so each product gets its own embedded memory
                    // database, while MemoryShared below uses the bare name for all products.
                    return RagNexusDbConnectionStringBuilder.GetConnectionStringEmbeddedMemory(RagAliasResolverContext.RagMemoryDatabaseName + context.ToString());

                case RagDbAliasType.MemoryShared:
                    return RagNexusDbConnectionStringBuilder.GetConnectionStringEmbeddedMemory(RagAliasResolverContext.RagMemoryDatabaseName);

                default:
                    var aliasContext = GetContextForProduct(context);
                    if (aliasContext != null)
                    {
                        // Without INI reading the context has no file, so the alias type is
                        // replaced by Unknown, which the context turns into an empty string.
                        return aliasContext.ResolveConnectionString(_useIniFile ? dbAliasType : RagDbAliasType.Unknown);
                    }
                    throw new RagDataAccessException("Der Kontext " + context.ToString() + " konnte nicht aufgelöst werden.");
            }
        }

        public string ResolveAlias(string context, RagDbAliasType dbAliasType)
        {
            // Unlike the enum overload, this path reads the INI file even when _useIniFile is
            // false, and it lets the context handle memory alias types.
            var aliasContext = GetContextForProduct(context);
            if (aliasContext == null)
            {
                throw new RagDataAccessException("Der Kontext " + ProductHelper.ContextNameToProduct(context) + " konnte nicht aufgeloest werden.");
            }

            return aliasContext.ResolveConnectionString(dbAliasType);
        }

        private IRagAliasResolverContext? GetContextForProduct(RagProduct context)
        {
            if (!_aliasContexts.TryGetValue(context, out var resolverContext))
            {
                resolverContext = GetResolverContext(context);
                if (resolverContext != null)
                {
                    _aliasContexts.Add(context, resolverContext);
                }
            }
            return resolverContext;
        }

        private IRagAliasResolverContext? GetContextForProduct(string context)
        {
            if (!_stringAliasContexts.TryGetValue(context, out var resolverContext))
            {
                resolverContext = GetResolverContext(context);
                if (resolverContext != null)
                {
                    _stringAliasContexts.Add(context, resolverContext);
                }
            }
            return resolverContext;
        }

        private IRagAliasResolverContext? GetResolverContext(RagProduct context)
        {
            IRagAliasResolverContext? resolverContext = null;
            IRagIniFile? iniFile = null;
            if (_useIniFile)
            {
                // prüfe ob pfad zur ini file im konstruktor angegeben wurde oder lediglich if _sysIniFiles nicht schon instanziert ist
                if (_iniFilePath == null || _iniFilePath == string.Empty)
                {
                    _sysIniFiles ??= new RagRacSysIniFiles(false);
                }
                else
                {
                    _sysIniFiles ??= new RagRacSysIniFiles(_iniFilePath);
                }
                // Returns null when no INI file exists for the product, which leaves the context
                // null and uncached.
                iniFile = _sysIniFiles.GetRacSysIniFile(context);
            }

            // A context without an INI file is built only when INI reading is off; its file-based
            // alias types then resolve to empty strings.
            if (iniFile != null || !_useIniFile)
            {
                resolverContext = new RagAliasResolverContext(context, iniFile);
            }

            return resolverContext;
        }

        private IRagAliasResolverContext? GetResolverContext(string context)
        {
            // prüfe ob pfad zur ini file im konstruktor angegeben wurde oder lediglich if _sysIniFiles nicht schon instanziert ist
            if (_iniFilePath == null || _iniFilePath == string.Empty)
            {
                _sysIniFiles ??= new RagRacSysIniFiles(false);
            }
            else
            {
                _sysIniFiles ??= new RagRacSysIniFiles(_iniFilePath);
            }

            IRagAliasResolverContext? resolverContext = null;
            var RacSysIniFile = _sysIniFiles.GetRacSysIniFile(context);
            if (RacSysIniFile != null)
            {
                resolverContext = new RagAliasResolverContext(context, RacSysIniFile);
            }
            return resolverContext;
        }

        public bool IsSameDatabase(RagProduct context1, RagDbAliasType dbAliasType1, RagProduct context2, RagDbAliasType dbAliasType2)
        {
            // Compares the two resolved strings with ordinal, case-sensitive equality; either
            // lookup throws if its context cannot be resolved.
            return
                ResolveAlias(context1, dbAliasType1).Equals(ResolveAlias(context2, dbAliasType2));
        }

        public bool ContextExists(RagProduct context)
        {
            // As a side effect, this caches the context, so a later ResolveAlias for the same
            // product reuses it.
            return GetContextForProduct(context) != null;
        }
        #endregion IRagAliasResolver Member
    }
}
