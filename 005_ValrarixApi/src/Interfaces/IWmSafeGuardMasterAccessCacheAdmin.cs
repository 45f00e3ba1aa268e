/*
 * Admin contract for the WmSafeGuard master access cache, refreshable for items changed between
 * two timestamps.
 */
using System;
using Valrarix.Api.Types;

namespace Valrarix.Api.Interfaces
{
    internal interface IWmSafeGuardMasterAccessCacheAdmin : IMemoryTableCacheAdmin<WmSafeGuardMasterDossierInfo>
    {
        void RefreshChangedItemsWithinTimeFrame(DateTime from, DateTime to);
    }
}
