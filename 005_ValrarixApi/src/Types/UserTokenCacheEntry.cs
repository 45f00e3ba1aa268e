/*
 * Holds one cached token together with a last-check and a last-touch time. Each property reads or
 * writes its field under a lock on the instance. Touch stamps the current local time as the last
 * touch.
 */
using System;

namespace Valrarix.Api.Types
{
    internal class UserTokenCacheEntry
    {
        private DateTime _lastCheck;
        private DateTime _lastTouch;
        private string _token;

        internal UserTokenCacheEntry(string token)
        {
            DateTime now = DateTime.Now;
            _lastTouch = now;
            _lastTouch = now;
            _token = token;
        }

        public DateTime LastCheck
        {
            get
            {
                // Locking on the instance itself means any other code that locks this entry also
                // blocks these accessors.
                lock (this)
                {
                    return _lastCheck;
                }
            }
            set
            {
                lock (this)
                {
                    _lastCheck = value;
                }
            }
        }

        public DateTime LastTouch
        {
            get
            {
                lock (this)
                {
                    return _lastTouch;
                }
            }
            set
            {
                lock (this)
                {
                    _lastTouch = value;
                }
            }
        }

        public string Token
        {
            get
            {
                lock (this)
                {
                    return _token;
                }
            }
            set
            {
                lock (this)
                {
                    _token = value;
                }
            }
        }

        /// <summary>
        /// Goes through the LastTouch setter, so the update takes the same instance lock as the
        /// other accessors.
        /// </summary>
        public void Touch()
        {
            LastTouch = DateTime.Now;
        }
    }
}
