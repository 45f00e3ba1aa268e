/*
 * Import outcome: not yet imported, succeeded, or failed.
 */
namespace Valrarix.Aktenfinder.Enums {
    public enum ImportStatus
    {
        NotImported,
        Success,
        Error
    }
}
