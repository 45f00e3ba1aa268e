/*
 * Links an email id to the dossier proposals that were computed for it.
 */
using System.Collections.Generic;

namespace Valrarix.Aktenfinder.Models;

public class DossierProposalCache
{
    public string EmailId { get; set; }
    public List<DossierProposal> Proposals { get; set; }
}
