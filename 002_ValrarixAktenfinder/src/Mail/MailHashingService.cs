using System;
using System.Text;
using Microsoft.Office.Interop.Outlook;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;

namespace Valrarix.Aktenfinder.Mail
{
	/// <summary>
	/// Builds a content fingerprint for a mail, as 64 lowercase hex characters of SHA-256.
	/// </summary>
	public static class MailHashingService
	{
		/// <summary>
		/// A single shared SHA256 instance. ComputeHash on it is not thread-safe, so calls from
		/// parallel threads can corrupt results.
		/// </summary>
		private static readonly HashAlgorithm HashAlgorithm = SHA256.Create();

		public static string GetHash(MailItem mailItem)
		{
			if (mailItem == null)
			{
				throw new ArgumentNullException("mailItem");
			}
			// Unique string combines several properties of a mail item to create a unique string used
			// in the hash creation process. 
			string uniqueString = GenerateUniqueString(mailItem);
			return GenerateSha256Hash(uniqueString);
		}

		/// <summary>
		/// Generates a unique string based on properties that are expected never change for a certain mailItem.
		/// Used to build a unique hash value for a mailItem
		/// </summary>
		private static string GenerateUniqueString(MailItem mailItem)
		{
			StringBuilder builder = new StringBuilder();
			builder.Append(mailItem.To);
			builder.Append(mailItem.CC);
			builder.Append(mailItem.ConversationIndex);
			// Formatting the DateTime depends on the current culture, so the hash may differ
			// between machines.
			builder.Append(mailItem.CreationTime);
			builder.Append(mailItem.Subject);
			// A null from attachment reading appends nothing, so a read failure hashes the same as
			// a mail without attachments.
			builder.Append(GetAttachmentsInfoString(mailItem));
			return builder.ToString();
		}

		private static string GenerateSha256Hash(string input)
		{
			byte[] hashBytes = HashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(input));
			StringBuilder hashString = new StringBuilder();
			for (int i = 0; i < hashBytes.Length; i++)
			{
				hashString.Append(hashBytes[i].ToString("x2"));
			}
			return hashString.ToString();
		}

		/// <summary>
		/// Returns attachment names (without attachment content) sorted by the file names.
		/// If an exception occurs while reading the attachments it will return null.
		/// </summary>
		private static string GetAttachmentsInfoString(MailItem mailItem)
		{
			if (mailItem.Attachments == null)
			{
				return null;
			}
			try
			{
				StringBuilder strb = new StringBuilder();
				List<Attachment> attachments = new List<Attachment>();
				// Outlook collections are 1-based.
				for (int i = 1; i <= mailItem.Attachments.Count; i++)
				{
					attachments.Add(mailItem.Attachments[i]);
				}
				// Sorting by name makes the hash independent of attachment order.
				var sorted = attachments.OrderBy(x => x.FileName).ToList();
				foreach (Attachment attachment in sorted)
				{
					strb.Append(attachment.FileName);
				}
				return strb.ToString();
			}
			catch
			{
				return null;
			}
		}
	}
}
