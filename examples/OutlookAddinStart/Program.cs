// Example: Outlook's part in starting the add-in, played on the Outlook stand-in. It makes the
// Application with a store, an account and a mail, creates the add-in and starts it as Outlook
// does, sends the mail (which raises ItemSend) and shuts the add-in down. The add-in's log on the
// console shows the wiring at work.
using Microsoft.Office.Interop.Outlook;
using Valrarix.Aktenfinder;

namespace OutlookAddinStart
{
    internal static class Program
    {
        private static void Main()
        {
            var application = new Application();
            var session = application.GetNamespace("MAPI");
            session.AddStore(@"C:\Users\anna\Documents\Outlook-Dateien\Kanzlei Adler.pst");
            var store = session.Stores[1];
            var account = new Account { DisplayName = store.DisplayName, SmtpAddress = "anna.adler@kanzlei-adler.example", DeliveryStore = store };
            session.Accounts.Add(account);

            var mail = (MailItem)application.CreateItem(OlItemType.olMailItem);
            mail.Subject = "Ihr Zeichen 12/24: Vollmacht";
            mail.Body = "Sehr geehrte Damen und Herren,\r\nanbei die Vollmacht.";
            mail.SendUsingAccount = account;
            mail.Recipients.Add("bernd.berger@example.org");

            var addIn = new ThisAddIn(application);
            addIn.OnStartup();
            mail.Send();
            addIn.OnShutdown();
        }
    }
}
