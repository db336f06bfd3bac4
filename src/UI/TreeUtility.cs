/*
 * Finds elements of a given type up or down the element trees.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Searches the visual and logical trees.
	/// </summary>
	internal static class TreeUtility
	{
		/// <summary>
		/// Returns the element itself or its nearest parent of type <typeparamref name="T"/>, or
		/// null. Visual parents are followed, logical parents where there is no visual one.
		/// </summary>
		public static T FindAncestor<T>(DependencyObject d) where T : class
		{
			while (d != null)
			{
				T found = d as T;
				if (found != null)
					return found;
				d = getParent(d);
			}
			return null;
		}

		/// <summary>
		/// Returns the first visual descendant of type <typeparamref name="T"/> (breadth first), or
		/// null. The element itself is not included.
		/// </summary>
		public static T FindDescendant<T>(DependencyObject d) where T : class
		{
			if (d == null)
				return null;
			System.Collections.Generic.Queue<DependencyObject> pending = new System.Collections.Generic.Queue<DependencyObject>();
			pending.Enqueue(d);
			while (pending.Count > 0)
			{
				DependencyObject current = pending.Dequeue();
				if (!(current is Visual || current is Visual3D))
					continue;
				int count = VisualTreeHelper.GetChildrenCount(current);
				for (int i = 0; i < count; i++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(current, i);
					T found = child as T;
					if (found != null)
						return found;
					pending.Enqueue(child);
				}
			}
			return null;
		}

		private static DependencyObject getParent(DependencyObject d)
		{
			if (d is Visual || d is Visual3D)
			{
				DependencyObject parent = VisualTreeHelper.GetParent(d);
				if (parent != null)
					return parent;
			}
			else
			{
				ContentElement content = d as ContentElement;
				if (content != null)
				{
					DependencyObject parent = ContentOperations.GetParent(content);
					if (parent != null)
						return parent;
				}
			}
			return LogicalTreeHelper.GetParent(d);
		}
	}
}
