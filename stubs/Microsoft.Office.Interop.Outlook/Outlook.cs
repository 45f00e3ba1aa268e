// Stand-in for Outlook's primary interop assembly (Microsoft.Office.Interop.Outlook), which only an
// installed Outlook provides. It holds the members, events and enum values the Outlook add-in
// (002) calls, as plain classes that keep Outlook's state in memory: stores with their default
// folders, mails with recipients, attachments, MAPI and user properties, categories and accounts.
// Collections are 1-based like Outlook's. MailItem.SaveAs writes a real .msg (MsgKit) or a Word
// document (.docx, Open XML SDK); Attachment.SaveAsFile writes the attachment's bytes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlSaveAsType { olMSG = 3, olDoc = 4 }

    public enum OlFlagIcon { olBlueFlagIcon = 5 }

    public enum OlDefaultFolders { olFolderDeletedItems = 3, olFolderSentMail = 5 }

    public enum OlCategoryColor { olCategoryColorBlue = 8, olCategoryColorDarkBlue = 23 }

    public enum OlMailRecipientType { olTo = 1, olCC = 2, olBCC = 3 }

    public enum OlBodyFormat { olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }

    public enum OlUserPropertyType { olText = 1, olInteger = 20 }

    public enum OlFormatText { olFormatTextText = 1 }

    public enum OlFormatInteger { olFormatIntegerPlain = 1 }

    public enum OlExchangeStoreType { olNotExchange = 3 }

    public enum OlItemType { olMailItem = 0 }

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);

    public delegate void ItemsEvents_ItemAddEventHandler(object Item);

    public class Application
    {
        public Application()
        {
            Session = new NameSpace(this);
        }

        public NameSpace Session { get; }

        /// <summary>Raised by MailItem.Send before the mail leaves; Cancel keeps it unsent.</summary>
        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        public NameSpace GetNamespace(string Type)
        {
            if (Type != "MAPI") throw new COMException("Unknown namespace type '" + Type + "'.");
            return Session;
        }

        /// <summary>
        /// ItemType is ignored: every call gives a MailItem bound to this Application, whereas
        /// Outlook creates an item of the requested type.
        /// </summary>
        public object CreateItem(OlItemType ItemType) => new MailItem { Application = this };

        internal bool RaiseItemSend(MailItem mailItem)
        {
            bool cancel = false;
            ItemSend?.Invoke(mailItem, ref cancel);
            return !cancel;
        }
    }

    public class Explorer
    {
        public Selection Selection { get; } = new Selection();
    }

    public class Inspector
    {
        public object CurrentItem { get; internal set; }
    }

    /// <summary>1-based collection as Outlook's; an index is a position or an item's name.</summary>
    public class OutlookCollection<T> : IEnumerable where T : class
    {
        protected readonly List<T> List = new List<T>();

        public int Count => List.Count;

        /// <summary>
        /// An int index is a 1-based position, and any other index is matched as a string against
        /// the item's name. A name that matches nothing gives null in this stub, where Outlook
        /// raises an error.
        /// </summary>
        public T this[object Index]
        {
            get
            {
                if (Index is int position) return List[position - 1];
                return List.FirstOrDefault(x => NameOf(x) == Index as string);
            }
        }

        public IEnumerator GetEnumerator() => List.GetEnumerator();

        internal void Add(T item) => List.Add(item);

        internal bool Remove(T item) => List.Remove(item);

        protected virtual string NameOf(T item) => null;
    }

    public class Selection : OutlookCollection<object>
    {
    }

    public class NameSpace
    {
        internal NameSpace(Application application)
        {
            Application = application;
        }

        public Application Application { get; }

        public Stores Stores { get; } = new Stores();

        public Categories Categories { get; } = new Categories();

        public Accounts Accounts { get; } = new Accounts();

        /// <summary>Adds a store (a .pst path in Outlook) named after the file.</summary>
        public void AddStore(object Store)
        {
            Stores.Add(new Store(Path.GetFileNameWithoutExtension(Store.ToString().Split('\\', '/').Last())));
        }
    }

    public class Stores : OutlookCollection<Store>
    {
        protected override string NameOf(Store item) => item.DisplayName;
    }

    public class Store
    {
        private readonly Dictionary<OlDefaultFolders, Folder> _defaultFolders = new Dictionary<OlDefaultFolders, Folder>();

        public Store(string displayName)
        {
            DisplayName = displayName;
        }

        public string StoreID { get; } = Guid.NewGuid().ToString("N").ToUpperInvariant();

        public string DisplayName { get; }

        /// <summary>A store here is a local one (a .pst in Outlook), never an Exchange mailbox.</summary>
        public OlExchangeStoreType ExchangeStoreType => OlExchangeStoreType.olNotExchange;

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            if (!_defaultFolders.TryGetValue(FolderType, out var folder))
            {
                var name = FolderType switch
                {
                    OlDefaultFolders.olFolderDeletedItems => "Gelöschte Elemente",
                    OlDefaultFolders.olFolderSentMail => "Gesendete Elemente",
                    _ => "Posteingang"
                };
                folder = new Folder(this, name);
                _defaultFolders[FolderType] = folder;
            }

            return folder;
        }
    }

    public class Accounts : OutlookCollection<Account>
    {
        public new void Add(Account account) => base.Add(account);

        protected override string NameOf(Account item) => item.DisplayName;
    }

    public class Account
    {
        public string DisplayName { get; set; }

        public string SmtpAddress { get; set; }

        public Store DeliveryStore { get; set; }

        public Recipient CurrentUser { get; set; }
    }

    public class Categories : OutlookCollection<Category>
    {
        /// <summary>
        /// Color and ShortcutKey are ignored, so the category has no colour here, while Outlook
        /// gives it the colour passed in.
        /// </summary>
        public Category Add(string Name, object Color = null, object ShortcutKey = null)
        {
            var category = new Category { Name = Name };
            base.Add(category);
            return category;
        }

        protected override string NameOf(Category item) => item.Name;
    }

    public class Category
    {
        public string Name { get; internal set; }
    }

    public class MAPIFolder
    {
        internal MAPIFolder(Store store, string name)
        {
            Store = store;
            Name = name;
            Items = new Items(this);
        }

        public string Name { get; }

        public Store Store { get; }

        public Items Items { get; }

        public string FolderPath => "\\\\" + Store.DisplayName + "\\" + Name;
    }

    public class Folder : MAPIFolder
    {
        internal Folder(Store store, string name) : base(store, name)
        {
        }
    }

    public class Items : OutlookCollection<object>
    {
        private static readonly Regex Condition = new Regex(@"^\s*\[(?<property>\w+)\]\s*(?<operator>>=|<=|<>|=|>|<)\s*'(?<value>[^']*)'\s*$");

        private readonly MAPIFolder _folder;

        internal Items(MAPIFolder folder)
        {
            _folder = folder;
        }

        public event ItemsEvents_ItemAddEventHandler ItemAdd;

        /// <summary>
        /// Keeps the items that meet every condition of a Jet filter such as
        /// "[CreationTime] >= '01.12.2026 10:00' AND [CreationTime] &lt;= '13.12.2026 12:00'"; dates
        /// are read in the current culture, as Outlook does.
        /// </summary>
        public Items Restrict(string Filter)
        {
            // Only conditions joined by AND are split. OR, NOT or parentheses leave a part that
            // fails the pattern and throws, while Outlook's Jet filters accept them.
            var conditions = Regex.Split(Filter, @"\s+AND\s+", RegexOptions.IgnoreCase).Select(c => Condition.Match(c)).ToList();
            if (conditions.Any(c => !c.Success)) throw new COMException("Cannot parse condition. Error at \"" + Filter + "\".");

            var result = new Items(_folder);
            foreach (var item in List.Where(item => conditions.All(c => Meets(item, c))))
            {
                result.List.Add(item);
            }

            return result;
        }

        private static bool Meets(object item, Match condition)
        {
            // The property is looked up by its .NET name on the item's class, so only properties
            // defined here can be filtered. A DateTime is compared as a date and anything else as
            // a case-insensitive string, so numbers compare as text ("10" sorts before "9"),
            // unlike Outlook.
            var property = item.GetType().GetProperty(condition.Groups["property"].Value);
            if (property == null) throw new COMException("The property \"" + condition.Groups["property"].Value + "\" in the condition is not valid.");
            var value = property.GetValue(item);
            var comparison = value is DateTime date
                ? date.CompareTo(DateTime.Parse(condition.Groups["value"].Value, CultureInfo.CurrentCulture))
                : string.Compare(Convert.ToString(value), condition.Groups["value"].Value, StringComparison.OrdinalIgnoreCase);
            switch (condition.Groups["operator"].Value)
            {
                case ">=": return comparison >= 0;
                case "<=": return comparison <= 0;
                case ">": return comparison > 0;
                case "<": return comparison < 0;
                case "<>": return comparison != 0;
                default: return comparison == 0;
            }
        }

        internal void AddItem(MailItem mailItem)
        {
            List.Add(mailItem);
            ItemAdd?.Invoke(mailItem);
        }
    }

    public class MailItem
    {
        /// <summary>Outlook's "none" date for a mail that was not sent or received.</summary>
        private static readonly DateTime NoDate = new DateTime(4501, 1, 1);

        public Application Application { get; set; }

        public string EntryID { get; private set; }

        public DateTime CreationTime { get; set; } = DateTime.Now;

        public DateTime ReceivedTime { get; set; } = NoDate;

        public DateTime SentOn { get; set; } = NoDate;

        public string Subject { get; set; }

        public string Body { get; set; }

        public OlBodyFormat BodyFormat { get; set; } = OlBodyFormat.olFormatHTML;

        public string ConversationIndex { get; set; } = Guid.NewGuid().ToString("N").ToUpperInvariant();

        public string SenderName { get; set; }

        public string SenderEmailAddress { get; set; }

        /// <summary>"SMTP" or, for an Exchange sender, "EX".</summary>
        public string SenderEmailType { get; set; } = "SMTP";

        public string SentOnBehalfOfName { get; set; }

        public Account SendUsingAccount { get; set; }

        public string Categories { get; set; }

        public OlFlagIcon FlagIcon { get; set; }

        public string FlagRequest { get; set; }

        public Recipients Recipients { get; } = new Recipients();

        public Attachments Attachments { get; } = new Attachments();

        public UserProperties UserProperties { get; } = new UserProperties();

        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();

        /// <summary>The folder that holds the mail, null while it is in none.</summary>
        public object Parent { get; private set; }

        public string To => RecipientNames(OlMailRecipientType.olTo);

        public string CC => RecipientNames(OlMailRecipientType.olCC);

        /// <summary>
        /// Empty in this stub: nothing is stored and Parent and EntryID stay unset, whereas
        /// Outlook's Save writes the item to its folder (Drafts for a new mail) and gives it an
        /// EntryID.
        /// </summary>
        public void Save()
        {
        }

        /// <summary>Moves the mail into the folder, which raises the folder's ItemAdd.</summary>
        public MailItem Move(MAPIFolder DestFldr)
        {
            (Parent as MAPIFolder)?.Items.Remove(this);
            Parent = DestFldr;
            EntryID ??= Guid.NewGuid().ToString("N").ToUpperInvariant() + Guid.NewGuid().ToString("N").ToUpperInvariant();
            DestFldr.Items.AddItem(this);
            return this;
        }

        /// <summary>
        /// Raises Application.ItemSend; unless cancelled, the mail is dated and lands in the Sent
        /// Items of the sending account's store.
        /// </summary>
        public void Send()
        {
            if (!Application.RaiseItemSend(this)) return;

            SentOn = DateTime.Now;
            var store = SendUsingAccount?.DeliveryStore ?? Application.Session.Stores[1];
            Move(store.GetDefaultFolder(OlDefaultFolders.olFolderSentMail));
        }

        /// <summary>Outlook moves a deleted mail into Deleted Items and removes it from there.</summary>
        public void Delete()
        {
            var folder = Parent as MAPIFolder;
            if (folder == null) return;
            var deletedItems = folder.Store.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);
            if (folder == deletedItems)
            {
                folder.Items.Remove(this);
                Parent = null;
            }
            else
            {
                Move(deletedItems);
            }
        }

        public void SaveAs(string Path, object Type = null)
        {
            switch (Type is OlSaveAsType saveAsType ? saveAsType : OlSaveAsType.olMSG)
            {
                case OlSaveAsType.olMSG:
                    SaveAsMsg(Path);
                    break;
                case OlSaveAsType.olDoc:
                    SaveAsDocument(Path);
                    break;
            }
        }

        private void SaveAsMsg(string path)
        {
            using (var email = new MsgKit.Email(new MsgKit.Sender(SenderEmailAddress ?? string.Empty, SenderName ?? string.Empty), Subject ?? string.Empty))
            {
                foreach (Recipient recipient in Recipients)
                {
                    switch ((OlMailRecipientType)recipient.Type)
                    {
                        case OlMailRecipientType.olCC:
                            email.Recipients.AddCc(recipient.Address, recipient.Name);
                            break;
                        case OlMailRecipientType.olBCC:
                            email.Recipients.AddBcc(recipient.Address, recipient.Name);
                            break;
                        default:
                            email.Recipients.AddTo(recipient.Address, recipient.Name);
                            break;
                    }
                }

                email.BodyText = Body ?? string.Empty;
                if (SentOn != NoDate) email.SentOn = SentOn.ToUniversalTime();
                if (ReceivedTime != NoDate) email.ReceivedOn = ReceivedTime.ToUniversalTime();
                if (PropertyAccessor.TryGet(PropertyAccessor.InternetMessageId, out var messageId)) email.InternetMessageId = (string)messageId;
                foreach (Attachment attachment in Attachments)
                {
                    email.Attachments.Add(new MemoryStream(attachment.Content), attachment.FileName);
                }

                email.Save(path);
            }
        }

        /// <summary>Writes the mail as Outlook prints it: the header lines, then the body.</summary>
        private void SaveAsDocument(string path)
        {
            var lines = new List<string>
            {
                "Von: " + SenderName + " <" + SenderEmailAddress + ">",
                "Gesendet: " + (SentOn != NoDate ? SentOn.ToString("g") : string.Empty),
                "An: " + To,
                "Cc: " + CC,
                "Betreff: " + Subject,
                string.Empty
            };
            lines.AddRange((Body ?? string.Empty).Replace("\r\n", "\n").Split('\n'));

            using (var document = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                var body = new Body(lines.Select(line => new Paragraph(new Run(new Text(line) { Space = SpaceProcessingModeValues.Preserve }))));
                document.AddMainDocumentPart().Document = new Document(body);
            }
        }

        private string RecipientNames(OlMailRecipientType type)
        {
            return string.Join("; ", Recipients.Cast<Recipient>().Where(r => r.Type == (int)type).Select(r => r.Name));
        }
    }

    public class Recipients : OutlookCollection<Recipient>
    {
        /// <summary>Adds a To recipient; a name with an @ is taken as its SMTP address.</summary>
        public Recipient Add(string Name)
        {
            // Nothing is resolved here: a name without @ gets a null address, whereas Outlook
            // resolves recipients against its address books.
            var recipient = new Recipient { Name = Name, Address = Name.Contains("@") ? Name : null };
            base.Add(recipient);
            return recipient;
        }

        protected override string NameOf(Recipient item) => item.Name;
    }

    public class Recipient
    {
        public string Name { get; set; }

        public string Address { get; set; }

        /// <summary>1 To, 2 CC, 3 BCC (OlMailRecipientType).</summary>
        public int Type { get; set; } = (int)OlMailRecipientType.olTo;

        public AddressEntry AddressEntry { get; set; } = new AddressEntry();

        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();
    }

    public class AddressEntry
    {
        /// <summary>"SMTP" or, for an Exchange entry, "EX".</summary>
        public string Type { get; set; } = "SMTP";

        public string Address { get; set; }

        /// <summary>The Exchange user of an "EX" entry, null for any other.</summary>
        public ExchangeUser GetExchangeUser() => Type == "EX" ? new ExchangeUser { Address = Address } : null;
    }

    public class ExchangeUser
    {
        public string Address { get; internal set; }
    }

    public class Attachments : OutlookCollection<Attachment>
    {
        /// <summary>Attaches a copy of the file (Outlook's attach by value).</summary>
        public Attachment Add(object Source)
        {
            var path = Source.ToString();
            var attachment = new Attachment(Path.GetFileName(path), File.ReadAllBytes(path));
            base.Add(attachment);
            return attachment;
        }

        protected override string NameOf(Attachment item) => item.FileName;
    }

    public class Attachment
    {
        /// <summary>PR_ATTACH_METHOD; 1 is an attachment by value.</summary>
        private const int AttachByValue = 1;

        internal Attachment(string fileName, byte[] content)
        {
            FileName = fileName;
            DisplayName = fileName;
            Content = content;
            PropertyAccessor.SetProperty(PropertyAccessor.AttachMethod, AttachByValue);
        }

        public string FileName { get; }

        public string DisplayName { get; set; }

        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();

        internal byte[] Content { get; }

        public void SaveAsFile(string Path) => File.WriteAllBytes(Path, Content);
    }

    public class UserProperties : OutlookCollection<UserProperty>
    {
        /// <summary>
        /// AddToFolderFields and DisplayFormat are ignored in this stub, while Outlook uses them to
        /// add the property to the folder's fields and to set how it is shown.
        /// </summary>
        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            var userProperty = this[Name];
            if (userProperty == null)
            {
                userProperty = new UserProperty(Name, Type);
                base.Add(userProperty);
            }

            return userProperty;
        }

        protected override string NameOf(UserProperty item) => item.Name;
    }

    public class UserProperty
    {
        private object _value;

        internal UserProperty(string name, OlUserPropertyType type)
        {
            Name = name;
            Type = type;
            _value = type == OlUserPropertyType.olInteger ? (object)0 : string.Empty;
        }

        public string Name { get; }

        public OlUserPropertyType Type { get; }

        public object Value
        {
            get => _value;
            set => _value = Type == OlUserPropertyType.olInteger ? (object)Convert.ToInt32(value) : Convert.ToString(value);
        }
    }

    /// <summary>MAPI properties by their proptag schema name.</summary>
    public class PropertyAccessor
    {
        public const string InternetMessageId = "http://schemas.microsoft.com/mapi/proptag/0x1035001F";
        public const string AttachMethod = "http://schemas.microsoft.com/mapi/proptag/0x37140003";

        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object GetProperty(string SchemaName)
        {
            if (TryGet(SchemaName, out var value)) return value;
            throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.");
        }

        public void SetProperty(string SchemaName, object Value) => _properties[SchemaName] = Value;

        internal bool TryGet(string schemaName, out object value) => _properties.TryGetValue(schemaName, out value);
    }
}
