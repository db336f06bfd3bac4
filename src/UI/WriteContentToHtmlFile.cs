/*
 * Writes a string to a new .htm file in the temporary folder and returns its full path so the
 * content can be opened as a file.
 */
using System;
using System.Globalization;
using System.IO;

namespace Ralbevio.LannoRex.Sketch.UI
{
    /// <summary>
    /// Represents a mechanism to create disk files containing HTML.
    /// </summary>
    internal class WriteContentToHtmlFile
    {
        /// <summary>
        /// The private constructor blocks instances; only the static Write is used.
        /// </summary>
        private WriteContentToHtmlFile()
        {
        }

        /// <summary>
        /// Writes HTML content to a disk file.
        /// </summary>
        /// <param name="content">The content to write.</param>
        /// <returns>The fully qualified name of the file containing the content, or <see cref="String.Empty"/> if the <paramref name="content"/> is <see langword="null"/> or an empty string ("").</returns>
        public static string Write(string content)
        {
            if (String.IsNullOrEmpty(content))
            {
                return String.Empty;
            }

            // GetTempFileName returns a full path, so Path.Combine keeps it unchanged and a name
            // like tmpA1.tmp becomes tmpA1.tmp.htm.
            string tempFile = Path.GetTempFileName();
            string targetFile = Path.Combine(Path.GetTempPath(), String.Format(CultureInfo.InvariantCulture, "{0}.htm", tempFile));
            File.WriteAllText(targetFile, content);
            File.Delete(tempFile);

            return targetFile;
        }
    }
}
