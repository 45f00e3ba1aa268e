/*
 * Keeps a process-wide list of mail transfer items, and every access goes through one static lock.
 * Adding skips items already present, and GetAll returns a copy.
 */
using System;
using System.Collections.Generic;

namespace Valrarix.Aktenfinder.Mail
{
	public static class MailTransferDialogQueue
	{
		private static readonly List<MailTransferQueueItem> QueuedItems = new List<MailTransferQueueItem>();
		private static readonly object Lock = new object();

		public static void Add(MailTransferQueueItem item)
		{
			if (item == null) throw new ArgumentNullException("item");
			lock (Lock)
			{
				// Contains uses reference equality because MailTransferQueueItem overrides no
				// Equals, so two separate items with the same Id are both kept.
				if (!QueuedItems.Contains(item))
				{
					QueuedItems.Add(item);
				}
			}
		}

		public static void AddRange(List<MailTransferQueueItem> items)
		{
			lock (Lock)
			{
				foreach (MailTransferQueueItem item in items)
				{
					if (!QueuedItems.Contains(item))
					{
						QueuedItems.Add(item);
					}
				}
			}
		}

		public static void Clear()
		{
			lock (Lock)
			{
				QueuedItems.Clear();
			}
		}

		/// <summary>
		/// Returns a copy of the list taken under the lock, so reading it cannot overlap
		/// with Add or Clear.
		/// </summary>
		public static List<MailTransferQueueItem> GetAll()
		{
			lock (Lock)
			{
				return new List<MailTransferQueueItem>(QueuedItems);
			}
		}
	}

	public class MailTransferQueueItem
	{
		public string Id { get; set; }
		public bool IsHash { get; set; }
	}
}
