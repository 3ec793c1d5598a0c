// Stand-in for the Android view system, widgets, graphics and dialogs of Mono.Android (and the
// support library's AlertDialog): only the members the project calls. Layouts are inflated from the
// app's layout files; the shown dialog can be read and its buttons pressed through Dialog.Current.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Android.Graphics
{
    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    public class Typeface : Java.Lang.Object
    {
        public string Asset { get; private set; }

        /// <summary>
        /// Fails like Android when the asset is missing.
        /// </summary>
        public static Typeface CreateFromAsset(AssetManager assets, string path)
        {
            if (!File.Exists(assets.PathOf(path)))
            {
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            }
            return new Typeface { Asset = path };
        }
    }

    public struct Color
    {
        public Color(int argb)
        {
            Argb = argb;
        }

        public int Argb { get; }

        public static Color Gray => new Color(unchecked((int) 0xFF888888));

        public override string ToString() => $"#{Argb:X8}";
    }

    public class Bitmap : Java.Lang.Object
    {
    }
}

namespace Java.Lang
{
    public class RuntimeException : System.Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        internal string PathOf(string name) => System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", name);
    }

    public partial class Resources
    {
        /// <summary>
        /// A colour of the app's values/colors.xml.
        /// </summary>
        public Color GetColor(int id)
        {
            string name = AppResources.NameOf("Color", id);
            var color = AppResources.Values("colors").Elements("color").First(c => (string) c.Attribute("name") == name).Value.Trim();
            // A name missing from colors.xml makes First throw InvalidOperationException, where
            // Android throws Resources.NotFoundException.
            return new Color(unchecked((int) Convert.ToUInt32(color.TrimStart('#').PadLeft(8, 'F'), 16)));
        }
    }

    /// <summary>
    /// The app's resources: its generated Resource class and its files under Resources/.
    /// </summary>
    internal static class AppResources
    {
        private static Type resourceClass;

        private static Type ResourceClass => resourceClass ?? (resourceClass = AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic)
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
            .First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null));

        public static string NameOf(string kind, int id)
        {
            return ResourceClass.GetNestedType(kind).GetFields().First(f => (int) f.GetValue(null) == id).Name;
        }

        public static int IdOf(string name)
        {
            return (int) ResourceClass.GetNestedType("Id").GetField(name).GetValue(null);
        }

        public static XElement Layout(int id)
        {
            return XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "layout", NameOf("Layout", id) + ".xml"));
        }

        public static XElement Values(string file)
        {
            return XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "values", file + ".xml"));
        }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            // Dip and Sp both scale by Xdpi / 160 here, so 10 at Xdpi 320 gives 20; Android scales
            // Dip by density and Sp by scaledDensity.
            return unit == ComplexUnitType.Px ? value : value * metrics.Xdpi / 160f;
        }
    }
}

namespace Android.Text
{
    public enum InputTypes
    {
        ClassText = 1
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}

namespace Android
{
    /// <summary>
    /// The platform's own resource ids.
    /// </summary>
    public static class Resource
    {
        public static class Id
        {
            public const int Message = 0x0102000b;
            public const int Button1 = 0x01020019;
            public const int Button2 = 0x0102001a;
            public const int Button3 = 0x0102001b;
        }
    }
}

namespace Android.Views
{
    public enum SoftInput
    {
        StateAlwaysVisible = 5
    }

    public class Window : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing here; Android applies the mode to the window's soft keyboard.
        /// </summary>
        public void SetSoftInputMode(SoftInput mode)
        {
        }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id { get; set; }

        public int PaddingTop { get; private set; }

        public int PaddingBottom { get; private set; }

        public virtual IEnumerable<View> Children => Enumerable.Empty<View>();

        /// <summary>
        /// Builds the views of one of the app's layout files.
        /// </summary>
        public static View Inflate(Context context, int resource, ViewGroup root)
        {
            // root is ignored, so the built tree is never added to it, whereas Android attaches
            // the inflated views to root when root is not null.
            return Build(context, AppResources.Layout(resource));
        }

        private static View Build(Context context, XElement element)
        {
            View view;
            switch (element.Name.LocalName)
            {
                case "TextView": view = new TextView(context); break;
                case "EditText": view = new EditText(context); break;
                case "Button": view = new Button(context); break;
                case "CheckBox": view = new CheckBox(context); break;
                case "ExpandableListView": view = new ExpandableListView(context); break;
                // Any other tag, even a plain View, becomes a ViewGroup here and takes the
                // element's children; Android creates the class the tag names.
                default: view = new ViewGroup(context); break;
            }
            XNamespace android = "http://schemas.android.com/apk/res/android";
            string id = (string) element.Attribute(android + "id");
            if (id != null)
            {
                view.Id = AppResources.IdOf(id.Substring(id.IndexOf('/') + 1));
            }
            if (view is TextView textView)
            {
                textView.Text = (string) element.Attribute(android + "text");
            }
            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements())
                {
                    group.AddView(Build(context, child));
                }
            }
            return view;
        }

        public View FindViewById(int id)
        {
            return Id == id ? this : Children.Select(child => child.FindViewById(id)).FirstOrDefault(found => found != null);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T) FindViewById(id);
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingTop = top;
            PaddingBottom = bottom;
        }

        public void SetPaddingRelative(int start, int top, int end, int bottom)
        {
            SetPadding(start, top, end, bottom);
        }

        /// <summary>
        /// Ignored here; Android moves the view.
        /// </summary>
        public void SetY(float y)
        {
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public override IEnumerable<View> Children => children;

        public void AddView(View child)
        {
            children.Add(child);
        }
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public enum BufferType
        {
            Normal
        }

        public TextView(Context context) : base(context)
        {
        }

        private string text;

        public string Text
        {
            get => text ?? string.Empty;
            set
            {
                text = value;
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string Hint { get; set; }

        public Android.Text.InputTypes InputType { get; set; }

        public Typeface Typeface { get; set; }

        public Color TextColor { get; private set; }

        public event EventHandler TextChanged;

        public void SetText(string value, BufferType type)
        {
            Text = value;
        }

        public void SetTypeface(Typeface typeface, TypefaceStyle style)
        {
            Typeface = typeface;
        }

        /// <summary>
        /// Ignored here; Android resizes the text.
        /// </summary>
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size)
        {
        }

        public void SetTextColor(Color color)
        {
            TextColor = color;
        }

        public void SetSingleLine(bool singleLine)
        {
        }

        public void SetAllCaps(bool allCaps)
        {
        }

        public int Length()
        {
            return Text.Length;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public bool Enabled { get; set; } = true;

        internal Action Click { get; set; }
    }

    public class CompoundButton : Button
    {
        private bool isChecked;

        public CompoundButton(Context context) : base(context)
        {
            Click = () => Checked = !Checked;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }

        public bool Checked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                // CheckedChange fires on every set, even with the same value; Android raises it
                // only when the checked state changes.
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object
    {
        public abstract int GroupCount { get; }
        public abstract bool HasStableIds { get; }
        public abstract int GetChildrenCount(int groupPosition);
        public abstract Java.Lang.Object GetGroup(int groupPosition);
        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
        public abstract long GetGroupId(int groupPosition);
        public abstract long GetChildId(int groupPosition, int childPosition);
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        public abstract bool IsChildSelectable(int groupPosition, int childPosition);
    }

    /// <summary>
    /// Its children are the adapter's group views, each followed by its child views when expanded.
    /// </summary>
    public class ExpandableListView : ViewGroup
    {
        private BaseExpandableListAdapter adapter;
        private readonly HashSet<int> expanded = new HashSet<int>();

        public ExpandableListView(Context context) : base(context)
        {
        }

        public void SetAdapter(BaseExpandableListAdapter listAdapter)
        {
            adapter = listAdapter;
        }

        public bool ExpandGroup(int groupPosition)
        {
            return expanded.Add(groupPosition);
        }

        public override IEnumerable<View> Children
        {
            get
            {
                // Each enumeration asks the adapter for fresh views with a null convertView, so
                // views found through Children are new objects every time; Android keeps the views
                // on screen and recycles them.
                for (int group = 0; group < (adapter?.GroupCount ?? 0); group++)
                {
                    yield return adapter.GetGroupView(group, expanded.Contains(group), null, this);
                    if (expanded.Contains(group))
                    {
                        for (int child = 0; child < adapter.GetChildrenCount(group); child++)
                        {
                            yield return adapter.GetChildView(group, child, child == adapter.GetChildrenCount(group) - 1, null, this);
                        }
                    }
                }
            }
        }
    }
}
