/*
 * Detects and removes password protection on mail attachments. A check saves the attachment to
 * disk with EmailAttachment.Save, probes the file with Word interop or PdfPig, and stores
 * Encrypted or NotEncrypted in its EncryptionInfo, with every check running under one static lock.
 * Removal works on a path the caller supplies, uses Word for DOC and DOCX and a Ghostscript
 * wrapper for PDF, and logs and rethrows any failure.
 */
using NLog;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Office;
using Valrarix.Aktenfinder.Util;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.TIFFEncoder;
using System;
using System.Collections.Generic;
using System.IO;
using UglyToad.PdfPig.Exceptions;
using Word = Microsoft.Office.Interop.Word;

namespace Valrarix.Aktenfinder.Mail
{
	public class AttachmentService
	{
		/// <summary>
		/// Matched as a substring of the COMException message that IsDocPasswordProtected gets when
		/// Word rejects its probe password.
		/// </summary>
		private const string ErrorMessageWrongPassword = "Falsches Kennwort";
		/// <summary>
		/// Static, so one lock is shared by all AttachmentService instances.
		/// </summary>
		private static readonly object Lock = new object();

		public void CheckForPasswordProtection(List<Email> mails)
		{
			foreach (Email mail in mails)
			{
				foreach (EmailAttachment attachment in mail.GetAllAttachments(false))
				{
					CheckForPasswordProtection(attachment);
				}
			}
		}

		/// <summary>
		/// Type strings are compared exactly and case-sensitively, so "pdf" or ".pdf" return false.
		/// </summary>
		public static bool FileTypeSupportsPasswordProtection(string type)
		{
			switch (type)
			{
				case "PDF":
				case "DOC":
				case "DOCX":
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Sets EncryptionStatus to Encrypted or NotEncrypted. It never reports an
		/// unknown state, and failures count as not encrypted.
		/// </summary>
		public void CheckForPasswordProtection(EmailAttachment attachment)
		{
			// Held for the whole check, including the Word or PdfPig work, so concurrent callers
			// wait their turn.
			lock (Lock)
			{
				if (!attachment.SupportsEncryption)
				{
					attachment.EncryptionInfo.EncryptionStatus = EncryptionStatus.NotEncrypted;
					return;
				}

				// Pdfs
				if (attachment.FileType == "PDF")
				{
					bool encrypted = IsPdfPasswordProtected(attachment);
					attachment.EncryptionInfo.EncryptionStatus = encrypted
							? EncryptionStatus.Encrypted
							: EncryptionStatus.NotEncrypted;
					return;
				}

				// Doc files
				if (attachment.FileType == "DOC" || attachment.FileType == "DOCX")
				{
					bool encrypted = IsDocPasswordProtected(attachment);
					attachment.EncryptionInfo.EncryptionStatus = encrypted
							? EncryptionStatus.Encrypted
							: EncryptionStatus.NotEncrypted;
				}
			}
		}

		public void UnprotectDocFile(string filePath, string displayName, string password)
		{
			Word.Application wordApplication = new Word.Application();
			Word.Document wordDocument = new Word.Document();

			try
			{
				wordDocument = wordApplication.Documents.Open(filePath, PasswordDocument: password, Visible: false);

				// Invisible change will make word do something with the file so the file gets modified
				// and the encryption gets removed on save
				wordDocument.Range( 0, 0 ).InsertBefore( " " );
				// Remove the password before save
				wordDocument.Password = null;
				// Deletes the space inserted above, so the saved text matches the original while
				// Word still treats the document as changed.
				wordDocument.Range(0, 1).Text = "";

				// Save the changed document
				wordDocument.Save();
			}
			catch (Exception ex)
			{
				DI.Resolve<ILogger>().Error(ex, "Error removing password protection from doc file '" + displayName + "'.");
				throw;
			}
			finally
			{
				// Releases both Word objects on success and on failure, after the catch has logged
				// and rethrown.
				DisposeHelper.Dispose(wordApplication, wordDocument);
			}
		}

		public void UnprotectPdfFile(string filePath, string displayName, string password)
		{
			try
			{
				// Unlock
				var ghostScriptWrapper = new RagGhostScriptWrapper(DirectoryHelper.GetGhostScriptExePath());
				ghostScriptWrapper.UnprotectPdf(filePath, displayName, password);
			}
			catch (Exception ex)
			{
				// Unlike the Word path, this log names the file path rather than the display name.
				DI.Resolve<ILogger>().Error(ex, "Error removing password protection from pdf file '" + filePath + "'.");
				throw;
			}
		}

		private static bool IsPdfPasswordProtected(EmailAttachment attachment)
		{
			try
			{
				// Writes the attachment to the files folder unless a copy is already there,
				// because Save reuses an existing file.
				string filePath = attachment.Save(false);

				using (var fileStream = File.OpenRead(filePath))
				{
					var pdfDocument = UglyToad.PdfPig.PdfDocument.Open(fileStream);
					// A PdfDocumentEncryptedException from opening the document or reading page 1
					// returns true, and any other exception is logged and returns false.
					var page = pdfDocument.GetPage(1);
					return false;
				}
			}
			catch (PdfDocumentEncryptedException)
			{
				return true;
			}
			catch (Exception ex)
			{
				DI.Resolve<NLog.ILogger>().Error(ex, "Error evaluating encryption status of pdf file '" + attachment.DisplayName + "'.");
				return false;
			}
		}

		private static bool IsDocPasswordProtected(EmailAttachment attachment)
		{
			Word.Application wordApplication = new Word.Application();
			Word.Document wordDocument = new Word.Document();
			try
			{
				string filePath = attachment.Save(false);
				// Opens the file with a fixed probe password. A protected file fails with a
				// COMException that carries the wrong-password text, while an unprotected file
				// opens normally and falls through to return false.
				wordDocument = wordApplication.Documents.Open(filePath, PasswordDocument: "@xnonsensex");
			}
			catch (System.Runtime.InteropServices.COMException e)
			{
				if (e.Message.Contains(ErrorMessageWrongPassword))
				{
					return true;
				}
				DI.Resolve<NLog.ILogger>().Error(e, "Error evaluating encryption status of office file '" + attachment.DisplayName + "'.");
				return false;
			}
			catch (Exception ex)
			{
				DI.Resolve<NLog.ILogger>().Error(ex, "Error evaluating encryption status of office file '" + attachment.DisplayName + "'.");
				return false;
			}
			finally
			{
				DisposeHelper.Dispose(wordApplication, wordDocument);
			}

			return false;
		}
	}
}
