/*
 * Tests the detector's two searches on fixed texts, whose exact expected lists show which
 * candidates are kept and which are skipped, and checks the exceptions for blank text and for bad
 * separators and prefixes.
 */
using System;
using System.Collections.Generic;
using MailAnalyzer.Smartmail.ReferenceNumberDetector;
using Xunit;

namespace MailAnalyzer.Smartmail.Tests
{
    public class ReferenceNumberDetectorTests
    {
        private readonly ReferenceNumberDetector.ReferenceNumberDetector _detector = new();

        [Fact]
        public void FindsReferenceNumbersWithEachSeparatorAndNotaryPrefix()
        {
            // The expected list drops the date 13.12.2026, the phone number and X12/24, since X is
            // no given prefix, and returns n7-25 with its prefix upper-cased.
            var text = "Ihr Zeichen 123/24, unser Az. 45.23 und n7-25; Termin am 13.12.2026, Tel. 089/123-456-7, X12/24.";

            var result = _detector.GetReferenceNumbers(text, new List<string> { "N" }, new List<char> { '/', '.', '-' });

            Assert.Equal(new[] { "123/24", "45.23", "N7-25" }, result);
        }

        [Fact]
        public void WithoutSeparatorsTakesTheSlashAndWithoutPrefixesNoPrefix()
        {
            // With null lists only the slash separates and no prefix is allowed, so N12/24 is not
            // found at all, nor is 3.24.
            var result = _detector.GetReferenceNumbers("Akte N12/24 und 3.24", null, null);

            Assert.Empty(result);
            Assert.Equal(new[] { "12/24" }, _detector.GetReferenceNumbers("Akte 12/24 und 3.24", null, null));
        }

        [Fact]
        public void FindsExternalReferenceNumbers()
        {
            // The court references keep their register part, the double space before 45/2019 comes
            // back as one, and the plain 12/24 is not taken.
            var result = _detector.GetExternalReferenceNumbers("LG München I, Az. 1 O 123/20; BGH VII ZR  45/2019; unser Zeichen 12/24");

            Assert.Equal(new[] { "1 O 123/20", "VII ZR 45/2019" }, result);
        }

        [Fact]
        public void ThrowsForEmptyText()
        {
            var text = "  ";
            Assert.Equal("InvalidSearchTextException", Assert.ThrowsAny<Exception>(() => _detector.GetReferenceNumbers(text, null, null)).GetType().Name);
            Assert.Equal("InvalidSearchTextException", Assert.ThrowsAny<Exception>(() => _detector.GetExternalReferenceNumbers(text)).GetType().Name);
        }

        [Fact]
        public void ThrowsForInvalidSeparatorAndPrefix()
        {
            // A digit is refused as a separator and a whitespace-only prefix is refused too.
            Assert.Equal("InvalidSeparatorException", Assert.ThrowsAny<Exception>(() => _detector.GetReferenceNumbers("12/24", null, new List<char> { '1' })).GetType().Name);
            Assert.Equal("InvalidPrefixException", Assert.ThrowsAny<Exception>(() => _detector.GetReferenceNumbers("12/24", new List<string> { " " }, null)).GetType().Name);
        }
    }
}
