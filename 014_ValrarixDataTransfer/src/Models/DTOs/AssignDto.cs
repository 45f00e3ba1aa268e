using System;
using System.Collections.Generic;
using System.Linq;
using Valrarix.DataTransfer.Enums;

namespace Valrarix.DataTransfer.Models.DTOs
{
    /// <summary>
    ///     A mail with its attachments to import into dossiers or into the ScanMACS archive.
    /// </summary>
    public class AssignDto
    {
        public EmailDto Email { get; set; }

        public List<Dossier> Dossiers { get; set; } = new List<Dossier>();

        public bool ImportToScanMacs { get; set; }

        /// <summary>
        ///     Names of the ScanMACS mailboxes the mail goes to.
        /// </summary>
        public List<string> Mailboxes { get; set; } = new List<string>();

        public Error Error { get; set; }

        /// <summary>
        ///     The lawyer and notary dossiers, whose history lives in the WinMACS database.
        /// </summary>
        public List<Dossier> GetWinMacsDossiers()
        {
            return Dossiers.Where(x => x.Type is DossierType.WinMacsUsr or DossierType.WinMacsAdr).ToList();
        }

        /// <summary>
        ///     The insolvency dossiers, whose history lives in the InsoMACS database.
        /// </summary>
        public List<Dossier> GetInsoMacsDossiers()
        {
            return Dossiers.Where(x => x.Type == DossierType.InsoMacs).ToList();
        }

        /// <summary>
        ///     Gives the mail and each attachment a new ScanMACS document id, the mail a group id its attachments share,
        ///     and each dossier the id of the mail's history entry there.
        /// </summary>
        public void CreateScanMacsImportIds()
        {
            Email.DocumentId = Guid.NewGuid();
            Email.GroupId = Guid.NewGuid();
            foreach (var attachment in Email.Attachments)
            {
                attachment.DocumentId = Guid.NewGuid();
                attachment.GroupId = Email.GroupId;
            }

            foreach (var dossier in Dossiers)
            {
                dossier.GroupId = Guid.NewGuid();
                dossier.HistoriePlusId = dossier.GroupId;
            }
        }
    }
}
