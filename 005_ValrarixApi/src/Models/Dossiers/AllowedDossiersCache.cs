/*
 * Pairs a user name with a dossier list; both start empty, not null.
 */
using Valrarix.DataTransfer.Models;
using System.Collections.Generic;

namespace Valrarix.Api.Models.Dossiers
{
    public class AllowedDossiersCache
    {
        public List<Dossier> Dossiers { get; set; } = [];
        
        public string User { get; set; } = string.Empty;
    }
}
