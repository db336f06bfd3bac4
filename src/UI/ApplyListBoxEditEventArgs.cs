/*
 * Carries a list-box item being edited and the text to apply to it. Neither value is checked, so
 * either may be null.
 */
using ActiproSoftware.Windows.Input;
using ActiproSoftware.Windows.Themes;
using Ralbevio.LannoRex.Sketch.Properties;
using System;
using System.Windows;
namespace Ralbevio.LannoRex.Sketch.UI
{
    internal class ApplyListBoxEditEventArgs : EventArgs
	{
		object mItem;
		string mText;
		public ApplyListBoxEditEventArgs(object item, string text)
		{
			mItem = item;
			mText = text;
		}
		public object Item
		{
			get
			{
				return mItem;
			}
		}
		public string Text
		{
			get
			{
				return mText;
			}
		}
	}
}
