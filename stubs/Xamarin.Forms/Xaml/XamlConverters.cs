// Stand-in for the Xamarin.Forms XAML type converters: XAML attribute text to the property's type.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    internal static class XamlConverters
    {
        // The most derived public instance property of that name (a "new" property hides the base one).
        public static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                    return property;
            }
            return null;
        }

        public static object ConvertFromString(string text, Type type, string propertyName, Func<string, Type> resolveType)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                type = underlying;

            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text.Replace("|", ","), true);
            if (type == typeof(bool))
                return bool.Parse(text.Trim());
            if (type == typeof(double) || type == typeof(float))
            {
                // Any double or float property accepts a NamedSize name such as Large here.
                // Xamarin.Forms accepts one only for a property that uses its FontSizeConverter,
                // such as FontSize.
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                {
                    if (!Enum.TryParse(text.Trim(), true, out NamedSize size))
                        throw new FormatException("Cannot convert \"" + text + "\" into " + type.Name);
                    number = Device.GetNamedSize(size, null);
                }
                return type == typeof(float) ? (object)(float)number : number;
            }
            if (type == typeof(int))
                return int.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(long))
                return long.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(Color))
                return new ColorTypeConverter().ConvertFromInvariantString(text);
            if (type == typeof(Thickness))
                return Thickness.Parse(text);
            if (type == typeof(GridLength))
                return GridLength.Parse(text);
            if (type == typeof(LayoutOptions) || type == typeof(Keyboard))
            {
                var member = (MemberInfo)type.GetField(text.Trim(), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)
                             ?? type.GetProperty(text.Trim(), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (member == null)
                    throw new FormatException("Cannot convert \"" + text + "\" into " + type.Name);
                return member is FieldInfo field ? field.GetValue(null) : ((PropertyInfo)member).GetValue(null);
            }
            if (type == typeof(ImageSource) || type == typeof(FileImageSource))
                return new FileImageSource { File = text };
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(Type))
                return resolveType(text.Trim());
            if (type == typeof(RowDefinitionCollection))
            {
                var rows = new RowDefinitionCollection();
                foreach (var part in text.Split(','))
                    rows.Add(new RowDefinition { Height = GridLength.Parse(part) });
                return rows;
            }
            if (type == typeof(ColumnDefinitionCollection))
            {
                var columns = new ColumnDefinitionCollection();
                foreach (var part in text.Split(','))
                    columns.Add(new ColumnDefinition { Width = GridLength.Parse(part) });
                return columns;
            }
            var fromString = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType == typeof(string));
            if (fromString != null)
                return fromString.Invoke(null, new object[] { text });
            throw new FormatException("Cannot convert \"" + text + "\" into " + type.FullName + " for " + propertyName);
        }

        // A bound value to the target property's type (numbers, strings, nullables).
        public static object ConvertValue(object value, Type type)
        {
            if (value == null)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying.IsInstanceOfType(value))
                return value;
            if (underlying == typeof(string))
                return value.ToString();
            if (value is string text)
                return ConvertFromString(text, underlying, null, null);
            if (value is IConvertible && (underlying.IsPrimitive || underlying == typeof(decimal)))
                return Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
            if (underlying.IsEnum)
                return Enum.ToObject(underlying, value);
            if (underlying == typeof(GridLength) && value is IConvertible)
                return new GridLength(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            if (underlying == typeof(Thickness) && value is IConvertible)
                return new Thickness(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            return value;
        }
    }
}
