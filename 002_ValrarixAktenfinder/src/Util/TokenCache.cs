/*
 * Holds a single JWT in process-wide static state; reads, writes and deletes all go through one
 * lock, and deleting resets the value to null.
 */
namespace Valrarix.Aktenfinder.Util
{
    public static class TokenCache
    {
        private static readonly object Lock = new object();

        private static string _jwt;

        public static string GetJwt()
        {
            lock (Lock)
                return _jwt;
        }

        public static void SetJwt(string jwt)
        {
            lock (Lock)
                _jwt = jwt;
        }

        public static void DeleteJwt()
        {
            lock (Lock)
                _jwt = null;
        }
    }
}
