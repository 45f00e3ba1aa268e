namespace Valrarix.Components.DataAccess
{
    /// <summary>
    /// Extension helpers for System.Exception used inside the data-access layer.
    /// </summary>
    internal static class ExceptionExtensions
    {
        public static void SetMessage(this Exception exception, string message)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            var exceptionType = typeof(Exception);
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;

            // Writes the private message field by reflection; if the runtime has no field of that
            // name, the call silently does nothing.
            exceptionType.GetField("_message", flags)?.SetValue(exception, message);
        }
    }
}
