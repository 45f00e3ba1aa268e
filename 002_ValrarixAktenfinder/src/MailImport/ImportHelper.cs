/*
 * Turns an Email chosen for import into an AssignDto for either the Fachanwendung or the ScanMacs
 * target. CreateAssignDto copies the header fields and reads the saved .msg and each selected
 * attachment into byte arrays. For ScanMacs it also renders the mail and supported attachments to
 * TIF pages through FileConverter. Those pages are found again on disk by the id in their file
 * names, checked against the configured size limit and read back as bytes. Attachments are handled
 * in parallel, each step fires an unawaited ConvertProgressUpdater increment, and any failure is
 * logged and rethrown.
 */
using Newtonsoft.Json;
using NLog;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Mail;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Aktenfinder.Util;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;
using Valrarix.DataTransfer.Models.DTOs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using OlSaveAsType = Microsoft.Office.Interop.Outlook.OlSaveAsType;
using Valrarix.Components.DependencyInjection;

namespace Valrarix.Aktenfinder.MailImport
{
	/// <summary>
	/// Prepares AssignDtos for the import of emails
	/// to scanmacs and databax
	/// </summary>
	public class ImportHelper
	{
		// private fields
		private readonly AttachmentService _attachmentService = new AttachmentService();
		
		/// <summary>
		/// checks whether no dossier is selected although the email 
		/// is meant to be imported to databax
		/// </summary>
		/// <param name="mail">EmailEntity</param>
		/// <returns>Bool</returns>
		public static bool NoDossierSelectedIfNecessary(Email mail)
		{
			// Only Fachanwendung imports require a dossier, so a ScanMacs import with no dossiers passes
			// this check.
			return (mail.ImportInformation.TransferApp == TransferApp.Fachanwendung && !mail.ImportInformation.Dossiers.Any());
		}

		/// <summary>
		/// Creates the AssignDto for the import of an email and its selected attachments.
		/// </summary>
		/// <param name="mail">Email to import.</param>
		/// <param name="deleteAfterImport">Whether the email is deleted after the import.</param>
		/// <returns>AssignDto</returns>
		public AssignDto CreateAssignDto(Email mail, bool deleteAfterImport)
		{
			// Any exception below reaches the catch that logs the subject and rethrows, including
			// the AggregateException that Parallel.ForEach raises when an attachment fails.
			// Recipient reads Recipients[0], so the mail needs at least one recipient.
			try
			{
				// check if we need to convert the email to tif
				var importToScanMacs = mail.ImportInformation.TransferApp == TransferApp.ScanMacs;

				// define the base emailDto
				var emailDto = new EmailDto()
				{
					Id = mail.Id,
					MessageId = mail.MessageId,
					Sender = mail.Sender + " <" + mail.SenderAddress + ">",
					ToRecipients = GetToRecipients(mail),
					Recipient = mail.Recipients[0].Name,
					Subject = mail.Subject,
					DateReceived = mail.DateReceived,
					DateSent = mail.DateSent,
					DateImport = mail.ImportInformation.Date,
					Direction = mail.Direction,
					Event = mail.GetEvent(),
					DeleteAfterImport = deleteAfterImport
				};
				
				// if the Email is selected for import,
				// converting it to tif format, is only
				// needed for the scan macs import
				if (mail.MailAsFile.IsSelectedForImport)
				{
					emailDto.EmailFileName = mail.MailAsFile.FileName;

					// Save email as .msg and convert to byteArray to send to databax:
					var filePath = mail.Save(OlSaveAsType.olMSG);

					// Task.Run is not awaited, so the increment runs in the background and may
					// finish after later steps; this holds for every increment in this class.
					Task.Run(ConvertProgressUpdater.IncrementProgress);

					// The .msg bytes are produced for every selected mail, whichever target is
					// chosen, and EmailMsgFileName reuses the same file name.
					emailDto.EmailMsgFile = FileHelper.CreateByteArrayForFile(filePath);
					emailDto.EmailMsgFileName = emailDto.EmailFileName;

					Task.Run(ConvertProgressUpdater.IncrementProgress);

					emailDto.ImportEmail = true;

					// For ScanMacs the mail is also saved as .doc, and the PDF is then looked up
					// at that path with its extension changed to pdf.
					if (importToScanMacs)
					{
						// Save email as .doc:
						filePath = mail.Save(OlSaveAsType.olDoc);

						Task.Run(ConvertProgressUpdater.IncrementProgress);

						// PdfToTifs writes the pages into this folder, and GetTifFilesForId
						// searches the same folder, so both must use it.
						var outputDir = mail.GetSavedFolder();

						// convert mail to pdf
						if (FileConverter.TextFileToPdf(filePath))
						{
							// Reached only when the PDF was written; if TextFileToPdf returns
							// false, EmailTifFiles stays unset and no error is raised, so the mail
							// goes out with its .msg only.
							Task.Run(ConvertProgressUpdater.IncrementProgress);
							// convert pdf to tif
							FileConverter.PdfToTifs(Path.ChangeExtension(filePath, "pdf"), mail.MailAsFile.DisplayName, outputDir);
							Task.Run(ConvertProgressUpdater.IncrementProgress);

							// Pages are matched by the mail id in their file names, so TIFs from
							// other mails in the same folder are not picked up.
							var tifFileInfos = GetTifFilesForId(outputDir, mail.Id);

							// Throws ExceptionFileConvert if any page exceeds the limit, which
							// aborts the whole dto.
							FileConvertCheck(tifFileInfos, mail.Subject);

							var tifFiles = tifFileInfos.Select(p => p.FullName).ToList();
							emailDto.EmailTifFiles = FileConverter.TifsToByteArrays(tifFiles);

							Task.Run(ConvertProgressUpdater.IncrementProgress);
						}
					}
				}
				else
				{
					// Only the mail body is left out; selected attachments below are still read
					// and converted.
					emailDto.ImportEmail = false;
				}

				// convert attachments
				var attachmentsDto = new List<EmailAttachmentDto>();

				// Unselected attachments are skipped. Because workers finish in any order, the
				// resulting list does not keep the attachment order.
				Parallel.ForEach(mail.GetAllAttachments(false), (attachment) =>
				{
					if (attachment.IsSelectedForImport)
					{
						// An attachment already saved to disk is reused instead of being saved
						// again.
						var filePath = attachment.IsSaved()
							? attachment.GetFilePath()
							: attachment.Save(false);

						// This runs before the bytes are read, so File holds the unprotected file
						// for the types RemovePassword handles.
						RemovePassword(attachment, filePath);

						Task.Run(ConvertProgressUpdater.IncrementProgress);

						// FileName has forbidden characters stripped while DisplayName is sent
						// unchanged; the attachment's type string is mapped to AttachmentFileType.
						var attachmentDto = new EmailAttachmentDto()
						{
							Id = attachment.Id,
							File = FileHelper.CreateByteArrayForFile(filePath),
							FileName = StringHelper.RemoveForbiddenChars(attachment.FileName),
							DisplayName = attachment.DisplayName,
							FileType = FileTypeMapper.ToEnum(attachment.FileType)
						};

						Task.Run(ConvertProgressUpdater.IncrementProgress);

						if (importToScanMacs)
						{
							// Only ScanMacs needs TIF pages; Fachanwendung imports send the raw
							// bytes and ignore the encryption status.
							switch (attachment.EncryptionInfo.EncryptionStatus)
							{
								case EncryptionStatus.NotEncrypted:
									ConvertSupportedAttachmentsToTifs(attachmentDto, filePath, attachment.GetSavedFolder());
									break;

								case EncryptionStatus.EncryptedAndPasswordProvided:
									ConvertSupportedAttachmentsToTifs(attachmentDto, filePath, attachment.GetSavedFolder(), attachment.EncryptionInfo.Password);
									break;

								// No conversion is attempted; the flag tells the receiver that the
								// file keeps its password.
								case EncryptionStatus.EncryptedAndUserChoseToNotUnlock:
									attachmentDto.UserChoseToKeepPasswordProtection = true;
									break;

								// Unknown or any unlisted status stops the whole import with an
								// InvalidOperationException.
								case EncryptionStatus.Unknown:
								default:
									throw new InvalidOperationException($"Attachment '{attachment.DisplayName}' has invalid encryption status for import: '{attachment.EncryptionInfo.EncryptionStatus}'");
							}
						}
						// List<T> is not thread-safe, so the parallel workers add under a lock on
						// the list itself.
						lock (attachmentsDto)
						{
							attachmentsDto.Add(attachmentDto);
						}
					}
				});

				// create assignDto
				emailDto.Attachments = attachmentsDto;

				// The progress increment fires only when at least one dossier exists.
				if (mail.ImportInformation.Dossiers.Any())
				{
					foreach (var dossier in mail.ImportInformation.Dossiers)
					{
						// Every dossier gets the mail's document category, or a new empty
						// DocumentCategory when none was chosen, replacing whatever it held.
						dossier.DocumentCategory = mail.ImportInformation.DocumentCategory ?? new DocumentCategory();
					}

					Task.Run(ConvertProgressUpdater.IncrementProgress);
				}

				var assignDto = new AssignDto()
				{
					Dossiers = mail.ImportInformation.Dossiers,
					Email = emailDto,
					ImportToScanMacs = importToScanMacs
				};

				// Mailboxes are filled only for ScanMacs; for Fachanwendung the collection is left
				// as AssignDto creates it.
				if (importToScanMacs)
				{
					foreach (var mailbox in mail.ImportInformation.Mailboxes)
					{
						// only add the selected mailbox
						if (MailboxIsSelectedForImport(mailbox))
						{
							assignDto.Mailboxes.Add(mailbox.Name);
						}
					}

					Task.Run(ConvertProgressUpdater.IncrementProgress);
				}

				return assignDto;
			}
			catch (Exception e)
			{
				// The bare throw keeps the original stack trace for the caller.
				DI.Resolve<ILogger>().Error(e,"Error creating assignDto for mail '" + mail.Subject+"'.");
				throw;
			}
		}

		/// <summary>
		/// Gets the tif files for an email.
		/// </summary>
		/// <param name="dir"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		private static FileInfo[] GetTifFilesForId(string dir, string id)
		{
			// Sorts every file in dir by creation time, so the pages return in the order they were
			// written, then keeps names containing the id plus _TIF. For id 7f3, a name like
			// scan_7f3_TIF2.tif matches. Errors such as a missing folder are logged and rethrown.
			try
			{
				return new DirectoryInfo(dir)
					.GetFiles()
					.OrderBy(p => p.CreationTime)
					.Where(file => file.Name.Contains(id + "_TIF"))
					.ToArray();
			}
			catch (Exception e)
			{
				DI.Resolve<ILogger>().Error(e,"Error getting tif file path for id '" + id + "' in '" + dir + "'.");
				throw;
			}
		}

		/// <summary>
		/// Throws on the first file larger than the preset limit; an empty array always passes.
		/// </summary>
		private static void FileConvertCheck(FileInfo[] files, string displayName)
		{
			var fileConvertPreset = SettingsService.GetFileConvertPreset();

			var maxSizeFileMb = fileConvertPreset.MaxSizeFileMb;
			// Megabytes to bytes: with MaxSizeFileMb 10 the limit is 10 * 1024 * 1024 = 10485760,
			// so a file of exactly that size still passes.
			var maxSize = maxSizeFileMb * 1024 * 1024;

			foreach (var file in files)
			{
				if (file.Length > maxSize)
				{
					// The log carries the limit in MB and the name, while the thrown exception
					// carries only the generic message.
					DI.Resolve<ILogger>().Error("Die zugelassene maximale Dateigröße wurde überschritten." + $": {maxSizeFileMb} - {displayName}");
					throw new ExceptionFileConvert("Die zugelassene maximale Dateigröße wurde überschritten.");
				}
			}
		}

		/// <summary>
		/// Fills attachmentDto.TifFiles according to FileType; any type not listed leaves TifFiles
		/// unset and returns without error. outputDir must be where PdfToTifs writes, because the
		/// pages are found there by the attachment id.
		/// </summary>
		private static void ConvertSupportedAttachmentsToTifs(EmailAttachmentDto attachmentDto, string filePath, string outputDir, string attachmentPassword = null)
		{
			try
			{
				switch (attachmentDto.FileType)
				{
					case AttachmentFileType.PDF:
						// A whitespace-only password counts as none.
						if (!string.IsNullOrWhiteSpace(attachmentPassword))
						{
							FileConverter.PdfToTifs(filePath, attachmentDto.DisplayName, outputDir, attachmentPassword);
						}
						else
						{
							FileConverter.PdfToTifs(filePath, attachmentDto.DisplayName, outputDir);
						}
						
						Task.Run(ConvertProgressUpdater.IncrementProgress);
						
						var files = GetTifFilesForId(outputDir, attachmentDto.Id.ToString());
						
						FileConvertCheck(files, attachmentDto.DisplayName);
						
						var tifFiles = files.Select(p => p.FullName).ToList();

						attachmentDto.TifFiles = FileConverter.TifsToByteArrays(tifFiles);

						Task.Run(ConvertProgressUpdater.IncrementProgress);
						break;

					case AttachmentFileType.BMP:
					case AttachmentFileType.JPG:
					case AttachmentFileType.PNG:
					case AttachmentFileType.TIF:
						// An image becomes a single TIF beside the source, at the same path with
						// the extension swapped.
						var tifFile = Path.ChangeExtension(filePath, "tif");
						
						FileConverter.ImageToTif(filePath, tifFile);
						
						Task.Run(ConvertProgressUpdater.IncrementProgress);
						
						attachmentDto.TifFiles = FileConverter.TifsToByteArrays(new List<string> { tifFile });

						Task.Run(ConvertProgressUpdater.IncrementProgress);
						break;

					case AttachmentFileType.DOC:
					case AttachmentFileType.DOCX:
					case AttachmentFileType.RTF:
					case AttachmentFileType.TXT:
						bool isConverted;

						// The password is needed only to open the source document.
						if (!string.IsNullOrWhiteSpace(attachmentPassword))
						{
							isConverted = FileConverter.TextFileToPdf(filePath, attachmentPassword);
						}
						else
						{
							isConverted = FileConverter.TextFileToPdf(filePath);
						}

						// If TextFileToPdf returns false, the attachment is sent without TIF pages
						// and no error is raised.
						if (isConverted)
						{
							Task.Run(ConvertProgressUpdater.IncrementProgress);

							// The PDF written by TextFileToPdf is converted without a password.
							FileConverter.PdfToTifs(Path.ChangeExtension(filePath, "pdf"), attachmentDto.DisplayName, outputDir);
							Task.Run(ConvertProgressUpdater.IncrementProgress);

							var tifFileInfos = GetTifFilesForId(outputDir, attachmentDto.Id.ToString());
							FileConvertCheck(tifFileInfos, attachmentDto.DisplayName);
							var tifPaths = tifFileInfos.Select(p => p.FullName).ToList();
							attachmentDto.TifFiles = FileConverter.TifsToByteArrays(tifPaths);
							Task.Run(ConvertProgressUpdater.IncrementProgress);
						}
						break;
				}


			}
			catch (Components.GlobalTypes.Exceptions.EncryptedFileException e)
			{
				// A password failure is rethrown as a new EncryptedFileException whose message
				// names the file for the user; other errors keep their original exception.
				DI.Resolve<ILogger>().Error(e, "Error converting attachment '" + attachmentDto.DisplayName + "' to tif files.");
				throw new Components.GlobalTypes.Exceptions.EncryptedFileException("Datei '" + attachmentDto.DisplayName + "' konnte nicht konvertiert werden, da die Datei passwort-geschützt ist.");
			}
			catch (Exception e)
			{
				DI.Resolve<ILogger>().Error(e, "Error converting attachment '" + attachmentDto.DisplayName + "' to tif files.");
				throw;
			}
		}

		private static bool MailboxIsSelectedForImport(Mailbox mailbox)
		{
			// Excludes the mailbox named "kein Posteingang" even when its ScanMacs flag is set.
			return mailbox.ImportToScanMacs && mailbox.Name != "kein Posteingang";
		}

		private static string GetToRecipients(Email mail)
		{
			var sb = new StringBuilder();
			// Joins the recipients as Name <address> with "; " between them and nothing after the
			// last, so two give "A <a>; B <b>". An empty list gives an empty string.
			for (int i = 0; i < mail.Recipients.Count; i++)
			{
				if (i == mail.Recipients.Count - 1)
				{
					sb.Append(mail.Recipients[i].Name + " <" + mail.Recipients[i].EmailAddress + ">");
				}
				else
				{
					sb.Append(mail.Recipients[i].Name + " <" + mail.Recipients[i].EmailAddress + ">; ");
				}
			}
			return sb.ToString();
		}

		private void RemovePassword(EmailAttachment attachment, string filePath)
		{
			// Acts only when a password was provided: DOC and DOCX go to UnprotectDocFile, PDF to
			// UnprotectPdfFile, and any other type is left as it is. FileType is compared as an
			// exact upper-case string.
			if (attachment.EncryptionInfo.EncryptionStatus == EncryptionStatus.EncryptedAndPasswordProvided)
			{
				if (attachment.FileType == "DOC" || attachment.FileType == "DOCX")
				{
					_attachmentService.UnprotectDocFile(filePath, attachment.DisplayName, attachment.EncryptionInfo.Password);
				}
				else if (attachment.FileType == "PDF")
				{
					_attachmentService.UnprotectPdfFile(filePath, attachment.DisplayName, attachment.EncryptionInfo.Password);
				}
			}
		}
	}
}
