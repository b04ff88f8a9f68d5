// Stand-in for the Windows Phone platform's XAML reader: builds the stand-in elements of an embedded
// XAML file onto its component. Plain attribute values, event handlers, x:Name, children, property
// elements and one-way {Binding Path} are applied; templates, {StaticResource}, bindings with a
// converter and anything the stand-in does not have are skipped.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        internal static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly string[] PresentationNamespaces = { "System.Windows.Controls", "System.Windows.Shapes", "System.Windows" };
        private static readonly string[] ContentProperties = { "Children", "Items", "Buttons" };

        internal static XElement Read(Assembly assembly, string path)
        {
            using (Stream stream = assembly.GetManifestResourceStream(path.TrimStart('/')))
                return XElement.Load(stream);
        }

        internal static void Load(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString;
            path = path.Substring(path.IndexOf(";component/") + ";component/".Length);
            Fill(component, Read(component.GetType().Assembly, path), component, component as FrameworkElement);
        }

        private static void Fill(object target, XElement element, object component, FrameworkElement scope)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in element.Attributes())
            {
                string name = attribute.Name.LocalName;
                string value = attribute.Value;
                // Attached properties such as Grid.Row are dropped in this stub, while the
                // platform's XAML reader sets them.
                if (attribute.IsNamespaceDeclaration || name.Contains('.'))
                    continue;
                if (attribute.Name.Namespace == Xaml)
                {
                    if (name == "Name" && scope != null)
                        scope.names[value] = target;
                    continue;
                }
                EventInfo handled = type.GetEvent(name);
                if (handled != null)
                {
                    MethodInfo handler = component.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    handled.AddEventHandler(target, Delegate.CreateDelegate(handled.EventHandlerType, component, handler));
                    continue;
                }
                PropertyInfo property = type.GetProperty(name);
                if (property == null || !property.CanWrite)
                    continue;
                if (value.StartsWith("{Binding ") && !value.Contains(",") && scope != null)
                {
                    string bindingPath = value.Substring(9).TrimEnd('}').Replace("Path=", "").Trim();
                    scope.bindings.Add(context => property.SetValue(target, context?.GetType().GetProperty(bindingPath)?.GetValue(context)));
                }
                else if (!value.StartsWith("{"))
                {
                    object converted = Convert(value, property.PropertyType);
                    if (converted != null)
                        property.SetValue(target, converted);
                }
            }

            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                if (name.Contains('.'))
                {
                    PropertyInfo property = type.GetProperty(name.Substring(name.IndexOf('.') + 1));
                    if (property == null)
                        continue;
                    foreach (object value in child.Elements().Select(item => Create(item, component, scope)).Where(item => item != null))
                    {
                        if (property.GetValue(target) is IList list)
                            list.Add(value);
                        else
                            property.SetValue(target, value);
                    }
                }
                else
                {
                    object value = Create(child, component, scope);
                    if (value == null)
                        continue;
                    // The content collection is found by trying these property names in turn,
                    // whereas the platform's reader uses the type's content property attribute.
                    IList list = ContentProperties.Select(list => type.GetProperty(list)?.GetValue(target)).OfType<IList>().FirstOrDefault();
                    if (list != null)
                        list.Add(value);
                    else
                        type.GetProperty("Content")?.SetValue(target, value);
                }
            }
        }

        private static object Create(XElement element, object component, FrameworkElement scope)
        {
            Type type = Resolve(element.Name);
            if (type == null)
                return null;
            object created = Activator.CreateInstance(type);
            Fill(created, element, component, scope);
            return created;
        }

        private static Type Resolve(XName name)
        {
            Assembly platform = typeof(XamlLoader).Assembly;
            if (name.Namespace == Presentation)
                return PresentationNamespaces.Select(ns => platform.GetType(ns + "." + name.LocalName)).FirstOrDefault(type => type != null);
            if (!name.NamespaceName.StartsWith("clr-namespace:"))
                return null;
            string[] parts = name.NamespaceName.Substring(14).Split(';');
            string fullName = parts[0] + "." + name.LocalName;
            return platform.GetType(fullName)
                ?? (parts.Length > 1 ? Type.GetType(fullName + ", " + parts[1].Replace("assembly=", ""), false) : null);
        }

        private static object Convert(string value, Type type)
        {
            if (type == typeof(string) || type == typeof(object))
                return value;
            if (type == typeof(Uri))
                return new Uri(value, UriKind.RelativeOrAbsolute);
            if (type.IsEnum)
                return Enum.Parse(type, value);
            if (type == typeof(bool) || type == typeof(double))
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            // Any other property type, int, brushes and thicknesses among them, is left unset in
            // this stub, whereas the platform's XAML reader converts such text through the type's
            // converter.
            return null;
        }
    }
}
