/*
 * Hosts the program for a test. The constructor runs the program's private Main by reflection on a
 * background STA thread and returns once MainForm.CurrentInstance is visible. Tests then act on
 * the UI thread through Do, Get and Call, which post work with BeginInvoke and block until it
 * ends. A timer polls the open forms: each new modal dialog is recorded in Dialogs, then handed on
 * its own thread to the next queued answer or to Dialog.Default. Answers therefore have to be
 * queued before the call that opens the dialog.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace VallaRio.Tests
{
    /// <summary>
    /// Runs the program as its Main starts it, on an STA thread of its own, and answers the
    /// modal dialogs it opens: each one is handed to the next queued answer, or closed with
    /// its default button when none is queued. Every dialog shown is recorded.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        /// <summary>
        /// A shared limit for start-up, each UI action, each WaitFor and the final join.
        /// </summary>
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(90);

        /// <summary>
        /// Consumed in queue order, one per dialog, whatever kind of dialog it is.
        /// </summary>
        private readonly ConcurrentQueue<Func<Form, bool>> answers = new ConcurrentQueue<Func<Form, bool>>();
        /// <summary>
        /// Forms already passed to Handle. The timer sees an open dialog on many ticks, and this
        /// set keeps it to one answer; it is locked because timer callbacks can overlap.
        /// </summary>
        private readonly HashSet<Form> handled = new HashSet<Form>();
        private readonly System.Threading.Timer watcher;
        private readonly Thread uiThread;
        private Exception mainException;

        /// <summary>"title: message" of each message box, the title of every other dialog.</summary>
        public readonly List<string> Dialogs = new List<string>();

        public MainForm Form { get; private set; }

        public AppSession(params string[] args)
        {
            var shown = new ManualResetEventSlim();
            Application.Idle += OnIdle;
            // Removes itself once the window is visible, so shown is set only once per session.
            void OnIdle(object sender, EventArgs e)
            {
                if (MainForm.CurrentInstance != null && MainForm.CurrentInstance.Visible)
                {
                    Application.Idle -= OnIdle;
                    shown.Set();
                }
            }

            this.uiThread = new Thread(() =>
            {
                try
                {
                    typeof(MainForm).Assembly.GetType("VallaRio.Program")
                        .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic)
                        .Invoke(null, new object[] { args });
                }
                catch (Exception ex)
                {
                    // Setting shown here ends the wait below at once instead of after the full
                    // timeout.
                    this.mainException = ex;
                    shown.Set();
                }
            });
            this.uiThread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the test process alive if the program never exits.
            this.uiThread.IsBackground = true;
            // The first poll comes after 100 ms, then one every 50 ms, on a thread-pool thread.
            this.watcher = new System.Threading.Timer(_ => this.Watch(), null, 100, 50);
            this.uiThread.Start();

            Assert.True(shown.Wait(Timeout), "the main window did not open");
            if (this.mainException != null)
                throw new Exception("Main failed", this.mainException);
            this.Form = MainForm.CurrentInstance;
        }

        /// <summary>Queues an answer for the next dialog that opens.</summary>
        public AppSession Answer(Func<Form, bool> answer)
        {
            this.answers.Enqueue(answer);
            return this;
        }

        public AppSession Reply(DialogResult result) => Answer(Dialog.Reply(result));

        /// <summary>Runs action on the UI thread and waits for it, dialogs included.</summary>
        public void Do(Action action)
        {
            var result = this.Form.BeginInvoke(action);
            Assert.True(result.AsyncWaitHandle.WaitOne(Timeout), "the action did not finish");
            // EndInvoke rethrows on the test thread any exception the action threw.
            this.Form.EndInvoke(result);
        }

        public T Get<T>(Func<T> function)
        {
            T value = default(T);
            Do(() => value = function());
            return value;
        }

        /// <summary>Calls one of the main window's private event handlers.</summary>
        public void Call(string handler)
        {
            Call(handler, EventArgs.Empty);
        }

        public void Call(string handler, EventArgs args, object sender = null)
        {
            var method = typeof(MainForm).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            Assert.NotNull(method);
            Do(() =>
            {
                try
                {
                    // The handlers take (sender, EventArgs); sender defaults to the main window.
                    method.Invoke(this.Form, new object[] { sender ?? this.Form, args });
                }
                catch (TargetInvocationException ex)
                {
                    // Unwrapped so the test reports the handler's own exception together with the
                    // handler's name.
                    throw new Exception(handler + " failed", ex.InnerException);
                }
            });
        }

        public T Field<T>(string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this.Form);
        }

        /// <summary>Waits until condition holds on the UI thread.</summary>
        public void WaitFor(Func<bool> condition, string what)
        {
            var deadline = DateTime.Now + Timeout;
            while (!Get(condition))
            {
                // Polls every 50 ms, and fails once the 90-second timeout passes without the
                // condition holding.
                Assert.True(DateTime.Now < deadline, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        public bool Saw(string text) => this.Dialogs.ToArray().Any(dialog => dialog.Contains(text));

        private void Watch()
        {
            Form[] forms;
            try
            {
                // OpenForms can change while this thread copies it; the round is then skipped and
                // the next tick retries.
                forms = Application.OpenForms.Cast<Form>().ToArray();
            }
            catch (InvalidOperationException)
            {
                return;
            }
            foreach (var form in forms)
            {
                // Progress dialogs are left to close by themselves, and a form without a handle
                // cannot take BeginInvoke yet.
                if (!form.Modal || !form.Visible || form is ObroVel.ProgressDialog || !form.IsHandleCreated)
                    continue;
                lock (this.handled)
                {
                    if (!this.handled.Add(form))
                        continue;
                }
                form.BeginInvoke(new Action(() => this.Handle(form)));
            }
        }

        private void Handle(Form form)
        {
            lock (this.Dialogs)
                this.Dialogs.Add(Dialog.Describe(form));
            if (Environment.GetEnvironmentVariable("VALLARIO_TEST_TRACE") != null)
                Console.Error.WriteLine("dialog: " + Dialog.Describe(form));
            Func<Form, bool> answer;
            // An answer that returns false, because the dialog is of the wrong kind, is still used
            // up, and the dialog gets its default instead.
            if (this.answers.TryDequeue(out answer) && answer(form))
                return;
            Dialog.Default(form);
        }

        public void Dispose()
        {
            // Closes the window only while it is still running; if Main failed or exited, there is
            // nothing to close.
            if (this.Form != null && this.Form.IsHandleCreated && this.uiThread.IsAlive)
            {
                // "Save the modified project?" is answered No unless a test queued otherwise.
                this.Answer(Dialog.Reply(DialogResult.No));
                this.Form.BeginInvoke(new Action(() => this.Form.Close()));
            }
            // The watcher is disposed after the join, so dialogs raised while the program closes
            // are still answered.
            this.uiThread.Join(Timeout);
            this.watcher.Dispose();
        }
    }
}
