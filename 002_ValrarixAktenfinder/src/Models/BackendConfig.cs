/*
 * Holds the backend host address, port, and whether the connection is encrypted.
 */
using Microsoft.Office.Interop.Outlook;
using Valrarix.Components.DependencyInjection;

namespace Valrarix.Aktenfinder.Models;

public class BackendConfig
{
    public string Address { get; set; }
    public int Port { get; set; }
    public bool Encrypted { get; set; }
}
