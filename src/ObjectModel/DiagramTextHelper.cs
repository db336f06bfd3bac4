/*
 * Parses two kinds of label markup. A leading image name in parentheses is resolved against
 * ImageLibrary and stripped from the text, and line breaks are split into (start, length) pieces.
 * GetMultitextPart, CountMultitextParts and the public SplitMultitext all drive the private
 * callback splitter, so they agree on what counts as a line.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
    /// <summary>
    /// Provides static members associated with the smart text formatting on a diagram.
    /// </summary>
    public static class DiagramTextHelper
    {

        #region Const/Readonly

        // Format codes
        private const char ImagePrefix = '(';
        private const char ImageSuffix = ')';


        #endregion

        #region Format Keys

        ///<summary>
        /// Gets the image to display for any prefix image placeholders in this text
        /// and then fills-in the first few characters with the (eg) "(ImageName)" format keywords representing the image placeholder.
        ///</summary>
        public static ImageSource GetPrefixImage(ref string text)
        {
            // For example, "(Save)Click" gives the name "Save"; if an image's library name equals
            // it ignoring case, text becomes "Click" and that image is returned. Null or empty
            // text, a missing ')' or no match leave text unchanged and return null.
            if (text != null && text.Length > 0 && text[0] == ImagePrefix)
            {
                int pos = text.IndexOf(ImageSuffix);
                // Because text[0] is '(', IndexOf can never return 0, so this test only rules out
                // a missing ')'. "()x" gives an empty name.
                if (pos > 0)
                {
                    var name = text.Substring(1, pos - 1);
                    foreach (var image in ImageLibrary.Images)
                        if (string.Compare(name, ImageLibrary.GetLibraryName(image), true) == 0)
                        {
                            text = text.Substring(pos + 1);
                            return image;
                        }

                }
            }
            return null;
        }


        #endregion

#region Multitext

        #region Multitext


        ///<summary>
        /// Gets a smart combination of a text string
        /// that promotes the use of multiple lines in a single diagram text object.
        ///</summary>
        public static string GetMultitextPart(string text,int index)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
        // part stays null when index is negative or not below the part count, so an out-of-range
        // index returns null, not an empty string.
        string part=null;
        int count = 0;
            SplitMultitext(text,(start,length)=>
                {
                    if (count == index)
                        part = text.Substring(start, length);
                    count++;
                });

            return part;
        }


        ///<summary>
        /// Gets the quantity of lines in the given text string (where the lines are represented
        /// by newline characters.
        ///</summary>
        public static int CountMultitextParts(string text)
        {
            // The result is always at least 1: empty text counts as one line, and any non-empty
            // text makes the splitter report at least one piece.
            if (string.IsNullOrEmpty(text))
                return 1;
            int count = 0;
            SplitMultitext(text, (start, length) => count++);
            return count;
        }

        /// <summary>
        /// Reports each line as (start, length). "a\nb" gives (0,1),(2,1) and "a\r\nb" gives
        /// (0,1),(3,1), so CR LF counts as a single break.
        /// </summary>
        private static void SplitMultitext(string text, Action<int, int> splitCallback)
        {
            const char cr = '\r';
            const char lf = '\n';
            char chrprev = '\0';

            var start = 0;
            for (int pos = 0; pos < text.Length; pos++)
            {
                var chr = text[pos];
                var fim = -1;
                bool isEnd = false;

                if (chr == lf)
                {
                    isEnd = true;
                    // After a CR, start has already moved to this position, so the LF is swallowed
                    // rather than ending a second, empty line.
                    if (chrprev == cr)
                    {
                        fim = pos - 2;
                        if (start == pos)
                        {
                            start = pos + 1;
                            isEnd = false;
                        }
                    }
                    else
                    {
                        fim = pos - 1;
                    }
                }
                else
                    if (chr == cr)
                    {
                        fim = pos - 1;
                        isEnd = true;
                    }
                if (isEnd)
                {
                    if (fim > -1)
                    {
                        if (fim >= start)
                            splitCallback(start, fim - start + 1);
                    }
                    else
                    {
                        // fim is -1 only for a break at position 0, so a leading break yields one
                        // empty piece. Later empty lines fail the fim >= start test and are
                        // skipped, so "a\n\nb" gives two pieces.
                        splitCallback(0, 0);
                    }
                    start = pos + 1;
                }
                chrprev = chr;
            }
            // Emits the text after the last break. A trailing break adds nothing, so "a\n" gives
            // one piece.
            if (text.Length > start)
            {
                splitCallback(start, text.Length - start);
            }
        }

        /// <summary>
        /// Returns an enumerable string sequence that represents each smart line of the text.
        /// </summary>
        public static IEnumerable<string> SplitMultitext(string text)
        {
            if (string.IsNullOrEmpty(text))
                yield return string.Empty;
            else
            {


                // The iterator body, including the empty check, runs only when enumeration starts,
                // and the whole list is filled on the first MoveNext.
                List<string> list = new List<string>();

                SplitMultitext(text, (start, length) => list.Add(text.Substring(start, length)));
                foreach (var str in list)
                    yield return str;
            }
        }

        #endregion

        #endregion

    }
}
