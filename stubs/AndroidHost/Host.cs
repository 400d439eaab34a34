// Stand-in for the Android system's part in running the app: it creates the Application and the launcher activity
// like Android does, runs the one UI thread (main looper), delivers the user's input and shows the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using log4net;

namespace AndroidHost
{
    /// <summary>
    /// Runs the app's launcher activity on a UI thread and answers the commands screen, tap ID, longtap ID, type ID TEXT,
    /// pick ID N, menu ID, dialog positive|negative|neutral|N, back, wait SECONDS and quit. A view without an id is
    /// named by the nearest parent with an id and the child positions (in a list: the item's), e.g. tableView/0/2.
    /// </summary>
    public class Host
    {
        #region Fields

        private readonly ILog _logger = LogManager.GetLogger("AndroidHost");
        private readonly Assembly _app;
        private readonly List<string> _toasts = new List<string>();
        private readonly List<Exception> _errors = new List<Exception>();
        private Activity _activity;
        private bool _finished;

        #endregion

        #region Constructor

        /// <summary>Host for the app assembly DorneLor.</summary>
        public Host() : this(Assembly.Load("DorneLor"))
        {
        }

        public Host(Assembly app)
        {
            _app = app;
        }

        #endregion

        #region Properties

        /// <summary>The activity on the screen.</summary>
        public Activity Activity
        {
            get { return _activity; }
        }

        /// <summary>True when the app has ended (quit, activity finished, process killed).</summary>
        public bool Finished
        {
            get { return _finished || _activity != null && _activity.IsDestroyed; }
            private set { _finished = value; }
        }

        #endregion

        #region Methods

        /// <summary>Starts the UI thread, the Application and the launcher activity; returns the first screen.</summary>
        public string Start()
        {
            // the device's language: a German tablet (ANDROID_LOCALE, else de-DE)
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture =
                new CultureInfo(System.Environment.GetEnvironmentVariable("ANDROID_LOCALE") ?? "de-DE");
            Toast.Shown += text => { lock (_toasts) { _toasts.Add(text); } };
            // Android ends the process when an exception is left uncaught on the main thread. Here
            // the UI thread keeps running, and the exception is collected instead. Screen reports
            // each collected exception once and then clears the list.
            Looper.UncaughtException += e => { lock (_errors) { _errors.Add(e); } };
            // Killing the own process only sets Finished here. The host, its UI thread and the
            // current activity stay as they are, whereas Android would end all of them.
            Android.OS.Process.KillHandler = pid => Finished = true;
            Activity.Launcher = intent => Launch(intent.ComponentType, intent);
            var started = new ManualResetEventSlim();
            new Thread(() =>
            {
                // On Android the main looper runs on the process's first thread. Here it runs on a
                // background thread of its own, so Start must wait on started before it posts
                // anything to MainLooper.
                Looper.PrepareMainLooper();
                started.Set();
                Looper.Loop();
            }) { IsBackground = true, Name = "main" }.Start();
            started.Wait();

            var types = _app.GetTypes();
            var launcher = types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("Keine Activity mit MainLauncher = true in " + _app.GetName().Name);
            var applicationType = types.FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
            OnUiThread(() =>
            {
                var application = applicationType == null ? new Application()
                    : applicationType.GetConstructor(new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }) is ConstructorInfo ctor
                        ? (Application)ctor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer })
                        : (Application)Activator.CreateInstance(applicationType);
                application.OnCreate();
                // The launch intent carries only the MAIN action. An intent from Android's
                // launcher also has the LAUNCHER category, which this one lacks.
                Launch(launcher, new Intent(application, launcher) { Action = "android.intent.action.MAIN" });
                return "";
            });
            Looper.MainLooper.WaitIdle();
            return Screen();
        }

        /// <summary>Carries out one command and returns its message (if any) followed by the screen.</summary>
        public string Execute(string command)
        {
            var parts = (command ?? "").Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string message;
            try
            {
                message = parts.Length == 0 ? "" : Run(parts[0].ToLowerInvariant(), parts.Skip(1).ToArray());
            }
            catch (Exception e)
            {
                message = "Fehler: " + (e is TargetInvocationException ? e.InnerException : e).Message;
            }
            Looper.MainLooper.WaitIdle();
            return (message.Length > 0 ? message + "\n" : "") + Screen();
        }

        /// <summary>The screen as text: title, navigation, fragments, menu, views with ids, dialogs, toasts.</summary>
        public string Screen()
        {
            var text = OnUiThread(() =>
            {
                var sb = new StringBuilder();
                if (_activity == null || _activity.IsDestroyed)
                {
                    sb.AppendLine("(keine Activity: App beendet)");
                }
                else
                {
                    var title = (_activity as AppCompatActivity)?.SupportActionBar?.Title ?? _activity.Title;
                    sb.AppendLine("== " + _activity.GetType().Name + ": " + title + " ==");
                    var drawer = All(_activity.Window.DecorView).OfType<DrawerLayout>().FirstOrDefault();
                    if (drawer != null)
                    {
                        sb.AppendLine("Navigation: " + (drawer.IsDrawerOpen(GravityCompatStart) ? "offen" : "geschlossen"));
                    }
                    var fragments = _activity.FragmentManager.Fragments.Where(f => !(f is DialogFragment)).Select(f => f.GetType().Name + (f.Tag != null ? " (" + f.Tag + ")" : ""));
                    sb.AppendLine("Fragmente: " + string.Join(", ", fragments));
                    var menu = _activity.OptionsMenu.Items.Where(i => i.IsVisible).Select(i => IdName(i.ItemId) + " \"" + i.Title + "\"" + (i.IsEnabled ? "" : " (deaktiviert)"));
                    sb.AppendLine("Menü: " + string.Join(", ", menu));
                    Print(sb, _activity.Window.DecorView);
                    foreach (var dialog in Dialog.Showing)
                    {
                        sb.AppendLine("-- Dialog " + (dialog is ProgressDialog ? "(Fortschritt) " : "") + (dialog.Title ?? "") + " --");
                        if (dialog is AlertDialog alert)
                        {
                            if (!string.IsNullOrEmpty(alert.Message))
                            {
                                sb.AppendLine("  " + alert.Message.Replace("\n", "\n  "));
                            }
                            for (var i = 0; alert.Items != null && i < alert.Items.Length; i++)
                            {
                                sb.AppendLine("  " + i + (alert.CheckedItem == i ? " (x) " : ": ") + alert.Items[i]);
                            }
                        }
                        if (dialog.ContentView != null)
                        {
                            Print(sb, dialog.ContentView);
                        }
                        if (dialog is AlertDialog buttons && buttons.ButtonTexts.Count > 0)
                        {
                            sb.AppendLine("  Knöpfe: " + string.Join(", ", buttons.ButtonTexts.OrderBy(b => -b.Key).Select(b => ButtonName(b.Key) + " \"" + b.Value + "\"")));
                        }
                    }
                }
                lock (_toasts)
                {
                    // On Android a toast disappears after its short or long duration. Here each
                    // toast is listed once in the next screen text, however much time has passed,
                    // and is then dropped.
                    _toasts.ForEach(t => sb.AppendLine("Toast: " + t));
                    _toasts.Clear();
                }
                return sb.ToString();
            });
            lock (_errors)
            {
                text += string.Concat(_errors.Select(e => "Fehler im UI-Thread: " + e.GetType().Name + ": " + e.Message + "\n"));
                _errors.Clear();
            }
            return text.TrimEnd('\n');
        }

        private string Run(string verb, string[] args)
        {
            if (verb != "screen" && verb != "wait" && verb != "quit" && _activity != null)
            {
                OnUiThread(() => { _activity.OnUserInteraction(); return ""; });
            }
            switch (verb)
            {
                case "screen":
                    return "";
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(args[0], CultureInfo.InvariantCulture)));
                    return "";
                case "quit":
                    Finished = true;
                    return "";
                case "tap":
                    return OnUiThread(() => Tap(args[0]));
                case "longtap":
                    return OnUiThread(() => Tap(args[0], true));
                case "type":
                    return OnUiThread(() => Type(args[0], args.Length > 1 ? args[1] : ""));
                case "pick":
                    return OnUiThread(() => Pick(args[0], int.Parse(args[1], CultureInfo.InvariantCulture)));
                case "menu":
                    return OnUiThread(() => Menu(args[0]));
                case "dialog":
                    return OnUiThread(() => PressDialog(args[0]));
                case "back":
                    return OnUiThread(Back);
                default:
                    return "Unbekannter Befehl: " + verb + " (screen, tap ID, longtap ID, type ID TEXT, pick ID N, menu ID, dialog positive|negative|neutral|N, back, wait SECONDS, quit)";
            }
        }

        private string Tap(string idName, bool longClick = false)
        {
            var view = Find(idName);
            if (view == null)
            {
                return "Keine View " + idName;
            }
            if (!view.Enabled)
            {
                return idName + " ist deaktiviert";
            }
            if (longClick)
            {
                view.PerformLongClick();
            }
            else
            {
                view.PerformClick();
            }
            return "";
        }

        private string Type(string idName, string text)
        {
            var view = Find(idName);
            if (view is NumberPicker picker)
            {
                picker.PickValue(int.Parse(text, CultureInfo.InvariantCulture));
                return "";
            }
            if (view is SearchView search)
            {
                view = All(search).OfType<TextView>().First();
            }
            if (!(view is TextView field))
            {
                return view == null ? "Keine View " + idName : idName + " nimmt keinen Text an";
            }
            if (!field.Enabled)
            {
                return idName + " ist deaktiviert";
            }
            field.TypeText(text);
            return "";
        }

        private string Pick(string idName, int position)
        {
            var view = Find(idName);
            if (view is NumberPicker picker)
            {
                picker.PickValue(position);
                return "";
            }
            if (view is AutoCompleteTextView autoComplete)
            {
                autoComplete.ListSelection = position;
                autoComplete.PerformCompletion();
                return "";
            }
            var list = view as AdapterView ?? (view == null ? null : All(view).OfType<AdapterView>().FirstOrDefault());
            if (list == null || list.RawAdapter == null)
            {
                return view == null ? "Keine View " + idName : idName + " hat keine Liste";
            }
            if (position < 0 || position >= list.Count)
            {
                return idName + " hat kein Element " + position + " (" + list.Count + " Elemente)";
            }
            if (list is Spinner spinner)
            {
                spinner.SetSelection(position);
            }
            else
            {
                list.PerformItemClick(list.GetItemView(position), position, list.RawAdapter.GetItemId(position));
            }
            return "";
        }

        private string Menu(string idName)
        {
            if (idName == "home")
            {
                var toolbar = (_activity as AppCompatActivity)?.SupportToolbar;
                if (toolbar == null || !toolbar.PerformNavigationClick())
                {
                    _activity.OnMenuItemSelected(0, new MenuItem(Android.Resource.Id.Home, 0, ""));
                }
                return "";
            }
            var id = Id(idName);
            var item = _activity.OptionsMenu.FindItem(id);
            if (item != null && item.IsVisible)
            {
                if (!item.IsEnabled)
                {
                    return "Menüpunkt " + idName + " ist deaktiviert";
                }
                _activity.OnMenuItemSelected(0, item);
                return "";
            }
            var itemView = Roots().SelectMany(All).OfType<ActionMenuItemView>().FirstOrDefault(v => v.Id == id && v.IsShown);
            if (itemView == null)
            {
                return "Kein Menüpunkt " + idName;
            }
            return itemView.PerformClick() ? "" : "Menüpunkt " + idName + " ist deaktiviert";
        }

        private string PressDialog(string which)
        {
            var dialog = Dialog.Showing.LastOrDefault() as AlertDialog;
            if (dialog == null)
            {
                return "Kein Dialog mit Knöpfen offen";
            }
            var button = which == "positive" ? (int)DialogButtonType.Positive
                : which == "negative" ? (int)DialogButtonType.Negative
                : which == "neutral" ? (int)DialogButtonType.Neutral
                : int.Parse(which, CultureInfo.InvariantCulture);
            return dialog.Press(button) ? "" : "Der Dialog hat kein " + which;
        }

        private string Back()
        {
            var dialog = Dialog.Showing.LastOrDefault();
            if (dialog != null)
            {
                if (!dialog.Cancelable)
                {
                    return "Der Dialog lässt sich nicht abbrechen";
                }
                dialog.Cancel();
                return "";
            }
            var drawer = All(_activity.Window.DecorView).OfType<DrawerLayout>().FirstOrDefault();
            if (drawer != null && drawer.IsDrawerOpen(GravityCompatStart))
            {
                drawer.CloseDrawers();
                return "";
            }
            _activity.OnBackPressed();
            return "";
        }

        /// <summary>Creates the activity and runs OnCreate, OnStart, OnResume (on the UI thread).</summary>
        private void Launch(Type type, Intent intent)
        {
            var previous = _activity;
            _activity = (Activity)Activator.CreateInstance(type);
            _activity.Intent = intent;
            // The saved instance state is always null, as on a first start. This host never
            // recreates an activity from saved state, for example after a rotation.
            _activity.PerformCreate(null);
            _activity.PerformStart();
            _activity.PerformResume();
            // Android pauses the previous activity before the new one is created and only stops it
            // after the new one has resumed. Here both pause and stop come after the new
            // activity's resume. An activity that is already finishing gets neither call here;
            // Android would pause, stop and destroy it.
            if (previous != null && !previous.IsFinishing)
            {
                previous.PerformPause();
                previous.PerformStop();
            }
            _logger.Info("Activity gestartet: " + type.FullName);
        }

        /// <summary>
        /// The shown view with this id name (dialogs first, then the activity, then menu action views); an address
        /// ID/N/M goes on from there to child N (item N of a list), then its child M.
        /// </summary>
        private View Find(string idName)
        {
            var parts = idName.Split('/');
            var id = Id(parts[0]);
            var views = Roots().SelectMany(All).Where(v => v.Id == id).ToList();
            var view = views.FirstOrDefault(v => v.IsShown) ?? views.FirstOrDefault()
                ?? _activity.OptionsMenu.Items.Where(i => i.ItemId == id).Select(i => i.ActionView).FirstOrDefault(v => v != null);
            foreach (var position in parts.Skip(1).Select(p => int.Parse(p, CultureInfo.InvariantCulture)))
            {
                view = view is AdapterView list ? (position < list.Count ? list.GetItemView(position) : null) : (view as ViewGroup)?.GetChildAt(position);
            }
            return view;
        }

        private IEnumerable<View> Roots()
        {
            return Dialog.Showing.Reverse().Select(d => d.ContentView).Where(v => v != null)
                .Concat(new[] { _activity.Window.DecorView })
                .Concat(_activity.OptionsMenu.Items.Select(i => i.ActionView).Where(v => v != null));
        }

        private static IEnumerable<View> All(View view)
        {
            yield return view;
            if (view is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    foreach (var child in All(group.GetChildAt(i)))
                    {
                        yield return child;
                    }
                }
            }
        }

        private int Id(string idName)
        {
            var id = _activity.Resources.GetIdentifier(idName, "id", null);
            return id != 0 ? id : throw new ArgumentException("Keine Resource.Id " + idName);
        }

        private string IdName(int id)
        {
            try
            {
                return _activity.Resources.GetResourceEntryName(id);
            }
            catch (Exception)
            {
                return "0x" + id.ToString("x");
            }
        }

        /// <summary>
        /// Prints the shown views that have an id (closed drawers are left out), lists with their items, and the
        /// tappable views without an id (in list items too) under their address (see Find).
        /// </summary>
        private void Print(StringBuilder sb, View view, string address = null, bool inItem = false)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                return;
            }
            var named = view.Id != 0 && view.Id != 16908290 && !inItem;
            address = named ? IdName(view.Id) : address;
            if (named || address != null && view.HasOnClickListeners)
            {
                sb.Append("  " + address + " [" + view.GetType().Name + "]");
                switch (view)
                {
                    case CompoundButton button:
                        sb.Append(button.Checked ? " [x] " : " [ ] ").Append(button.Text);
                        break;
                    case TextView textView:
                        sb.Append(" ").Append(textView.Text.Length > 0 || string.IsNullOrEmpty(textView.Hint) ? textView.Text : "(" + textView.Hint + ")");
                        break;
                    case Spinner spinner:
                        sb.Append(" ").Append(spinner.SelectedItemPosition >= 0 && spinner.SelectedItemPosition < spinner.Count ? Texts(spinner.GetItemView(spinner.SelectedItemPosition)) : "");
                        break;
                    case NumberPicker picker:
                        sb.Append(" ").Append(picker.Value);
                        break;
                }
                if (!view.Enabled)
                {
                    sb.Append(" (deaktiviert)");
                }
                if (view is TextView withError && !string.IsNullOrEmpty(withError.Error))
                {
                    sb.Append(" (Fehler: " + withError.Error + ")");
                }
                sb.AppendLine();
            }
            if (view is ListView list && list.RawAdapter != null)
            {
                var items = Enumerable.Range(0, list.Count).Select(list.GetItemView).ToList();
                for (var i = 0; i < items.Count; i++)
                {
                    sb.AppendLine("    " + i + (list.CheckedItemPosition == i ? " (x) " : ": ") + Texts(items[i]));
                }
                for (var i = 0; address != null && i < items.Count; i++)
                {
                    Print(sb, items[i], address + "/" + i, true);
                }
                return;
            }
            if (view is ViewGroup group && !(view is Spinner) && !(view is SearchView))
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    if (!(view is DrawerLayout drawer) || i == 0 || drawer.IsDrawerOpen(group.GetChildAt(i)))
                    {
                        Print(sb, group.GetChildAt(i), address == null ? null : address + "/" + i, inItem);
                    }
                }
            }
        }

        /// <summary>The texts of the shown text views in a tree, joined by " | ".</summary>
        private static string Texts(View view)
        {
            return view == null ? "" : string.Join(" | ", All(view).OfType<TextView>().Where(t => t.IsShown && t.Text.Length > 0).Select(t => t.Text));
        }

        private static string ButtonName(int which)
        {
            return which == (int)DialogButtonType.Positive ? "positive" : which == (int)DialogButtonType.Negative ? "negative" : "neutral";
        }

        private const int GravityCompatStart = Android.Support.V4.View.GravityCompat.Start;

        /// <summary>Runs the function on the UI thread and waits for its result (exceptions are passed on).</summary>
        private static T OnUiThread<T>(Func<T> function)
        {
            if (Looper.MainLooper.Thread == Thread.CurrentThread)
            {
                return function();
            }
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                new Handler(Looper.MainLooper).Post(() =>
                {
                    try
                    {
                        result = function();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
            {
                throw error;
            }
            return result;
        }

        #endregion
    }
}
