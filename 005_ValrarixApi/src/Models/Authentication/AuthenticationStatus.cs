/*
 * Possible results of a login attempt. None has the value zero, so it is the default.
 */
namespace Valrarix.Api.Models.Authentication
{
    public enum AuthenticationStatus
    {
        None = 0,
        Successful = 1,
        NotFound = 2,
        Error = 3,
        LicensePoolExceeded = 4
    }
}
