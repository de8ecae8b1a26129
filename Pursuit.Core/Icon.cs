/*
 * Maps IconID values to display symbols and text labels through two switch-based lookups, and maps
 * a small set of card style symbols back to an IconID. Every symbol and label is a string
 * constant, and being const is what lets GetIdForStyleSymbol use the symbols directly as case
 * labels. GetSymbol and GetLabel each throw System.Exception for an id they do not list. GetLabel
 * covers more ids than GetSymbol, such as the mentions and action entries. Several ids share one
 * symbol string, so a symbol alone is not a unique key for an id.
 */
using System.Collections.Generic;

namespace Pursuit.Core
{
	/// <summary>
	/// Holds no instance state: every member is static or const, so nothing has to be constructed
	/// or initialised before GetSymbol or GetLabel is called.
	/// </summary>
	public class Icon 
    {
        /// <summary>
        /// Returned by GetSymbol for IconID.Unknown, and GetLabel pairs that id with LabelUnknown
        /// on the next line.
        /// </summary>
        private const string SymbolUnknown = "奥";
        private const string LabelUnknown = "秘祕奥玥";  

        // Default
        private const string SymbolDefault = " ";  
        /// <summary>
        /// IconID.Default maps to the single-space symbol on the line above and to this label; that
        /// same space is also the first entry of GetCardStyleSymbolsList.
        /// </summary>
        private const string LabelDefault = "Default"; 
  
        // Modules
        private const string SymbolNotebook = "📆";
        /// <summary>
        /// IconID.Today takes the Notebook symbol and label, so the constant names do not match the
        /// id they serve; check the pairing in both switches before renaming anything here.
        /// </summary>
        private const string LabelNotebook = "Today";
  
        private const string SymbolAgenda = "📋";
        private const string LabelAgenda = "Agenda";
  
        /// <summary>
        /// Serves IconID.Notes in GetSymbol, while GetLabel gives that same id LabelTimeline from
        /// the next line, so the user sees "Timeline".
        /// </summary>
        private const string SymbolNotes = "🕣";
        private const string LabelTimeline = "Timeline";

        /// <summary>
        /// Holds the same string as SymbolCardDeadline and SymbolEpisodeAppointment, so
        /// GetIdForStyleSymbol resolves this string to IconID.CardDeadline and never to
        /// IconID.Planner.
        /// </summary>
        private const string SymbolPlanner = "📅";
        private const string LabelPlanner = "Planner";
  
        /// <summary>
        /// Serves IconID.Pursuits, which is labelled "Pursuits" through LabelFolders;
        /// SymbolStatusAbandoned holds the same string.
        /// </summary>
        private const string SymbolFolders = "🗃";
        private const string LabelFolders = "Pursuits";
  
        private const string SymbolContexts = "🧢";
        private const string LabelContexts = "Contexts";  
  
        private const string SymbolPeople = "👥";
        private const string LabelPeople = "People";
  
        private const string SymbolCompass = "🧭";
        private const string LabelCompass = "Compass";
  
        private const string SymbolStrategy = "🗺";
        private const string LabelStrategy = "Strategy";
  
        private const string SymbolReview = "📓";
        private const string LabelReview = "Review";

        /// <summary>
        /// Holds the same string as SymbolTag, so the Tags module and a single tag look identical
        /// and are told apart only by their labels.
        /// </summary>
        private const string SymbolTags = "🔖";
        private const string LabelTags = "Tags";

        /// <summary>
        /// Search, saved searches and a single saved search all share this one symbol, so only
        /// GetLabel distinguishes the three ids.
        /// </summary>
        private const string SymbolSearch = "🔍";
        private const string LabelSearch = "Search";

        private const string SymbolViewSavedSearches = "🔍";
        private const string LabelViewSavedSearches = "Saved Searches";

        private const string SymbolViewSavedSearch = "🔍";
        private const string LabelViewSavedSearch = "Saved Search";

        private const string SymbolReminders = "🔔";
        private const string LabelReminders = "Reminders";

        private const string SymbolHelp = "❓";
        private const string LabelHelp = "Help";

        private const string SymbolSettings = "⚙";
        private const string LabelSettings = "Settings";

        // Nodes
        private const string SymbolArea = "☸";
        private const string LabelArea = "Area of Desire";
  
        private const string SymbolDesire = "❤\uFE0F\u200D";
        private const string LabelDesire = "Desire";                                     
  
        private const string SymbolAmbition = "🏆";
        private const string LabelAmbition = "Ambition";

        private const string SymbolFolder = "📁";
        /// <summary>
        /// IconID.Folder is shown to the user as "Section", and IconID.SubFolder as "Sub Section".
        /// </summary>
        private const string LabelFolder = "Section";

        private const string SymbolPursuit = "➢";
        private const string LabelPursuit = "Pursuit";

        private const string SymbolSubfolder = "🗒";
        private const string LabelSubfolder = "Sub Section";

        /// <summary>
        /// Holds the same string as SymbolStatusAccomplished, so a sub target and the accomplished
        /// status display the same symbol.
        /// </summary>
        private const string SymbolTarget = "🏁";
        private const string LabelTarget = "Sub Target";

        private const string SymbolList = "🗐";
        /// <summary>
        /// IconID.List is labelled "Card", while IconID.Card is labelled "Sub Card"; keep the two
        /// apart when editing user-facing text.
        /// </summary>
        private const string LabelList = "Card";

        private const string SymbolTaskList = "🏳";
        private const string LabelTaskList = "Task Card";

        private const string SymbolTag = "🔖";
        private const string LabelTag = "Tag";

        private const string SymbolContext = "⌘";
        private const string LabelContext = "Context";
  
        private const string SymbolPerson = "👤";
        private const string LabelPerson = "Person";

        // Actionables
        private const string SymbolActionable = "🛠";

        /// <summary>
        /// The six card symbols from here through SymbolCardInfo are the only strings
        /// GetIdForStyleSymbol can turn back into an IconID. They must stay distinct from one
        /// another, because two equal constants as case labels in that switch will not compile.
        /// </summary>
        private const string SymbolCard = "📄";
        private const string LabelCard = "Sub Card"; 
  
        private const string SymbolTaskCard = "📝";
        private const string LabelTaskCard = "Sub Task Card";

        private const string SymbolCardCommitment = "🤝";
        private const string LabelCardCommitment = "Commitment";

        /// <summary>
        /// SymbolPlanner and SymbolEpisodeAppointment hold the same literal as this constant. Each
        /// keeps its own copy, so editing this one leaves them unchanged and breaks the shared
        /// reverse mapping to CardDeadline.
        /// </summary>
        private const string SymbolCardDeadline = "📅";
        private const string LabelCardDeadline = "Deadline";

        private const string SymbolCardReminder = "💟";
        private const string LabelCardReminder = "Reminder";

        private const string SymbolCardInfo = "🗪";
        private const string LabelCardInfo = "Information";

        private const string SymbolHighlight = "❗";
        private const string LabelHighlight = "Highlight";

        // Actionable Status
        private const string SymbolStatusNext = "⮬";
        /// <summary>
        /// Queued and In progress share one symbol with the next entry, so GetSymbol returns the
        /// same string for IconID.StatusQueued and IconID.StatusInProgress, and only GetLabel tells
        /// them apart.
        /// </summary>
        private const string LabelStatusNext = "Queued";

        private const string SymbolStatusInProgress = "⮬";
        private const string LabelStatusInProgress = "In progress";

        private const string SymbolStatusDeferred = "⮯";
        private const string LabelStatusDeferred = "Deferred";

        /// <summary>
        /// Holds the same string as SymbolEpisodeIsDone, which GetSymbol returns for
        /// IconID.CalendarMarkerIsDone.
        /// </summary>
        private const string SymbolStatusDone = "✔";
        private const string LabelStatusDone = "Done";


        private const string SymbolStatusArchived = "🗄";
        private const string LabelStatusArchived = "Archived";

        private const string SymbolStatusDeleted = "🗑";
        private const string LabelStatusDeleted = "Deleted";

        // New Ambition Statii
        private const string SymbolStatusAccomplished = "🏁";
        /// <summary>
        /// IconID.StatusAccomplished takes its symbol and this label from this group, not from the
        /// general status group above it.
        /// </summary>
        private const string LabelStatusAccomplished = "Accomplished";

        private const string SymbolStatusAbandoned = "🗃";
        private const string LabelStatusAbandoned = "Abandoned";

        /// <summary>
        /// These are public display names for ambition states. The pursuit set below reuses
        /// "Planning", "Abandoned" and "Archived", so those words alone do not tell which kind of
        /// item a status belongs to.
        /// </summary>
        public const string AmbitionStatusNoPlan = "Dreaming";
        public const string AmbitionStatusNotStarted = "Planning";
        public const string AmbitionStatusPursuing = "Pursuing";
        public const string AmbitionStatusPaused = "Paused";
        public const string AmbitionStatusAccomplished = "Fulfilled";
        public const string AmbitionStatusAbandoned = "Abandoned";
        public const string AmbitionStatusArchived = "Archived";

        /// <summary>
        /// These are the pursuit counterparts of the ambition names above. They use different words
        /// for the no-plan, pursuing, paused and accomplished states.
        /// </summary>
        public const string PursuitStatusNoPlan = "Ad Hoc";
        public const string PursuitStatusNotStarted = "Planning";
        public const string PursuitStatusPursuing = "In Progress";
        public const string PursuitStatusPaused = "On Hold";
        public const string PursuitStatusAccomplished = "Accomplished";
        public const string PursuitStatusAbandoned = "Abandoned";
        public const string PursuitStatusArchived = "Archived";

        // Journal Entry Effectiveness
        public const string SymbolJournalEffectivenessNoEntry = "❔";
        /// <summary>
        /// GetSymbol never returns any of the journal effectiveness symbols; they are reached only
        /// through these public constants.
        /// </summary>
        public const string SymbolJournalEffectivenessProud = "✌";
        public const string SymbolJournalEffectivenessSatisfied = "👍";
        public const string SymbolJournalEffectivenessRetrogressed = "👎";
  


        // ---- Calendar --------------------------------------

        // Work Areas
        private const string SymbolEpisodeSelector = "＋";
        /// <summary>
        /// The selector and add markers share the same plus string, so
        /// IconID.CalendarMarkerSelector and IconID.CalendarMarkerAdd get the same symbol but
        /// different labels.
        /// </summary>
        private const string SymbolEpisodeDue = "⏳";
        /// <summary>
        /// IconID.WorkPlanTaskTime uses the same string as SymbolAgenda.
        /// </summary>
        private const string SymbolEpisodeAct = "📋";
        private const string SymbolEpisodeAppointment = "📅";

        // Work Actions
        private const string SymbolEpisodeIsDone = "✔";
        private const string SymbolEpisodeIsMissed = "∅";
        private const string SymbolEpisodeAdd = "＋";
        private const string SymbolEpisodeRemove = "✕";


        // Episodes
        private const string LabelEpisodeSetToToday = "Today";
        private const string LabelEpisodeSetToTomorrow = "Tomorrow";
        /// <summary>
        /// IconID.CalendarMarkerSelector is labelled "Calendar" even though its symbol is the plus
        /// sign.
        /// </summary>
        private const string LabelEpisodeSelector = "Calendar";
        private const string LabelEpisodeDue = "Due";
        private const string LabelEpisodeAct = "Action";
        private const string LabelEpisodeAppointment = "Appointment";
        private const string LabelEpisodeIsDone = "Done";
        private const string LabelEpisodeIsMissed = "Missed";
        private const string LabelEpisodeAdd = "Add";
        private const string LabelEpisodeRemove = "Remove";



        // ---- Submenus ---------------------------------- 

        // Items

        private const string LabelActionMention = "Mentions";
        /// <summary>
        /// The action labels from here down exist only in GetLabel. GetSymbol has no case for their
        /// ids and throws for them. This "Settings" text belongs to IconID.ActionSettings, a
        /// different id from IconID.Settings.
        /// </summary>
        private const string LabelActionSettings = "Settings";

        private const string LabelActionSynchronize = "Synchronize";
        private const string LabelActionOpenInNewWindow = "Open in new window";

        private const string LabelActionArchive = "Archive";
        private const string LabelActionDelete = "Delete";

        private const string LabelActionMoreActions = "More actions...";
        private const string LabelActionMakeCopy = "Make copy";
        /// <summary>
        /// Serves IconID.ActionAddTaskTimeSlot, and the next line serves IconID.ActionAddDueDate,
        /// so search GetLabel for these ids before renaming either constant.
        /// </summary>
        private const string LabelActionAddActEpisode = "Add to agenda";
        private const string LabelActionAddDueEpisode = "Add a due date";





        /// <summary>
        /// Looks up the symbol for an id through one switch with no fallback. Any id without a
        /// case, including MentionsLabel and every Action id, reaches the default branch and
        /// throws, so callers must pass only ids that have a symbol.
        /// </summary>
        public static string GetSymbol(IconID iconId)
        {
            switch (iconId)
            {
                case IconID.Unknown:
                    return SymbolUnknown;
                case IconID.Default:
                    return SymbolDefault;

                case IconID.Today:
                    return SymbolNotebook;
                case IconID.Agenda:
                    return SymbolAgenda;
                case IconID.Notes:
                    return SymbolNotes;
                case IconID.Planner:
                    return SymbolPlanner;
                case IconID.Pursuits:
                    return SymbolFolders;
                case IconID.Contexts:
                    return SymbolContexts;
                case IconID.People:
                    return SymbolPeople;
                case IconID.Tags:
                    return SymbolTags;
                case IconID.Compass:
                    return SymbolCompass;
                case IconID.Strategy:
                    return SymbolStrategy;
                case IconID.Review:
                    return SymbolReview;
                case IconID.SearchModule:
                    return SymbolSearch;
                case IconID.SavedSearchesModule:
                    return SymbolViewSavedSearches;
                case IconID.SavedSearch:
                    return SymbolViewSavedSearch;
                case IconID.NotificationsModule:
                    return SymbolReminders;
                case IconID.Help:
                    return SymbolHelp;
                case IconID.Settings:
                    return SymbolSettings;

                case IconID.Area:
                    return SymbolArea;
                case IconID.Desire:
                    return SymbolDesire;
                case IconID.Ambition:
                    return SymbolAmbition;
                case IconID.Folder:
                    return SymbolFolder;
                case IconID.Pursuit:
                    return SymbolPursuit;
                case IconID.SubFolder:
                    return SymbolSubfolder;
                case IconID.SubTarget:
                    return SymbolTarget;
                case IconID.List:
                    return SymbolList;
                case IconID.TaskList:
                    return SymbolTaskList;
                case IconID.Tag:
                    return SymbolTag;
                case IconID.Person:
                    return SymbolPerson;
                case IconID.Context:
                    return SymbolContext;

                case IconID.Card:
                    return SymbolCard;
                case IconID.TaskCard:
                    return SymbolTaskCard;
                case IconID.CardCommitment:
                    return SymbolCardCommitment;
                case IconID.CardDeadline:
                    return SymbolCardDeadline;
                case IconID.CardReminder:
                    return SymbolCardReminder;
                case IconID.CardInfo:
                    return SymbolCardInfo;

                case IconID.StatusAccomplished:
                    return SymbolStatusAccomplished;
                case IconID.StatusInProgress:
                    return SymbolStatusInProgress;
                case IconID.StatusDeferred:
                    return SymbolStatusDeferred;
                case IconID.StatusDone:
                    return SymbolStatusDone;
                case IconID.StatusQueued:
                    return SymbolStatusNext;
                case IconID.Highlight:
                    return SymbolHighlight;

                case IconID.CalendarMarkerSelector:
                    return SymbolEpisodeSelector;
                case IconID.CalendarMarkerAdd:
                    return SymbolEpisodeAdd;
                case IconID.CalendarMarkerRemove:
                    return SymbolEpisodeRemove;
                case IconID.WorkPlanDueDate:
                    return SymbolEpisodeDue;
                case IconID.WorkPlanTaskTime:
                    return SymbolEpisodeAct;
                case IconID.WorkPlanAppointment:
                    return SymbolEpisodeAppointment;
                case IconID.CalendarMarkerIsDone:
                    return SymbolEpisodeIsDone;
                case IconID.CalendarMarkerIsMissed:
                    return SymbolEpisodeIsMissed;
                // The message is built from the enum's ToString, so an undefined numeric IconID
                // value shows up as its number.
                default:
                    throw new System.Exception("Icon symbol not defined for Id '" + iconId.ToString() + "'");
            }
        }

        /// <summary>
        /// Mirrors GetSymbol but also covers MentionsLabel and the action ids, so some ids have a
        /// label and no symbol. An unlisted id throws here just as it does in GetSymbol.
        /// </summary>
        public static string GetLabel(IconID iconId)
        {
            switch (iconId)
            {
                case IconID.Unknown:
                    return LabelUnknown;
                case IconID.Default:
                    return LabelDefault;
  
                case IconID.Today:
                    return LabelNotebook;
                case IconID.Agenda:
                    return LabelAgenda;
                case IconID.Notes:
                    return LabelTimeline;
                case IconID.Planner:
                    return LabelPlanner;
                case IconID.Pursuits:
                    return LabelFolders;
                case IconID.Tags:
                    return LabelTags;
                case IconID.People:
                    return LabelPeople;
                case IconID.Contexts:
                    return LabelContexts;
                case IconID.Strategy:
                    return LabelStrategy;
                case IconID.Compass:
                    return LabelCompass;
                case IconID.Review:
                    return LabelReview;
                case IconID.SearchModule:
                    return LabelSearch;
                case IconID.SavedSearchesModule:
                    return LabelViewSavedSearches;
                case IconID.NotificationsModule:
                    return LabelReminders;
                case IconID.Help:
                    return LabelHelp;
                case IconID.Settings:
                    return LabelSettings;

                case IconID.Area:
                    return LabelArea;
                case IconID.Desire:
                    return LabelDesire;
                case IconID.Ambition:
                    return LabelAmbition;
                case IconID.Folder:
                    return LabelFolder;
                case IconID.Pursuit:
                    return LabelPursuit;
                case IconID.SubFolder:
                    return LabelSubfolder;
                case IconID.SubTarget:
                    return LabelTarget;
                case IconID.List:
                    return LabelList;
                case IconID.TaskList:
                    return LabelTaskList;
                case IconID.Tag:
                    return LabelTag;
                case IconID.Person:
                    return LabelPerson;
                case IconID.Context:
                    return LabelContext;
                // SavedSearch sits among the node cases here but among the module cases in
                // GetSymbol; the order of cases in a switch has no effect on the result.
                case IconID.SavedSearch:
                    return LabelViewSavedSearch;

                case IconID.Card:
                    return LabelCard;
                case IconID.TaskCard:
                    return LabelTaskCard;
                case IconID.CardCommitment:
                    return LabelCardCommitment;
                case IconID.CardDeadline:
                    return LabelCardDeadline;
                case IconID.CardReminder:
                    return LabelCardReminder;
                case IconID.CardInfo:
                    return LabelCardInfo;


                case IconID.StatusQueued:
                    return LabelStatusNext;
                case IconID.StatusInProgress:
                    return LabelStatusInProgress;
                case IconID.StatusDeferred:
                    return LabelStatusDeferred;
                case IconID.StatusDone:
                    return LabelStatusDone;
                case IconID.StatusAccomplished:
                    return LabelStatusAccomplished;
                case IconID.Highlight:
                    return LabelHighlight;

                case IconID.CalendarMarkerSelector:
                    return LabelEpisodeSelector;
                case IconID.WorkPlanDueDate:
                    return LabelEpisodeDue;
                case IconID.WorkPlanTaskTime:
                    return LabelEpisodeAct;
                case IconID.WorkPlanAppointment:
                    return LabelEpisodeAppointment;
                case IconID.CalendarMarkerIsDone:
                    return LabelEpisodeIsDone;
                case IconID.CalendarMarkerIsMissed:
                    return LabelEpisodeIsMissed;
                case IconID.CalendarMarkerAdd:
                    return LabelEpisodeAdd;
                case IconID.CalendarMarkerRemove:
                    return LabelEpisodeRemove;

                case IconID.MentionsLabel:
                    return LabelActionMention;

                case IconID.ActionSettings:
                    return LabelActionSettings;
                case IconID.ActionSynchronize:
                    return LabelActionSynchronize;
                case IconID.ActionOpenInNewWIndow:
                    return LabelActionOpenInNewWindow;
                case IconID.ActionArchive:
                    return LabelActionArchive;
                case IconID.ActionDelete:
                    return LabelActionDelete;
                case IconID.ActionMoreActions:
                    return LabelActionMoreActions;
                case IconID.ActionMakeCopy:
                    return LabelActionMakeCopy;
                case IconID.ActionAddTaskTimeSlot:
                    return LabelActionAddActEpisode;
                case IconID.ActionAddDueDate:
                    return LabelActionAddDueEpisode;
                default:
                    throw new System.Exception("Icon label not defined for Id '" + iconId.ToString() + "'");
            }
        }

        /// <summary>
        /// Reverse lookup from a stored card style symbol to its IconID, using ordinal string
        /// equality. Only the six card symbols are accepted. Anything else, including null and the
        /// single-space default symbol, reaches the default branch and throws.
        /// </summary>
        public static IconID GetIdForStyleSymbol(string styleSymbol)
        {
            switch (styleSymbol)
            {
                case SymbolCard:
                    return IconID.Card;
                case SymbolTaskCard:
                    return IconID.TaskCard;
                case SymbolCardCommitment:
                    return IconID.CardCommitment;
                // This string equals SymbolPlanner and SymbolEpisodeAppointment, so those symbols
                // also resolve to IconID.CardDeadline here.
                case SymbolCardDeadline:
                    return IconID.CardDeadline;
                case SymbolCardReminder:
                    return IconID.CardReminder;
                case SymbolCardInfo:
                    return IconID.CardInfo;

                default:
                    throw new System.Exception("IconID not defined for Style Symbol '" + styleSymbol + "'");
            }
        }

        /// <summary>
        /// Builds a new list on each call, so a caller can modify it without affecting later calls.
        /// The order is default, commitment, deadline, reminder, info. SymbolCard and
        /// SymbolTaskCard are not offered, and GetIdForStyleSymbol throws for the leading default
        /// space.
        /// </summary>
        public static List<string> GetCardStyleSymbolsList(WobType nodeType)
        {
            return new List<string>() { SymbolDefault, SymbolCardCommitment, SymbolCardDeadline, SymbolCardReminder, SymbolCardInfo };
        }

    }
}
