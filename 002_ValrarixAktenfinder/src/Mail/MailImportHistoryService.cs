/*
 * Asks the server API which mails were imported before, and reads and updates a last-checked mail
 * date stored there. Every call reads the JWT from TokenCache and builds a fresh ApiCall on a new
 * HttpClient. The filter methods collect identifiers, fetch one history dictionary for the whole
 * batch and drop only the entries marked true. A non-OK response is logged and yields false, null
 * or an empty dictionary, while an exception in a public method is logged and rethrown.
 */
using Microsoft.Office.Interop.Outlook;
using Valrarix.Aktenfinder.Api;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Util;
using Valrarix.Components.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Valrarix.DataTransfer.Models;
using Exception = System.Exception;

namespace Valrarix.Aktenfinder.Mail
{
	public static class MailImportHistoryService
	{
		public static async Task<bool> IsMailAlreadyImported(string mailId)
		{
			try
			{
				string jwt = TokenCache.GetJwt();
				ApiCall apiCall = new ApiCall(new System.Net.Http.HttpClient());
				var response = await apiCall.ImportHistory(jwt, new List<string> { mailId });
				if (response.Status == HttpStatusCode.OK)
				{
					// A missing key leaves isAlreadyImported false, so an unknown mail counts as
					// not imported.
					response.Result.TryGetValue(mailId, out var isAlreadyImported);
					return isAlreadyImported;
				}
				DI.Resolve<NLog.ILogger>().Error($"Error getting import history for mail '{mailId}': {response.GetErrorMessage()}");
				return false;
			}
			catch (Exception ex)
			{
				DI.Resolve<NLog.ILogger>().Error(ex, $"Error getting import history for mail '{mailId}'.");
				throw;
			}
		}

		public static async Task<List<MailItem>> GetNotImportedMailItems(List<MailItem> mailItems)
		{
			if (mailItems.Count == 0)
			{
				// Returns the caller's own list, not a copy, while non-empty input always gets a
				// new list.
				return mailItems;
			}

			// Works on a copy so that removing items does not change the caller's list while the
			// loop below iterates it.
			List<MailItem> mailItemsNotImported = mailItems.ToList();
			int countRemoved = 0;

			List<string> mailIds = new List<string>();
			foreach (MailItem mailItem in mailItems)
			{
				mailIds.Add(mailItem.GetMailItemIdentifier());
			}
			Dictionary<string, bool> importHistory = await GetImportHistoryForMails(mailIds);
			foreach (MailItem mailItem in mailItems)
			{
				// Only identifiers reported true are removed, and missing or false entries keep
				// the item. Example: items a, b and c with history {a: true, b: false} return b
				// and c and log a count of 1.
				if (importHistory.TryGetValue(mailItem.GetMailItemIdentifier(), out var isImported))
				{
					if (isImported)
					{
						countRemoved++;
						mailItemsNotImported.Remove(mailItem);
					}
				}
			}

			if (countRemoved > 0)
			{
				DI.Resolve<NLog.ILogger>().Info($"{countRemoved} mailItems have been removed because they already have been imported.");
			}
			return mailItemsNotImported;
		}

		public static async Task<List<string>> GetNotImportedMailIds(List<string> mailIds)
		{
			if (mailIds.Count == 0)
			{
				// As above, empty input returns the caller's own list.
				return mailIds;
			}


			List<string> mailIdsNotImported = mailIds.ToList();
			int countRemoved = 0;
			Dictionary<string, bool> importHistory = await GetImportHistoryForMails(mailIds);
			foreach (string mailId in mailIds)
			{
				// Duplicate ids are each visited and removed separately, so ids x, x with x
				// imported return an empty list and a count of 2.
				if (importHistory.TryGetValue(mailId, out var isImported))
				{
					if (isImported)
					{
						countRemoved++;
						mailIdsNotImported.Remove(mailId);
					}
				}
			}

			if (countRemoved > 0)
			{
				DI.Resolve<NLog.ILogger>().Info($"{countRemoved} mails have been removed because the mails already have been imported.");
			}
			return mailIdsNotImported;
		}

		/// <summary>
		/// Has no try block, so any exception from TokenCache or ApiCall reaches the caller, where
		/// the public methods log and rethrow it. A non-OK status yields an empty dictionary, which
		/// the filters treat as nothing imported.
		/// </summary>
		private static async Task<Dictionary<string, bool>> GetImportHistoryForMails(List<string> mailIds)
		{
			Dictionary<string, bool> results = new Dictionary<string, bool>();
			if (mailIds.Count > 0)
			{
				string jwt = TokenCache.GetJwt();
				ApiCall apiCall = new ApiCall(new System.Net.Http.HttpClient());
				var response = await apiCall.ImportHistory(jwt, mailIds);
				if (response.Status == HttpStatusCode.OK)
				{
					foreach (KeyValuePair<string, bool> result in response.Result)
					{
						results.Add(result.Key, result.Value);
					}
				}
				else
				{
					DI.Resolve<NLog.ILogger>().Error("Error getting import history for mailIds: " + response.GetErrorMessage());
				}
			}
			return results;
		}

		public static async Task<DateTime?> GetLastCheckedMailDate()
		{
			try
			{
				string jwt = TokenCache.GetJwt();
				ApiCall apiCall = new ApiCall(new System.Net.Http.HttpClient());
				GetLastCheckedMailDateResponse response = await apiCall.GetLastCheckedMailDate(jwt);
				if (response.Status == HttpStatusCode.OK)
				{
					return response.Result;
				}
				DI.Resolve<NLog.ILogger>().Error(response.GetErrorMessage());
				// A non-OK response gives null while an exception is rethrown, so callers see two
				// different failure signals.
				return null;
			}
			catch (Exception ex)
			{
				DI.Resolve<NLog.ILogger>().Error(ex, "Error getting LastCheckedMailDate.");
				throw;
			}
		}

		public static async Task UpdateLastCheckedMailDate()
		{
			try
			{
				string jwt = TokenCache.GetJwt();
				ApiCall apiCall = new ApiCall(new System.Net.Http.HttpClient());
				// Sends the local current time. A non-OK response is only logged, not thrown.
				UpdateLastCheckedMailDateResponse response = await apiCall.UpdateLastCheckedMailDate(jwt, DateTime.Now);
				if (response.Status != HttpStatusCode.OK)
				{
					DI.Resolve<NLog.ILogger>().Error("Error updating LastCheckedMailDate: " + response.GetErrorMessage());
				}
			}
			catch (Exception ex)
			{
				DI.Resolve<NLog.ILogger>().Error(ex, "Error updating LastCheckedMailDate.");
				throw;
			}
		}

		public static async Task SetImportHistoryForMails(List<Email> mails)
		{
			try
			{
				if (mails.Count > 0)
				{
					List<string> mailHashes = new List<string>();
					foreach (Email mail in mails)
					{
						// The mail's Id is the key that is sent to the server and then looked up
						// in the detailed history.
						mailHashes.Add(mail.Id);
					}

					Dictionary<string, ImportHistory> importHistories = await GetImportHistoryDetailedForMails(mailHashes);
					foreach (Email mail in mails)
					{
						importHistories.TryGetValue(mail.Id, out var importHistory);
						// Mails without an entry keep their existing ImportHistory values.
						if (importHistory != null)
						{
							mail.ImportHistory.HasBeenImportedBefore = importHistory.HasBeenImportedBefore;
							mail.ImportHistory.ImportedToScanMacsWithoutDossier =
								importHistory.ImportedToScanMacsWithoutDossier;
							if (mail.ImportHistory.HasBeenImportedBefore)
							{
								// The icon is only ever set here and never cleared, so a mail that
								// was not imported keeps whatever icon it had.
								mail.ImportHistory.StatusIcon = "✔";
							}
							mail.ImportHistory.ImportedToDossiers = importHistory.ImportedToDossiers;
							// Computed last so the tooltip reflects the fields assigned just
							// above.
							mail.ImportHistory.Tooltip = mail.ImportHistory.GetTooltip();
						}
					}
				}
			}
			catch (Exception ex)
			{
				DI.Resolve<NLog.ILogger>().Error(ex, "Error setting ImportHistoryDetailed for mails.");
				throw;
			}
		}

		private static async Task<Dictionary<string, ImportHistory>> GetImportHistoryDetailedForMails(List<string> mailIds)
		{
			Dictionary<string, ImportHistory> results = new Dictionary<string, ImportHistory>();
			if (mailIds.Count > 0)
			{
				string jwt = TokenCache.GetJwt();
				ApiCall apiCall = new ApiCall(new System.Net.Http.HttpClient());
				var response = await apiCall.ImportHistoryDetailed(jwt, mailIds);
				if (response.Status == HttpStatusCode.OK)
				{
					foreach (KeyValuePair<string, ImportHistory> result in response.Result)
					{
						results.Add(result.Key, result.Value);
					}
				}
				else
				{
					DI.Resolve<NLog.ILogger>().Error("Error getting import history for mailIds: " + response.GetErrorMessage());
				}
			}
			return results;
		}
	}
}
