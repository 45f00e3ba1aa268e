using System;

namespace Valrarix.Components.DataAccess
{
    /// <summary>
    /// Builds NexusDB connection strings; names are upper-cased and trimmed so equivalent aliases
    /// produce identical strings.
    /// </summary>
    internal static class RagNexusDbConnectionStringBuilder
    {
        #region Public-Methoden

        /// <summary>
        /// Ermittelt den Connectionstring für die angegebene Datenbank
        /// </summary>
        /// <param name="server">Name des Servers</param>
        /// <param name="port">der zu verwendende Inbound-Port des NexusDBServers</param>
        public static string GetConnectionString(string server, int port, string databaseName)
        {
            // Server and database must not be null, because ToUpper would throw; the INI read
            // result is passed through as is.
            return "server=" + server.ToUpper().Trim() + ";" +
                   "database=" + databaseName.ToUpper().Trim() + ";" +
                   "port=" + port.ToString() + ";" +
                   "BlockReadSize=1024000;Native=true;" +
                   "UserName=rag;PassWord=<password>";
        }

        /// <summary>
        /// 	EmbeddedMemory connection format:
        /// 	database=#MemoryDatabaseName;BlockReadSize=1024000;Embedded=True;Native=true
        /// </summary>
        public static string GetConnectionStringEmbeddedMemory(string databaseName)
        {
            // The leading # marks an embedded in-memory database; e.g. "abc" becomes
            // "database=#ABC;BlockReadSize=1024000;Embedded=True;Native=true".
            return
                "database=#" + databaseName.ToUpper().Trim() + ";" +
                "BlockReadSize=1024000;Embedded=True;Native=true";
        }

        #endregion Public-Methoden
    }
}
