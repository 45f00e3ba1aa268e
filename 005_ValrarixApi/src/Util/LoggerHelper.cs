using NLog;
using Valrarix.Components.DependencyInjection;

namespace Valrarix.Api.Util
{
    /// <summary>
    /// Writes refused logins to the log.
    /// </summary>
    public static class LoggerHelper
    {
        public static void LogFailedLogin(string userName, FailedLoginReason reason)
        {
            DI.Resolve<ILogger>().Warn($"Failed login of user '{userName}': {reason}.");
        }

        /// <summary>
        /// The user was authenticated but lacks the licence or the right for the application.
        /// </summary>
        public static void LogUnauthorizedLoginAttempt(string userName, int code)
        {
            DI.Resolve<ILogger>().Warn($"Unauthorized login attempt of user '{userName}' (code {code}).");
        }
    }
}
