/*
 * Models one tab of a tabbed mockup element for a clickable overlay. A click selects the tab
 * inside a model transaction. A weak subscription to SelectedTabIndex keeps IsSelected current and
 * raises a change notification only when it flips.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements;
using Ralbevio.LannoRex.Sketch.Properties;

namespace Ralbevio.LannoRex.Sketch.UI
{
	internal class TabItemInfo : NotifyPropertyChanged, IClickableUIElement, IWeakEventListener
	{
		DiagramTabbedParent mControl;
		DiagramControl mDiagram;
		ImageSource mImage;
		String mText;
		int mIndex;
		bool mIsSelected;

		public TabItemInfo(DiagramTabbedParent control, DiagramControl diagram, String text, ImageSource image, int index)
		{
			mControl = control;
			mDiagram = diagram;
			mText = text;
			mImage = image;
			mIndex = index;

			mIsSelected = mControl.SelectedTabIndex == mIndex;
			// The weak subscription means the tabbed element does not keep this object alive.
			PropertyChangedEventManager.AddListener(mControl, this, "SelectedTabIndex");
		}

		public void PerformClick()
		{
			// Without a diagram there is no transaction to open, so the click is ignored.
			if (mDiagram != null)
			{
				using (ModelTransaction t = mDiagram.CreateTransaction(Resources.Diagram_Overlay_ToggleTab))
				{
					mControl.SelectedTabIndex = mIndex;
					t.Commit();
				}
			}
		}

		/// <summary>
		/// Sets the flag without raising IsSelected; the next SelectedTabIndex change recomputes it
		/// from the real index.
		/// </summary>
		internal void ForceSelected()
		{
			mIsSelected = true;
		}

		public bool IsSelected
		{
			get
			{
				return mIsSelected;
			}
		}

		public ImageSource Image
		{
			get
			{
				return mImage;
			}
		}

		public String Text
		{
			get
			{
				return mText;
			}
		}

		public DiagramTabbedParent Item
		{
			get
			{
				return mControl;
			}
		}

		public bool ReceiveWeakEvent(Type managerType, object sender, System.EventArgs e)
		{
			if (managerType == typeof(PropertyChangedEventManager))
			{
				bool selected = mIsSelected;
				mIsSelected = mControl.SelectedTabIndex == mIndex;

				if (selected != mIsSelected)
				{
					OnPropertyChanged("IsSelected");
				}
				return true;
			}
			return false;
		}
	}
}
