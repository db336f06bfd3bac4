// Stand-in for the FogBugz BugReport crash reporter client: it collects a crash report and sends it
// to the bug tracker's submit URL as an HTTP form post. Only the members the program calls.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Text;

namespace FogBugz
{
	/// <summary>
	/// A crash report for the bug tracker, sent by <see cref="Submit"/>.
	/// </summary>
	public class BugReport
	{
		private readonly string mUrl;
		private readonly string mUserName;

		/// <summary>
		/// Creates a report that <see cref="Submit"/> posts to <paramref name="url"/> as <paramref name="userName"/>.
		/// </summary>
		public BugReport(string url, string userName)
		{
			mUrl = url;
			mUserName = userName;
		}

		/// <summary>Project the report is filed under.</summary>
		public string Project { get; set; }

		/// <summary>Area of the project the report is filed under.</summary>
		public string Area { get; set; }

		/// <summary>Title of the report.</summary>
		public string Description { get; set; }

		/// <summary>Body of the report: exception, assembly list and user comments.</summary>
		public string ExtraInformation { get; set; }

		/// <summary>
		/// Adds the exception's type, message and stack trace to the report, preceded by the program's
		/// version (Major, Minor, Build, Revision formatted with <paramref name="versionFormat"/>) when
		/// <paramref name="includeVersion"/> is set.
		/// </summary>
		public void SetException(Exception ex, bool includeVersion, string versionFormat)
		{
			StringBuilder text = new StringBuilder(ExtraInformation);
			if (includeVersion)
			{
				Version version = (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Version;
				text.AppendLine("Version: " + string.Format(CultureInfo.InvariantCulture, versionFormat,
					version.Major, version.Minor, version.Build, version.Revision));
			}
			text.AppendLine(ex.ToString());
			ExtraInformation = text.ToString();
		}

		/// <summary>
		/// Adds the name and version of every assembly loaded in the program to the report.
		/// </summary>
		public void AppendAssemblyList()
		{
			StringBuilder text = new StringBuilder(ExtraInformation);
			text.AppendLine().AppendLine("Loaded assemblies:");
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				AssemblyName name = assembly.GetName();
				text.AppendLine(name.Name + " " + name.Version);
			}
			ExtraInformation = text.ToString();
		}

		/// <summary>
		/// Sends the report to the URL given to the constructor as an HTTP form post. A send that
		/// fails (no answer, or an error status from the bug tracker) does not throw: it returns false.
		/// </summary>
		public bool Submit()
		{
			NameValueCollection form = new NameValueCollection();
			form["ScoutUserName"] = mUserName;
			form["ScoutProject"] = Project;
			form["ScoutArea"] = Area;
			form["Description"] = Description;
			form["Extra"] = ExtraInformation;
			using (WebClient client = new WebClient())
			{
				try
				{
					client.UploadValues(mUrl, "POST", form);
					return true;
				}
				catch (WebException)
				{
					return false;
				}
			}
		}
	}
}
