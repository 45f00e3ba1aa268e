namespace Valrarix.Api.Util
{
    /// <summary>
    /// Why a login was refused.
    /// </summary>
    public enum FailedLoginReason
    {
        InvalidUsername,
        MissingPassword,
        InvalidPassword,
        NoPasswordSet
    }
}
