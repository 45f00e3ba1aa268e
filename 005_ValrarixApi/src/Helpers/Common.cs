namespace Valrarix.Api.Helpers
{
    /// <summary>
    /// Table and column names shared by the product databases.
    /// </summary>
    public static class Common
    {
        public const string COLUMN_AUTOREL = "AutoRel";
        public const string TABLE_SACHBEARBEITERZUAKTE = "SachbearbeiterZuAkte";
    }
}
