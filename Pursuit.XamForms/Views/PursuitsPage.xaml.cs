/*
 * Shows the projects drawer as a list and routes the user from it to project lists and project
 * creation. On first appearance it loads an assortment of active and deferred items grouped by
 * quests and attaches it to the list view. Every appearance then refreshes the list and registers
 * it with the UI manager, and leaving the page saves pending batch changes.
 */
using System;
using Pursuit.Core;
using Pursuit.XamForms.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pursuit.XamForms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PursuitsPage : ContentPage
	{
		public PursuitsPage()
		{
			InitializeComponent();
			ListView.OnItemSelected = new ItemSelectedEventHandler (ListView_ItemSelected);
		}

		internal void RefreshView()
		{
			UpdateView ();
		}

		/// <summary>
		/// Set after the first OnAppearing so the assortment is loaded and attached only once;
		/// later appearances just refresh.
		/// </summary>
		bool ViewInitialized;

		enum EventType
		{
			IncludeActiveToggled,
			IncludeFutureToggled,
			IncludeArchivedToggled
		}

		private void IncludeActive_Toggled (object sender, ToggledEventArgs e)
		{
			OnEvent (EventType.IncludeActiveToggled);
		}

		private void IncludeFuture_Toggled (object sender, ToggledEventArgs e)
		{
			OnEvent (EventType.IncludeFutureToggled);
		}

		private void IncludeArchived_Toggled (object sender, ToggledEventArgs e)
		{
			OnEvent (EventType.IncludeArchivedToggled);
		}

		private void NewProject_Clicked(object sender, EventArgs e)
		{
			var page = new PursuitDetails ();
			page.StartNewWob ();

			string flashMessage = null;

			// Decided while the details page is still open: a wob left in the Ghost state counts
			// as not created.
			page.BeforeViewClose = () =>
			{
				if (page.Wob.State != WobState.Ghost)
					flashMessage = $"Project '{page.Wob.Title}' created.";
				else
					flashMessage = $"Project wasn't created";
			};

			// Runs after the page has closed, so the flash message appears over this page.
			page.AfterViewClosed = () =>
			{
				if (flashMessage != null)
				{
					AppCore.Device.FlashMessageLong (flashMessage);
				}
			};

			page.ShowViewInFullScreenPage ();
			page.ActivateTitleEntry ();
		}

		private void ListView_ItemSelected (AssortmentItem selectedWobItem)
		{
			var page = new GenericListPage ();

			// Selections of any other wob type are ignored.
			if (selectedWobItem.Wob.Type == WobType.Pursuit)
			{
				page.OpenAssortment (AssortmentType.Project, selectedWobItem.Wob.ID.ToString());
				Navigation.PushAsync (page);
			}
		}

		private void OnEvent (EventType eventType)
		{
			switch (eventType)
			{
				case EventType.IncludeActiveToggled:
					break;

				case EventType.IncludeFutureToggled:
					break;

				case EventType.IncludeArchivedToggled:
					break;
			}
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			if (!ViewInitialized)
			{
				var assortment = AppCore.MemStore.LoadAssortment (AssortmentType.ProjectsDrawer, null, false);
				assortment.IncludeActive = true;
				assortment.IncludeDeferred = true;
				assortment.GroupByQuests = true;

				ListView.AttachAssortment (assortment);

				ViewInitialized = true;
			}

			UpdateView ();

			App.UIManager.VisibleListView = ListView;
			App.UIManager.LastAssortmentKeyWob = ListView.Assortment.KeyWob;
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();

			// Pending batch edits are written whenever the page is hidden, including when a
			// project list is pushed over it.
			ListView.Assortment.SaveBatchChanges ();
		}

		void UpdateView ()
		{
			ListView.RefreshView ();
		}

		private void NewProject_Clicked_1 (object sender, EventArgs e)
		{

		}
	}
}
