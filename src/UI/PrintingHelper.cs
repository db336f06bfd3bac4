/*
 * Prints and previews XPS documents and bitmap images for the designer. Documents go through a WPF
 * print dialog seeded from the document's own print ticket. Images are laid out on a page-sized
 * visual built from the mockup set's page setup, or a default one, and are then printed or written
 * into an in-memory XPS package for preview. getPrintDocument caches the chosen print queue and
 * ticket in static fields, so a later print without a dialog reuses the last printer and settings;
 * PrintImage therefore runs getPrintDocument before it reads those fields.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Printing;
using System.Windows;
using System.Windows.Xps;
using System.IO.Packaging;
using System.Xml;
using System.IO;
using System.Windows.Xps.Packaging;
using System.Drawing.Printing;
using System.Printing.Interop;
using System.Runtime.InteropServices;
using Ralbevio.LannoRex.Sketch.Properties;
using System.Reflection;

using Drawing = System.Drawing;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using WPF = System.Windows;
using WPFControls = System.Windows.Controls;
using WPFDrawing = System.Windows.Media;
using System.Threading;

namespace Ralbevio.LannoRex.Sketch.UI
{
    /// <summary>
    /// Represents a set of methods that are useful for printing.
    /// </summary>
    internal static class PrintingHelper
    {
        #region Private Static Fields

        /// <summary>
        /// Counter that gives each image preview its own package URI; it is incremented atomically.
        /// </summary>
        private static long mNextImageId;
        /// <summary>
        /// Holds the last queue and ticket accepted in the print dialog, or the default queue on
        /// the first print without a dialog; shared by every image print in the process.
        /// </summary>
        private static PrintQueue mPrintQueue;
        private static PrintTicket mPrintTicket;
        
        #endregion

        #region Public Methods

        /// <summary>
        /// Prints a document.
        /// </summary>
        /// <param name="xpsDocument">The XPS document to print.</param>
        public static void PrintDocument(ApplicationContext context, Byte[] xpsDocument, String documentName) {
			// The XPS container is disposed only after printing returns, so the document stays
			// usable for the whole print; bytes that yield no document sequence print nothing.
			using (XpsContainer container = new XpsContainer(xpsDocument)) {
				FixedDocumentSequence fixedDocumentSequence = container.FixedDocumentSequence;
				if (fixedDocumentSequence != null) {
					PrintDocument(context, fixedDocumentSequence, documentName);
				}
			}
        }

        /// <summary>
        /// Prints a document.
        /// </summary>
        /// <param name="source">The <see cref="IDocumentPaginatorSource"/> that represents the document to print.</param>
        public static void PrintDocument(ApplicationContext context, IDocumentPaginatorSource source, String documentName) {
            // A print ticket is copied only from fixed document sequences and fixed documents;
            // other sources keep the dialog's own ticket.
            DocumentPaginator paginator = source.DocumentPaginator;

            // Show the print dialog.
			System.Windows.Controls.PrintDialog dialog = new WPFControls.PrintDialog();
            // Copy the print ticket from the document if it exists.
            FixedDocumentSequence m_Document = source as FixedDocumentSequence;
            if (m_Document != null)
            {
                PrintTicket m_PrintTicket = m_Document.PrintTicket as PrintTicket;

                if (m_PrintTicket != null)
                    dialog.PrintTicket = m_PrintTicket;
            }
            else
            {
                FixedDocument fDocument = source as FixedDocument;
                if (fDocument != null)
                {
                    PrintTicket ticket = fDocument.PrintTicket as PrintTicket;

                    if (ticket != null)
                        dialog.PrintTicket = ticket;
                }
            }

			// Making the ticket the queue's default and user ticket before the dialog is shown
			// means the dialog opens with the document's settings.
			if (dialog.PrintTicket != null) {
				dialog.PrintQueue.DefaultPrintTicket = dialog.PrintTicket;
				dialog.PrintQueue.UserPrintTicket = dialog.PrintTicket;
			}

			// Page range selection is turned off, so the whole paginator is always printed.
			dialog.PageRangeSelection = WPFControls.PageRangeSelection.AllPages;
			dialog.UserPageRangeEnabled = false;

			// A null dialog result counts as cancel, and nothing prints then.
			if ((context.ShowDialog(dialog) ?? false) && (dialog.PrintTicket != null) && (dialog.PrintQueue != null))
			{
				dialog.PrintDocument(paginator, documentName);
				
			}
		}

		public static void PrintPreviewDocument(ApplicationContext context, Byte[] xpsDocument, String documentName) {
			// The preview dialog is disposed as soon as it closes.
			using (PrintPreviewDialog ppDialog = new PrintPreviewDialog(context, xpsDocument)) {
				context.ShowDialog(ppDialog);
			}
		}

		public static void PrintImage(ApplicationContext context, System.Windows.Media.Imaging.BitmapSource image, bool useDialog) {
			// get the PrintDocument instance
			PrintDocument printDoc = getPrintDocument(context, 1, useDialog);
			// getPrintDocument is called to choose and cache the queue and ticket; it returns null
			// when the dialog is cancelled, which ends printing here.
			if (printDoc != null && mPrintQueue != null && mPrintTicket != null) {
				// This dialog is never shown; it only prints the page visual to the cached queue
				// with the cached ticket.
				PrintDialog printDialog = new PrintDialog();
				printDialog.PrintQueue = mPrintQueue;
				printDialog.PrintTicket = mPrintTicket;

				printDialog.PrintVisual(getPrintVisual(context, image), "Image");
			}
		}

        public static void PrintPreviewImage(ApplicationContext context, System.Windows.Media.Imaging.BitmapSource image, bool useDialog)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // A unique id per call keeps package URIs distinct; for example, the third preview
                // in a process ends its URI in 3.
                long id = Interlocked.Increment(ref PrintingHelper.mNextImageId);
                Uri uri = new Uri("memorystream://Ralbevio.LannoRex.Sketch/xps/" + XmlConvert.ToString(id));
                Package package = null;
                try
                {
                    package = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite);
                    try
                    {
                        // The package is registered under the URI so XpsDocument can resolve it by
                        // name; it is removed from the store in finally, before the package is
                        // closed in the outer finally.
                        PackageStore.AddPackage(uri, package);
                        XpsDocument xpsDocument = new XpsDocument(package, CompressionOption.Normal, uri.OriginalString);
                        XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
                        // The whole image is written as a single fixed page built by
                        // getPrintVisual.
                        writer.Write(getPrintVisual(context, image));

                        using (PrintPreviewDialog ppDialog = new PrintPreviewDialog(context, xpsDocument))
                        {
                            context.ShowDialog(ppDialog);
                        }
                    }
                    finally
                    {
                        PackageStore.RemovePackage(uri);
                    }
                }
                finally
                {
                    if (package != null)
                        package.Close();
                }
            }
        }
        
        /// <summary>
        /// This translates the enum value to the corresponding media name
        /// without requiring a complete switch statement
        /// </summary>
        internal static string GetPageMediaSizeDisplayName(PageMediaSizeName? name)
        {
            // With name ISOA4 this looks up the non-public static resource property
            // PaperSize_ISOA4; a null name uses the enum's default value instead.
            string propName = "PaperSize_" + name.GetValueOrDefault().ToString();
            PropertyInfo property = typeof(Resources).GetProperty(propName, BindingFlags.NonPublic | BindingFlags.Static);
            string value;
            if (property != null)
                value = property.GetValue(null, null) as string;
            else
                value = null;

            // A missing resource or a non-string value falls back to PaperSize_Unknown.
            return value ?? Resources.PaperSize_Unknown;
        }

		/// <summary>
		/// Builds a page-sized Grid with the image centred inside the page margins, and runs layout
		/// on it so it can be printed or written without being shown.
		/// </summary>
		private static WPFDrawing.Visual getPrintVisual(ApplicationContext context, System.Windows.Media.Imaging.BitmapSource image) {
			// create image control to show image
			WPFControls.Image picture = new WPFControls.Image();

			// get the PageSetup to determine print layout
			PageSetupInfo setup;
			// Without a context or mockup set, the default page setup is used.
			if (context != null && context.MockupSet != null) {
				setup = context.MockupSet.PageSetup;
			} else {
				setup = PageSetupInfo.CreateDefaultPageSetup();
			}

			// collect absolute Margin value units (twips)
			double marginL = setup.LeftMargin;
			double marginT = setup.TopMargin;
			double sumMarginH = setup.LeftMargin + setup.RightMargin;
			double sumMarginV = setup.TopMargin + setup.BottomMargin;

			// convert margin values to device units (96 dpi)
			marginL = marginL / 1440.0 * 96.0;
			marginT = marginT / 1440.0 * 96.0;
			sumMarginH = sumMarginH / 1440.0 * 96.0;
			sumMarginV = sumMarginV / 1440.0 * 96.0;

			// define the image print dimensions to image size + margins
			// apply the page size to the print layout
			Grid page = new Grid();
			double pageWidth;
			double pageHeight;
			// Page setup values are in twips; dividing by 1440 and multiplying by 96 gives
			// device-independent units, so a 12240 by 15840 twip page becomes 816 by 1056.
			// Landscape swaps width and height.
			if (setup.IsLandscape) {
				pageWidth = setup.PageHeight / 1440.0 * 96.0;
				pageHeight = setup.PageWidth / 1440.0 * 96.0;
			} else {
				pageWidth = setup.PageWidth / 1440.0 * 96.0;
				pageHeight = setup.PageHeight / 1440.0 * 96.0;
			}
			page.Width = pageWidth;
			page.Height = pageHeight;

			// Grid to hold image (center horizontally and vertically)
			Grid imageOuterGrid = new Grid();
			// The margins become padding around the image area; 1440 twips on each side gives 96
			// units.
			imageOuterGrid.Margin = new Thickness(setup.LeftMargin / 1440.0 * 96.0,
				setup.TopMargin / 1440.0 * 96.0,
				setup.RightMargin / 1440.0 * 96.0,
				setup.BottomMargin / 1440.0 * 96.0);
			page.Children.Add(imageOuterGrid);

			// when Stretch is set to uniform, image control will
			//  size/scale image to fit available space, proportionally
			//  (i.e. does not need to agree with page size)
			// the image control size is limited to (at most) the available page size;
			//  used to preserve aspect ratio; otherwise image is "fit" to print page
			picture.Width = Math.Min(image.Width,
				page.Width - imageOuterGrid.Margin.Left - imageOuterGrid.Margin.Right);
			// Each image dimension is capped at the printable area. With the page above and
			// 96-unit margins, that area is 624 by 864, so a 1000 by 500 image gets a 624 by 500
			// box, and Uniform stretch draws it at 624 by 312.
			picture.Height = Math.Min(image.Height,
				page.Height - imageOuterGrid.Margin.Top - imageOuterGrid.Margin.Bottom);
			picture.Stretch = WPF.Media.Stretch.Uniform;
			picture.Source = image;
			imageOuterGrid.Children.Add(picture);

			// Measure, Arrange and UpdateLayout size the detached visual; without them it would
			// have no layout when printed.
			page.Measure(new WPF.Size(page.Width, page.Height));
			page.Arrange(new WPF.Rect(0, 0, page.Width, page.Height));
			page.UpdateLayout();
			return page;
		}
			#endregion

		/// <summary>
		/// Returns a PrintDocument set up from the chosen queue and ticket, or null when the dialog
		/// is cancelled; every successful call also stores that queue and ticket in the static
		/// fields.
		/// </summary>
		private static PrintDocument getPrintDocument(ApplicationContext context, int pageCount, bool useDialog) {
			PrintQueue queue = null;
			PrintTicket ticket = null;

			// default page range values
			Int32 fromPageNum = 0;
			Int32 toPageNum = 0;
			// The dialog opens with the last used printer and ticket, and its page range is
			// limited to 1 through pageCount.
			if (useDialog) {
				PrintDialog dialog = new PrintDialog();
				if (mPrintQueue != null) {
					dialog.PrintQueue = mPrintQueue;
					dialog.PrintTicket = mPrintTicket;
				}

				// set page range boundaries
				dialog.MinPage = 1;
				dialog.MaxPage = (UInt32)pageCount;
				dialog.UserPageRangeEnabled = true;

				Nullable<Boolean> dialogResult = dialog.ShowDialog();
				if (dialogResult.HasValue && dialogResult.Value) {
					queue = dialog.PrintQueue;
					// The dialog's ticket is merged with the queue's settings, and the validated
					// result is kept.
					System.Printing.ValidationResult result = queue.MergeAndValidatePrintTicket(dialog.PrintTicket, null);
					ticket = result.ValidatedPrintTicket;
					fromPageNum = (Int32)dialog.PageRange.PageFrom;
					toPageNum = (Int32)dialog.PageRange.PageTo;
				}
			} else {
				// if we already have two properties, use those
				if (mPrintQueue == null) {
					// need to initialize this value
					mPrintQueue = LocalPrintServer.GetDefaultPrintQueue();

					// this following code is derived from System.Windows.Controls.PrintDialog.PrintQueue getter
					//    and will create a ValidationResult that includes the merging of the user print ticket to the 
					//    default properties. DO NOT USE the ValidatedPrintTicket property which disregards the user ticket
					mPrintTicket = mPrintQueue.MergeAndValidatePrintTicket(mPrintQueue.DefaultPrintTicket, null).ValidatedPrintTicket;
				}
				// Without a dialog, the first call caches the default queue and its validated
				// default ticket; later calls reuse whatever is cached, including a choice made
				// earlier in the dialog.
				queue = mPrintQueue;
				ticket = mPrintTicket;
				fromPageNum = 1;
				toPageNum = 0;		// print all pages
			}

			// check for values obtained from either the dialog or default
			if (queue != null && ticket != null) {
				// set the new values
				mPrintQueue = queue;
				mPrintTicket = ticket;
				PrintDocument printDoc = new PrintDocument();
				printDoc.DocumentName = Resources.Diagram_DefaultFileName;

				// now convert new values to PrintDocument instance
				PageSettings ps = new PageSettings();
				// PrinterSettings is used to set print parameters
				PrinterSettings instanceSettings = ps.PrinterSettings;

				// we need to set the DevMethod explicitly from the PrintTicket instance
				// we can obtain a DevMethod from a custom constructed printTicket (in code)
				// because it exposes this method; the valid ticket (after dialog show) does not
				// however, we can use it to create a new custom ticket instance
				byte[] devModeArray;
				// The ticket is converted to a DEVMODE byte array for this queue so the Windows
				// Forms settings can take the same options.
				using (PrintTicketConverter converter = new System.Printing.Interop.PrintTicketConverter(
						queue.FullName, PrintTicketConverter.MaxPrintSchemaVersion)) {
					devModeArray = converter.ConvertPrintTicketToDevMode(
								 ticket, BaseDevModeType.PrinterDefault);
				}

				// while not explicitly stated, the printer name must be set BEFORE the SetHdevmode call
				instanceSettings.PrinterName = queue.FullName;

				instanceSettings.MinimumPage = 1;
				instanceSettings.MaximumPage = pageCount;

				// provide parameters as a safe array
				IntPtr hDevMode = IntPtr.Zero;
				try {
					// The DEVMODE bytes are copied into unmanaged memory for SetHdevmode and freed
					// in finally, even if applying them throws.
					hDevMode = Marshal.AllocHGlobal(devModeArray.Length);
					Marshal.Copy(devModeArray, 0, hDevMode, devModeArray.Length);

					// apply the settings
					instanceSettings.SetHdevmode(hDevMode);
					ps.SetHdevmode(hDevMode);
				} finally {
					if (hDevMode != IntPtr.Zero)
						Marshal.FreeHGlobal(hDevMode);
				}

				instanceSettings.FromPage = fromPageNum;
				// A dialog range of 2 to 3 gives SomePages 2 to 3; a zero end page, as set on the
				// path without a dialog, gives AllPages from the start page to pageCount.
				if (toPageNum > 0) {
					instanceSettings.ToPage = toPageNum;
					instanceSettings.PrintRange = Drawing.Printing.PrintRange.SomePages;
				} else {
					instanceSettings.ToPage = pageCount;
					instanceSettings.PrintRange = Drawing.Printing.PrintRange.AllPages;
				}
				printDoc.DefaultPageSettings = ps;
				printDoc.PrinterSettings = instanceSettings;
				return printDoc;
			}
			return null;
		}

       
    }
}
