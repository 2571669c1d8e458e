// Stands in for a desktop Eto.Forms platform (Gtk, Wpf, WinForms, Mac) on a machine without a display.
// One DispatchProxy serves every Eto handler interface: it keeps each control's values in a property
// bag and raises the widget's events through its callback when code changes a value, as a real
// platform does. The UI thread is the one that created the Application; Application.RunIteration
// runs what other threads queued and the timer ticks that are due.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Eto.Forms;

namespace Eto.Headless
{
    public class HeadlessPlatform : Eto.Platform
    {
        /// <summary>
        /// Answers for message boxes that offer a choice, taken before standard input is read.
        /// </summary>
        public static Queue<DialogResult> Answers { get; } = new Queue<DialogResult>();

        /// <summary>
        /// The last address given to Application.Open.
        /// </summary>
        public static string LastOpenedUrl { get; internal set; }

        /// <summary>
        /// Clicks an enabled control as a user would (a LinkButton has no PerformClick).
        /// </summary>
        public static void Click(Eto.Forms.Control control)
        {
            if (control.Enabled) ((Handler)control.Handler).Raise("OnClick", EventArgs.Empty);
        }

        public override string ID => "Headless";

        public override bool IsDesktop => true;

        public HeadlessPlatform()
        {
            foreach (var type in typeof(Eto.Platform).Assembly.GetExportedTypes())
                if (type.IsInterface && type.Name == "IHandler")
                    Add(type, () => Handler.Create(type));
        }
    }

    internal class Handler : DispatchProxy
    {
        // Values read before any is set, where the type's default is not what a platform gives.
        private static readonly Dictionary<string, object> Defaults = new Dictionary<string, object>
        {
            ["Enabled"] = true, ["Text"] = "", ["Checked"] = false, ["SelectedIndex"] = -1,
            ["Interval"] = 1.0, ["MaxValue"] = 100, ["Opacity"] = 1.0, ["Size"] = new Eto.Drawing.Size(-1, -1),
            ["Width"] = -1, ["Height"] = -1, ["Resizable"] = true, ["Closeable"] = true,
            ["Maximizable"] = true, ["Minimizable"] = true, ["ShowInTaskbar"] = true, ["RecurseToChildren"] = true,
        };

        // Setting one of these by code raises the matching callback, as the native control does.
        private static readonly Dictionary<string, string> Changed = new Dictionary<string, string>
        {
            ["Text"] = "OnTextChanged", ["SelectedIndex"] = "OnSelectedIndexChanged",
            ["Checked"] = "OnCheckedChanged", ["Enabled"] = "OnEnabledChanged",
        };

        private static readonly Dictionary<string, object> ClipboardBag = new Dictionary<string, object>();
        private static readonly ConcurrentQueue<Action> Queue = new ConcurrentQueue<Action>();
        private static readonly List<Handler> Timers = new List<Handler>();
        private static readonly AutoResetEvent Wake = new AutoResetEvent(false);
        private static Thread uiThread;
        private static volatile bool quit;

        private Type kind;
        private Dictionary<string, object> bag = new Dictionary<string, object>();
        private DateTime due;

        internal static object Create(Type kind)
        {
            var h = (Handler)Create(kind, typeof(Handler));
            h.kind = kind;
            // Every Clipboard reads and writes the one system clipboard.
            if (kind == typeof(Clipboard.IHandler)) h.bag = ClipboardBag;
            if (kind == typeof(Application.IHandler)) uiThread = Thread.CurrentThread;
            return h;
        }

        private Widget Widget => bag.TryGetValue("Widget", out var w) ? w as Widget : null;

        private TimeSpan Interval => TimeSpan.FromSeconds((double)Get("Interval", typeof(double), null));

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var name = method.Name;
            if (name.StartsWith("set_") && args.Length == 1)
            {
                Set(name.Substring(4), args[0], method);
                return null;
            }
            if (name.StartsWith("get_") && args.Length == 0) return Get(name.Substring(4), method.ReturnType, method);

            if (kind == typeof(Application.IHandler))
            {
                switch (name)
                {
                    case "Invoke": RunOnUiThread((Action)args[0]); return null;
                    case "AsyncInvoke": Queue.Enqueue((Action)args[0]); Wake.Set(); return null;
                    case "RunIteration": RunIteration(); return null;
                    case "Open": HeadlessPlatform.LastOpenedUrl = (string)args[0]; return null;
                    case "Quit": quit = true; Wake.Set(); return null;
                    case "Run":
                        quit = false;
                        Raise("OnInitialized", EventArgs.Empty);
                        while (!quit)
                        {
                            RunIteration();
                            Wake.WaitOne(10);
                        }
                        return null;
                }
            }
            else if (kind == typeof(UITimer.IHandler) && (name == "Start" || name == "Stop"))
            {
                lock (Timers)
                {
                    Timers.Remove(this);
                    due = DateTime.UtcNow + Interval;
                    if (name == "Start") Timers.Add(this);
                }
                return null;
            }
            else if (kind == typeof(Form.IHandler) && name == "Show")
            {
                bag["Visible"] = true;
                Raise("OnLoadComplete", EventArgs.Empty);
                Raise("OnShown", EventArgs.Empty);
                return null;
            }
            else if (name == "Close" && Widget is Window)
            {
                var e = new System.ComponentModel.CancelEventArgs();
                Raise("OnClosing", e);
                if (!e.Cancel)
                {
                    bag["Visible"] = false;
                    Raise("OnClosed", EventArgs.Empty);
                }
                return null;
            }
            else if (kind == typeof(Clipboard.IHandler) && name == "Clear")
            {
                bag.Clear();
                return null;
            }
            else if (kind == typeof(MessageBox.IHandler) && name == "ShowDialog")
            {
                return Ask();
            }
            // Anything else (layout, focus, native commands) has nothing to do without a display.
            return Value(null, method.ReturnType);
        }

        private object Get(string name, Type type, MethodInfo method)
        {
            if (name == "ContainsText" && kind == typeof(Clipboard.IHandler))
                return !string.IsNullOrEmpty((string)Get("Text", typeof(string), null));
            if (bag.TryGetValue(name, out var value)) return Value(value, type);
            if (Defaults.TryGetValue(name, out value) && type.IsInstanceOfType(value)) return value;
            // A window is hidden until shown; any other control is visible.
            if (name == "Visible") return !(Widget is Window);
            // A container shows its children, so loading and unloading reach them.
            if (name == "VisualControls") return (Widget as Container)?.Controls ?? Enumerable.Empty<Eto.Forms.Control>();
            // Any other read-only collection is a list that lives with the handler.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                && method?.DeclaringType.GetMethod("set_" + name) == null)
                return bag[name] = Activator.CreateInstance(typeof(List<>).MakeGenericType(type.GetGenericArguments()));
            return Value(null, type);
        }

        private void Set(string name, object value, MethodInfo method)
        {
            var old = Get(name, method.GetParameters()[0].ParameterType, method);
            bag[name] = value;
            if (!Equals(old, value) && Changed.TryGetValue(name, out var callback))
                Raise(callback, EventArgs.Empty);
        }

        private static object Value(object value, Type type) =>
            value == null && type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : value;

        // Calls the widget's callback (OnTextChanged, OnClosing, OnElapsed...), which raises its event.
        internal void Raise(string name, EventArgs e)
        {
            var widget = Widget;
            var callback = (widget as ICallbackSource)?.Callback;
            var m = callback?.GetType().GetInterfaces().Select(i => i.GetMethod(name)).FirstOrDefault(x => x != null);
            m?.Invoke(callback, BindingFlags.DoNotWrapExceptions, null, new object[] { widget, e }, null);
        }

        // On the UI thread the action runs at once; from another thread it waits for the UI thread to run it.
        private static void RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread == uiThread)
            {
                action();
                return;
            }
            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim();
            Queue.Enqueue(() =>
            {
                try { action(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            });
            Wake.Set();
            done.Wait();
            error?.Throw();
        }

        // Runs the actions queued so far, then raises each timer whose interval has passed.
        private static void RunIteration()
        {
            for (int n = Queue.Count; n > 0 && Queue.TryDequeue(out var action); n--) action();
            var now = DateTime.UtcNow;
            Handler[] ticking;
            lock (Timers) ticking = Timers.Where(t => t.due <= now).ToArray();
            foreach (var t in ticking)
            {
                lock (Timers)
                {
                    // A tick raised earlier in this pass may have stopped it.
                    if (!Timers.Contains(t)) continue;
                    t.due = now + t.Interval;
                }
                t.Raise("OnElapsed", EventArgs.Empty);
            }
        }

        // Prints the box and takes the answer from HeadlessPlatform.Answers, else from standard input.
        private DialogResult Ask()
        {
            var buttons = (MessageBoxButtons)Get("Buttons", typeof(MessageBoxButtons), null);
            Console.WriteLine($"[{Get("Caption", typeof(string), null)}] {Get("Text", typeof(string), null)}");
            // An OK-only box just informs: it takes no answer.
            if (buttons == MessageBoxButtons.OK) return DialogResult.Ok;
            var choices = buttons == MessageBoxButtons.OKCancel ? new[] { DialogResult.Ok, DialogResult.Cancel }
                : buttons == MessageBoxButtons.YesNo ? new[] { DialogResult.Yes, DialogResult.No }
                : new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
            var prompt = "(" + string.Join("/", choices).ToLowerInvariant() + ") ";
            if (HeadlessPlatform.Answers.Count > 0)
            {
                var answer = HeadlessPlatform.Answers.Dequeue();
                Console.WriteLine(prompt + answer.ToString().ToLowerInvariant());
                return answer;
            }
            while (true)
            {
                Console.WriteLine(prompt);
                var line = Console.ReadLine();
                // At the end of input the box is closed, which answers as its last button does.
                if (line == null) return choices[^1];
                foreach (var c in choices)
                    if (string.Equals(line.Trim(), c.ToString(), StringComparison.OrdinalIgnoreCase)) return c;
            }
        }
    }
}
