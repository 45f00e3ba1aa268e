using System.Collections.Generic;
using System.Linq;
using Valrarix.Aktenfinder.Models;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Aktenfinder.Util
{
	/// <summary>
	/// Groups proposed dossiers into the tree's dossier type nodes.
	/// </summary>
	public static class DossierProposalHelper
	{
		/// <summary>
		/// One group per dossier type that has dossiers, labelled as in Constants.DossierTypesList
		/// and ordered as the user's dossier order says; types missing from that order come last.
		/// Dossiers of other types are left out.
		/// </summary>
		public static List<DossierProposal> GetDossierProposalsForDossiers(List<Dossier> dossiers)
		{
			var dossierOrder = SettingsService.GetDossierOrder();
			var labels = new Dictionary<DossierType, string>
			{
				{ DossierType.Lawyer, Constants.LawyerDossiers },
				{ DossierType.Notary, Constants.NotaryDossiers },
				{ DossierType.Insolvency, Constants.InsolvencyDossiers }
			};

			var proposals = dossiers.Where(dossier => labels.ContainsKey(dossier.Type))
			                        .GroupBy(dossier => labels[dossier.Type])
			                        .OrderBy(group => dossierOrder.TryGetValue(group.Key, out var position) ? position : int.MaxValue)
			                        .ThenBy(group => Constants.DossierTypesList.IndexOf(group.Key))
			                        .Select(group => new DossierProposal { Name = group.Key, HasCheckbox = false, Dossiers = group.ToList() })
			                        .ToList();
			for (var i = 0; i < proposals.Count; i++)
			{
				proposals[i].Index = i;
			}

			return proposals;
		}
	}
}
