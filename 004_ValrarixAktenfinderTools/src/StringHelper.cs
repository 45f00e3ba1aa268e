/*
 * String utilities for file names, rename terms, semicolon-separated lists and regular
 * expressions. TrimFilePathToLength builds on TrimStringToLength and is used by FileHelper to cap
 * save paths. There are two forbidden-character sets: one for cleaning names and one for checking
 * rename terms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Valrarix.Aktenfinder.Tools
{
    public static class StringHelper
    {
        private const char ReplacementCharForForbiddenChar = '_';
        private const string CutOffString = "...";
        /// <summary>
        /// Includes the space and the hyphen, so RemoveForbiddenChars turns 'a b-c' into 'a_b_c'.
        /// </summary>
        private static readonly char[] ForbiddenChars = { ':', '/', '\\', ',', '-', '*', '?', '"', '|', '<', '>', ' ' };
        /// <summary>
        /// Differs from ForbiddenChars: the space is allowed, and ';', the separator used by the
        /// CSV helpers, is not.
        /// </summary>
        private static readonly char[] ForbiddenCharsRenameTerm = { ':', '/', '\\', ',', '-', '*', '?', '"', '|', '<', '>', ';' };
        /// <summary>
        /// The characters that the two regex-escaping methods prefix with a backslash.
        /// </summary>
        private static readonly List<char> SpecialCharsRegex = new List<char>{'.', '^', '$', '*', '+', '-', '?', '(', ')', '[', ']', '{', '}', '\\', '|'};

        public static string RemoveForbiddenChars(this string text)
        {
            // Null, empty and whitespace-only text is returned unchanged.
            return string.IsNullOrWhiteSpace(text)
                ? text
                : ForbiddenChars.Aggregate(text, (current, c) => current.Replace(c, ReplacementCharForForbiddenChar));
        }

        public static string TrimStringToLength(this string text, int length, bool addCutOff = false)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return text;
            }

            // Outer whitespace is removed first and does not count towards the length.
            text = text.Trim();

            if (addCutOff)
            {
                if (CutOffString.ToCharArray().Any(c => ForbiddenChars.Contains(c)))
                {
                    throw new Exception("cutOffString contained forbidden chars.");
                }

                // The ellipsis counts towards the length: length 10 on 'abcdefghijkl' gives
                // 'abcdefg...'.
                return text.Length <= length ? text : text.Substring(0, length - CutOffString.Length) + CutOffString;
            }

            return text.Length <= length ? text : text.Substring(0, length);
        }

        public static string TrimFilePathToLength(string filePath, int length)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return filePath;
            }

            try
            {
                var extension = Path.GetExtension(filePath);
                var filename = Path.GetFileNameWithoutExtension(filePath);
                int lastIndex;
                // Either separator is accepted, but not as the first character. A path whose last
                // separator is at position 0, or that has none, is rejected.
                if (filePath.LastIndexOf('/') > 0)
                {
                    lastIndex = filePath.LastIndexOf('/');
                }
                else if (filePath.LastIndexOf('\\') > 0)
                {
                    lastIndex = filePath.LastIndexOf('\\');
                }
                else
                {
                    throw new InvalidOperationException("Invalid filepath: '" + filePath + "'");
                }
                var dir = filePath.Substring(0, lastIndex);
                var trimme = Path.Combine(dir, filename);
                // The folder, a separator, one name character and the extension must all fit. With
                // length 240 and '.pdf', the folder may have at most 234 characters.
                if ((dir + "\\1" + extension).Length > length)
                {
                    throw new InvalidOperationException("Path too long.");
                }
                // Only the combined folder-and-name part is cut, to the length minus the
                // extension, so the extension always stays whole. The check above leaves room for
                // at least one name character.
                return TrimStringToLength(trimme, length - extension.Length) + extension;
            }
            catch
            {
                // Every failure, including 'Path too long.', surfaces as this single
                // InvalidOperationException naming the path, without the inner exception.
                throw new InvalidOperationException("Error while trimming filepath: '" + filePath + "'");
            }
        }

        public static string ReplaceEscapeCharsWithWhiteSpace(this string text)
        {
            // Tab, CR and LF each become one space, so a CRLF line break becomes two spaces.
            return text.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }

        public static List<string> GetCsvValues(string value)
        {
            // Null or empty gives an empty list. Values are trimmed but empty entries are kept, so
            // 'a;;b' gives 'a', '' and 'b'.
            return string.IsNullOrEmpty(value) ? new List<string>() : value.Split(';').Select(s => s.Trim()).ToList();
        }

        public static string AddCsvValue(string value, string toAdd)
        {
            // Existing values are compared after trimming, case included. Adding 'b' to 'a; b'
            // returns 'a; b', and adding 'c' gives 'a; b; c'.
            if (!GetCsvValues(value).Contains(toAdd))
            {
                value = string.IsNullOrEmpty(value) ? toAdd : value + "; " + toAdd;
                return value;
            }
            return value.Trim();
        }

        public static string RemoveCsvValue(string value, string toRemove)
        {
            var values = GetCsvValues(value);
            // Only the first matching entry is removed, and the rest are rejoined with '; ', so
            // removing 'b' from 'a;b ;c' gives 'a; c'.
            values.Remove(toRemove);
            return string.Join("; ", values);
        }

        public static bool ContainsForbiddenChars(string value)
        {
            return value.ToCharArray().Any(c => ForbiddenCharsRenameTerm.Contains(c));
        }

        public static string EscapeRegexSpecialChar(char input)
        {
            var specialChar = input.ToString();

            // The list has no duplicates, so the loop runs at most once and prefixes at most one
            // backslash.
            foreach (var specialCharRegexCharacter in SpecialCharsRegex.Where(c => c == input))
            {
                specialChar = $@"\{specialCharRegexCharacter}";
            }

            return specialChar;
        }

        public static string EscapeRegexSpecialChars(string input)
        {
            var convertedString = string.Empty;

            foreach (var c in input)
            {
                if (SpecialCharsRegex.Contains(c))
                {
                    // 'a.b' becomes 'a\.b'. Every other character is copied as it is.
                    convertedString += $@"\{c}";
                }
                else
                {
                    convertedString += c.ToString();
                }
            }

            return convertedString;
        }

        public static string RemoveDoubleAndSingleQuotes(string input)
        {
            return input.Replace("\"", "").Replace("'", "");
        }
    }
}
