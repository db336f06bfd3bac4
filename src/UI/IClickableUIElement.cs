/*
 * An element of a mockup that reacts to a click on its adorner button.
 */
namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// An element that can be clicked through an adorner.
	/// </summary>
	internal interface IClickableUIElement
	{
		/// <summary>Performs the element's click.</summary>
		void PerformClick();
	}
}
