// Stand-in for Mono.Android's resource system (Android.Content.Res.Resources, the framework's Android.Resource ids):
// an id is resolved through every loaded class named Resource (DorneLor.Resource, ZalnoRen.Resource ...) to its type
// and name; the value is read from the app's Resources/values/*.xml, layouts and menus from Resources/layout|menu.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>
    /// The app's resources: strings, colours, integers, dimensions, arrays, drawables by id.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        #region Fields

        internal static readonly Resources Instance = new Resources();

        #endregion

        #region Properties

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        #endregion

        #region Methods

        public string GetString(int id)
        {
            return ResourceTable.Text(ResourceTable.Value(id, "string"));
        }

        /// <summary>The string with its {0}-style (or %1$s-style) placeholders filled.</summary>
        public string GetString(int id, params Java.Lang.Object[] formatArgs)
        {
            return ResourceTable.Format(GetString(id), formatArgs);
        }

        public string[] GetStringArray(int id)
        {
            return ResourceTable.Array(id);
        }

        public Color GetColor(int id)
        {
            return Color.ParseColor(ResourceTable.Value(id, "color"));
        }

        public int GetInteger(int id)
        {
            return int.Parse(ResourceTable.Value(id, "integer"), CultureInfo.InvariantCulture);
        }

        public bool GetBoolean(int id)
        {
            return bool.Parse(ResourceTable.Value(id, "bool"));
        }

        /// <summary>The dimension in pixels (density 1: dp = sp = px).</summary>
        public float GetDimension(int id)
        {
            // Takes only the number and ignores the unit, so "2in" or "5mm" give 2 and 5; Android
            // converts in, mm and pt to pixels, and dp and sp by the display density.
            return float.Parse(Regex.Match(ResourceTable.Value(id, "dimen"), @"-?[0-9.]+").Value, CultureInfo.InvariantCulture);
        }

        public int GetDimensionPixelSize(int id)
        {
            // Math.Round rounds halves to even and can give 0 for a small nonzero size, while
            // Android's getDimensionPixelSize gives at least one pixel for any nonzero size.
            return (int)Math.Round(GetDimension(id));
        }

        /// <summary>The drawable: only its name is known (nothing is drawn).</summary>
        public Drawable GetDrawable(int id)
        {
            return new Drawable(GetResourceEntryName(id));
        }

        public string GetResourceEntryName(int id)
        {
            return ResourceTable.Name(id).Name;
        }

        public string GetResourceTypeName(int id)
        {
            return ResourceTable.Name(id).Type;
        }

        /// <summary>The id of the resource of this name and type ("id", "string", "layout" ...), 0 when there is none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // defPackage is ignored and name must be the bare entry name; Android also accepts a
            // full "package:type/name" in name.
            return ResourceTable.Id(defType, name);
        }

        #endregion

        /// <summary>A resource id that no resource has.</summary>
        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    /// <summary>
    /// Maps ids to names through the Resource classes and names to values through the xml files.
    /// </summary>
    internal static class ResourceTable
    {
        #region Fields

        private static readonly object _lock = new object();
        private static readonly Dictionary<int, (string Type, string Name)> _names = new Dictionary<int, (string, string)>();
        private static readonly Dictionary<(string, string), int> _ids = new Dictionary<(string, string), int>();
        private static readonly HashSet<Assembly> _scanned = new HashSet<Assembly>();
        private static readonly List<Assembly> _apps = new List<Assembly>();
        private static Dictionary<(string, string), XElement> _values;
        private static string _directory;

        /// <summary>The framework's values.</summary>
        private static readonly Dictionary<string, string> _android = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "color/black", "#FF000000" }, { "color/white", "#FFFFFFFF" }, { "color/transparent", "#00000000" }
        };

        #endregion

        #region Properties

        /// <summary>The Resources folder beside the app assembly (the one that declares a Resource class), else beside the host.</summary>
        internal static string Directory
        {
            get
            {
                lock (_lock)
                {
                    Scan();
                    if (_directory == null)
                    {
                        _directory = _apps.Where(a => !string.IsNullOrEmpty(a.Location))
                            .Select(a => System.IO.Path.Combine(System.IO.Path.GetDirectoryName(a.Location), "Resources"))
                            .FirstOrDefault(System.IO.Directory.Exists)
                            ?? System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
                    }
                    return _directory;
                }
            }
        }

        #endregion

        #region Methods

        internal static (string Type, string Name) Name(int id)
        {
            lock (_lock)
            {
                Scan();
                if (!_names.TryGetValue(id, out var name))
                {
                    throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
                }
                return name;
            }
        }

        internal static int Id(string type, string name)
        {
            lock (_lock)
            {
                Scan();
                return _ids.TryGetValue((type, name), out var id) ? id : 0;
            }
        }

        /// <summary>The raw text of the value of resource <paramref name="id"/> of this xml type.</summary>
        internal static string Value(int id, string type)
        {
            var name = Name(id);
            return Lookup(type, name.Name, name.Type == "android");
        }

        internal static string[] Array(int id)
        {
            var name = Name(id).Name;
            var element = Values().Where(v => v.Key.Item2 == name && v.Key.Item1.EndsWith("array")).Select(v => v.Value).FirstOrDefault()
                ?? throw new Resources.NotFoundException("Array resource " + name);
            return element.Elements("item").Select(i => Text(Resolve(i.Value))).ToArray();
        }

        /// <summary>The file Resources/FOLDER/NAME.xml (name matched without regard to case).</summary>
        internal static string File(string folder, int id)
        {
            var name = Name(id).Name;
            var dir = System.IO.Path.Combine(Directory, folder);
            var file = System.IO.Directory.Exists(dir)
                ? System.IO.Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(System.IO.Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                : null;
            return file ?? throw new Resources.NotFoundException("Datei " + folder + "/" + name + ".xml fehlt in " + Directory);
        }

        /// <summary>Resolves "@string/x", "@+id/x", "@android:color/black" references; other text stays as it is.</summary>
        internal static string Resolve(string value)
        {
            var match = Regex.Match(value ?? "", @"^@(\+)?(android:)?(\w+)/(\w+)$");
            if (!match.Success || match.Groups[3].Value == "id")
            {
                return value;
            }
            return Lookup(match.Groups[3].Value, match.Groups[4].Value, match.Groups[2].Success);
        }

        /// <summary>The id that a reference "@+id/x" / "@id/x" / "@android:id/x" names.</summary>
        internal static int ReferenceId(string value)
        {
            var match = Regex.Match(value ?? "", @"^@\+?(android:)?(\w+)/(\w+)$");
            return match.Success ? Id(match.Groups[1].Success ? "android." + match.Groups[2].Value : match.Groups[2].Value, match.Groups[3].Value) : 0;
        }

        /// <summary>Android's string escapes (\n, \', \") undone and surrounding quotes removed.</summary>
        internal static string Text(string value)
        {
            if (value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"')
            {
                value = value.Substring(1, value.Length - 2);
            }
            return Regex.Replace(value, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value);
        }

        /// <summary>Fills {0}-style placeholders; %1$s / %s / %d placeholders are turned into them first.</summary>
        internal static string Format(string format, Java.Lang.Object[] args)
        {
            int next = 0;
            // Only s, d and f without flags, width or precision are converted, so "%1$s of %2$d"
            // becomes "{0} of {1}" but %.2f or %5d stay as literal text; Java's String.format
            // handles those.
            format = Regex.Replace(format, @"%(?:(\d+)\$)?[sdf]|%%", m => m.Value == "%%" ? "%" : "{" + (m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++) + "}");
            try
            {
                return string.Format(CultureInfo.CurrentCulture, format, (args ?? new Java.Lang.Object[0]).Select(a => a?.Value).ToArray());
            }
            catch (FormatException)
            {
                // A format that does not fit its arguments gives the converted text unfilled here;
                // Java's String.format throws instead.
                return format;
            }
        }

        private static string Lookup(string type, string name, bool android)
        {
            if (android)
            {
                // Only the three colours in _android exist here; any other framework resource
                // throws NotFoundException, though Android defines it.
                return _android.TryGetValue(type + "/" + name, out var value) ? value : throw new Resources.NotFoundException("@android:" + type + "/" + name);
            }
            if (!Values().TryGetValue((type, name), out var element))
            {
                throw new Resources.NotFoundException("Resource @" + type + "/" + name + " fehlt in " + System.IO.Path.Combine(Directory, "values"));
            }
            return Resolve(element.Value);
        }

        /// <summary>All entries of Resources/values/*.xml by (element name, name); &lt;item type="x"&gt; counts as x.</summary>
        private static Dictionary<(string, string), XElement> Values()
        {
            lock (_lock)
            {
                if (_values == null)
                {
                    var values = new Dictionary<(string, string), XElement>();
                    // Only the unqualified values folder is read, so alternatives such as
                    // values-de or values-sw600dp never apply; Android picks the folder that
                    // matches the device configuration.
                    var dir = System.IO.Path.Combine(Directory, "values");
                    foreach (var file in System.IO.Directory.Exists(dir) ? System.IO.Directory.GetFiles(dir, "*.xml") : new string[0])
                    {
                        foreach (var element in XDocument.Load(file).Root.Elements())
                        {
                            var type = element.Name.LocalName == "item" ? (string)element.Attribute("type") ?? "item" : element.Name.LocalName;
                            values[(type == "dimension" ? "dimen" : type, (string)element.Attribute("name"))] = element;
                        }
                    }
                    _values = values;
                }
                return _values;
            }
        }

        /// <summary>Reads the constants of every Resource class in the loaded assemblies not read yet.</summary>
        private static void Scan()
        {
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            while (queue.Count > 0)
            {
                var assembly = queue.Dequeue();
                if (assembly.IsDynamic || _scanned.Contains(assembly) || assembly.FullName.StartsWith("System") || assembly.FullName.StartsWith("Microsoft"))
                {
                    continue;
                }
                _scanned.Add(assembly);
                // libraries whose constants the app uses need not be loaded yet (ZalnoRen.Resource)
                foreach (var reference in assembly.GetReferencedAssemblies().Where(r => !r.Name.StartsWith("System") && !r.Name.StartsWith("Microsoft")))
                {
                    try
                    {
                        queue.Enqueue(Assembly.Load(reference));
                    }
                    catch (Exception)
                    {
                    }
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var type in types.Where(t => t.DeclaringType?.Name == "Resource" && t.DeclaringType.DeclaringType == null || !t.IsNested && t.Namespace != null && t.Namespace.EndsWith(".Resource")))
                {
                    var framework = type.DeclaringType?.Namespace == "Android";
                    if (!framework && !_apps.Contains(assembly))
                    {
                        _apps.Add(assembly);
                    }
                    var kind = (framework ? "android." : "") + KindOf(type.Name);
                    foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        var id = (int)field.GetValue(null);
                        if (!_names.ContainsKey(id))
                        {
                            _names[id] = (framework ? "android" : KindOf(type.Name), field.Name);
                        }
                        _ids.TryAdd((kind, field.Name), id);
                    }
                }
            }
        }

        /// <summary>Resource class name to resource type ("Dimension" to "dimen" ...).</summary>
        private static string KindOf(string className)
        {
            switch (className)
            {
                case "Dimension": return "dimen";
                case "Boolean": return "bool";
                case "Attribute": return "attr";
                default: return className.ToLowerInvariant();
            }
        }

        #endregion
    }

    /// <summary>Attributes of an element of a layout file.</summary>
    internal class XmlAttributeSet : IAttributeSet
    {
        private readonly XElement _element;

        public XmlAttributeSet(XElement element)
        {
            _element = element;
        }

        public string GetAttributeValue(string namespaceUri, string name)
        {
            return (string)_element.Attributes().FirstOrDefault(a => a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri));
        }
    }
}

namespace Android
{
    /// <summary>The framework's resource ids (android.R).</summary>
    public partial class Resource
    {
        public class Color
        {
            public const int Black = 17170444;
            public const int White = 17170443;
            public const int Transparent = 17170445;
        }

        public class Id
        {
            public const int Home = 16908332;
            public const int Text1 = 16908308;
        }

        public class Layout
        {
            public const int SimpleDropDownItem1Line = 17367050;
            public const int SimpleListItem1 = 17367043;
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }

        public class Style
        {
            public const int TextAppearanceSmall = 16973894;
            public const int TextAppearanceMaterialSmall = 16974263;
        }
    }
}
