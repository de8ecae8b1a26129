// Stand-in for Xamarin.Forms ListView and its cells: items, grouping, selection and tapping, and rows made
// from the ItemTemplate with the item as BindingContext. The host reads rows through GetGroupHeading,
// GetItemText and GetItemView, and taps a row with SendItemTapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public abstract class Cell : Element
    {
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View view;

        public View View
        {
            get { return view; }
            set
            {
                if (view != null)
                    view.Parent = null;
                view = value;
                if (value != null)
                    value.Parent = this;
                OnPropertyChanged();
            }
        }

        internal override IEnumerable<Element> LogicalChildren
        {
            get { if (view != null) yield return view; }
        }
    }

    public class ListView : View
    {
        IEnumerable itemsSource;
        DataTemplate itemTemplate;
        Binding groupDisplayBinding;
        bool isGroupingEnabled;
        object selectedItem;
        bool hasUnevenRows;
        readonly Dictionary<object, Cell> cells = new Dictionary<object, Cell>(ReferenceEqualityComparer.Instance);

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                // Changes made inside an observable collection are not watched here, unlike
                // Xamarin.Forms, which updates its rows; cached cells are dropped only when
                // ItemsSource or ItemTemplate is set again.
                itemsSource = value;
                ClearCells();
                OnPropertyChanged();
            }
        }

        public DataTemplate ItemTemplate
        {
            get { return itemTemplate; }
            set
            {
                itemTemplate = value;
                ClearCells();
                OnPropertyChanged();
            }
        }

        public Binding GroupDisplayBinding { get { return groupDisplayBinding; } set { Set(ref groupDisplayBinding, value); } }
        public bool IsGroupingEnabled { get { return isGroupingEnabled; } set { Set(ref isGroupingEnabled, value); } }
        public bool HasUnevenRows { get { return hasUnevenRows; } set { Set(ref hasUnevenRows, value); } }

        // A change raises ItemSelected.
        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (ReferenceEquals(selectedItem, value))
                    return;
                selectedItem = value;
                OnPropertyChanged();
                ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs());
            }
        }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        // Nothing is drawn: nothing to scroll.
        public void ScrollTo(object item, ScrollToPosition position, bool animated)
        {
        }

        // The user taps the row of item: it becomes the selection, then ItemTapped.
        public void SendItemTapped(object item)
        {
            SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
        }

        // A group's heading: GroupDisplayBinding, else its Heading, else ToString().
        public string GetGroupHeading(object group)
        {
            if (group == null)
                return null;
            if (groupDisplayBinding is Binding binding)
                return binding.Evaluate(group)?.ToString();
            var heading = group.GetType().GetProperty("Heading");
            if (heading != null)
                return heading.GetValue(group)?.ToString();
            return group.ToString();
        }

        // A row's text: the visible texts of its cell joined with " | ", else the item's Title, else ToString().
        public string GetItemText(object item)
        {
            if (item == null)
                return null;
            string text = TextOf(GetCell(item));
            if (!string.IsNullOrEmpty(text))
                return text;
            var title = item.GetType().GetProperty("Title");
            if (title != null)
                return title.GetValue(item)?.ToString();
            return item.ToString();
        }

        // The view of item's row (made once from the ItemTemplate), or null.
        public View GetItemView(object item) => (GetCell(item) as ViewCell)?.View;

        Cell GetCell(object item)
        {
            if (item == null || itemTemplate == null)
                return null;
            if (!cells.TryGetValue(item, out var cell))
            {
                cell = CreateCell(itemTemplate, item);
                cells[item] = cell;
            }
            return cell;
        }

        Cell CreateCell(DataTemplate template, object context)
        {
            var content = template.CreateContent();
            // A template whose content is a View is wrapped in a ViewCell here; Xamarin.Forms
            // expects an ItemTemplate to create a Cell itself.
            var cell = content as Cell ?? new ViewCell { View = (View)content };
            cell.BindingContext = context;
            cell.Parent = this;
            return cell;
        }

        void ClearCells()
        {
            foreach (var cell in cells.Values)
                cell.Parent = null;
            cells.Clear();
        }

        static string TextOf(Cell cell)
        {
            if (cell is ViewCell viewCell && viewCell.View != null)
            {
                var texts = new List<string>();
                CollectTexts(viewCell.View, texts);
                return string.Join(" | ", texts);
            }
            return null;
        }

        static void CollectTexts(Element element, List<string> texts)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            string text = element is Label label ? label.Text : element is Button button ? button.Text : null;
            if (!string.IsNullOrEmpty(text))
                texts.Add(text);
            foreach (var child in Internals.ElementTree.Children(element))
                CollectTexts(child, texts);
        }
    }
}
