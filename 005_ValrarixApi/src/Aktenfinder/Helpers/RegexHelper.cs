/*
 * Builds regular expressions for finding a reference number or a case name in text. A reference
 * number with exactly one non-digit separator gets a pattern that tolerates leading zeros on both
 * parts; any other number is matched literally. A case name containing "./." matches both parties
 * with any whitespace around the separator; any other name is matched between word boundaries.
 * Both case patterns ignore case.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Valrarix.Aktenfinder.Tools;
using NLog;
using Valrarix.Components.DependencyInjection;

namespace Valrarix.Api.Aktenfinder.Helpers;

public sealed class RegexHelper
{
  public Regex GetRegexPatternForRefNumber(string refNumber)
  {
    try
    {
      var nonDigitCount = refNumber.Count(c => !char.IsDigit(c));
      // The '/' fallback applies only when there is no non-digit; then nonDigitCount is 0 and the
      // literal branch is taken.
      var firstNonDigitChar = refNumber.
                              Where(c => !char.IsDigit(c))
                             .FirstOrDefault('/');
      if (nonDigitCount == 1 && refNumber.Contains(firstNonDigitChar))
      {
        var splittedRefNumber = refNumber.Split(firstNonDigitChar);
        if (splittedRefNumber.Length == 2)
        {
          var escapedDecimalChar = StringHelper.EscapeRegexSpecialChar(firstNonDigitChar);

          // E.g. "012/23" trims to 12 and 23, each preceded by (0*) and joined by the escaped '/',
          // so "12/23" and "0012/023" both match.
          var pattern =
            $@"\b(0*){splittedRefNumber[0].TrimStart('0')}{escapedDecimalChar}(0*){splittedRefNumber[1].TrimStart('0')}\b";
          return new Regex(pattern);
        }
      }

      // Other numbers are matched literally, so special characters in them carry no regex
      // meaning.
      return new Regex(Regex.Escape(refNumber));
    }
    catch (Exception ex)
    {
      DI.Resolve<ILogger>()
        .Error(ex,
               $"Error getting regex pattern for reference number '{refNumber}'.");
      // The number is matched literally here.
      return new Regex(Regex.Escape(refNumber));
    }
  }
  
  public Regex GetRegexPatternForCase(string caseName)
  {
    string pattern;
    if (HasSpecialChars(caseName) && caseName.Contains("./."))
    {
      // E.g. "A ./. B" gives parties "A" and "B", each passed through EscapeRegexSpecialChars
      // before being joined.
      var counterparties = GetCounterpartiesForCase(caseName);

      pattern = StringHelper.EscapeRegexSpecialChars(counterparties[0]) +
                @"(\s*)./.(\s*)" + 
                StringHelper.EscapeRegexSpecialChars(counterparties[1]);
      
      return new Regex(pattern, RegexOptions.IgnoreCase);
    }

    pattern = @"(.*)\b" + StringHelper.EscapeRegexSpecialChars(caseName.Trim()) + @"\b(.*)";
    return new Regex(pattern, RegexOptions.IgnoreCase);
  }
  
  private static bool HasSpecialChars(string input)
  {
    return input.Any(ch => !char.IsLetterOrDigit(ch));
  }
  
  /// <summary>
  /// Splits on "./." and keeps the trimmed first and second pieces.
  /// </summary>
  private static string[] GetCounterpartiesForCase(string caseName)
  {
    var counterparties = new string[2];
    counterparties[0] = caseName.Split("./.")[0].Trim();
    counterparties[1] = caseName.Split("./.")[1].Trim();
    return counterparties;
  }
}
