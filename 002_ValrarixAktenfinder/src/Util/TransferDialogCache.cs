/*
 * Keeps a process-wide list of Outlook mail items queued for transfer, with no duplicates, guarded
 * by one lock. Add appends items not yet present in first-insertion order, Remove drops the listed
 * items, Clear empties the list, and GetQueuedItems hands out a snapshot.
 */
using System;
using System.Collections.Generic;

namespace Valrarix.Aktenfinder.Util
{
    static class TransferDialogCache
    {
        private static readonly List<Microsoft.Office.Interop.Outlook.MailItem> QueuedMailItems = new List<Microsoft.Office.Interop.Outlook.MailItem>();
        private static readonly object Lock = new object();

        public static void Add(List<Microsoft.Office.Interop.Outlook.MailItem> mailItems)
        {
            lock (Lock)
            {
                foreach (Microsoft.Office.Interop.Outlook.MailItem item in mailItems)
                {
                    // Each Contains is a linear scan, so adding n items to m queued ones costs
                    // about n×m comparisons; an item repeated in the input list is still queued
                    // once.
                    if (!QueuedMailItems.Contains(item))
                        QueuedMailItems.Add(item);
                }
            }
        }

        public static void Remove(List<Microsoft.Office.Interop.Outlook.MailItem> mailItems)
        {
            lock (Lock)
            {
                foreach (Microsoft.Office.Interop.Outlook.MailItem item in mailItems)
                {
                    // List.Remove drops only the first match, which is enough because Add keeps at
                    // most one entry per item.
                    if (QueuedMailItems.Contains(item))
                        QueuedMailItems.Remove(item);
                }
            }
        }

        public static void Clear()
        {
            lock (Lock)
                QueuedMailItems.Clear();
        }

        public static List<Microsoft.Office.Interop.Outlook.MailItem> GetQueuedItems()
        {
            // Returns a copy taken under the lock, so later Add, Remove or Clear calls do not
            // change what the caller holds.
            lock (Lock)
                return new List<Microsoft.Office.Interop.Outlook.MailItem>(QueuedMailItems);
        }
    }
}
