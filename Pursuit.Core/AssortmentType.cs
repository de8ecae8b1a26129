using Pursuit.Common;

namespace Pursuit.Core
{
    /// <summary>
    /// Values follow declaration order, so inserting a member renumbers every member after it,
    /// including None and Default.
    /// </summary>
    public enum AssortmentType
    {
        CompassDrawer,           // Container of AssortmentType.ProjectsDrawer, AssortmentType.TagsDrawer, AssortmentType.ContainerSelector, and AssortmentType.SearchesDrawer

        QuestsGoalsDash,         // Shows a list of the most important ambitions and their most important desires.  Can be used in a Dashboard or in a Drawer

        ProjectsDrawer,          // Used to contain an AssortmentType list of .Project
        TagsDrawer,              // Used to contain an AssortmentType list of Tags of different types
        PeopleDrawer,            // Used to contain an AssortmentType list of People
        ContextsDrawer,          // Used to contain an AssortmentType list of Contexts
        SearchesDrawer,          // Used to contain a AssortmentType list of Saved Searches

        Calendar,                // Show a week or a month of the account
        Timeline,                // Show a period of time, displayed in a timeline
        Journal,                 // Show a period of time, chronological order, reflection on what was done

        ToDoList,

        CompassPlan,             // The Container of all other items in the Compass/To Do Yourself
        Project,                 // Show the project view of an zProject Container
        Tag,                     // Show the Tag view of a Tag/CompassPiece
        Person,                  // Show the Person view of a Person/CompassPiece
        Context,                 // Show the Context view of a Context/CompassPiece
        SavedSearch,             // Show a saved Search
        Search,                  // Show an ad-hoc, unsaved Search
        DeletedItems,
        Reminders,
        /// <summary>
        /// Single-click in this selector returns the chosen container instead of opening it.
        /// </summary>
        ContainerSelector,        // Modal dialog with a Projects Drawer modified to single-click-return-container
        TagSelector,              // Modal dialog with a Tags Drawer modified to single-select-return-tag...

        // Special types:
        None,
        Default
    }
}
