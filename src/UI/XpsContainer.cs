/*
 * Holds an XPS document that arrives as a byte array entirely in memory. The constructor wraps the
 * bytes in a MemoryStream, opens a Package on it, and registers that package in PackageStore under
 * a URI unique within the process. Document lazily builds an XpsDocument over the registered
 * package with that URI, and FixedDocumentSequence and PackUri derive from it on every read.
 * Dispose unregisters the package, then closes the package and the stream.
 */
using System;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Xps.Packaging;

namespace Ralbevio.LannoRex.Sketch.UI
{
    using System.IO;
    using System.IO.Packaging;
    using System.Threading;
    using System.Xml;

    /// <summary>
    /// Provides a mechanism to contain the information about a XPS package being used 
    /// for a document viewer.
    /// </summary>
    internal class XpsContainer : IDisposable
    {
        /// <summary>
        /// Shared by all instances and advanced only through Interlocked.Increment, so concurrent
        /// constructors get distinct ids; the first container gets 1.
        /// </summary>
        private static long mNextId;

        private MemoryStream mStream;
        private Package mPackage;
        private Uri mPackageUri;
        private XpsDocument mDocument;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="XpsContainer" /> class for a specified
        /// XPS package.
        /// </summary>
        /// <param name="xpsContent">
        /// The binary content of the XPS document.
        /// </param>
        public XpsContainer(byte[] xpsContent)
        {
            mStream = new MemoryStream(xpsContent);
            // The stream wraps the caller's array and can't grow; a null array fails at the
            // MemoryStream constructor with ArgumentNullException, before anything is registered.
            mPackage = Package.Open(mStream);

            long id = Interlocked.Increment(ref XpsContainer.mNextId);
            // XmlConvert gives culture-independent digits, so the third instance registers as
            // .../xps/3.
            mPackageUri = new Uri("memorystream://Ralbevio.LannoRex.Sketch/xps/" + XmlConvert.ToString(id));
            // AddPackage rejects a URI that is already registered; the increasing id keeps each
            // URI distinct within the process.
            PackageStore.AddPackage(mPackageUri, mPackage);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the XPS document.
        /// </summary>
        /// <value>
        /// The <see cref="XpsDocument" /> containing information about the XPS package.
        /// </value>
        public XpsDocument Document
        {
            get
            {
                // Created on first access and reused, so later reads all see the same XpsDocument.
                if (this.mDocument == null)
                {
                    this.mDocument = new XpsDocument(this.mPackage, CompressionOption.Normal, this.mPackageUri.OriginalString);
                }

                return this.mDocument;
            }
        }

        /// <summary>
        /// Gets the <see cref="FixedDocumentSequence"/> from <see cref="Document"/>.
        /// </summary>
        /// <value>
        /// The <see cref="FixedDocumentSequence"/> from <see cref="Document"/>.
        /// </value>
        public FixedDocumentSequence FixedDocumentSequence
        {
            get
            {
                // Not cached: each read asks the document for its sequence again and copies the
                // print ticket again.
                return GetValidFixedDocumentSequence(this.Document);
            }
        }

         /// <summary>
        /// Gets the base pack URI of the content of the XPS package.
        /// </summary>
        /// <value>
        /// The base pack URI of the content of the XPS package.
        /// </value>
        public Uri PackUri
        {
            get
            {
                FixedDocumentSequence sequence = this.FixedDocumentSequence;
                if (sequence != null)
                {
                    // The base URI from IUriContext is the pack URI the sequence's parts load
                    // through; the result is null when the document holds no sequence.
                    return ((IUriContext)sequence).BaseUri;
                }

                return null;
            }
        }
       #endregion Properties

        #region Static Methods

        /// <summary>
        /// Gets the <see cref="FixedDocumentSequence"/> from the specified XPS document.
        /// </summary>
        /// <param name="document">The XPS document from which to retrieve the fixed document sequence.</param>
        /// <returns>The <see cref="FixedDocumentSequence"/> in the document, or <see langword="null"/> if the document is <see langword="null"/> or it doesn't contain one.</returns>
        public static FixedDocumentSequence GetValidFixedDocumentSequence(XpsDocument document)
        {
            if (document != null)
            {
                FixedDocumentSequence sequence = document.GetFixedDocumentSequence();
                if (sequence != null)
                {
                    // Copies the print ticket stored with the sequence part onto the in-memory
                    // sequence; without a reader, the sequence keeps its own ticket.
                    IXpsFixedDocumentSequenceReader reader = document.FixedDocumentSequenceReader;
                    if (reader != null)
                    {
                        sequence.PrintTicket = reader.PrintTicket;
                    }
                }

                return sequence;
            }

            return null;
        }

        #endregion Static Methods

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or
        /// resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Free up other managed objects that implement IDispose by 
                // calling dispose method on the those objects.
                if (this.mPackageUri != null)
                {
                    // The URI is unregistered first so PackageStore never maps it to a closed
                    // package, and the stream closes last because the package reads through it.
                    // Each field is set to null, so a second Dispose does nothing.
                    PackageStore.RemovePackage(this.mPackageUri);
                    this.mPackageUri = null;
                }

                if (this.mDocument != null)
                {
                    this.mDocument.Close();
                    this.mDocument = null;
                }

                if (this.mPackage != null)
                {
                    this.mPackage.Close();
                    this.mPackage = null;
                }

                if (this.mStream != null)
                {
                    this.mStream.Close();
                    this.mStream = null;
                }
            }
        }

        #endregion IDisposable Members
    }
}
