namespace Valrarix.Api.Helpers
{
    public static class StringConstants
    {
        /// <summary>
        /// Column names common to the product tables.
        /// </summary>
        public static class Field
        {
            public const string AutoRel = "AutoRel";
            public const string LastChangeDate = "LastChangeDate";
        }
    }
}
