/*
 * A page that shows one day of Timeline notes and lets the user move between days. On first
 * appearance it loads the Timeline assortment, sets it to today if it has no items yet, and
 * attaches it to the list view. Navigation handlers change the assortment's date and then call
 * UpdateView, which copies that date back into the controls. Pending changes are saved when the
 * page disappears.
 */
using Pursuit.Core;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pursuit.XamForms.Views {
  
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class TodayNotes : ContentPage
  {
    private bool ViewInitialized = false;
    private bool IgnoreUIEvents = false;   // True when updating view

    public TodayNotes() {
      InitializeComponent();
      NotesListView.OnItemSelected = ListView_ItemSelected;
    }

    internal void RefreshView() {
      UpdateView();
    }

    // UI Events -----------------------------------------------
    
    void GoToTodayButton_Clicked(object sender, EventArgs e) {     
      if(IgnoreUIEvents) return;      
      ShiftPageDateByDays(0);
    }
    void PreviousDayButton_Clicked(object sender, EventArgs e) {
      if(IgnoreUIEvents) return;      
      ShiftPageDateByDays(-1);
    }
    void NextDayButton_Clicked(object sender, EventArgs e) {
      if(IgnoreUIEvents) return;      
      ShiftPageDateByDays(+1);
    }
    void DayDatePicker_DateSelected(object sender, DateChangedEventArgs e) {
      if(IgnoreUIEvents) return;      
      SetPageDate(DayDatePicker.Date);
    }
    void DayDatePickerButton_Clicked(object sender, EventArgs e) {
      if(IgnoreUIEvents) return;
      DayDatePicker.Focus();
    }

    void ListView_ItemSelected(AssortmentItem selectedWobItem) {        
      App.UIManager.ShowCardPopup(selectedWobItem.Wob);
    }

    // Menu bar button collection
    void NewCardButton_Clicked(object sender, EventArgs e) {
      App.UIManager.ShowNewCardPopup(WobType.Card, null);
    }

    protected override void OnAppearing() {
      base.OnAppearing();
      // Attach the assortment only once, so later appearances just refresh the controls.
      if (!ViewInitialized) {
        var asmt = AppCore.MemStore.LoadAssortment(AssortmentType.Timeline, null, true);
        asmt.IncludeActive = true;
        asmt.IncludeDeferred = true;
        // Null Items means the assortment has not been loaded, so it is loaded starting from
        // today.
        if (asmt.Items == null) {
          asmt.SetUserDate(MCalendar.Today);
          asmt.LoadFresh();          
        }
        NotesListView.AttachAssortment(asmt);
        ViewInitialized = true;
      }
      UpdateView();
      App.UIManager.VisibleListView = NotesListView;
      App.UIManager.LastAssortmentKeyWob = NotesListView.Assortment.KeyWob;
    }

    protected override void OnDisappearing() {
      base.OnDisappearing();
      // Saves batched edits each time the user leaves the page.
      NotesListView.Assortment.SaveBatchChanges();
    }

    // Day view paging and refresh -----------------------------
    
    void SetPageDate(DateTime date) {
      NotesListView.Assortment.ApplyDate(date);
      UpdateView();
    }
    void ShiftPageDateByDays(int daysToAdd) {
      NotesListView.Assortment.ApplyPeriodShift(daysToAdd);
      UpdateView();
    }
    void UpdateView() {
      // Setting DayDatePicker.Date raises DateSelected. The flag keeps that handler from calling
      // SetPageDate again while the view is updating.
      IgnoreUIEvents = true;
      DayDatePicker.Date = NotesListView.Assortment.UserPeriodStartDate;
      DayDateLabel.Text = MCalendar.ToStringUserFriendly(NotesListView.Assortment.UserPeriodStartDate); 
      // The Today button is disabled when today is already shown.
      GoToTodayButton.IsEnabled = (NotesListView.Assortment.UserPeriodStartDate != MCalendar.Today);
      NotesListView.RefreshView();
      IgnoreUIEvents = false;
    }
  }
}
