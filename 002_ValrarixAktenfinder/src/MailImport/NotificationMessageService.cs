/*
 * Builds the German summaries shown to the user for failed DTO creation and for import results,
 * and logs each failed email along the way. Both methods log and rethrow any exception raised
 * while building the text, for example when a DTO has no Email or Error.
 */
using NLog;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Models.DTOs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Valrarix.Aktenfinder.MailImport
{
    public class NotificationMessageService 
    {
        public string GetDtoCreationNotification(List<AssignDto> failedDtos)
        {
            try
            {
                string message = $"{failedDtos.Count} E-Mail(s) konnte(n) nicht für den Import vorbereitet werden: {Environment.NewLine}";

                foreach (var dto in failedDtos)
                {
                    // Subject and error text go through TrimStringToLength with limits of 50 and
                    // 250. Each failed DTO needs a non-null Email, Subject and Error.
                    message += $"- {dto.Email.Subject.TrimStringToLength(50, true)}: {dto.Error.Message.TrimStringToLength(250, true)}{Environment.NewLine}";

                    DI.Resolve<ILogger>().Error($"Error while creating dto for email '{dto.Email.Id}': {dto.Error.Message}");
                }

                message += $"{Environment.NewLine}Genauere Informationen sind der WM Smartmail Log-Datei zu entnehmen.";

                return message;
            }
            catch(Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error while composing dto creation notification.");
                throw;
            }
            
        }

        public string GetImportNotification(List<Import> imports, List<Import> failedImports)
        {
            try
            {
                if (failedImports.Count == 0)
                {
                    // With no failures, the success text reports the count of all imports.
                    return $"Alle ausgewählten E-Mails ({imports.Count}) wurden erfolgreich importiert.";
                }

                // One ServiceUnavailable response replaces the whole list with a single connection
                // message. Example: three failures, one of them a 503, produce only that message.
                if (failedImports.Any(x => x.Response.Status == HttpStatusCode.ServiceUnavailable))
                {
                    return "Es konnte keine Verbindung zum Remoteserver hergestellt werden. Stellen Sie sicher, dass Valrarix Application Server am Laufen ist.";
                }

                string message = $"Beim Importieren von {failedImports.Count} E-Mail(s) ist ein Fehler aufgetreten: {Environment.NewLine}";

                foreach (var import in failedImports)
                {
                    // Without an Error, the HTTP status is shown. Otherwise the error message is
                    // shown, and that message is not trimmed.
                    if (import.Response.Error == null)
                    {
                        message += $"- {import.Request.Email.Subject.TrimStringToLength(50, true)}: {import.Response.Status}{Environment.NewLine}";

                        DI.Resolve<ILogger>().Error($"Error while importing email '{import.Request.Email.Id}': {import.Response.Status}");
                    }
                    else
                    {
                        message += $"- {import.Request.Email.Subject.TrimStringToLength(50, true)}: {import.Response.Error.Message}{Environment.NewLine}";

                        DI.Resolve<ILogger>().Error($"Error while importing email '{import.Request.Email.Id}': {import.Response.Error.Message}");
                    }

                }

                message += $"{Environment.NewLine}Genauere Informationen sind der Valrarix Application Server Log-Datei zu entnehmen.";

                return message;
            }
            catch(Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error while composing import notification.");
                throw;
            }
        }
    }
}
