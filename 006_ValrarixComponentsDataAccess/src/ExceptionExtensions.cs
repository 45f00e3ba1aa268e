/*
 * Extension helpers that cut an exception's message short at an embedded NUL character. The
 * message is rewritten through reflection because Exception.Message has no setter.
 */
namespace Valrarix.Components.DataAccess
{
    public static class ExceptionExtensions
    {
        internal static void SetMessage(this Exception exception, string message)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            var exceptionType = typeof(Exception);
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;

            // Writes the private _message field of System.Exception; if no such field is found,
            // the null-conditional call changes nothing.
            exceptionType.GetField("_message", flags)?.SetValue(exception, message);
        }

        public static void FixNexusAdoMsg(this Exception ex)
        {
            if (ex.Message.Contains(char.MinValue))
            {
                // Cuts at the first NUL and also drops the character before it: in "abc.\0x" the
                // NUL is at index 4, so the message becomes "abc".
                ex.SetMessage(ex.Message.Substring(0, ex.Message.IndexOf(char.MinValue) - 1));
            }
        }
    }
}
