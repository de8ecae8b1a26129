using Pursuit.Common;

namespace Pursuit.Core
{
    /// <summary>
    /// Values sit in numbered blocks: containers 2–11, wobs 40–45, compass pieces 120–121, status
    /// 200–300, service 500–600. New members belong inside their block.
    /// </summary>
    public enum IconID
    {
        /// <summary>
        /// Unknown is 0, so an unset IconID is Unknown, which is never displayed.
        /// </summary>
        Unknown = 0,    // Never display unknown
        Default = 1,

        // Container types (.Project type in IconIDFromContainerType may apply)
        Area = 2,
        Folder = 3,
        Pursuit = 4,
        SubFolder = 5,
        SubTarget = 6,
        List = 7,
        TaskList = 8,
        Tag = 9,
        Person = 10,
        Context = 11,

        // Specific Kinds of Wobs
        TaskCard = 40,          // TaskCard
        CardCommitment = 41,    // TaskCard with due date
        CardDeadline = 42,      // TaskCard with due date and urgent
        CardReminder = 43,      // TaskCard with reminder
        Card = 44,              // TaskCard with note
        CardInfo = 45,

        // Specific Kinds of CompassPieces
        Desire = 120,
        Ambition = 121,

        // IconIDs:  200 thru 300:  Status Annotations
        StatusAccomplished = 200,
        StatusInProgress = 201,
        StatusQueued = 202,
        StatusDeferred = 203,
        StatusDone = 204,
        Highlight = 205,
        MentionsLabel = 206, 

        // IconIDs:  500 thru 600:  Service Desire Icons
        CalendarMarkerSelector = 500,
        WorkPlanDueDate = 501,
        WorkPlanTaskTime = 502,
        WorkPlanAppointment = 503,
        CalendarMarkerIsDone = 504,
        CalendarMarkerIsMissed = 505,
        CalendarMarkerAdd = 506,
        CalendarMarkerRemove = 507,
        Today = 508,
        Agenda = 509,
        Notes = 510,
        Planner = 511,
        Pursuits = 512,
        Contexts = 513,
        People = 514,
        Tags = 515,
        Compass = 516,
        Strategy = 517,
        Review = 518,
        NotificationsModule = 519,
        SearchModule = 520,
        SavedSearchesModule = 521,
        SavedSearch = 522,
        Help = 523,
        Settings = 524,
        ActionSettings = 525,
        ActionSynchronize = 526,
        ActionOpenInNewWIndow = 527,
        ActionArchive = 528,
        ActionDelete = 529,
        ActionMoreActions = 530,
        ActionMakeCopy = 531,
        ActionAddTaskTimeSlot = 532,
        ActionAddDueDate = 533
    }
}
