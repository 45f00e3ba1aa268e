using System.Data;
using Valrarix.Components.DataAccess.Interfaces;

namespace Valrarix.Api.Types
{
    /// <summary>
    /// Describes changes to the connection implied by e.g. creating archived dossiers database.
    /// </summary>
    public struct ScanMacsDossierImportInfo
    {
        /// <summary>
        /// Indicates whether a dossier has been provided.
        /// </summary>
        public bool HasDossier;

        /// <summary>
        /// Points to connection, which was given with WinMacs archived dossier database, if that was actually used.
        /// </summary>
        public IRagDbConnection WinMacsDossiersConnection;

        /// <summary>
        /// Indicates used SQLite-Transaction, which went with WinMacs archived dossier database.
        /// </summary>
        public IDbTransaction WinMacsDossiersTransaction;

        /// <summary>
        /// Points to connection, which was given with InsoMacs archived dossier database, if that was actually used.
        /// </summary>
        public IRagDbConnection InsoMacsDossiersConnection;

        /// <summary>
        /// Indicates used SQLite-Transaction, which went with InsoMacs archived dossier database.
        /// </summary>
        public IDbTransaction InsoMacsDossiersTransaction;

        /// <summary>
        /// Commits transactions, if any has been performed by creating archived dossier databases.
        /// </summary>
        public void Commit()
        {
            // The WinMacs transaction is committed first; if that commit throws, the InsoMacs
            // transaction is left uncommitted, and the two commits are not atomic with each other.
            WinMacsDossiersTransaction?.Commit();
            InsoMacsDossiersTransaction?.Commit();
        }

        /// <summary>
        /// Rolls back transactions, if any has been performed by creating archived dossier databases.
        /// </summary>
        public void Rollback()
        {
            // The same order applies here: an exception from the first rollback stops the second
            // from running.
            WinMacsDossiersTransaction?.Rollback();
            InsoMacsDossiersTransaction?.Rollback();
        }
    }
}
