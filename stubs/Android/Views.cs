// Stand-in for Mono.Android's Android.Views and Android.Views.InputMethods: views keep their state and raise their
// events when input is delivered (PerformClick, RequestFocus ...); layouts and menus are built from the app's
// Resources/layout and Resources/menu files. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using log4net;

namespace Android.Views
{
    /// <summary>Visibility of a view.</summary>
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    /// <summary>Gravity of a view or its content.</summary>
    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Top = 48,
        Bottom = 80,
        Center = 17,
        Start = 8388611,
        End = 8388613
    }

    /// <summary>Direction a focus moved in.</summary>
    public enum FocusSearchDirection
    {
        Backward = 1,
        Forward = 2,
        Up = 33,
        Down = 130
    }

    /// <summary>How a view group passes on focus.</summary>
    public enum DescendantFocusability
    {
        BeforeDescendants = 131072,
        AfterDescendants = 262144,
        BlockDescendants = 393216
    }

    /// <summary>The parent of a view.</summary>
    public interface IViewParent : Android.Runtime.IJavaObject
    {
    }

    /// <summary>
    /// A view: keeps id, tag, visibility, enabled state, focus and its listeners.
    /// </summary>
    public class View : Java.Lang.Object, IBinder
    {
        #region Fields

        /// <summary>
        /// A single focused view for the whole process; on Android each window keeps its own
        /// focused view.
        /// </summary>
        private static View _focused;
        private bool _enabled = true;

        #endregion

        #region Constructor

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
            if (attrs == null)
            {
                return;
            }
            Id = ResourceTable.ReferenceId(attrs.GetAttributeValue(null, "id"));
            var visibility = attrs.GetAttributeValue(null, "visibility");
            Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            _enabled = attrs.GetAttributeValue(null, "enabled") != "false";
            var tag = attrs.GetAttributeValue(null, "tag");
            if (tag != null)
            {
                Tag = ResourceTable.Resolve(tag);
            }
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        #endregion

        #region Properties

        public Context Context { get; }

        public int Id { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public virtual ViewStates Visibility { get; set; }

        public virtual bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>
        /// On Android a plain View starts out not clickable, and buttons and other widgets turn it
        /// on; here every view starts clickable.
        /// </summary>
        public bool Clickable { get; set; } = true;

        /// <summary>True when a click listener is set (the host prints such views even without an id).</summary>
        public bool HasOnClickListeners
        {
            get { return Click != null; }
        }

        /// <summary>
        /// On Android a plain View starts out not focusable; here every view does, so RequestFocus
        /// succeeds on any enabled view.
        /// </summary>
        public bool Focusable { get; set; } = true;

        public bool FocusableInTouchMode { get; set; }

        public IViewParent Parent { get; internal set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public Drawable Background { get; set; }

        public Resources Resources
        {
            get { return Context.Resources; }
        }

        public int Width { get; protected set; }

        public int Height { get; protected set; }

        public IBinder WindowToken
        {
            get { return this; }
        }

        public bool IsFocused
        {
            get { return _focused == this; }
        }

        /// <summary>The view that has the input focus (one window here).</summary>
        internal static View Focused
        {
            get { return _focused; }
        }

        /// <summary>Visible, and so are all its parents.</summary>
        public bool IsShown
        {
            get { return Visibility == ViewStates.Visible && (Parent == null || ((View)Parent).IsShown); }
        }

        #endregion

        #region Events

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        #endregion

        #region Methods

        /// <summary>A tap: raises Click when the view is enabled.</summary>
        public virtual bool PerformClick()
        {
            // Android's performClick neither checks Enabled nor moves focus; here a disabled view
            // ignores the call, and an enabled one takes focus before Click is raised.
            if (!Enabled)
            {
                return false;
            }
            RequestFocus();
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public bool PerformLongClick()
        {
            var args = new LongClickEventArgs(true);
            LongClick?.Invoke(this, args);
            return LongClick != null && args.Handled;
        }

        public bool RequestFocus()
        {
            // Visibility is not checked here, so a gone view still gets focus; on Android a view
            // that is not visible cannot take focus.
            if (_focused == this || !Focusable || !Enabled)
            {
                return _focused == this;
            }
            var previous = _focused;
            _focused = this;
            previous?.OnFocusChanged(false, FocusSearchDirection.Forward, null);
            OnFocusChanged(true, FocusSearchDirection.Forward, null);
            return true;
        }

        public void ClearFocus()
        {
            if (_focused == this)
            {
                _focused = null;
                OnFocusChanged(false, FocusSearchDirection.Forward, null);
            }
        }

        protected virtual void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true, gainFocus));
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public View FindViewById(int id)
        {
            return FindViewTraversal(id);
        }

        internal virtual View FindViewTraversal(int id)
        {
            return Id == id ? this : null;
        }

        public void SetBackgroundColor(Color color)
        {
            Background = new ColorDrawable(color);
        }

        public void SetBackgroundResource(int resid)
        {
            Background = resid == 0 ? null : Resources.GetDrawable(resid);
        }

        /// <summary>
        /// Padding is dropped here, unlike Android, which keeps it for layout and its getters.
        /// Invalidate and RequestLayout below likewise do nothing, as nothing is measured or drawn.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void Invalidate()
        {
        }

        public void RequestLayout()
        {
        }

        public bool Post(Action action)
        {
            return new Handler(Looper.MainLooper).Post(action);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        /// <summary>Called when the view and its children have been inflated.</summary>
        protected virtual void OnFinishInflate()
        {
        }

        internal void FinishInflate()
        {
            OnFinishInflate();
        }

        #endregion

        #region Nested types

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool handled, bool hasFocus)
            {
                Handled = handled;
                HasFocus = hasFocus;
            }

            public bool Handled { get; set; }

            public bool HasFocus { get; }
        }

        #endregion
    }

    /// <summary>A view with children.</summary>
    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        public int ChildCount
        {
            get { return _children.Count; }
        }

        public DescendantFocusability DescendantFocusability { get; set; }

        public View GetChildAt(int index)
        {
            return index >= 0 && index < _children.Count ? _children[index] : null;
        }

        public int IndexOfChild(View child)
        {
            return _children.IndexOf(child);
        }

        public virtual void AddView(View child)
        {
            AddView(child, -1);
        }

        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null)
            {
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            child.Parent = this;
            _children.Insert(index < 0 ? _children.Count : index, child);
        }

        public void AddView(View child, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            AddView(child);
        }

        public virtual void RemoveView(View view)
        {
            if (_children.Remove(view))
            {
                view.Parent = null;
            }
        }

        public void RemoveViewAt(int index)
        {
            RemoveView(_children[index]);
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in _children.ToList())
            {
                RemoveView(child);
            }
        }

        internal override View FindViewTraversal(int id)
        {
            return Id == id ? this : _children.Select(c => c.FindViewTraversal(id)).FirstOrDefault(v => v != null);
        }

        /// <summary>Size of a child in its parent.</summary>
        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        /// <summary>Size and margins of a child.</summary>
        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    /// <summary>
    /// Builds view trees from Resources/layout/NAME.xml: element name = view class (Android.Widget / Android.Views by
    /// simple name, others by full class name), android:id="@+id/x" = Resource.Id.x; merge and include are followed.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly ILog _logger = LogManager.GetLogger("LayoutInflater");
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        public LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var top = XDocument.Load(ResourceTable.File("layout", resource)).Root;
            // Android throws InflateException when a merge layout has no root or attachToRoot is
            // false. Here attachToRoot is ignored for merge, and a null root fails with
            // NullReferenceException.
            if (top.Name.LocalName == "merge")
            {
                foreach (var element in top.Elements())
                {
                    root.AddView(Create(element, root));
                }
                return root;
            }
            var view = Create(top, root);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private View Create(XElement element, ViewGroup parent)
        {
            var attrs = new XmlAttributeSet(element);
            if (element.Name.LocalName == "include")
            {
                var included = Inflate(ResourceTable.ReferenceId(attrs.GetAttributeValue(null, "layout")), parent, false);
                var id = ResourceTable.ReferenceId(attrs.GetAttributeValue(null, "id"));
                if (id != 0)
                {
                    included.Id = id;
                }
                return included;
            }
            var view = CreateView(element.Name.LocalName, attrs, element.HasElements);
            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements())
                {
                    group.AddView(Create(child, group));
                }
            }
            view.FinishInflate();
            return view;
        }

        /// <summary>Creates the view class of this name with its (Context, IAttributeSet) or (Context) constructor.</summary>
        internal View CreateView(string name, IAttributeSet attrs, bool hasChildren)
        {
            // Android throws InflateException for an unknown class. Here the name is logged once
            // and replaced by FrameLayout when the element has children, otherwise by a plain
            // View; the failed lookup is cached as null for later calls.
            var type = FindType(name) ?? (hasChildren ? typeof(Android.Widget.FrameLayout) : typeof(View));
            var withAttrs = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            try
            {
                return withAttrs != null
                    ? (View)withAttrs.Invoke(new object[] { Context, attrs })
                    : (View)Activator.CreateInstance(type, Context);
            }
            catch (TargetInvocationException e)
            {
                throw new InflateException("Binary XML file: Error inflating class " + name, e.InnerException);
            }
        }

        private static Type FindType(string name)
        {
            lock (_types)
            {
                if (!_types.TryGetValue(name, out var type))
                {
                    var own = typeof(View).Assembly;
                    type = name.Contains(".")
                        ? AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                            .Select(a => a.GetTypes().FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase) && typeof(View).IsAssignableFrom(t)))
                            .FirstOrDefault(t => t != null)
                        : own.GetType("Android.Widget." + name) ?? own.GetType("Android.Views." + name);
                    if (type == null)
                    {
                        _logger.Warn("Unbekannte View-Klasse " + name + ", ersetzt durch eine einfache View");
                    }
                    _types[name] = type;
                }
                return type;
            }
        }
    }

    /// <summary>A layout file could not be inflated.</summary>
    public class InflateException : Exception
    {
        public InflateException(string message, Exception inner) : base(message + ": " + inner?.Message, inner)
        {
        }
    }

    /// <summary>An options menu or a toolbar's menu.</summary>
    public interface IMenu : Android.Runtime.IJavaObject
    {
        IMenuItem Add(string title);

        IMenuItem Add(int groupId, int itemId, int order, string title);

        IMenuItem FindItem(int id);

        IMenuItem GetItem(int index);

        int Size();

        void Clear();

        void RemoveItem(int id);

        bool HasVisibleItems { get; }

        void SetGroupVisible(int group, bool visible);
    }

    /// <summary>An entry of a menu.</summary>
    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }

        int GroupId { get; }

        string Title { get; }

        bool IsEnabled { get; }

        bool IsVisible { get; }

        bool IsChecked { get; }

        View ActionView { get; }

        IMenuItem SetTitle(string title);

        IMenuItem SetTitle(int title);

        IMenuItem SetEnabled(bool enabled);

        IMenuItem SetVisible(bool visible);

        IMenuItem SetChecked(bool @checked);

        IMenuItem SetIcon(int iconRes);

        IMenuItem SetActionView(View view);
    }

    /// <summary>The menu the host and the inflater fill.</summary>
    public class Menu : Java.Lang.Object, IMenu
    {
        private readonly List<IMenuItem> _items = new List<IMenuItem>();

        /// <summary>The items in order.</summary>
        public IReadOnlyList<IMenuItem> Items
        {
            get { return _items; }
        }

        public IMenuItem Add(string title)
        {
            return Add(0, 0, 0, title);
        }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            // The order argument is ignored, so items stay in the order they were added, unlike
            // Android, which sorts them by order.
            var item = new MenuItem(itemId, groupId, title);
            _items.Add(item);
            return item;
        }

        public IMenuItem FindItem(int id)
        {
            return _items.FirstOrDefault(i => i.ItemId == id);
        }

        public IMenuItem GetItem(int index)
        {
            return _items[index];
        }

        public int Size()
        {
            return _items.Count;
        }

        public void Clear()
        {
            _items.Clear();
        }

        public void RemoveItem(int id)
        {
            _items.RemoveAll(i => i.ItemId == id);
        }

        public bool HasVisibleItems
        {
            get { return _items.Any(i => i.IsVisible); }
        }

        public void SetGroupVisible(int group, bool visible)
        {
            _items.Where(i => i.GroupId == group).ToList().ForEach(i => i.SetVisible(visible));
        }
    }

    /// <summary>An entry of a <see cref="Menu"/>.</summary>
    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int itemId, int groupId, string title)
        {
            ItemId = itemId;
            GroupId = groupId;
            Title = title;
        }

        public int ItemId { get; }

        public int GroupId { get; }

        public string Title { get; private set; }

        public bool IsEnabled { get; private set; } = true;

        public bool IsVisible { get; private set; } = true;

        public bool IsChecked { get; private set; }

        public View ActionView { get; private set; }

        public IMenuItem SetTitle(string title) { Title = title; return this; }

        public IMenuItem SetTitle(int title) { Title = Resources.Instance.GetString(title); return this; }

        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }

        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }

        public IMenuItem SetChecked(bool @checked) { IsChecked = @checked; return this; }

        /// <summary>
        /// The icon resource is ignored; nothing is drawn.
        /// </summary>
        public IMenuItem SetIcon(int iconRes) { return this; }

        public IMenuItem SetActionView(View view) { ActionView = view; return this; }
    }

    /// <summary>Fills menus from Resources/menu/NAME.xml (items, also inside groups: id, title, visible, enabled, checked, actionViewClass).</summary>
    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context _context;

        public MenuInflater(Context context)
        {
            _context = context;
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            // Descendants also reaches items of nested submenus, and these land in this same menu,
            // whereas Android puts them into a SubMenu of their parent item.
            foreach (var element in XDocument.Load(ResourceTable.File("menu", menuRes)).Root.Descendants().Where(e => e.Name.LocalName == "item"))
            {
                var attrs = new XmlAttributeSet(element);
                var group = element.Parent.Name.LocalName == "group" ? ResourceTable.ReferenceId(new XmlAttributeSet(element.Parent).GetAttributeValue(null, "id")) : 0;
                var item = menu.Add(group, ResourceTable.ReferenceId(attrs.GetAttributeValue(null, "id")), 0, ResourceTable.Resolve(attrs.GetAttributeValue(null, "title") ?? ""))
                    .SetVisible(attrs.GetAttributeValue(null, "visible") != "false")
                    .SetEnabled(attrs.GetAttributeValue(null, "enabled") != "false")
                    .SetChecked(attrs.GetAttributeValue(null, "checked") == "true");
                var actionViewClass = attrs.GetAttributeValue(null, "actionViewClass");
                if (actionViewClass != null)
                {
                    item.SetActionView(new LayoutInflater(_context).CreateView(actionViewClass, null, false));
                }
            }
        }
    }
}

namespace Android.Views.InputMethods
{
    /// <summary>Action key of the soft keyboard.</summary>
    public enum ImeAction
    {
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    [Flags]
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2
    }

    /// <summary>The soft keyboard: there is none here (input comes from the host).</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            return false;
        }

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            return false;
        }
    }
}
