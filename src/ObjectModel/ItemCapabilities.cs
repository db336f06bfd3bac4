/*
 * Capabilities that mockup elements share and that the diagram commands work through: colours,
 * enabled, auto size, images, list selection, desaturation, selection and value.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
	/// <summary>
	/// An item with a border colour.
	/// </summary>
	internal interface IBorderColorItem
	{
		Color BorderColor { get; set; }
	}

	/// <summary>
	/// An item with a background colour.
	/// </summary>
	internal interface IBackgroundColorItem
	{
		Color BackgroundColor { get; set; }
	}

	/// <summary>
	/// An item with a secondary colour.
	/// </summary>
	internal interface ISecondaryColorItem
	{
		Color SecondaryColor { get; set; }
	}

	/// <summary>
	/// An item that can be shown enabled or disabled.
	/// </summary>
	internal interface ICanEnableItem
	{
		bool IsEnabled { get; set; }
	}

	/// <summary>
	/// An item that can size itself to its content.
	/// </summary>
	internal interface IAutoSizeItem
	{
		bool AutoSize { get; set; }
	}

	/// <summary>
	/// An item showing an image.
	/// </summary>
	internal interface IImageItem
	{
		ImageSource Image { get; set; }
	}

	/// <summary>
	/// An item whose image size can be set.
	/// </summary>
	internal interface IImageSizeItem
	{
		int ImageSize { get; set; }
	}

	/// <summary>
	/// An item whose image placement can be set, horizontally, vertically or both.
	/// </summary>
	internal interface IImageAlignmentItem
	{
		ImageAlignment ImageAlignment { get; set; }
		bool SupportsHorizontalImageAlignments { get; }
		bool SupportsVerticalImageAlignments { get; }
	}

	/// <summary>
	/// An item showing a list with one selected entry.
	/// </summary>
	internal interface IListItem : INotifyPropertyChanged
	{
		int SelectedItemIndex { get; set; }
	}

	/// <summary>
	/// An item that can be shown desaturated.
	/// </summary>
	internal interface IDesaturatedItem
	{
		bool IsDesaturated { get; set; }
	}

	/// <summary>
	/// An item that can be shown selected (checked).
	/// </summary>
	internal interface ISelectableItem
	{
		bool IsSelected { get; set; }
	}

	/// <summary>
	/// An item showing a numeric value.
	/// </summary>
	internal interface IValueItem
	{
		double Value { get; set; }
	}
}
