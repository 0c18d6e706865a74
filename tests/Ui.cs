/*
 * Runs the client for tests on one background STA thread that takes work from a blocking queue,
 * and test parallelization is turned off so runs never overlap. Run writes the server folder,
 * starts the client through Program.Start as "alice", waits for loading, runs the test body, and
 * in every case then disposes the server and the main form. The other helpers select rows, click
 * context menu items, send keys, pump messages, wait on conditions, find controls and answer the
 * next modal dialog from a timer.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PELDEBEX.Client;
using PELDEBEX.Client.Framework.Scan.LogPanel.EventArgs;
using PELDEBEX.Library.BaseTreeList;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELDEBEX.Tests
{
    /// <summary>
    /// Runs the client as Program builds it, on a UI thread of its own, over a server folder made for the test.
    /// </summary>
    public sealed class Ui
    {
        /// <summary>
        /// A fresh folder per instance; each contact gets a subfolder of scan files.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "peldebex-test-" + Guid.NewGuid());
        public frmMain Main { get; private set; }
        public ctrlBaseTreeList<NewScanEventArgs> List { get; private set; }

        /// <summary>
        /// Each named file is written as a small PNG for "alice".
        /// </summary>
        public static void Run(Action<Ui> body, params string[] files)
        {
            Ui ui = new Ui();
            foreach (string file in files)
                ui.Write(file, "png");
            Run(body, ui);
        }

        public static void Run(Action<Ui> body, Ui ui)
        {
            OnUiThread(() =>
            {
                try
                {
                    // TempPath is set after Start, so fetched files land inside the test's folder.
                    ui.Main = Program.Start(ui.Folder, "alice");
                    Client.Global.Global.TempPath = Path.Combine(ui.Folder, "temp");
                    ui.Main.Show();
                    // The first ctrlBaseTreeList found under the main form, searched depth first.
                    ui.List = Find<ctrlBaseTreeList<NewScanEventArgs>>(ui.Main);
                    WaitUntil(() => Client.Global.Global.IsFinishedLoading);
                    // A further 300 ms of pumping lets work posted during loading run before the
                    // body.
                    Pump(300);
                    // Clears any error left by an earlier test's dialog answer.
                    m_answerError = null;
                    body(ui);
                    // An error raised inside a dialog answer fails the test after the body
                    // returns.
                    if (m_answerError != null)
                        throw m_answerError;
                }
                finally
                {
                    // The server is disposed before the form, with messages pumped in between so
                    // work posted at shutdown can run.
                    Client.Access.Proxy.ServerProvider.Server.Dispose();
                    Pump(300);
                    ui.Main?.Dispose();
                }
            });
        }

        /// <summary>
        /// Runs the body on the one UI thread of the test run: mono posts every WindowsFormsSynchronizationContext's
        /// messages to the thread that made the first one, as in the program, which has one UI thread.
        /// </summary>
        public static void OnUiThread(Action body)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // The caller blocks until the UI thread has run the body; an exception is carried
                // back and rethrown wrapped, with the same message.
                m_work.Add(() =>
                {
                    try
                    {
                        body();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                throw new Exception(error.Message, error);
        }

        /// <summary>
        /// Built in the static initializer, so the UI thread starts once, on first use of Ui.
        /// </summary>
        private static readonly BlockingCollection<Action> m_work = StartUiThread();

        /// <summary>What went wrong in a dialog's answer; the dialog is cancelled so that the test goes on to fail.</summary>
        private static Exception m_answerError;

        /// <summary>
        /// The thread installs a WindowsFormsSynchronizationContext before any work, is STA as the
        /// clipboard needs, is a background thread so it does not keep the process alive, and takes
        /// queued actions for the life of the process.
        /// </summary>
        private static BlockingCollection<Action> StartUiThread()
        {
            BlockingCollection<Action> work = new BlockingCollection<Action>();
            Thread thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return work;
        }

        /// <summary>Writes alice/NAME (a small PNG, or the text given) into the server folder.</summary>
        public string Write(string name, string content, string contact = "alice")
        {
            string path = Path.Combine(Folder, contact, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The content "png" is a marker for a 40 by 30 PNG; any other content is written as
            // text. The path is returned so tests can backdate the file.
            if (content == "png")
            {
                using (Bitmap bitmap = new Bitmap(40, 30))
                    bitmap.Save(path, ImageFormat.Png);
            }
            else
                File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Subjects in the list's node order.
        /// </summary>
        public string[] Subjects => List.Nodes.Select(n => (string)n.GetValue("Subject")).ToArray();

        /// <summary>
        /// Throws unless exactly one row has that subject.
        /// </summary>
        public NewScanEventArgs Args(string subject) => List.Args.Single(a => a.Scan.FileName == subject);

        /// <summary>
        /// With no subjects every row ends unselected; the pump lets selection handlers run.
        /// </summary>
        public void Select(params string[] subjects)
        {
            List.ClearSelection();
            foreach (DataGridViewRow row in List.Rows)
                row.Selected = subjects.Contains((string)row.Cells["Subject"].Value);
            Pump(100);
        }

        public ToolStripItem Button(string name) => List.ContextMenuStrip.Items[name];

        public void Click(string name)
        {
            Button(name).PerformClick();
            Pump(100);
        }

        /// <summary>Sends the key to the list as the message loop would.</summary>
        public void Key(Keys key)
        {
            // 0x100 is WM_KEYDOWN, passed through PreProcessMessage so the list's key handling
            // sees it.
            Message message = Message.Create(List.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
            List.PreProcessMessage(ref message);
            Pump(100);
        }

        public static void Pump(int ms)
        {
            // Keeps the message loop running for ms milliseconds.
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        public static void WaitUntil(Func<bool> condition, int ms = 5000)
        {
            // Checks the condition before each pump, so a condition already true returns at once;
            // it fails with "timed out" after ms, 5000 by default.
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Answers the next dialog that opens: the handler gets the form and says how it closes.
        /// </summary>
        public static string Text(Form form) => form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string ?? form.Text;

        public static System.Windows.Forms.Timer Answer(Func<Form, DialogResult?> handler)
        {
            // The timer polls every 50 ms and fires inside the modal dialog's own message loop,
            // since ShowDialog blocks the click that opened it.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += delegate
            {
                // The last open modal form is taken as the dialog to answer.
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (form == null)
                    return;
                // Disposed on the first match, so each Answer handles one dialog.
                timer.Dispose();
                // Cancel is the fallback when the handler throws, so the dialog closes and the
                // test goes on to report the error.
                DialogResult? result = DialogResult.Cancel;
                try
                {
                    result = handler(form);
                }
                catch (Exception ex)
                {
                    m_answerError = ex;
                }
                // A null answer leaves the dialog to close itself.
                if (result != null)
                    form.DialogResult = result.Value;
            };
            timer.Start();
            // Returned so the caller can dispose it when no dialog comes.
            return timer;
        }

        /// <summary>
        /// Depth first in Controls order; the first match wins, and null is returned if there is
        /// none.
        /// </summary>
        public static T Find<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T found)
                    return found;
                T inner = Find<T>(child);
                if (inner != null)
                    return inner;
            }
            return null;
        }
    }
}
