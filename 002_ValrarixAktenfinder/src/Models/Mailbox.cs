/*
 * Holds a mailbox's id, its name and its ImportToScanMacs flag.
 */
using System;

namespace Valrarix.Aktenfinder.Models
{
	public class Mailbox
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public bool ImportToScanMacs { get; set; }
	}
}
