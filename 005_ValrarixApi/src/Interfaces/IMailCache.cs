/*
 * Tells whether the mail identified by a hash was already imported.
 */
namespace Valrarix.Api.Interfaces
{
    internal interface IMailCache
    {
        bool IsMailImported(string mailHash);
    }
}
