// The stand-in phone. It gives the app its own data folder (the app's documents folder is its
// "Documents"), boots the main Looper, launches the app's launcher activity as Android's launcher
// would, and lets a person (or a test) use the app: each command acts on what the screen shows, and
// Screen() prints it: the page's texts, entries, buttons and lists with their rows, the tabs with
// their badges, an open popup, dialog, chooser or loading dialog, toasts, notifications and the
// links handed to other apps. Pictures are not drawn; an image button shows by its x:Name or its
// image's file name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.OS;
using Plugin.Badge.Abstractions;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;

namespace Phone
{
    public sealed class Phone : IDisposable
    {
        static readonly TimeSpan MainThreadTimeout = TimeSpan.FromSeconds(20);

        Looper looper;
        Activity activity;

        Phone(string dataFolder)
        {
            DataFolder = dataFolder;
        }

        public string DataFolder { get; }

        /// <summary>The app's documents folder.</summary>
        public string Documents => Path.Combine(DataFolder, "Documents");

        public bool IsRunning => looper.IsRunning;

        public Exception Crash => looper.Crash;

        /// <summary>
        /// Boots the phone with its data folder and launches the app. What a former launch in this
        /// process left on the system (dialogs, popups, notifications) is cleared first.
        /// </summary>
        public static Phone Launch(string dataFolder)
        {
            var phone = new Phone(dataFolder);
            Directory.CreateDirectory(phone.Documents);
            Environment.SetEnvironmentVariable("HOME", dataFolder);
            SystemUI.Reset();
            CrossConnectivity.Current.IsConnected = true;
            ((NotificationManager)new Context().GetSystemService(Context.NotificationService)).CancelAll();
            while (PopupNavigation.Instance.PopupStack.Count > 0)
                PopupNavigation.Instance.PopAsync();
            phone.looper = Looper.PrepareMainLooper();
            phone.activity = Activity.Launch(Assembly.Load("LanroLin.Droid"));
            return phone;
        }

        public void Dispose()
        {
            looper.Quit();
        }

        /// <summary>Carries out one command; returns what the phone says of it, or "".</summary>
        public string Do(string command)
        {
            var words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return "";
            var verb = words[0];
            var rest = string.Join(" ", words.Skip(1));
            if (!IsRunning)
                return "the app is not running";
            try
            {
                switch (verb)
                {
                    case "show":
                        return "";
                    case "network":
                        CrossConnectivity.Current.IsConnected = rest != "off";
                        return "";
                    case "answer":
                        return SystemUI.Answer(rest) ? "" : "no dialog has a button '" + rest + "'";
                    case "choose":
                        return SystemUI.Choose(rest == "cancel" ? null : rest) ? "" : "no chooser is open";
                }
                var blocked = OnMain(Blocker);
                if (blocked != null)
                    return blocked;
                switch (verb)
                {
                    case "tap":
                        return Tap(words);
                    case "type":
                        return words.Length < 2 ? Usage(verb) : OnMain(() => Type(words[1], string.Join(" ", words.Skip(2))));
                    case "check":
                        return OnMain(() => Find<CheckBox>(rest, c => c.IsChecked = !c.IsChecked));
                    case "pick":
                        return Numbered(words, (name, n) => Find<Picker>(name, p => p.SelectedIndex = n));
                    case "item":
                        return Numbered(words, Item);
                    case "menu":
                        return words.Length < 4 || !int.TryParse(words[2], out var row) ? Usage(verb)
                            : OnMain(() => Menu(words[1], row - 1, string.Join(" ", words.Skip(3))));
                    case "scroll":
                        return Numbered(words, (name, n) => Find<ListView>(name, l => HeadlessRenderer.ScrollTo(l, n)));
                    case "refresh":
                        return OnMain(() => Find<RefreshView>(rest, r => r.IsRefreshing = true, r => r.IsEnabled ? null : "it can't be pulled now"));
                    case "tab":
                        return int.TryParse(rest, out var tab) ? OnMain(() => Tab(tab - 1)) : Usage(verb);
                    case "back":
                        RunOnMain(activity.OnBackPressed);
                        return "";
                    default:
                        return "unknown command '" + verb + "'";
                }
            }
            catch (TimeoutException e)
            {
                return e.Message;
            }
        }

        static string Usage(string verb) => "usage: see the commands for '" + verb + "'";

        string Numbered(string[] words, Func<string, int, string> action)
        {
            if (words.Length != 3 || !int.TryParse(words[2], out var n))
                return Usage(words[0]);
            return OnMain(() => action(words[1], n - 1));
        }

        /// <summary>What keeps a touch from reaching the app: a dialog, the chooser, a loading dialog.</summary>
        string Blocker()
        {
            if (SystemUI.Dialogs.Count > 0)
                return "a dialog is open: answer it first";
            if (SystemUI.Chooser != null)
                return "the chooser is open: choose a file or cancel";
            if (UserDialogs.Instance.OpenLoadings().Count > 0)
                return "please wait: " + UserDialogs.Instance.OpenLoadings().Last();
            return null;
        }

        /// <summary>The page that takes touches: the top popup, else the shown page.</summary>
        Page Front => (Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? HeadlessRenderer.ShownPages(Application.Current).LastOrDefault();

        IEnumerable<Element> Touchable()
        {
            foreach (var element in HeadlessRenderer.Walk(Front))
            {
                yield return element;
                if (element is ListView list)
                    foreach (var cell in RowsOnScreen(list).Select(r => r.cell).OfType<ViewCell>())
                        foreach (var inner in HeadlessRenderer.Walk(cell.View))
                            yield return inner;
            }
        }

        static bool Named(Element element, string name)
        {
            if (element.StyleId == name)
                return true;
            switch (element)
            {
                case Button button: return button.Text == name;
                case Label label: return label.Text == name;
                case ImageButton image: return (image.Source as FileImageSource)?.File == name;
                default: return false;
            }
        }

        string Tap(string[] words)
        {
            int n = 1;
            var name = string.Join(" ", words.Skip(1));
            if (words.Length > 2 && int.TryParse(words.Last(), out var index))
            {
                n = index;
                name = string.Join(" ", words.Skip(1).Take(words.Length - 2));
            }
            Action action = null;
            var said = OnMain(() =>
            {
                var named = Touchable().Where(e => Named(e, name)).ToList();
                if (named.Count == 0)
                    return "no '" + name + "' on the screen";
                var element = named.Where(Reacts).Skip(n - 1).FirstOrDefault();
                if (element == null)
                    return "nothing happens when '" + name + "' is tapped";
                if (!((VisualElement)element).IsEnabled)
                    return "'" + name + "' is disabled";
                if (element is IButtonController button)
                    action = button.SendClicked;
                else
                    action = () => ((View)element).GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(g => g.SendTapped((View)element));
                return "";
            });
            if (action != null)
                RunOnMain(action);
            return said;
        }

        static bool Reacts(Element element) =>
            element is IButtonController || element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        string Find<T>(string name, Action<T> action, Func<T, string> refuse = null) where T : Element
        {
            var element = Touchable().OfType<T>().FirstOrDefault(e => e.StyleId == name);
            if (element == null)
                return "no " + typeof(T).Name + " '" + name + "' on the screen";
            var refused = refuse?.Invoke(element);
            if (refused != null)
                return refused;
            action(element);
            return "";
        }

        string Type(string name, string text)
        {
            return Find<InputView>(name, input => input.Text = text, input => input.IsEnabled ? null : "'" + name + "' is disabled");
        }

        string Item(string name, int index)
        {
            var element = Touchable().FirstOrDefault(e => e.StyleId == name && (e is ListView || e is SelectableItemsView));
            switch (element)
            {
                case ListView list:
                    var row = RowsOnScreen(list).FirstOrDefault(r => r.index == index);
                    if (row.cell == null)
                        return "row " + (index + 1) + " is not on the screen";
                    ((IListViewController)list).NotifyRowTapped(index, row.cell);
                    return "";
                case SelectableItemsView items:
                    var all = Items(items);
                    if (index < 0 || index >= all.Count)
                        return name + " has no row " + (index + 1);
                    if (items.SelectionMode == SelectionMode.None)
                        return "nothing happens";
                    items.SelectedItem = all[index];
                    return "";
                default:
                    return "no list '" + name + "' on the screen";
            }
        }

        string Menu(string name, int index, string text)
        {
            var list = Touchable().OfType<ListView>().FirstOrDefault(e => e.StyleId == name);
            if (list == null)
                return "no list '" + name + "' on the screen";
            var row = RowsOnScreen(list).FirstOrDefault(r => r.index == index);
            var item = row.cell?.ContextActions.FirstOrDefault(m => m.Text == text);
            if (item == null)
                return "row " + (index + 1) + " has no action '" + text + "'";
            ((IMenuItemController)item).Activate();
            return "";
        }

        string Tab(int index)
        {
            var tabs = HeadlessRenderer.ShownPages(Application.Current).OfType<TabbedPage>().LastOrDefault();
            if (tabs == null || index < 0 || index >= tabs.Children.Count)
                return "no tab " + (index + 1);
            tabs.CurrentPage = tabs.Children[index];
            return "";
        }

        static List<(int index, Cell cell)> RowsOnScreen(ListView list)
        {
            var items = list.TemplatedItems;
            int first = HeadlessRenderer.FirstRow(list);
            var rows = new List<(int, Cell)>();
            for (int i = first; i < Math.Min(items.Count, first + HeadlessRenderer.RowsOnScreen); i++)
                rows.Add((i, items[i]));
            return rows;
        }

        static List<object> Items(ItemsView view) => view.ItemsSource?.Cast<object>().ToList() ?? new List<object>();

        /// <summary>Runs an action of the app on the main thread and waits for it.</summary>
        void RunOnMain(Action action)
        {
            using (var done = new ManualResetEventSlim())
            {
                if (!looper.Post(() =>
                {
                    try
                    {
                        action();
                    }
                    finally
                    {
                        done.Set();
                    }
                }))
                    return;
                if (!done.Wait(MainThreadTimeout) && looper.IsRunning)
                    throw new TimeoutException("the app does not answer");
            }
        }

        T OnMain<T>(Func<T> function)
        {
            T result = default;
            RunOnMain(() => result = function());
            return result;
        }

        /// <summary>Waits until the screen stops changing (at most 15 s) and returns it.</summary>
        public string Settle()
        {
            var screen = Screen(false);
            var deadline = DateTime.UtcNow.AddSeconds(15);
            var stableSince = DateTime.UtcNow;
            while (DateTime.UtcNow < deadline && DateTime.UtcNow - stableSince < TimeSpan.FromMilliseconds(700))
            {
                Thread.Sleep(100);
                var next = Screen(false);
                if (next != screen)
                {
                    screen = next;
                    stableSince = DateTime.UtcNow;
                }
            }
            return Screen();
        }

        /// <summary>
        /// Waits until the screen shows every one of texts, and returns it; throws with the last
        /// screen when seconds run out.
        /// </summary>
        public string WaitFor(params string[] texts) => WaitFor(s => texts.All(s.Contains), 30, string.Join(", ", texts));

        public string WaitFor(Func<string, bool> condition, double seconds, string what)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                var screen = Screen();
                if (condition(screen))
                    return screen;
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("The screen did not show " + what + " in " + seconds + " s:\n" + screen);
                Thread.Sleep(25);
            }
        }

        /// <summary>
        /// Draws the screen as text. Toasts count as seen when drawn; pass false to leave them for
        /// the next screen.
        /// </summary>
        public string Screen(bool seeToasts = true)
        {
            var lines = new List<string>();
            if (!looper.IsRunning)
                lines.Add(Crash != null ? "LanroLin has stopped: " + Crash.GetType().Name + ": " + Crash.Message : "(the app is closed)");
            else
            {
                try
                {
                    lines.AddRange(OnMain(DrawApp) ?? new List<string>());
                }
                catch (TimeoutException e)
                {
                    lines.Add("(" + e.Message + ")");
                }
            }
            foreach (var loading in UserDialogs.Instance.OpenLoadings())
                lines.Add("loading: " + loading);
            foreach (var dialog in SystemUI.Dialogs)
                lines.Add("alert: " + dialog.Title + " | " + dialog.Message + " | " + string.Join(" ", dialog.Buttons.Select(b => "[" + b + "]")));
            if (SystemUI.Chooser != null)
                lines.Add("chooser: " + SystemUI.Chooser.Title + " (" + SystemUI.Chooser.Type + ")");
            if (seeToasts)
                foreach (var toast in UserDialogs.Instance.TakeToasts())
                    lines.Add("toast: " + toast);
            var notifications = (NotificationManager)new Context().GetSystemService(Context.NotificationService);
            foreach (var notification in notifications.GetActiveNotifications())
                lines.Add("notification: " + notification.Title + ": " + notification.Text);
            foreach (var link in SystemUI.Links)
                lines.Add("opened: " + link);
            lines.Add("---");
            return string.Join("\n", lines) + "\n";
        }

        List<string> DrawApp()
        {
            var lines = new List<string>();
            var pages = HeadlessRenderer.ShownPages(Application.Current);
            if (pages.Count == 0)
                return lines;
            var page = pages.Last();
            lines.Add("== " + (string.IsNullOrEmpty(page.Title) ? "" : page.Title + " ") + "(" + page.GetType().Name + ") ==");
            Draw(page, lines, "");
            var tabs = pages.OfType<TabbedPage>().LastOrDefault();
            if (tabs != null)
                lines.Add("tabs: " + string.Join(" | ", tabs.Children.Select((tab, i) => Tab(tabs, tab, i))));
            foreach (var popup in PopupNavigation.Instance.PopupStack)
            {
                lines.Add("popup (" + popup.GetType().Name + "):");
                Draw(popup, lines, "  ");
            }
            return lines;
        }

        static string Tab(TabbedPage tabs, Page tab, int index)
        {
            var root = tab is NavigationPage navigation ? navigation.Navigation.NavigationStack[0] : tab;
            var badge = TabBadge.GetBadgeText(tab) ?? TabBadge.GetBadgeText(root);
            return (index + 1) + " " + (tab == tabs.CurrentPage ? "*" + tab.Title + "*" : tab.Title) + (string.IsNullOrEmpty(badge) ? "" : " (" + badge + ")");
        }

        static void Draw(Element root, List<string> lines, string indent)
        {
            foreach (var element in HeadlessRenderer.Walk(root))
            {
                var line = Describe(element);
                if (line != null)
                    lines.Add(indent + line);
                switch (element)
                {
                    case ListView list:
                        var rows = RowsOnScreen(list);
                        foreach (var (index, cell) in rows)
                            lines.Add(indent + "  " + (index + 1) + ". " + Texts(cell is ViewCell viewCell ? viewCell.View : null));
                        if (rows.Count < list.TemplatedItems.Count)
                            lines.Add(indent + "  (rows " + (rows[0].index + 1) + "-" + (rows.Last().index + 1) + " of " + list.TemplatedItems.Count + ")");
                        break;
                    case CarouselView carousel:
                        break;
                    case ItemsView items:
                        var all = Items(items);
                        for (int i = 0; i < all.Count; i++)
                            lines.Add(indent + "  " + (i + 1) + ". " + Texts(Realize(items, all[i])));
                        break;
                }
            }
        }

        static string Describe(Element element)
        {
            var name = element.StyleId;
            switch (element)
            {
                case Label label:
                    return string.IsNullOrEmpty(label.Text) ? null : label.Text;
                case Button button:
                    return "[" + button.Text + "]" + (button.IsEnabled ? "" : " (disabled)");
                case ImageButton image:
                    return "[" + string.Join(": ", new[] { name, (image.Source as FileImageSource)?.File }.Where(t => t != null)) + "]";
                case CheckBox check:
                    return (check.IsChecked ? "[x] " : "[ ] ") + name;
                case Picker picker:
                    return name + ": <" + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "") + ">";
                case SearchBar search:
                    return name + ": " + (string.IsNullOrEmpty(search.Text) ? "(" + search.Placeholder + ")" : "\"" + search.Text + "\"");
                case Entry entry:
                    return name + ": " + (string.IsNullOrEmpty(entry.Text) ? "(" + entry.Placeholder + ")"
                        : "\"" + (entry.IsPassword ? new string('*', entry.Text.Length) : entry.Text) + "\"");
                case RefreshView refresh:
                    return refresh.IsRefreshing ? name + " (refreshing)" : null;
                case ListView list:
                    return name + ":" + (list.TemplatedItems.Count == 0 ? " (empty)" : "");
                case CarouselView carousel:
                    var slides = Items(carousel);
                    if (slides.Count == 0)
                        return name + ": " + Texts(carousel.EmptyView as View);
                    var position = Math.Max(0, Math.Min(carousel.Position, slides.Count - 1));
                    return name + " <" + (position + 1) + "/" + slides.Count + ">: " + Texts(Realize(carousel, slides[position]));
                case ItemsView items:
                    return name + ":" + (Items(items).Count == 0 ? " (empty)" : "");
                default:
                    return null;
            }
        }

        static View Realize(ItemsView items, object item)
        {
            var template = items.ItemTemplate;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, items);
            if (template == null)
                return new Label { Text = item?.ToString() };
            var view = (View)template.CreateContent();
            view.BindingContext = item;
            return view;
        }

        static string Texts(View view)
        {
            if (view == null)
                return "";
            var texts = new List<string>();
            Draw(view, texts, "");
            return string.Join(" | ", texts);
        }
    }
}
