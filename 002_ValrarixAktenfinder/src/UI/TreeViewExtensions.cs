using System.Windows;
using System.Windows.Controls;

namespace Valrarix.Aktenfinder.UI
{
	/// <summary>
	/// Static TreeViewExtensions class helper for WPF TreeView.
	/// </summary>
	public static class TreeViewExtensions
	{
		/// <summary>
		/// Selects the first item of a TreeView.
		/// </summary>
		/// <param name="treeView">TreeView.</param>
		public static void SelectFirstTvi(this TreeView treeView)
		{
			// Items[0] throws on an empty tree, so callers must only use this once the tree has at
			// least one item.
			treeView.SetSelectedItem(treeView.Items[0]);
		}

		/// <summary>
		/// Selects the TreeViewItem of the given item in a TreeView.
		/// </summary>
		/// <param name="treeView">TreeView.</param>
		/// <param name="item">Item to select.</param>
		/// <returns>True if the item was selected.</returns>
		private static bool SetSelectedItem(this TreeView treeView, object item)
		{
			return SetSelected(treeView, item);
		}

		/// <summary>
		/// Sets the selected item of a parent using a child object.
		/// </summary>
		/// <param name="parent">Parent items control.</param>
		/// <param name="child">Child item.</param>
		/// <returns>True if the child was selected.</returns>
		private static bool SetSelected(ItemsControl parent, object child)
		{
			if (parent == null || child == null)
			{
				return false;
			}

			// ContainerFromItem returns null when the item's container has not been generated yet,
			// for example inside a collapsed or virtualized branch.
			var childNode = parent.ItemContainerGenerator.ContainerFromItem(child)
				as TreeViewItem;

			if (childNode != null)
			{
				childNode.Focus();
				// The assignment expression evaluates to true, so a found node always reports
				// success.
				return childNode.IsSelected = true;
			}
			else
			{
				// Not found at this level, so search depth-first through each generated child
				// container; ungenerated branches yield null and are skipped by the null check
				// above.
				if (parent.Items.Count > 0)
				{
					foreach (var item in parent.Items)
					{
						var subParent = parent.ItemContainerGenerator.ContainerFromItem(item)
							as ItemsControl;

						if (SetSelected(subParent, child))
						{
							return true;
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Clears any current set selection in a TreeView instance.
		/// </summary>
		/// <param name="treeView">TreeView to clear.</param>
		public static void ClearSelection(this TreeView treeView)
		{
			var item = treeView.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
			if (item != null)
			{
				// Setting true and then false clears the selection anywhere in the tree, because a
				// TreeView allows only one selected item at a time.
				item.IsSelected = true;
				item.IsSelected = false;
			}
		}
	}
}
