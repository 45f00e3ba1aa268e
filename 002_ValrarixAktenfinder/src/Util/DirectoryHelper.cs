using System;
using System.IO;

namespace Valrarix.Aktenfinder.Util
{
	/// <summary>
	/// Folders and files of the add-in: the per-user ones under %AppData%\WM Smartmail (the
	/// autoupdater reads Files\AddinUpdate there), the shipped ones beside the add-in.
	/// </summary>
	public static class DirectoryHelper
	{
		public static string GetAddinAppDataDir()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WM Smartmail");
		}

		public static string GetFileDir()
		{
			return Path.Combine(GetAddinAppDataDir(), "Files");
		}

		public static string GetFilesPreviewDir()
		{
			return Path.Combine(GetAddinAppDataDir(), "FilesPreview");
		}

		public static string GetEncryptionDir()
		{
			return Path.Combine(GetAddinAppDataDir(), "Encryption");
		}

		public static string GetKeyPath()
		{
			return Path.Combine(GetEncryptionDir(), "key");
		}

		public static string GetIvPath()
		{
			return Path.Combine(GetEncryptionDir(), "iv");
		}

		public static string GetSaltPath()
		{
			return Path.Combine(GetEncryptionDir(), "salt");
		}

		public static string GetDefaultBackendConfigFilePath()
		{
			return Path.Combine(GetAddinDir(), "backendconfig.json");
		}

		public static string GetUserSpecificBackendConfigFilePath()
		{
			return Path.Combine(GetAddinAppDataDir(), "backendconfig.json");
		}

		public static string GetGhostScriptExePath()
		{
			return Path.Combine(GetAddinDir(), "Ghostscript", "gswin32c.exe");
		}

		public static string GetDdeCallerExePath()
		{
			return Path.Combine(GetAddinDir(), "DdeCaller", "DdeCaller.exe");
		}

		/// <summary>
		/// The folder the add-in was installed to; CodeBase, as Office may load a shadow copy.
		/// </summary>
		internal static string GetAddinDir()
		{
			return Path.GetDirectoryName(new Uri(typeof(DirectoryHelper).Assembly.CodeBase).LocalPath);
		}
	}
}
