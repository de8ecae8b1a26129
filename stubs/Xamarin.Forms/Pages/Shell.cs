// Stand-in for Xamarin.Forms Shell (AppShell.xaml, not used on macOS): items with routes, the current item,
// the flyout header, and GoToAsync("//route/route") selecting the items along the route.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    /// <summary>
    /// Only Default and CollapseOnScroll; the Forms enum also has Fixed and Scroll.
    /// </summary>
    public enum FlyoutHeaderBehavior
    {
        Default,
        CollapseOnScroll
    }

    /// <summary>
    /// Only AsSingleItem; the Forms enum also has AsMultipleItems.
    /// </summary>
    public enum FlyoutDisplayOptions
    {
        AsSingleItem
    }

    public class BaseShellItem : Element
    {
        string title;
        string route;
        ImageSource icon;
        ImageSource flyoutIcon;

        public string Title { get { return title; } set { Set(ref title, value); } }
        public string Route { get { return route; } set { Set(ref route, value); } }
        public ImageSource Icon { get { return icon; } set { Set(ref icon, value); } }
        public ImageSource FlyoutIcon { get { return flyoutIcon; } set { Set(ref flyoutIcon, value); } }
    }

    public class ShellContent : BaseShellItem
    {
        DataTemplate contentTemplate;

        public DataTemplate ContentTemplate { get { return contentTemplate; } set { Set(ref contentTemplate, value); } }
    }

    // An item holding other shell items; the first added is the current one.
    [ContentProperty("Items")]
    public class ShellGroupItem : BaseShellItem
    {
        BaseShellItem currentItem;

        public ShellGroupItem()
        {
            Items = new ItemCollection(this);
        }

        public IList<BaseShellItem> Items { get; }

        public BaseShellItem CurrentItem { get { return currentItem; } set { Set(ref currentItem, value); } }

        internal override IEnumerable<Element> LogicalChildren => Items;

        sealed class ItemCollection : ElementCollection<BaseShellItem>
        {
            readonly ShellGroupItem owner;

            public ItemCollection(ShellGroupItem owner) : base(owner)
            {
                this.owner = owner;
            }

            protected override void InsertItem(int index, BaseShellItem item)
            {
                base.InsertItem(index, item);
                if (owner.CurrentItem == null)
                    owner.CurrentItem = item;
            }
        }
    }

    public class ShellSection : ShellGroupItem
    {
    }

    public class Tab : ShellSection
    {
    }

    public class ShellItem : ShellGroupItem
    {
    }

    public class FlyoutItem : ShellItem
    {
        FlyoutDisplayOptions flyoutDisplayOptions;

        public FlyoutDisplayOptions FlyoutDisplayOptions { get { return flyoutDisplayOptions; } set { Set(ref flyoutDisplayOptions, value); } }
    }

    [ContentProperty("Items")]
    public class Shell : Page
    {
        BaseShellItem currentItem;
        object flyoutHeader;
        FlyoutHeaderBehavior flyoutHeaderBehavior;
        bool flyoutIsPresented;

        public Shell()
        {
            Items = new ShellItems(this);
        }

        public static Shell Current => Application.Current?.MainPage as Shell;

        /// <summary>
        /// Any BaseShellItem may be added and is kept as given, unlike Forms, which types this list
        /// as ShellItem and wraps a bare section or content in the items it needs.
        /// </summary>
        public IList<BaseShellItem> Items { get; }
        public BaseShellItem CurrentItem { get { return currentItem; } set { Set(ref currentItem, value); } }
        public FlyoutHeaderBehavior FlyoutHeaderBehavior { get { return flyoutHeaderBehavior; } set { Set(ref flyoutHeaderBehavior, value); } }
        public bool FlyoutIsPresented { get { return flyoutIsPresented; } set { Set(ref flyoutIsPresented, value); } }

        public object FlyoutHeader
        {
            get { return flyoutHeader; }
            set
            {
                if (flyoutHeader is Element old)
                    old.Parent = null;
                flyoutHeader = value;
                if (value is Element element)
                    element.Parent = this;
                OnPropertyChanged();
            }
        }

        internal override IEnumerable<Element> LogicalChildren
        {
            get
            {
                foreach (var item in base.LogicalChildren)
                    yield return item;
                if (flyoutHeader is Element header)
                    yield return header;
                foreach (var item in Items)
                    yield return item;
            }
        }

        // "//settings/account": each route segment selects the item of that route one level down.
        public Task GoToAsync(string state)
        {
            IList<BaseShellItem> level = Items;
            Action<BaseShellItem> select = item => CurrentItem = item;
            // Empty segments are dropped, so relative and absolute routes act alike here, a query
            // string stays part of its segment, and no Navigating or Navigated event is raised,
            // unlike Forms.
            foreach (var segment in state.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                BaseShellItem found = null;
                foreach (var item in level)
                    if (item.Route == segment)
                        found = item;
                if (found == null)
                    throw new ArgumentException("Shell: no route '" + segment + "' in " + state);
                select(found);
                var group = found as ShellGroupItem;
                if (group == null)
                    break;
                level = group.Items;
                select = item => group.CurrentItem = item;
            }
            return Task.CompletedTask;
        }

        sealed class ShellItems : ElementCollection<BaseShellItem>
        {
            readonly Shell owner;

            public ShellItems(Shell owner) : base(owner)
            {
                this.owner = owner;
            }

            protected override void InsertItem(int index, BaseShellItem item)
            {
                base.InsertItem(index, item);
                if (owner.CurrentItem == null)
                    owner.CurrentItem = item;
            }
        }
    }
}
