// Stand-in for Mono.Android's Android.Widget and Android.Text: text fields, buttons, lists, spinners and layouts keep
// their state (text, checked, selection, adapter) and raise their events when the text or selection changes or input
// is delivered (PerformClick, TypeText, PerformItemClick, SetSelection ...). Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    #region Text views

    /// <summary>A text; setting it raises TextChanged and AfterTextChanged (as Android's text watchers).</summary>
    public class TextView : View
    {
        private string _text = "";
        private IInputFilter[] _filters = new IInputFilter[0];

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs != null)
            {
                _text = ResourceTable.Text(ResourceTable.Resolve(attrs.GetAttributeValue(null, "text") ?? ""));
                Hint = ResourceTable.Text(ResourceTable.Resolve(attrs.GetAttributeValue(null, "hint") ?? ""));
            }
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public virtual string Text
        {
            get { return _text; }
            set
            {
                value = value ?? "";
                foreach (var filter in _filters.OfType<InputFilterLengthFilter>())
                {
                    value = value.Length > filter.Max ? value.Substring(0, filter.Max) : value;
                }
                var before = _text.Length;
                _text = value;
                TextChanged?.Invoke(this, new TextChangedEventArgs(value, 0, before, value.Length));
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Editable(value)));
            }
        }

        public string Hint { get; set; }

        public string Error { get; set; }

        public InputTypes InputType { get; set; }

        public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }

        public IKeyListener KeyListener { get; set; }

        public GravityFlags Gravity { get; set; }

        public float TextSize { get; set; }

        public Typeface Typeface { get; set; }

        public PaintFlags PaintFlags { get; set; }

        public Color CurrentTextColor { get; private set; }

        public int Length()
        {
            return _text.Length;
        }

        /// <summary>Host hook: the user types <paramref name="text"/> into the field (it is cleared first), one key at a time.</summary>
        public void TypeText(string text)
        {
            RequestFocus();
            if (_text.Length > 0)
            {
                Text = "";
            }
            foreach (var c in text)
            {
                // Each typed character replaces the whole text, so TextChanged reports Start 0 and
                // BeforeCount equal to the old length. Typing "ab" into an empty field gives (0,
                // 0, 1) and then (0, 1, 2). On Android, a typed key reports its insertion point, a
                // BeforeCount of 0 and a count of 1.
                Text = _text + c;
            }
        }

        public void SetFilters(IInputFilter[] filters)
        {
            _filters = filters ?? new IInputFilter[0];
        }

        public void SetTextColor(Color color)
        {
            CurrentTextColor = color;
        }

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            // Bold always yields the default bold face, and any other style keeps tf as it is.
            // Android instead derives a face of the requested style from tf.
            Typeface = style == TypefaceStyle.Bold ? Typeface.DefaultBold : tf ?? Typeface.Default;
        }

        /// <summary>
        /// Does nothing in this stub, unlike Android, which applies the text size, color and
        /// typeface of the given style resource.
        /// </summary>
        public void SetTextAppearance(Context context, int resId)
        {
        }

        /// <summary>
        /// Both overloads do nothing in this stub, unlike Android, which restricts the field to a
        /// single line.
        /// </summary>
        public void SetSingleLine()
        {
        }

        public void SetSingleLine(bool singleLine)
        {
        }

        /// <summary>
        /// Sets no drawables in this stub, unlike Android, which places the given drawables around
        /// the text.
        /// </summary>
        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom)
        {
        }
    }

    /// <summary>An editable text field.</summary>
    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        public int SelectionStart { get; private set; }

        public void SetSelection(int index)
        {
            // No range check in this stub; Android throws IndexOutOfBoundsException when index
            // lies outside the text.
            SelectionStart = index;
        }
    }

    /// <summary>A text field with a drop-down of suggestions from its adapter.</summary>
    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context)
        {
        }

        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AutoCompleteTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        public IListAdapter Adapter { get; set; }

        /// <summary>
        /// Android turns a threshold of zero or less into 1. This setter stores any value, so a
        /// Threshold of 0 makes EnoughToFilter true on empty text (0 &gt;= 0).
        /// </summary>
        public int Threshold { get; set; } = 2;

        public bool IsPopupShowing { get; private set; }

        /// <summary>Position of the suggestion that <see cref="PerformCompletion"/> takes.</summary>
        public int ListSelection { get; set; } = -1;

        public virtual bool EnoughToFilter()
        {
            return Text.Length >= Threshold;
        }

        public void ShowDropDown()
        {
            IsPopupShowing = true;
        }

        public void DismissDropDown()
        {
            IsPopupShowing = false;
        }

        /// <summary>Takes the suggestion at <see cref="ListSelection"/>: replaces the text and raises ItemClick.</summary>
        public void PerformCompletion()
        {
            if (Adapter == null || ListSelection < 0 || ListSelection >= Adapter.Count)
            {
                return;
            }
            ReplaceText(new Java.Lang.String(Adapter.GetItem(ListSelection)?.ToString()));
            DismissDropDown();
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, null, ListSelection, Adapter.GetItemId(ListSelection)));
        }

        /// <summary>
        /// Empty in this stub, unlike Android, which runs the adapter's filter on the text.
        /// Suggestions are therefore never narrowed here.
        /// </summary>
        protected virtual void PerformFiltering(Java.Lang.ICharSequence text, int keyCode)
        {
        }

        protected void PerformFiltering(string text, int keyCode)
        {
            PerformFiltering(new Java.Lang.String(text), keyCode);
        }

        protected virtual void ReplaceText(Java.Lang.ICharSequence text)
        {
            Text = text.ToString();
        }
    }

    /// <summary>A button.</summary>
    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>A button with a checked state; a tap toggles it and raises CheckedChange.</summary>
    public abstract class CompoundButton : Button
    {
        private bool _checked;

        protected CompoundButton(Context context) : base(context)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _checked = attrs?.GetAttributeValue(null, "checked") == "true";
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked != value)
                {
                    _checked = value;
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                }
            }
        }

        public virtual void Toggle()
        {
            Checked = !Checked;
        }

        public override bool PerformClick()
        {
            if (!Enabled)
            {
                return false;
            }
            Toggle();
            base.PerformClick();
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    /// <summary>A check box.</summary>
    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>A radio button: a tap checks it; checking it unchecks the others of its RadioGroup.</summary>
    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }

        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override bool Checked
        {
            get { return base.Checked; }
            set
            {
                if (value && Parent is RadioGroup group)
                {
                    for (var i = 0; i < group.ChildCount; i++)
                    {
                        if (group.GetChildAt(i) is RadioButton other && other != this)
                        {
                            other.Checked = false;
                        }
                    }
                }
                base.Checked = value;
            }
        }

        public override void Toggle()
        {
            Checked = true;
        }
    }

    /// <summary>An image.</summary>
    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Drawable Drawable { get; private set; }

        public void SetImageResource(int resId)
        {
            Drawable = Resources.GetDrawable(resId);
        }

        public void SetImageDrawable(Drawable drawable)
        {
            Drawable = drawable;
        }
    }

    /// <summary>A button showing an image.</summary>
    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>A number chosen between MinValue and MaxValue.</summary>
    public class NumberPicker : LinearLayout
    {
        private int _value;

        public NumberPicker(Context context) : base(context)
        {
        }

        public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<ValueChangeEventArgs> ValueChanged;

        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        public bool WrapSelectorWheel { get; set; }

        public int Value
        {
            get { return _value; }
            // This setter always clamps; for example, 12 with a range of 0..9 gives 9. Android can
            // instead wrap such a value round when WrapSelectorWheel is on. In this stub, setting
            // MinValue or MaxValue also leaves the current value unchanged, unlike Android.
            set { _value = Math.Max(MinValue, Math.Min(MaxValue, value)); }
        }

        /// <summary>Host hook: the user turns the wheel to <paramref name="value"/>; raises ValueChanged.</summary>
        public void PickValue(int value)
        {
            var old = _value;
            Value = value;
            if (old != _value)
            {
                ValueChanged?.Invoke(this, new ValueChangeEventArgs(old, _value));
            }
        }

        public class ValueChangeEventArgs : EventArgs
        {
            public ValueChangeEventArgs(int oldVal, int newVal)
            {
                OldVal = oldVal;
                NewVal = newVal;
            }

            public int OldVal { get; }

            public int NewVal { get; }
        }
    }

    /// <summary>A date chooser.</summary>
    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context)
        {
        }

        public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Earliest and latest date the user may choose, in milliseconds since 1970 (UTC).</summary>
        public long MinDate { get; set; }

        public long MaxDate { get; set; }

        /// <summary>
        /// MinDate and MaxDate do not limit this date in this stub, unlike Android, which moves the
        /// shown date into that range.
        /// </summary>
        public System.DateTime DateTime { get; set; } = System.DateTime.Today;
    }

    #endregion

    #region Layouts

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    /// <summary>Children in a row or column.</summary>
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        public Orientation Orientation { get; set; }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public float Weight { get; set; }

            public GravityFlags Gravity { get; set; }
        }
    }

    /// <summary>Children placed relative to each other.</summary>
    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>Children stacked on each other.</summary>
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>A scrollable frame.</summary>
    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>Rows of a table.</summary>
    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context)
        {
        }

        public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>A row of a table.</summary>
    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context)
        {
        }

        public TableRow(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>Radio buttons of which one is checked.</summary>
    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context)
        {
        }

        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    #endregion

    #region Adapters and adapter views

    /// <summary>Items of an adapter view.</summary>
    public interface IAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
    }

    /// <summary>Base of the app's adapters.</summary>
    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        internal event Action DataSetChanged;

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            return GetView(position, convertView, parent);
        }

        public virtual void NotifyDataSetChanged()
        {
            DataSetChanged?.Invoke();
        }
    }

    /// <summary>An adapter over items of type T.</summary>
    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position)
        {
            return this[position] as Java.Lang.Object;
        }
    }

    /// <summary>Shows each item's text in a TextView.</summary>
    public class ArrayAdapter : BaseAdapter
    {
        private readonly Context _context;
        private readonly IList _objects;

        public ArrayAdapter(Context context, int resource, IList objects)
        {
            _context = context;
            _objects = objects;
        }

        public override int Count
        {
            get { return _objects.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            var item = _objects[position];
            return item as Java.Lang.Object ?? item?.ToString();
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Ignores the layout resource and convertView and makes a fresh TextView on every
            // call. Android inflates the resource passed to the constructor.
            return new TextView(_context) { Text = _objects[position]?.ToString() };
        }

        /// <summary>
        /// Does nothing in this stub; Android uses this layout for the drop-down rows.
        /// </summary>
        public void SetDropDownViewResource(int resource)
        {
        }
    }

    /// <summary>Shows each item's text in a TextView.</summary>
    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource, (IList)objects.ToList())
        {
        }
    }

    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2
    }

    /// <summary>A view whose children come from an adapter.</summary>
    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>The adapter, whatever its kind.</summary>
        public abstract IAdapter RawAdapter { get; }

        public int Count
        {
            get { return RawAdapter?.Count ?? 0; }
        }

        public int SelectedItemPosition { get; protected set; } = -1;

        public Java.Lang.Object SelectedItem
        {
            get { return SelectedItemPosition >= 0 && SelectedItemPosition < Count ? RawAdapter.GetItem(SelectedItemPosition) : null; }
        }

        public Java.Lang.Object GetItemAtPosition(int position)
        {
            return RawAdapter.GetItem(position);
        }

        /// <summary>The view of item <paramref name="position"/> as the adapter makes it.</summary>
        public View GetItemView(int position)
        {
            return RawAdapter.GetView(position, null, this);
        }

        public virtual void SetSelection(int position)
        {
            SelectedItemPosition = position;
        }

        /// <summary>A tap on item <paramref name="position"/>: raises ItemClick.</summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return ItemClick != null;
        }

        protected void OnItemSelected(int position)
        {
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetItemView(position), position, RawAdapter.GetItemId(position)));
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
            {
            }
        }
    }

    /// <summary>A scrolling list.</summary>
    public class ListView : AdapterView
    {
        private IListAdapter _adapter;

        public ListView(Context context) : base(context)
        {
        }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public IListAdapter Adapter
        {
            get { return _adapter; }
            set { _adapter = value; CheckedItemPosition = -1; }
        }

        public override IAdapter RawAdapter
        {
            get { return _adapter; }
        }

        public ChoiceMode ChoiceMode { get; set; }

        public int CheckedItemPosition { get; private set; } = -1;

        public bool SmoothScrollbarEnabled { get; set; }

        public bool ScrollingCacheEnabled { get; set; }

        public bool AnimationCacheEnabled { get; set; }

        public bool ItemsCanFocus { get; set; }

        public void SetItemChecked(int position, bool value)
        {
            // Ignores ChoiceMode, and passing false clears the checked position whatever position
            // is given. Android reports no checked position unless the mode is single, and
            // unchecking only affects that position.
            CheckedItemPosition = value ? position : -1;
        }

        public IParcelable OnSaveInstanceState()
        {
            // Always null in this stub; Android returns the list's saved state.
            return null;
        }

        public void OnRestoreInstanceState(IParcelable state)
        {
        }
    }

    /// <summary>A drop-down choice; a new selection raises ItemSelected (after the current UI work, as on Android's layout pass).</summary>
    public class Spinner : AdapterView
    {
        private ISpinnerAdapter _adapter;
        private int _notified = -1;

        public Spinner(Context context) : base(context)
        {
        }

        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ISpinnerAdapter Adapter
        {
            get { return _adapter; }
            set
            {
                _adapter = value;
                _notified = -1;
                SetSelection(value != null && value.Count > 0 ? 0 : -1);
            }
        }

        public override IAdapter RawAdapter
        {
            get { return _adapter; }
        }

        public override void SetSelection(int position)
        {
            base.SetSelection(position);
            Post(() =>
            {
                if (SelectedItemPosition != _notified && SelectedItemPosition >= 0 && SelectedItemPosition < Count)
                {
                    _notified = SelectedItemPosition;
                    OnItemSelected(_notified);
                }
            });
        }

        public void SetSelection(int position, bool animate)
        {
            SetSelection(position);
        }
    }

    #endregion

    #region Toast

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    /// <summary>A short message; the host is told of each one shown.</summary>
    public class Toast : Java.Lang.Object
    {
        private Toast(string text)
        {
            Text = text;
        }

        /// <summary>Host hook: raised with the text of each toast shown.</summary>
        public static event Action<string> Shown;

        public string Text { get; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public static Toast MakeText(Context context, int resId, ToastLength duration)
        {
            return new Toast(context.GetString(resId));
        }

        public void Show()
        {
            Shown?.Invoke(Text);
        }
    }

    #endregion
}

namespace Android.Text
{
    /// <summary>Kind of input of a text field.</summary>
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        ClassDatetime = 4,
        NumberFlagDecimal = 8192,
        TextVariationPassword = 128
    }

    /// <summary>Editable text.</summary>
    public interface IEditable : Java.Lang.ICharSequence
    {
    }

    internal class Editable : Java.Lang.Object, IEditable
    {
        private readonly string _text;

        public Editable(string text)
        {
            _text = text;
        }

        public IEnumerator GetEnumerator()
        {
            return _text.GetEnumerator();
        }

        public override string ToString()
        {
            return _text;
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; }

        public int Start { get; }

        public int BeforeCount { get; }

        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            Editable = editable;
        }

        public IEditable Editable { get; }
    }

    /// <summary>Restricts the input of a text field.</summary>
    public interface IInputFilter : Android.Runtime.IJavaObject
    {
    }

    /// <summary>At most <see cref="Max"/> characters.</summary>
    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max)
        {
            Max = max;
        }

        public int Max { get; }
    }
}

namespace Android.Text.Method
{
    /// <summary>Which keys a text field takes.</summary>
    public interface IKeyListener : Android.Runtime.IJavaObject
    {
    }

    /// <summary>Only the given digits.</summary>
    public class DigitsKeyListener : Java.Lang.Object, IKeyListener
    {
        private DigitsKeyListener(string accepted)
        {
            Accepted = accepted;
        }

        public string Accepted { get; }

        public static DigitsKeyListener GetInstance(string accepted)
        {
            return new DigitsKeyListener(accepted);
        }
    }
}
