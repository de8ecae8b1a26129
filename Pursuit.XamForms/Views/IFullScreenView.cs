/*
 * Sets the contract for a view hosted in a FullScreenPage that works on one WorkObject. The view
 * can start a new WorkObject or open a given one, be shown full screen, and expose callbacks
 * around closing.
 */
namespace Pursuit.XamForms.Views
{
    using Xamarin.Essentials;
    using Xamarin.Forms;

    using Pursuit.Core;

    public delegate void FullScreenPageEventHandler();

    public interface IFullScreenView
    {
        FullScreenPage ParentPage { get; }

        /// <summary>
        /// These callbacks are settable delegate properties rather than events, so assigning a
        /// handler replaces any handler set earlier.
        /// </summary>
        FullScreenPageEventHandler BeforeViewClose { get; set; }
        FullScreenPageEventHandler AfterViewClosed { get; set; }

        WorkObject Wob { get; }
        void StartNewWob();
        void OpenWob(WorkObject wob);

        void ShowViewInFullScreenPage();

        void PrepareViewForClosure();
        void CloseView();
    }
}
