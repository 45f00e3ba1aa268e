using System;
using System.Collections.Generic;

namespace Valrarix.DataTransfer.Models
{
    /// <summary>
    ///     Whether and where a mail has been imported before.
    /// </summary>
    public class ImportHistory
    {
        public bool HasBeenImportedBefore { get; set; }

        public bool ImportedToScanMacsWithoutDossier { get; set; }

        public List<string> ImportedToDossiers { get; set; } = new List<string>();

        public string StatusIcon { get; set; }

        public string Tooltip { get; set; }

        /// <summary>
        ///     Text telling where the mail has been imported to; empty if it has not been imported.
        /// </summary>
        public string GetTooltip()
        {
            if (!HasBeenImportedBefore)
            {
                return string.Empty;
            }

            var lines = new List<string>();
            if (ImportedToDossiers != null && ImportedToDossiers.Count > 0)
            {
                lines.Add((ImportedToDossiers.Count == 1 ? "Importiert in die Akte " : "Importiert in die Akten ") +
                          string.Join(", ", ImportedToDossiers));
            }

            if (ImportedToScanMacsWithoutDossier)
            {
                lines.Add("Importiert in ScanMACS ohne Akte");
            }

            return lines.Count > 0 ? string.Join(Environment.NewLine, lines) : "Bereits importiert";
        }
    }
}
