/*
 * Edits one Desire work object through a title entry, a container picker and a canvas editor, all
 * kept in step with the shared Wob. StartNewWob or OpenWob must run before
 * ShowViewInFullScreenPage, and the page must be open before the picker button is used, because
 * the picker pop-up is hosted by ParentPage. IsTitleEntryTextChanged tracks typed but uncommitted
 * title text; the title is committed on unfocus or when FullScreenPage.Close calls
 * PrepareViewForClosure and then CloseView.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pursuit.XamForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DesireView : ContentView, IFullScreenView
    {
        /// <summary>
        /// The pop-up currently open; it is set on each picker button click and cleared after
        /// either a selection or a cancel.
        /// </summary>
        private WobContainerPicker ContainerPicker;
        private bool IsTitleEntryTextChanged;

        private bool IgnoreUIEvents;

        public FullScreenPage ParentPage { get; private set; }
        public FullScreenPageEventHandler BeforeViewClose { get; set; }
        public FullScreenPageEventHandler AfterViewClosed { get; set; }

        public Core.WorkObject Wob { get; private set; }

        public DesireView()
        {
            InitializeComponent();
            // When canvas editing completes, its content is flushed and saved, and the fields are
            // refreshed.
            CanvasEditor.OnCompleted = CanvasEditor_Completed;
            DesireLabel.Text = Core.WobTypes.GetLabelForType(Core.WobType.Desire);
        }

        public void StartNewWob()
        {
            Wob = new Core.WorkObject(Core.WobType.Desire);
            OpenWob(Wob);
        }

        public void OpenWob(Core.WorkObject wob)
        {
            Wob = wob;
            CanvasEditor.LoadCanvas(Wob);
            UpdateView();
        }

        public void ShowViewInFullScreenPage()
        {
            // A new page is built on each call; ParentPage is later needed to host the container
            // picker pop-up.
            ParentPage = new FullScreenPage();
            ParentPage.Open(this);
        }

        public void PrepareViewForClosure()
        {
            // Commits a title that was typed but never lost focus, so the edit is saved before
            // CloseView runs.
            if (IsTitleEntryTextChanged)
                Wob.SetTitle(TitleEntry.Text);
            IsTitleEntryTextChanged = false;
            FlushView();
        }

        public void CloseView()
        {
            Wob.SaveChangesDiscardingGhost();
            CanvasEditor.ReleaseCanvas();
            // After this the view needs OpenWob or StartNewWob again before it can be reused.
            Wob = null;
        }

        internal void ActivateTitleEntry() => TitleEntry.Focus();

        private void TitleEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            IsTitleEntryTextChanged = true;
        }

        private void TitleEntry_Unfocused(object sender, FocusEventArgs e)
        {
            // ignore lost focus after text did not change.
            if (!IsTitleEntryTextChanged) {
                return;
            }
            // The title is committed and saved first, so UpdateView then reloads the stored title.
            Wob.SetTitle(TitleEntry.Text);
            IsTitleEntryTextChanged = false;
            FlushView();
            UpdateView();
        }

        private void ContainerPickerButton_Clicked(object sender, EventArgs e)
        {
            if (IgnoreUIEvents) {
                return;
            }
            // Each click builds a fresh picker that seeks the same type as Wob and starts on the
            // current container.
            ContainerPicker = new WobContainerPicker {
                SeekingWobType = Wob.Type,
                OnSelectionChanged = ContainerPicker_SelectionChanged,
                OnCanceled = ContainerPicker_Canceled
            };
            ParentPage.OpenPopUp(ContainerPicker);
            ContainerPicker.SetInitialSelection((Core.WorkObject)Wob.Container);
            ContainerPicker.SetFocusOnSearchEntry();
        }

        private void ContainerPicker_SelectionChanged()
        {
            if (IgnoreUIEvents) {
                return;
            }
            // Only a different pick moves the object, so choosing the current container again
            // changes nothing.
            if (Wob.Container != ContainerPicker.SelectedWob) {
                Wob.MoveToContainer(ContainerPicker.SelectedWob);
            }
            ParentPage.ClosePopUp(ContainerPicker);
            ContainerPicker = null;
            UpdateView(); // Because the MoveToContainer juggling of Assort.Reflection
        }

        private void ContainerPicker_Canceled()
        {
            if (IgnoreUIEvents) {
                return;
            }
            ParentPage.ClosePopUp(ContainerPicker);
            ContainerPicker = null;
            // Also overwrites any uncommitted typed title with Wob.Title.
            UpdateView();
        }

        private void CanvasEditor_Completed()
        {
            FlushView();
            UpdateView();
        }

        private void FlushView()
        {
            // The canvas is flushed into Wob before saving, so the save includes the canvas
            // changes.
            CanvasEditor.FlushView();
            Wob.SaveChangesRetainingGhost();
        }

        private void UpdateView()
        {
            TitleEntry.Text = Wob.Title;
            // Must follow the assignment above, because setting Text can raise
            // TitleEntry_TextChanged and would otherwise mark the reloaded title as edited.
            IsTitleEntryTextChanged = false;
            // With no container the button shows "Select area" instead of a title.
            ContainerPickerButton.Text = Wob.Container != null ?
                Wob.Container.Title :
                "Select area";
        }
    }
}
