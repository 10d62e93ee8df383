using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using TordaNia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PyxiSim.Tests
{
    /// <summary>
    /// Runs the simulator's main window on one UI thread with a message loop, as the program does,
    /// and runs test code on that thread.
    /// </summary>
    public static class Ui
    {
        private static Control marshal;
        private static Thread uiThread;

        static Ui()
        {
            // Connections, timers and the test runner share the thread pool.
            ThreadPool.SetMinThreads(16, 16);
            // The UI thread must not touch Ui's statics while this constructor waits for it.
            var ready = new ManualResetEvent(false);
            Control control = null;
            PyxiSimForm form = null;
            // Windows Forms requires an STA thread.
            var thread = new Thread(() =>
            {
                // The control is created on the UI thread, so Invoke through it runs code on that
                // thread.
                control = new Control();
                control.CreateControl();
                form = new PyxiSimForm();
                form.Show();
                // Signalled before Application.Run, which blocks; queued Invoke calls are served
                // once the loop starts.
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            marshal = control;
            Form = form;
            uiThread = thread;
        }

        public static PyxiSimForm Form { get; private set; }

        public static void Run(Action action)
        {
            Run<object>(() => { action(); return null; });
        }

        public static T Run<T>(Func<T> func)
        {
            T result = default(T);
            ExceptionDispatchInfo error = null;
            // Invoke blocks until the delegate finishes and runs it directly when already on the
            // UI thread, so Run calls can nest. The exception is captured there and rethrown here
            // with its original stack trace.
            marshal.Invoke(new Action(() =>
            {
                try { result = func(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
            }));
            if (error != null)
                error.Throw();
            return result;
        }

        /// <summary>
        /// Acts on the next modal dialog whose type name contains typeName, once it is shown
        /// (call on the UI thread before the code that shows it).
        /// </summary>
        public static void WhenShown(string typeName, Action<Form> act)
        {
            // A Forms timer ticks through the UI thread's message loop, including a modal dialog's
            // loop, so it fires while ShowDialog blocks. It must be created on the UI thread.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Only visible forms count, matched by substring; the first match wins.
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name.Contains(typeName));
                if (dialog == null)
                    return;
                // Stopped before act, so act runs at most once even if the dialog stays open.
                timer.Stop();
                timer.Dispose();
                act(dialog);
            };
            timer.Start();
        }

        /// <summary>
        /// Closes the main window and ends the UI thread, so that the test process exits cleanly.
        /// </summary>
        public static void Shutdown()
        {
            Run(() =>
            {
                Form.Close();
                Form.desktopToolbar.Dispose();
                marshal.Dispose();
                // Ends the message loop started by Application.Run, so the Join below returns.
                Application.ExitThread();
            });
            uiThread.Join();
        }

        /// <summary>
        /// A private field of o or of one of its base classes.
        /// </summary>
        public static T Field<T>(object o, string name)
        {
            // Base types are walked because GetField does not return private fields declared in a
            // base class.
            for (var type = o.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (field != null)
                    return (T)field.GetValue(o);
            }
            throw new MissingFieldException(name);
        }

        /// <summary>
        /// Processes pending window messages for a while (on the UI thread).
        /// </summary>
        public static void Pump(int milliseconds)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                // DoEvents only processes messages of the calling thread, so this must run on the
                // UI thread.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}

namespace PyxiSim.Tests
{
    /// <summary>
    /// Every test class is in this collection, which shuts the UI thread down after the last test.
    /// </summary>
    [CollectionDefinition("UI")]
    public class UiCollection : ICollectionFixture<UiCollection.Fixture>
    {
        /// <summary>
        /// xUnit disposes a collection fixture after the last test in the collection.
        /// </summary>
        public class Fixture : IDisposable
        {
            public void Dispose()
            {
                Ui.Shutdown();
            }
        }
    }
}
