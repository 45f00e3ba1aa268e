namespace Valrarix.Aktenfinder.UI
{
	/// <summary>
	/// Helper for managing the views used
	/// in the outlook add-in
	/// </summary>
	internal static class ViewManager
	{
		/// <summary>
		/// Stores the login view
		/// </summary>
		public static Views.Login.LoginView LoginView;

		/// <summary>
		/// Handle to the transfer dialog
		/// </summary>
		public static Views.TransferDialog.TransferDialogView TransferDialogView;

		/// <summary>
		/// Handle to the mail transfer dialog
		/// </summary>
		public static Views.CustomDialogs.MailTransferDialogView MailTransferDialogView;

		/// <summary>
		/// Handle to the settings modal
		/// </summary>
		public static Views.Settings.SettingsView SettingsView;

		/// <summary>
		/// Shows the mail transfer dialog or activates it if it is already open
		/// </summary>
		public static void ShowMailTransferDialogView()
		{
			// Only one mail transfer dialog exists at a time; the field is never cleared here, so
			// a closed window must reset it elsewhere.
			if (MailTransferDialogView == null)
			{
				MailTransferDialogView = new Views.CustomDialogs.MailTransferDialogView();
				MailTransferDialogView.Show();
			}
			else
				MailTransferDialogView.Activate();
		}

		public static void ShowSettingsView()
		{
			// The same single-instance rule applies: reuse and activate an existing settings view
			// instead of opening a second one.
			if (SettingsView != null)
			{
				SettingsView.Activate();
			}
			else
			{
				SettingsView = new Views.Settings.SettingsView();
				SettingsView.Show();
			}
		}
	}
}
