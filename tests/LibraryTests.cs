/*
 * Tests client library parts directly: the worker base class in a plain run, in a run with a
 * progress window and cancellation, and in a background run; the module event and action registry;
 * language lookup and change notice; moving a file into the temp folder; and size formatting.
 * Tests that open forms or need message delivery run their body on the shared UI thread through
 * Ui.OnUiThread. The registry and LanguageService are static, so the language test sets the
 * language back to "en" for the tests that follow.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Common;
using Xunit;

namespace PELDEBEX.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Body can be swapped by each test and doubles its input by default, and _RunAfter sets
        /// After and adds one, so a full run of 3 gives 3 * 2 + 1 = 7; Progress reports step
        /// current of 10.
        /// </summary>
        private class Worker : AsyncWorker<int, int>
        {
            public Func<int, int> Body = p => p * 2;
            public bool After;
            protected override int _Run(int param) => Body(param);
            protected override int _RunAfter(int param) { After = true; return param + 1; }
            public void Progress(long current) => OnWorkerProgress(current, 10, "step");
        }

        /// <summary>
        /// True while any frmProgress is open, which tells whether a run has shown its progress
        /// window.
        /// </summary>
        private static bool ProgressOpen => Application.OpenForms.OfType<frmProgress>().Any();

        [Fact]
        public void RunPassesTheResultThroughRunAfterAndAnExceptionToTheCaller()
        {
            Worker worker = new Worker();
            // Body doubles 3 to 6 and _RunAfter adds one, so 7 shows that Run hands _Run's result
            // on through _RunAfter.
            Assert.Equal(7, worker.Run(3));
            worker.Body = p => throw new InvalidOperationException("broken");
            // The exception reaches the caller with its own type and message, not wrapped.
            Assert.Equal("broken", Assert.Throws<InvalidOperationException>(() => worker.Run(1)).Message);
        }

        [Fact]
        public void ProgressWindowOpensOnlyWhenAskedAndOnceProgressIsReportedAndCancelStopsTheRun()
        {
            Ui.OnUiThread(() =>
            {
                Worker worker = new Worker();
                bool before = true, during = false;
                // before is read ahead of the first progress report and during just after it, so
                // the asserts can tell whether the window waits for progress.
                worker.Body = p => { before = ProgressOpen; worker.Progress(1); during = ProgressOpen; return p; };
                // With the second argument true, the window is expected to be absent before
                // progress, present after it, and closed again once Run returns.
                worker.Run(1, true, false, null);
                Assert.False(before);
                Assert.True(during);
                Assert.False(ProgressOpen);
                // With the second argument false, the same body never sees a window, so during
                // stays false.
                worker.Run(1, false, false, null);
                Assert.False(during);

                worker.After = false;
                // The body reports progress so the window exists, presses its cancel button, then
                // fails as a stopped transfer would.
                worker.Body = p =>
                {
                    worker.Progress(1);
                    ((Button)Application.OpenForms.OfType<frmProgress>().Single().Controls["m_btnCancel"]).PerformClick();
                    throw new IOException("transfer stopped");
                };
                // With both flags true, the cancelled run is expected to give default(int), 0,
                // without throwing, and to skip _RunAfter.
                Assert.Equal(0, worker.Run(5, true, true, null));
                Assert.False(worker.After);
            });
        }

        [Fact]
        public void BeginRunDeliversCompletionAndExceptionOnTheStartingThread()
        {
            Ui.OnUiThread(() =>
            {
                int ui = Thread.CurrentThread.ManagedThreadId;
                // A failing thread check inside the body ends the run as a failure, so result
                // becomes -1 and the later assert fails.
                Worker worker = new Worker { Body = p => { Assert.NotEqual(ui, Thread.CurrentThread.ManagedThreadId); return p * 2; } };
                int? result = null, thread = null;
                Exception error = null;
                // A failed completion maps to -1, and the thread that delivers the event is
                // recorded.
                worker.WorkerCompleted += (s, ok, ret) => { result = ok ? ret : -1; thread = Thread.CurrentThread.ManagedThreadId; };
                worker.WorkerException += (s, ex) => error = ex;
                // 4 doubled is 8, plus one from _RunAfter gives the 9 expected below.
                worker.BeginRun(4, false, false, null);
                // WaitUntil pumps messages, which the completion posted back to the UI thread
                // needs in order to arrive.
                Ui.WaitUntil(() => result != null);
                Assert.Equal(9, result);
                Assert.Equal(ui, thread);

                result = null;
                worker.Body = p => throw new InvalidOperationException("broken");
                worker.BeginRun(4, false, false, null);
                Ui.WaitUntil(() => result != null);
                // A failure comes as completion with false plus WorkerException carrying the
                // original exception.
                Assert.Equal(-1, result);
                Assert.Equal("broken", error.Message);
                Assert.False(worker.InProgress);
            });
        }

        /// <summary>
        /// Records the key it is asked for and returns the given args, so the test can see an
        /// action reached it.
        /// </summary>
        private class Module : IModule
        {
            public string Key;
            public System.EventArgs PerformAction(string key, object sender, System.EventArgs e) { Key = key; return e; }
        }

        [Fact]
        public void EventsReachOnlyTheHandlersStillAddedAndActionsOnlyARegisteredModule()
        {
            string calls = "";
            EventModuleHandler first = (k, s, e) => { calls += "1"; return null; };
            EventModuleHandler second = (k, s, e) => { calls += "2"; return null; };
            Events.AddSupportedEvent("Test.Module", "Test.Key", first);
            Events.AddSupportedEvent("Test.Module", "Test.Key", second);
            Events.RemoveSupportedEvent("Test.Module", "Test.Key", first);
            // first was removed before raising, so only second runs and calls is "2".
            ModuleInfoCollection.InstanceOf()["Test.Module"].RaiseEvent("Test.Key", this, System.EventArgs.Empty);
            Assert.Equal("2", calls);

            // An action for a module name that was never registered gives null.
            Assert.Null(Actions.PerformAction("Test.Missing", "Test.Key", this, System.EventArgs.Empty));
            Module module = new Module();
            // Making the module the primary module of "Test.Module" is what lets Actions reach it.
            ModuleInfoCollection.InstanceOf()["Test.Module"].PrimaryModule = module;
            Assert.Same(System.EventArgs.Empty, Actions.PerformAction("Test.Module", "Test.Key", this, System.EventArgs.Empty));
            Assert.Equal("Test.Key", module.Key);
        }

        [Fact]
        public void LanguageServiceGivesTheTextOrTheKeyAndTellsOfANewLanguage()
        {
            Assert.Equal("&Delete", LanguageService.GetString("Common.Menu.Delete"));
            // The argument 3 is formatted into the message text.
            Assert.Equal("Delete the 3 selected scans?", LanguageService.GetString("Message.Scan.1", 3));
            // A key with no text gives back the key itself.
            Assert.Equal("No.Such.Key", LanguageService.GetString("No.Such.Key"));
            string told = null;
            LanguageChangedDlg handler = (s, language) => told = language;
            LanguageService.OnLanguageChanged += handler;
            // The handler is removed before switching back to "en", so told keeps "en-GB", and the
            // switch back restores the language other tests expect.
            LanguageService.Language = "en-GB";
            LanguageService.OnLanguageChanged -= handler;
            LanguageService.Language = "en";
            Assert.Equal("en-GB", told);
        }

        [Fact]
        public void MovePathReplacesAFileOfTheSameName()
        {
            // A unique folder per run keeps test files apart.
            string folder = Path.Combine(Path.GetTempPath(), "peldebex-test-" + Guid.NewGuid());
            // MovePath puts a file under TempPath in a folder named for the item type, here
            // temp/Scan.
            Client.Global.Global.TempPath = Path.Combine(folder, "temp");
            Directory.CreateDirectory(Path.Combine(folder, "temp", "Scan"));
            // A stale file of the same name already sits at the target.
            File.WriteAllText(Path.Combine(folder, "temp", "Scan", "a.png"), "old");
            string source = Path.Combine(folder, "a.png");
            File.WriteAllText(source, "new");

            string moved = Library.ClientLibrary.Disk.MovePath(ItemType.Scan, source);

            Assert.Equal(Path.Combine(folder, "temp", "Scan", "a.png"), moved);
            Assert.Equal("new", File.ReadAllText(moved));
            Assert.False(File.Exists(source));
        }

        [Fact]
        public void FormatSizeUsesTheLargestUnitThatKeepsOneOrMore()
        {
            // 1023 is below 1024 and stays in bytes; 1536 / 1024 = 1.5 gives KB; 5 * 1024 * 1024
            // bytes is exactly 5 MB.
            Assert.Equal("0 B", Format.FormatSize(0));
            Assert.Equal("1023 B", Format.FormatSize(1023));
            Assert.Equal("1.5 KB", Format.FormatSize(1536));
            Assert.Equal("5 MB", Format.FormatSize(5L * 1024 * 1024));
        }
    }
}
