// Stand-in for the Xamarin.Forms pages and navigation (Page, ContentPage, NavigationPage, TabbedPage,
// INavigation with one modal stack for the application, ToolbarItem). Pages report OnAppearing and
// OnDisappearing as they are shown and hidden.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class Page : VisualElement
    {
        string title;
        FileImageSource icon;
        bool hasAppeared;

        public Page()
        {
            ToolbarItems = new ElementCollection<ToolbarItem>(this);
        }

        public string Title { get { return title; } set { Set(ref title, value); } }
        public FileImageSource Icon { get { return icon; } set { Set(ref icon, value); } }

        public IList<ToolbarItem> ToolbarItems { get; }

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        // The page is shown: OnAppearing (once until it is hidden again), then the page it shows inside.
        public void SendAppearing()
        {
            // Only OnAppearing runs here. The Xamarin.Forms Page also raises its Appearing event
            // at this point, and Disappearing in SendDisappearing, but this stub has no such
            // events.
            if (hasAppeared)
                return;
            hasAppeared = true;
            OnAppearing();
            ShownChild?.SendAppearing();
        }

        // The page is hidden: OnDisappearing, then the page it shows inside.
        public void SendDisappearing()
        {
            if (!hasAppeared)
                return;
            hasAppeared = false;
            OnDisappearing();
            ShownChild?.SendDisappearing();
        }

        internal bool HasAppeared => hasAppeared;

        // The page shown inside this one (a NavigationPage's or TabbedPage's CurrentPage).
        internal virtual Page ShownChild => null;

        internal override IEnumerable<Element> LogicalChildren => ToolbarItems;
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        View content;

        public View Content
        {
            get { return content; }
            set { SetChild(ref content, value); }
        }

        internal override IEnumerable<Element> LogicalChildren
        {
            get
            {
                foreach (var item in base.LogicalChildren)
                    yield return item;
                if (content != null)
                    yield return content;
            }
        }
    }

    public class NavigationPage : Page
    {
        readonly List<Page> stack = new List<Page>();

        public NavigationPage(Page root)
        {
            Push(root);
        }

        public Page CurrentPage => stack.Count > 0 ? stack[stack.Count - 1] : null;

        internal override Page ShownChild => CurrentPage;

        internal override IEnumerable<Element> LogicalChildren
        {
            get
            {
                foreach (var item in base.LogicalChildren)
                    yield return item;
                foreach (var page in stack)
                    yield return page;
            }
        }

        void Push(Page page)
        {
            stack.Add(page);
            page.Parent = this;
            OnPropertyChanged(nameof(CurrentPage));
        }

        /// <summary>
        /// The animated flag is ignored and the returned task is already complete, with no Pushed
        /// event. A Xamarin.Forms NavigationPage hands the push to the platform renderer, raises
        /// Pushed and may animate the change.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            var previous = CurrentPage;
            if (HasAppeared)
                previous?.SendDisappearing();
            Push(page);
            if (HasAppeared)
                page.SendAppearing();
            return Task.CompletedTask;
        }
    }

    [ContentProperty("Children")]
    public abstract class MultiPage<T> : Page where T : Page
    {
        T currentPage;

        protected MultiPage()
        {
            var children = new PageCollection(this);
            Children = children;
        }

        public IList<T> Children { get; }

        // Changing the tab hides the old tab's page and shows the new one.
        public T CurrentPage
        {
            get { return currentPage; }
            set
            {
                if (ReferenceEquals(currentPage, value))
                    return;
                var previous = currentPage;
                currentPage = value;
                if (HasAppeared)
                {
                    previous?.SendDisappearing();
                    value?.SendAppearing();
                }
                OnPropertyChanged();
            }
        }

        internal override Page ShownChild => currentPage;

        internal override IEnumerable<Element> LogicalChildren
        {
            get
            {
                foreach (var item in base.LogicalChildren)
                    yield return item;
                foreach (var page in Children)
                    yield return page;
            }
        }

        sealed class PageCollection : ElementCollection<T>
        {
            readonly MultiPage<T> owner;

            public PageCollection(MultiPage<T> owner) : base(owner)
            {
                this.owner = owner;
            }

            protected override void InsertItem(int index, T item)
            {
                base.InsertItem(index, item);
                if (owner.CurrentPage == null)
                    owner.CurrentPage = item;
            }

            protected override void RemoveItem(int index)
            {
                var item = this[index];
                base.RemoveItem(index);
                if (ReferenceEquals(owner.CurrentPage, item))
                    owner.CurrentPage = Count > 0 ? this[0] : null;
            }
        }
    }

    public class TabbedPage : MultiPage<Page>
    {
    }

    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
    }

    // An element's Navigation: pushes go to the nearest NavigationPage around it; modal pages go onto
    // the one modal stack of the application, shown above the main page.
    internal sealed class NavigationProxy : INavigation
    {
        static readonly List<Page> Modals = new List<Page>();
        readonly VisualElement owner;

        public NavigationProxy(VisualElement owner)
        {
            this.owner = owner;
        }

        NavigationPage NearestNavigationPage
        {
            get
            {
                for (Element e = owner; e != null; e = e.Parent)
                    if (e is NavigationPage navigationPage)
                        return navigationPage;
                return null;
            }
        }

        NavigationPage RequireNavigationPage => NearestNavigationPage
            ?? throw new InvalidOperationException("PushAsync is not supported globally on macOS, please use a NavigationPage.");

        public IReadOnlyList<Page> ModalStack => Modals.ToArray();

        public Task PushAsync(Page page) => RequireNavigationPage.PushAsync(page, true);

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        /// <summary>
        /// The animated flag is ignored and the task is already complete. Xamarin.Forms passes the
        /// modal push to the platform, which may animate it.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated)
        {
            TopPage?.SendDisappearing();
            Modals.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            if (Modals.Count == 0)
                throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = Modals[Modals.Count - 1];
            Modals.RemoveAt(Modals.Count - 1);
            page.SendDisappearing();
            VisualElement.ReleaseFocusWithin(page);
            page.Parent = null;
            TopPage?.SendAppearing();
            return Task.FromResult(page);
        }

        static Page TopPage => Modals.Count > 0 ? Modals[Modals.Count - 1] : Application.Current?.MainPage;
    }

    public class MenuItem : Element
    {
        string text;

        public string Text { get { return text; } set { Set(ref text, value); } }

        public event EventHandler Clicked;

        // The user picks the item.
        public void Activate()
        {
            // Only Clicked is raised. This stub has no Command, which a Xamarin.Forms MenuItem
            // also executes when it is activated.
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ToolbarItem : MenuItem
    {
        ToolbarItemOrder order;

        public ToolbarItemOrder Order { get { return order; } set { Set(ref order, value); } }
    }
}
