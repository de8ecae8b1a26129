/*
 * Connects the core session to the Forms UI. OnSessionEvent handles each event according to the
 * current AppCore.State, posts UI work to the main thread, and throws when a state does not accept
 * an event. It also opens the onboarding page as a modal page and shows card views full screen,
 * flashing a message after a new card closes. On shutdown it closes the top full-screen page, if
 * there is one, and then saves pending node changes. MainPage is set by Initialize and must be an
 * AppTabNav on macOS and an AppShell elsewhere, matching the page App builds.
 */
using Pursuit.Core;
using Pursuit.Cloud;
using System;
using Xamarin.Forms;
using Pursuit.XamForms.Views;
using Pursuit.XamForms.Helpers;




namespace Pursuit.XamForms
{
    public class UIManager : IUIManager
    {
        internal static readonly Color NormalBackground = Color.White;
        internal static readonly Color HighlightedBackground = Color.Gold;

        /// <summary>
        /// Declared dynamic, so RefreshView is resolved at run time against whatever list view is
        /// assigned here; while it is null, refreshes are skipped.
        /// </summary>
        internal dynamic VisibleListView;
        internal Page MainPage { get; private set; }

        internal WorkObject LastAssortmentKeyWob;




        public UIManager()
        {
        }


        public void Initialize(Page mainPage)
        {
            MainPage = mainPage;
        }

        internal void SynchronizeToCloud()
        {
            AppCore.StartCloudSyncInBackground();
        }

        internal void NotifySyncStatus()
        {
            // The cast must match the page type App created for this platform; any other page type
            // throws InvalidCastException.
            if (Device.RuntimePlatform == Device.macOS)
                ((AppTabNav)MainPage).NotifySyncStatus();
            else
                ((AppShell)MainPage).NotifySyncStatus();
        }

        public void RestoreViewOnStartUp()
        {
        }

        public void CloseAndSaveViewOnShutDown()
        {
            // Only the topmost modal page is closed, and only if it is a FullScreenPage; the batch
            // save below runs in every case, including when MainPage is null.
            var modalStack = MainPage?.Navigation.ModalStack;
            if (modalStack?.Count > 0 && modalStack[modalStack.Count - 1] is FullScreenPage fullScreenPage)
                fullScreenPage.Close();
            AppCore.MemStore.SaveNodesBatchChanges();
        }

        internal void SwitchToModule()
        {
        }


        public void OnSessionEvent(SessionEvent sessionEvent)
        {
            // Set by any branch that rejects the state and event pair, so a single exception at
            // the end reports it.
            bool BadSessionEvent = false;

            switch (AppCore.State)
            {
                // While launching, only account-setup and cloud-link events are accepted; any
                // other event causes the exception below.
                case SessionState.Launching:
                    switch (sessionEvent)
                    {
                        case SessionEvent.AccountSetupRequired:
                            // UI work is posted to the main thread, so this method returns before
                            // the page updates run.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                App.UIManager.NotifySyncStatus();
                                SummonUserOnboarding(BehaviorType.NewInstall);
                            });  
                            break;

                        case SessionEvent.CloudLinkStatusChanged:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                App.UIManager.NotifySyncStatus();
                            });
                            break;

                        case SessionEvent.AccountSetupComplete:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                App.UIManager.NotifySyncStatus();
                                UserOnboardingPage?.OnUserAccountSetupCompleted();
                            }); 
                            break;

                        default:
                            BadSessionEvent = true;
                            break;
                    }
                    break;

                case SessionState.Loading:
                    // Loading accepts only FinishedLoadingData. After restoring the view, control
                    // jumps to the Active case with the same event, which records today's session
                    // date and refreshes the visible list.
                    if (sessionEvent == SessionEvent.FinishedLoadingData)
                    {
                        RestoreViewOnStartUp();
                        goto case SessionState.Active;
                    }
                    else
                    {
                        BadSessionEvent = true;
                    }
                    break;

                // In the Active state, events with no case here are ignored rather than rejected,
                // unlike in Launching and Loading.
                case SessionState.Active:
                    switch (sessionEvent)
                    {
                        case SessionEvent.AutoFlush:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                AppCore.MemStore.SaveNodesBatchChanges();
                            });
                            break;

                        case SessionEvent.FinishedLoadingData:
                            // Set the flag which prevents another session welcome message from appearing today
                            Settings.LastSessionDate = MCalendar.Today;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                VisibleListView?.RefreshView();
                            });
                            break;

                        case SessionEvent.AssortmentsChanged:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                VisibleListView?.RefreshView();
                            });
                            break;

                        case SessionEvent.CloudLinkStatusChanged:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                VisibleListView?.RefreshView();
                                App.UIManager.NotifySyncStatus();
                            });
                            break;

                        case SessionEvent.AccountSetupComplete:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                App.UIManager.NotifySyncStatus();
                                UserOnboardingPage?.OnUserAccountSetupCompleted();
                            });
                            break;
                    }
                    break;

                // Any state other than Launching, Loading and Active rejects every event.
                default:
                    BadSessionEvent = true;
                    break;
            }

            if (BadSessionEvent)
                throw new Exception("Unexpected session event " + sessionEvent.ToString() + " during session state " + AppCore.State.ToString());
        }


        /// <summary>
        /// Kept so that a later AccountSetupComplete event can reach the onboarding page; it is
        /// null until SummonUserOnboarding runs, and the event handlers skip the call in that case.
        /// </summary>
        Views.UserOnboardingPage UserOnboardingPage;

        public void SummonUserOnboarding(BehaviorType userOnboardingType)
        {
            UserOnboardingPage = new UserOnboardingPage();
            // The push is started but not awaited, so this method returns before the page appears.
            App.UIManager.MainPage.Navigation.PushModalAsync(UserOnboardingPage);
        }

        public void ShowNewCardPopup(WobType wobType, WorkObject defaultContainerWob)
        {
            CardView cardView = new CardView();
            cardView.New(defaultContainerWob);
            
            string flashMessage = null;

            // The message is built before the view closes, while the card's state can still be
            // read; a Ghost state means no card was created. A Card gets a message naming its
            // containing project, and any other type gets a message naming its type.
            cardView.BeforeViewClose = delegate()
            {
                if (cardView.Wob.State != WobState.Ghost)
                    flashMessage = cardView.Wob.Title + " created "
                        + (cardView.Wob.Type == WobType.Card
                            ? " in project " + cardView.Wob.GetContainerOfType(WobType.Pursuit)?.Title
                            : " as type " + cardView.Wob.Type.ToString());
                else
                    flashMessage = "Card wasn't created";
            };

            // The message is flashed only after the view has fully closed, and nothing is flashed
            // if the message was never set.
            cardView.AfterViewClosed = delegate()
            {
                if (flashMessage != null)
                    AppCore.Device.FlashMessageLong(flashMessage);
            };

            cardView.ShowViewInFullScreenPage();
            // The canvas editor is activated only after the view has been placed on its
            // full-screen page.
            cardView.ActivateCanvasEditor();
        }

        public void ShowCardPopup(WorkObject wobToShow)
        {
            CardView cardView = new CardView();
            cardView.OpenWob(wobToShow);
            cardView.ShowViewInFullScreenPage();
        }

        /// <summary>
        /// Switches a button between the gold highlight background and the white normal background.
        /// </summary>
        internal static void HighlightButton(Button btnToHighlight, bool shouldHighlight)
        {
            if (shouldHighlight)
                btnToHighlight.BackgroundColor = HighlightedBackground;
            else
                btnToHighlight.BackgroundColor = NormalBackground;
        }
    }
}
