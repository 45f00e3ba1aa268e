/*
 * Outlook category names for imported and not-imported mails, with the dark-blue category colour
 * and blue flag icon that go with the imported state.
 */
using Microsoft.Office.Interop.Outlook;

namespace Valrarix.Aktenfinder.MailImport {
    public static class ImportCategories {
        public const string CategoryNotImported = "Not imported";
        public const string CategoryImported = "Imported";
        public const OlCategoryColor CategoryImportedColour = OlCategoryColor.olCategoryColorDarkBlue;
        public const OlFlagIcon FlagImportedColour = OlFlagIcon.olBlueFlagIcon;
    }
}
