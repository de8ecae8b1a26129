// Stand-in for Xamarin.Forms ResourceDictionary, Style/Setter, DataTemplate and the ContentProperty attribute.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Xamarin.Forms
{
    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void Add(string key, object value) => values[key] = value;

        // A style without a key applies to every element of its TargetType.
        public void Add(Style implicitStyle) => values[implicitStyle.TargetType.FullName] = implicitStyle;

        public object this[string key]
        {
            get
            {
                if (values.TryGetValue(key, out var value))
                    return value;
                throw new KeyNotFoundException("The resource '" + key + "' is not present in the dictionary.");
            }
            set { values[key] = value; }
        }

        public bool ContainsKey(string key) => values.ContainsKey(key);
        public bool TryGetValue(string key, out object value) => values.TryGetValue(key, out value);
        public bool Remove(string key) => values.Remove(key);
        public int Count => values.Count;
        public IEnumerable<string> Keys => values.Keys;

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style()
        {
        }

        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        // Sets each setter's property on the element, converting XAML text to the property's type.
        internal void Apply(BindableObject target)
        {
            BasedOn?.Apply(target);
            foreach (var setter in Setters)
            {
                var property = XamlConverters.FindProperty(target.GetType(), setter.Property);
                if (property == null)
                    throw new InvalidOperationException("Style: " + target.GetType().Name + " has no property " + setter.Property);
                property.SetValue(target, setter.Value is string text
                    ? XamlConverters.ConvertFromString(text, property.PropertyType, property.Name, null)
                    : XamlConverters.ConvertValue(setter.Value, property.PropertyType));
            }
        }
    }

    public sealed class Setter
    {
        public string Property { get; set; }
        public object Value { get; set; }
    }

    public class DataTemplate
    {
        public DataTemplate()
        {
        }

        public DataTemplate(Type type)
        {
            LoadTemplate = () => Activator.CreateInstance(type);
        }

        public DataTemplate(Func<object> loadTemplate)
        {
            LoadTemplate = loadTemplate;
        }

        public Func<object> LoadTemplate { get; set; }

        public object CreateContent() => LoadTemplate?.Invoke();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
