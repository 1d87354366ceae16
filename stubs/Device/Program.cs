// Stand-in for the phone (not a rebuilt Android): the host that starts the app the way the platform does
// (Forms.Init with the Activity, new App(), OnStart, the main page), runs the one main loop, and lets a
// person or a script drive it from standard input, one command a line (see Help below). What the app asks
// of the phone reaches it through Xamarin.Forms.DeviceHook: toasts and the like are printed; alerts, action
// sheets, prompts and the photo picker wait for "answer" / "pick". App data goes to ELLAVIO_DATA; the app
// reaches the replacement server through HTTP_PROXY (HttpClient's default proxy).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ellavio;
using ellavio.DS;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace EllavioDevice
{
    public static class Program
    {
        const string Help = @"commands (one a line):
  show                      the current screen: labels, entries, buttons, switches, list rows (x:Name in [])
  tap <name|text>           tap a view by x:Name or by its visible text (button, tappable view, toolbar item)
  hold <name|text>          long-press
  row <n> [list]            tap row n (from 0) of the list (x:Name; default the first list on the screen)
  holdrow <n> [list]        long-press row n
  scroll <n> [list]         scroll the list to row n (the rows around it appear)
  refresh [list]            pull the list down to refresh
  swipe <name> <+1|-1>      swipe a pager (carousel) to the next / previous page
  type <name> <text>        type into an entry (replaces its text)
  enter <name>              the keyboard's return key in an entry
  toggle <name>             flip a switch
  answer <text>             answer the open dialog / action sheet / prompt with this button or text
  pick <file>[|<file>...]   give the photo picker or camera these image files
  cancel                    dismiss the open dialog or picker
  back                      the phone's back button
  wait <seconds>            let the app run
  push <json>               a notification with this ExtraData is opened
  sleep | resume            the app goes to the background / comes back
  quit";

        static readonly BlockingCollection<string> input = new BlockingCollection<string>();
        static readonly string[] PersonKinds = { "alert", "actionsheet", "prompt", "pickphoto", "takephoto" };
        static App app;
        static DeviceRequest pending;
        static TaskCompletionSource<string> pendingAnswer;
        static bool quit;

        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            new System.Threading.Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) input.Add(line);
                input.Add("quit");
            }) { IsBackground = true }.Start();

            DeviceHook.Shown += r => { if (!PersonKinds.Contains(r.Kind)) Console.WriteLine("  (" + r + ")"); };
            DeviceHook.Answer = Answer;
            DeviceLoop.UnhandledException += e => Console.WriteLine("  ! " + e.GetType().Name + ": " + e.Message);

            Forms.Init(new Android.App.Activity());
            DeviceLoop.Run(() => { app = new App(); app.SendStart(); });
            Console.WriteLine("ellavio device ready; \"help\" lists the commands");
            while (!quit)
            {
                DeviceLoop.Pump(TimeSpan.FromMilliseconds(50));
                if (input.TryTake(out var line)) Execute(line);
            }
            return 0;
        }

        // What the phone answers by itself; the person answers alerts, sheets, prompts and the picker.
        static string Answer(DeviceRequest r)
        {
            switch (r.Kind)
            {
                case "location": return Environment.GetEnvironmentVariable("DEVICE_LOCATION") ?? "34.265806,108.953389";
                case "push": return r.Title == "GetRegID" ? "device-" + Environment.MachineName : null;
                case "record":
                    // the microphone: an empty AMR recording where the app asked for it
                    if (r.Title == "stop" && r.Message != null) File.WriteAllBytes(r.Message, Encoding.ASCII.GetBytes("#!AMR\n"));
                    return null;
            }
            if (!PersonKinds.Contains(r.Kind)) return null;
            var answer = new TaskCompletionSource<string>();
            pending = r;
            pendingAnswer = answer;
            Console.WriteLine("? " + r + (r.Kind.EndsWith("photo") ? "   -> pick <file> | cancel" : "   -> answer <text> | cancel"));
            if (DeviceLoop.IsOnLoopThread)
                while (!answer.Task.IsCompleted) Execute(input.Take());
            return answer.Task.Result;
        }

        static void Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            int sp = line.IndexOf(' ');
            string cmd = sp < 0 ? line : line.Substring(0, sp), arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            var words = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                if (pending != null && cmd != "answer" && cmd != "pick" && cmd != "cancel" && cmd != "quit" && cmd != "help")
                {
                    Console.WriteLine("? " + pending + "   (answer it first)");
                    return;
                }
                switch (cmd)
                {
                    case "help": Console.WriteLine(Help); return;
                    case "show": Show(); return;
                    case "answer": Reply(arg); return;
                    case "pick": Reply(arg); return;
                    case "cancel": Reply(null); return;
                    case "quit": quit = true; if (pending != null) Reply(null); return;
                    case "wait": DeviceLoop.Pump(TimeSpan.FromSeconds(double.Parse(arg))); return;
                    case "back": DeviceLoop.Run(() => { if (!PopupNavigation.SendBackPressed() && !app.SendBackPressed()) Console.WriteLine("  (the app goes to the background)"); }); return;
                    case "sleep": DeviceLoop.Run(() => app.SendSleep()); return;
                    case "resume": DeviceLoop.Run(() => app.SendResume()); return;
                    case "push": DeviceLoop.Run(() => PushService.OpenNotification(arg)); return;
                    case "tap": Gesture(arg, false); return;
                    case "hold": Gesture(arg, true); return;
                    case "row": case "holdrow": case "scroll": Row(cmd, words); return;
                    case "refresh": DeviceLoop.Run(() => List(arg).SendRefreshing()); return;
                    case "swipe": DeviceLoop.Run(() => { if (!Find<CarouselView.FormsPlugin.Abstractions.CarouselViewControl>(words[0]).Swipe(int.Parse(words[1]))) Console.WriteLine("  (cannot swipe)"); }); return;
                    case "type": DeviceLoop.Run(() => Find<InputView>(words[0]).Text = arg.Substring(words[0].Length).Trim()); return;
                    case "enter": DeviceLoop.Run(() => Find<InputView>(arg).SendCompleted()); return;
                    case "toggle": DeviceLoop.Run(() => { var s = Find<Switch>(arg); s.IsToggled = !s.IsToggled; }); return;
                }
                Console.WriteLine("  unknown command; \"help\" lists them");
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                Console.WriteLine("  ! " + e.Message);
            }
        }

        static void Reply(string answer)
        {
            if (pending == null) { Console.WriteLine("  (nothing to answer)"); return; }
            var tcs = pendingAnswer;
            pending = null;
            pendingAnswer = null;
            tcs.SetResult(answer);
        }

        // ---- the screen ----

        static Page Screen()
        {
            if (PopupNavigation.PopupStack.Count > 0) return PopupNavigation.PopupStack.Last();
            Page page = app.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
            while (page is NavigationPage nav) page = nav.CurrentPage;
            return page;
        }

        static IEnumerable<Element> Visible(Element e)
        {
            if (e is VisualElement v && !v.IsVisible) yield break;
            yield return e;
            if (e is ListView) yield break;
            foreach (var child in e.LogicalChildren)
                foreach (var d in Visible(child)) yield return d;
        }

        static string Texts(Element e) =>
            string.Join(" | ", Visible(e).Select(Text).Where(t => !string.IsNullOrWhiteSpace(t)));

        static string Text(Element e)
        {
            switch (e)
            {
                case Label l: return l.Text ?? (l.FormattedText == null ? null : string.Concat(l.FormattedText.Spans.Select(s => s.Text)));
                case Button b: return b.Text;
                case TextCell c: return c.Text;
                default: return null;
            }
        }

        static string Name(Element e) => string.IsNullOrEmpty(e.StyleId) ? "" : "[" + e.StyleId + "] ";

        static bool Tappable(Element e) =>
            e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || e is MR.Gestures.IGestureAwareControl;

        static void Show()
        {
            DeviceLoop.Run(() =>
            {
                var page = Screen();
                Console.WriteLine("== " + page?.GetType().FullName + (string.IsNullOrEmpty(page?.Title) ? "" : " \"" + page.Title + "\""));
                if (page == null) return;
                foreach (var item in page.ToolbarItems) Console.WriteLine("  toolbar: " + item.Text);
                foreach (var e in Visible(page))
                {
                    switch (e)
                    {
                        case Label l when Text(l) != null: Console.WriteLine("  " + Name(l) + (Tappable(l) ? "*" : "") + Text(l)); break;
                        case Button b: Console.WriteLine("  " + Name(b) + "<" + b.Text + ">" + (b.IsEnabled ? "" : " (disabled)")); break;
                        case InputView i: Console.WriteLine("  " + Name(i) + "entry: " + (string.IsNullOrEmpty(i.Text) ? "(" + i.Placeholder + ")" : i.Text)); break;
                        case Switch s: Console.WriteLine("  " + Name(s) + "switch: " + (s.IsToggled ? "on" : "off")); break;
                        case WebView w: Console.WriteLine("  " + Name(w) + "web: " + WebText(w)); break;
                        case ListView list:
                            Console.WriteLine("  " + Name(list) + "list: " + list.Items.Count + " rows" + (list.IsRefreshing ? " (refreshing)" : ""));
                            for (int i = 0; i < list.Items.Count; i++)
                                Console.WriteLine("    " + i + ": " + Texts(list.TemplatedItems[i]));
                            foreach (var f in new[] { list.Header, list.Footer }.OfType<Element>())
                                if (Texts(f).Length > 0) Console.WriteLine("    " + Texts(f));
                            break;
                        case View v when Tappable(v) && !string.IsNullOrEmpty(v.StyleId): Console.WriteLine("  " + Name(v) + "*"); break;
                    }
                }
            });
        }

        // A web view's page as text (tags dropped), or its address.
        static string WebText(WebView w)
        {
            if (!(w.Source is HtmlWebViewSource html)) return (w.Source as UrlWebViewSource)?.Url;
            var text = Regex.Replace(html.Html ?? "", "<(script|style)[^>]*>.*?</\\1\\s*>|<[^>]+>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(WebUtility.HtmlDecode(text), "\\s+", " ").Trim();
            return text.Length > 600 ? text.Substring(0, 600) + "..." : text;
        }

        // ---- finding and touching ----

        static T Find<T>(string name) where T : class
        {
            var page = Screen();
            var found = page.FindByName(name) as T ?? Visible(page).OfType<T>().FirstOrDefault(e => (e as Element)?.StyleId == name);
            return found ?? throw new ArgumentException("no " + typeof(T).Name + " \"" + name + "\" on this screen");
        }

        static ListView List(string name) =>
            string.IsNullOrEmpty(name) ? Visible(Screen()).OfType<ListView>().FirstOrDefault() ?? throw new ArgumentException("no list on this screen") : Find<ListView>(name);

        static void Gesture(string what, bool hold)
        {
            DeviceLoop.Run(() =>
            {
                var page = Screen();
                var item = page.ToolbarItems.FirstOrDefault(t => t.Text == what);
                if (item != null && !hold) { item.Activate(); return; }
                var target = page.FindByName(what) as Element
                             ?? Visible(page).FirstOrDefault(e => e.StyleId == what)
                             ?? Visible(page).FirstOrDefault(e => Text(e) == what)
                             ?? throw new ArgumentException("nothing named or showing \"" + what + "\" on this screen");
                Touch(target, hold);
            });
        }

        // A tap reaches the button itself, or the nearest view (the target or one holding it) that listens.
        static void Touch(Element target, bool hold)
        {
            if (target is TapGestureRecognizer rec) target = rec.Parent;
            if (!hold && target is Button button) { button.SendClicked(); return; }
            for (var e = target; e != null && !(e is Page); e = e.Parent)
            {
                if (e is MR.Gestures.IGestureAwareControl g && (hold ? g.SendLongPressing() : g.SendTapped())) return;
                var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (!hold && tap != null) { tap.SendTapped((View)e); return; }
            }
            Console.WriteLine("  (nothing listens there)");
        }

        static void Row(string cmd, string[] words)
        {
            int n = int.Parse(words[0]);
            DeviceLoop.Run(() =>
            {
                var list = List(words.Length > 1 ? words[1] : null);
                var item = list.Items[n];
                if (cmd == "row") list.TapItem(item);
                else if (cmd == "scroll") list.ScrollTo(item, ScrollToPosition.MakeVisible, false);
                else Touch(list.CellFor(item) is ViewCell cell ? cell.View : (Element)list.CellFor(item), true);
            });
        }
    }
}
