/*
 * Adds in-place renaming to a list box. BeginEdit raises BeforeEdit, which may cancel the edit or
 * supply the starting text. It then sets IsEditing, EditingListBoxItem and EditingText for item
 * templates to bind to, focuses the template's PART_EditControl and raises EditStarted. EndEdit
 * raises AfterEdit, which may cancel or change the text, clears that state and then raises
 * ApplyEdit unless the edit was cancelled. Edits begin on F2 or on a slow second click on the
 * already selected item. They end on Enter, Escape, loss of focus or a change of selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralbevio.LannoRex.Sketch.UI
{
	class EditableListBox : ListBox
	{
		static readonly private DependencyPropertyKey IsEditingPropertyKey =
			DependencyProperty.RegisterReadOnly(
			"IsEditing",
			typeof(bool),
			typeof(EditableListBox),
			new FrameworkPropertyMetadata(false));

		static public readonly DependencyProperty IsEditingProperty =
			IsEditingPropertyKey.DependencyProperty;

		public bool IsEditing
		{
			get { return (bool)GetValue(IsEditingProperty); }
			private set { SetValue(IsEditingPropertyKey, value); }
		}

		static readonly private DependencyPropertyKey EditingListBoxItemPropertyKey =
			DependencyProperty.RegisterReadOnly(
			"EditingListBoxItem",
			typeof(ListBoxItem),
			typeof(EditableListBox),
			new FrameworkPropertyMetadata(null));

		static public readonly DependencyProperty EditingListBoxItemProperty =
			EditingListBoxItemPropertyKey.DependencyProperty;

		public ListBoxItem EditingListBoxItem
		{
			get { return (ListBoxItem)GetValue(EditingListBoxItemProperty); }
			private set { SetValue(EditingListBoxItemPropertyKey, value); }
		}

		static readonly public DependencyProperty EditingTextProperty =
			DependencyProperty.Register(
			"EditingText",
			typeof(string),
			typeof(EditableListBox));

		public string EditingText
		{
			get { return (string)GetValue(EditingTextProperty); }
			set { SetValue(EditingTextProperty, value); }
		}

		/// <summary>
		/// The current selection; only a click on this item can start a delayed edit.
		/// </summary>
		private object mAllowedEditItem = null;
		/// <summary>
		/// Data of the item pressed while it was already selected; mouse up needs it before it will
		/// queue an edit.
		/// </summary>
		private object mMouseDownItem = null;
		private object mEditingItem = null;
		/// <summary>
		/// Set by a double click or by a click inside the item being edited; it cancels a pending
		/// delayed edit.
		/// </summary>
		private bool mSuppressDelayedEdit = false;
		/// <summary>
		/// True while a delayed edit is waiting, so a further click cannot queue another.
		/// </summary>
		private bool mIsDelayedEditing = false;
		private System.Windows.Controls.TextBox mEditTextBox = null;

		public EditableListBox()
		{
			mEditTextBox = new System.Windows.Controls.TextBox();
		}

		private ListBoxItem getItem(object item)
		{
			return this.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
		}

		/// <summary>
		/// A null item, or one without a generated container, does nothing; any edit already
		/// running is committed first.
		/// </summary>
		public void BeginEdit( object item )
		{
			if( item != null )
			{
				EndEdit( false );

				ListBoxItem listBoxItem = getItem( item );

				if( listBoxItem != null )
				{
					ListBoxApplyEditEventArgs beforeEditEventArgs = new ListBoxApplyEditEventArgs( item, string.Empty );

					OnBeforeEdit( beforeEditEventArgs );

					if( beforeEditEventArgs.Cancel )
						return;


					mEditingItem = item;
					// The Text that BeforeEdit handlers leave in the arguments becomes the
					// starting EditingText.
					EditingText = beforeEditEventArgs.Text;
					EditingListBoxItem = listBoxItem;
					IsEditing = true;

					object editControl = findEditControl( listBoxItem, item );

					UIElement editUIElement = editControl as UIElement;

					// When no edit control is found, nothing is focused or watched, but
					// EditStarted still runs with a null control.
					if( editUIElement != null )
					{
						editUIElement.Focus();
						editUIElement.LostKeyboardFocus += editControl_LostKeyboardFocus;
					}


					ListBoxEditStartedEventArgs editStartedEventArgs = new ListBoxEditStartedEventArgs( item, listBoxItem, editControl );

					OnEditStarted( editStartedEventArgs );
				}
			}
		}

		/// <summary>
		/// Unhooks itself so that each edit control commits at most once when focus leaves it.
		/// </summary>
		void editControl_LostKeyboardFocus( object sender, KeyboardFocusChangedEventArgs e )
		{
			( (UIElement)sender ).LostKeyboardFocus -= editControl_LostKeyboardFocus;

			EndEdit( false );
		}

		/// <summary>
		/// Looks up PART_Content in the item's template, then searches for PART_EditControl first
		/// in ItemTemplate and then in a DataTemplate from this control's Resources whose DataType
		/// fits the item. Returns null if neither is found.
		/// </summary>
		private object findEditControl( ListBoxItem listBoxItem, object target )
		{
			if( listBoxItem.Template != null )
			{
				ContentPresenter contentPresenter = listBoxItem.Template.FindName( "PART_Content", listBoxItem ) as ContentPresenter;

				if( contentPresenter != null )
				{
					if( this.ItemTemplate != null )
					{
						object editControl = this.ItemTemplate.FindName( "PART_EditControl", contentPresenter );

						if( editControl != null )
							return editControl;
					}

					if( target != null )
					{
						Type type = target.GetType();
						DataTemplate dt = null;
						DataTemplate exactDt = null;

						foreach( object resource in this.Resources )
						{
							if( resource is System.Collections.DictionaryEntry )
							{
								DataTemplate template = ( (System.Collections.DictionaryEntry)resource ).Value as DataTemplate;

								if( template != null )
								{
									Type dataType = template.DataType as Type;

									if( dataType != null )
									{
										// An exact type match wins at once; otherwise the last
										// base-type template seen in the scan is used.
										if( dataType == type )
										{
											exactDt = template;
											break;
										}
										else if( dataType.IsAssignableFrom( type ) )
										{
											dt = template;
										}
									}
								}
							}
						}

						exactDt = exactDt ?? dt;

						if( exactDt != null )
						{
							object editControl = exactDt.FindName( "PART_EditControl", contentPresenter );

							if( editControl != null )
								return editControl;
						}
					}
				}
			}

			return null;
		}

		public void EndEdit( bool cancel )
		{
			if( IsEditing )
			{
				object oldItem = mEditingItem;

				ListBoxApplyEditEventArgs afterEditEventArgs = new ListBoxApplyEditEventArgs( oldItem, EditingText );

				afterEditEventArgs.Cancel = cancel;

				OnAfterEdit( afterEditEventArgs );

				string newText = afterEditEventArgs.Text;

				// State is cleared before ApplyEdit, so its handlers see no edit in progress and
				// may start another.
				mEditingItem = null;
				IsEditing = false;
				EditingListBoxItem = null;
				EditingText = null;

				if( !afterEditEventArgs.Cancel )
					OnApplyEdit( new ApplyListBoxEditEventArgs( oldItem, newText ) );
			}
		}

		protected override void OnLostFocus( System.Windows.RoutedEventArgs e )
		{
			EndEdit( false );

			base.OnLostFocus( e );
		}

		protected override void OnPreviewKeyDown( System.Windows.Input.KeyEventArgs e )
		{
			if( e == null )
				throw new ArgumentNullException( "e" );

			base.OnPreviewKeyDown( e );

			if( IsEditing )
			{
				// Enter commits and Escape cancels; marking the key handled stops it from going on
				// to other handlers.
				if( e.Key == Key.Return )
				{
					EndEdit( false );
					e.Handled = true;
				}
				else if( e.Key == Key.Escape )
				{
					EndEdit( true );
					e.Handled = true;
				}
			}
			else if( e.Key == Key.F2 )
			{
				BeginEdit( this.SelectedItem );
			}
		}

		protected override void OnSelectionChanged( System.Windows.Controls.SelectionChangedEventArgs e )
		{
			EndEdit( false );

			base.OnSelectionChanged( e );

			// Recording the new selection here means the click that selects an item never starts
			// an edit; only a later click on it can.
			mAllowedEditItem = this.SelectedItem;
			mMouseDownItem = null;
		}

		protected override void OnPreviewMouseDown( System.Windows.Input.MouseButtonEventArgs e )
		{
			if( e == null )
				throw new ArgumentNullException( "e" );

			base.OnPreviewMouseDown( e );

			if( e.ChangedButton == MouseButton.Left )
			{
				if( mAllowedEditItem != null )
				{
					ListBoxItem listBoxItem = getItem( mAllowedEditItem );

					if( ( listBoxItem != null ) && pointIsOverItem( listBoxItem, e ) )
					{
						// A click inside the item already being edited must not queue a new edit
						// on mouse up.
						if( IsEditing && ( EditingListBoxItem == listBoxItem ) )
						{
							mSuppressDelayedEdit = true;
						}
						else
						{
							mMouseDownItem = listBoxItem.DataContext;
						}
					}
				}
			}
		}

		static private bool pointIsOverItem( ListBoxItem item, MouseButtonEventArgs e )
		{
			if( item.Template != null )
			{
				ContentPresenter contentPresenter = item.Template.FindName( "PART_Content", item ) as ContentPresenter;

				if( contentPresenter != null )
				{
					return ( contentPresenter.InputHitTest( e.GetPosition( contentPresenter ) ) != null );
				}
			}

			return ( item.InputHitTest( e.GetPosition( item ) ) != null );
		}

		protected override void OnMouseUp( System.Windows.Input.MouseButtonEventArgs e )
		{
			if( e == null )
				throw new ArgumentNullException( "e" );

			base.OnMouseUp( e );

			bool suppress = mSuppressDelayedEdit;

			mSuppressDelayedEdit = false;

			if( e.ChangedButton == MouseButton.Left )
			{
				object oldMouseDownItem = mMouseDownItem;

				mMouseDownItem = null;

				// Queues an edit only when the press and the release both land on the selected
				// item and no edit is running or waiting.
				if( !IsEditing && !mIsDelayedEditing && ( mAllowedEditItem != null ) && ( oldMouseDownItem != null ) )
				{
					ListBoxItem listBoxItem = getItem( mAllowedEditItem );

					if( ( listBoxItem != null ) && pointIsOverItem( listBoxItem, e ) && !suppress )
					{
						mIsDelayedEditing = true;
						// Waits on a pool thread so that a second click within the double-click
						// time can cancel the edit.
						System.Threading.ThreadPool.QueueUserWorkItem( delayedEdit, mAllowedEditItem );
					}
				}
			}
		}

		private void delayedEdit( object editItem )
		{
			// Waits for the system double-click time plus 50 ms, so 550 ms for a 500 ms setting,
			// then returns to the UI thread, because BeginEdit must run there.
			System.Threading.Thread.Sleep( System.Windows.Forms.SystemInformation.DoubleClickTime + 50 );
			this.Dispatcher.BeginInvoke( new System.Threading.WaitCallback( finishDelayedEdit ), editItem );
		}

		private void finishDelayedEdit( object editItem )
		{
			mIsDelayedEditing = false;

			// The edit starts only if no double click arrived, the control is still loaded and
			// focused, and the same item is still selected; otherwise the suppress flag is reset.
			if( !mSuppressDelayedEdit && this.IsLoaded && this.IsKeyboardFocusWithin && ( mAllowedEditItem == editItem ) )
			{
				BeginEdit( editItem );
			}
			else
			{
				mSuppressDelayedEdit = false;
			}
		}

		protected override void OnPreviewMouseDoubleClick( System.Windows.Input.MouseButtonEventArgs e )
		{
			if( e == null )
				throw new ArgumentNullException( "e" );

			base.OnPreviewMouseDoubleClick( e );

			if( e.ChangedButton == MouseButton.Left )
			{
				// A double click cancels the slow-click edit that its first click queued.
				mSuppressDelayedEdit = true;
			}
		}

		public event EventHandler<ListBoxApplyEditEventArgs> BeforeEdit;
		public event EventHandler<ListBoxApplyEditEventArgs> AfterEdit;
		public event EventHandler<ListBoxEditStartedEventArgs> EditStarted;
		public event EventHandler<ApplyListBoxEditEventArgs> ApplyEdit;

		protected virtual void OnBeforeEdit( ListBoxApplyEditEventArgs e )
		{
			EventHandler<ListBoxApplyEditEventArgs> beforeEdit = BeforeEdit;

			if( beforeEdit != null )
				beforeEdit( this, e );
		}

		protected virtual void OnAfterEdit( ListBoxApplyEditEventArgs e )
		{
			EventHandler<ListBoxApplyEditEventArgs> afterEdit = AfterEdit;

			if( afterEdit != null )
				afterEdit( this, e );
		}

		protected virtual void OnEditStarted( ListBoxEditStartedEventArgs e )
		{
			EventHandler<ListBoxEditStartedEventArgs> editStarted = EditStarted;

			if( editStarted != null )
				editStarted( this, e );
		}

		protected virtual void OnApplyEdit( ApplyListBoxEditEventArgs e )
		{
			EventHandler<ApplyListBoxEditEventArgs> applyEdit = ApplyEdit;

			if( applyEdit != null )
				applyEdit( this, e );
		}
	}
}
