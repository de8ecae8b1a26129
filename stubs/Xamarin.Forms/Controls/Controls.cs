// Stand-in for the Xamarin.Forms controls the project uses (Label, Button, Entry, Editor, Switch,
// DatePicker, TimePicker, Picker, ActivityIndicator, BoxView): their values and events, and the
// Send... calls that fire an event as a user would. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class Label : View
    {
        string text;
        Color textColor = Color.Default;
        double fontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label));
        FontAttributes fontAttributes;
        TextAlignment horizontalTextAlignment;
        TextAlignment verticalTextAlignment;
        Thickness padding;

        public string Text { get { return text; } set { Set(ref text, value); } }
        public Color TextColor { get { return textColor; } set { Set(ref textColor, value); } }
        public double FontSize { get { return fontSize; } set { Set(ref fontSize, value); } }
        public FontAttributes FontAttributes { get { return fontAttributes; } set { Set(ref fontAttributes, value); } }
        public TextAlignment HorizontalTextAlignment { get { return horizontalTextAlignment; } set { Set(ref horizontalTextAlignment, value); } }
        public TextAlignment VerticalTextAlignment { get { return verticalTextAlignment; } set { Set(ref verticalTextAlignment, value); } }
        public Thickness Padding { get { return padding; } set { Set(ref padding, value); } }
    }

    public class Button : View
    {
        string text;
        Color textColor = Color.Default;
        Color borderColor = Color.Default;
        double borderWidth = -1;
        double fontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button));
        FontAttributes fontAttributes;
        Thickness padding;
        ImageSource imageSource;
        ICommand command;
        object commandParameter;

        public string Text { get { return text; } set { Set(ref text, value); } }
        public Color TextColor { get { return textColor; } set { Set(ref textColor, value); } }
        public Color BorderColor { get { return borderColor; } set { Set(ref borderColor, value); } }
        public double BorderWidth { get { return borderWidth; } set { Set(ref borderWidth, value); } }
        public double FontSize { get { return fontSize; } set { Set(ref fontSize, value); } }
        public FontAttributes FontAttributes { get { return fontAttributes; } set { Set(ref fontAttributes, value); } }
        public Thickness Padding { get { return padding; } set { Set(ref padding, value); } }
        public ImageSource ImageSource { get { return imageSource; } set { Set(ref imageSource, value); } }
        /// <summary>
        /// Setting Command does not tie IsEnabled to CanExecute here, unlike Xamarin.Forms, which
        /// disables the button while CanExecute is false; this stub checks CanExecute only when
        /// SendClicked runs.
        /// </summary>
        public ICommand Command { get { return command; } set { Set(ref command, value); } }
        public object CommandParameter { get { return commandParameter; } set { Set(ref commandParameter, value); } }

        public event EventHandler Clicked;

        // A click as the user makes it: nothing happens on a disabled button.
        public void SendClicked()
        {
            if (!IsEnabled)
                return;
            if (Command != null && Command.CanExecute(CommandParameter))
                Command.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public abstract class InputView : View
    {
        string text;
        string placeholder;
        Keyboard keyboard = Keyboard.Default;

        // Setting the text (from code or as typing) raises TextChanged and updates a two-way binding.
        public string Text
        {
            get { return text; }
            set
            {
                if (Set(ref text, value))
                    TextChanged?.Invoke(this, new TextChangedEventArgs());
            }
        }

        public string Placeholder { get { return placeholder; } set { Set(ref placeholder, value); } }
        public Keyboard Keyboard { get { return keyboard; } set { Set(ref keyboard, value); } }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler Completed;

        // The user, editing the field, ends the edit: it has the focus, Completed, then the focus leaves
        // (an Editor's Completed comes as the focus leaves).
        public void SendCompleted()
        {
            Focus();
            if (!(this is Editor))
                RaiseCompleted();
            Unfocus();
        }

        internal void RaiseCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class Entry : InputView
    {
        bool isPassword;

        public bool IsPassword { get { return isPassword; } set { Set(ref isPassword, value); } }
    }

    public class Editor : InputView
    {
        // As in Xamarin.Forms, an Editor completes when it loses the focus, not only at the end of an edit.
        internal override void OnUnfocused() => RaiseCompleted();
    }

    public class Switch : View
    {
        bool isToggled;

        public bool IsToggled
        {
            get { return isToggled; }
            set
            {
                if (Set(ref isToggled, value))
                    Toggled?.Invoke(this, new ToggledEventArgs());
            }
        }

        public event EventHandler<ToggledEventArgs> Toggled;
    }

    public class DatePicker : View
    {
        DateTime date = DateTime.Today;
        DateTime minimumDate = new DateTime(1900, 1, 1);
        DateTime maximumDate = new DateTime(2100, 12, 31);

        // The date part only, kept between the minimum date (1900-01-01) and MaximumDate; a change raises DateSelected.
        public DateTime Date
        {
            get { return date; }
            set
            {
                if (Set(ref date, Clamp(value.Date)))
                    DateSelected?.Invoke(this, new DateChangedEventArgs());
            }
        }

        public DateTime MaximumDate
        {
            get { return maximumDate; }
            set
            {
                Set(ref maximumDate, value.Date);
                Date = date;
            }
        }

        public event EventHandler<DateChangedEventArgs> DateSelected;

        DateTime Clamp(DateTime value) => value < minimumDate ? minimumDate : value > maximumDate ? maximumDate : value;
    }

    public class TimePicker : View
    {
        TimeSpan time;

        // A change raises PropertyChanged("Time").
        public TimeSpan Time { get { return time; } set { Set(ref time, value); } }
    }

    public class Picker : View
    {
        string title;
        IList itemsSource;
        int selectedIndex = -1;
        object selectedItem;

        public Picker()
        {
            var items = new ObservableCollection<string>();
            items.CollectionChanged += (s, e) => SelectedIndex = Math.Min(selectedIndex, items.Count - 1);
            Items = items;
        }

        public string Title { get { return title; } set { Set(ref title, value); } }

        // The texts shown; filled from ItemsSource when that is set.
        public IList<string> Items { get; }

        public IList ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                Items.Clear();
                if (value != null)
                    foreach (var item in value)
                        Items.Add(item?.ToString());
                SelectedIndex = -1;
                OnPropertyChanged();
            }
        }

        // A change raises SelectedIndexChanged and updates SelectedItem.
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                int index = Math.Max(-1, Math.Min(value, Items.Count - 1));
                if (!Set(ref selectedIndex, index))
                    return;
                selectedItem = index < 0 ? null : itemsSource != null ? itemsSource[index] : Items[index];
                OnPropertyChanged(nameof(SelectedItem));
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public object SelectedItem
        {
            get { return selectedItem; }
            set { SelectedIndex = value == null ? -1 : itemsSource != null ? itemsSource.IndexOf(value) : Items.IndexOf(value.ToString()); }
        }

        public event EventHandler SelectedIndexChanged;
    }

    public class ActivityIndicator : View
    {
        bool isRunning;
        Color color = Color.Default;

        public bool IsRunning { get { return isRunning; } set { Set(ref isRunning, value); } }
        public Color Color { get { return color; } set { Set(ref color, value); } }
    }

    public class BoxView : View
    {
        Color color = Color.Default;

        public Color Color { get { return color; } set { Set(ref color, value); } }
    }
}
