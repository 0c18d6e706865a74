/*
 * Drives the scan panel end to end: each test writes files into a server folder for the contact
 * "alice" (sometimes also "bob"), starts the client through Ui.Run, then works the list and its
 * context menu as a user would. Results are checked in the grid, the window title, dialogs, the
 * temp folder, the clipboard and the server's ScanDB. A dialog is answered with Ui.Answer before
 * the action that opens it, because a modal dialog blocks the click until it closes. Changes on
 * the server side are made by writing, deleting or moving files in the folder and awaited with
 * Ui.WaitUntil.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Client.Framework.DragDrop;
using PELDEBEX.Client.Framework.Scan.LogPanel.EventArgs;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Scan.LogPanel;
using PELDEBEX.Client.Scan.Preview;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Scan;
using Xunit;
using Global = PELDEBEX.Client.Global.Global;

namespace PELDEBEX.Tests
{
    /// <summary>One test per job of the panel, each through the client as Program builds it.</summary>
    public class PanelTests
    {
        /// <summary>
        /// Business card XML whose TempLoc is filled through string.Format with the card's image
        /// path; tests that pass "none.png" point it at a file that does not exist.
        /// </summary>
        private const string Card = "<CardDetail><BusinessCards><CardItem><TempLoc>{0}</TempLoc><Name>Jane Example</Name>"
            + "<Company>Example Ltd.</Company></CardItem></BusinessCards></CardDetail>";

        /// <summary>
        /// Reads every scan of the signed-in user from DateTime.MinValue on and picks the one with
        /// the file name, or null once it is removed on the server.
        /// </summary>
        private static ScanUser OnServer(string subject) =>
            ServerProvider.Server.ScanDB.ReadAll(Global.LoginUserId, DateTime.MinValue).SingleOrDefault(s => s.FileName == subject);

        /// <summary>
        /// The image of the first PictureBox found inside the preview control.
        /// </summary>
        private static Image Preview(Ui ui) => Ui.Find<PictureBox>(Ui.Find<ctrlScanPreview>(ui.Main)).Image;

        /// <summary>
        /// Reading FormattedValue makes the grid raise CellFormatting for that cell, and the
        /// handler catches the font the panel sets for the row; it is removed again so later
        /// formatting is not caught.
        /// </summary>
        private static bool Bold(Ui ui, string subject)
        {
            DataGridViewRow row = ui.List.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["Subject"].Value == subject);
            Font font = null;
            DataGridViewCellFormattingEventHandler handler = (s, e) => { if (e.RowIndex == row.Index) font = e.CellStyle.Font; };
            ui.List.CellFormatting += handler;
            object unused = row.Cells["Subject"].FormattedValue;
            ui.List.CellFormatting -= handler;
            return font != null && font.Bold;
        }

        [Fact]
        public void ListLoadsTheSignedInContactsScansNewestFirst()
        {
            Ui ui = new Ui();
            // Backdating old.png by an hour gives the two scans distinct received times for the
            // newest-first order; bobs.png belongs to another contact and must stay out.
            File.SetLastWriteTimeUtc(ui.Write("old.png", "png"), DateTime.UtcNow.AddHours(-1));
            ui.Write("new.png", "png");
            ui.Write("bobs.png", "png", "bob");
            Ui.Run(u =>
            {
                Assert.Equal(new[] { "new.png", "old.png" }, u.Subjects);
                string[] shown = ((DataGridView)u.List).Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Select(c => c.HeaderText).ToArray();
                // Only the visible columns are compared; the first has a blank header.
                Assert.Equal(new[] { " ", "Subject", "Size", "Received" }, shown);
                // The newest row holds the focus after loading.
                Assert.Equal("new.png", u.List.FocusedArgs.Scan.FileName);
                // Both scans start unread, so the title counts 2.
                Assert.Equal("PELDEBEX - Scans (2 unread)", u.Main.Text);
            }, ui);
        }

        [Fact]
        public void FocusedImageAndBusinessCardArePreviewed()
        {
            Ui ui = new Ui();
            // The card's image lies outside the contact folder, so it is not listed as a scan of
            // its own.
            string image = Path.Combine(ui.Folder, "card-image.png");
            ui.Write("a.png", "png");
            Directory.CreateDirectory(ui.Folder);
            using (Bitmap bitmap = new Bitmap(90, 54))
                bitmap.Save(image);
            // The card is backdated so that a.png is newest and previewed first.
            File.SetLastWriteTimeUtc(ui.Write("card.xml", string.Format(Card, image)), DateTime.UtcNow.AddHours(-1));
            Ui.Run(u =>
            {
                Ui.WaitUntil(() => Preview(u) != null);
                // The first preview is the 40 by 30 PNG that Write makes; focusing the second
                // node, the card, shows the 90-wide image its TempLoc names.
                Assert.Equal(new Size(40, 30), Preview(u).Size);
                u.List.FocusedNode = u.List.Nodes[1];
                Ui.WaitUntil(() => Preview(u)?.Width == 90);
            }, ui);
        }

        [Fact]
        public void OpenFetchesIntoTheTempFolderAndShowsTheLaunchFailure()
        {
            Ui.Run(ui =>
            {
                ui.Select("a b.png");
                // The second open replaces the file of the first.
                for (int i = 0; i < 2; i++)
                {
                    string text = null;
                    // The test expects a dialog after the fetch; text joins its message and
                    // caption, and the caption must be "Scan".
                    Ui.Answer(f => { text = Ui.Text(f) + "|" + f.Text; return DialogResult.OK; });
                    ui.Click("m_mnuOpen");
                    Assert.True(File.Exists(Path.Combine(Global.TempPath, "a b.png")));
                    Assert.EndsWith("|Scan", text);
                }
            }, "a b.png");
        }

        [Fact]
        public void CopyPutsTheFilesOnTheClipboard()
        {
            Ui.Run(ui =>
            {
                ui.Select("a.png", "b.png");
                // The first copy fetches the files; the second copy, over files already fetched,
                // must raise no dialog, and disposing the returned timer keeps the unused answer
                // from catching a later dialog.
                ui.Click("m_mnuCopy");
                string error = null;
                using (Ui.Answer(f => { error = Ui.Text(f); return DialogResult.OK; }))
                    ui.Click("m_mnuCopy");
                Assert.Null(error);
                IDataObject data = Clipboard.GetDataObject();
                string[] files = (string[])data.GetData(DataFormats.FileDrop);
                // The clipboard holds full paths of the fetched files, so only their names are
                // compared, sorted.
                Assert.Equal(new[] { "a.png", "b.png" }, files.Select(Path.GetFileName).OrderBy(f => f));
                Assert.All(files, f => Assert.True(File.Exists(f)));
            }, "a.png", "b.png");
        }

        [Fact]
        public void DeleteAsksOnlyFromTheThresholdOnAndRemovesOnTheServer()
        {
            Ui.Run(ui =>
            {
                ui.Select("a.png");
                // One selected scan is removed without a question; no answer is armed, so a dialog
                // here would block the click.
                ui.Click("m_mnuRemove");
                Assert.Equal(new[] { "c.png", "b.png" }, ui.Subjects.OrderByDescending(s => s));
                Assert.Null(OnServer("a.png"));

                ui.Select("b.png", "c.png");
                string question = null;
                // Two selected scans bring the question, and No keeps both.
                Ui.Answer(f => { question = Ui.Text(f); return DialogResult.No; });
                ui.Click("m_mnuRemove");
                Assert.Equal("Delete the 2 selected scans?", question);
                Assert.Equal(2, ui.Subjects.Length);

                Ui.Answer(f => DialogResult.Yes);
                ui.Click("m_mnuRemove");
                Assert.Empty(ui.Subjects);
                Assert.Null(OnServer("b.png"));
            }, "a.png", "b.png", "c.png");
        }

        [Fact]
        public void PopulateSavesTheCardOrKeepsTheDialogOpenOrCancels()
        {
            Ui ui = new Ui();
            // The card names an image that does not exist.
            ui.Write("card.xml", string.Format(Card, "none.png"));
            Ui.Run(u =>
            {
                string book = Path.Combine(u.Folder, "addressbook.xml");
                u.Select("card.xml");
                // Cancel writes no address book and keeps the card.
                Ui.Answer(f => DialogResult.Cancel);
                u.Click("m_mnuPopulate");
                Assert.False(File.Exists(book));
                Assert.Single(u.Subjects);

                string warning = null;
                // The handler checks the name taken from the card, blanks it, arms an answer for
                // the warning the accept raises, and checks the dialog stays open; a real name
                // then closes it through the accept button, so returning null leaves DialogResult
                // alone.
                Ui.Answer(f =>
                {
                    TextBox name = Ui.Find<TextBox>(f);
                    Assert.Equal("Jane Example", name.Text);
                    name.Text = " ";
                    Ui.Answer(m => { warning = Ui.Text(m); return DialogResult.OK; });
                    f.AcceptButton.PerformClick();
                    Assert.True(f.Visible);
                    name.Text = "Jane Doe";
                    f.AcceptButton.PerformClick();
                    return null;
                });
                u.Click("m_mnuPopulate");
                Assert.Equal("An address book entry needs a name.", warning);
                // Saving writes the entry to addressbook.xml and removes the card from the list
                // and the server.
                Assert.Contains("Jane Doe", File.ReadAllText(book));
                Assert.Empty(u.Subjects);
                Assert.Null(OnServer("card.xml"));
            }, ui);
        }

        [Fact]
        public void MarkReadAndUnreadChangeBoldServerStateAndUnreadCount()
        {
            Ui.Run(ui =>
            {
                // Unread rows are drawn bold.
                Assert.True(Bold(ui, "a.png"));
                ui.Select("a.png");
                ui.Click("m_mnuMarkRead");
                Assert.False(Bold(ui, "a.png"));
                // Marking read reaches the server's per-user state as well as the row.
                Assert.True(OnServer("a.png").ItemNewIsRead);
                Assert.Equal("PELDEBEX - Scans (1 unread)", ui.Main.Text);

                ui.Select("b.png");
                ui.Select("a.png");
                ui.Click("m_mnuMarkUnread");
                Assert.True(Bold(ui, "a.png"));
                Assert.False(OnServer("a.png").ItemNewIsRead);
                Assert.Equal("PELDEBEX - Scans (2 unread)", ui.Main.Text);

                // Marking both together brings the count to 0.
                ui.Select("a.png", "b.png");
                ui.Click("m_mnuMarkRead");
                Assert.False(Bold(ui, "a.png") || Bold(ui, "b.png"));
                Assert.True(OnServer("a.png").ItemNewIsRead && OnServer("b.png").ItemNewIsRead);
                Assert.Equal("PELDEBEX - Scans (0 unread)", ui.Main.Text);
            }, "a.png", "b.png");
        }

        [Fact]
        public void CommentIsHiddenByTheLicenceAndItsWorkerStoresTheComment()
        {
            Ui.Run(ui =>
            {
                ui.Select("a.png");
                // ClientLicense.IsEnabled returns false for every feature, so the Comment item is
                // hidden and the worker is run directly below.
                Assert.False(ui.Button("m_mnuComment").Available);
                Ui.Answer(f => DialogResult.Cancel);
                // Cancelling the comment dialog gives an empty result and stores nothing.
                Assert.Empty(new CommentWorker(ui.List).Run(ui.List.SelectionArgs, true, true, Global.FrmMain));
                Assert.Null(OnServer("a.png").Comment);
                // The answer types the comment into the dialog's text box before closing it with
                // OK.
                Ui.Answer(f => { Ui.Find<TextBox>(f).Text = "checked"; return DialogResult.OK; });
                IList<Library.BaseWorker.CommentReturnArgs> ret = new CommentWorker(ui.List).Run(ui.List.SelectionArgs, true, true, Global.FrmMain);
                Assert.Equal("checked", ret.Single().Comment);
                Assert.Equal("checked", OnServer("a.png").Comment);
                // The list's own args for a.png receive the new comment id.
                Assert.NotEqual(Guid.Empty, ui.Args("a.png").CommentId);
            }, "a.png");
        }

        [Fact]
        public void EnterOpensAndDeleteRemoves()
        {
            Ui.Run(ui =>
            {
                ui.Select("a.png");
                string text = null;
                Ui.Answer(f => { text = Ui.Text(f); return DialogResult.OK; });
                // Enter opens the scan, with its dialog and the fetched file; Delete then removes
                // the only scan without a question.
                ui.Key(Keys.Enter);
                Assert.NotNull(text);
                Assert.True(File.Exists(Path.Combine(Global.TempPath, "a.png")));
                ui.Key(Keys.Delete);
                Assert.Empty(ui.Subjects);
            }, "a.png");
        }

        [Fact]
        public void MenuStateFollowsTheSelection()
        {
            Ui ui = new Ui();
            ui.Write("card.xml", string.Format(Card, "none.png"));
            ui.Write("a.png", "png");
            ui.Write("b.png", "png");
            Ui.Run(u =>
            {
                // state gives one digit per item in this order, 1 for enabled.
                string[] items = { "m_mnuOpen", "m_mnuCopy", "m_mnuRemove", "m_mnuPopulate", "m_mnuMarkRead", "m_mnuMarkUnread" };
                Func<string> state = () => string.Concat(items.Select(i => u.Button(i).Enabled ? "1" : "0"));
                u.Select();
                Assert.Equal("000000", state());
                u.Select("a.png");
                // An unread image enables open, copy, remove and mark read, but not populate or
                // mark unread.
                Assert.Equal("111010", state());
                u.Select("card.xml");
                // A card also enables populate.
                Assert.Equal("111110", state());
                // Marking b.png read in the list gives a mixed selection, which enables both mark
                // read and mark unread.
                u.Args("b.png").IsRead = true;
                u.Select("a.png", "b.png");
                Assert.Equal("111011", state());
            }, ui);
        }

        [Fact]
        public void NewScanIsAddedAndFetchedInTheBackground()
        {
            Ui.Run(ui =>
            {
                // bobs.png is written for another contact and must never join the list.
                ui.Write("bobs.png", "png", "bob");
                ui.Write("new.png", "png");
                Ui.WaitUntil(() => ui.Subjects.Contains("new.png"));
                // IsRead is awaited because the BinaryFilePath update also marks the scan read, as
                // the ItemUpdated test shows, so the fetched file should exist by then.
                Ui.WaitUntil(() => ui.Args("new.png").IsRead);
                Assert.True(File.Exists(ui.Args("new.png").BinaryFilePath));
                Assert.DoesNotContain("bobs.png", ui.Subjects);
            }, "a.png");
        }

        [Fact]
        public void ScanRemovedOnTheServerLeavesTheList()
        {
            Ui.Run(ui =>
            {
                // Deleting the file in the contact folder removes the scan on the server side, and
                // the list follows.
                File.Delete(Path.Combine(ui.Folder, "alice", "a.png"));
                Ui.WaitUntil(() => ui.Subjects.SequenceEqual(new[] { "b.png" }));
            }, "a.png", "b.png");
        }

        [Fact]
        public void ReconnectReloadsTheList()
        {
            Ui.Run(ui =>
            {
                // Moving the folder away cuts the server off for a while; a scan added meanwhile
                // must appear once the folder is back, which needs a reload of the list.
                Directory.Move(ui.Folder, ui.Folder + ".away");
                Ui.Pump(600);
                File.WriteAllBytes(Path.Combine(ui.Folder + ".away", "alice", "later.png"), File.ReadAllBytes(Path.Combine(ui.Folder + ".away", "alice", "a.png")));
                Directory.Move(ui.Folder + ".away", ui.Folder);
                Ui.WaitUntil(() => ui.Subjects.Contains("later.png"));
                Assert.Equal(2, ui.Subjects.Length);
            }, "a.png");
        }

        [Fact]
        public void ItemUpdatedFromAnotherSenderIsApplied()
        {
            Ui.Run(ui =>
            {
                NewScanEventArgs log = ui.Args("a.png");
                // A copy of the row's scan with a new comment id, a fetched path and IsKnown set,
                // carried by the raised event.
                NewScanEventArgs pass = new NewScanEventArgs(new Scan(log.Scan) { CommentId = Guid.NewGuid() }, true, log.Timestamp)
                {
                    BinaryFilePath = "/fetched/a.png",
                    IsKnown = true
                };
                // Raises ItemUpdated on the default module with the given update type and sender.
                Action<ItemUpdatedType, object> raise = (type, sender) => ModuleInfoCollection.DefaultModule.RaiseEvent(
                    "Default.EventKeys.ItemUpdated", sender, new ItemUpdatedEventArgs<NewScanEventArgs>(type, new List<NewScanEventArgs> { pass }));

                // The same update sent by the list itself is ignored; from any other sender it is
                // applied.
                raise(ItemUpdatedType.Read, ui.List);
                Assert.False(log.IsRead);
                raise(ItemUpdatedType.Read, this);
                Assert.True(log.IsRead);
                raise(ItemUpdatedType.Comment, this);
                Assert.Equal(pass.CommentId, log.CommentId);
                raise(ItemUpdatedType.Known, this);
                Assert.True(log.IsKnown);
                // IsRead is cleared first so the next assert shows that a BinaryFilePath update
                // also marks the scan read.
                log.IsRead = false;
                raise(ItemUpdatedType.BinaryFilePath, this);
                Assert.Equal("/fetched/a.png", log.BinaryFilePath);
                Assert.True(log.IsRead);
            }, "a.png");
        }

        [Fact]
        public void NewLanguageSetsTheTextsAgain()
        {
            Ui.Run(ui =>
            {
                // Overwriting the texts and then setting the language, here to "en", shows the
                // panel sets its texts again on the change.
                ui.List.Columns["Subject"].Caption = "x";
                ui.Button("m_mnuOpen").Text = "x";
                LanguageService.Language = "en";
                Assert.Equal("Subject", ui.List.Columns["Subject"].Caption);
                Assert.Equal("&Open", ui.Button("m_mnuOpen").Text);
            }, "a.png");
        }
    }
}
