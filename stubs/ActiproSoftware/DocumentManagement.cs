// Stands in for the Actipro WPF document management (recent documents list):
// ActiproSoftware.Windows.DocumentManagement. Only what src/ uses.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ActiproSoftware.Windows.DocumentManagement
{
	/// <summary>A reference to a document.</summary>
	public interface IDocumentReference
	{
		/// <summary>Where the document is.</summary>
		Uri Location { get; }
	}

	/// <summary>A reference to a document with the time it was last opened.</summary>
	public class DocumentReference : IDocumentReference
	{
		/// <summary>Creates a reference without a location.</summary>
		public DocumentReference() { }

		/// <summary>Creates a reference to <paramref name="location"/>.</summary>
		public DocumentReference(Uri location) { Location = location; }

		/// <summary>Where the document is.</summary>
		public Uri Location { get; private set; }

		/// <summary>When the document was last opened.</summary>
		public DateTime LastOpenedDateTime { get; set; }
	}

	/// <summary>Keeps the list of recently opened documents, newest first.</summary>
	public class RecentDocumentManager
	{
		private readonly ObservableCollection<IDocumentReference> mDocuments = new ObservableCollection<IDocumentReference>();
		private int mMaxDocumentCount = 9;

		/// <summary>The most documents the list keeps; the oldest beyond it are dropped.</summary>
		public int MaxDocumentCount
		{
			get { return mMaxDocumentCount; }
			set
			{
				mMaxDocumentCount = Math.Max(0, value);
				trim();
			}
		}

		/// <summary>The recent documents, newest first.</summary>
		public ObservableCollection<IDocumentReference> Documents { get { return mDocuments; } }

		/// <summary>Moves <paramref name="location"/> to the top of the list, stamped with the current time.</summary>
		public void NotifyDocumentOpened(Uri location)
		{
			if (location == null) throw new ArgumentNullException("location");
			for (int i = mDocuments.Count - 1; i >= 0; i--)
			{
				if (location.Equals(mDocuments[i].Location)) mDocuments.RemoveAt(i);
			}
			mDocuments.Insert(0, new DocumentReference(location) { LastOpenedDateTime = DateTime.Now });
			trim();
		}

		/// <summary>Writes the list (locations and open times) to a string.</summary>
		public string Serialize()
		{
			XElement root = new XElement("RecentDocuments",
				mDocuments.Select(d => new XElement("Document",
					new XAttribute("Location", d.Location == null ? string.Empty : d.Location.OriginalString),
					new XAttribute("LastOpened", lastOpened(d).ToString("o", CultureInfo.InvariantCulture)))));
			return root.ToString(SaveOptions.DisableFormatting);
		}

		/// <summary>Replaces the list with the one written by <see cref="Serialize"/>.</summary>
		public void Deserialize(string s)
		{
			XElement root = XElement.Parse(s);
			mDocuments.Clear();
			foreach (XElement e in root.Elements("Document"))
			{
				string location = (string)e.Attribute("Location");
				DocumentReference d = string.IsNullOrEmpty(location) ? new DocumentReference() : new DocumentReference(new Uri(location, UriKind.RelativeOrAbsolute));
				d.LastOpenedDateTime = DateTime.Parse((string)e.Attribute("LastOpened"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				mDocuments.Add(d);
			}
			trim();
		}

		private static DateTime lastOpened(IDocumentReference d)
		{
			DocumentReference r = d as DocumentReference;
			return r == null ? DateTime.MinValue : r.LastOpenedDateTime;
		}

		/// <summary>Drops the oldest entries beyond <see cref="MaxDocumentCount"/>.</summary>
		private void trim()
		{
			while (mDocuments.Count > mMaxDocumentCount)
			{
				IDocumentReference oldest = mDocuments.OrderBy(lastOpened).First();
				mDocuments.Remove(oldest);
			}
		}
	}
}
