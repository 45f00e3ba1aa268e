using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MailAnalyzer.Smartmail.Exceptions;

namespace MailAnalyzer.Smartmail.ReferenceNumberDetector
{
    /// <summary>
    /// Finds the reference numbers of the own dossiers and the external reference numbers (court
    /// file numbers) in a mail text.
    /// </summary>
    public class ReferenceNumberDetector
    {
        /// <summary>
        /// Used when the caller has no separators, as the back end does for a number without one.
        /// </summary>
        private const char DefaultSeparator = '/';

        /// <summary>
        /// Court file numbers like "1 O 123/20", "VII ZR 45/2019" or "12 StR 3/21".
        /// </summary>
        private static readonly Regex ExternalReferenceNumberRegex =
            new Regex(@"(?<![\p{L}\p{N}])(?:\d{1,3}|[IVX]{1,6})\s*[A-ZÄÖÜ][A-Za-zÄÖÜäöü]{0,3}\s*\d{1,6}/\d{2}(?:\d{2})?(?![\p{L}\p{N}]|/\d)");

        /// <summary>
        /// A reference number is a register number and a year joined by exactly one separator,
        /// e.g. "123/24", optionally led by a notary prefix, e.g. "N123/24". The prefix is returned
        /// in upper case, the form the back end keeps its prefixes in.
        /// </summary>
        public List<string> GetReferenceNumbers(string text, List<string> notaryPrefixes, List<char> separators)
        {
            if (string.IsNullOrWhiteSpace(text)) throw new InvalidSearchTextException();

            var separatorChars = separators == null || separators.Count == 0 ? new List<char> { DefaultSeparator } : separators.Distinct().ToList();
            foreach (var separator in separatorChars)
            {
                if (char.IsLetterOrDigit(separator) || char.IsWhiteSpace(separator))
                    throw new InvalidSeparatorException($"'{separator}' cannot separate the parts of a reference number.");
            }

            var prefixes = notaryPrefixes ?? new List<string>();
            foreach (var prefix in prefixes)
            {
                if (string.IsNullOrWhiteSpace(prefix) || prefix.Any(c => char.IsDigit(c) || char.IsWhiteSpace(c) || separatorChars.Contains(c)))
                    throw new InvalidPrefixException($"'{prefix}' is not a valid notary prefix.");
            }

            var separatorClass = "[" + string.Concat(separatorChars.Select(c => Regex.Escape(c.ToString()).Replace("]", @"\]").Replace("-", @"\-"))) + "]";
            var prefixGroup = prefixes.Count == 0
                ? string.Empty
                : "(?<prefix>" + string.Join("|", prefixes.OrderByDescending(p => p.Length).Select(Regex.Escape)) + ")?";

            // Neither a letter, a digit nor a further "separator + digit" may stand next to the
            // number, so dates like 13.12.2026 or words like A123/24 are not taken.
            var pattern = $@"(?<![\p{{L}}\p{{N}}]|\d{separatorClass}){prefixGroup}(?<number>\d+{separatorClass}\d+)(?![\p{{L}}\p{{N}}]|{separatorClass}\d)";
            var regex = new Regex(pattern, RegexOptions.IgnoreCase);

            var referenceNumbers = new List<string>();
            foreach (Match match in regex.Matches(text))
            {
                var referenceNumber = match.Groups["prefix"].Value.ToUpperInvariant() + match.Groups["number"].Value;
                if (!referenceNumbers.Contains(referenceNumber)) referenceNumbers.Add(referenceNumber);
            }

            return referenceNumbers;
        }

        /// <summary>
        /// External reference numbers are matched by the back end exactly, so they are returned as
        /// written, with runs of white space made single spaces.
        /// </summary>
        public List<string> GetExternalReferenceNumbers(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) throw new InvalidSearchTextException();

            return ExternalReferenceNumberRegex.Matches(text)
                                               .Cast<Match>()
                                               .Select(m => Regex.Replace(m.Value, @"\s+", " "))
                                               .Distinct()
                                               .ToList();
        }
    }
}
