/*
 * A user control that presents a list of actions and reports a click on one as an ItemSelected
 * event. It clears the selection right afterwards so the same item can be picked again.
 * ActionListBox generates ActionListBoxItem containers, keeps each container's Index equal to its
 * position through every collection change, and tracks which position the mouse is over. Each item
 * binds its own IsMouseOver into a private property, whose callback updates the owner's
 * MouseOverIndex. That in turn recomputes IsNotAboveMouseOverIndex on every realized item, which
 * is true for the hovered item and all items before it.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Ralbevio.LannoRex.Sketch.UI.Converters;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Interaction logic for ActionList.xaml
	/// </summary>
	partial class ActionList : UserControl
	{
		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
			"ItemsSource", typeof(IEnumerable), typeof(ActionList), new FrameworkPropertyMetadata(null));

		public ActionList()
		{
			InitializeComponent();
		}

		#region Public properties

		[Bindable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ItemCollection Items
		{
			// Returns the inner list's own collection, so changes made through it act on that list
			// directly.
			get { return this.list.Items; }
		}

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		public string CountConverterFormat
		{
			get
			{
				// Reads and writes the "UndoCountConverter" instance in this control's resources.
				// It fails if that resource is missing or of another type.
				return ((UndoCountConverter)Resources["UndoCountConverter"]).CountFormat;
			}
			set
			{
				((UndoCountConverter)Resources["UndoCountConverter"]).CountFormat = value;
			}
		}
		#endregion

		#region Private implementation

		private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Setting SelectedIndex to -1 makes the handler run again with no selected item; this
			// null check ignores that second call. Clearing the selection lets a repeat click on
			// the same item fire ItemSelected again.
			if (list.SelectedItem != null)
			{
				OnItemSelected(new ItemSelectedEventArgs(list.SelectedItem));
				list.SelectedIndex = -1;
			}
		}

		#region Custom events

		private void OnItemSelected(ItemSelectedEventArgs e)
		{
			EventHandler<ItemSelectedEventArgs> handler = ItemSelected;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		#endregion

		#endregion
	}

	/// <summary>
	/// Keeps each container's Index equal to its item position, and holds the hovered position in
	/// MouseOverIndex, where -1 means no item.
	/// </summary>
	internal class ActionListBox : ListBox
	{
		public static readonly DependencyProperty MouseOverIndexProperty = DependencyProperty.Register(
			"MouseOverIndex", typeof(int), typeof(ActionListBox),
			new FrameworkPropertyMetadata(-1, OnMouseOverIndexChanged));

		private static void OnMouseOverIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Update IsNotAboveMouseOverIndex property for each item
			ActionListBox owner = (ActionListBox)d;
			for (int index = owner.Items.Count - 1; index >= 0; index--)
			{
				// ContainerFromIndex returns null for items whose containers are not generated, so
				// only realized items are updated.
				ActionListBoxItem item = owner.ItemContainerGenerator.ContainerFromIndex(index) as ActionListBoxItem;
				if (item != null)
				{
					item.updateIsNotAboveMouseOverIndex(owner);
				}
			}
		}

		public ActionListBox()
		{
			// Containers may not exist yet when the items change, so indices are assigned again
			// whenever the generator's status changes.
			ItemContainerGenerator.StatusChanged += this.ItemContainerGenerator_StatusChanged;
		}

		private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
		{
			for (int index = Items.Count - 1; index >= 0; index--)
			{
				this.updateItemIndex(index);
			}
		}

		public int MouseOverIndex
		{
			get { return (int)GetValue(MouseOverIndexProperty); }
			set { SetValue(MouseOverIndexProperty, value); }
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			for (int index = Items.Count - 1; index >= 0; index--)
			{
				this.updateItemIndex(index);
			}
		}

		protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnItemsChanged(e);

			// A null argument is treated as Reset, which reindexes every item.
			if (e == null)
			{
				e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
			}

			// When items are added or moved, index the added items
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					// Items at and after the insertion point shift. For example, inserting at 2
					// into 5 items gives 6, and positions 5 down to 2 are reindexed.
					for (int i = Items.Count - 1; i >= e.NewStartingIndex; i--)
					{
						this.updateItemIndex(i);
					}
					return;

				case NotifyCollectionChangedAction.Remove:
					// Items after the removed ones shift down. For example, removing index 1 from
					// 5 items leaves 4, and positions 3 down to 1 are reindexed.
					for (int i = Items.Count - 1; i >= e.OldStartingIndex; i--)
					{
						this.updateItemIndex(i);
					}
					return;

				case NotifyCollectionChangedAction.Move:
					{
						// Only the vacated range and the destination range are reindexed.
						int endIndex = e.OldStartingIndex + e.OldItems.Count - 1;
						for (int i = e.OldStartingIndex; i <= endIndex; i++)
						{
							this.updateItemIndex(i);
						}

						endIndex = e.NewStartingIndex + e.NewItems.Count - 1;
						for (int i = e.NewStartingIndex; i <= endIndex; i++)
						{
							this.updateItemIndex(i);
						}
					}
					return;

				case NotifyCollectionChangedAction.Replace:
					// Replacement keeps the count, so only the replaced positions need a new
					// index.
					for (int i = e.NewStartingIndex + e.NewItems.Count - 1; i >= e.NewStartingIndex; i--)
					{
						this.updateItemIndex(i);
					}
					return;

				default:
					// Reset, and any other action, reindexes every item.
					for (int i = Items.Count - 1; i >= 0; i--)
					{
						this.updateItemIndex(i);
					}
					return;
			}
		}

		private void updateItemIndex(int index)
		{
			ActionListBoxItem item = this.ItemContainerGenerator.ContainerFromIndex(index) as ActionListBoxItem;
			if (item != null)
			{
				item.Index = index;
			}
		}

		/// <summary>
		/// Every container must be an ActionListBoxItem, or the as casts in this file would yield
		/// null and skip the item.
		/// </summary>
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new ActionListBoxItem();
		}
	}

	internal class ActionListBoxItem : ListBoxItem
	{
		private static DependencyProperty IsMouseOverInternalProperty = DependencyProperty.Register(
			"IsMouseOverInternal", typeof(bool), typeof(ActionListBoxItem),
			new FrameworkPropertyMetadata(false, OnIsMouseOverInternalChanged));

		public ActionListBoxItem()
		{
			// Binding the item's own IsMouseOver into a private property gives a change callback
			// each time the hover state changes.
			SetBinding(IsMouseOverInternalProperty, new Binding("IsMouseOver") { Source = this });
		}

		private static void OnIsMouseOverInternalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ActionListBoxItem item = (ActionListBoxItem)d;
			bool isMouseOver = (bool)e.NewValue;

			ActionListBox owner = ItemsControl.ItemsControlFromItemContainer(item) as ActionListBox;
			if (owner != null)
			{
				// If the mouse is over the item, then update the MouseOverIndex
				// to this item.
				if (isMouseOver)
				{
					owner.MouseOverIndex = item.Index;
				}
				// Otherwise, if the mouse is not over the item and its container,
				// then reset MouseOverIndex to -1 (no item).
				else if (owner.MouseOverIndex == item.Index)
				{
					DependencyObject o = Mouse.DirectlyOver as DependencyObject;
					if (o != null)
					{
						DependencyObject current = o;
						ActionListBoxItem container = current as ActionListBoxItem;
						// Walks up the visual parents of the element under the mouse. If the mouse
						// is over another item, the index is left for that item to set.
						while (current != null && container == null)
						{
							current = System.Windows.Media.VisualTreeHelper.GetParent(current);
							container = current as ActionListBoxItem;
						}

						if (container != null)
						{
							return;
						}
					}

					owner.MouseOverIndex = -1;
				}
			}
		}

		public static readonly DependencyProperty IndexProperty = DependencyProperty.Register(
			"Index", typeof(int), typeof(ActionListBoxItem),
			new FrameworkPropertyMetadata(-1, OnIndexChanged));

		public int Index
		{
			get { return (int)GetValue(IndexProperty); }
			set { SetValue(IndexProperty, value); }
		}

		private static void OnIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// If the index changes, recalc the IsNotAboveMouseoverIndex property and update.
			ActionListBoxItem item = (ActionListBoxItem)d;
			// The owner is null when the item is not hosted in an ActionListBox, and
			// updateIsNotAboveMouseOverIndex then does nothing.
			ActionListBox owner = ItemsControl.ItemsControlFromItemContainer(d) as ActionListBox;

			item.updateIsNotAboveMouseOverIndex(owner);
		}

		/// <summary>
		/// Registered read-only, so only this class can set the value, through the private setter.
		/// </summary>
		public static readonly DependencyPropertyKey IsNotAboveMouseOverIndexPropertyKey = DependencyProperty.RegisterReadOnly(
			"IsNotAboveMouseOverIndex", typeof(bool), typeof(ActionListBoxItem),
			new FrameworkPropertyMetadata(false));
		public static readonly DependencyProperty IsNotAboveMouseOverIndexProperty = IsNotAboveMouseOverIndexPropertyKey.DependencyProperty;

		public bool IsNotAboveMouseOverIndex
		{
			get { return (bool)GetValue(IsNotAboveMouseOverIndexProperty); }
			private set { SetValue(IsNotAboveMouseOverIndexPropertyKey, value); }
		}

		internal void updateIsNotAboveMouseOverIndex(ActionListBox owner)
		{
			if (owner != null)
			{
				// With MouseOverIndex 2, items 0, 1 and 2 are true and later items false. With -1,
				// every item is false.
				IsNotAboveMouseOverIndex = (Index <= owner.MouseOverIndex && owner.MouseOverIndex >= 0);
			}
		}
	}
}
