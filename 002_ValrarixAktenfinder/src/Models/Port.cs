/*
 * Holds a port number, a process name and a protocol, all as strings.
 */
namespace Valrarix.Aktenfinder.Models
{
	public class Port
	{
		public string PortNumber { get; set; }
		public string ProcessName { get; set; }
		public string Protocol { get; set; }
	}
}
