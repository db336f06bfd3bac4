/*
 * Carries a list-box item being edited and the text to apply to it. Neither value is checked, so
 * either may be null. ListBoxApplyEditEventArgs, the same data for BeforeEdit and AfterEdit, lets a
 * handler replace the text or cancel the edit.
 */
using ActiproSoftware.Windows.Input;
using ActiproSoftware.Windows.Themes;
using Ralbevio.LannoRex.Sketch.Properties;
using System;
using System.Windows;
namespace Ralbevio.LannoRex.Sketch.UI
{
    internal class ApplyListBoxEditEventArgs : System.ComponentModel.CancelEventArgs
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
			set
			{
				mText = value;
			}
		}
	}

	/// <summary>
	/// The same data for the BeforeEdit and AfterEdit events of an editable list box: a handler
	/// may replace the text or cancel the edit.
	/// </summary>
	internal class ListBoxApplyEditEventArgs : ApplyListBoxEditEventArgs
	{
		public ListBoxApplyEditEventArgs(object item, string text) : base(item, text)
		{
		}
	}
}
