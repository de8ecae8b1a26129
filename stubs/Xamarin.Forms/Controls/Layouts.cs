// Stand-in for the Xamarin.Forms layouts (StackLayout, Grid, FlexLayout, ScrollView, ContentView, Frame):
// they hold their children and keep the layout values; no positions are computed.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    // A child list that makes its owner the parent of what is added.
    public class ElementCollection<T> : Collection<T> where T : Element
    {
        readonly Element owner;

        internal ElementCollection(Element owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.Parent = owner;
        }

        protected override void SetItem(int index, T item)
        {
            this[index].Parent = null;
            base.SetItem(index, item);
            item.Parent = owner;
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            item.Parent = null;
        }

        protected override void ClearItems()
        {
            var items = new List<T>(this);
            base.ClearItems();
            foreach (var item in items)
                item.Parent = null;
        }
    }

    public abstract class Layout : View
    {
        Thickness padding;

        public Thickness Padding { get { return padding; } set { Set(ref padding, value); } }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        protected Layout()
        {
            Children = CreateChildren();
        }

        public IList<T> Children { get; }

        internal virtual IList<T> CreateChildren() => new ElementCollection<T>(this);

        internal override IEnumerable<Element> LogicalChildren => Children;
    }

    public class StackLayout : Layout<View>
    {
        StackOrientation orientation;
        double spacing = 6;

        public StackOrientation Orientation { get { return orientation; } set { Set(ref orientation, value); } }
        public double Spacing { get { return spacing; } set { Set(ref spacing, value); } }
    }

    public class FlexLayout : Layout<View>
    {
    }

    public sealed class RowDefinition
    {
        public GridLength Height { get; set; } = GridLength.Star;
    }

    public sealed class ColumnDefinition
    {
        public GridLength Width { get; set; } = GridLength.Star;
    }

    public sealed class RowDefinitionCollection : Collection<RowDefinition>
    {
    }

    public sealed class ColumnDefinitionCollection : Collection<ColumnDefinition>
    {
    }

    public class Grid : Layout<View>
    {
        double rowSpacing = 6;
        double columnSpacing = 6;

        public new GridChildren Children => (GridChildren)base.Children;

        internal override IList<View> CreateChildren() => new GridChildren(this);

        public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
        public double RowSpacing { get { return rowSpacing; } set { Set(ref rowSpacing, value); } }
        public double ColumnSpacing { get { return columnSpacing; } set { Set(ref columnSpacing, value); } }

        // Attached properties: kept on the child, read by nobody (no layout).
        public static void SetRow(BindableObject bindable, int value) => bindable.AttachedValues["Grid.Row"] = value;
        public static void SetColumn(BindableObject bindable, int value) => bindable.AttachedValues["Grid.Column"] = value;
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.AttachedValues["Grid.RowSpan"] = value;
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.AttachedValues["Grid.ColumnSpan"] = value;

        public sealed class GridChildren : ElementCollection<View>
        {
            internal GridChildren(Grid owner) : base(owner)
            {
            }

            public void Add(View view, int left, int top)
            {
                SetColumn(view, left);
                SetRow(view, top);
                Add(view);
            }

            /// <summary>
            /// No range checks are made here, unlike Xamarin.Forms, which throws
            /// ArgumentOutOfRangeException for a negative start or an end that is not past its
            /// start. A right of 3 and a left of 1 give a span of 2.
            /// </summary>
            public void Add(View view, int left, int right, int top, int bottom)
            {
                SetColumn(view, left);
                SetColumnSpan(view, right - left);
                SetRow(view, top);
                SetRowSpan(view, bottom - top);
                Add(view);
            }
        }
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        View content;

        public View Content
        {
            get { return content; }
            set { SetChild(ref content, value); }
        }

        internal override IEnumerable<Element> LogicalChildren
        {
            get { if (content != null) yield return content; }
        }
    }

    public class Frame : ContentView
    {
        public Frame()
        {
            Padding = new Thickness(20);
        }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        View content;

        public View Content
        {
            get { return content; }
            set { SetChild(ref content, value); }
        }

        // Nothing is drawn: nothing to scroll.
        public Task ScrollToAsync(double x, double y, bool animated)
        {
            return Task.CompletedTask;
        }

        internal override IEnumerable<Element> LogicalChildren
        {
            get { if (content != null) yield return content; }
        }
    }
}
