using System;
using System.Linq;
using Valrarix.DataTransfer.Enums;

namespace Valrarix.Aktenfinder.Util
{
	/// <summary>
	/// Maps an attachment's file type (its extension in upper case, e.g. "PDF") to the type the
	/// back end files it under.
	/// </summary>
	public static class FileTypeMapper
	{
		/// <summary>
		/// A type without a member (e.g. "ZIP" or "Unbekannt") gives 0, which the back end files as
		/// foreign data.
		/// </summary>
		public static AttachmentFileType ToEnum(string fileType)
		{
			switch (fileType)
			{
				case "JPE":
					return AttachmentFileType.Jpg;
				case "HTM":
					return AttachmentFileType.Html;
				case "XLS":
				case "XLSX":
				case "PPT":
				case "PPTX":
					return AttachmentFileType.MsOffice;
			}

			if (string.IsNullOrEmpty(fileType) || fileType.All(char.IsDigit)) return default;
			return Enum.TryParse(fileType, true, out AttachmentFileType type) ? type : default;
		}
	}
}
