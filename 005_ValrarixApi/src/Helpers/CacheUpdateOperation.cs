namespace Valrarix.Api.Helpers
{
    /// <summary>
    /// What a refresh does with a changed dossier in a cache.
    /// </summary>
    public enum CacheUpdateOperation
    {
        Insert,
        Update,
        Delete,
        Create,

        DELETE = Delete
    }
}
