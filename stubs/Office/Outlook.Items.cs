// Stand-in for Outlook's items (Microsoft.Office.Interop.Outlook): mail, appointment and meeting
// items with their user properties, recipients, address entries and MAPI property accessors. The
// body of each item is a Word document (Word.cs), as in Outlook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// What Outlook's item types share (the PIA repeats these members on each item interface).
    /// </summary>
    public abstract partial class OutlookItem
    {
        private Inspector _inspector;

        internal OutlookItem(Application application)
        {
            Application = application;
            Document = new Word.Document(application.WordApplication);
            UserProperties = new UserProperties();
            Recipients = new Recipients();
            PropertyAccessor = new PropertyAccessor();
        }

        internal Word.Document Document { get; private set; }

        /// <summary>The caption's item kind: "Message", "Appointment" or "Meeting".</summary>
        internal abstract string Kind { get; }

        internal abstract OlDefaultFolders SaveFolder { get; }

        public Application Application { get; private set; }

        public string Subject { get; set; } = string.Empty;

        /// <summary>The body's text: the text of its Word document.</summary>
        public virtual string Body
        {
            get { return Document.Text; }
            set { Document.SetText(value); }
        }

        public string Companies { get; set; } = string.Empty;

        /// <summary>Empty until the item is saved or sent.</summary>
        public string EntryID { get; private set; } = string.Empty;

        /// <summary>The folder the item is in, once saved or sent.</summary>
        public object Parent { get; private set; }

        public UserProperties UserProperties { get; private set; }

        public Recipients Recipients { get; private set; }

        public PropertyAccessor PropertyAccessor { get; private set; }

        /// <summary>The item's inspector (opened by Display).</summary>
        public Inspector GetInspector => _inspector ?? (_inspector = new Inspector(this));

        /// <summary>
        /// Opens the item's inspector (or activates it when already open): registered in
        /// Application.Inspectors, made active, NewInspector raised. Modal is not honoured.
        /// </summary>
        public void Display(object Modal = null)
        {
            var inspector = GetInspector;
            if (Application.Inspectors.Items.Contains(inspector))
            {
                inspector.Activate();
                return;
            }
            Application.Open(inspector);
        }

        /// <summary>Stores the item in its default folder (Drafts, Calendar) and gives it an EntryID.</summary>
        public void Save()
        {
            if (Parent == null)
            {
                MoveTo(SaveFolder);
            }
        }

        /// <summary>Saves unless olDiscard (olPromptForSave saves: no one answers), then closes the inspector.</summary>
        public void Close(OlInspectorClose SaveMode)
        {
            if (SaveMode != OlInspectorClose.olDiscard)
            {
                Save();
            }
            CloseInspector();
        }

        /// <summary>Raises Application.ItemSend; unless cancelled, files the item as sent and closes its inspector.</summary>
        public void Send()
        {
            if (Application.RaiseItemSend(this))
            {
                return;
            }
            OnSent();
            CloseInspector();
        }

        internal abstract void OnSent();

        internal void CloseInspector()
        {
            if (_inspector != null)
            {
                Application.Close(_inspector);
            }
        }

        internal void MoveTo(OlDefaultFolders folderType)
        {
            var folder = Application.Session.GetDefaultFolder(folderType);
            var current = Parent as MAPIFolder;
            if (current != null)
            {
                current.Items.List.Remove(this);
            }
            folder.Items.List.Add(this);
            Parent = folder;
            if (EntryID.Length == 0)
            {
                EntryID = "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant() + Guid.NewGuid().ToString("N").ToUpperInvariant();
            }
        }
    }

    /// <summary>
    /// A mail. HTMLBody gives what was set until the text is changed through Word (or Body), then
    /// HTML rebuilt from the document text.
    /// </summary>
    public partial class MailItem : OutlookItem
    {
        private string _html = string.Empty;
        private bool _htmlStale;

        internal MailItem(Application application) : base(application)
        {
            Document.Changed += () => _htmlStale = true;
        }

        internal override string Kind => "Message";

        internal override OlDefaultFolders SaveFolder => OlDefaultFolders.olFolderDrafts;

        public override string Body
        {
            get { return base.Body; }
            set
            {
                base.Body = value;
                _htmlStale = true;
            }
        }

        /// <summary>Setting stores the HTML and gives the document its text (tags stripped, entities decoded).</summary>
        public string HTMLBody
        {
            get
            {
                if (_htmlStale)
                {
                    _html = Document.ToHtml();
                    _htmlStale = false;
                }
                return _html;
            }
            set
            {
                _html = value ?? string.Empty;
                Document.LoadHtml(_html);
                _htmlStale = false;
            }
        }

        public bool Sent { get; private set; }

        internal override void OnSent()
        {
            Sent = true;
            MoveTo(OlDefaultFolders.olFolderSentMail);
        }
    }

    public partial class AppointmentItem : OutlookItem
    {
        private DateTime _start;
        private DateTime _end;

        /// <summary>Starts at the next half hour for 30 minutes in the machine's time zone.</summary>
        internal AppointmentItem(Application application) : base(application)
        {
            var now = DateTime.Now;
            _start = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute < 30 ? 30 : 0, 0).AddHours(now.Minute < 30 ? 0 : 1);
            _end = _start.AddMinutes(30);
            StartTimeZone = EndTimeZone = application.TimeZones.CurrentTimeZone;
            Recipients.DefaultType = (int)OlMeetingRecipientType.olRequired;
        }

        internal override string Kind => MeetingStatus == OlMeetingStatus.olNonMeeting ? "Appointment" : "Meeting";

        internal override OlDefaultFolders SaveFolder => OlDefaultFolders.olFolderCalendar;

        public string Location { get; set; } = string.Empty;

        public OlMeetingStatus MeetingStatus { get; set; }

        /// <summary>Local time; moving the start keeps the duration.</summary>
        public DateTime Start
        {
            get { return _start; }
            set
            {
                var duration = _end - _start;
                _start = value;
                _end = value + duration;
            }
        }

        /// <summary>Local time.</summary>
        public DateTime End
        {
            get { return _end; }
            set { _end = value; }
        }

        /// <summary>Minutes from Start to End; setting moves End.</summary>
        public int Duration
        {
            get { return (int)(_end - _start).TotalMinutes; }
            set { _end = _start.AddMinutes(value); }
        }

        /// <summary>The zones Start and End are shown in; changing one keeps the moment, not the wall time.</summary>
        public TimeZone StartTimeZone { get; set; }

        public TimeZone EndTimeZone { get; set; }

        public DateTime StartInStartTimeZone
        {
            get { return Convert(_start, TimeZoneInfo.Local, StartTimeZone.Info); }
            set { Start = Convert(value, StartTimeZone.Info, TimeZoneInfo.Local); }
        }

        public DateTime EndInEndTimeZone
        {
            get { return Convert(_end, TimeZoneInfo.Local, EndTimeZone.Info); }
            set { End = Convert(value, EndTimeZone.Info, TimeZoneInfo.Local); }
        }

        private static DateTime Convert(DateTime time, TimeZoneInfo from, TimeZoneInfo to)
        {
            return DateTime.SpecifyKind(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(time, DateTimeKind.Unspecified), from, to), DateTimeKind.Unspecified);
        }

        /// <summary>The appointment stays in the calendar; the request goes to Sent Items as a MeetingItem.</summary>
        internal override void OnSent()
        {
            Save();
            var request = new MeetingItem(this);
            request.OnSent();
        }
    }

    /// <summary>A meeting request made by sending an appointment (found in Sent Items).</summary>
    public partial class MeetingItem : OutlookItem
    {
        private readonly AppointmentItem _appointment;

        internal MeetingItem(AppointmentItem appointment) : base(appointment.Application)
        {
            _appointment = appointment;
            Subject = appointment.Subject;
            Body = appointment.Body;
            foreach (var recipient in appointment.Recipients)
            {
                Recipients.Add(recipient.Name + (string.IsNullOrEmpty(recipient.Address) ? "" : " <" + recipient.Address + ">")).Type = recipient.Type;
            }
        }

        internal override string Kind => "Meeting";

        internal override OlDefaultFolders SaveFolder => OlDefaultFolders.olFolderDrafts;

        public bool Sent { get; private set; }

        /// <summary>The appointment it was made from; AddToCalendar saves it there.</summary>
        public AppointmentItem GetAssociatedAppointment(bool AddToCalendar)
        {
            if (AddToCalendar)
            {
                _appointment.Save();
            }
            return _appointment;
        }

        internal override void OnSent()
        {
            Sent = true;
            MoveTo(OlDefaultFolders.olFolderSentMail);
        }
    }

    public partial class UserProperties : IEnumerable<UserProperty>
    {
        private readonly List<UserProperty> _properties = new List<UserProperty>();

        internal UserProperties()
        {
        }

        public int Count => _properties.Count;

        /// <summary>By 1-based index, or by name (ignoring case; null when absent).</summary>
        public UserProperty this[object Index]
        {
            get
            {
                var name = Index as string;
                return name != null ? Find(name) : _properties[System.Convert.ToInt32(Index) - 1];
            }
        }

        /// <summary>Adds a property of Type with its empty value; an existing name gives the existing one.</summary>
        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            var property = Find(Name);
            if (property == null)
            {
                property = new UserProperty(this, Name, Type);
                _properties.Add(property);
            }
            return property;
        }


        private UserProperty Find(string name)
        {
            return _properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal void Remove(UserProperty property)
        {
            _properties.Remove(property);
        }

        public IEnumerator<UserProperty> GetEnumerator()
        {
            return _properties.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public partial class UserProperty
    {
        private readonly UserProperties _owner;

        internal UserProperty(UserProperties owner, string name, OlUserPropertyType type)
        {
            _owner = owner;
            Name = name;
            Type = type;
            switch (type)
            {
                case OlUserPropertyType.olYesNo:
                    Value = false;
                    break;
                case OlUserPropertyType.olText:
                case OlUserPropertyType.olKeywords:
                    Value = string.Empty;
                    break;
                case OlUserPropertyType.olNumber:
                case OlUserPropertyType.olCurrency:
                case OlUserPropertyType.olPercent:
                    Value = 0.0;
                    break;
                case OlUserPropertyType.olInteger:
                case OlUserPropertyType.olDuration:
                    Value = 0;
                    break;
                case OlUserPropertyType.olDateTime:
                    Value = new DateTime(4501, 1, 1);
                    break;
            }
        }

        public string Name { get; private set; }

        public OlUserPropertyType Type { get; private set; }

        public object Value { get; set; }

        public void Delete()
        {
            _owner.Remove(this);
        }
    }

    public partial class Recipients : IEnumerable<Recipient>
    {
        private readonly List<Recipient> _recipients = new List<Recipient>();

        internal Recipients()
        {
        }

        internal int DefaultType { get; set; } = (int)OlMailRecipientType.olTo;

        public int Count => _recipients.Count;

        /// <summary>By 1-based index or display name.</summary>
        public Recipient this[object Index]
        {
            get
            {
                var name = Index as string;
                return name != null ? _recipients.FirstOrDefault(r => r.Name == name) : _recipients[System.Convert.ToInt32(Index) - 1];
            }
        }

        /// <summary>
        /// Adds "Ann Lee &lt;ann@acme.test&gt;" (name and address), a bare address (both the same) or
        /// a bare name (no address: unresolved). The type is To (Required for meetings).
        /// </summary>
        public Recipient Add(string Name)
        {
            var text = (Name ?? string.Empty).Trim();
            var m = Regex.Match(text, @"^""?([^""<]*?)""?\s*<([^>]+)>$");
            string name = text, address = text.Contains("@") ? text : string.Empty;
            if (m.Success)
            {
                address = m.Groups[2].Value.Trim();
                name = m.Groups[1].Value.Trim().Length > 0 ? m.Groups[1].Value.Trim() : address;
            }
            var recipient = new Recipient(this, name, address) { Type = DefaultType };
            _recipients.Add(recipient);
            return recipient;
        }

        internal void Remove(Recipient recipient)
        {
            _recipients.Remove(recipient);
        }

        public IEnumerator<Recipient> GetEnumerator()
        {
            return _recipients.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public partial class Recipient
    {
        internal const string SmtpAddressTag = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
        private readonly Recipients _owner;

        internal Recipient(Recipients owner, string name, string address)
        {
            _owner = owner;
            Name = name;
            Address = address;
            AddressEntry = new AddressEntry(name, address, "SMTP");
            PropertyAccessor = new PropertyAccessor(tag => tag == SmtpAddressTag ? SmtpAddress : null);
        }

        public string Name { get; private set; }

        /// <summary>The SMTP address, or the Exchange (X.500) address of an Exchange user.</summary>
        public string Address { get; private set; }

        /// <summary>An OlMailRecipientType (or OlMeetingRecipientType) value.</summary>
        public int Type { get; set; }

        public bool Resolved => !string.IsNullOrEmpty(Address);

        public AddressEntry AddressEntry { get; private set; }

        public PropertyAccessor PropertyAccessor { get; private set; }

        private string SmtpAddress
        {
            get
            {
                var user = AddressEntry.GetExchangeUser();
                return user != null ? user.PrimarySmtpAddress : Resolved ? Address : null;
            }
        }

        public void Delete()
        {
            _owner.Remove(this);
        }

        /// <summary>
        /// Stand-in only: makes this recipient an Exchange user whose primary SMTP address is
        /// PrimarySmtpAddress; Address becomes its Exchange (X.500) address.
        /// </summary>
        public ExchangeUser MakeExchangeUser(string PrimarySmtpAddress)
        {
            Address = "/o=ExchangeLabs/ou=Exchange Administrative Group (FYDIBOHF23SPDLT)/cn=Recipients/cn=" + PrimarySmtpAddress.Split('@')[0];
            var user = new ExchangeUser(Name, Address, PrimarySmtpAddress);
            AddressEntry = new AddressEntry(Name, Address, "EX") { ExchangeUser = user };
            return user;
        }
    }

    public partial class AddressEntry
    {
        internal AddressEntry(string name, string address, string type)
        {
            Name = name;
            Address = address;
            Type = type;
        }

        internal ExchangeUser ExchangeUser { get; set; }

        public string Name { get; private set; }

        public string Address { get; private set; }

        /// <summary>"SMTP" or "EX".</summary>
        public string Type { get; private set; }

        /// <summary>The Exchange user behind the entry, or null for an SMTP entry.</summary>
        public ExchangeUser GetExchangeUser()
        {
            return ExchangeUser;
        }
    }

    public partial class ExchangeUser : AddressEntry
    {
        internal ExchangeUser(string name, string address, string primarySmtpAddress) : base(name, address, "EX")
        {
            PrimarySmtpAddress = primarySmtpAddress;
            ExchangeUser = this;
        }

        public string PrimarySmtpAddress { get; private set; }
    }

    /// <summary>MAPI properties by schema name; an unset property reads as null.</summary>
    public partial class PropertyAccessor
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly Func<string, object> _computed;

        internal PropertyAccessor(Func<string, object> computed = null)
        {
            _computed = computed;
        }

        public object GetProperty(string SchemaName)
        {
            var computed = _computed == null ? null : _computed(SchemaName);
            if (computed != null)
            {
                return computed;
            }
            lock (_values)
            {
                object value;
                return _values.TryGetValue(SchemaName, out value) ? value : null;
            }
        }

        public void SetProperty(string SchemaName, object Value)
        {
            lock (_values)
            {
                _values[SchemaName] = Value;
            }
        }
    }
}
