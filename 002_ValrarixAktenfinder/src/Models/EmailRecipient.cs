/*
 * Holds one mail recipient's address, name and type, linked to its mail by EmailId.
 */
using System;

namespace Valrarix.Aktenfinder.Models
{
	public class EmailRecipient
	{
		public Guid Id { get; set; }
		public string EmailId { get; set; }
		public string EmailAddress { get; set; }
		public string Name { get; set; }
		public RecipientType Type { get; set; }
	}
}
