namespace Valrarix.Api.Interfaces
{
    /// <summary>
    /// Read side of the history entry cache; the entries are read through <see cref="IHistoriePlusCacheAdmin"/>.
    /// </summary>
    internal interface IHistoriePlusCache
    {
    }
}
