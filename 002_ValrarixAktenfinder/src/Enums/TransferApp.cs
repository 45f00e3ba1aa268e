/*
 * NotSet is -1, so Fachanwendung is 0 and ScanMacs is 1.
 */
namespace Valrarix.Aktenfinder.Enums {
    public enum TransferApp {
        NotSet = -1,
        Fachanwendung,
        ScanMacs
    }
}
