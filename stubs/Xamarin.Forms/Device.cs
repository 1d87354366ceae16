// Stand-in for Xamarin.Forms: Device (platform, main thread, timers, OpenUri), the one main loop, Forms.Init/Context, DependencyService, MessagingCenter.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        /// <summary>
        /// Settable here and Android by default. In Xamarin.Forms it is read-only and reports the
        /// platform the app is running on.
        /// </summary>
        public static string RuntimePlatform { get; set; } = Android;

        /// <summary>
        /// Nothing runs until some thread pumps DeviceLoop. In a real app, the platform's UI thread
        /// runs the action by itself.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action) => DeviceLoop.Post(action);

        // Calls callback on the main loop every interval for as long as it returns true.
        public static void StartTimer(TimeSpan interval, Func<bool> callback) => DeviceLoop.AddTimer(interval, callback);

        public static void OpenUri(Uri uri) => DeviceHook.Ask("openuri", uri?.ToString(), null);

        // Android's sizes for the named font sizes.
        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes = false)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }
    }

    public static class Forms
    {
        // The Android Activity (its stand-in lives in stubs/Plugins); typed object here.
        public static object Context { get; set; }

        /// <summary>
        /// Only records activity as Context and ignores bundle; a null activity keeps the previous
        /// Context. In Xamarin.Forms, Forms.Init also sets up the platform services.
        /// </summary>
        public static void Init(object activity = null, object bundle = null)
        {
            if (activity != null) Context = activity;
        }
    }

    // The one main thread: a single-threaded loop with its SynchronizationContext. Work posted from anywhere waits
    // until some thread pumps it (Run/Invoke/RunUntil/Pump); only one thread pumps at a time.
    public static class DeviceLoop
    {
        sealed class Timer
        {
            public long Due;
            public long Interval;
            public Func<bool> Callback;
        }

        sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => DeviceLoop.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsOnLoopThread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    DeviceLoop.Post(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
                    done.Wait();
                    if (error != null) throw error;
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        static readonly object gate = new object();
        static readonly object pumpLock = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static Thread loopThread;
        static int depth;

        public static readonly SynchronizationContext Context = new LoopContext();

        // Exceptions thrown by posted work (e.g. from async void handlers). Unhandled when nobody listens: then the pump rethrows.
        public static event Action<Exception> UnhandledException;

        public static bool IsOnLoopThread => ReferenceEquals(Thread.CurrentThread, loopThread);

        public static void Post(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            lock (gate)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        internal static void AddTimer(TimeSpan interval, Func<bool> callback)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            long ms = Math.Max(0, (long)interval.TotalMilliseconds);
            lock (gate)
            {
                timers.Add(new Timer { Due = clock.ElapsedMilliseconds + ms, Interval = ms, Callback = callback });
                Monitor.PulseAll(gate);
            }
        }

        // Runs now when on the loop or when no thread is pumping; otherwise posts to the loop.
        internal static void OnMainThread(Action action)
        {
            if (IsOnLoopThread || loopThread == null) action();
            else Post(action);
        }

        // Runs action on the loop, then the work that is ready (not future timers).
        public static void Run(Action action)
        {
            Enter();
            try
            {
                Execute(action);
                DrainReady();
            }
            finally { Exit(); }
        }

        public static T Run<T>(Func<T> func)
        {
            T result = default(T);
            Run(() => { result = func(); });
            return result;
        }

        // Starts func on the loop and pumps until its task completes (or the timeout, default 30 s, passes).
        public static void Invoke(Func<Task> func, TimeSpan? timeout = null) => Invoke(async () => { await func(); return true; }, timeout);

        public static T Invoke<T>(Func<Task<T>> func, TimeSpan? timeout = null)
        {
            Task<T> task = null;
            Enter();
            try
            {
                Execute(() => task = func());
                if (!PumpWhile(() => !task.IsCompleted, timeout ?? TimeSpan.FromSeconds(30)))
                    throw new TimeoutException("The task did not complete on the device loop in time.");
                return task.GetAwaiter().GetResult();
            }
            finally { Exit(); }
        }

        // Pumps until condition (checked on the loop) holds; false when the timeout passes first.
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            Enter();
            try
            {
                bool met = false;
                Execute(() => met = condition());
                if (met) return true;
                PumpWhile(() => !condition(), timeout);
                return condition();
            }
            finally { Exit(); }
        }

        // Pumps for duration (timers fire by real time).
        public static void Pump(TimeSpan duration)
        {
            Enter();
            try { PumpWhile(() => true, duration); }
            finally { Exit(); }
        }

        static void Enter()
        {
            Monitor.Enter(pumpLock);
            depth++;
            loopThread = Thread.CurrentThread;
        }

        static void Exit()
        {
            depth--;
            if (depth == 0) loopThread = null;
            Monitor.Exit(pumpLock);
        }

        static void Execute(Action action)
        {
            var saved = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Context);
            try { action(); }
            catch (Exception e) when (UnhandledException != null) { UnhandledException(e); }
            finally { SynchronizationContext.SetSynchronizationContext(saved); }
        }

        // Takes one ready piece of work (posted action first, then a due timer), or null.
        static Action TakeReady()
        {
            lock (gate)
            {
                if (queue.Count > 0) return queue.Dequeue();
                long now = clock.ElapsedMilliseconds;
                var timer = timers.Where(t => t.Due <= now).OrderBy(t => t.Due).FirstOrDefault();
                if (timer == null) return null;
                timers.Remove(timer);
                return () =>
                {
                    if (timer.Callback())
                        lock (gate)
                        {
                            timer.Due = clock.ElapsedMilliseconds + timer.Interval;
                            timers.Add(timer);
                        }
                };
            }
        }

        static void DrainReady()
        {
            Action work;
            int guard = 0;
            while (guard++ < 100000 && (work = TakeReady()) != null) Execute(work);
        }

        static bool PumpWhile(Func<bool> keepGoing, TimeSpan timeout)
        {
            var end = clock.ElapsedMilliseconds + (long)timeout.TotalMilliseconds;
            while (true)
            {
                bool go = true;
                Execute(() => go = keepGoing());
                if (!go) return true;
                var work = TakeReady();
                if (work != null) { Execute(work); continue; }
                lock (gate)
                {
                    long now = clock.ElapsedMilliseconds;
                    if (now >= end) return false;
                    if (queue.Count > 0) continue;
                    long wait = end - now;
                    if (timers.Count > 0) wait = Math.Min(wait, Math.Max(0, timers.Min(t => t.Due) - now));
                    if (wait > 0) Monitor.Wait(gate, (int)Math.Min(wait, int.MaxValue));
                }
            }
        }
    }

    public static class DependencyService
    {
        static readonly object gate = new object();
        static readonly Dictionary<Type, Type> mapped = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static void Register<TInterface, TImpl>() where TInterface : class where TImpl : class, TInterface
        {
            lock (gate) { mapped[typeof(TInterface)] = typeof(TImpl); instances.Remove(typeof(TInterface)); }
        }

        // One instance per interface, made by the first Get; null when nothing is registered for it.
        public static T Get<T>() where T : class
        {
            lock (gate)
            {
                if (instances.TryGetValue(typeof(T), out var existing)) return (T)existing;
                if (!mapped.TryGetValue(typeof(T), out var type)) return null;
                var created = (T)Activator.CreateInstance(type);
                instances[typeof(T)] = created;
                return created;
            }
        }
    }

    // Messages matched by text, sender type and argument type; callbacks run synchronously in Send.
    public static class MessagingCenter
    {
        /// <summary>
        /// Subscriber and Source are held by strong references, so a subscription keeps its
        /// subscriber alive until Unsubscribe or ClearSubscribers. In Xamarin.Forms,
        /// MessagingCenter holds subscribers weakly.
        /// </summary>
        sealed class Subscription
        {
            public object Subscriber;
            public string Message;
            public Type SenderType;
            public Type ArgsType;
            public object Source;
            public Action<object, object> Callback;
        }

        static readonly object gate = new object();
        static readonly List<Subscription> subscriptions = new List<Subscription>();

        /// <summary>
        /// A null subscriber is accepted here, whereas Xamarin.Forms throws ArgumentNullException
        /// for one.
        /// </summary>
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            Add(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));
        }

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            Add(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));
        }

        static void Add(object subscriber, string message, Type sender, Type args, object source, Action<object, object> callback)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            lock (gate) subscriptions.Add(new Subscription { Subscriber = subscriber, Message = message, SenderType = sender, ArgsType = args, Source = source, Callback = callback });
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class => Deliver(sender, message, typeof(TSender), null, null);

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class => Deliver(sender, message, typeof(TSender), typeof(TArgs), args);

        static void Deliver(object sender, string message, Type senderType, Type argsType, object args)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            List<Subscription> matching;
            lock (gate) matching = subscriptions.Where(s => s.Message == message && s.SenderType == senderType && s.ArgsType == argsType).ToList();
            foreach (var s in matching)
            {
                bool live;
                lock (gate) live = subscriptions.Contains(s);
                if (!live || (s.Source != null && !ReferenceEquals(s.Source, sender))) continue;
                s.Callback(sender, args);
            }
        }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class => Remove(subscriber, message, typeof(TSender), null);

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class => Remove(subscriber, message, typeof(TSender), typeof(TArgs));

        static void Remove(object subscriber, string message, Type sender, Type args)
        {
            lock (gate) subscriptions.RemoveAll(s => ReferenceEquals(s.Subscriber, subscriber) && s.Message == message && s.SenderType == sender && s.ArgsType == args);
        }

        // For tests: forget every subscription.
        public static void ClearSubscribers() { lock (gate) subscriptions.Clear(); }
    }
}
