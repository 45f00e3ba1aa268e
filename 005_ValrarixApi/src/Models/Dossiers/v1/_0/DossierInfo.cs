/*
 * Value type that carries a dossier's id, its dossier type and its external reference number type
 * together.
 */
using System;
using Valrarix.DataTransfer.Enums;
using Valrarix.GlobalConstants;

namespace Valrarix.Api.Models.Dossiers.v1._0
{
    public struct DossierInfo
    {
        public Guid Id;
        public DossierType Type;
        public ExternalReferenceNumberType ExRefNrType;
    }
}
