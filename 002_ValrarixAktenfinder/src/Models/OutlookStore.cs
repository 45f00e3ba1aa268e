/*
 * Describes one Outlook store with its display name, user addresses and monitor setting, and looks
 * up the live store by StoreId when it is needed.
 */
using Microsoft.Office.Interop.Outlook;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Outlook;
using System;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Components.DependencyInjection;
using Exception = System.Exception;

namespace Valrarix.Aktenfinder.Models
{
	public sealed class OutlookStore
	{
		public string StoreId { get; set; }
		public string DisplayName { get; set; }
		public string CurrentUserExAddress { get; set; }
		public string CurrentUserSmtpAddress { get; set; }

		public string DisplayNameTrimmed
		{
			get
			{
				return StringHelper.TrimStringToLength(this.DisplayName, 60, true);
			}
		}

		public MonitorSetting MonitorSetting { get; set; }

		public int MonitorSettingSelectedIndex => (int)MonitorSetting;

		public MAPIFolder GetDefaultFolder(OlDefaultFolders olDefaultFolder)
		{
			MAPIFolder folder = null;
			try
			{
				// The store is fetched again on each call rather than held, so only StoreId is
				// kept.
				Store store = OutlookService.GetStoreById(this.StoreId);
				if (store != null)
				{
					folder = store.GetDefaultFolder(olDefaultFolder);
				}
			}
			catch (Exception ex)
			{
				DI.Resolve<NLog.ILogger>().Error(ex, $"Error getting default folder '{olDefaultFolder}' for store '{DisplayName}'.");
			}
			// Returns null both when the store is not found and when the lookup throws, and the
			// exception is only logged.
			return folder;
		}
	}
}
