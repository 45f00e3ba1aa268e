/*
 * Admin contract for per-user mail import history. It creates a user's entry and updates the
 * user's last checked mail date; both operations accept a null date.
 */
using System;
using Valrarix.Api.Models.Mails;
using Valrarix.Aktenfinder.Tools.Models;

namespace Valrarix.Api.Interfaces
{
    internal interface IMailImportHistoryCacheAdmin : IMemoryTableCacheAdmin<MailImportHistory>
    {
        void CreateMailImportHistoryEntryForUser(User user, DateTime? lastCheckedMailDate);
        void UpdateLastCheckedMailDateForUser(User user, DateTime? lastCheckedMailDate);
    }
}
