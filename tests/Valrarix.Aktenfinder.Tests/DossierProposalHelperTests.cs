/*
 * Checks how dossiers are grouped into named proposals. The saved order names notary dossiers and
 * then lawyer dossiers, and five dossiers of four types go in. Three groups must come out: the two
 * named types first, in the saved order, then the insolvency type. The miscellaneous dossier must
 * appear in no group.
 */
using System.Collections.Generic;
using System.Linq;
using Valrarix.Aktenfinder.Properties;
using Valrarix.Aktenfinder.Util;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;
using Xunit;

namespace Valrarix.Aktenfinder.Tests
{
    public class DossierProposalHelperTests
    {
        [Fact]
        public void GroupsFollowTheUsersDossierOrderUnorderedTypesLastOtherTypesLeftOut()
        {
            // Settings.Default is one static instance, so this order stays set for any later test
            // in the same process.
            Settings.Default.DossiersOrder = "Notarakten, Anwaltsakten";
            var dossiers = new List<Dossier>
            {
                new Dossier { ReferenceNumber = "1/24", Type = DossierType.Insolvency },
                new Dossier { ReferenceNumber = "2/24", Type = DossierType.Lawyer },
                new Dossier { ReferenceNumber = "3/24", Type = DossierType.Notary },
                new Dossier { ReferenceNumber = "4/24", Type = DossierType.Lawyer },
                new Dossier { ReferenceNumber = "5/24", Type = DossierType.Miscellaneous }
            };

            var proposals = DossierProposalHelper.GetDossierProposalsForDossiers(dossiers);

            Assert.Equal(new[] { "Notarakten", "Anwaltsakten", "Insolvenzakten" }, proposals.Select(proposal => proposal.Name));
            // Each group's Index must equal its position in the returned list.
            Assert.Equal(new[] { 0, 1, 2 }, proposals.Select(proposal => proposal.Index));
            // The lawyer group at index 1 must keep both of its dossiers, in the order they came
            // in.
            Assert.Equal(new[] { "2/24", "4/24" }, proposals[1].Dossiers.Select(dossier => dossier.ReferenceNumber));
        }
    }
}
