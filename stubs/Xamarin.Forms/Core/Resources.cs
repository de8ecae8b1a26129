// Stand-in for Xamarin.Forms ResourceDictionary, Style/Setter, DataTemplate and the ContentProperty attribute.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Xamarin.Forms
{
    /// <summary>
    /// Holds keyed resources, styles whose setters name their property as a string, and templates
    /// that build content on demand.
    /// </summary>
    public class ResourceDictionary
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// A repeated key replaces the earlier value, whereas Xamarin.Forms throws.
        /// </summary>
        public void Add(string key, object value) => values[key] = value;

        public bool TryGetValue(string key, out object value) => values.TryGetValue(key, out value);
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style()
        {
        }

        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        // Sets each setter's property on the element, converting XAML text to the property's type.
        internal void Apply(BindableObject target)
        {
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
