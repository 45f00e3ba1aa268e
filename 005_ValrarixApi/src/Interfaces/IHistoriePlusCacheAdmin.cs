/*
 * Admin contract for the HistoriePlus cache. It returns import history keyed by mail hash and adds
 * entries, each optionally linked to a dossier.
 */
using System;
using System.Collections.Generic;
using Valrarix.Api.Models.Mails;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Api.Interfaces
{
    internal interface IHistoriePlusCacheAdmin : IMemoryTableCacheAdmin<HistoriePlusEntry>
    {
        Dictionary<string, ImportHistory> GetImportHistoryForMails(List<string> mailHashes);
        void Add(Guid autoRelHistoriePlus, Dossier dossier = null);
    }
}
