/*
 * Admin contract for the WmSafeGuard access right cache, refreshable for items changed between two
 * timestamps.
 */
using System;
using Valrarix.Api.Types;

namespace Valrarix.Api.Interfaces
{
    internal interface IWmSafeGuardAccessRightCacheAdmin : IMemoryTableCacheAdmin<WmSafeGuardAccessRightDossierInfo>
    {
        void RefreshChangedItemsWithinTimeFrame(DateTime from, DateTime to);
    }
}
