/*
 * Carries the import settings for a mail. Dossiers starts empty, DocumentCategory starts null,
 * TransferApp starts as NotSet, and Mailboxes stays null until it is assigned.
 */
using System;
using System.Collections.Generic;
using Valrarix.Aktenfinder.Enums;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Aktenfinder.Models
{
	public sealed class ImportInformation
	{
		public bool IsSelectedForImport { get; set; }
		public DateTime Date { get; set; }

		public List<Dossier> Dossiers { get; set; } = new List<Dossier>();

		public System.Collections.ObjectModel.ObservableCollection<Mailbox> Mailboxes { get; set; }

		public DocumentCategory DocumentCategory { get; set; } = null;

		public TransferApp TransferApp { get; set; } = TransferApp.NotSet;
	}
}
