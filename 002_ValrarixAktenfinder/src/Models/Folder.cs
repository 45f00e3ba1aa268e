/*
 * Groups attachments under a name for WPF binding. Each read of Items builds a new
 * CompositeCollection that wraps the current Attachments list in one container.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Data;

namespace Valrarix.Aktenfinder.Models
{
	public class Folder
	{
		public string Name { get; set; }
		public List<EmailAttachment> Attachments { get; set; }

		public IEnumerable Items
		{
			get
			{
				CompositeCollection compositeCollection = new CompositeCollection
				{
					new CollectionContainer{Collection = this.Attachments}
				};
				return compositeCollection;
			}
		}
	}
}
