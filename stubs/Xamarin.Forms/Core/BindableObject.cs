// Stand-in for Xamarin.Forms (BindableObject, Element, bindings): plain C# properties that report their
// changes, a BindingContext inherited by children, and {Binding} kept up to date through INotifyPropertyChanged.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Binds plain reflected properties instead of bindable properties. A BindableObject keeps one
    /// BindingExpression per target property name. Each expression is reapplied whenever the
    /// BindingContext is set, and refreshed when an INotifyPropertyChanged object along its path
    /// reports the step it follows. An Element passes a context it was not given explicitly down to
    /// its LogicalChildren. OnPropertyChanged lets a two-way expression write the target's value
    /// back to the source. Unlike Xamarin.Forms, there are no BindableProperty objects, so bindings
    /// are keyed by CLR property name.
    /// </summary>
    public abstract class BindableObject : INotifyPropertyChanged
    {
        object bindingContext;
        bool bindingContextSetExplicitly;
        internal Dictionary<string, BindingExpression> Bindings;
        internal readonly Dictionary<string, object> AttachedValues = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get { return bindingContext; }
            set
            {
                bindingContextSetExplicitly = true;
                SetBindingContext(value);
            }
        }

        internal void InheritBindingContext(object context)
        {
            if (!bindingContextSetExplicitly)
                SetBindingContext(context);
        }

        void SetBindingContext(object context)
        {
            bool changed = !ReferenceEquals(bindingContext, context);
            bindingContext = context;
            if (Bindings != null)
                foreach (var expression in new List<BindingExpression>(Bindings.Values))
                    expression.Apply(context);
            OnBindingContextChanged();
            if (changed)
                OnPropertyChanged(nameof(BindingContext));
        }

        protected virtual void OnBindingContextChanged()
        {
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (Bindings != null && propertyName != null && Bindings.TryGetValue(propertyName, out var expression))
                expression.TargetChanged();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // Sets a backing field and reports the change; false when the value was already there.
        internal bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        internal void SetBinding(PropertyInfo property, Binding binding)
        {
            if (Bindings == null)
                Bindings = new Dictionary<string, BindingExpression>();
            var expression = new BindingExpression(this, property, binding);
            Bindings[property.Name] = expression;
            expression.Apply(bindingContext);
        }
    }

    /// <summary>
    /// Unlike Xamarin.Forms, this Binding has only Path and Source, with no Mode, Converter or
    /// StringFormat; the direction comes from the TwoWayByDefault list instead.
    /// </summary>
    public sealed class Binding
    {
        public const string SelfPath = ".";

        public Binding()
        {
        }

        public string Path { get; set; }
        public object Source { get; set; }

        // The value at the end of Path, starting from source.
        internal object Evaluate(object source)
        {
            // Path steps are read only as public instance properties, so indexer steps such as
            // "Items[0]", which Xamarin.Forms accepts, give null here.
            object value = source;
            foreach (var part in PathParts)
            {
                if (value == null)
                    return null;
                var property = value.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
                if (property == null)
                    return null;
                value = property.GetValue(value);
            }
            return value;
        }

        internal string[] PathParts
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Path) || Path.Trim() == SelfPath)
                    return new string[0];
                return Path.Trim().Split('.');
            }
        }
    }

    // x:Reference inside a binding: the element is looked up when the binding is applied.
    internal sealed class ReferenceSource
    {
        public string Name;
        public NameScope Scope;
        public object Resolve() => Scope?.FindByName(Name);
    }

    // One binding of one target property: source -> target, and target -> source when two-way (as its
    // property is by default).
    internal sealed class BindingExpression
    {
        /// <summary>
        /// Two-way is decided by type name and property name, walking up the base types, rather
        /// than by each BindableProperty's default binding mode as in Xamarin.Forms; properties not
        /// listed stay one-way.
        /// </summary>
        static readonly HashSet<string> TwoWayByDefault = new HashSet<string>
        {
            "Entry.Text", "Editor.Text", "Switch.IsToggled", "Picker.SelectedItem",
            "Picker.SelectedIndex", "DatePicker.Date", "TimePicker.Time", "ListView.SelectedItem"
        };

        readonly BindableObject target;
        readonly PropertyInfo property;
        readonly Binding binding;
        readonly List<INotifyPropertyChanged> listened = new List<INotifyPropertyChanged>();
        object context;
        bool updatingTarget;

        public BindingExpression(BindableObject target, PropertyInfo property, Binding binding)
        {
            this.target = target;
            this.property = property;
            this.binding = binding;
        }

        bool IsTwoWay
        {
            get
            {
                for (var type = target.GetType(); type != null; type = type.BaseType)
                    if (TwoWayByDefault.Contains(type.Name + "." + property.Name))
                        return true;
                return false;
            }
        }

        object Source
        {
            get
            {
                if (binding.Source is ReferenceSource reference)
                    return reference.Resolve();
                return binding.Source ?? context;
            }
        }

        public void Apply(object bindingContext)
        {
            context = bindingContext;
            Listen();
            UpdateTarget();
        }

        void Listen()
        {
            foreach (var source in listened)
                source.PropertyChanged -= SourcePropertyChanged;
            listened.Clear();
            object value = Source;
            foreach (var part in binding.PathParts)
            {
                if (value == null)
                    break;
                if (value is INotifyPropertyChanged notifying)
                {
                    notifying.PropertyChanged += SourcePropertyChanged;
                    listened.Add(notifying);
                }
                var p = value.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
                value = p?.GetValue(value);
            }
        }

        void SourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            int index = listened.IndexOf(sender as INotifyPropertyChanged);
            var parts = binding.PathParts;
            if (index < 0 || index >= parts.Length)
                return;
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != parts[index])
                return;
            Action update = () =>
            {
                Listen();
                UpdateTarget();
            };
            if (MainThread.IsInvokeRequired)
                MainThread.Post(update);
            else
                update();
        }

        void UpdateTarget()
        {
            object value = binding.Evaluate(Source);
            value = XamlConverters.ConvertValue(value, property.PropertyType);
            updatingTarget = true;
            try
            {
                property.SetValue(target, value);
            }
            finally
            {
                updatingTarget = false;
            }
        }

        // The target property changed: push it back to the source when the binding is two-way.
        public void TargetChanged()
        {
            if (updatingTarget || !IsTwoWay)
                return;
            var parts = binding.PathParts;
            if (parts.Length == 0)
                return;
            object owner = Source;
            for (int i = 0; i < parts.Length - 1 && owner != null; i++)
                owner = owner.GetType().GetProperty(parts[i], BindingFlags.Public | BindingFlags.Instance)?.GetValue(owner);
            var sourceProperty = owner?.GetType().GetProperty(parts[parts.Length - 1], BindingFlags.Public | BindingFlags.Instance);
            if (sourceProperty == null || !sourceProperty.CanWrite)
                return;
            object value = property.GetValue(target);
            sourceProperty.SetValue(owner, XamlConverters.ConvertValue(value, sourceProperty.PropertyType));
        }
    }

    public abstract class Element : BindableObject
    {
        Element parent;
        string styleId;

        public string StyleId
        {
            get { return styleId; }
            set { Set(ref styleId, value); }
        }

        public Element Parent
        {
            get { return parent; }
            set
            {
                if (ReferenceEquals(parent, value))
                    return;
                parent = value;
                if (value != null)
                    InheritBindingContext(value.BindingContext);
                OnPropertyChanged();
            }
        }

        // Sets a single child (a Content), moving it under this element.
        internal void SetChild(ref View child, View value, [CallerMemberName] string propertyName = null)
        {
            if (child != null)
                child.Parent = null;
            child = value;
            if (value != null)
                value.Parent = this;
            OnPropertyChanged(propertyName);
        }

        // The names the XAML loader recorded for this element's document (x:Name).
        internal NameScope NameScope { get; set; }

        // Children that share this element's BindingContext.
        internal virtual IEnumerable<Element> LogicalChildren
        {
            get { yield break; }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var child in new List<Element>(LogicalChildren))
                child?.InheritBindingContext(BindingContext);
        }
    }

    internal sealed class NameScope
    {
        readonly Dictionary<string, object> names = new Dictionary<string, object>();
        readonly NameScope parent;

        public NameScope(NameScope parent = null)
        {
            this.parent = parent;
        }

        public void Register(string name, object value)
        {
            names[name] = value;
        }

        public object FindByName(string name)
        {
            if (names.TryGetValue(name, out var value))
                return value;
            return parent?.FindByName(name);
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e.NameScope != null)
                {
                    var found = e.NameScope.FindByName(name);
                    if (found != null)
                        return (T)found;
                }
            return default(T);
        }
    }
}
