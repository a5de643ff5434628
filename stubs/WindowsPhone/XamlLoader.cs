// Stand-in for Silverlight's XAML parser behind Application.LoadComponent and
// ResourceDictionary.Source, and for its {Binding} expressions. Whatever the stand-in types do
// not model (margins, fonts, styles, rows) is skipped: there is no renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] DEFAULT_NAMESPACES = { "System.Windows", "System.Windows.Controls", "System.Windows.Media", "System.Windows.Media.Imaging" };

        private class Context
        {
            public object Component;
            public Assembly Assembly;
            public Dictionary<string, FrameworkElement> Scope;
        }

        /// <summary>
        /// "/Assembly;component/path.xaml", or "/path.xaml" in the application's assembly.
        /// </summary>
        private static XElement _Read(Uri uri, out Assembly assembly)
        {
            string text = uri.OriginalString.TrimStart('/');
            int at = text.IndexOf(";component/");
            assembly = at < 0 ? Application.Current.GetType().Assembly : Assembly.Load(text.Substring(0, at));
            string name = at < 0 ? text : text.Substring(at + 11);
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("No XAML resource " + uri);
                }
                return XElement.Load(stream);
            }
        }

        internal static void _LoadComponent(object component, Uri uri)
        {
            Assembly assembly;
            XElement root = _Read(uri, out assembly);
            FrameworkElement element = component as FrameworkElement;
            Context context = new Context { Component = component, Assembly = assembly };
            if (element != null)
            {
                context.Scope = element._NameScope = new Dictionary<string, FrameworkElement>();
            }
            _Apply(component, root, context);
        }

        /// <summary>
        /// The x:Class of a page's XAML, from its navigation Uri.
        /// </summary>
        internal static Type _ClassOf(Uri uri)
        {
            Assembly assembly;
            string name = (string)_Read(uri, out assembly).Attribute(X + "Class");
            return assembly.GetType(name, true);
        }

        internal static FrameworkElement _Instantiate(DataTemplate template)
        {
            FrameworkElement root = (FrameworkElement)_Create(template._Xml, template._Assembly);
            root._NameScope = new Dictionary<string, FrameworkElement>();
            _Apply(root, template._Xml, new Context { Component = template._Component, Assembly = template._Assembly, Scope = root._NameScope });
            return root;
        }

        private static Type _Type(XNamespace ns, string name, Assembly app)
        {
            string uri = ns.NamespaceName;
            IEnumerable<string> namespaces = uri.StartsWith("clr-namespace:") ? new[] { uri.Substring(14).Split(';')[0] } : DEFAULT_NAMESPACES;
            foreach (string clr in namespaces)
            {
                foreach (Assembly assembly in new[] { typeof(XamlLoader).Assembly, app, typeof(string).Assembly })
                {
                    Type type = assembly.GetType(clr + "." + name);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            throw new InvalidOperationException("Unknown XAML type " + name + " in " + uri);
        }

        private static object _Create(XElement el, Assembly app)
        {
            Type type = _Type(el.Name.Namespace, el.Name.LocalName, app);
            if (type == typeof(string))
            {
                return el.Value;
            }
            return Activator.CreateInstance(type);
        }

        private static void _Apply(object target, XElement el, Context context)
        {
            FrameworkElement element = target as FrameworkElement;
            foreach (XAttribute a in el.Attributes())
            {
                string name = a.Name.LocalName;
                if (a.IsNamespaceDeclaration)
                {
                    continue;
                }
                if ((a.Name.Namespace == X || a.Name.Namespace == XNamespace.None) && name == "Name" && element != null)
                {
                    element.Name = a.Value;
                    context.Scope[a.Value] = element;
                    continue;
                }
                if (name.Contains('.'))
                {
                    // An attached property goes to its owner's static Set method, where there is one.
                    XNamespace ns = a.Name.Namespace == XNamespace.None ? el.GetDefaultNamespace() : a.Name.Namespace;
                    Type owner = _Type(ns, name.Substring(0, name.IndexOf('.')), context.Assembly);
                    MethodInfo set = owner.GetMethod("Set" + name.Substring(name.IndexOf('.') + 1), BindingFlags.Public | BindingFlags.Static);
                    if (set != null)
                    {
                        set.Invoke(null, new[] { target, _Value(a.Value, set.GetParameters()[1].ParameterType, element) });
                    }
                    continue;
                }
                if (a.Name.Namespace != XNamespace.None)
                {
                    continue;
                }
                EventInfo ev = target.GetType().GetEvent(name);
                if (ev != null)
                {
                    MethodInfo handler = context.Component.GetType().GetMethod(a.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (handler == null)
                    {
                        // A missing handler throws InvalidOperationException here, whereas
                        // Silverlight's parser reports it as a XamlParseException.
                        throw new InvalidOperationException("No handler " + a.Value + " on " + context.Component.GetType());
                    }
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, context.Component, handler));
                    continue;
                }
                PropertyInfo property = target.GetType().GetProperty(name);
                // An attribute with no public settable property is silently skipped here, whereas
                // Silverlight's parser rejects an unknown attribute with a XamlParseException.
                if (property == null || property.SetMethod == null || !property.SetMethod.IsPublic)
                {
                    continue;
                }
                if (a.Value.StartsWith("{Binding") && element != null)
                {
                    BindingExpression binding = new BindingExpression(element, property, a.Value);
                    element._Bindings.Add(binding);
                    binding._Update();
                    continue;
                }
                property.SetValue(target, _Value(a.Value, property.PropertyType, element));
            }
            _Children(target, el, context);
        }

        private static void _Children(object target, XElement el, Context context)
        {
            foreach (XElement child in el.Elements())
            {
                string name = child.Name.LocalName;
                if (name.Contains('.'))
                {
                    // A property element: only modeled properties are read.
                    PropertyInfo property = target.GetType().GetProperty(name.Substring(name.IndexOf('.') + 1));
                    object value = property == null ? null : property.GetValue(target);
                    if (value is IList || value is ResourceDictionary)
                    {
                        _Children(value, child, context);
                    }
                    else if (property != null)
                    {
                        XElement inner = child.Elements().First();
                        property.SetValue(target, inner.Name.LocalName == "DataTemplate"
                            ? new DataTemplate { _Xml = inner.Elements().First(), _Component = context.Component, _Assembly = context.Assembly }
                            : _Build(null, inner, context));
                    }
                    continue;
                }
                _Build(target, child, context);
            }
        }

        /// <summary>
        /// Creates the element, adds it to its parent, then applies its attributes and children.
        /// </summary>
        private static object _Build(object parent, XElement el, Context context)
        {
            object obj = _Create(el, context.Assembly);
            FrameworkElement element = obj as FrameworkElement;
            if (element != null)
            {
                element.Parent = parent as FrameworkElement;
            }
            // A child under any other parent type is built but stored nowhere. Silverlight would
            // assign it to the parent's content property, such as Border.Child.
            if (parent is ResourceDictionary)
            {
                ((ResourceDictionary)parent)[(string)el.Attribute(X + "Key")] = obj;
            }
            else if (parent is Panel)
            {
                ((Panel)parent).Children.Add(element);
            }
            else if (parent is ItemsControl)
            {
                ((ItemsControl)parent).Items.Add(obj);
            }
            else if (parent is ContentControl)
            {
                ((ContentControl)parent).Content = obj;
            }
            else if (parent is IList)
            {
                ((IList)parent).Add(obj);
            }
            if (!(obj is string))
            {
                _Apply(obj, el, context);
            }
            if (parent is ItemsControl)
            {
                ((ItemsControl)parent)._Refresh();
            }
            return obj;
        }

        /// <summary>
        /// An attribute's text as the property's type, or the StaticResource it names.
        /// </summary>
        private static object _Value(string text, Type type, FrameworkElement element)
        {
            if (text.StartsWith("{StaticResource "))
            {
                return _Convert(_Resource(text.Substring(16).TrimEnd('}').Trim(), element), type);
            }
            Type u = Nullable.GetUnderlyingType(type) ?? type;
            if (u == typeof(string) || u == typeof(object))
            {
                return text;
            }
            if (u.IsEnum)
            {
                return Enum.Parse(u, text);
            }
            if (u == typeof(Color))
            {
                return Color._Parse(text);
            }
            if (u == typeof(Brush))
            {
                return new SolidColorBrush(Color._Parse(text));
            }
            if (u == typeof(ImageSource) || u == typeof(Uri))
            {
                Uri uri = new Uri(text, UriKind.RelativeOrAbsolute);
                return u == typeof(Uri) ? (object)uri : new BitmapImage(uri);
            }
            return Convert.ChangeType(text, u, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The element's and its parents' resources, then the application's, then the phone's
        /// theme; a missing key is an error.
        /// </summary>
        private static object _Resource(string key, FrameworkElement element)
        {
            object value;
            for (FrameworkElement e = element; e != null; e = e.Parent as FrameworkElement)
            {
                if (e._HasLocalResource(key, out value))
                {
                    return value;
                }
            }
            if (Application.Current.Resources._TryFind(key, out value, true))
            {
                return value;
            }
            // An unknown key throws InvalidOperationException here, whereas Silverlight reports an
            // unresolved StaticResource as a XamlParseException.
            throw new InvalidOperationException("No resource " + key);
        }

        /// <summary>
        /// A bound value as the target's type: float to double, bool to bool?, int to double.
        /// </summary>
        internal static object _Convert(object value, Type type)
        {
            Type u = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || u.IsInstanceOfType(value))
            {
                return value;
            }
            if (u == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(value, u, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// {Binding}, {Binding Path}, {Binding Path=P, Mode=TwoWay} on an element's DataContext;
    /// evaluated when the DataContext changes and when the source raises PropertyChanged for
    /// the path.
    /// </summary>
    internal class BindingExpression
    {
        private readonly FrameworkElement _Target;
        internal readonly PropertyInfo _Property;
        private readonly string _Path = "";
        private readonly bool _TwoWay;
        private object _Source;
        private bool _Updating;

        public BindingExpression(FrameworkElement target, PropertyInfo property, string text)
        {
            _Target = target;
            _Property = property;
            foreach (string part in text.Trim('{', '}').Substring(7).Split(','))
            {
                string s = part.Trim();
                if (s.StartsWith("Mode="))
                {
                    // Mode=OneTime counts as one-way here and keeps following PropertyChanged,
                    // whereas Silverlight reads the source only once.
                    _TwoWay = s == "Mode=TwoWay";
                }
                else if (s.Length > 0)
                {
                    _Path = s.StartsWith("Path=") ? s.Substring(5) : s;
                }
            }
        }

        internal void _Update()
        {
            object source = _Target.DataContext;
            if (source != _Source)
            {
                _Detach();
                _Source = source;
                if (source is INotifyPropertyChanged)
                {
                    ((INotifyPropertyChanged)source).PropertyChanged += _SourceChanged;
                }
            }
            if (source == null)
            {
                return;
            }
            object value;
            try
            {
                // The path is looked up as a single property name on the source, whereas
                // Silverlight also follows dotted paths such as A.B.
                value = _Path.Length == 0 ? source : source.GetType().GetProperty(_Path).GetValue(source);
            }
            catch (TargetInvocationException)
            {
                // As in Silverlight, a source that throws leaves the target as it was.
                return;
            }
            _Updating = true;
            try
            {
                _Property.SetValue(_Target, XamlLoader._Convert(value, _Property.PropertyType));
            }
            finally
            {
                _Updating = false;
            }
        }

        internal void _Detach()
        {
            if (_Source is INotifyPropertyChanged)
            {
                ((INotifyPropertyChanged)_Source).PropertyChanged -= _SourceChanged;
            }
            _Source = null;
        }

        private void _SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _Path)
            {
                _Update();
            }
        }

        internal void _WriteBack()
        {
            if (_TwoWay && !_Updating && _Source != null)
            {
                PropertyInfo property = _Source.GetType().GetProperty(_Path);
                property.SetValue(_Source, XamlLoader._Convert(_Property.GetValue(_Target), property.PropertyType));
            }
        }
    }
}
