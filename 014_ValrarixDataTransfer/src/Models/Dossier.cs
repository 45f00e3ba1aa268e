using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Valrarix.DataTransfer.Enums;
using GC = Valrarix.GlobalConstants;

namespace Valrarix.DataTransfer.Models
{
    /// <summary>
    ///     A dossier as client and server exchange it.
    /// </summary>
    public class Dossier
    {
        public Guid Id { get; set; }

        public string ReferenceNumber { get; set; }

        public string NotaryPrefix { get; set; }

        public string Case { get; set; }

        public string Cause { get; set; }

        public string Lawyer { get; set; }

        public string Clerk { get; set; }

        public DossierType Type { get; set; }

        /// <summary>
        ///     The MasterArt number of <see cref="Type" />, as the MACS databases and programs use it.
        /// </summary>
        public int MasterArt => (int)Type;

        public GC.DossierMailTableLinkType MailTableLinkType { get; set; }

        public GC.ExternalReferenceNumberType ExternalReferenceNumberType { get; set; }

        public string SubDir { get; set; }

        public List<DocumentCategory> DocumentCategories { get; set; } = new List<DocumentCategory>();

        public DocumentCategory DocumentCategory { get; set; }

        public ObservableCollection<RegisterNode> RegisterNodes { get; set; } = new ObservableCollection<RegisterNode>();

        public List<DossierClerk> DossierClerks { get; set; } = new List<DossierClerk>();

        public bool IsSelected { get; set; }

        public Guid GroupId { get; set; }

        public Guid HistoriePlusId { get; set; }

        /// <summary>
        ///     All register nodes of the tree that are checked, parents before their children.
        /// </summary>
        public List<RegisterNode> GetSelectedRegisterNodes()
        {
            var result = new List<RegisterNode>();
            AddSelected(RegisterNodes, result);
            return result;
        }

        private static void AddSelected(IEnumerable<RegisterNode> nodes, List<RegisterNode> result)
        {
            if (nodes == null)
            {
                return;
            }

            foreach (var node in nodes)
            {
                if (node.IsSelected)
                {
                    result.Add(node);
                }

                AddSelected(node.ChildNodes, result);
            }
        }

        /// <summary>
        ///     Id and type together; the same id in two dossier types is two dossiers.
        /// </summary>
        public string GetUniqueId()
        {
            return Id.ToString() + Type;
        }

        /// <summary>
        ///     Names of the clerks whose mailbox receives the dossier's mails.
        /// </summary>
        public List<string> GetClerkMailboxNames()
        {
            return (DossierClerks ?? new List<DossierClerk>())
                .Where(x => x.IsMailboxRecipient)
                .Select(x => x.Name)
                .ToList();
        }

        public override string ToString()
        {
            return string.Join(" ", new[] { NotaryPrefix, ReferenceNumber, Case }.Where(x => !string.IsNullOrWhiteSpace(x)));
        }
    }
}
