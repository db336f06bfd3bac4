// Stand-in for the Infralution licensing library's EvaluationMonitor: it records the first use date
// of an evaluation in a file under the user's local application data and reads it back later.
using System;
using System.Globalization;
using System.IO;

namespace Infralution.Licensing
{
	/// <summary>
	/// Tracks when the evaluation with a given id was first used on this machine.
	/// </summary>
	public class EvaluationMonitor
	{
		private DateTime mFirstUseDate;
		private bool mInvalid;

		/// <summary>
		/// Reads the first use date recorded for <paramref name="evaluationId"/>, recording now (UTC)
		/// when there is no record yet.
		/// </summary>
		public EvaluationMonitor(string evaluationId)
		{
			string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				"Evaluation", evaluationId + ".txt");
			try
			{
				if (!File.Exists(file))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(file));
					File.WriteAllText(file, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
				}
				mFirstUseDate = DateTime.Parse(File.ReadAllText(file).Trim(), CultureInfo.InvariantCulture,
					DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
				mInvalid = mFirstUseDate > DateTime.UtcNow;
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is FormatException)
			{
				mInvalid = true;
			}
		}

		/// <summary>UTC date the evaluation was first used.</summary>
		public DateTime FirstUseDate
		{
			get { return mFirstUseDate; }
		}

		/// <summary>True when the record can't be read or lies in the future.</summary>
		public bool Invalid
		{
			get { return mInvalid; }
		}
	}
}
