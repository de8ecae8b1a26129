/*
 * Shows a one-day agenda. On first appearance it loads a calendar assortment from the memory
 * store, includes active and deferred items, opens it at today if it has no items yet, and
 * attaches it to the list view. The navigation buttons and the date picker change the assortment's
 * date, then UpdateView syncs the picker, the label and the today button and refreshes the list.
 * Selecting an item opens a card popup, and leaving the page saves the assortment's batch changes.
 * Each appearance also registers the list view and its key wob with the UI manager.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Pursuit.Core;

namespace Pursuit.XamForms.Views {
  // To be exact this is the Agenda for today.
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class TodayAgenda : ContentPage {
    /// <summary>
    /// Set on the first OnAppearing so the assortment is loaded and attached only once; later
    /// appearances just refresh.
    /// </summary>
    bool ViewInitialized = false;
    /// <summary>
    /// True while UpdateView writes to controls, so the DateSelected raised by setting
    /// DayDatePicker.Date does not loop back into SetPageDate; the button handlers check it too.
    /// </summary>
    bool IgnoreUIEvents = false;

    public TodayAgenda() {
      InitializeComponent();

      // Set Callbacks
      AgendaListView.OnItemSelected = ListView_ItemSelected;
    }

    internal void RefreshView() {
      UpdateView();
    }

    void GoToTodayButton_Clicked(System.Object sender, System.EventArgs e) {
      if (IgnoreUIEvents)
        return;

      this.ShiftPageDateByDays(0);
    }

    void PreviousDayButton_Clicked(System.Object sender, System.EventArgs e) {
      if (IgnoreUIEvents)
        return;

      this.ShiftPageDateByDays(-1);
    }

    void NextDayButton_Clicked(System.Object sender, System.EventArgs e) {
      if (IgnoreUIEvents)
        return;

      this.ShiftPageDateByDays(1);
    }

    void DayDatePicker_DateSelected(System.Object sender, Xamarin.Forms.DateChangedEventArgs e) {
      if (IgnoreUIEvents)
        return;

      this.SetPageDate(this.DayDatePicker.Date);
    }

    void DayDatePickerButton_Clicked(System.Object sender, System.EventArgs e) {
      if (IgnoreUIEvents)
        return;

      this.DayDatePicker.Focus();
    }

    private void ListView_ItemSelected(AssortmentItem selectedWobItem) {
      App.UIManager.ShowCardPopup(selectedWobItem.Wob);
    }

    void NewCardButton_Clicked(System.Object sender, System.EventArgs e) {
      // WobType.Generic is sufficient here for the generic wob type and not the application
      // specific wob type.
      App.UIManager.ShowNewCardPopup( WobType.Card, null );
    }

    protected override void OnAppearing() {
      base.OnAppearing();

      if (!this.ViewInitialized) {
        var assortment = AppCore.MemStore.LoadAssortment(AssortmentType.Calendar, null, false);
        assortment.IncludeActive = true;
        assortment.IncludeDeferred = true;

        // An assortment whose Items is still null is given today's date and opened; otherwise it
        // is used as loaded.
        if (assortment.Items == null) { 
          assortment.SetUserDate(MCalendar.Today); 
          assortment.Open();
        }

        // We don't keep collection in the List View because it's mutable - wobs can change
        // with SQL statements and we need to keep the list up-to-date all the time.
        AgendaListView.AttachAssortment(assortment);

        this.ViewInitialized = true;
      }

      UpdateView();

      // Done on every appearance, after the view is updated, not only the first.
      App.UIManager.VisibleListView = this.AgendaListView;
      App.UIManager.LastAssortmentKeyWob = this.AgendaListView.Assortment.KeyWob;
    }

    protected override void OnDisappearing() {
      base.OnDisappearing();
      this.AgendaListView.Assortment.SaveBatchChanges();
    }

    private void SetPageDate(DateTime date) {
      AgendaListView.Assortment.ApplyDate(date);
      UpdateView();
    }

    private void ShiftPageDateByDays(int daysToAdd) {
      AgendaListView.Assortment.ApplyPeriodShift(daysToAdd);
      UpdateView();
    }

    private void UpdateView() {
      this.IgnoreUIEvents = true;

      this.DayDatePicker.Date = AgendaListView.Assortment.UserPeriodStartDate;
      this.DayDateLabel.Text = MCalendar.ToStringUserFriendly(AgendaListView.Assortment.UserPeriodStartDate);

      // Viewing tomorrow enables the button; viewing today disables it.
      this.GoToTodayButton.IsEnabled = AgendaListView.Assortment.UserPeriodStartDate != MCalendar.Today;

      this.AgendaListView.RefreshView();
      // Cleared only after the list refresh, so events raised during it are also ignored.
      this.IgnoreUIEvents = false;
    }
  }
}
