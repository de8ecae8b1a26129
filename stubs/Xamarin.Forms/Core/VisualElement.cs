// Stand-in for Xamarin.Forms VisualElement and View: visibility, enabling, focus, style and resources,
// navigation; size and alignment requests are kept as values (no layout is computed).
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public class VisualElement : Element
    {
        static VisualElement focusedElement;

        bool isVisible = true;
        bool isEnabled = true;
        bool isFocused;
        Color backgroundColor = Color.Default;
        double heightRequest = -1;
        double widthRequest = -1;
        Style style;
        ResourceDictionary resources;
        INavigation navigation;

        public bool IsVisible { get { return isVisible; } set { Set(ref isVisible, value); } }
        public bool IsEnabled { get { return isEnabled; } set { Set(ref isEnabled, value); } }
        public Color BackgroundColor { get { return backgroundColor; } set { Set(ref backgroundColor, value); } }
        public double HeightRequest { get { return heightRequest; } set { Set(ref heightRequest, value); } }
        public double WidthRequest { get { return widthRequest; } set { Set(ref widthRequest, value); } }

        public Style Style
        {
            get { return style; }
            set
            {
                style = value;
                value?.Apply(this);
                OnPropertyChanged();
            }
        }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
            set { Set(ref resources, value); }
        }

        internal bool HasResources => resources != null;

        public INavigation Navigation => navigation ?? (navigation = new NavigationProxy(this));

        public bool IsFocused
        {
            get { return isFocused; }
            private set { Set(ref isFocused, value); }
        }

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        // One element has the keyboard focus at a time: focusing one unfocuses the one before.
        public bool Focus()
        {
            if (isFocused)
                return true;
            var previous = focusedElement;
            focusedElement = this;
            previous?.Unfocus();
            IsFocused = true;
            Focused?.Invoke(this, new FocusEventArgs());
            return true;
        }

        public void Unfocus()
        {
            if (!isFocused)
                return;
            if (focusedElement == this)
                focusedElement = null;
            IsFocused = false;
            Unfocused?.Invoke(this, new FocusEventArgs());
            OnUnfocused();
        }

        // A page is popped: a control of it that has the focus lets it go without events, as a closed
        // page raises no more events.
        internal static void ReleaseFocusWithin(Page page)
        {
            for (Element e = focusedElement; e != null; e = e.Parent)
                if (e == page)
                {
                    focusedElement.isFocused = false;
                    focusedElement = null;
                    return;
                }
        }

        // After the focus has left (an Editor completes then).
        internal virtual void OnUnfocused()
        {
        }
    }

    public class View : VisualElement
    {
        LayoutOptions horizontalOptions = LayoutOptions.Fill;
        LayoutOptions verticalOptions = LayoutOptions.Fill;
        Thickness margin;

        public LayoutOptions HorizontalOptions { get { return horizontalOptions; } set { Set(ref horizontalOptions, value); } }
        public LayoutOptions VerticalOptions { get { return verticalOptions; } set { Set(ref verticalOptions, value); } }
        public Thickness Margin { get { return margin; } set { Set(ref margin, value); } }
    }
}
