/*
 * Process-wide list of Outlook mail items gathered for later processing, guarded by one lock: Add
 * appends only items not yet present, GetQueuedItems hands out a snapshot copy, and Clear empties
 * it.
 */
using System.Collections.Generic;

namespace Valrarix.Aktenfinder.Mail
{
    internal static class MailItemQueue
    {
        private static readonly List<Microsoft.Office.Interop.Outlook.MailItem> QueuedMailItems = new List<Microsoft.Office.Interop.Outlook.MailItem>();
        private static readonly object Lock = new object();

        public static void Add(List<Microsoft.Office.Interop.Outlook.MailItem> mailItems)
        {
            lock (Lock)
            {
                foreach (var mailItem in mailItems)
                {
                    // Items added earlier in the same batch are already in the list, so duplicates
                    // within one call are skipped too. The check relies on the items' own
                    // equality.
                    if (!QueuedMailItems.Contains(mailItem))
                    {
                        QueuedMailItems.Add(mailItem);
                    }
                }
            }
        }

        public static void Clear()
        {
            lock (Lock)
            {
                QueuedMailItems.Clear();
            }
        }

        public static List<Microsoft.Office.Interop.Outlook.MailItem> GetQueuedItems()
        {
            lock (Lock)
            {
                // A copy is returned so callers can iterate while other threads Add or Clear. The
                // mail item objects themselves are shared.
                return new List<Microsoft.Office.Interop.Outlook.MailItem>(QueuedMailItems);
            }
        }
    }
}
