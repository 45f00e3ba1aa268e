namespace Valrarix.Api.Aktenfinder.SearchDossierByMail
{
    /// <summary>
    /// <para>Importance of email address being connected to parties</para>
    /// </summary>
    internal enum RelationWeighting
    {
        /// <summary>
        /// very unimportant
        /// </summary>
        Lowest = 0,
        /// <summary>
        /// unimportant
        /// </summary>
        Lower = 1,
        /// <summary>
        /// important
        /// </summary>
        Moderate = 2,
        /// <summary>
        /// very important
        /// </summary>
        Higher = 3,
        /// <summary>
        /// most important
        /// </summary>
        Highest = 4,

        Low = Lowest
    }
}
