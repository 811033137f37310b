// Stands in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity and Platform: the screen.
// After each piece of main-looper work it works out which pages are on screen (main page, master
// and detail, a navigation page's current page, the top modal, popups) and sends Appearing and
// Disappearing as they come and go; on shown pages it makes the registered renderers and loads
// web views over HTTP. Alerts are written to the console and answered (cancel, unless a test says).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Platform _platform;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
        }

        // The app is shown once the activity has started, on the main looper.
        protected void LoadApplication(Application application)
        {
            Application.SetCurrentApplication(application);
            _platform = new Platform(this, application);
            var looper = Looper.MainLooper;
            looper.AfterWork.Add(_platform.Update);
            looper.Post(application.SendStart);
        }

        protected override void OnDestroy()
        {
            if (_platform != null)
                Looper.MainLooper?.AfterWork.Remove(_platform.Update);
        }
    }

    public class Platform
    {
        static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);
        static readonly HttpClient s_http = new HttpClient();
        static readonly object s_alertSubscriber = new object();
        static Platform s_current;

        readonly Activity _activity;
        readonly Application _application;
        readonly ConditionalWeakTable<WebView, Tuple<WebViewSource, string>> _loading = new ConditionalWeakTable<WebView, Tuple<WebViewSource, string>>();
        List<Page> _shown = new List<Page>();
        bool _updating;

        internal Platform(Activity activity, Application application)
        {
            _activity = activity;
            _application = application;
            s_current = this;
        }

        // The pages now on screen, root first, top last.
        public static IReadOnlyList<Page> ShownPages => s_current?._shown ?? new List<Page>();

        // Addresses handed to other apps (Device.OpenUri).
        public static List<Uri> OpenedUris { get; } = new List<Uri>();

        // Alerts shown, and the answer the user gives to one with an accept button (null: cancel).
        public static List<AlertArguments> Alerts { get; } = new List<AlertArguments>();

        public static Func<AlertArguments, bool> AlertAnswer { get; set; }

        public static IVisualElementRenderer GetRenderer(VisualElement element) =>
            (IVisualElementRenderer)element.GetValue(RendererProperty);

        internal static void SubscribeToAlerts()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(s_alertSubscriber, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(s_alertSubscriber, Page.AlertSignalName, (page, args) =>
            {
                bool answer = args.Accept != null && (AlertAnswer?.Invoke(args) ?? false);
                var buttons = args.Accept == null ? $"[{args.Cancel}]" : $"[{args.Accept}] [{args.Cancel}]";
                Console.WriteLine($"[alert] \"{args.Title}\" {args.Message} {buttons} -> {(answer ? args.Accept : args.Cancel)}");
                Alerts.Add(args);
                Looper.MainLooper.Post(() => args.SetResult(answer));
            });
        }

        internal void Update()
        {
            if (_updating)
                return;
            _updating = true;
            try
            {
                // Appearing handlers may navigate again; follow until the screen settles.
                for (int pass = 0; pass < 10; pass++)
                {
                    var now = VisiblePages();
                    var gone = _shown.Where(p => !now.Contains(p)).Reverse().ToList();
                    var come = now.Where(p => !_shown.Contains(p)).ToList();
                    if (gone.Count == 0 && come.Count == 0)
                        break;
                    _shown = now;
                    foreach (var page in gone)
                        page.SendDisappearing();
                    foreach (var page in come)
                    {
                        page.IsPlatformEnabled = true;
                        Console.WriteLine($"[screen] {page.GetType().FullName} \"{page.Title}\"");
                        page.SendAppearing();
                    }
                }
                foreach (var page in _shown)
                    Attach(page);
            }
            finally
            {
                _updating = false;
            }
        }

        List<Page> VisiblePages()
        {
            var pages = new List<Page>();
            var modals = _application.NavigationProxy.ModalStack;
            AddVisible(modals.Count > 0 ? modals[modals.Count - 1] : _application.MainPage, pages);
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                AddVisible(popup, pages);
            return pages;
        }

        static void AddVisible(Page page, List<Page> pages)
        {
            if (page == null)
                return;
            pages.Add(page);
#pragma warning disable CS0618 // MasterDetailPage is what the app uses
            if (page is MasterDetailPage masterDetail)
            {
                AddVisible(masterDetail.Master, pages);
                AddVisible(masterDetail.Detail, pages);
            }
#pragma warning restore CS0618
            else if (page is IPageContainer<Page> container)
                AddVisible(container.CurrentPage, pages);
        }

        // The page's own elements (not the pages inside it) get their renderers and loads.
        void Attach(Element element)
        {
            if (element is VisualElement visual && GetRenderer(visual) == null)
            {
                var type = Registrar.Registered.GetHandlerType(visual.GetType());
                if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type))
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, _activity);
                    visual.SetValue(RendererProperty, renderer);
                    renderer.SetElement(visual);
                }
            }
            if (element is WebView webView)
                Load(webView);
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                if (!(child is Page))
                    Attach(child);
        }

        // A browser: Navigating, the page fetched (redirects followed), Navigated where it ended.
        void Load(WebView webView)
        {
            // A browser given no address loads nothing.
            if (!(webView.Source is UrlWebViewSource source) || string.IsNullOrEmpty(source.Url)
                || (_loading.TryGetValue(webView, out var loaded) && loaded.Item1 == source && loaded.Item2 == source.Url))
                return;
            var url = source.Url;
            var load = Tuple.Create<WebViewSource, string>(source, url);
            _loading.AddOrUpdate(webView, load);
            var controller = (IWebViewController)webView;
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            controller.SendNavigating(navigating);
            if (navigating.Cancel)
                return;
            var looper = Looper.MainLooper;
            Task.Run(async () =>
            {
                string ended = url;
                var result = WebNavigationResult.Success;
                try
                {
                    using (var response = await s_http.GetAsync(url))
                    {
                        ended = response.RequestMessage.RequestUri.ToString();
                        await response.Content.ReadAsStringAsync();
                        if (!response.IsSuccessStatusCode)
                            result = WebNavigationResult.Failure;
                    }
                }
                catch (Exception)
                {
                    result = WebNavigationResult.Failure;
                }
                looper.Post(() =>
                {
                    // A source set meanwhile replaced this load.
                    if (_loading.TryGetValue(webView, out var current) && current == load)
                        controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = ended }, ended, result));
                });
            });
        }
    }
}
