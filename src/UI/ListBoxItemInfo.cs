/*
 * Wraps one entry of a list control for display: text, image, selection and desaturation. A click
 * toggles the control's selected index inside a diagram transaction named by the toggle text. It
 * subscribes to the control's property changes through a weak event manager, so the control holds
 * no strong reference to it. Each notification re-reads selection and desaturation.
 */
using System;
using System.ComponentModel;
using System.Windows;
using ActiproSoftware.Windows.Controls;
using Ralbevio.LannoRex.Sketch.ObjectModel;

namespace Ralbevio.LannoRex.Sketch.UI
{
	internal class ListBoxItemInfo : NotifyPropertyChanged, IClickableUIElement, IWeakEventListener
	{
		private IListItem mControl;
		private DiagramControl mDiagram;
		private string mText;
		private int mIndex;
		private bool mIsSelected;
		private string mToggleText;
		private System.Windows.Media.ImageSource mImage;
		private bool mAnyImage;
		private bool mIsDesaturated;

		public ListBoxItemInfo(IListItem control, DiagramControl diagram, string text, System.Windows.Media.ImageSource image, bool anyImage, int index, string toggleText)
		{
			mControl = control;
			mDiagram = diagram;
			mIndex = index;
			mText = text;
			mImage = image;
			mAnyImage = anyImage;
			mToggleText = toggleText;
			// Selection starts from the control's current index; later changes arrive through
			// ReceiveWeakEvent.
			mIsSelected = mControl.SelectedItemIndex == mIndex;
			if (control is IDesaturatedItem)
			{
				mIsDesaturated = (control as IDesaturatedItem).IsDesaturated;
				System.ComponentModel.PropertyChangedEventManager.AddListener(mControl, this, "IsDesaturated");
			}
			System.ComponentModel.PropertyChangedEventManager.AddListener(mControl, this, "SelectedItemIndex");
		}

		/// <summary>
		/// Clicking the selected entry clears the selection to -1; clicking any other entry selects
		/// it. The change is committed as one transaction. Without a diagram, a click does nothing.
		/// </summary>
		public void PerformClick()
		{
			if (mDiagram != null)
			{
				using (ModelTransaction t = mDiagram.CreateTransaction(mToggleText))
				{
					if (mControl.SelectedItemIndex == mIndex)
					{
						mControl.SelectedItemIndex = -1;
					}
					else
					{
						mControl.SelectedItemIndex = mIndex;
					}

					t.Commit();
				}
			}
		}

		/// <summary>
		/// Sets selection without raising IsSelected; the next notification from the control
		/// recomputes it from the index.
		/// </summary>
		internal void ForceSelected()
		{
			mIsSelected = true;
		}

		internal void SetAnyImage()
		{
			mAnyImage = true;
		}

		public bool IsSelected
		{
			get { return mIsSelected; }
		}

		public string Text
		{
			get { return mText; }
		}

		public bool AnyImage
		{
			get { return mAnyImage; }
		}

		public IListItem Item
		{
			get { return mControl; }
		}

		public System.Windows.Media.ImageSource Image
		{
			get { return mImage; }
		}

		public bool IsDesaturated
		{
			get { return mIsDesaturated; }
		}

		/// <summary>
		/// Any PropertyChanged from the control recomputes both values. IsSelected is raised only
		/// when it changed, while IsDesaturated is raised on every notification for a desaturating
		/// control.
		/// </summary>
		public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			if (managerType == typeof(System.ComponentModel.PropertyChangedEventManager))
			{
				bool value = mIsSelected;
				mIsSelected = mControl.SelectedItemIndex == mIndex;
				if (value != mIsSelected)
				{
					OnPropertyChanged("IsSelected");
				}
				if (mControl is IDesaturatedItem)
				{
					mIsDesaturated = (mControl as IDesaturatedItem).IsDesaturated;
					OnPropertyChanged("IsDesaturated");
				}
				return true;
			}
			return false;
		}
	}
}
