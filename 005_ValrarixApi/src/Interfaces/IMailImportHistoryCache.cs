/*
 * Reads a user's last checked mail date, which may be null.
 */
using System;
using Valrarix.Aktenfinder.Tools.Models;

namespace Valrarix.Api.Interfaces
{
    internal interface IMailImportHistoryCache
    {
        DateTime? GetLastCheckedMailDate(User user);
    }
}
