/*
 * A page of the options window: it loads the settings into its controls and saves them back.
 */
namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// A pane of the options window.
	/// </summary>
	internal interface IApplicationOptionsPane
	{
		/// <summary>Shows the stored settings in the pane.</summary>
		void LoadSettings();

		/// <summary>Stores the pane's values in the settings.</summary>
		void SaveSettings();
	}
}
