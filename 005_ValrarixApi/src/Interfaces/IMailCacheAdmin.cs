/*
 * Admin contract for the mail cache. It adds a user's mail with a timestamp, returning a flag
 * paired with an optional Guid, and looks up a mail's Guid by hash.
 */
using System;
using Valrarix.Api.Models.Mails;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.DataTransfer.Models.DTOs;

namespace Valrarix.Api.Interfaces
{
    internal interface IMailCacheAdmin : IMemoryTableCacheAdmin<Mail>
    {
        Tuple<bool, Guid?> Add(User user, EmailDto mail, DateTime dateTimeNow);
        Guid? GetMailItemAutoRelForMailHash(string mailHash);
    }
}
