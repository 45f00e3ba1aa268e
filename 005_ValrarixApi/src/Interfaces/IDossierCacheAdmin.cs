using System;
using System.Collections.Generic;
using Valrarix.Api.Models.Dossiers.v1._0;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;
using Valrarix.GlobalConstants;

namespace Valrarix.Api.Interfaces
{
    /// <summary>
    /// Combines table cache administration for dossiers with incremental updates from
    /// changed-dossier information.
    /// </summary>
    internal interface IDossierCacheAdmin : IMemoryTableCacheAdmin<Dossier>, IUpdateDossierBasedCache
    {
        /// <summary>
        /// Returns the ref numbers for given dossier IDs.
        /// </summary>
        /// <param name="dossierIds"></param>
        /// <returns></returns>
        List<String> GetRefNumbersForDossierIds(List<Guid> dossierIds);

        /// <summary>
        /// Each DossierInfo carries an id, a dossier type and an external reference number type.
        /// </summary>
        List<Dossier> GetDossiersByDossierInfo(List<DossierInfo> dossierInfos);
    }
}
