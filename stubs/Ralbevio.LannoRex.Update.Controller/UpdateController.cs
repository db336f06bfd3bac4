// Replacement for the maker's update controller library (Ralbevio.LannoRex.Update.Controller):
// reads an update list from a URL, picks the entries newer than the running version, downloads the
// chosen installer to a temporary file, ends the running WPF program and starts the installer. Only
// the members the program calls.
//
// Update list format (XML, at UpdateLocation):
//   <updates>
//     <update version="1.0.1.0" posted="2026-12-01T00:00:00Z" file="setup.cmd" size="123">
//       <summary>plain text notes</summary>
//       <summaryHtml>HTML notes</summaryHtml>
//     </update>
//   </updates>
// "file" is relative to the list's URL; "size" is the file's length in bytes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Xml;

namespace Ralbevio.LannoRex.Update.Controller
{
	/// <summary>
	/// Checks for, downloads and applies updates. Asynchronous operations run on the thread pool and
	/// raise their events on the synchronization context of the caller that started them.
	/// </summary>
	public class UpdateController : IDisposable
	{
		private volatile bool mBusy;
		/// <summary>Number of the running operation; CancelAsync moves it on so the operation stops.</summary>
		private volatile int mOperation;
		private UpdateInformation mCurrentUpdate;
		private bool mApplied;

		/// <summary>Id of the application being updated.</summary>
		public Guid ApplicationId { get; set; }

		/// <summary>Whether <see cref="Version"/> is the version of the program's entry assembly.</summary>
		public bool UseHostAssemblyVersion { get; set; }

		/// <summary>Whether updates may be chained one after another.</summary>
		public bool EnableAutoChaining { get; set; }

		/// <summary>URL of the update list (http:, https: or file:).</summary>
		public string UpdateLocation { get; set; }

		/// <summary>User name for the update location; no credentials are sent when empty.</summary>
		public string UpdateLocationUserName { get; set; }

		/// <summary>Password for the update location.</summary>
		public string UpdateLocationPassword { get; set; }

		/// <summary>Domain for the update location.</summary>
		public string UpdateLocationDomain { get; set; }

		/// <summary>RSA public key (key XML) of the update publisher.</summary>
		public string PublicKeyToken { get; set; }

		/// <summary>How the installer is elevated when it is started.</summary>
		public UpdateElevationType ElevationType { get; set; }

		/// <summary>Whether the system's proxy is used instead of the proxy settings below.</summary>
		public bool AutoDetectProxy { get; set; }

		/// <summary>Proxy address; a relative or missing address means no proxy.</summary>
		public Uri ProxyAddress { get; set; }

		/// <summary>Whether local addresses bypass the proxy.</summary>
		public bool BypassProxyOnLocal { get; set; }

		/// <summary>Whether the proxy gets the user's default credentials.</summary>
		public bool ProxyUseDefaultCredentials { get; set; }

		/// <summary>Proxy user name.</summary>
		public string ProxyUserName { get; set; }

		/// <summary>Proxy password.</summary>
		public string ProxyPassword { get; set; }

		/// <summary>Proxy domain.</summary>
		public string ProxyDomain { get; set; }

		/// <summary>Whether a check or a download is running.</summary>
		public bool IsBusy
		{
			get { return mBusy; }
		}

		/// <summary>The update chosen by the last check, or null.</summary>
		public UpdateInformation CurrentUpdate
		{
			get { return mCurrentUpdate; }
		}

		/// <summary>Temporary file holding the downloaded installer, or null.</summary>
		internal string DownloadedFile { get; private set; }

		/// <summary>The running version that updates are compared against.</summary>
		public Version Version
		{
			get
			{
				Assembly host = UseHostAssemblyVersion ? Assembly.GetEntryAssembly() : null;
				return (host ?? typeof(UpdateController).Assembly).GetName().Version;
			}
		}

		/// <summary>Raised when a check ends; Result tells whether an update was chosen.</summary>
		public event CheckForUpdateCompletedEventHandler CheckForUpdateCompleted;

		/// <summary>Raised as the download of the chosen update proceeds.</summary>
		public event DownloadUpdateProgressChangedEventHandler DownloadUpdateProgressChanged;

		/// <summary>Raised when the download ends, is cancelled or fails.</summary>
		public event AsyncCompletedEventHandler DownloadUpdateCompleted;

		/// <summary>Raised before the installer is started; the response can cancel the update.</summary>
		public event UpdateStartingEventHandler UpdateStarting;

		/// <summary>Raised when a check finds newer updates; the handler may change the selection.</summary>
		public event UpdateFoundEventHandler UpdateFound;

		/// <summary>
		/// Reads the update list at <see cref="UpdateLocation"/> in the background and keeps the entries
		/// newer than <see cref="Version"/>, newest first.
		/// </summary>
		public void CheckForUpdateAsync()
		{
			AsyncOperation operation = startOperation();
			int id = mOperation;
			ThreadPool.QueueUserWorkItem(delegate
			{
				List<UpdateInformation> updates = null;
				Exception error = null;
				try
				{
					updates = readUpdates();
				}
				catch (Exception ex)
				{
					error = ex;
				}
				operation.PostOperationCompleted(delegate { finishCheck(id, updates, error); }, null);
			});
		}

		/// <summary>
		/// Downloads the file of <see cref="CurrentUpdate"/> to a temporary file in the background.
		/// </summary>
		public void DownloadUpdateAsync()
		{
			UpdateInformation update = mCurrentUpdate;
			if (update == null)
				throw new InvalidOperationException("No update has been chosen to download.");
			AsyncOperation operation = startOperation();
			int id = mOperation;
			ThreadPool.QueueUserWorkItem(delegate
			{
				string file = null;
				Exception error = null;
				try
				{
					file = download(id, update, operation);
				}
				catch (Exception ex)
				{
					error = ex;
				}
				operation.PostOperationCompleted(delegate { finishDownload(id, file, error); }, null);
			});
		}

		/// <summary>
		/// Stops the running check (which then raises no events) or download (which completes as
		/// cancelled).
		/// </summary>
		public void CancelAsync()
		{
			if (mBusy)
			{
				mOperation++;
				mBusy = false;
			}
		}

		/// <summary>
		/// Ends the running program, after <see cref="UpdateStarting"/> lets it, and then starts the
		/// downloaded installer: the program's windows are closed, newest first so that a modal dialog
		/// closes before its owner, and once the installer is started the application shuts down. With
		/// <see cref="ApplyUpdateOptions.StartBeforeUpgrade"/> the installer is started before the
		/// program's process exits. Throws <see cref="InstanceShutdownException"/>, and starts nothing,
		/// when another copy of the program runs or a window of this one refuses to close.
		/// </summary>
		public void ApplyUpdate(ApplyUpdateOptions options)
		{
			if (DownloadedFile == null)
				throw new UpdateException("No update has been downloaded.");

			Process current = Process.GetCurrentProcess();
			if (Process.GetProcessesByName(current.ProcessName).Length > 1)
				throw new InstanceShutdownException("Another copy of the program is running.");
			Application program = Application.Current;
			if (program == null)
				throw new InstanceShutdownException("The running program has no application to shut down.");

			UpdateStartingEventArgs args = new UpdateStartingEventArgs();
			if (UpdateStarting != null)
				UpdateStarting(this, args);
			if (args.Response == UpdateStartingResponse.CancelUpdate)
				return;

			// Closing the main window disposes this controller, which then keeps the download.
			mApplied = true;
			for (WindowCollection open = program.Windows; open.Count > 0; open = program.Windows)
			{
				open[open.Count - 1].Close();
				if (program.Windows.Count == open.Count)
				{
					mApplied = false;
					throw new InstanceShutdownException("A window of the running program did not close.");
				}
			}

			ProcessStartInfo start = new ProcessStartInfo(DownloadedFile) { UseShellExecute = true };
			if (ElevationType == UpdateElevationType.UAC)
				start.Verb = "runas";
			try
			{
				Process.Start(start);
			}
			catch (Win32Exception ex)
			{
				throw new UpdateException("The update installer could not be started.", ex);
			}
			finally
			{
				program.Shutdown();
			}
		}

		/// <summary>
		/// Stops any running operation and deletes a downloaded update that was not applied.
		/// </summary>
		public void Dispose()
		{
			CancelAsync();
			if (DownloadedFile != null && !mApplied)
			{
				Directory.Delete(Path.GetDirectoryName(DownloadedFile), true);
				DownloadedFile = null;
			}
		}

		private AsyncOperation startOperation()
		{
			if (mBusy)
				throw new InvalidOperationException("A check or download is already running.");
			mBusy = true;
			mOperation++;
			return AsyncOperationManager.CreateOperation(null);
		}

		private List<UpdateInformation> readUpdates()
		{
			Uri listUri = new Uri(UpdateLocation);
			XmlDocument list = new XmlDocument();
			using (WebResponse response = createRequest(listUri).GetResponse())
			using (Stream stream = response.GetResponseStream())
			{
				list.Load(stream);
			}

			Version running = Version;
			List<UpdateInformation> updates = new List<UpdateInformation>();
			foreach (XmlElement entry in list.SelectNodes("/updates/update"))
			{
				UpdateInformation update = new UpdateInformation(
					new Version(entry.GetAttribute("version")),
					DateTime.Parse(entry.GetAttribute("posted"), CultureInfo.InvariantCulture,
						DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
					long.Parse(entry.GetAttribute("size"), CultureInfo.InvariantCulture),
					entry.SelectSingleNode("summary")?.InnerText,
					entry.SelectSingleNode("summaryHtml")?.InnerText,
					new Uri(listUri, entry.GetAttribute("file")));
				if (update.Version > running)
					updates.Add(update);
			}
			updates.Sort((a, b) => b.Version.CompareTo(a.Version));
			return updates;
		}

		private void finishCheck(int id, List<UpdateInformation> updates, Exception error)
		{
			if (id != mOperation)
				return;
			mBusy = false;

			UpdateInformation chosen = null;
			if (error == null && updates.Count > 0)
			{
				UpdateFoundEventArgs args = new UpdateFoundEventArgs(updates, updates[0]);
				if (UpdateFound != null)
					UpdateFound(this, args);
				chosen = args.SelectedUpdate;
			}
			mCurrentUpdate = chosen;
			if (CheckForUpdateCompleted != null)
				CheckForUpdateCompleted(this, new CheckForUpdateCompletedEventArgs(chosen != null, error, false, null));
		}

		private string download(int id, UpdateInformation update, AsyncOperation operation)
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			string file = Path.Combine(folder, Path.GetFileName(update.FileUri.LocalPath));
			Directory.CreateDirectory(folder);
			bool complete = false;
			try
			{
				using (WebResponse response = createRequest(update.FileUri).GetResponse())
				using (Stream source = response.GetResponseStream())
				using (FileStream target = File.Create(file))
				{
					long total = response.ContentLength > 0 ? response.ContentLength : update.FileSize;
					byte[] buffer = new byte[81920];
					long done = 0;
					int read;
					while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
					{
						if (id != mOperation)
							break;
						target.Write(buffer, 0, read);
						done += read;
						DownloadUpdateProgressChangedEventArgs args = new DownloadUpdateProgressChangedEventArgs(
							done, total > 0 ? (int)Math.Min(100, done * 100 / total) : 0);
						operation.Post(delegate { DownloadUpdateProgressChanged?.Invoke(this, args); }, null);
					}
				}
				complete = id == mOperation;
			}
			finally
			{
				if (!complete)
					Directory.Delete(folder, true);
			}
			return complete ? file : null;
		}

		private void finishDownload(int id, string file, Exception error)
		{
			bool cancelled = id != mOperation;
			if (cancelled)
			{
				if (file != null)
					Directory.Delete(Path.GetDirectoryName(file), true);
			}
			else
			{
				mBusy = false;
				if (DownloadedFile != null && !mApplied)
					Directory.Delete(Path.GetDirectoryName(DownloadedFile), true);
				DownloadedFile = file;
				mApplied = false;
			}
			if (DownloadUpdateCompleted != null)
				DownloadUpdateCompleted(this, new AsyncCompletedEventArgs(cancelled ? null : error, cancelled, null));
		}

		private WebRequest createRequest(Uri uri)
		{
			WebRequest request = WebRequest.Create(uri);
			if (!string.IsNullOrEmpty(UpdateLocationUserName))
				request.Credentials = new NetworkCredential(UpdateLocationUserName, UpdateLocationPassword, UpdateLocationDomain);
			if (!AutoDetectProxy)
			{
				WebProxy proxy = new WebProxy(ProxyAddress != null && ProxyAddress.IsAbsoluteUri ? ProxyAddress : null, BypassProxyOnLocal);
				proxy.UseDefaultCredentials = ProxyUseDefaultCredentials;
				if (!ProxyUseDefaultCredentials)
					proxy.Credentials = new NetworkCredential(ProxyUserName, ProxyPassword, ProxyDomain);
				request.Proxy = proxy;
			}
			return request;
		}
	}
}
