namespace Valrarix.Api.Interfaces
{
    /// <summary>
    /// Read side of the rename terms cache; the terms are read through <see cref="IRenameTermsCacheAdmin"/>.
    /// </summary>
    internal interface IRenameTermsCache
    {
    }
}
