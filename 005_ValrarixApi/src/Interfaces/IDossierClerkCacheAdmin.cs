/*
 * Admin contract for the dossier clerk cache, which also refreshes entries changed within a time
 * frame.
 */
using System;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Api.Interfaces
{
    internal interface IDossierClerkCacheAdmin : IMemoryTableCacheAdmin<DossierClerk>
    {
        void RefreshChangedItemsWithinTimeFrame(DateTime from, DateTime to);
    }
}
