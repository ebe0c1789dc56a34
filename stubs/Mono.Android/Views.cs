// Stand-in for Mono.Android's Android.Views, Android.Widget and Android.Util: a view tree with ids,
// visibility and clicks, and a layout inflater that builds it from the app's layout files
// (Resources/layout/*.xml beside the app). Nothing is drawn: this device has no screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public interface ISurfaceHolder
    {
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public Context Context { get; }

        public int Id { get; set; }

        public ViewStates Visibility { get; set; }

        public ViewGroup Parent { get; internal set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public event EventHandler Click;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        // Nothing is drawn on this device, so a redraw request has nothing to do.
        public void PostInvalidate()
        {
        }

        protected virtual void OnDraw(Android.Graphics.Canvas canvas)
        {
        }

        public virtual T FindViewById<T>(int id) where T : View => Id == id ? this as T : null;
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => children[index];

        public void AddView(View child)
        {
            // This stub does not check that the child is unparented: Android's addView throws
            // IllegalStateException for a child that already has a parent, while here the child is
            // simply added again and its Parent replaced.
            children.Add(child);
            child.Parent = this;
        }

        public override T FindViewById<T>(int id) =>
            base.FindViewById<T>(id) ?? children.Select(c => c.FindViewById<T>(id)).FirstOrDefault(v => v != null);
    }

    public class SurfaceView : View, ISurfaceHolder
    {
        public SurfaceView(Context context) : base(context) { }

        /// <summary>
        /// The view returns itself as its holder, whereas Android's SurfaceView hands out a
        /// separate SurfaceHolder object for its surface.
        /// </summary>
        public ISurfaceHolder Holder => this;
    }

    public class LayoutInflater : Java.Lang.Object
    {
        static readonly string[] frameworkNamespaces = { "Android.Widget", "Android.Views" };

        readonly Context context;

        public LayoutInflater(Context context) => this.context = context;

        /// <summary>
        /// Builds the layout's views; with a root, they are added to it and the root is returned.
        /// </summary>
        public View Inflate(int resource, ViewGroup root)
        {
            var (type, name) = ResourceIdManager.Lookup(resource);
            var path = Path.Combine(AppContext.BaseDirectory, "Resources", type, name + ".xml");
            var view = Create(XDocument.Load(path).Root);
            if (root == null)
                return view;
            root.AddView(view);
            return root;
        }

        View Create(XElement element)
        {
            var typeName = element.Name.LocalName;
            // Android's inflater tries its own package prefixes, such as android.widget. and
            // android.view., for an unqualified tag name; here only these two .NET namespaces are
            // searched, in every loaded assembly.
            var candidates = typeName.Contains('.') ? new[] { typeName } : frameworkNamespaces.Select(n => $"{n}.{typeName}").ToArray();
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => candidates.Select(c => a.GetType(c)))
                .FirstOrDefault(t => t != null) ?? throw new InvalidOperationException($"Binary XML: error inflating class {typeName}");
            var attrs = new XmlAttributeSet(element);
            var view = (View)Activator.CreateInstance(type, context, attrs);
            var id = attrs.GetAttributeValue("id");
            if (id != null)
                view.Id = ResourceIdManager.Identifier("id", id.Substring(id.IndexOf('/') + 1));
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Create(child));
            return view;
        }

        class XmlAttributeSet : Java.Lang.Object, IAttributeSet
        {
            readonly XElement element;

            public XmlAttributeSet(XElement element) => this.element = element;

            public string GetAttributeValue(string name) => element.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;
        }
    }
}

namespace Android.Widget
{
    public class RelativeLayout : Android.Views.ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageButton : Android.Views.View
    {
        public ImageButton(Context context) : base(context) { }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        string GetAttributeValue(string name);
    }

    public class SparseArray : Java.Lang.Object
    {
        readonly SortedDictionary<int, Java.Lang.Object> items = new SortedDictionary<int, Java.Lang.Object>();

        public int Size() => items.Count;

        public int KeyAt(int index) => items.Keys.ElementAt(index);

        public Java.Lang.Object Get(int key) => items.TryGetValue(key, out var value) ? value : null;

        public void Put(int key, Java.Lang.Object value) => items[key] = value;

        public void Clear() => items.Clear();
    }
}

namespace Android.Text
{
    // The renderer imports this namespace and calls nothing in it.
    public static class TextUtils
    {
    }
}
