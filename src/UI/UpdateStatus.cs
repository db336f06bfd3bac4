namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// State of the Updater's check, download and apply cycle.
	/// </summary>
	internal enum UpdateStatus
	{
		/// <summary>Nothing has been checked yet.</summary>
		Idle,
		/// <summary>A check for updates is running.</summary>
		Checking,
		/// <summary>The last check found no update.</summary>
		NoUpdate,
		/// <summary>An update was found and waits to be downloaded.</summary>
		UpdateAvailableForDownload,
		/// <summary>The update is being downloaded.</summary>
		Downloading,
		/// <summary>The download was paused.</summary>
		DownloadPaused,
		/// <summary>The update is downloaded and can be applied.</summary>
		ReadyToApply,
		/// <summary>Applying the update has started.</summary>
		ApplyUpdateInitiated,
		/// <summary>The last check failed.</summary>
		Error
	}
}
