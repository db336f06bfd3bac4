/*
 * Stores an image under a named base64 entry of the serialization context, behind a two-byte
 * header of mode then version. Images known to ImageLibrary are saved as their UTF-8 file name and
 * any other image as PNG data. ReadImage reads the header and takes the matching path back to an
 * ImageSource, returning null when the entry is absent or the header is not recognised.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
	//-------------------------------------------------------------------------
	internal static class ImageHelper
	//-------------------------------------------------------------------------
	{
		// Constants
		const byte LibraryImageId = 1;
		/// <summary>
		/// Each id is the first header byte and picks the load path in ReadImage, which uses mode 0
		/// for an unrecognised header, so neither id may be 0.
		/// </summary>
		const byte CustomImageId = 2;

		//----------------------------------------------------------------------
		public static void WriteImage(IDnaSerializationContext context, ImageSource image, string name)
		//----------------------------------------------------------------------
		{
			if (image != null)
			{
				string fileName = ImageLibrary.GetLibraryFileName(image);
				using (Stream dataStream = context.GetBase64DataStream(name))
				{
					// Save as library file or custom image?
					if (!string.IsNullOrEmpty(fileName))
					{
						using (BinaryWriter writeStream = new BinaryWriter(dataStream))
						{
							writeStream.Write(LibraryImageId);
							writeStream.Write((byte)0);

							byte[] fileNameBytes = Encoding.UTF8.GetBytes(fileName);
							// No length prefix is written, so the name runs to the end of the
							// stream and ReadImage collects every remaining byte.
							writeStream.Write(fileNameBytes);
						}
					}
					else
					{
						dataStream.WriteByte(CustomImageId);
						dataStream.WriteByte(0);

						// Just save using a bitmap encoder
						PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
						BitmapSource bitmapSource = image as System.Windows.Media.Imaging.BitmapSource;
						
						System.Windows.Media.Imaging.BitmapFrame frame = System.Windows.Media.Imaging.BitmapFrame.Create(bitmapSource);
						pngEncoder.Frames.Add(frame);
						pngEncoder.Save(dataStream);
					}
				}
			}
		}

		//----------------------------------------------------------------------
		public static ImageSource ReadImage(IDnaDeserializationContext context, string name)
		//----------------------------------------------------------------------
		{
			if (context.HasData(name))
			{
				using (Stream dataStream = context.ReadBase64Stream(name))
				{
					// Stored as library file or custom image?
					int definitionId = dataStream.ReadByte();
					// ReadByte gives -1 at the end of the stream; an empty entry yields -1 and -1,
					// imageMode stays 0, no case matches and the method returns null, as it does
					// for any version other than 0.
					int definitionVersion = dataStream.ReadByte();
					int imageMode = 0;
					if ((definitionId >= 0) && (definitionVersion >= 0))
					{
						if (definitionVersion == 0)
						{
							// Supported image mode
							imageMode = definitionId;
						}
					}

					switch (imageMode)
					{
						case LibraryImageId:
						{
							// Read the file name
							using (MemoryStream fileNameStream = new MemoryStream())
							{
								byte[] buffer = new byte[256];
								int length;
								while ((length = dataStream.Read(buffer, 0, buffer.Length)) > 0)
								{
									fileNameStream.Write(buffer, 0, length);
								}

								// Convert from the buffer to a string
								string fileName = Encoding.UTF8.GetString(fileNameStream.ToArray());
								return ImageLibrary.FindImageByFileName(fileName);
							}
						}

						case CustomImageId:
						{
							// Load the image as png
							PngBitmapDecoder pngDecoder = new PngBitmapDecoder(dataStream,
								BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
							// OnLoad makes the decoder read the whole image before the using block
							// disposes the stream, so the returned frame does not depend on it.
							return pngDecoder.Frames[0];
						}
					}
				}
			}
			return null;
		}
	}
}
