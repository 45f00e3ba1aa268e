/*
 * Describes one mail attachment for display and import, and writes it to disk at
 * <root>/<EmailId>/<Id>.<FileType>, where the root is either the files folder or the preview
 * folder. The path helpers look only in the files folder, so a copy saved only to the preview
 * folder counts as not saved.
 */
using Microsoft.Office.Interop.Outlook;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Util;
using Valrarix.Components.DependencyInjection;
using System;
using System.IO;
using System.Windows.Media;
using Exception = System.Exception;

namespace Valrarix.Aktenfinder.Models
{
	public class EmailAttachment
	{
		public Guid Id { get; set; }
		public string EmailId { get; set; }
		public string FileName { get; set; }
		public string DisplayName { get; set; }
		public bool IsImportFinished { get; set; }
		public ImportStatus ImportStatus { get; set; }
		public SolidColorBrush LabelColor { get; set; }
		public string ImportStatusIcon { get; set; } = string.Empty;
		public string FileType { get; set; }
		public Attachment Attachment { get; set; }
		public bool IsEmailFile { get; set; }
		public bool IsEmbedded { get; set; }
		public bool IsSelectedForImport { get; set; }
		public EncryptionInfo EncryptionInfo { get; set; } = new EncryptionInfo();
		public bool SupportsEncryption { get; set; }

		public bool EncryptionStatusIconVisible
		{
			get
			{
				if (!SupportsEncryption)
				{
					return false;
				}
				// Shows the icon for every status other than NotEncrypted, and never for an
				// attachment whose SupportsEncryption is false.
				return EncryptionInfo.EncryptionStatus != EncryptionStatus.NotEncrypted;
			}
		}

		public string Save(bool saveToPreviewFolder = false)
		{
			try
			{
				string mailDir;
				if (saveToPreviewFolder)
				{
					mailDir = Path.Combine(DirectoryHelper.GetFilesPreviewDir(), EmailId);
				}
				else
				{
					mailDir = Path.Combine(DirectoryHelper.GetFileDir(), EmailId);
				}

				Directory.CreateDirectory(mailDir);
				string newFilePath = Path.Combine(mailDir, Id + "." + FileType);
				// Gibts noch nicht.
				if (!File.Exists(newFilePath))
				{
					Attachment.SaveAsFile(newFilePath);
				}
				return newFilePath;
			}
			catch (Exception ex)
			{
				DI.Resolve<NLog.ILogger>().Error(ex, $"Error saving mail attachment '{Id}' as file.");
				throw;
			}
		}

		public string GetSavedFolder()
		{
			string mailDir = Path.Combine(DirectoryHelper.GetFileDir(), EmailId);
			return Directory.Exists(mailDir) ? mailDir : null;
		}

		public string GetFilePath()
		{
			if (!IsSaved())
			{
				throw new ArgumentNullException("Attachment '" + FileName + "' file not saved.");
			}
			// Reached only after IsSaved succeeded, so GetSavedFolder is not null here.
			return Path.Combine(GetSavedFolder(), Id + "." + FileType);
		}

		public bool IsSaved()
		{
			try
			{
				// When the folder is missing, GetSavedFolder returns null and Path.Combine throws
				// ArgumentNullException, which the catch turns into false.
				string mailDir = GetSavedFolder();
				return File.Exists(Path.Combine(mailDir, Id + "." + FileType));
			}
			catch
			{
				return false;
			}
		}
	}
}
