/*
 * Formats one log entry for each search, proposal, DTO-creation or import event and writes it
 * through the logger resolved from DI. Result counts are read only when the response status is OK;
 * for other statuses the text carries the status or the error message instead. Import messages
 * name the target system, which GetTransferApp picks from the AssignDto flag.
 */
using NLog;
using Valrarix.Aktenfinder.Models;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Models.DTOs;
using System.Linq;

namespace Valrarix.Aktenfinder.Util
{
	public static class LoggingService
	{
		public static void LogPropose(ProposeDto proposeDto, DossierResponse response)
		{
			string message;
			if (response.Status == System.Net.HttpStatusCode.OK)
			{
				// Result is only dereferenced on OK; a failed response is described by its status
				// alone.
				message = $"Automatic search for mail '{proposeDto.MailId}' returned {response.Result.Count} results.";
			}
			else
			{
				message = $"Automatic search for mail '{proposeDto.MailId}' failed: {response.Status}";
			}

			DI.Resolve<ILogger>().Log(LogLevel.Info, message);
		}

		public static void LogSearch(string searchQuery, DossierResponse response)
		{
			string message;
			if (response.Status == System.Net.HttpStatusCode.OK)
			{
				message = $"Manual search for '{searchQuery}' returned {response.Result.Count} results.";
			}
			else
			{
				message = $"Manual search for '{searchQuery}' failed: {response.Status}";
			}

			DI.Resolve<ILogger>().Log(LogLevel.Info, message);
		}

		public static void LogImportDtoCreationStarted(Email mail)
		{
			// Both DTO-creation messages carry only the mail id, so start and finish entries pair
			// up by that id in the log.
			string message = "Started DTO creation for mail '" + mail.Id + "'.";
			DI.Resolve<ILogger>().Log(LogLevel.Info, message);
		}

		public static void LogImportDtoCreationFinished(Email mail)
		{
			string message = "Finished DTO creation for mail '" + mail.Id + "'.";
			DI.Resolve<ILogger>().Log(LogLevel.Info, message);
		}

		public static void LogImportStarted(AssignDto assignDto)
		{
			var transferApp = GetTransferApp(assignDto);

			// Dossier ids are joined with commas, e.g. ids 7 and 9 give "dossier(s) '7, 9'".
			// Without dossiers, the dossier part is left out.
			var message = assignDto.Dossiers.Any()
				? "Started importing mail '" + assignDto.Email.Id + "' to dossier(s) '" + string.Join(", ", assignDto.Dossiers.Select(x => x.Id)) + "' to " + transferApp + ".'"
				: "Started importing mail '" + assignDto.Email.Id + "' to " + transferApp + ".'";
			DI.Resolve<ILogger>().Log(LogLevel.Info, message);
		}

		public static void LogImportFinished(AssignDto assignDto, DataTransfer.Models.AssignResponse response)
		{
			var transferApp = GetTransferApp(assignDto);
			if (response.Status == System.Net.HttpStatusCode.OK)
			{
				var message = assignDto.Dossiers.Any()
					? "Finished importing mail '" + assignDto.Email.Id + "' to dossier(s) '" + string.Join(", ", assignDto.Dossiers.Select(x => x.Id)) + "' to " + transferApp + "."
					: "Finished importing mail '" + assignDto.Email.Id + "' to " + transferApp + ".";

				DI.Resolve<ILogger>().Log(LogLevel.Info, message);
			}
			else
			{
				// Failures are logged at Error level with the response's error message, so
				// response.Error must be set whenever the status is not OK.
				var message = assignDto.Dossiers.Any()
					? "Failed to import mail '" + assignDto.Email.Id + "' to dossier(s) '" + string.Join(", ", assignDto.Dossiers.Select(x => x.Id)) + "' to " + transferApp + ": " + response.Error.Message
					: "Failed to import mail '" + assignDto.Email.Id + "' to " + transferApp + ": " + response.Error.Message;

				DI.Resolve<ILogger>().Log(LogLevel.Error, message);
			}
		}

		private static string GetTransferApp(AssignDto assignDto)
		{
			// ImportToScanMacs true names ScanMACS as the target; otherwise the text says
			// Fachanwendung.
			return assignDto.ImportToScanMacs ? "ScanMACS" : "Fachanwendung";
		}
	}
}
