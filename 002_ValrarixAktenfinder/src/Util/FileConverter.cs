/*
 * Converts incoming documents to PDF through Word automation, converts PDFs and images to TIFF,
 * and reads TIFF files into byte arrays. A shared lock serializes the Word open and export, the
 * image encoding and the file reads, while the Ghostscript conversion runs outside it.
 * TextFileToPdf reports failure by returning false, whereas the TIFF methods log the exception and
 * rethrow it. The TIFF device and resolution passed to Ghostscript come from the settings preset.
 */
using Microsoft.Office.Interop.Word;
using NLog;
using static Valrarix.Aktenfinder.Models.FileConvert;
using Valrarix.Aktenfinder.Office;
using Valrarix.Aktenfinder.Properties;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes.Exceptions;
using Valrarix.Components.TIFFEncoder;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using UglyToad.PdfPig;

namespace Valrarix.Aktenfinder.Util
{
	public static class FileConverter
	{
		/// <summary>
		/// Shared by the Word, image-encoding and byte-reading steps, so only one of them runs at a
		/// time across threads.
		/// </summary>
		private static readonly object Lock = new object();

		public static bool TextFileToPdf(string filePath, string filePassword = null)
		{
			// Word is started before the try so that the finally block can always release it,
			// together with the document when one was opened.
			var wordApplication = new Microsoft.Office.Interop.Word.ApplicationClass();
			Microsoft.Office.Interop.Word.Document document = null;

			try
			{
				var fileExtension = Path.GetExtension(filePath).ToUpper();

				if (fileExtension != ".DOC" && fileExtension != ".DOCX" && fileExtension != ".TXT" && fileExtension != ".RTF")
				{
					// This exception is caught by the general handler below, so an unsupported
					// type is logged and yields false rather than propagating.
					throw new InvalidOperationException("Filetype '" + fileExtension + "' is not supported.");
				}

				lock (Lock)
				{
					// A null, empty or whitespace password opens the file without one.
					if (!string.IsNullOrWhiteSpace(filePassword))
					{
						document = wordApplication.Documents.Open(
							FileName: filePath,
							ConfirmConversions: Type.Missing,
							ReadOnly: Type.Missing,
							AddToRecentFiles: Type.Missing,
							PasswordDocument: filePassword, // Password
							PasswordTemplate: Type.Missing,
							Revert: Type.Missing,
							WritePasswordDocument: Type.Missing,
							WritePasswordTemplate: Type.Missing,
							Format: Type.Missing,
							Encoding: Type.Missing,
							Visible: false,
							OpenAndRepair: Type.Missing,
							DocumentDirection: Type.Missing,
							NoEncodingDialog: Type.Missing,
							XMLTransform: Type.Missing);
					}
					else
					{
						document = wordApplication.Documents.Open(
							FileName: filePath,
							ConfirmConversions: Type.Missing,
							ReadOnly: Type.Missing,
							AddToRecentFiles: Type.Missing,
							PasswordDocument: Type.Missing,
							PasswordTemplate: Type.Missing,
							Revert: Type.Missing,
							WritePasswordDocument: Type.Missing,
							WritePasswordTemplate: Type.Missing,
							Format: Type.Missing,
							Encoding: Type.Missing,
							Visible: false,
							OpenAndRepair: Type.Missing,
							DocumentDirection: Type.Missing,
							NoEncodingDialog: Type.Missing,
							XMLTransform: Type.Missing);
					}

					// The PDF is written beside the source with the same base name, e.g.
					// C:\in\a.docx becomes C:\in\a.pdf.
					string destFile = Path.ChangeExtension(filePath, "pdf");
					document.ExportAsFixedFormat(OutputFileName: destFile,
						ExportFormat: WdExportFormat.wdExportFormatPDF,
						OpenAfterExport: false,
						OptimizeFor: WdExportOptimizeFor.wdExportOptimizeForPrint,
						Range: WdExportRange.wdExportAllDocument,
						From: 1,
						To: 1,
						Item: WdExportItem.wdExportDocumentContent,
						IncludeDocProps: false,
						KeepIRM: true,
						CreateBookmarks: WdExportCreateBookmarks.wdExportCreateNoBookmarks,
						DocStructureTags: true,
						BitmapMissingFonts: true,
						UseISO19005_1: false,
						FixedFormatExtClassPtr: Type.Missing);
				}
			}
			catch (System.Runtime.InteropServices.COMException e)
			{
				// Word reports a wrong password only through the message text, so only a COM error
				// containing this German phrase becomes EncryptedFileException. Any other COM
				// error returns false without being logged.
				if (e.Message.Contains("Falsches Kennwort"))
				{
					throw new EncryptedFileException("Die Datei '" + filePath + "' konnte nicht konvertiert werden, da die Datei passwort-geschützt ist.");
				}
				return false;
			}
			catch (Exception e)
			{
				DI.Resolve<ILogger>().Error(e, "Error while converting doc '" + filePath + "' to pdf file.");
				return false;
			}
			finally
			{
				// Runs after both success and failure; document is still null when Open threw.
				DisposeHelper.Dispose(wordApplication, document);
			}

			return true;
		}

		public static void PdfToTifs(string filePath, string displayName, string outputDir, string filePassword = null)
		{
			try
			{
				CheckParameters(filePath, outputDir);

				var ghostScriptWrapper = new RagGhostScriptWrapper(DirectoryHelper.GetGhostScriptExePath());
				FileConvertPreset preset = SettingsService.GetFileConvertPreset();

				// For example, a preset with TiffFileFormat tiffg4 and ResolutionDpi 300 gives
				// "-sDEVICE=tiffg4 -r300".
				var ghostScriptArguments = $"-sDEVICE={preset.TiffFileFormat} -r{preset.ResolutionDpi}";

				if (!string.IsNullOrWhiteSpace(filePassword))
				{
					ghostScriptWrapper.ConvertPdfToTiff(filePath, displayName, outputDir, filePassword, ghostScriptArguments);
				}
				else
				{
					ghostScriptWrapper.ConvertPdfToTiff(filePath, displayName, outputDir, null, ghostScriptArguments);
				}
			}
			catch (Exception e)
			{
				DI.Resolve<ILogger>().Error(e, "Error creating tif files for pdf file '" + filePath + "'.");
				// Logged here and rethrown, so the caller still receives the original exception.
				throw;
			}
		}

		public static void ImageToTif(string filePath, string outputFilePath)
		{
			try
			{
				// Here the second argument is an output file path, although a thrown exception
				// names it outputDir.
				CheckParameters(filePath, outputFilePath);

				lock (Lock)
				{
					RagTiffEncoder.ConvertImageToTiff(filePath, outputFilePath);
				}
			}
			catch (Exception e)
			{
				DI.Resolve<ILogger>().Error(e, "Error creating tif files for image '" + filePath + "'.");
				throw;
			}
		}

		public static List<byte[]> TifsToByteArrays(List<string> filePaths)
		{
			try
			{
				lock (Lock)
				{
					// Reads the files in list order, so each result index matches its input index;
					// one unreadable file aborts the whole list.
					return filePaths.Select(FileHelper.CreateByteArrayForFile).ToList();
				}
			}
			catch (Exception e)
			{
				DI.Resolve<ILogger>().Error(e, "Error creating byte arrays for tif files.");
				throw;
			}
		}

		private static void CheckParameters(string filePath, string outputDir)
		{
			if (string.IsNullOrWhiteSpace(filePath))
			{
				throw new ArgumentNullException(nameof(filePath));
			}

			if (string.IsNullOrWhiteSpace(outputDir))
			{
				throw new ArgumentNullException(nameof(outputDir));
			}
		}
	}
}
