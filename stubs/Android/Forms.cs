// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init installs a headless platform on the main
// Looper instead of Android's renderers. It runs Device's main-thread work and timers, hands alerts and
// action sheets to SystemUI, enables the pages that are shown and tells them when they appear and
// disappear, shows each ListView's rows as a screen of them scrolls, and turns carousels as asked
// from the main thread.
// Nothing is drawn: the stand-in phone (stubs/Phone) prints what the pages hold.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly object subscriber = new object();

        static bool subscribed;

        public static void Init(Context activity, Bundle bundle)
        {
            Device.SetIdiom(TargetIdiom.Phone);
            Device.PlatformServices = new HeadlessPlatformServices(Looper.MainLooper);
            Device.Info = new PhoneDeviceInfo();
            Ticker.SetDefault(new LooperTicker(Looper.MainLooper));
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            if (!subscribed)
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) =>
                    SystemUI.ShowDialog(new SystemUI.Dialog(args.Title, args.Message, new[] { args.Accept, args.Cancel },
                        button => args.SetResult(button == args.Accept))));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) =>
                    SystemUI.ShowDialog(new SystemUI.Dialog(args.Title, null,
                        args.Buttons.Concat(new[] { args.Destruction, args.Cancel }), args.SetResult)));
            }
            subscribed = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application application;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            // A page gets its renderer as soon as it is added, as Android's navigation does.
            application.DescendantAdded += (sender, e) =>
            {
                if (e.Element is Page page)
                    page.IsPlatformEnabled = true;
            };
            Looper.MainLooper.AddIdleHandler(() =>
            {
                HeadlessRenderer.Frame(application);
                return true;
            });
        }

        public override void OnBackPressed()
        {
            if (application?.MainPage != null && application.MainPage.SendBackButtonPressed())
                return;
            base.OnBackPressed();
        }
    }

    /// <summary>
    /// Does for the shown pages what Android's renderers do, each time the main Looper runs dry.
    /// </summary>
    public static class HeadlessRenderer
    {
        /// <summary>How many rows of a list fit on the phone's screen.</summary>
        public const int RowsOnScreen = 6;

        static readonly ConditionalWeakTable<ListView, Viewport> viewports = new ConditionalWeakTable<ListView, Viewport>();
        static readonly ConditionalWeakTable<ItemsView, object> carousels = new ConditionalWeakTable<ItemsView, object>();
        static List<Page> shown = new List<Page>();

        sealed class Viewport
        {
            public int First;
            public bool Upward;
            public List<object> Rows = new List<object>();
        }

        /// <summary>
        /// The pages on the screen, outermost first: the main page and, through navigation and tab
        /// pages, the current page of each.
        /// </summary>
        public static List<Page> ShownPages(Application application)
        {
            var pages = new List<Page>();
            for (var page = application?.MainPage; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                pages.Add(page);
            return pages;
        }

        /// <summary>
        /// The visible elements under root, depth first; the rows of lists are not among them.
        /// </summary>
        public static IEnumerable<Element> Walk(Element root)
        {
            if (root is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return root;
            if (root is ItemsView<Cell> || root is ItemsView)
                yield break;
            foreach (var child in root.LogicalChildren.ToList())
                foreach (var element in Walk(child))
                    yield return element;
        }

        internal static void Frame(Application application)
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var pages = ShownPages(application);
                if (pages.SequenceEqual(shown))
                    break;
                var gone = shown.Except(pages).Reverse().ToList();
                shown = pages;
                foreach (var page in gone)
                    page.SendDisappearing();
                foreach (var page in pages)
                {
                    page.IsPlatformEnabled = true;
                    page.SendAppearing();
                }
            }
            if (shown.Count == 0)
                return;
            foreach (var element in Walk(shown[shown.Count - 1]).ToList())
            {
                if (element is ListView list)
                    ShowRows(list);
                else if (element is CarouselView carousel && !carousels.TryGetValue(carousel, out _))
                {
                    carousels.Add(carousel, null);
                    carousel.ScrollToRequested += (sender, e) =>
                    {
                        // As on Android, a view is touched only from the main thread.
                        if (Thread.CurrentThread != Looper.MainLooper.Thread)
                            throw new InvalidOperationException("Only the original thread that created a view hierarchy can touch its views.");
                        Looper.MainLooper.Post(() => carousel.Position = e.Index);
                    };
                }
            }
        }

        /// <summary>
        /// Scrolls the list as a finger does, until the row at index is on the screen; the rows that
        /// come into view appear in the order they come.
        /// </summary>
        public static void ScrollTo(ListView list, int index)
        {
            var viewport = viewports.GetValue(list, _ => new Viewport());
            if (index < viewport.First)
            {
                viewport.First = index;
                viewport.Upward = true;
            }
            else if (index >= viewport.First + RowsOnScreen)
            {
                viewport.First = index - RowsOnScreen + 1;
                viewport.Upward = false;
            }
            ShowRows(list);
        }

        /// <summary>The index of the first row on the screen, kept inside the list if it has shrunk.</summary>
        public static int FirstRow(ListView list) =>
            Math.Max(0, Math.Min(viewports.GetValue(list, _ => new Viewport()).First, list.TemplatedItems.Count - RowsOnScreen));

        static void ShowRows(ListView list)
        {
            var viewport = viewports.GetValue(list, _ => new Viewport());
            var items = list.TemplatedItems;
            int count = items.Count;
            viewport.First = FirstRow(list);
            var cells = new List<Cell>();
            for (int i = viewport.First; i < Math.Min(count, viewport.First + RowsOnScreen); i++)
                cells.Add(items[i]);
            var rows = cells.Select(c => c.BindingContext).ToList();
            var controller = (IListViewController)list;
            foreach (var item in viewport.Rows.Where(r => !rows.Any(n => ReferenceEquals(n, r))).ToList())
                controller.SendCellDisappearing(new ViewCell { BindingContext = item });
            var coming = cells.Where(c => !viewport.Rows.Any(o => ReferenceEquals(o, c.BindingContext))).ToList();
            if (viewport.Upward)
                coming.Reverse();
            viewport.Rows = rows;
            foreach (var cell in coming)
                controller.SendCellAppearing(cell);
        }
    }

    sealed class HeadlessPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly Looper looper;

        public HeadlessPlatformServices(Looper looper)
        {
            this.looper = looper;
        }

        public bool IsInvokeRequired => Thread.CurrentThread != looper.Thread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => looper.Post(action);

        public Ticker CreateTicker() => new LooperTicker(looper);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        // Android's sizes in scaled pixels.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Caption: return 12;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync() : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("The stand-in phone has no isolated storage.");

        public void OpenUriAction(Uri uri) => SystemUI.OpenLink(uri.OriginalString);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => looper.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() => looper.Quit();

        // Only pages are enabled on this platform, so views are not measured; a page gets this size.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(360, 780));
    }

    sealed class LooperTicker : Ticker
    {
        readonly Looper looper;
        Timer timer;

        public LooperTicker(Looper looper)
        {
            this.looper = looper;
        }

        protected override void EnableTimer() =>
            timer = new Timer(_ => looper.Post(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    sealed class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 2340);

        public override Size ScaledScreenSize => new Size(360, 780);

        public override double ScalingFactor => 3;
    }

    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
