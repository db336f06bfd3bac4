/*
 * Gives derived classes a PropertyChanged event and two ways to raise it: by property name or with
 * prepared arguments. The name overload passes through the virtual one, so an override of the
 * virtual method sees every notification.
 */
using System.ComponentModel;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
	/// <summary>
	/// Implements INotifyPropertyChanged, which allows for binding to data properties.
	/// </summary>
	public abstract class NotifyPropertyChanged : INotifyPropertyChanged
	{
		protected void OnPropertyChanged(string propertyName)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, e);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
