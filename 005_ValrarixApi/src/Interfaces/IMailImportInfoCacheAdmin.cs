/*
 * Admin contract for mail import records that link mail items to HistoriePlus entries. It lists
 * the HistoriePlus ids for a mail item's id and adds a link that carries the user, the product and
 * a timestamp.
 */
using System;
using System.Collections.Generic;
using Valrarix.Api.Models.Mails;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Components.GlobalTypes;

namespace Valrarix.Api.Interfaces
{
    internal interface IMailImportInfoCacheAdmin : IMemoryTableCacheAdmin<MailImportInfo>
    {
        List<Guid> GetHistoriePlusEntriesForMailItemAutoRel(Guid? autoRel);
        void Add(User user, Guid? autoRelMailItem, Guid autoRelHistoriePlus, RagProduct ragProduct, DateTime dateTimeNow);
    }
}
