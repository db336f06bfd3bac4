// Replacement for the maker's update controller library: one entry of the update list.
using System;

namespace Ralbevio.LannoRex.Update.Controller
{
	/// <summary>
	/// An update offered by the update list.
	/// </summary>
	public class UpdateInformation
	{
		internal UpdateInformation(Version version, DateTime postedDateUtc, long fileSize, string historicalSummary,
			string historicalSummaryHtml, Uri fileUri)
		{
			Version = version;
			PostedDateUtc = postedDateUtc;
			FileSize = fileSize;
			HistoricalSummary = historicalSummary;
			HistoricalSummaryHtml = historicalSummaryHtml;
			FileUri = fileUri;
		}

		/// <summary>Version the update installs.</summary>
		public Version Version { get; }

		/// <summary>When the update was posted (UTC).</summary>
		public DateTime PostedDateUtc { get; }

		/// <summary>When the update was posted (local time).</summary>
		public DateTime PostedDate
		{
			get { return PostedDateUtc.ToLocalTime(); }
		}

		/// <summary>Size of the installer in bytes.</summary>
		public long FileSize { get; }

		/// <summary>Release notes as plain text.</summary>
		public string HistoricalSummary { get; }

		/// <summary>Release notes as HTML.</summary>
		public string HistoricalSummaryHtml { get; }

		/// <summary>Where the installer is downloaded from.</summary>
		internal Uri FileUri { get; }
	}
}
