// Stand-in for the phone (not a rebuilt Android): the host that starts the app the way the platform does
// (Forms.Init with the Activity, new App(), OnStart, the main page), runs the one main loop, and lets a
// person or a script drive it from standard input, one command a line (see Help below). What the app asks
// of the phone reaches it through Xamarin.Forms.DeviceHook: toasts and the like are printed; alerts, action
// sheets, prompts and the photo picker wait for "answer" / "pick"; the player plays for the length of the
// file it is given. App data goes to ELLAVIO_DATA; the app reaches the replacement server through HTTP_PROXY
// (HttpClient's default proxy).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ellavio;
using ellavio.Control;
using ellavio.DS;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace EllavioDevice
{
    public static class Program
    {
        const string Help = @"commands (one a line); <name> is an x:Name or the #n that show gives a view:
  show                      the current screen: labels, entries, buttons, switches, images, list rows; #n numbers
                            each view that can be touched or typed into, inside list rows too
  tap <name|text>           tap a view by name or by its visible text (button, tappable view, toolbar item, row)
  hold <name|text>          long-press
  press <name> | release    put the finger down on a hold-to-talk button / lift it
  row <n> [list]            tap row n (from 0) of the list (default the first list on the screen)
  holdrow <n> [list]        long-press row n
  scroll <n> [list]         scroll the list to row n (the rows around it appear)
  refresh [list]            pull the list down to refresh
  swipe <name> <+1|-1>      swipe a pager (carousel, picture flipper) to the next / previous page
  doubletap <name>          double-tap a view (a picture zooms in / out)
  pinch <name> <scale>      pinch a view to this total scale (2 spreads the fingers to twice)
  slide <name> <value>      move a slider to the value
  drag <name> <dx> <dy>     drag a view by dx, dy and let go
  link <name> <url>         follow a link to the url in a web view
  type <name> <text>        type into an entry (focuses it, replaces its text)
  enter <name>              the keyboard's return key in an entry
  toggle <name>             flip a switch
  answer <text>             answer the open dialog / action sheet / prompt with this button or text
  pick <file>[|<file>...]   give the photo picker or camera these image files
  cancel                    dismiss the open dialog or picker
  back                      the phone's back button
  wait <seconds>            let the app run
  push <json>               a notification with this ExtraData is opened
  sleep | resume            the app goes to the background / comes back
  net off|on                the phone's network goes off / comes back
  quit";

        static readonly BlockingCollection<string> input = new BlockingCollection<string>();
        static readonly string[] PersonKinds = { "alert", "actionsheet", "prompt", "pickphoto", "takephoto" };
        static App app;
        static DeviceRequest pending;
        static TaskCompletionSource<string> pendingAnswer;
        static bool quit;
        static readonly List<Element> numbered = new List<Element>();   // the views show numbered, #1 first
        static DateTime recordStart;
        static TouchButton pressed;   // the button the finger is down on (what it opens may cover it)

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
                // A position is answered from DEVICE_LOCATION or else one fixed coordinate pair,
                // never from a location sensor as on a phone. Without that variable, every lookup
                // reports the same place.
                case "location": return Environment.GetEnvironmentVariable("DEVICE_LOCATION") ?? "34.265806,108.953389";
                // A registration request gets an id built from the host's machine name rather than
                // one issued by a push service; any other push request gets null.
                case "push": return r.Title == "GetRegID" ? "device-" + Environment.MachineName : null;
                case "record":
                    // the microphone: a silent AMR recording (a NO_DATA frame every 20 ms) as long as the finger was down
                    if (r.Title == "start") recordStart = DateTime.Now;
                    if (r.Title == "stop" && r.Message != null)
                        File.WriteAllBytes(r.Message, Encoding.ASCII.GetBytes("#!AMR\n").Concat(Enumerable.Repeat((byte)0x7C, (int)(DateTime.Now - recordStart).TotalMilliseconds / 20)).ToArray());
                    return null;
                case "play": case "stop": return Play(r);
                case "played": return Played();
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
                    // When neither a popup nor the app consumes back, the stub only prints a note:
                    // the app keeps running and receives no sleep call, so send sleep to model it
                    // leaving the screen.
                    case "back": DeviceLoop.Run(() => { if (!PopupNavigation.SendBackPressed() && !app.SendBackPressed()) Console.WriteLine("  (the app goes to the background)"); }); return;
                    case "sleep": DeviceLoop.Run(() => app.SendSleep()); return;
                    case "resume": DeviceLoop.Run(() => app.SendResume()); return;
                    case "push": DeviceLoop.Run(() => PushService.OpenNotification(arg)); return;
                    case "tap": Gesture(arg, false); return;
                    case "hold": Gesture(arg, true); return;
                    case "row": case "holdrow": case "scroll": Row(cmd, words); return;
                    case "refresh": DeviceLoop.Run(() => List(arg).SendRefreshing()); return;
                    case "swipe": DeviceLoop.Run(() => { var v = Find<View>(words[0]); int d = int.Parse(words[1]); if (!(v is AsNum.XFControls.Flip f ? f.Swipe(d) : ((CarouselView.FormsPlugin.Abstractions.CarouselViewControl)v).Swipe(d))) Console.WriteLine("  (cannot swipe)"); }); return;
                    case "type": DeviceLoop.Run(() => { var i = Find<InputView>(words[0]); i.Focus(); i.Text = arg.Substring(words[0].Length).Trim(); }); return;
                    case "enter": DeviceLoop.Run(() => Find<InputView>(arg).SendCompleted()); return;
                    case "toggle": DeviceLoop.Run(() => { var s = Find<Switch>(arg); s.IsToggled = !s.IsToggled; }); return;
                    case "press": DeviceLoop.Run(() => (pressed = Find<TouchButton>(arg)).SendTouchDown()); return;
                    case "release": DeviceLoop.Run(() => (pressed ?? Find<TouchButton>(arg)).SendTouchUp()); pressed = null; return;
                    case "slide": DeviceLoop.Run(() => Find<Slider>(words[0]).Value = double.Parse(words[1])); return;
                    case "drag": DeviceLoop.Run(() => { if (!Find<MR.Gestures.IGestureAwareControl>(words[0]).SendPanned(double.Parse(words[1]), double.Parse(words[2]))) Console.WriteLine("  (nothing listens there)"); }); return;
                    case "doubletap": DeviceLoop.Run(() => { if (!Find<MR.Gestures.IGestureAwareControl>(arg).SendDoubleTapped()) Console.WriteLine("  (nothing listens there)"); }); return;
                    case "pinch": DeviceLoop.Run(() => { if (!Find<MR.Gestures.IGestureAwareControl>(words[0]).SendPinching(double.Parse(words[1]))) Console.WriteLine("  (nothing listens there)"); }); return;
                    case "link": DeviceLoop.Run(() => { if (!Find<WebView>(words[0]).SendNavigating(words[1])) Console.WriteLine("  (the app handles the link itself)"); }); return;
                    // The stub assigns IsConnected directly, whereas in Plugin.Connectivity the
                    // property is read-only and follows the device's real network.
                    case "net": CrossConnectivity.Current.IsConnected = arg != "off"; Console.WriteLine("  (network " + (arg != "off" ? "on" : "off") + ")"); return;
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

        // What a person sees: a view and, when it is visible, what it holds (a list's header, rows and footer too).
        static IEnumerable<Element> Visible(Element e)
        {
            if (e is VisualElement v && !v.IsVisible) yield break;
            yield return e;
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

        // A view that a command acts on: show gives it a number.
        static bool Touchable(Element e) =>
            Tappable(e) || e is Button || e is InputView || e is Switch || e is Slider || e is WebView || e is ListView
            || e is CarouselView.FormsPlugin.Abstractions.CarouselViewControl || e is AsNum.XFControls.Flip;

        static void Show()
        {
            DeviceLoop.Run(() =>
            {
                numbered.Clear();
                var page = Screen();
                Console.WriteLine("== " + page?.GetType().FullName + (string.IsNullOrEmpty(page?.Title) ? "" : " \"" + page.Title + "\""));
                if (page == null) return;
                foreach (var item in page.ToolbarItems) Console.WriteLine("  toolbar: " + item.Text);
                Print(page, "  ", false);
            });
        }

        // One line a view (in a list's row: only what can be touched there, as its texts are the row's line), then what it holds.
        static void Print(Element e, string indent, bool inRow)
        {
            if (e is VisualElement v && !v.IsVisible) return;
            string line = null;
            switch (e)
            {
                case Label l when Text(l) != null: line = (Tappable(l) ? "*" : "") + Text(l); break;
                case Button b: line = "<" + b.Text + ">" + (b.IsEnabled ? "" : " (disabled)"); break;
                case InputView i: line = "entry: " + (string.IsNullOrEmpty(i.Text) ? "(" + i.Placeholder + ")" : i.Text); break;
                case Switch sw: line = "switch: " + (sw.IsToggled ? "on" : "off"); break;
                case Slider sl: line = "slider: " + sl.Value + " (" + sl.Minimum + " to " + sl.Maximum + ")"; break;
                case WebView w: line = "web: " + (w.EvaluatedScripts.Count > 0 ? "(ran " + w.EvaluatedScripts.Last() + ") " : "") + WebText(w); break;
                case ListView list: line = "list: " + list.Items.Count + " rows" + (list.IsRefreshing ? " (refreshing)" : ""); break;
                case CarouselView.FormsPlugin.Abstractions.CarouselViewControl pager: line = "pager: page " + (pager.Position + 1); break;
                case AsNum.XFControls.Flip flip: line = "pager: page " + (flip.Current + 1); break;
                case Image img when Tappable(img) || !string.IsNullOrEmpty(img.StyleId): line = (Tappable(img) ? "*" : "") + "image: " + img.Source; break;
                case View view when Touchable(view):
                    // a view that hears a tap: its texts follow on their own lines; without any, the picture it shows
                    var icon = Texts(view).Length > 0 ? null : Visible(view).OfType<Image>().FirstOrDefault()?.Source;
                    line = "*" + (icon == null ? "" : " image: " + icon);
                    break;
            }
            if (line != null && e is VisualElement zoomed && zoomed.Scale != 1) line += " (scale " + zoomed.Scale + ")";
            bool touchable = Touchable(e);
            if (line != null && (!inRow || touchable))
            {
                if (touchable) numbered.Add(e);
                Console.WriteLine(indent + (touchable ? "#" + numbered.Count + " " : "") + Name(e) + line);
            }
            if (!(e is ListView rows))
            {
                foreach (var child in e.LogicalChildren) Print(child, indent, inRow);
                return;
            }
            // the header, each row (its texts, then what can be touched in it; grouped, each group's title first) and the footer
            var cells = rows.TemplatedItems.ToList();
            IEnumerable<Element> shown = cells;
            if (rows.IsGroupingEnabled)
                shown = rows.Groups.SelectMany(g => new Element[] { rows.LogicalChildren.OfType<TextCell>().FirstOrDefault(t => !cells.Contains(t) && t.BindingContext == g) }
                    .Concat(((System.Collections.IEnumerable)g).Cast<object>().Select(rows.CellFor)));
            foreach (var child in new[] { rows.Header }.Concat(shown).Concat(new[] { rows.Footer }).OfType<Element>())
            {
                int n = cells.IndexOf(child as Cell);
                var texts = Texts(child);
                if (n >= 0 || texts.Length > 0) Console.WriteLine(indent + "  " + (n >= 0 ? n + ": " : "") + texts);
                Print(child, indent + "    ", true);
            }
        }

        // A web view's page as text (tags dropped): its HTML, or the page at its address loaded through the proxy as the phone loads it.
        static string WebText(WebView w)
        {
            var source = w.Source as HtmlWebViewSource;
            string html = source?.Html, url = w.CurrentUrl, from = "";
            if (url != null && url.StartsWith("http") && url != source?.BaseUrl)
            {
                try { html = new HttpClient().GetStringAsync(url).Result; from = url + ": "; }
                catch (AggregateException e) { return url + " (" + e.InnerException?.Message + ")"; }
            }
            if (html == null) return url;
            // Only the markup's text is kept: script and style blocks are cut out and never run,
            // unlike a phone's web view, which executes them. The result is then cut at 600
            // characters, e.g. 700 characters become the first 600 plus "...".
            var text = Regex.Replace(html, "<(script|style)[^>]*>.*?</\\1\\s*>|<[^>]+>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(WebUtility.HtmlDecode(text), "\\s+", " ").Trim();
            return from + (text.Length > 600 ? text.Substring(0, 600) + "..." : text);
        }

        // ---- finding and touching ----

        static T Find<T>(string name) where T : class
        {
            var page = Screen();
            var found = Numbered(name) as T ?? page.FindByName(name) as T ?? Visible(page).OfType<T>().FirstOrDefault(e => (e as Element)?.StyleId == name);
            return found ?? throw new ArgumentException("no " + typeof(T).Name + " \"" + name + "\" on this screen");
        }

        // The view that the last show numbered #n, while it is still on the screen.
        static Element Numbered(string name)
        {
            if (!name.StartsWith("#")) return null;
            int n = int.Parse(name.Substring(1));
            var e = n >= 1 && n <= numbered.Count ? numbered[n - 1] : null;
            if (e == null || !Visible(Screen()).Contains(e)) throw new ArgumentException(name + " is not on this screen (show numbers the views again)");
            return e;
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
                var target = Numbered(what) ?? page.FindByName(what) as Element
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
                // a tap on a list's row that nothing inside it hears is the row's
                if (e is Cell cell && e.Parent is ListView list && list.TemplatedItems.Contains(cell))
                {
                    if (!hold) list.TapItem(cell.BindingContext);
                    else Console.WriteLine("  (nothing listens there)");
                    return;
                }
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

        // ---- the player ----

        // What plays now: its length, how much of it has played, and since when it plays (null: paused or done).
        static readonly object player = new object();
        static int track;
        static TimeSpan length, played;
        static DateTime? since;

        /// <summary>
        /// Nothing is heard, unlike a phone's player, which decodes and outputs the audio. A play
        /// request only starts a clock and reports the length from Length in milliseconds, e.g. a
        /// 3.5 s file returns "3500".
        /// </summary>
        static string Play(DeviceRequest r)
        {
            lock (player)
            {
                if (since != null && (r.Title == "pause" || r.Title == "stop" || r.Kind == "stop")) played += DateTime.Now - since.Value;
                switch (r.Kind == "stop" ? "stop" : r.Title)
                {
                    case "ring": return null;
                    case "pause": since = null; return null;
                    case "resume": if (since == null && played < length) since = DateTime.Now; return null;
                    case "stop": track++; since = null; return null;
                }
                track++;
                length = Length(r.Message);
                played = TimeSpan.Zero;
                since = DateTime.Now;
                Console.WriteLine("  (it plays " + length.TotalSeconds.ToString("0.0") + " s)");
                return ((int)length.TotalMilliseconds).ToString();
            }
        }

        // Asked off the main loop: returns once what plays has played out, or "stopped" when it is stopped or replaced first.
        static string Played()
        {
            int mine;
            lock (player) mine = track;
            for (;; Thread.Sleep(50))
                lock (player)
                {
                    if (track != mine) return "stopped";
                    if (since == null || played + (DateTime.Now - since.Value) < length) continue;
                    played = length;
                    since = null;
                    Console.WriteLine("  (played to the end)");
                    return null;
                }
        }

        // The length of an MP3 (MPEG layer III frames) or AMR file (20 ms frames), read from the file or the address.
        static TimeSpan Length(string file)
        {
            byte[] data;
            try { data = file.StartsWith("http") ? new HttpClient().GetByteArrayAsync(file).Result : File.ReadAllBytes(file); }
            catch (Exception e) when (e is IOException || e is AggregateException || e is UnauthorizedAccessException) { return TimeSpan.Zero; }
            double seconds = 0;
            if (Encoding.ASCII.GetString(data, 0, Math.Min(6, data.Length)) == "#!AMR\n")
            {
                int[] sizes = { 12, 13, 15, 17, 19, 20, 26, 31, 5, 0, 0, 0, 0, 0, 0, 0 };
                for (int p = 6; p < data.Length; p += 1 + sizes[(data[p] >> 3) & 15]) seconds += 0.02;
                return TimeSpan.FromSeconds(seconds);
            }
            int at = data.Length > 10 && data[0] == 'I' && data[1] == 'D' && data[2] == '3' ? 10 + (data[6] << 21 | data[7] << 14 | data[8] << 7 | data[9]) : 0;
            int[] mpeg1 = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 }, mpeg2 = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
            while (at + 4 <= data.Length)
            {
                int version = (data[at + 1] >> 3) & 3, rateIndex = (data[at + 2] >> 2) & 3, bitIndex = data[at + 2] >> 4;
                if (data[at] != 0xFF || (data[at + 1] & 0xE6) != 0xE2 || version == 1 || rateIndex == 3 || bitIndex == 0 || bitIndex == 15) { at++; continue; }
                int rate = new[] { 11025, 12000, 8000 }[rateIndex] << (version == 3 ? 2 : version == 2 ? 1 : 0);
                int kbps = (version == 3 ? mpeg1 : mpeg2)[bitIndex];
                seconds += (version == 3 ? 1152.0 : 576.0) / rate;
                at += (version == 3 ? 144000 : 72000) * kbps / rate + ((data[at + 2] >> 1) & 1);
            }
            return TimeSpan.FromSeconds(seconds);
        }
    }
}
