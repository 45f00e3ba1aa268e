/*
 * Finds a file path that does not exist yet by adding a counter such as '_1' before the extension.
 * NextAvailableFilename returns a free path unchanged and otherwise passes it to GetNextFilename,
 * which tries increasing numbers.
 */
using System;
using System.IO;

namespace Valrarix.Aktenfinder.Tools
{
    public class FileNameHelper
    {
        /// <summary>
        /// Serialises name lookups with each other. It does not reserve the name, so a file can
        /// still appear before the caller writes it.
        /// </summary>
        private static readonly object SyncLock = new object();

        private const string CountPattern = "_{0}";

        public static string NextAvailableFilename(string path)
        {
            lock (SyncLock)
            {
                if (string.IsNullOrEmpty(path))
                {
                    throw new ArgumentNullException("path");
                }

                // Short-cut if already available
                if (!File.Exists(path))
                {
                    return path;
                }

                //// If path has extension then insert the number pattern just before the extension and return next filename
                //// Otherwise just append the pattern to the path and return next filename

                return GetNextFilename(path, Path.HasExtension(path));
            }
        }

        private static string GetNextFilename(string path, bool hasExtension)
        {
            // The counter goes in front of the last occurrence of the extension, or at the end
            // when there is none. 'C:\a\doc.pdf' becomes the pattern 'C:\a\doc_{0}.pdf'.
            var index = hasExtension ? path.LastIndexOf(Path.GetExtension(path), StringComparison.CurrentCulture) : path.Length;
            // Braces already in the path are doubled so that string.Format keeps them as literal
            // text and fills in only the counter.
            var pattern = path.Substring(0, index).Replace("{", "{{").Replace("}", "}}") + CountPattern + path.Substring(index).Replace("{", "{{").Replace("}", "}}");
            var tmp = string.Format(pattern, 1);

            if (tmp == pattern)
            {
                throw new ArgumentException("The pattern must include an index place-holder", "pattern");
            }

            if (!File.Exists(tmp))
            {
                return tmp;
            }

            var i = 1;
            
            // With doc.pdf and doc_1.pdf taken, the loop stops at i = 2 and returns doc_2.pdf.
            while (File.Exists(string.Format(pattern, i)))
            {
                i++;
            }

            return string.Format(pattern, i);
        }
    }
}
