/*
 * Extension helpers for walking the WPF visual and tree-view hierarchies, forcing a render pass
 * and mapping letter and digit keys to characters.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Valrarix.Aktenfinder.UI
{
	internal static class UIHelper
	{
		public static T GetParentItem<T>(this object child) where T : DependencyObject
		{
			// Starts at the child's parent, not the child, and climbs until it finds a T,
			// returning null at the root. A child that is not a DependencyObject throws
			// InvalidOperationException.
			var parentObject = VisualTreeHelper.GetParent(child as DependencyObject ?? throw new InvalidOperationException());
			while (!(parentObject is T))
			{
				if (parentObject != null)
				{
					parentObject = VisualTreeHelper.GetParent(parentObject);
				}
				else
				{
					break;
				}
			}
			return parentObject as T;
		}

		public static IEnumerable<TreeViewItem> GetTreeViewItems(ItemCollection items)
		{
			// Depth-first, with each item yielded before its children. The foreach cast throws if
			// Items holds data objects rather than TreeViewItem containers.
			foreach (TreeViewItem item in items)
			{
				yield return item;

				foreach (var child in GetTreeViewItems(item.Items))
				{
					yield return child;
				}
			}
		}
		public static List<T> FindVisualChild<T>(this DependencyObject depObj) where T : DependencyObject
		{
			// Returns null for null input or for an element without visual children; otherwise
			// returns every descendant of type T in depth-first order.
			if (depObj == null) return null;
			List<T> list = null;

			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
			{
				if (list == null) list = new List<T>();

				var child = VisualTreeHelper.GetChild(depObj, i);
				if (child is T t)
					list.Add(t);

				var childItems = FindVisualChild<T>(child);
				if (childItems != null && childItems.Count > 0)
					list.AddRange(childItems);
			}
			return list;
		}

		/// <summary>
		/// Lets the dispatcher render the element now, before the caller goes on.
		/// </summary>
		public static void Refresh(this UIElement uiElement)
		{
			uiElement.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
		}

		/// <summary>
		/// The letter (upper case) or digit of a key, null for any other key.
		/// </summary>
		public static char? GetChar(this Key key)
		{
			// Key.C gives 'A' + 2 = 'C', and both NumPad3 and D3 give '3'.
			if (key >= Key.A && key <= Key.Z) return (char)('A' + (key - Key.A));
			if (key >= Key.D0 && key <= Key.D9) return (char)('0' + (key - Key.D0));
			if (key >= Key.NumPad0 && key <= Key.NumPad9) return (char)('0' + (key - Key.NumPad0));
			return null;
		}
	}
}
