// Replacement for the maker's update controller library: event arguments, handler delegates,
// options and exceptions of UpdateController.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ralbevio.LannoRex.Update.Controller
{
	/// <summary>Handles <see cref="UpdateController.CheckForUpdateCompleted"/>.</summary>
	public delegate void CheckForUpdateCompletedEventHandler(object sender, CheckForUpdateCompletedEventArgs e);

	/// <summary>Handles <see cref="UpdateController.DownloadUpdateProgressChanged"/>.</summary>
	public delegate void DownloadUpdateProgressChangedEventHandler(object sender, DownloadUpdateProgressChangedEventArgs e);

	/// <summary>Handles <see cref="UpdateController.UpdateStarting"/>.</summary>
	public delegate void UpdateStartingEventHandler(object sender, UpdateStartingEventArgs e);

	/// <summary>Handles <see cref="UpdateController.UpdateFound"/>.</summary>
	public delegate void UpdateFoundEventHandler(object sender, UpdateFoundEventArgs e);

	/// <summary>Outcome of a check for updates.</summary>
	public class CheckForUpdateCompletedEventArgs : AsyncCompletedEventArgs
	{
		internal CheckForUpdateCompletedEventArgs(bool result, Exception error, bool cancelled, object userState)
			: base(error, cancelled, userState)
		{
			Result = result;
		}

		/// <summary>Whether an update was found and chosen.</summary>
		public bool Result { get; }
	}

	/// <summary>Progress of a download.</summary>
	public class DownloadUpdateProgressChangedEventArgs : ProgressChangedEventArgs
	{
		internal DownloadUpdateProgressChangedEventArgs(long downloadedBytes, int progressPercentage)
			: base(progressPercentage, null)
		{
			DownloadedBytes = downloadedBytes;
		}

		/// <summary>Bytes downloaded so far.</summary>
		public long DownloadedBytes { get; }
	}

	/// <summary>Updates found by a check, newest first, and the one to download.</summary>
	public class UpdateFoundEventArgs : EventArgs
	{
		internal UpdateFoundEventArgs(IList<UpdateInformation> availableUpdates, UpdateInformation selectedUpdate)
		{
			AvailableUpdates = availableUpdates;
			SelectedUpdate = selectedUpdate;
		}

		/// <summary>Updates newer than the running version, newest first.</summary>
		public IList<UpdateInformation> AvailableUpdates { get; }

		/// <summary>The update to download; null downloads none.</summary>
		public UpdateInformation SelectedUpdate { get; set; }
	}

	/// <summary>Lets the program cancel an update that is about to start.</summary>
	public class UpdateStartingEventArgs : EventArgs
	{
		/// <summary>Whether the update goes ahead.</summary>
		public UpdateStartingResponse Response { get; set; }
	}

	/// <summary>Answer to <see cref="UpdateController.UpdateStarting"/>.</summary>
	public enum UpdateStartingResponse
	{
		/// <summary>Go ahead with the update.</summary>
		Continue,
		/// <summary>Do not start the update.</summary>
		CancelUpdate
	}

	/// <summary>How <see cref="UpdateController.ApplyUpdate"/> proceeds.</summary>
	public enum ApplyUpdateOptions
	{
		/// <summary>Start the installer before the program's process exits, once its windows have closed.</summary>
		StartBeforeUpgrade
	}

	/// <summary>How the installer is elevated.</summary>
	public enum UpdateElevationType
	{
		/// <summary>Started without elevation.</summary>
		None,
		/// <summary>Started elevated through User Account Control.</summary>
		UAC
	}

	/// <summary>An update could not be applied.</summary>
	public class UpdateException : Exception
	{
		/// <summary>Creates the exception with a message.</summary>
		public UpdateException(string message) : base(message) { }

		/// <summary>Creates the exception with a message and its cause.</summary>
		public UpdateException(string message, Exception innerException) : base(message, innerException) { }
	}

	/// <summary>The running program could not be shut down for the update.</summary>
	public class InstanceShutdownException : UpdateException
	{
		/// <summary>Creates the exception with a message.</summary>
		public InstanceShutdownException(string message) : base(message) { }
	}
}
