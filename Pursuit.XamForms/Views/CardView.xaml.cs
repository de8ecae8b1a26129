/*
 * Drives the editing view for a single work object: a plan editor, a canvas editor, and a header
 * with a container picker button, a highlight toggle, a tags label and a footer. A caller first
 * creates or opens a wob with New, StartNewWob or OpenWob, which attach it to both editors and
 * refresh the header. ShowViewInFullScreenPage then supplies the parent page that popups need. On
 * closing, PrepareViewForClosure ends canvas editing and saves while keeping the ghost, and
 * CloseView saves while discarding it and clears Wob.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Pursuit.Core;
using Xamarin.Forms;

namespace Pursuit.XamForms.Views
{
    /// <summary>
    /// WobCard is a View displaying non-edittable fields, and editor view. CardView handles this.
    /// </summary>
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class CardView : ContentView, IFullScreenView
    {
        /// <summary>
        /// Holds the picker only while its popup is open; both picker callbacks close the popup and
        /// reset this to null.
        /// </summary>
        private WobContainerPicker ContainerPicker;

        /// <summary>
        /// Stays null until ShowViewInFullScreenPage runs, and the picker handlers call methods on
        /// it, so the view must be shown before the picker button is used.
        /// </summary>
        public FullScreenPage ParentPage { get; private set; }
        public FullScreenPageEventHandler BeforeViewClose { get; set; }
        public FullScreenPageEventHandler AfterViewClosed { get; set; }
        public WorkObject Wob { get; private set; }
        public ScrollView ScrollView
        {
            get { return scrollViewRef; }
        }

        public CardView()
        { 
            InitializeComponent();
            // Routes the canvas editor's completion back here, so the title is synced and the wob
            // saved whenever editing finishes.
            CanvasEditor.OnCompleted = CanvasEditor_Completed;
        }

        public void New(WorkObject defaultContainerWob)
        {
            Wob = new WorkObject(WobType.Card);
            if (defaultContainerWob != null)
            {
                // The move happens before OpenWob, so the first UpdateView already shows the
                // container title on the picker button.
                Wob.MoveToContainer(defaultContainerWob);
            }
            OpenWob(Wob);
        }

        public void StartNewWob()
        {
            New(null);
        }

        public void OpenWob(WorkObject wob)
        {
            Wob = wob;
            PlanEditor.AttachWob(Wob);
            CanvasEditor.LoadCanvas(Wob);
            UpdateView();
        }

        public void ShowViewInFullScreenPage()
        {
            ParentPage = new FullScreenPage();
            ParentPage.Open(this);
            // Plan editor popups are hosted by the same page as the container picker.
            PlanEditor.SetPopUpHolder(ParentPage);
        }

        public void PrepareViewForClosure()
        {
            CanvasEditor.EndCanvasEdit();
            FlushView();
        }

        public void CloseView()
        {
            // Wob is cleared only after the save and the canvas release, since both still use the
            // current wob.
            Wob.SaveChangesDiscardingGhost();
            CanvasEditor.ReleaseCanvas();
            Wob = null;
        }

        public async Task ActivateCanvasEditor()
        {
            // Waits half a second before starting canvas editing, and the returned task completes
            // only once BeginCanvasEdit has been called.
            await Task.Delay(500);
            CanvasEditor.BeginCanvasEdit();
        }

        // UI Handlers
        private void ContainerPickerButton_Clicked(object sender, EventArgs e)
        {
            ContainerPicker = new WobContainerPicker()
            {
                SeekingWobType = Wob.Type,
                OnSelectionChanged = ContainerPicker_SelectionChanged,
                OnCanceled = ContainerPicker_Canceled
            };
            ParentPage.OpenPopUp(ContainerPicker);
            // Preselects the wob's current container, which may be null.
            ContainerPicker.SetInitialSelection((WorkObject)Wob.Container);
            ContainerPicker.SetFocusOnSearchEntry();
        }

        private void ContainerPicker_SelectionChanged()
        {
            // Moves only when the selection differs, so picking the current container again
            // changes nothing.
            if (Wob.Container != ContainerPicker.SelectedWob)
            {
                Wob.MoveToContainer(ContainerPicker.SelectedWob);
            }
            ParentPage.ClosePopUp(ContainerPicker);
            ContainerPicker = null;
            UpdateView();
        }

        private void ContainerPicker_Canceled()
        {
            // Cancelling closes and refreshes without touching the container.
            ParentPage.ClosePopUp(ContainerPicker);
            ContainerPicker = null;
            UpdateView();
        }

        private void SetHighlighted_Clicked(object sender, EventArgs e)
        {
            Wob.ToggleHighlighted();
            UpdateView();
        }

        private void CanvasEditor_Completed()
        {
            // The title mirrors the canvas's first line and is set only when it has changed.
            string firstline = CanvasEditor.GetFirstLine();
            if (Wob.Title != firstline)
            {
                Wob.SetTitle(firstline);
            }
            FlushView();
            UpdateView();
        }

        // UI Functions
        private string GetTagsList()
        {
            var sb = new StringBuilder();
            foreach (var tagwob in Wob.GetTags())
            {
                // A tag titled "Work" yields its icon symbol, a space, "Work" and two trailing
                // spaces; with no tags the result is an empty string.
                sb.Append(Icon.GetSymbol(tagwob.IconID));
                sb.Append(" ");
                sb.Append(tagwob.Title);
                sb.Append("  ");
            }
            return sb.ToString();
        }

        private void FlushView()
        {
            // Keeps the ghost state, unlike CloseView, which discards it.
            Wob.SaveChangesRetainingGhost();
        }

        /// <summary>
        /// Rebuilds header state from Wob. The footer reads, for example, "Archived
        /// &lt;updated&gt;｜Created &lt;created&gt;", and a ghost gets "(not yet)" appended with no
        /// space.
        /// </summary>
        private void UpdateView()
        {
            // Container picker UI
            ContainerPickerButton.IsVisible = Wob.CanBeContained() &&
                (Wob.Type != WobType.Pursuit || AppCore.FeatureMode != FeatureMode.Basic);
            // The button is hidden when the wob can't be contained, or when it is a Pursuit in
            // Basic feature mode.
            if (ContainerPickerButton.IsVisible)
            {
                if (Wob.Container != null)
                {
                    ContainerPickerButton.Text = Wob.Container.Title;
                }
                else
                {
                    ContainerPickerButton.Text = "Select folder";
                }
            }

            // Tags
            if (Wob.CanHaveMentions())
            {
                // When the wob can't have mentions, the label keeps whatever text it already had.
                TagsListLabel.Text = GetTagsList();
            }

            // Highlighted
            if (Wob.IsImportantHighlightType())
            {
                SetHighlighted.IsVisible = true;
                UIManager.HighlightButton(SetHighlighted, 
                    Wob.IsHighlighted);
            }
            else
            {
                SetHighlighted.IsVisible = false;
            }

            // Footer
            FooterLabel.Text =
                (Wob.State == WobState.Archived ? "Archived " :
                Wob.State == WobState.Deleted ? "Deleted " :
                "Updated ") +
                MCalendar.ToStringUserFriendly(Wob.Updated) +
                "｜Created " + 
                MCalendar.ToStringUserFriendly(Wob.Created) +
                (Wob.State == WobState.Ghost ? "(not yet)" : "");
        }
    }
}
