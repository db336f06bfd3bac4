/*
 * Sends a file as a mail attachment through the system's Simple MAPI, which opens the default mail
 * program's compose window, and makes unique temporary file names for such attachments.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Mail through Simple MAPI.
	/// </summary>
	internal static class MapiUtility
	{
		private const int MAPI_LOGON_UI = 0x00000001;
		private const int MAPI_DIALOG = 0x00000008;
		private const int SUCCESS_SUCCESS = 0;
		private const int MAPI_USER_ABORT = 1;

		/// <summary>
		/// Returns a path in a new folder of its own under the temporary folder, ending in
		/// <paramref name="fileName"/>, so the attachment keeps its name and no file is overwritten.
		/// </summary>
		public static string GetUniqueTempName(string fileName)
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return Path.Combine(folder, Path.GetFileName(fileName));
		}

		/// <summary>
		/// Opens a new mail with the subject and the file attached. Returns <c>false</c> if MAPI
		/// failed; a mail the user cancels counts as sent.
		/// </summary>
		public static bool SendMail(string subject, string attachmentPath)
		{
			MapiFileDesc file = new MapiFileDesc();
			file.position = -1;
			file.path = attachmentPath;
			file.name = Path.GetFileName(attachmentPath);

			IntPtr files = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MapiFileDesc)));
			try
			{
				Marshal.StructureToPtr(file, files, false);
				MapiMessage message = new MapiMessage();
				message.subject = subject;
				message.noteText = string.Empty;
				message.fileCount = 1;
				message.files = files;

				int result;
				try
				{
					result = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
				}
				catch (DllNotFoundException)
				{
					return false;
				}
				catch (EntryPointNotFoundException)
				{
					return false;
				}
				return result == SUCCESS_SUCCESS || result == MAPI_USER_ABORT;
			}
			finally
			{
				Marshal.DestroyStructure(files, typeof(MapiFileDesc));
				Marshal.FreeHGlobal(files);
			}
		}

		[DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
		private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private class MapiMessage
		{
			public int reserved;
			public string subject;
			public string noteText;
			public string messageType;
			public string dateReceived;
			public string conversationID;
			public int flags;
			public IntPtr originator;
			public int recipCount;
			public IntPtr recips;
			public int fileCount;
			public IntPtr files;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private struct MapiFileDesc
		{
			public int reserved;
			public int flags;
			public int position;
			public string path;
			public string name;
			public IntPtr type;
		}
	}
}
