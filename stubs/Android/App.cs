// Stand-in for Mono.Android's Android.App: Application, Activity, Fragment, DialogFragment, FragmentManager and
// FragmentTransaction run the lifecycle in Android's order on the UI thread; dialogs keep what they show and let the
// host press their buttons; AlarmManager fires its PendingIntents at their time (timers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    #region Application and activity

    /// <summary>Declares the app's Application class.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }
    }

    /// <summary>Declares an activity; MainLauncher marks the one the launcher starts.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }
    }

    /// <summary>The app as a whole; the last one created is <see cref="Context"/>.</summary>
    public class Application : ContextWrapper
    {
        private static Application _current;

        public Application()
        {
            _current = this;
        }

        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : this()
        {
        }

        /// <summary>The application context (a plain Application until the host creates the app's own).</summary>
        public static Context Context
        {
            get { return _current ?? new Application(); }
        }

        public override Context ApplicationContext
        {
            get { return this; }
        }

        public virtual void OnCreate()
        {
        }
    }

    /// <summary>The window of an activity.</summary>
    public class Window : Java.Lang.Object
    {
        internal Window(View decorView)
        {
            DecorView = decorView;
        }

        public View DecorView { get; }
    }

    /// <summary>
    /// A screen. The host drives it with PerformCreate/PerformStart/PerformResume (as Android's ActivityThread);
    /// its fragments follow its state.
    /// </summary>
    public class Activity : ContextWrapper
    {
        #region Fields

        private readonly FrameLayout _decor;
        private bool _menuPending;

        #endregion

        #region Constructor

        public Activity()
        {
            _decor = new FrameLayout(this) { Id = 16908290 };
            Window = new Window(_decor);
            FragmentManager = new FragmentManager(this);
        }

        #endregion

        #region Properties

        /// <summary>Host hook: starts the activity of an explicit intent (else no activity handles it).</summary>
        public static Action<Intent> Launcher { get; set; }

        public Window Window { get; }

        public FragmentManager FragmentManager { get; }

        public Application Application
        {
            get { return (Application)Application.Context; }
        }

        public override Context ApplicationContext
        {
            get { return Application.Context; }
        }

        public Intent Intent { get; set; } = new Intent();

        public string Title { get; set; }

        public LayoutInflater LayoutInflater
        {
            get { return new LayoutInflater(this); }
        }

        public virtual MenuInflater MenuInflater
        {
            get { return new MenuInflater(this); }
        }

        public View CurrentFocus
        {
            get { return View.Focused; }
        }

        /// <summary>Host hook: the options menu as last built.</summary>
        public Menu OptionsMenu { get; } = new Menu();

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get; private set; }

        internal int State { get; private set; }

        #endregion

        #region Methods

        public void SetTitle(int titleId)
        {
            Title = GetString(titleId);
        }

        public virtual void SetContentView(int layoutResID)
        {
            _decor.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, _decor, true);
        }

        public virtual void SetContentView(View view)
        {
            _decor.RemoveAllViews();
            _decor.AddView(view);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return _decor.FindViewById<T>(id);
        }

        public View FindViewById(int id)
        {
            return _decor.FindViewById(id);
        }

        /// <summary>Runs the action at once on the UI thread, else posts it there.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                Looper.MainLooper.Post(action);
            }
        }

        public virtual void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            new Handler().Post(() =>
            {
                PerformPause();
                PerformStop();
                PerformDestroy();
            });
        }

        public void InvalidateOptionsMenu()
        {
            if (_menuPending)
            {
                return;
            }
            _menuPending = true;
            new Handler().Post(() =>
            {
                _menuPending = false;
                OptionsMenu.Clear();
                OnCreateOptionsMenu(OptionsMenu);
                FragmentManager.DispatchCreateOptionsMenu(OptionsMenu, MenuInflater);
                OnPrepareOptionsMenu(OptionsMenu);
            });
        }

        /// <summary>An item of the options menu was chosen: the activity first, then its fragments.</summary>
        public virtual bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            return OnOptionsItemSelected(item) || FragmentManager.DispatchOptionsItemSelected(item);
        }

        public virtual void OnBackPressed()
        {
            if (!FragmentManager.PopBackStackImmediate())
            {
                Finish();
            }
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnPrepareOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        /// <summary>Called by the host before it delivers the user's input (tap, typing, pick, menu, dialog, back).</summary>
        public virtual void OnUserInteraction()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            State = Fragment.Created;
            FragmentManager.DispatchState(Fragment.ActivityCreated);
            State = Fragment.ActivityCreated;
            OnPostCreate(savedInstanceState);
        }

        public void PerformStart()
        {
            OnStart();
            State = Fragment.Started;
            FragmentManager.DispatchState(State);
        }

        public void PerformResume()
        {
            OnResume();
            State = Fragment.Resumed;
            FragmentManager.DispatchState(State);
            InvalidateOptionsMenu();
        }

        public void PerformPause()
        {
            State = Fragment.Started;
            FragmentManager.DispatchState(State);
            OnPause();
        }

        public void PerformStop()
        {
            State = Fragment.ActivityCreated;
            FragmentManager.DispatchState(State);
            OnStop();
        }

        public void PerformDestroy()
        {
            State = Fragment.Initializing;
            FragmentManager.DispatchState(State);
            OnDestroy();
            IsDestroyed = true;
        }

        /// <summary>
        /// Only an explicit intent naming an Activity subclass reaches the host's Launcher here,
        /// and anything else throws ActivityNotFoundException. Android also resolves implicit
        /// intents by action, category and data against the activities the installed apps declare.
        /// </summary>
        internal static void Start(Context from, Intent intent)
        {
            if (intent.ComponentType != null && typeof(Activity).IsAssignableFrom(intent.ComponentType) && Launcher != null)
            {
                Launcher(intent);
                return;
            }
            throw new ActivityNotFoundException("No Activity found to handle " + intent);
        }

        #endregion
    }

    #endregion

    #region Fragments

    /// <summary>A part of an activity's screen with its own lifecycle.</summary>
    public class Fragment : Java.Lang.Object
    {
        internal const int Initializing = 0;
        internal const int Created = 1;
        internal const int ActivityCreated = 2;
        internal const int Started = 3;
        internal const int Resumed = 4;

        internal int State;

        public Activity Activity { get; private set; }

        public Context Context
        {
            get { return Activity; }
        }

        public FragmentManager FragmentManager { get; private set; }

        public Android.Content.Res.Resources Resources
        {
            get { return (Activity ?? Application.Context).Resources; }
        }

        public View View { get; internal set; }

        public string Tag { get; internal set; }

        public int Id { get; internal set; }

        public Bundle Arguments { get; set; }

        public bool HasOptionsMenu { get; private set; }

        public bool RetainInstance { get; set; }

        public bool IsAdded
        {
            get { return Activity != null && !IsRemoving; }
        }

        public bool IsRemoving { get; internal set; }

        public bool IsHidden { get; internal set; }

        public bool IsResumed
        {
            get { return State == Resumed; }
        }

        public bool IsVisible
        {
            get { return IsAdded && !IsHidden && View != null && View.IsShown; }
        }

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public string GetString(int resId, params Java.Lang.Object[] formatArgs)
        {
            return Resources.GetString(resId, formatArgs);
        }

        public void SetHasOptionsMenu(bool hasMenu)
        {
            if (HasOptionsMenu != hasMenu)
            {
                HasOptionsMenu = hasMenu;
                if (IsAdded && !IsHidden)
                {
                    Activity.InvalidateOptionsMenu();
                }
            }
        }

        public void StartActivity(Intent intent)
        {
            Activity.StartActivity(intent);
        }

        internal void Attach(Activity activity, FragmentManager manager)
        {
            Activity = activity;
            FragmentManager = manager;
        }

        internal void Detach()
        {
            Activity = null;
            FragmentManager = null;
        }

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnAttach(Activity activity)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnHiddenChanged(bool hidden)
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual void OnPrepareOptionsMenu(IMenu menu)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }
    }

    /// <summary>A fragment shown as a dialog (from OnCreateDialog, with OnCreateView's view as content if any).</summary>
    public class DialogFragment : Fragment
    {
        private bool _dismissed;
        private bool _tearingDown;

        public Dialog Dialog { get; private set; }

        public bool Cancelable { get; set; } = true;

        public bool ShowsDialog { get; set; } = true;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new Dialog(Activity);
        }

        internal void CreateDialog()
        {
            _dismissed = false;
            _tearingDown = false;
            Dialog = OnCreateDialog(null);
            Dialog.Owner = this;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            if (Dialog != null)
            {
                if (View != null)
                {
                    Dialog.SetContentView(View);
                }
                Dialog.SetCancelable(Cancelable);
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            Dialog?.Show();
        }

        public override void OnStop()
        {
            base.OnStop();
            Dialog?.Hide();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            if (Dialog != null)
            {
                _tearingDown = true;
                Dialog.Dismiss();
                Dialog = null;
            }
        }

        public void Show(FragmentManager manager, string tag)
        {
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public int Show(FragmentTransaction transaction, string tag)
        {
            transaction.Add(this, tag);
            return transaction.Commit();
        }

        public void Dismiss()
        {
            if (_dismissed)
            {
                return;
            }
            _dismissed = true;
            Dialog?.Dismiss();
            FragmentManager?.BeginTransaction().Remove(this).CommitAllowingStateLoss();
        }

        /// <summary>
        /// Same as Dismiss in this stub. Android differs between the two only when the activity's
        /// state has already been saved, and this stub tracks no saved state.
        /// </summary>
        public void DismissAllowingStateLoss()
        {
            Dismiss();
        }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!_tearingDown)
            {
                Dismiss();
            }
        }

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }
    }

    /// <summary>The fragments of an activity, their transactions and back stack.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        #region Fields

        private readonly Activity _activity;
        private readonly List<Fragment> _added = new List<Fragment>();
        private readonly List<FragmentTransaction> _backStack = new List<FragmentTransaction>();
        private readonly List<FragmentTransaction> _pending = new List<FragmentTransaction>();
        private int _state;

        #endregion

        internal FragmentManager(Activity activity)
        {
            _activity = activity;
        }

        #region Properties

        public int BackStackEntryCount
        {
            get { return _backStack.Count; }
        }

        /// <summary>The added fragments in order.</summary>
        public IList<Fragment> Fragments
        {
            get { return _added.ToList(); }
        }

        #endregion

        #region Methods

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        public Fragment FindFragmentByTag(string tag)
        {
            return _added.LastOrDefault(f => f.Tag == tag);
        }

        public Fragment FindFragmentById(int id)
        {
            return _added.LastOrDefault(f => f.Id == id);
        }

        public void PopBackStack()
        {
            new Handler().Post(() => PopBackStackImmediate());
        }

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            if (_backStack.Count == 0)
            {
                return false;
            }
            var transaction = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            foreach (var op in Enumerable.Reverse(transaction.Ops))
            {
                switch (op.Command)
                {
                    case FragmentTransaction.Cmd.Add:
                        RemoveFragment(op.Fragment, false);
                        break;
                    case FragmentTransaction.Cmd.Replace:
                        RemoveFragment(op.Fragment, false);
                        op.Removed.ForEach(f => AddFragment(f, op.ContainerId, f.Tag));
                        break;
                    case FragmentTransaction.Cmd.Remove:
                        AddFragment(op.Fragment, op.Fragment.Id, op.Fragment.Tag);
                        break;
                    default:
                        SetHidden(op.Fragment, op.Command == FragmentTransaction.Cmd.Show);
                        break;
                }
            }
            _activity.InvalidateOptionsMenu();
            return true;
        }

        public bool ExecutePendingTransactions()
        {
            var any = false;
            while (true)
            {
                FragmentTransaction transaction;
                lock (_pending)
                {
                    if (_pending.Count == 0)
                    {
                        return any;
                    }
                    transaction = _pending[0];
                    _pending.RemoveAt(0);
                }
                Run(transaction);
                any = true;
            }
        }

        internal void Enqueue(FragmentTransaction transaction)
        {
            lock (_pending)
            {
                _pending.Add(transaction);
            }
            new Handler().Post(() => ExecutePendingTransactions());
        }

        internal void DispatchState(int state)
        {
            _state = state;
            foreach (var fragment in _added.ToList())
            {
                MoveToState(fragment, state);
            }
        }

        internal void DispatchCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            foreach (var fragment in _added.Where(f => f.HasOptionsMenu && !f.IsHidden).ToList())
            {
                fragment.OnCreateOptionsMenu(menu, inflater);
                fragment.OnPrepareOptionsMenu(menu);
            }
        }

        internal bool DispatchOptionsItemSelected(IMenuItem item)
        {
            return _added.Where(f => f.HasOptionsMenu && !f.IsHidden).ToList().Any(f => f.OnOptionsItemSelected(item));
        }

        private void Run(FragmentTransaction transaction)
        {
            foreach (var op in transaction.Ops)
            {
                switch (op.Command)
                {
                    case FragmentTransaction.Cmd.Add:
                        AddFragment(op.Fragment, op.ContainerId, op.Tag);
                        break;
                    case FragmentTransaction.Cmd.Replace:
                        op.Removed = _added.Where(f => f.Id == op.ContainerId && f != op.Fragment).ToList();
                        op.Removed.ForEach(f => RemoveFragment(f, transaction.OnBackStack));
                        AddFragment(op.Fragment, op.ContainerId, op.Tag);
                        break;
                    case FragmentTransaction.Cmd.Remove:
                        RemoveFragment(op.Fragment, transaction.OnBackStack);
                        break;
                    default:
                        SetHidden(op.Fragment, op.Command == FragmentTransaction.Cmd.Hide);
                        break;
                }
            }
            if (transaction.OnBackStack)
            {
                _backStack.Add(transaction);
            }
            _activity.InvalidateOptionsMenu();
        }

        private void AddFragment(Fragment fragment, int containerId, string tag)
        {
            if (_added.Contains(fragment))
            {
                return;
            }
            fragment.Id = containerId;
            fragment.Tag = tag ?? fragment.Tag;
            fragment.IsRemoving = false;
            _added.Add(fragment);
            MoveToState(fragment, _state);
        }

        private void RemoveFragment(Fragment fragment, bool onBackStack)
        {
            if (!_added.Remove(fragment))
            {
                return;
            }
            fragment.IsRemoving = true;
            MoveToState(fragment, onBackStack ? Fragment.Created : Fragment.Initializing);
        }

        private void SetHidden(Fragment fragment, bool hidden)
        {
            fragment.IsHidden = hidden;
            if (fragment.View != null)
            {
                fragment.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            }
            fragment.OnHiddenChanged(hidden);
        }

        /// <summary>Moves the fragment up or down through the lifecycle to <paramref name="target"/>, in Android's order.</summary>
        private void MoveToState(Fragment f, int target)
        {
            if (f.State < target)
            {
                if (f.State < Fragment.Created)
                {
                    f.Attach(_activity, this);
                    // Both OnAttach overloads are called one after the other, so
                    // OnAttach(Activity) runs even if an override of OnAttach(Context) skips its
                    // base call. In Android the base OnAttach(Context) is what calls
                    // OnAttach(Activity).
                    f.OnAttach((Context)_activity);
                    f.OnAttach(_activity);
                    f.OnCreate(null);
                    f.State = Fragment.Created;
                }
                if (target > Fragment.Created && f.State < Fragment.ActivityCreated)
                {
                    var dialogFragment = f as DialogFragment;
                    ViewGroup container = null;
                    if (dialogFragment != null && dialogFragment.ShowsDialog)
                    {
                        dialogFragment.CreateDialog();
                    }
                    else if (f.Id != 0)
                    {
                        container = _activity.FindViewById<ViewGroup>(f.Id)
                            ?? throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + f.Id.ToString("x") + " for fragment " + f.GetType().Name);
                    }
                    var view = f.OnCreateView(_activity.LayoutInflater, container, null);
                    f.View = view;
                    if (view != null)
                    {
                        (view.Parent as ViewGroup)?.RemoveView(view);
                        container?.AddView(view);
                        if (f.IsHidden)
                        {
                            view.Visibility = ViewStates.Gone;
                        }
                        f.OnViewCreated(view, null);
                    }
                    f.OnActivityCreated(null);
                    f.State = Fragment.ActivityCreated;
                }
                if (target > Fragment.ActivityCreated && f.State < Fragment.Started)
                {
                    f.OnStart();
                    f.State = Fragment.Started;
                }
                if (target > Fragment.Started && f.State < Fragment.Resumed)
                {
                    f.OnResume();
                    f.State = Fragment.Resumed;
                }
            }
            else
            {
                if (f.State >= Fragment.Resumed && target < Fragment.Resumed)
                {
                    f.OnPause();
                    f.State = Fragment.Started;
                }
                if (f.State >= Fragment.Started && target < Fragment.Started)
                {
                    f.OnStop();
                    f.State = Fragment.ActivityCreated;
                }
                if (f.State >= Fragment.ActivityCreated && target < Fragment.ActivityCreated)
                {
                    f.OnDestroyView();
                    if (f.View != null)
                    {
                        (f.View.Parent as ViewGroup)?.RemoveView(f.View);
                    }
                    f.View = null;
                    f.State = Fragment.Created;
                }
                if (f.State >= Fragment.Created && target < Fragment.Created)
                {
                    f.OnDestroy();
                    f.OnDetach();
                    f.State = Fragment.Initializing;
                    f.Detach();
                }
            }
        }

        #endregion
    }

    /// <summary>Adds, replaces, removes, hides and shows fragments; Commit runs it on the UI thread after the current work.</summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager _manager;

        internal FragmentTransaction(FragmentManager manager)
        {
            _manager = manager;
        }

        internal enum Cmd
        {
            Add,
            Replace,
            Remove,
            Hide,
            Show
        }

        internal class Op
        {
            public Cmd Command;
            public Fragment Fragment;
            public int ContainerId;
            public string Tag;
            public List<Fragment> Removed = new List<Fragment>();
        }

        internal List<Op> Ops { get; } = new List<Op>();

        internal bool OnBackStack { get; private set; }

        public FragmentTransaction Add(Fragment fragment, string tag)
        {
            return Do(Cmd.Add, fragment, 0, tag);
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            return Do(Cmd.Add, fragment, containerViewId, null);
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            return Do(Cmd.Add, fragment, containerViewId, tag);
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            return Do(Cmd.Replace, fragment, containerViewId, null);
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            return Do(Cmd.Replace, fragment, containerViewId, tag);
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            return Do(Cmd.Remove, fragment, 0, null);
        }

        public FragmentTransaction Hide(Fragment fragment)
        {
            return Do(Cmd.Hide, fragment, 0, null);
        }

        public FragmentTransaction Show(Fragment fragment)
        {
            return Do(Cmd.Show, fragment, 0, null);
        }

        /// <summary>
        /// The name is ignored in this stub. Android keeps it with the back stack entry so that a
        /// pop by name can find it, and this stub only pops the top entry.
        /// </summary>
        public FragmentTransaction AddToBackStack(string name)
        {
            OnBackStack = true;
            return this;
        }

        /// <summary>
        /// Returns the back stack count as it stands before the queued transaction runs, whether or
        /// not AddToBackStack was called. Android returns the new back stack entry's identifier, or
        /// a negative number when the transaction is not added to the back stack.
        /// </summary>
        public int Commit()
        {
            _manager.Enqueue(this);
            return _manager.BackStackEntryCount;
        }

        /// <summary>
        /// Same as Commit here. Android skips only the exception that Commit throws after the
        /// activity's state is saved, and this stub never throws it.
        /// </summary>
        public int CommitAllowingStateLoss()
        {
            return Commit();
        }

        private FragmentTransaction Do(Cmd command, Fragment fragment, int containerId, string tag)
        {
            Ops.Add(new Op { Command = command, Fragment = fragment, ContainerId = containerId, Tag = tag });
            return this;
        }
    }

    #endregion

    #region Dialogs

    /// <summary>Which button of a dialog.</summary>
    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }

    /// <summary>A window over the activity; keeps title and content; the host sees the showing ones.</summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private static readonly List<Dialog> _showing = new List<Dialog>();
        private bool _shown;

        public Dialog(Context context)
        {
            Context = context;
        }

        /// <summary>Host hook: the dialogs showing now, the top one last.</summary>
        public static IReadOnlyList<Dialog> Showing
        {
            get { return _showing.ToList(); }
        }

        public Context Context { get; }

        public string Title { get; private set; }

        public View ContentView { get; private set; }

        public bool IsShowing { get; private set; }

        public bool Cancelable { get; private set; } = true;

        internal DialogFragment Owner { get; set; }

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetTitle(int titleId)
        {
            Title = Context.GetString(titleId);
        }

        public void SetContentView(View view)
        {
            ContentView = view;
        }

        public void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        /// <summary>
        /// Empty body, so the flag is ignored. Android stores it and cancels the dialog when the
        /// user touches outside its window.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public T FindViewById<T>(int id) where T : View
        {
            return ContentView?.FindViewById<T>(id);
        }

        public virtual void Show()
        {
            if (!IsShowing)
            {
                IsShowing = true;
                _shown = true;
                _showing.Add(this);
            }
        }

        public void Hide()
        {
            IsShowing = false;
            _showing.Remove(this);
        }

        /// <summary>Closes the dialog; from another thread it posts this to the UI thread, as Android does.</summary>
        public void Dismiss()
        {
            if (!Looper.MainLooper.IsCurrentThread)
            {
                new Handler(Looper.MainLooper).Post(Dismiss);
                return;
            }
            if (!_shown)
            {
                return;
            }
            _shown = false;
            Hide();
            DismissEvent?.Invoke(this, EventArgs.Empty);
            Owner?.OnDismiss(this);
        }

        public void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Owner?.OnCancel(this);
            Dismiss();
        }
    }

    /// <summary>A dialog with title, message or view, up to three buttons or a list of items.</summary>
    public class AlertDialog : Dialog
    {
        private readonly Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> _buttons = new Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();
        private EventHandler<DialogClickEventArgs> _itemHandler;

        public AlertDialog(Context context) : base(context)
        {
        }

        public string Message { get; private set; }

        /// <summary>The list items, if any.</summary>
        public string[] Items { get; private set; }

        /// <summary>The checked item of a single-choice list (-1: none, or not a single-choice list).</summary>
        public int CheckedItem { get; private set; } = -1;

        public bool IsSingleChoice { get; private set; }

        /// <summary>The button texts by <see cref="DialogButtonType"/> value.</summary>
        public IReadOnlyDictionary<int, string> ButtonTexts
        {
            get { return _buttons.ToDictionary(b => b.Key, b => b.Value.Key); }
        }

        public void SetMessage(string message)
        {
            Message = message;
        }

        public void SetView(View view)
        {
            SetContentView(view);
        }

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
            SetButton((int)DialogButtonType.Positive, text, handler);
        }

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            _buttons[whichButton] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
        }

        internal void SetItems(string[] items, int checkedItem, bool singleChoice, EventHandler<DialogClickEventArgs> handler)
        {
            Items = items;
            CheckedItem = checkedItem;
            IsSingleChoice = singleChoice;
            _itemHandler = handler;
        }

        /// <summary>Host hook: presses button <paramref name="which"/> (a <see cref="DialogButtonType"/> value, the dialog is then dismissed) or item <paramref name="which"/> &gt;= 0.</summary>
        public bool Press(int which)
        {
            if (which >= 0)
            {
                if (Items == null || which >= Items.Length)
                {
                    return false;
                }
                if (IsSingleChoice)
                {
                    CheckedItem = which;
                }
                _itemHandler?.Invoke(this, new DialogClickEventArgs(which));
                if (!IsSingleChoice)
                {
                    Dismiss();
                }
                return true;
            }
            if (!_buttons.TryGetValue(which, out var button))
            {
                return false;
            }
            button.Value?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
            return true;
        }

        /// <summary>Builds an alert dialog.</summary>
        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private readonly List<Action<AlertDialog>> _steps = new List<Action<AlertDialog>>();

            public Builder(Context context)
            {
                _context = context;
            }

            public Builder SetTitle(string title) { return Step(d => d.SetTitle(title)); }

            public Builder SetTitle(int titleId) { return SetTitle(_context.GetString(titleId)); }

            public Builder SetMessage(string message) { return Step(d => d.SetMessage(message)); }

            public Builder SetMessage(int messageId) { return SetMessage(_context.GetString(messageId)); }

            public Builder SetView(View view) { return Step(d => d.SetView(view)); }

            /// <summary>
            /// The icon is dropped and the built dialog has no icon. Android's builder sets it as
            /// the dialog's title icon.
            /// </summary>
            public Builder SetIcon(int iconId) { return this; }

            public Builder SetCancelable(bool cancelable) { return Step(d => d.SetCancelable(cancelable)); }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { return Step(d => d.SetButton((int)DialogButtonType.Positive, text, handler)); }

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) { return SetPositiveButton(_context.GetString(textId), handler); }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { return Step(d => d.SetButton((int)DialogButtonType.Negative, text, handler)); }

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) { return SetNegativeButton(_context.GetString(textId), handler); }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { return Step(d => d.SetButton((int)DialogButtonType.Neutral, text, handler)); }

            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) { return SetNeutralButton(_context.GetString(textId), handler); }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { return Step(d => d.SetItems(items, -1, false, handler)); }

            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler) { return Step(d => d.SetItems(items, checkedItem, true, handler)); }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_context);
                _steps.ForEach(s => s(dialog));
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }

            private Builder Step(Action<AlertDialog> step)
            {
                _steps.Add(step);
                return this;
            }
        }
    }

    /// <summary>A dialog with a message while work goes on.</summary>
    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        public bool Indeterminate { get; set; }
    }

    #endregion

    #region Alarms

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
        CancelCurrent = 0x10000000,
        NoCreate = 0x20000000,
        OneShot = 0x40000000
    }

    /// <summary>An intent to be sent later (to a receiver or an activity); equal when kind, request code and intent match.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private readonly Context _context;
        private readonly int _requestCode;
        private readonly Intent _intent;
        private readonly bool _activity;

        private PendingIntent(Context context, int requestCode, Intent intent, bool activity)
        {
            _context = context;
            _requestCode = requestCode;
            _intent = intent;
            _activity = activity;
        }

        /// <summary>
        /// The flags are ignored here: each call returns a new object and never null. In Android,
        /// NoCreate gives null when no matching PendingIntent exists, CancelCurrent cancels the old
        /// one, UpdateCurrent replaces its extras, and OneShot lets it be sent once only.
        /// </summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context, requestCode, intent, false);
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context, requestCode, intent, true);
        }

        public void Send()
        {
            if (_activity)
            {
                new Handler().Post(() => _context.StartActivity(_intent));
            }
            else
            {
                _context.SendBroadcast(_intent);
            }
        }

        /// <summary>The receiver class a broadcast goes to (null for an activity).</summary>
        internal Type Receiver
        {
            get { return _activity ? null : _intent.ComponentType; }
        }

        /// <summary>
        /// Matching looks only at kind, request code, action and component class. Android's intent
        /// match also compares data, MIME type, categories and package, so two intents that differ
        /// only in those count as one alarm here but not on a device.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is PendingIntent other && other._activity == _activity && other._requestCode == _requestCode
                && other._intent.Action == _intent.Action && other._intent.ComponentType == _intent.ComponentType;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(_activity, _requestCode, _intent.Action, _intent.ComponentType);
        }
    }

    /// <summary>Sends PendingIntents at their time (RTC: wall clock ms, elapsed: ms since boot), once or repeating.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        private readonly Dictionary<PendingIntent, Timer> _alarms = new Dictionary<PendingIntent, Timer>();
        private readonly Dictionary<PendingIntent, long> _intervals = new Dictionary<PendingIntent, long>();

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Schedule(type, triggerAtMillis, Timeout.Infinite, operation);
        }

        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            Schedule(type, triggerAtMillis, intervalMillis, operation);
        }

        public void Cancel(PendingIntent operation)
        {
            lock (_alarms)
            {
                if (_alarms.Remove(operation, out var timer))
                {
                    timer.Dispose();
                }
            }
        }

        /// <summary>
        /// For the host and tests: the clock reaches the time of the pending alarm that goes to the receiver class,
        /// so it fires now as it would then (a repeating one goes on at its interval). False if none is pending.
        /// </summary>
        public bool FireNow(Type receiver)
        {
            lock (_alarms)
            {
                var alarm = _alarms.FirstOrDefault(a => a.Key.Receiver == receiver);
                return alarm.Key != null && alarm.Value.Change(0, _intervals[alarm.Key]);
            }
        }

        private void Schedule(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            Cancel(operation);
            // Wakeup and non-wakeup types differ here only in which clock is read, and a
            // System.Threading.Timer then fires the alarm in this process on a pool thread. The
            // delay is clamped to what Timer accepts, so a time 60 days ahead fires after about
            // 49.7 days. Android keeps alarms in the system, where they are inexact and can wake
            // the device.
            var now = type == AlarmType.Rtc || type == AlarmType.RtcWakeup ? Java.Lang.JavaSystem.CurrentTimeMillis() : SystemClock.ElapsedRealtime();
            var delay = Math.Min(Math.Max(0, triggerAtMillis - now), 4294967294L);
            lock (_alarms)
            {
                _intervals[operation] = intervalMillis;
                _alarms[operation] = new Timer(_ =>
                {
                    if (intervalMillis == Timeout.Infinite)
                    {
                        lock (_alarms)
                        {
                            _alarms.Remove(operation);
                        }
                    }
                    operation.Send();
                }, null, delay, intervalMillis);
            }
        }
    }

    #endregion
}

namespace Android.Content
{
    /// <summary>No activity handles the intent.</summary>
    public class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }
}

namespace Android.Runtime
{
    /// <summary>Ownership of a Java handle (the (IntPtr, JniHandleOwnership) constructors of bound classes).</summary>
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1
    }
}
