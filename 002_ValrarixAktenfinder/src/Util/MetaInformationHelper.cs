/*
 * Builds the mailbox choices and a placeholder register node for the UI. The mailbox list starts
 * with a no-selection entry and the general inbox, followed by the server's mailbox names sorted
 * by name. The current user's mailbox is then moved to the second slot. Every call creates new
 * Guids for all entries except the no-selection one.
 */
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Properties;
using Valrarix.DataTransfer.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Valrarix.Aktenfinder.Util
{
	internal static class MetaInformationHelper
	{
		public static ObservableCollection<Mailbox> GetMailboxesForMailboxResponse(MailboxesResponse response)
		{
			ObservableCollection<Mailbox> mailboxes = new ObservableCollection<Mailbox> { GetNoSelectionMailbox(), GetGeneralMailbox() }; // Get "no Selection" and "General mailbox" first in list to prevent sorting
			var nonSpecialMailboxes = new ObservableCollection<Mailbox>();

			foreach (var name in response.Result)
			{
				var mailbox = new Mailbox
				{
					Id = Guid.NewGuid(),
					Name = name,
					ImportToScanMacs = false
				};
				nonSpecialMailboxes.Add(mailbox);
			}

			var sortedMailboxes = nonSpecialMailboxes.OrderBy(mailbox => mailbox.Name).ToList();
			foreach (var mailbox in sortedMailboxes)
			{
				mailboxes.Add(mailbox);
			}

			mailboxes = MoveOwnMailboxToSecondPosition(mailboxes);
			return mailboxes;
		}

		private static ObservableCollection<Mailbox> MoveOwnMailboxToSecondPosition(ObservableCollection<Mailbox> mailboxes)
		{
			// For example, server names Zoe, Anna and Max with current user Max give kein,
			// Allgemein, Anna, Max, Zoe, which becomes kein, Max, Allgemein, Anna, Zoe. Without a
			// match, IndexOf returns -1 and the order stays.
			var ownMailbox= mailboxes.FirstOrDefault(x => x.Name == Settings.Default.CurrentUser);
			int index = mailboxes.IndexOf(ownMailbox);
			if (index > -1)
			{
				mailboxes.RemoveAt(index);
				mailboxes.Insert(1, ownMailbox);
			}

			return mailboxes;
		}

		private static Mailbox GetGeneralMailbox()
		{
			return new Mailbox
			{
				Id = Guid.NewGuid(),
				Name = "Allgemeiner Posteingang",
				ImportToScanMacs = false
			};
		}

		private static Mailbox GetNoSelectionMailbox()
		{
			// Unlike every other entry, it has Guid.Empty as its Id and ImportToScanMacs set to
			// true.
			return new Mailbox
			{
				Id = Guid.Empty,
				Name = "kein Posteingang",
				ImportToScanMacs = true
			};
		}

		public static RegisterNode GetNoRegisterNodesControl()
		{
			return new RegisterNode
			{
				Description = "Keine Register vorhanden",
				HideCheckbox = true
			};
		}
	}
}
