using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Valrarix.DataTransfer.Enums;

namespace Valrarix.DataTransfer.Models
{
    /// <summary>
    ///     A register (folder) of a dossier's history tree.
    /// </summary>
    public class RegisterNode
    {
        public Guid Id { get; set; }

        public Guid DossierId { get; set; }

        public DossierType DossierType { get; set; }

        public string Description { get; set; }

        public Guid Parentlink { get; set; }

        public List<RegisterNode> ChildNodes { get; set; } = new List<RegisterNode>();

        /// <summary>
        ///     The child nodes under the name the tree view binds to.
        /// </summary>
        [JsonIgnore]
        public List<RegisterNode> Children => ChildNodes;

        public bool IsSelected { get; set; }

        public bool HideCheckbox { get; set; }
    }
}
