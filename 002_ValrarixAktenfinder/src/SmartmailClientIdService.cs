/*
 * Derives a per-machine client id: a lazily created singleton hashes the machine name's UTF-8
 * bytes with SHA-256 once and keeps the digest as 64 lowercase hex characters. The same machine
 * name always yields the same id, and a failure is logged through the resolved logger and then
 * rethrown.
 */
using NLog;
using Valrarix.Components.DependencyInjection;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

public sealed class SmartmailClientIdService
{
	/// <summary>
	/// Lazy's default thread-safe mode builds the instance only once; an exception thrown by the
	/// constructor is cached and rethrown on every later access.
	/// </summary>
	private static readonly Lazy<SmartmailClientIdService> instance = new Lazy<SmartmailClientIdService>(() => new SmartmailClientIdService());

	public static SmartmailClientIdService Instance
	{
		get
		{
			return instance.Value;
		}
	}

	public string ClientId { get; private set; }

	private SmartmailClientIdService()
	{
		SetSmartmailClientId();
	}

	private void SetSmartmailClientId()
	{
		try
		{
			using (SHA256 sha256 = SHA256.Create())
			{
				byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
				StringBuilder builder = new StringBuilder();
				// 32 hash bytes times two hex characters gives 64 characters; for example, byte
				// 0x0A becomes "0a".
				foreach (byte b in hashBytes)
				{
					builder.Append(b.ToString("x2")); // formats the byte as a 2-character hex string
				}
				ClientId = builder.ToString();
			}
		}
		catch (Exception e)
		{
			DI.Resolve<ILogger>().Error(e);
			throw;
		}
	}
}
