/*
 * A named group of dossiers with a checkbox flag and index. ToString returns Name, so list
 * controls show that name.
 */
using System.Collections.Generic;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Aktenfinder.Models;

public class DossierProposal
{
    public string Name { get; set; }
    public bool HasCheckbox { get; set; }
    public List<Dossier> Dossiers { get; set; }
    public int Index { get; set; }

    public override string ToString() => Name;
}
