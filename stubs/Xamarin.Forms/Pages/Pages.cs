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
        Thickness padding;
        ImageSource iconImageSource;
        FileImageSource icon;
        bool isBusy;
        bool hasAppeared;

        public Page()
        {
            ToolbarItems = new ElementCollection<ToolbarItem>(this);
        }

        public string Title { get { return title; } set { Set(ref title, value); } }
        public Thickness Padding { get { return padding; } set { Set(ref padding, value); } }
        public ImageSource IconImageSource { get { return iconImageSource; } set { Set(ref iconImageSource, value); } }
        public FileImageSource Icon { get { return icon; } set { Set(ref icon, value); } }
        public bool IsBusy { get { return isBusy; } set { Set(ref isBusy, value); } }

        public IList<ToolbarItem> ToolbarItems { get; }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        // The page is shown: OnAppearing (once until it is hidden again), then the page it shows inside.
        public void SendAppearing()
        {
            if (hasAppeared)
                return;
            hasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            ShownChild?.SendAppearing();
        }

        // The page is hidden: OnDisappearing, then the page it shows inside.
        public void SendDisappearing()
        {
            if (!hasAppeared)
                return;
            hasAppeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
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

        public NavigationPage()
        {
        }

        public NavigationPage(Page root)
        {
            Push(root);
        }

        public Page CurrentPage => stack.Count > 0 ? stack[stack.Count - 1] : null;
        public Page RootPage => stack.Count > 0 ? stack[0] : null;
        internal IReadOnlyList<Page> Stack => stack;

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

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;

        void Push(Page page)
        {
            stack.Add(page);
            page.Parent = this;
            OnPropertyChanged(nameof(CurrentPage));
        }

        public Task PushAsync(Page page) => PushAsync(page, true);

        public Task PushAsync(Page page, bool animated)
        {
            var previous = CurrentPage;
            if (HasAppeared)
                previous?.SendDisappearing();
            Push(page);
            if (HasAppeared)
                page.SendAppearing();
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            if (stack.Count <= 1)
                return Task.FromResult<Page>(null);
            var page = CurrentPage;
            if (HasAppeared)
                page.SendDisappearing();
            stack.RemoveAt(stack.Count - 1);
            page.Parent = null;
            OnPropertyChanged(nameof(CurrentPage));
            if (HasAppeared)
                CurrentPage.SendAppearing();
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return Task.FromResult(page);
        }

        public async Task PopToRootAsync(bool animated = true)
        {
            while (stack.Count > 1)
                await PopAsync(animated);
        }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page)
        {
            Page = page;
        }

        public Page Page { get; }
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
                CurrentPageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CurrentPageChanged;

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
        IReadOnlyList<Page> NavigationStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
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

        public IReadOnlyList<Page> NavigationStack => NearestNavigationPage?.Stack ?? new Page[0];

        public Task PushAsync(Page page) => RequireNavigationPage.PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) => RequireNavigationPage.PushAsync(page, animated);
        public Task<Page> PopAsync() => RequireNavigationPage.PopAsync(true);
        public Task<Page> PopAsync(bool animated) => RequireNavigationPage.PopAsync(animated);
        public Task PopToRootAsync() => RequireNavigationPage.PopToRootAsync(true);
        public Task PopToRootAsync(bool animated) => RequireNavigationPage.PopToRootAsync(animated);

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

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
        bool isEnabled = true;
        ImageSource iconImageSource;
        ICommand command;
        object commandParameter;

        public string Text { get { return text; } set { Set(ref text, value); } }
        public bool IsEnabled { get { return isEnabled; } set { Set(ref isEnabled, value); } }
        public ImageSource IconImageSource { get { return iconImageSource; } set { Set(ref iconImageSource, value); } }
        public ICommand Command { get { return command; } set { Set(ref command, value); } }
        public object CommandParameter { get { return commandParameter; } set { Set(ref commandParameter, value); } }

        public event EventHandler Clicked;

        // The user picks the item.
        public void Activate()
        {
            if (Command != null && IsEnabled && Command.CanExecute(CommandParameter))
                Command.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ToolbarItem : MenuItem
    {
        ToolbarItemOrder order;
        int priority;

        public ToolbarItemOrder Order { get { return order; } set { Set(ref order, value); } }
        public int Priority { get { return priority; } set { Set(ref priority, value); } }
        public FileImageSource Icon { get; set; }
    }
}
