/*
 * Admin contract for the external reference number cache. It maps such numbers to dossiers for a
 * user, lists the entries changed between two timestamps and updates a single entry.
 */
using System;
using System.Collections.Generic;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Api.Interfaces
{
    internal interface IExternalReferenceNumberCacheAdmin : IMemoryTableCacheAdmin<ExternalReferenceNumber>
    {
        List<Dossier> GetDossiersForExRefNumbers(User user, List<string> exRefNumbers);
        IEnumerable<ExternalReferenceNumber> GetChangedExternalReferenceNumbersWithinTimeFrame(DateTime from, DateTime to);
        void UpdateExternalReferenceNumber(ExternalReferenceNumber exRefNr);
    }
}
