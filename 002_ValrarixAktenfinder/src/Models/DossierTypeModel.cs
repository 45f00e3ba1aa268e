
/*
 * Holds one dossier type as a single string value.
 */
namespace Valrarix.Aktenfinder.Models;

public class DossierTypeModel
{
    public string Type { get; set; }
}
