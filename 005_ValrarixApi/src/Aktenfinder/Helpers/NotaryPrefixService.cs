/*
 * Removes a single leading character from reference numbers when it is one of the cached notary
 * prefixes, and reports whether prefix handling applies. The prefixes are read from
 * NotaryPrefixCache on every check.
 */
using System;
using System.Collections.Generic;
using Microsoft.IdentityModel.Tokens;
using NLog;
using Valrarix.Api.Caches;
using Valrarix.Api.Interfaces;
using Valrarix.Components.DependencyInjection;

namespace Valrarix.Api.Aktenfinder.Helpers;

public class NotaryPrefixService
{
  /// <summary>
  /// Only the first character is compared, e.g. with "N" cached, "N123" becomes "123" while "123"
  /// is returned as is. An empty string makes the index throw; the catch logs it and returns the
  /// input.
  /// </summary>
  public string RemoveNotaryPrefixFromRefNumber(string refNumber)
  {
    try
    {
      string refNumberPrefix = refNumber[0].ToString();
      if (NotaryPrefixCache.GetNotaryPrefixes()
                           .Contains(refNumberPrefix))
      {
        return refNumber[1..];
      }

      return refNumber;
    }
    catch (Exception ex)
    {
      DI.Resolve<ILogger>()
        .Error(ex,
               $"Error removing notary prefixes from refNumber '{refNumber}'.");
      return refNumber;
    }
  }

  public List<string> RemoveNotaryPrefixFromRefNumbers(IEnumerable<string> refNumbers)
  {
    var refNumbersWithoutPrefixes = new List<string>();
    try
    {
      foreach (var refNumber in refNumbers)
      {
        // The length check keeps empty strings unchanged. If an error occurs part-way, only the
        // numbers already processed are returned.
        if (refNumber.Length > 0 &&
            NotaryPrefixCache.GetNotaryPrefixes()
                             .Contains(refNumber[0].ToString()))
        {
          refNumbersWithoutPrefixes.Add(refNumber[1..]);
        }
        else
        {
          refNumbersWithoutPrefixes.Add(refNumber);
        }
      }

      return refNumbersWithoutPrefixes;
    }
    catch (Exception ex)
    {
      DI.Resolve<ILogger>()
        .Error(ex,
               "Error removing notary prefixes from refNumbers.");
      return refNumbersWithoutPrefixes;
    }
  }

  /// <summary>
  /// True only when the notary dossier license is present and the prefix cache holds at least one
  /// entry.
  /// </summary>
  public bool SearchNotaryPrefixRefNumbers()
  {
    var useNotaryPrefixCache =
      DI.Resolve<ILicenseInfo>()
        .LicensedWinMacsNotaryDossiers &&
      !NotaryPrefixCache.GetNotaryPrefixes()
                        .IsNullOrEmpty();

    return useNotaryPrefixCache;
  }
}
