// Stand-in for the phone's screen and its Xamarin.Forms renderer: starts the platform stand-in, pumps the main
// thread, draws the current page, popups and alerts as text lines, numbers what a user can act on, and passes
// console commands (tap, type, pick, toggle, quit) to the controls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ConsolePlatform
{
    public static class ConsoleScreen
    {
        static readonly object Gate = new object();
        static readonly List<string> Notes = new List<string>();
        static readonly List<AlertArguments> Alerts = new List<AlertArguments>();
        static readonly ConditionalWeakTable<WebView, StrongBox<string>> Scripts = new ConditionalWeakTable<WebView, StrongBox<string>>();
        static readonly FieldInfo ItemTappedField = typeof(ListView).GetField("ItemTapped", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly FieldInfo ItemSelectedField = typeof(ListView).GetField("ItemSelected", BindingFlags.Instance | BindingFlags.NonPublic);
        static List<Target> _targets;
        static Application _hooked;
        static List<Page> _shown = new List<Page>();
        static bool _initialized;
        static volatile bool _quit;

        /// <summary>How long nothing may be queued on the main thread before a command counts as settled.</summary>
        public static TimeSpan Quiet { get; set; } = TimeSpan.FromSeconds(1.5);

        /// <summary>Installs the platform stand-in; the calling thread becomes the main thread. Safe to call again.</summary>
        public static void Init()
        {
            MainThread.Claim();
            if (_initialized)
            {
                return;
            }
            _initialized = true;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneInfo();
            // The idiom is fixed to Phone and no flags are set, whereas on a device Xamarin.Forms
            // takes the idiom from the hardware.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(new string[0]);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            MessagingCenter.Subscribe<Page, AlertArguments>(Gate, Page.AlertSignalName, (page, args) =>
            {
                lock (Gate)
                {
                    Alerts.Add(args);
                }
            });
        }

        /// <summary>Runs the actions queued on the main thread; true if any ran.</summary>
        public static bool Pump()
        {
            MainThread.Claim();
            var ran = false;
            Attach();
            while (MainThread.RunOne(Fail))
            {
                ran = true;
                Attach();
            }
            return ran;
        }

        public static void Settle() => Settle(Quiet, TimeSpan.FromSeconds(30));

        /// <summary>Pumps until nothing has been queued for <paramref name="quiet"/>, or at most <paramref name="max"/>.</summary>
        public static void Settle(TimeSpan quiet, TimeSpan max)
        {
            var start = DateTime.UtcNow;
            MainThread.Touch();
            while (true)
            {
                Pump();
                var now = DateTime.UtcNow;
                var idle = now - MainThread.LastActivity;
                if (idle >= quiet || now - start >= max)
                {
                    return;
                }
                var left = max - (now - start);
                MainThread.Wait(quiet - idle < left ? quiet - idle : left);
            }
        }

        /// <summary>Pumps until the condition holds (true) or the timeout passes (false).</summary>
        public static bool PumpUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                Pump();
                if (condition())
                {
                    return true;
                }
                if (DateTime.UtcNow >= end)
                {
                    return false;
                }
                MainThread.Wait(TimeSpan.FromMilliseconds(50));
            }
        }

        /// <summary>Draws the screen; the numbers shown are the ones the next command refers to.</summary>
        public static string Render()
        {
            Attach();
            var drawing = new Drawing();
            drawing.DrawScreen();
            _targets = drawing.Targets;
            return string.Join("\n", drawing.Lines);
        }

        /// <summary>Number of the first actionable control whose line contains the fragment, 0 if none.</summary>
        public static int Find(string textFragment)
        {
            Render();
            return _targets.FindIndex(t => t.Line.Contains(textFragment)) + 1;
        }

        /// <summary>Runs one command line, settles, and returns what it printed (addresses opened, errors) and the new screen.</summary>
        public static string Execute(string line)
        {
            MainThread.Claim();
            if (_targets == null)
            {
                Render();
            }
            var error = Command((line ?? "").Trim());
            if (_quit)
            {
                return TakeNotes();
            }
            if (error == null)
            {
                Settle();
            }
            return TakeNotes() + (error == null ? "" : error + "\n") + Render();
        }

        /// <summary>The console loop: draws, then runs commands line by line until quit or the end of the input.</summary>
        public static void Run(TextReader input, TextWriter output)
        {
            Init();
            _quit = false;
            var echo = input != Console.In || Console.IsInputRedirected;
            Settle();
            output.WriteLine(TakeNotes() + Render());
            while (!_quit)
            {
                var line = input.ReadLine();
                if (line == null)
                {
                    return;
                }
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                if (echo)
                {
                    output.WriteLine("> " + line);
                }
                output.WriteLine(Execute(line));
                output.Flush();
            }
        }

        internal static void Note(string text)
        {
            lock (Gate)
            {
                Notes.Add(text);
            }
        }

        internal static void Quit() => _quit = true;

        static string TakeNotes()
        {
            lock (Gate)
            {
                var text = string.Concat(Notes.Select(n => n + "\n"));
                Notes.Clear();
                return text;
            }
        }

        static void Fail(Exception e)
        {
            Note("error: " + e.GetType().Name + ": " + e.Message);
            Console.Error.WriteLine(e);
        }

        static string Command(string line)
        {
            var parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            var verb = parts.Length > 0 ? parts[0].ToLowerInvariant() : "";
            if (verb == "quit")
            {
                _quit = true;
                return null;
            }
            if (verb != "tap" && verb != "type" && verb != "pick" && verb != "toggle")
            {
                return "error: unknown command (tap N, type N text, pick N index, toggle N, quit)";
            }
            if (parts.Length < 2 || !int.TryParse(parts[1], out var n) || n < 1 || n > _targets.Count)
            {
                return "error: no control with that number";
            }
            var target = _targets[n - 1];
            if (!target.Enabled)
            {
                return $"error: [{n}] is disabled";
            }
            Action action = null;
            if (verb == "tap")
            {
                action = target.Tap;
            }
            else if (verb == "type" && target.Element is Entry entry)
            {
                var text = parts.Length > 2 ? parts[2] : "";
                // The text is set in one step, with no focus change and without the Completed
                // event that a device's keyboard raises on return.
                action = () => entry.Text = text;
            }
            else if (verb == "pick" && target.Element is Picker picker)
            {
                if (parts.Length < 3 || !int.TryParse(parts[2], out var index) || index < 0 || index >= picker.Items.Count)
                {
                    return "error: no item with that index";
                }
                action = () => picker.SelectedIndex = index;
            }
            else if (verb == "toggle" && target.Element is Switch toggle)
            {
                action = () => toggle.IsToggled = !toggle.IsToggled;
            }
            if (action == null)
            {
                return $"error: can't {verb} [{n}]";
            }
            MainThread.Run(action, Fail);
            return null;
        }

        // Makes pages platform-enabled (so DisplayAlert reaches the screen) and hooks WebViews, as a renderer would.
        static void Attach()
        {
            var app = Application.Current;
            if (app == null)
            {
                return;
            }
            if (app != _hooked)
            {
                // A new application is a restart: the old one's pages and alerts are gone.
                _hooked = app;
                _shown = new List<Page>();
                lock (Gate)
                {
                    Alerts.Clear();
                }
                app.DescendantAdded += (s, e) => Adopt(e.Element);
                app.ModalPushed += (s, e) => AdoptTree(e.Modal);
            }
            if (app.MainPage != null)
            {
                AdoptTree(app.MainPage);
                foreach (var page in app.MainPage.Navigation.ModalStack)
                {
                    AdoptTree(page);
                }
            }
            foreach (var popup in PopupNavigation.Instance.PopupStack)
            {
                AdoptTree(popup);
            }
            Show(app);
        }

        // As the renderers do: pages that leave the screen disappear, pages that come on it appear.
        static void Show(Application app)
        {
            var shown = new List<Page>();
            if (app.MainPage != null)
            {
                var modal = app.MainPage.Navigation.ModalStack;
                OnScreen(modal.Count > 0 ? modal[modal.Count - 1] : app.MainPage, shown);
            }
            foreach (var popup in PopupNavigation.Instance.PopupStack)
            {
                OnScreen(popup, shown);
            }
            var gone = _shown.Where(p => !shown.Contains(p)).Reverse().ToList();
            var come = shown.Where(p => !_shown.Contains(p)).ToList();
            _shown = shown;
            foreach (var page in gone)
            {
                // Here Disappearing and Appearing come from comparing the pages shown before and
                // after each queued action, not from native view events as on a device.
                MainThread.Run(page.SendDisappearing, Fail);
            }
            foreach (var page in come)
            {
                MainThread.Run(page.SendAppearing, Fail);
            }
        }

        static void OnScreen(Page page, List<Page> shown)
        {
            if (page == null)
            {
                return;
            }
            shown.Add(page);
            switch (page)
            {
                case NavigationPage navigation:
                    OnScreen(navigation.CurrentPage, shown);
                    break;
                case FlyoutPage flyout:
                    OnScreen(flyout.Flyout, shown);
                    OnScreen(flyout.Detail, shown);
                    break;
                case TabbedPage tabbed:
                    OnScreen(tabbed.CurrentPage, shown);
                    break;
            }
        }

        // Logical children, and a ListView's header and footer, which are not among them.
        static void AdoptTree(Element element)
        {
            Adopt(element);
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                AdoptTree(child);
            }
            if (element is IListViewController list)
            {
                if (list.HeaderElement != null)
                {
                    AdoptTree(list.HeaderElement);
                }
                if (list.FooterElement != null)
                {
                    AdoptTree(list.FooterElement);
                }
            }
        }

        static void Adopt(Element element)
        {
            if (element is Page page && !page.IsPlatformEnabled)
            {
                page.IsPlatformEnabled = true;
            }
            else if (element is WebView webView)
            {
                Hook(webView);
            }
        }

        static StrongBox<string> Hook(WebView webView)
        {
            lock (Gate)
            {
                if (Scripts.TryGetValue(webView, out var box))
                {
                    return box;
                }
                box = new StrongBox<string>();
                Scripts.Add(webView, box);
                // No JavaScript runs here: the last script is only kept for drawing, and
                // EvaluateJavaScriptAsync completes with null, while a device's web view runs the
                // script and returns its result.
                webView.EvalRequested += (s, e) => box.Value = e.Script;
                webView.EvaluateJavaScriptRequested += script =>
                {
                    box.Value = script;
                    return System.Threading.Tasks.Task.FromResult<string>(null);
                };
                return box;
            }
        }

        static void Answer(AlertArguments alert, bool result)
        {
            lock (Gate)
            {
                Alerts.Remove(alert);
            }
            alert.SetResult(result);
        }

        class Target
        {
            public string Line;
            public object Element;
            public Action Tap;
            public bool Enabled;
        }

        class Drawing
        {
            public readonly List<string> Lines = new List<string>();
            public readonly List<Target> Targets = new List<Target>();
            bool _active;
            int _inTap;

            public void DrawScreen()
            {
                var app = Application.Current;
                if (app?.MainPage == null)
                {
                    Lines.Add("(no page)");
                    return;
                }
                AlertArguments alert;
                lock (Gate)
                {
                    alert = Alerts.FirstOrDefault();
                }
                var modal = app.MainPage.Navigation.ModalStack;
                var popups = PopupNavigation.Instance.PopupStack;
                _active = popups.Count == 0 && alert == null;
                DrawPage("Page", modal.Count > 0 ? modal[modal.Count - 1] : app.MainPage);
                for (var i = 0; i < popups.Count; i++)
                {
                    _active = i == popups.Count - 1 && alert == null;
                    DrawPage("Popup", popups[i]);
                }
                // Only the first queued alert is drawn, as text with numbered answers, where a
                // device shows a native dialog; while it is open, no control beneath it gets a
                // number.
                if (alert != null)
                {
                    _active = true;
                    Lines.Add("Alert: " + (string.IsNullOrEmpty(alert.Title) ? "" : Clean(alert.Title) + " — ") + Clean(alert.Message));
                    if (alert.Accept != null)
                    {
                        Act(Clean(alert.Accept), () => Answer(alert, true), alert, true);
                    }
                    if (alert.Cancel != null)
                    {
                        Act(Clean(alert.Cancel), () => Answer(alert, false), alert, true);
                    }
                }
            }

            void DrawPage(string kind, Page page)
            {
                page = Shown(page);
                Lines.Add(kind + ": " + page.GetType().Name);
                foreach (var child in Children(page))
                {
                    Draw(child);
                }
            }

            static Page Shown(Page page)
            {
                switch (page)
                {
                    case NavigationPage navigation when navigation.CurrentPage != null:
                        return Shown(navigation.CurrentPage);
                    case FlyoutPage flyout when (flyout.IsPresented ? flyout.Flyout : flyout.Detail) != null:
                        return Shown(flyout.IsPresented ? flyout.Flyout : flyout.Detail);
                    case TabbedPage tabbed when tabbed.CurrentPage != null:
                        return Shown(tabbed.CurrentPage);
                    default:
                        return page;
                }
            }

            void Act(string line, Action tap, object element, bool enabled)
            {
                if (!_active)
                {
                    Lines.Add(line);
                    return;
                }
                Targets.Add(new Target { Line = line, Element = element, Tap = tap, Enabled = enabled });
                Lines.Add($"[{Targets.Count}] {line}");
            }

            void Draw(Element element)
            {
                if (element is VisualElement visual && !visual.IsVisible)
                {
                    return;
                }
                switch (element)
                {
                    case WebView webView:
                        DrawWebView(webView);
                        return;
                    case ListView listView:
                        DrawList(listView);
                        return;
                    case Button button:
                        Act($"Button \"{Clean(button.Text)}\"{Disabled(button)}", button.SendClicked, button, button.IsEnabled);
                        return;
                    case Entry entry:
                        var text = entry.IsPassword ? new string('•', entry.Text?.Length ?? 0) : Clean(entry.Text);
                        Act($"Entry \"{Clean(entry.Placeholder)}\": {text}{Disabled(entry)}", null, entry, entry.IsEnabled);
                        return;
                    case Picker picker:
                        var items = picker.Items.ToList();
                        var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < items.Count ? Clean(items[picker.SelectedIndex]) : "(none)";
                        var choices = string.Join(", ", items.Select((item, i) => i + " " + Clean(item)));
                        Act($"Picker \"{Clean(picker.Title)}\": {selected} ({choices}){Disabled(picker)}", null, picker, picker.IsEnabled);
                        return;
                    case Switch toggle:
                        Act($"Switch: {(toggle.IsToggled ? "on" : "off")}{Disabled(toggle)}", null, toggle, toggle.IsEnabled);
                        return;
                    case ActivityIndicator indicator:
                        if (indicator.IsRunning)
                        {
                            Lines.Add("Busy");
                        }
                        return;
                }
                if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    var texts = Join(Texts(view));
                    Act($"Tap: {(texts.Length > 0 ? texts : "(" + view.GetType().Name + ")")}{Disabled(view)}", () => Tap(view), view, view.IsEnabled);
                    _inTap++;
                    foreach (var child in Children(view))
                    {
                        Draw(child);
                    }
                    _inTap--;
                    return;
                }
                if (element is Label label)
                {
                    var text = LabelText(label);
                    if (_inTap == 0 && text.Length > 0)
                    {
                        Lines.Add("Label: " + text);
                    }
                    return;
                }
                foreach (var child in Children(element))
                {
                    Draw(child);
                }
            }

            void DrawWebView(WebView webView)
            {
                var box = Hook(webView);
                // The source is only named here, not loaded or displayed as a device's web view
                // would.
                switch (webView.Source)
                {
                    case UrlWebViewSource url:
                        Lines.Add("WebView: " + url.Url);
                        break;
                    case HtmlWebViewSource html:
                        Lines.Add($"WebView: html ({html.Html?.Length ?? 0} chars)");
                        break;
                    default:
                        Lines.Add("WebView: (none)");
                        break;
                }
                var script = box.Value;
                if (script != null)
                {
                    script = Clean(script);
                    Lines.Add("script: " + (script.Length > 300 ? script.Substring(0, 300) + "…" : script));
                }
            }

            void DrawList(ListView list)
            {
                var controller = (IListViewController)list;
                if (controller.HeaderElement != null)
                {
                    Draw(controller.HeaderElement);
                }
                if (list.IsPullToRefreshEnabled)
                {
                    var enabled = list.IsEnabled && controller.RefreshAllowed;
                    Act("Refresh" + (list.IsRefreshing ? " (refreshing)" : "") + (enabled ? "" : " (disabled)"), () =>
                    {
                        list.SetValueFromRenderer(ListView.IsRefreshingProperty, true);
                        controller.SendRefreshing();
                    }, list, enabled);
                }
                var tappable = ItemTappedField?.GetValue(list) != null || ItemSelectedField?.GetValue(list) != null;
                var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (var i = 0; i < cells.Count; i++)
                {
                    var cell = cells[i];
                    var index = i;
                    var line = "Row: " + Join(Texts(cell));
                    if (tappable)
                    {
                        Act(line, () => controller.NotifyRowTapped(index, cell), cell, list.IsEnabled && cell.IsEnabled);
                    }
                    else
                    {
                        Lines.Add(line);
                    }
                }
                if (controller.FooterElement != null)
                {
                    Draw(controller.FooterElement);
                }
            }

            static void Tap(View view)
            {
                foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                {
                    // Every tap recognizer fires on a single tap, whatever its
                    // NumberOfTapsRequired, unlike a device, where a recognizer that needs two
                    // taps waits for a double tap.
                    recognizer.SendTapped(view);
                }
            }

            static IEnumerable<Element> Children(Element element) => ((IElementController)element).LogicalChildren.ToList();

            static IEnumerable<string> Texts(Element element)
            {
                switch (element)
                {
                    case VisualElement visual when !visual.IsVisible:
                        return Enumerable.Empty<string>();
                    case Label label:
                        return new[] { LabelText(label) };
                    case TextCell textCell:
                        return new[] { Clean(textCell.Text), Clean(textCell.Detail) };
                    case ViewCell viewCell:
                        return viewCell.View == null ? Enumerable.Empty<string>() : Texts(viewCell.View);
                    default:
                        return Children(element).SelectMany(Texts);
                }
            }

            static string Join(IEnumerable<string> texts) => string.Join(" | ", texts.Where(t => t.Length > 0));

            static string LabelText(Label label) => Clean(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);

            static string Disabled(VisualElement element) => element.IsEnabled ? "" : " (disabled)";

            // One line per control; icon-font glyphs (private use area) show as \uXXXX.
            static string Clean(string text)
            {
                if (string.IsNullOrEmpty(text))
                {
                    return "";
                }
                var result = new StringBuilder(text.Length);
                foreach (var c in text)
                {
                    if (c >= '\uE000' && c <= '\uF8FF')
                    {
                        result.Append("\\u").Append(((int)c).ToString("X4"));
                    }
                    else
                    {
                        result.Append(c == '\n' || c == '\r' ? ' ' : c);
                    }
                }
                return result.ToString();
            }
        }
    }
}
