// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): the application with its
// inspectors, explorer, MAPI namespace, default folders and time zones, the enums and event
// delegates. The items (mail, appointment, meeting, recipients, user properties) are in
// Outlook.Items.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0, olAppointmentItem = 1, olContactItem = 2, olTaskItem = 3, olJournalItem = 4, olNoteItem = 5,
        olPostItem = 6, olDistributionListItem = 7, olMobileItemSMS = 11, olMobileItemMMS = 12
    }

    public enum OlUserPropertyType
    {
        olOutlookInternal = 0, olText = 1, olNumber = 3, olDateTime = 5, olYesNo = 6, olDuration = 7, olKeywords = 11,
        olPercent = 12, olCurrency = 14, olFormula = 18, olCombination = 19, olInteger = 20, olEnumeration = 21
    }

    public enum OlMeetingStatus
    {
        olNonMeeting = 0, olMeeting = 1, olMeetingReceived = 3, olMeetingCanceled = 5, olMeetingReceivedAndCanceled = 7
    }

    public enum OlDefaultFolders
    {
        olFolderDeletedItems = 3, olFolderOutbox = 4, olFolderSentMail = 5, olFolderInbox = 6, olFolderCalendar = 9,
        olFolderContacts = 10, olFolderJournal = 11, olFolderNotes = 12, olFolderTasks = 13, olFolderDrafts = 16,
        olPublicFoldersAllPublicFolders = 18, olFolderConflicts = 19, olFolderSyncIssues = 20,
        olFolderLocalFailures = 21, olFolderServerFailures = 22, olFolderJunk = 23, olFolderRssFeeds = 25,
        olFolderToDo = 28, olFolderManagedEmail = 29, olFolderSuggestedContacts = 30
    }

    public enum OlSearchScope
    {
        olSearchScopeCurrentFolder = 0, olSearchScopeAllFolders = 1, olSearchScopeAllOutlookItems = 2,
        olSearchScopeSubfolders = 3, olSearchScopeCurrentStore = 4
    }

    public enum OlInspectorClose { olSave = 0, olDiscard = 1, olPromptForSave = 2 }

    public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }

    public enum OlMeetingRecipientType { olOrganizer = 0, olRequired = 1, olOptional = 2, olResource = 3 }

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public delegate void InspectorEvents_10_CloseEventHandler();

    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_ItemSendEventHandler ItemSend;
    }

    public interface InspectorsEvents_Event
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_CloseEventHandler Close;
    }

    /// <summary>
    /// Outlook itself: open inspectors in activation order, one explorer, the MAPI store, and the
    /// Word instance that edits item bodies.
    /// </summary>
    public partial class Application : ApplicationEvents_11_Event
    {
        private readonly List<Inspector> _activation = new List<Inspector>();
        private Explorer _explorer;
        private NameSpace _session;

        public Application()
        {
            Inspectors = new Inspectors();
            TimeZones = new TimeZones();
            WordApplication = new Word.Application();
        }

        public string Version { get; set; } = "15.0.0.0";

        public Inspectors Inspectors { get; private set; }

        public TimeZones TimeZones { get; private set; }

        public NameSpace Session => _session ?? (_session = new NameSpace(this));

        internal Word.Application WordApplication { get; private set; }

        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        /// <summary>A new mail or appointment of this application; other item types are not stood in for.</summary>
        public object CreateItem(OlItemType ItemType)
        {
            switch (ItemType)
            {
                case OlItemType.olMailItem:
                    return new MailItem(this);
                case OlItemType.olAppointmentItem:
                    return new AppointmentItem(this);
                // Outlook's CreateItem also creates contacts, tasks, notes, posts and distribution
                // lists, but here every type except mail and appointment throws
                // NotSupportedException.
                default:
                    throw new NotSupportedException("CreateItem(" + ItemType + ") is not stood in for.");
            }
        }

        /// <summary>The last activated inspector that is still open, or null.</summary>
        public Inspector ActiveInspector()
        {
            return _activation.LastOrDefault();
        }

        public Explorer ActiveExplorer()
        {
            // The explorer is made on the first call, so this stub never returns null, whereas
            // Outlook returns null when no explorer window is open.
            return _explorer ?? (_explorer = new Explorer(this));
        }

        /// <summary>The active inspector, or the explorer when no inspector is open.</summary>
        public object ActiveWindow()
        {
            return (object)ActiveInspector() ?? ActiveExplorer();
        }

        public NameSpace GetNamespace(string Type)
        {
            if (!string.Equals(Type, "MAPI", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Only the MAPI namespace exists.", "Type");
            }
            return Session;
        }

        /// <summary>Raises ItemSend; true when a handler cancelled the send.</summary>
        internal bool RaiseItemSend(object item)
        {
            var cancel = false;
            var handler = ItemSend;
            if (handler != null)
            {
                handler(item, ref cancel);
            }
            return cancel;
        }

        internal void Open(Inspector inspector)
        {
            Inspectors.Items.Add(inspector);
            Activate(inspector);
            Inspectors.RaiseNewInspector(inspector);
        }

        internal void Activate(Inspector inspector)
        {
            if (!Inspectors.Items.Contains(inspector))
            {
                return;
            }
            _activation.Remove(inspector);
            _activation.Add(inspector);
            inspector.Item.Document.Activate();
        }

        /// <summary>Raises the inspector's Close (it is still the active one then) and drops it.</summary>
        internal void Close(Inspector inspector)
        {
            if (!Inspectors.Items.Contains(inspector))
            {
                return;
            }
            inspector.RaiseClose();
            Inspectors.Items.Remove(inspector);
            _activation.Remove(inspector);
            var active = ActiveInspector();
            WordApplication.ActiveDocument = active == null ? null : active.Item.Document;
        }
    }

    public partial class Inspectors : IEnumerable<Inspector>, InspectorsEvents_Event
    {
        internal readonly List<Inspector> Items = new List<Inspector>();

        internal Inspectors()
        {
        }

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public int Count => Items.Count;

        public Inspector this[object Index] => Items[Convert.ToInt32(Index) - 1];

        internal void RaiseNewInspector(Inspector inspector)
        {
            var handler = NewInspector;
            if (handler != null)
            {
                handler(inspector);
            }
        }

        public IEnumerator<Inspector> GetEnumerator()
        {
            return Items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>The window of one item.</summary>
    public partial class Inspector : InspectorEvents_10_Event
    {
        private InspectorEvents_10_CloseEventHandler _close;

        internal Inspector(OutlookItem item)
        {
            Item = item;
        }

        internal OutlookItem Item { get; private set; }

        public Application Application => Item.Application;

        public object CurrentItem => Item;

        /// <summary>"&lt;subject or Untitled&gt; - Message" (or Appointment / Meeting).</summary>
        public string Caption => (string.IsNullOrEmpty(Item.Subject) ? "Untitled" : Item.Subject) + " - " + Item.Kind;

        /// <summary>The Word document that edits the item's body.</summary>
        public dynamic WordEditor => Item.Document;

        public bool IsWordMail()
        {
            return Item is MailItem;
        }

        public void Activate()
        {
            Application.Activate(this);
        }

        public void Close(OlInspectorClose SaveMode)
        {
            Item.Close(SaveMode);
        }

        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close
        {
            add { _close += value; }
            remove { _close -= value; }
        }

        internal void RaiseClose()
        {
            var close = _close;
            if (close != null)
            {
                close();
            }
        }
    }

    /// <summary>The main window: current folder, inline response, search, and its command bars.</summary>
    public partial class Explorer
    {
        internal Explorer(Application application)
        {
            Application = application;
            CurrentFolder = application.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            CommandBars = new Core.CommandBars();
        }

        public Application Application { get; private set; }

        /// <summary>The mail being answered inline in the reading pane, or null (settable here).</summary>
        public object ActiveInlineResponse { get; set; }

        public MAPIFolder CurrentFolder { get; set; }

        public Core.CommandBars CommandBars { get; private set; }

        /// <summary>Stand-in only: the query and scope of the last Search.</summary>
        public string LastSearchQuery { get; private set; }

        public OlSearchScope? LastSearchScope { get; private set; }

        public void Search(string Query, OlSearchScope SearchScope)
        {
            // This only records the query and scope. Outlook runs the search and shows its results
            // in the explorer, but here CurrentFolder and its items stay as they were.
            LastSearchQuery = Query;
            LastSearchScope = SearchScope;
        }
    }

    public partial class NameSpace
    {
        private static readonly Dictionary<OlDefaultFolders, string> FolderNames = new Dictionary<OlDefaultFolders, string>
        {
            { OlDefaultFolders.olFolderDeletedItems, "Deleted Items" }, { OlDefaultFolders.olFolderOutbox, "Outbox" },
            { OlDefaultFolders.olFolderSentMail, "Sent Items" }, { OlDefaultFolders.olFolderInbox, "Inbox" },
            { OlDefaultFolders.olFolderCalendar, "Calendar" }, { OlDefaultFolders.olFolderContacts, "Contacts" },
            { OlDefaultFolders.olFolderJournal, "Journal" }, { OlDefaultFolders.olFolderNotes, "Notes" },
            { OlDefaultFolders.olFolderTasks, "Tasks" }, { OlDefaultFolders.olFolderDrafts, "Drafts" },
            { OlDefaultFolders.olFolderJunk, "Junk E-mail" }
        };

        private readonly Dictionary<OlDefaultFolders, Folder> _folders = new Dictionary<OlDefaultFolders, Folder>();

        internal NameSpace(Application application)
        {
            Application = application;
        }

        public Application Application { get; private set; }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            lock (_folders)
            {
                Folder folder;
                if (!_folders.TryGetValue(FolderType, out folder))
                {
                    string name;
                    if (!FolderNames.TryGetValue(FolderType, out name))
                    {
                        // Types missing from FolderNames, such as olFolderToDo, olFolderConflicts
                        // or olFolderRssFeeds, throw ArgumentException in this stub, while Outlook
                        // returns those folders of the default store.
                        throw new ArgumentException("No default folder " + FolderType + " in this store.", "FolderType");
                    }
                    _folders[FolderType] = folder = new Folder(name);
                }
                return folder;
            }
        }
    }

    public partial class MAPIFolder
    {
        internal MAPIFolder(string name)
        {
            Name = name;
            Items = new Items();
        }

        public string Name { get; set; }

        public Items Items { get; private set; }
    }

    public partial class Folder : MAPIFolder
    {
        internal Folder(string name) : base(name)
        {
        }
    }

    public partial class Items : IEnumerable
    {
        internal readonly List<object> List = new List<object>();

        internal Items()
        {
        }

        public int Count => List.Count;

        public object this[object Index] => List[Convert.ToInt32(Index) - 1];

        public IEnumerator GetEnumerator()
        {
            return List.ToList().GetEnumerator();
        }
    }

    /// <summary>The system's time zones, by Windows-style or system id.</summary>
    public partial class TimeZones : IEnumerable<TimeZone>
    {
        internal TimeZones()
        {
        }

        public TimeZone CurrentTimeZone => new TimeZone(TimeZone.Local());

        public int Count => TimeZoneInfo.GetSystemTimeZones().Count;

        public TimeZone this[object Index]
        {
            get
            {
                var id = Index as string;
                return new TimeZone(id != null ? TimeZoneInfo.FindSystemTimeZoneById(id) : TimeZoneInfo.GetSystemTimeZones()[Convert.ToInt32(Index) - 1]);
            }
        }

        public IEnumerator<TimeZone> GetEnumerator()
        {
            return TimeZoneInfo.GetSystemTimeZones().Select(z => new TimeZone(z)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public partial class TimeZone
    {
        internal TimeZone(TimeZoneInfo info)
        {
            Info = info;
        }

        internal TimeZoneInfo Info { get; private set; }

        /// <summary>The system id, usable with TimeZoneInfo.FindSystemTimeZoneById.</summary>
        public string ID => Info.Id;

        /// <summary>As Windows shows it: "(UTC+02:00) name".</summary>
        public string Name
        {
            get
            {
                var offset = Info.BaseUtcOffset;
                var label = System.Text.RegularExpressions.Regex.Replace(Info.DisplayName ?? string.Empty, @"^\(UTC[^)]*\)\s*", string.Empty);
                return "(UTC" + (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString(@"hh\:mm") + ") " + (label.Length > 0 ? label : Info.Id);
            }
        }

        /// <summary>The machine's zone, as one FindSystemTimeZoneById knows (a zone of the same offset if not).</summary>
        internal static TimeZoneInfo Local()
        {
            var local = TimeZoneInfo.Local;
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(local.Id);
            }
            catch (TimeZoneNotFoundException)
            {
                // The fallback is the first zone with the same base offset, or UTC, so its
                // daylight-saving rules can differ from the machine's zone, whereas Outlook's
                // CurrentTimeZone is the Windows zone itself.
                return TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(z => z.BaseUtcOffset == local.BaseUtcOffset) ?? TimeZoneInfo.Utc;
            }
        }
    }
}
