/*
 * Contract for caches kept in step with dossier changes. It lists the changes within a time
 * window, filtered by lawyer, notary and insolvency dossiers, and applies single changes.
 */
using System;
using System.Collections.Generic;
using Valrarix.Api.Types;

namespace Valrarix.Api.Interfaces
{
    internal interface IUpdateDossierBasedCache
    {
        void UpdateDossier(ChangedDossierInfo info);
        IEnumerable<ChangedDossierInfo> GetChangedDossiersWithinTimeFrame(DateTime from, DateTime to, bool checkLawyerDossiers, bool checkNotaryDossiers, bool checkInsolvencyDossiers);
    }
}
