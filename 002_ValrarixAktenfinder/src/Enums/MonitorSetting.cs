/*
 * Monitoring scope: none, this device only, or all devices.
 */
namespace Valrarix.Aktenfinder.Enums {
    public enum MonitorSetting
    {
        NotMonitored,
        ThisDevice,
        AllDevices
    }
}
