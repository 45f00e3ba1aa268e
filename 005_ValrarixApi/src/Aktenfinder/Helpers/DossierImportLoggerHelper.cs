/*
 * Builds the log message for a failed mail import. It names the mail id, each dossier id in single
 * quotes joined by ", ", and the target system. The target is either fixed by ImportToScanMacs or
 * derived from the dossier types present.
 */
using System.Linq;
using Valrarix.DataTransfer.Models.DTOs;

namespace Valrarix.Api.Aktenfinder.Helpers;

public class DossierImportLoggerHelper
{
  public static string GetMessageForFailedImport(AssignDto assignDto)
  {
    string message;
    // With ImportToScanMacs set, an empty dossier list drops the "to dossier(s)" part from the
    // message.
    if (assignDto.ImportToScanMacs)
    {
      if (!assignDto.Dossiers.Any())
      {
        message = "Failed to import mail '" + assignDto.Email.Id + "' to ScanMACS.";
      }
      else
      {
        message = $"Failed to import mail '{assignDto.Email.Id}' to dossier(s) {string.Join(", ", assignDto.Dossiers.Select(x => "'" + x.Id.ToString() + "'"))} to ScanMACS.";
      }
    }
    else
    {
      var resultString = string.Empty;
      if (assignDto.Dossiers.Any(x => x.Type is DataTransfer.Enums.DossierType.WinMACSLawDossier or DataTransfer.Enums.DossierType.WinMACSNotaryDossier))
      {
        resultString += "WinMACS";
      }

      // Both kinds present give a slash-joined target, e.g. a notary dossier plus an
      // InsoMACSDossier give "WinMACS/InsoMACS".
      if (assignDto.Dossiers.Any(x => x.Type is DataTransfer.Enums.DossierType.InsoMACSDossier))
      {
        if (string.IsNullOrEmpty(resultString))
        {
          resultString += "InsoMACS";
        }
        else
        {
          resultString += "/InsoMACS";
        }
      }

      message = $"Failed to import '{assignDto.Email.Id}' to dossier(s) {string.Join(", ", assignDto.Dossiers.Select(x => "'" + x.Id.ToString() + "'"))} to {resultString}.";
    }

    return message;
  }
}
