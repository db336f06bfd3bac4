/*
 * A control that fills its command parameter before a command handler runs and takes the
 * handler's results from it afterwards.
 */
namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// A control that exchanges values with command handlers through its command parameter.
	/// </summary>
	internal interface IUseCommandParameter
	{
		/// <summary>Writes the control's current state into the parameter.</summary>
		void UpdateCommandParameter(object parameter);

		/// <summary>Applies what the handler left in the parameter to the control.</summary>
		void ApplyCommandParameter(object parameter);
	}
}
