/*
 * Keeps a shared count of finished against total import actions and shows it in the transfer
 * dialog's main progress text. Start sets the total to the number of cached AssignDtos, each
 * IncrementProgress adds one, and Stop zeroes both without refreshing the text.
 */
using System.Threading.Tasks;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.UI;

namespace Valrarix.Aktenfinder.MailImport
{
	public static class ImportProgressUpdater
	{

		private static readonly object Lock = new object();

		private static double _totalActions;
		private static double _finishedActions;

		public static async Task Start()
		{
			ResetValues();
			lock (Lock)
			{
				_totalActions = AssignDtoCache.GetAllDtos().Count;
				_finishedActions = 0;
			}

			await UpdateProgressBar();
		}

		public static void Stop()
		{
			ResetValues();
		}

		public static async Task IncrementProgress()
		{
			lock (Lock)
			{
				_finishedActions++;
			}

			await UpdateProgressBar();
		}

		private static void ResetValues()
		{
			lock (Lock)
			{
				_totalActions = 0;
				_finishedActions = 0;
			}
		}

		private static async Task UpdateProgressBar()
		{
			// Whole-number doubles print without decimals, for example "Importiere E-Mails
			// (3/10)...".
			await ViewManager.TransferDialogView.UpdateProgressBarMain($"Importiere E-Mails ({_finishedActions}/{_totalActions})...");
		}
	}
}
