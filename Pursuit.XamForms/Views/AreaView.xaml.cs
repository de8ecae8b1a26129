/*
 * Edits an area work object inside a full-screen page, where a canvas editor and a title entry
 * both write into the same object. Title edits are tracked by a dirty flag and stored when the
 * entry loses focus or the view is prepared for closing. Intermediate saves keep ghost status,
 * while the closing save discards it before the canvas is released.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Pursuit.Core;

namespace Pursuit.XamForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AreaView : ContentView, IFullScreenView
    {
        /// <summary>
        /// Set by any text change and cleared once the title is stored or reloaded, so leaving the
        /// entry without edits writes nothing.
        /// </summary>
        private bool IsTitleEntryTextChanged = false;
        
        public FullScreenPage ParentPage { get; private set; } = null;
        public FullScreenPageEventHandler BeforeViewClose { get; set; } = null;
        public FullScreenPageEventHandler AfterViewClosed { get; set; } = null;
        public WorkObject Wob { get; private set; } = null;
       
        public AreaView()
        {
            InitializeComponent();

            // Each completed canvas edit saves the object and then reloads the title from it.
            CanvasEditor.OnCompleted = new WobCanvasEditorChangedEventHandler(CanvasEditor_Completed);
        }

        // Create a new WOB
        public void StartNewWob()
        {
            Wob = new WorkObject(WobType.Area);
            
            OpenWob(Wob);
        }

        // Load WOB for view
        public void OpenWob(WorkObject wob)
        {
            Wob = wob;

            CanvasEditor.LoadCanvas(Wob);

            UpdateView();
        }

        public void ShowViewInFullScreenPage()
        {
            ParentPage = new FullScreenPage();

            ParentPage.Open(this);
        }

        public void PrepareViewForClosure()
        {
            // Stores a pending title before the flush so that the save includes it.
            if (IsTitleEntryTextChanged)
                Wob.SetTitle(TitleEntry.Text);
            IsTitleEntryTextChanged = false;
            FlushView();
        }

        public void CloseView()
        {
            // Only PrepareViewForClosure stores a pending title, so it should run first;
            // afterwards Wob is null until OpenWob or StartNewWob is called again.
            Wob.SaveChangesDiscardingGhost();

            CanvasEditor.ReleaseCanvas();
            Wob = null;
        }

        internal void ActivateTitleEntry()
        {
            TitleEntry.Focus();
        }

        private void TitleEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            IsTitleEntryTextChanged = true;
        }

        private void TitleEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if (!IsTitleEntryTextChanged)
                return;

            Wob.SetTitle(TitleEntry.Text);
            IsTitleEntryTextChanged = false;

            FlushView();
            UpdateView();
        }

        private void CanvasEditor_Completed()
        {
            FlushView();
            UpdateView();
        }

        // Storage: save edits to storage without resetting ghost status
        private void FlushView()
        {
            CanvasEditor.FlushView();
            Wob.SaveChangesRetainingGhost();
        }

        private void UpdateView()
        {
            TitleEntry.Text = Wob.Title;
            // Assigning Text can fire the TextChanged handler, so the flag is reset here to keep a
            // reload from counting as an edit.
            IsTitleEntryTextChanged = false;
        }
    }
}
