/*
 * Enumerations of the diagram model. Items and lines save them by name (ToString) and read them
 * back with Enum.Parse, so the names are part of the file format.
 */
using System;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
	/// <summary>
	/// Which text settings an item supports.
	/// </summary>
	[Flags]
	public enum TextSupportModes
	{
		None = 0,
		FontFamily = 1,
		FontSize = 2,
		FontStyle = 4,
		ContentColor = 8,
		Full = FontFamily | FontSize | FontStyle | ContentColor,
	}

	/// <summary>
	/// Font style flags of item and line text.
	/// </summary>
	[Flags]
	public enum FontStyles
	{
		None = 0,
		Bold = 1,
		Italic = 2,
		Underline = 4,
	}

	/// <summary>
	/// How moved and resized items snap on a diagram.
	/// </summary>
	public enum DiagramSnapMode
	{
		NoSnapping,
		SnapToGrid,
		Snaplines,
	}

	/// <summary>
	/// How a line is routed.
	/// </summary>
	public enum LineType
	{
		Direct,
		Curved,
		Routed,
		RoutedWithRoundCorner,
	}

	/// <summary>
	/// Stroke style of lines and borders.
	/// </summary>
	public enum LineStyle
	{
		Solid,
		Dash,
		Dot,
	}

	/// <summary>
	/// Arrowhead at a line end; the default is none.
	/// </summary>
	public enum Arrowhead
	{
		None,
		SolidTriangle,
	}

	/// <summary>
	/// Direction of the arrowhead at a line end.
	/// </summary>
	public enum ArrowDirection
	{
		Forward,
		Backward,
	}

	/// <summary>
	/// Placement of an item's image next to its text: Left and Right are horizontal, Top and
	/// Bottom vertical.
	/// </summary>
	public enum ImageAlignment
	{
		Left,
		Right,
		Top,
		Bottom,
	}

	/// <summary>
	/// Outline of a shape item.
	/// </summary>
	public enum Shape
	{
		Rectangle,
		RoundedRectangle,
		Ellipse,
		Circle,
		Square,
		Note,
		Actor,
		UseCase,
		Group,
		Document,
		MultiDocument,
		Preparation,
		Process,
		Decision,
		InputOutput,
		StartEnd,
		Connector,
		Database,
		Delay,
		DiskStorage,
		Display,
		InternalStorage,
		LoopLimit,
		ManualOperation,
		StoredData,
		Subroutine,
		SummingJunction,
	}
}
