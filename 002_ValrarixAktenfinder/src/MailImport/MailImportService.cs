/*
 * Builds import DTOs for emails and then sends them to the server, in two phases that meet in
 * AssignDtoCache. CreateDtos runs one DTO creation per email at the same time and stores each
 * result in the cache, whether it succeeded or failed. ImportDtos later posts every cached DTO,
 * records request and response in ImportCache and clears the cache. Each phase reports progress
 * through its own progress updater, which it starts before its work and stops after it.
 */
using Valrarix.Aktenfinder.Api;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Util;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Models;
using Valrarix.DataTransfer.Models.DTOs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AssignDto = Valrarix.DataTransfer.Models.DTOs.AssignDto;

namespace Valrarix.Aktenfinder.MailImport
{
    public sealed class MailImportService
    {
        private readonly ImportHelper _importHelper = new ImportHelper();

        #region Public Methods

        public async Task CreateDtos(List<Email> mails, bool deleteAfterImport)
        {
            await Task.Run(() => ConvertProgressUpdater.Start(mails));

            // Select is lazy: the per-mail tasks start only when Task.WhenAll enumerates the
            // sequence, and then they all run concurrently.
            var tasksCreateDtos = mails.Select(async mail =>
            {
                LoggingService.LogImportDtoCreationStarted(mail);
                await CreateDto(mail, deleteAfterImport);
                LoggingService.LogImportDtoCreationFinished(mail);
            });

            await Task.WhenAll(tasksCreateDtos);

            ConvertProgressUpdater.Stop();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Takes a mail and its attachments and converts them to dtos for the import in parallel.
        /// </summary>
        /// <param name="mail"></param>
        /// <param name="deleteAfterImport"></param>
        private async Task CreateDto(Email mail, bool deleteAfterImport)
        {
            // Created up front so that the catch block still has an object to fill when
            // CreateAssignDto throws.
            var dto = new AssignDto();
            try
            {
                await Task.Run(() =>
                {
                    dto = _importHelper.CreateAssignDto(mail, deleteAfterImport);
                });

                if (dto.Email.EmailTifFiles != null)
                {
                    // Adds the lengths of the email's TIF files to those of every attachment that
                    // has TIF files.
                    int totalBytes = dto.Email.EmailTifFiles.Sum(file => file.Length) +
                        dto.Email.Attachments.Where(attachment => attachment.TifFiles != null)
                        .Sum(attachment => attachment.TifFiles.Sum(file => file.Length));

                    var maxMb = SettingsService.GetFileConvertPreset().MaxSizeTotalMb;
                    // Example: a MaxSizeTotalMb of 20 gives 20 * 1024 * 1024 = 20,971,520 bytes.
                    int maxBytes = maxMb * 1024 * 1024;
                    if (totalBytes > maxBytes)
                    {
                        DI.Resolve<NLog.ILogger>().Error("Die zugelassene Gesamtgröße aller Dateien wurde überschritten." + $": {maxMb}");
                        // This is thrown inside the try, so the catch below turns an oversized
                        // email into an error DTO instead of letting the exception propagate.
                        throw new ExceptionFileConvert("Die zugelassene Gesamtgröße aller Dateien wurde überschritten.");
                    }
                }

                AssignDtoCache.Add(dto);
            }
            catch (Exception e)
            {
                DI.Resolve<NLog.ILogger>().Error(e, $"Error while creating dto for mail '{mail.Name}'.");

                // The DTO keeps only the email's id and subject, and its error message comes from
                // the inner exception when there is one. It is still cached so that the failure
                // can be reported.
                dto.Email = new EmailDto {Id = mail.Id, Subject = mail.Subject};
                dto.Error = new Error {Message = e.InnerException != null ? e.InnerException.Message : e.Message};
                AssignDtoCache.Add(dto);
            }
        }

        public async Task ImportDtos()
        {
            await Task.Run(ImportProgressUpdater.Start);

            var tasksImportDtos = AssignDtoCache.GetAllDtos().Select(async dto =>
            {
                await ImportDto(dto);
            });

            await Task.WhenAll(tasksImportDtos);

            // The cache is cleared only after every import has finished.
            AssignDtoCache.Clear();
            ImportProgressUpdater.Stop();
        }

        private static async Task ImportDto(AssignDto dto)
        {
            // Each DTO gets a new ApiCall with its own HttpClient.
            var api = new ApiCall(new HttpClient());
            string jwt = TokenCache.GetJwt();
            var response = new AssignResponse();

            try
            {
                response = await api.Assign(jwt, dto);
            }
            catch (Exception e)
            {
                // A failed call is recorded as an error response instead of being thrown, so one
                // failing email does not fault Task.WhenAll in ImportDtos.
                response.Error = new Error {Message = e.Message};
            }
            finally
            {
                // Runs on both paths, so every response carries the email it belongs to.
                response.Email = dto.Email;
            }

            var import = new Import { Request = dto, Response = response };

            ImportCache.Add(import);

            await Task.Run(ImportProgressUpdater.IncrementProgress);
        }
        #endregion
    }
}
