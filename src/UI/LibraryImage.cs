/*
 * An image element whose source is loaded from a named XAML resource in the application's image
 * library folder each time FileName changes; a null name clears the source.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

using Ralbevio.LannoRex.Sketch.ObjectModel;

namespace Ralbevio.LannoRex.Sketch.UI
{
	internal class LibraryImage : Image
	{
		public static DependencyProperty FileNameProperty = DependencyProperty.Register(
			"FileName", typeof(string), typeof(LibraryImage),
			new FrameworkPropertyMetadata(null, OnFileNameChanged));

		public string FileName
		{
			get { return (string)GetValue(FileNameProperty); }
			set { SetValue(FileNameProperty, value); }
		}

		private static void OnFileNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			string name = e.NewValue as string;

			ImageSource source;
			if (name != null)
			{
				// The name goes between the folder and the extension, so Arrow loads
				// ImageLibrary/Arrow.xaml from this assembly.
				using (Stream resource = Application.GetResourceStream(new Uri("pack://application:,,,/Ralbevio.LannoRex.Sketch;component/ImageLibrary/" + name + ".xaml", UriKind.RelativeOrAbsolute)).Stream)
				{
					// A resource whose root is not an ImageSource gives null, which clears the
					// image.
					source = XamlReader.Load(resource) as ImageSource;
				}
			}
			else
			{
				source = null;
			}

			((LibraryImage)d).Source = source;
		}
	}
}
