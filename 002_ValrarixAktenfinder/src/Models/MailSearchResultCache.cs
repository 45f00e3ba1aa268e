/*
 * Pairs a mail identifier with the dossier proposals found for it.
 */
using System.Collections.Generic;

namespace Valrarix.Aktenfinder.Models
{
	public class MailSearchResultCache
	{
		public string EmailId { get; set; }

		public List<DossierProposal> Proposals { get; set; }
	}
}
