namespace Valrarix.Api.Helpers
{
    /// <summary>
    /// Column names of the DossierCache table and of the dossier tables it is loaded from.
    /// </summary>
    public static class Column
    {
        public const string Id = "Id";
        public const string DossierType = "DossierType";
        public const string ReferenceNumber = "ReferenceNumber";
        public const string NotaryPrefix = "NotaryPrefix";
        public const string DossierCase = "DossierCase";
        public const string Cause = "Cause";
        public const string Lawyer = "Lawyer";
        public const string Clerk = "Clerk";
        public const string StatusKz = "StatusKz";
        public const string LastChangeDate = "LastChangeDate";
    }
}
