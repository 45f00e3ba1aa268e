/*
 * Gathers compile-time constants: display names, two transfer-dialog labels and a maximum file
 * path length.
 */
namespace Valrarix.GlobalConstants
{
    public static class Constants
    {
        /// <summary>
        /// Const values are copied into calling code when it compiles.
        /// </summary>
        public const string AddinName = "WM Smartmail";
        public const string ApplicationServerName = "Valrarix Application Server";
        public const string TransferDialogView_GeneralMailboxName = "Allgemeiner Posteingang";
        public const string TransferDialogView_NoRegisterNodes = "Keine Register vorhanden";
        public const int MaxFilePathLength = 240;
    }
}
