// Stand-in for Xamarin.Forms value types (Color, Thickness, LayoutOptions, GridLength, Keyboard, ImageSource)
// and the enums and event arguments the project uses. Values only: nothing is drawn.
using System;
using System.Globalization;
using System.Reflection;

namespace Xamarin.Forms
{
    /// <summary>
    /// Holds the plain values that views and the XAML loader pass around, with parsers for the
    /// colour, thickness and grid length strings that XAML writes; nothing is drawn from them.
    /// </summary>
    public struct Color : IEquatable<Color>
    {
        /// <summary>
        /// Components are stored as given, unlike Xamarin.Forms, which clamps each one to the 0 to
        /// 1 range in this constructor.
        /// </summary>
        public Color(double r, double g, double b, double a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public static readonly Color Default = new Color(-1, -1, -1, -1);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color Black = FromHex("#000000");
        public static readonly Color White = FromHex("#FFFFFF");
        public static readonly Color Red = FromHex("#FF0000");
        public static readonly Color Green = FromHex("#008000");
        public static readonly Color Gray = FromHex("#808080");
        public static readonly Color Orange = FromHex("#FFA500");
        public static readonly Color Gold = FromHex("#FFD700");
        public static readonly Color AliceBlue = FromHex("#F0F8FF");
        public static readonly Color LightGreen = FromHex("#90EE90");
        public static readonly Color DarkGreen = FromHex("#006400");

        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

        // "#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB".
        public static Color FromHex(string hex)
        {
            string h = hex.Trim().TrimStart('#');
            if (h.Length == 3 || h.Length == 4)
            {
                var expanded = "";
                foreach (char c in h)
                    expanded += new string(c, 2);
                h = expanded;
            }
            if (h.Length == 6)
                h = "FF" + h;
            // A string of any other length throws here, unlike Xamarin.Forms, whose FromHex
            // returns Color.Default.
            if (h.Length != 8)
                throw new FormatException("Not a colour: " + hex);
            int argb = int.Parse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return FromRgba((argb >> 16) & 0xFF, (argb >> 8) & 0xFF, argb & 0xFF, (argb >> 24) & 0xFF);
        }

        public bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;
    }

    public class ColorTypeConverter
    {
        // A colour name of Color ("White", "AliceBlue") or a hex string ("#B9C4DB").
        public object ConvertFromInvariantString(string value)
        {
            string v = value.Trim();
            if (v.StartsWith("#"))
                return Color.FromHex(v);
            if (v.StartsWith("Color."))
                v = v.Substring(6);
            // Only the named colours declared on this Color resolve; the other colour names that
            // Xamarin.Forms knows throw here.
            var field = typeof(Color).GetField(v, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (field == null)
                throw new InvalidOperationException("Cannot convert \"" + value + "\" into Xamarin.Forms.Color");
            return field.GetValue(null);
        }
    }

    public struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize)
        {
        }

        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        // "5", "5,0" or "0,10,0,0".
        internal static Thickness Parse(string value)
        {
            var parts = value.Split(',');
            var n = Array.ConvertAll(parts, p => double.Parse(p.Trim(), CultureInfo.InvariantCulture));
            switch (n.Length)
            {
                case 1: return new Thickness(n[0]);
                case 2: return new Thickness(n[0], n[1]);
                case 4: return new Thickness(n[0], n[1], n[2], n[3]);
            }
            throw new FormatException("Not a thickness: " + value);
        }
    }

    public enum LayoutAlignment
    {
        Start,
        Center,
        End,
        Fill
    }

    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public enum GridUnitType
    {
        Absolute,
        Star,
        Auto
    }

    public struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute)
        {
        }

        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);

        // "Auto", "*", "4.5*" or "30".
        internal static GridLength Parse(string value)
        {
            string v = value.Trim();
            if (v.Equals("Auto", StringComparison.OrdinalIgnoreCase))
                return Auto;
            if (v.EndsWith("*"))
            {
                string factor = v.Substring(0, v.Length - 1);
                return new GridLength(factor.Length == 0 ? 1 : double.Parse(factor, CultureInfo.InvariantCulture), GridUnitType.Star);
            }
            return new GridLength(double.Parse(v, CultureInfo.InvariantCulture));
        }
    }

    public class Keyboard
    {
        readonly string name;

        Keyboard(string name)
        {
            this.name = name;
        }

        public static Keyboard Default { get; } = new Keyboard(nameof(Default));
        public static Keyboard Plain { get; } = new Keyboard(nameof(Plain));
        public static Keyboard Email { get; } = new Keyboard(nameof(Email));
        public static Keyboard Numeric { get; } = new Keyboard(nameof(Numeric));
    }

    public abstract class ImageSource
    {
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
    }

    /// <summary>
    /// There is no Micro member, so Small, Medium and Large have different numeric values than in
    /// Xamarin.Forms.
    /// </summary>
    public enum NamedSize
    {
        Default,
        Small,
        Medium,
        Large
    }

    [Flags]
    public enum FontAttributes
    {
        None = 0,
        Bold = 1
    }

    public enum TextAlignment
    {
        Start,
        Center
    }

    public enum StackOrientation
    {
        Vertical,
        Horizontal
    }

    /// <summary>
    /// Center is the only member and equals 0 here, while in Xamarin.Forms it is 2, beside
    /// MakeVisible, Start and End.
    /// </summary>
    public enum ScrollToPosition
    {
        Center
    }

    public enum ToolbarItemOrder
    {
        Default,
        Primary,
        Secondary
    }

    /// <summary>
    /// The event argument classes below carry no data, unlike their Xamarin.Forms counterparts,
    /// which report values such as the new text or the toggle state.
    /// </summary>
    public class DateChangedEventArgs : EventArgs
    {
    }

    public class ToggledEventArgs : EventArgs
    {
    }

    public class TextChangedEventArgs : EventArgs
    {
    }

    public class FocusEventArgs : EventArgs
    {
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }
}
