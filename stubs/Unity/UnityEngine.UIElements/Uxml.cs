// Part of the Unity stand-in: UXML attributes and a plain UXML reader behind VisualTreeAsset (see README, stubs/).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    /// <summary>Marks a VisualElement type that UXML can name.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class UxmlElementAttribute : Attribute
    {
        public UxmlElementAttribute() { }
    }

    /// <summary>Marks a property that UXML can set (attribute name: the property name in kebab-case).</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = false)]
    public sealed class UxmlAttributeAttribute : Attribute
    {
        public UxmlAttributeAttribute() { }
    }

    /// <summary>The element a VisualTreeAsset is instantiated into.</summary>
    public class TemplateContainer : VisualElement { }

    /// <summary>
    /// A UXML document. Stand-in: <see cref="LoadFromFile"/> reads a .uxml file; elements are built
    /// by tag name (UI Toolkit controls and the [UxmlElement] types of loaded assemblies), with
    /// name, class, inline style (width/height/left/top/bottom/opacity/flex-grow/display/visibility)
    /// and other attributes set on the matching public properties; a &lt;Template name src&gt; names
    /// another .uxml file (relative to this one) that an &lt;Instance template&gt; clones into a
    /// TemplateContainer. Style sheets are ignored.
    /// </summary>
    public class VisualTreeAsset : ScriptableObject
    {
        private XElement document;
        private string folder;

        /// <summary>Stand-in: reads the UXML file at <paramref name="path"/>.</summary>
        public static VisualTreeAsset LoadFromFile(string path)
        {
            var asset = new VisualTreeAsset();
            asset.document = XDocument.Load(path).Root;
            asset.name = Path.GetFileNameWithoutExtension(path);
            asset.folder = Path.GetDirectoryName(Path.GetFullPath(path));
            return asset;
        }

        public TemplateContainer Instantiate()
        {
            var container = new TemplateContainer { name = name };
            CloneTree(container);
            return container;
        }

        public void CloneTree(VisualElement target)
        {
            if (document == null)
                return;
            var templates = new Dictionary<string, string>();
            foreach (var template in document.Elements().Where(e => e.Name.LocalName == "Template"))
                templates[(string)template.Attribute("name")] = Path.Combine(folder, (string)template.Attribute("src"));
            foreach (var child in document.Elements())
            {
                var element = UxmlReader.Build(child, templates);
                if (element != null)
                    target.Add(element);
            }
        }
    }

    internal static class UxmlReader
    {
        private static Dictionary<string, Type> types;

        internal static VisualElement Build(XElement node, Dictionary<string, string> templates)
        {
            string tag = node.Name.LocalName;
            if (tag == "Style" || tag == "Template")
                return null;
            VisualElement element;
            if (tag == "Instance")
            {
                string template = (string)node.Attribute("template");
                if (template == null || !templates.TryGetValue(template, out var source))
                    throw new InvalidDataException("UXML: <Instance> of unknown template \"" + template + "\".");
                element = new TemplateContainer();
                VisualTreeAsset.LoadFromFile(source).CloneTree(element);
            }
            else
            {
                Type type = Resolve(node.Name.NamespaceName, tag)
                    ?? throw new InvalidDataException("UXML: unknown element <" + node.Name.LocalName + ">.");
                element = (VisualElement)Activator.CreateInstance(type);
            }
            foreach (var attribute in node.Attributes())
            {
                if (attribute.IsNamespaceDeclaration || tag == "Instance" && attribute.Name.LocalName == "template")
                    continue;
                Apply(element, attribute.Name.LocalName, attribute.Value);
            }
            foreach (var child in node.Elements())
            {
                var built = Build(child, templates);
                if (built != null)
                    element.Add(built);
            }
            return element;
        }

        private static Type Resolve(string xmlNamespace, string tag)
        {
            // The table is built on first use and again when a name misses (an assembly may have loaded since).
            return Lookup(xmlNamespace, tag) ?? Lookup(xmlNamespace, tag, refresh: true);
        }

        private static Type Lookup(string xmlNamespace, string tag, bool refresh = false)
        {
            if (types == null || refresh)
            {
                var found = new Dictionary<string, Type>();
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] candidates;
                    try { candidates = assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException exception) { candidates = exception.Types.Where(t => t != null).ToArray(); }
                    foreach (var type in candidates)
                    {
                        if (!typeof(VisualElement).IsAssignableFrom(type) || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
                            continue;
                        bool builtIn = type.Namespace == typeof(VisualElement).Namespace;
                        var marker = type.GetCustomAttribute<UxmlElementAttribute>();
                        if (!builtIn && marker == null)
                            continue;
                        found[type.FullName] = type;
                        string shortName = type.Name;
                        // A control of UI Toolkit keeps its short name over a custom type of the same name.
                        if (builtIn || !found.ContainsKey(shortName))
                            found[shortName] = type;
                    }
                }
                types = found;
            }
            if (!string.IsNullOrEmpty(xmlNamespace) && types.TryGetValue(xmlNamespace + "." + tag, out var byNamespace))
                return byNamespace;
            return types.TryGetValue(tag, out var byName) ? byName : null;
        }

        private static void Apply(VisualElement element, string attribute, string text)
        {
            switch (attribute)
            {
                case "class":
                    foreach (var className in text.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                        element.AddToClassList(className);
                    return;
                case "style":
                    ApplyStyle(element, text);
                    return;
                case "enabled":
                    element.SetEnabled(ParseBool(text));
                    return;
            }
            string key = attribute.Replace("-", string.Empty);
            var property = element.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.CanWrite && p.GetIndexParameters().Length == 0
                    && string.Equals(p.Name, key, StringComparison.OrdinalIgnoreCase));
            if (property == null)
                return;
            property.SetValue(element, Convert(text, property.PropertyType));
        }

        private static object Convert(string text, Type type)
        {
            var culture = CultureInfo.InvariantCulture;
            if (type == typeof(string)) return text;
            if (type == typeof(float)) return float.Parse(text, culture);
            if (type == typeof(double)) return double.Parse(text, culture);
            if (type == typeof(int)) return int.Parse(text, culture);
            if (type == typeof(long)) return long.Parse(text, culture);
            if (type == typeof(bool)) return ParseBool(text);
            if (type == typeof(Color)) return ParseColor(text);
            if (type.IsEnum) return Enum.Parse(type, text.Replace("-", string.Empty), true);
            if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType && type.GetGenericArguments()[0] == typeof(string))
                return text.Split(',').Select(part => part.Trim()).ToList();
            throw new InvalidDataException("UXML: cannot read \"" + text + "\" as " + type.Name + ".");
        }

        private static bool ParseBool(string text) => string.Equals(text.Trim(), "true", StringComparison.OrdinalIgnoreCase);

        private static Color ParseColor(string text)
        {
            text = text.Trim();
            if (text.StartsWith("#"))
            {
                string hex = text.Substring(1);
                if (hex.Length == 3 || hex.Length == 4)
                    hex = string.Concat(hex.Select(c => new string(c, 2)));
                float Channel(int index) => index * 2 < hex.Length ? System.Convert.ToInt32(hex.Substring(index * 2, 2), 16) / 255f : 1f;
                return new Color(Channel(0), Channel(1), Channel(2), Channel(3));
            }
            int open = text.IndexOf('(');
            if (open > 0 && text.EndsWith(")"))
            {
                var parts = text.Substring(open + 1, text.Length - open - 2).Split(',')
                    .Select(part => float.Parse(part.Trim(), CultureInfo.InvariantCulture)).ToArray();
                return new Color(parts[0] / 255f, parts[1] / 255f, parts[2] / 255f, parts.Length > 3 ? parts[3] : 1f);
            }
            throw new InvalidDataException("UXML: cannot read colour \"" + text + "\".");
        }

        private static void ApplyStyle(VisualElement element, string text)
        {
            foreach (var declaration in text.Split(';'))
            {
                int colon = declaration.IndexOf(':');
                if (colon < 0)
                    continue;
                string property = declaration.Substring(0, colon).Trim();
                string value = declaration.Substring(colon + 1).Trim();
                var style = element.style;
                // Only these nine inline properties are read, and any other declaration, such as
                // margin or background-color, is dropped without notice, whereas Unity's inline
                // style accepts every USS property.
                switch (property)
                {
                    case "width": style.width = ParseLength(value); break;
                    case "height": style.height = ParseLength(value); break;
                    case "left": style.left = ParseLength(value); break;
                    case "top": style.top = ParseLength(value); break;
                    case "bottom": style.bottom = ParseLength(value); break;
                    case "opacity": style.opacity = float.Parse(value, CultureInfo.InvariantCulture); break;
                    case "flex-grow": style.flexGrow = float.Parse(value, CultureInfo.InvariantCulture); break;
                    case "display": style.display = value == "none" ? DisplayStyle.None : DisplayStyle.Flex; break;
                    case "visibility": style.visibility = value == "hidden" ? Visibility.Hidden : Visibility.Visible; break;
                }
            }
        }

        private static StyleLength ParseLength(string value)
        {
            if (value == "auto")
                return StyleKeyword.Auto;
            if (value.EndsWith("%"))
                return Length.Percent(float.Parse(value.TrimEnd('%'), CultureInfo.InvariantCulture));
            return new Length(float.Parse(value.Replace("px", string.Empty), CultureInfo.InvariantCulture));
        }
    }
}
