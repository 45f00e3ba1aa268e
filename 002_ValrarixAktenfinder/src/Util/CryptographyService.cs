/*
 * Reads and writes the key, IV and salt files, whose locations DirectoryHelper supplies, all under
 * one encryption directory. The getters return the whole file as bytes. They throw
 * FileNotFoundException when either the directory or the file is missing, so callers check
 * KeyAndIvExist or SaltExists first when the files may be absent.
 */
using Valrarix.Aktenfinder.Properties;
using System;
using System.IO;

namespace Valrarix.Aktenfinder.Util
{
	public static class CryptographyService
	{
		public static bool KeyAndIvExist()
		{
			return File.Exists(DirectoryHelper.GetKeyPath()) &&
				   File.Exists(DirectoryHelper.GetIvPath());
		}

		public static byte[] GetKey()
		{
			return (GetFileBytes(DirectoryHelper.GetEncryptionDir(), DirectoryHelper.GetKeyPath()));
		}

		public static byte[] GetIv()
		{
			return (GetFileBytes(DirectoryHelper.GetEncryptionDir(), DirectoryHelper.GetIvPath()));
		}

		public static bool SaltExists()
		{
			return File.Exists(DirectoryHelper.GetSaltPath());
		}

		public static byte[] GetSalt()
		{
			return (GetFileBytes(DirectoryHelper.GetEncryptionDir(), DirectoryHelper.GetSaltPath()));
		}

		/// <summary>
		/// An empty array is rejected. When a salt file already exists it is kept, and the passed
		/// salt is dropped without notice.
		/// </summary>
		public static void SaveSalt(byte[] salt)
		{
			if (salt.Length == 0)
			{
				throw new ArgumentOutOfRangeException();
			}

			// Make sure the directory exists.
			if (!Directory.Exists(DirectoryHelper.GetEncryptionDir()))
			{
				Directory.CreateDirectory(DirectoryHelper.GetEncryptionDir());
			}

			// Create new salt file.
			if (!File.Exists(DirectoryHelper.GetSaltPath()))
			{
				File.WriteAllBytes(DirectoryHelper.GetSaltPath(), salt);
			}
		}

		private static byte[] GetFileBytes(string directory, string file)
		{
			if (Directory.Exists(directory))
				if (File.Exists(file))
					return File.ReadAllBytes(file);

			throw new FileNotFoundException(nameof(directory));
		}
	}
}
