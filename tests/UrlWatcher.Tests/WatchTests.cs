/*
 * Drives UrlClass.CheckPage and the window's Start and Stop buttons against PageServer pages, to
 * check when a page alerts, when it stops being fetched and what an alert does. The end-to-end
 * test runs from stubs/, where mail lands in the local SMTP server's Maildir and opened pages are
 * reported on standard output, which it captures by repointing file descriptor 1. All tests share
 * the process's current folder and standard output, so they rely on the one-at-a-time setting in
 * Window.cs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace UrlWatcher.Tests
{
    public class WatchTests
    {
        /// <summary>the Maildir where the test's SMTP server keeps each message (see README)</summary>
        private const string Mailbox = "/tmp/urlwatcher-mail";

        /// <summary>
        /// Sets the page text, runs one check and returns the alert flag that check left, so each
        /// call costs exactly one fetch.
        /// </summary>
        private static bool Alerts(PageServer srv, UrlClass uc, string body)
        {
            srv.Body = body;
            uc.CheckPage();
            return uc.alert;
        }

        [Fact]
        public void CheckPage_alerts_when_the_page_contains_lacks_or_changes()
        {
            using (PageServer srv = new PageServer())
            {
                UrlClass contains = new UrlClass { url = srv.Url, srch_txt = "sale", contains_srch_txt = true };
                Assert.False(Alerts(srv, contains, "no offers"));
                Assert.True(Alerts(srv, contains, "big sale"));

                // With contains_srch_txt false the rule is reversed, and the alert comes when the
                // search text is missing.
                UrlClass lacks = new UrlClass { url = srv.Url, srch_txt = "sale" };
                Assert.False(Alerts(srv, lacks, "big sale"));
                Assert.True(Alerts(srv, lacks, "no offers"));

                // With any_change the first fetch is expected not to alert and a repeat of the
                // same text neither, while the change to version 2 alerts and, without
                // stop_after_change, leaves the page active.
                UrlClass any = new UrlClass { url = srv.Url, srch_txt = "", any_change = true };
                Assert.False(Alerts(srv, any, "version 1"));
                Assert.False(Alerts(srv, any, "version 1"));
                Assert.True(Alerts(srv, any, "version 2"));
                Assert.True(any.active);
            }
        }

        [Fact]
        public void Stop_After_Change_makes_the_page_inactive_and_it_is_not_fetched_again()
        {
            using (PageServer srv = new PageServer())
            {
                UrlClass uc = new UrlClass { url = srv.Url, srch_txt = "sale", contains_srch_txt = true, stop_after_change = true };
                Assert.False(Alerts(srv, uc, "no offers"));
                Assert.True(uc.active);
                Assert.True(Alerts(srv, uc, "big sale"));
                Assert.False(uc.active);
                // A third check on the inactive page must not fetch it, so the server has seen
                // only the two earlier requests.
                uc.CheckPage();
                Assert.Equal(2, srv.Hits);
            }
        }

        [Fact]
        public void Stop_ends_the_thread_of_an_earlier_Start_and_no_thread_keeps_the_program_open()
        {
            using (Window w = new Window(Window.NewDir()))
            {
                w.Click("_start_btn");
                // The second Start replaces thrd, so the first thread is kept here to prove that
                // Stop also ends it.
                Thread first = w.Get<Thread>("thrd");
                w.Click("_start_btn");
                // closing the window from its title bar stops no thread: it must not hold the program open
                Assert.True(w.Get<Thread>("thrd").IsBackground);
                w.Click("_stop_btn");
                Assert.True(first.Join(10000));
                Assert.True(w.Get<Thread>("thrd").Join(10000));
            }
        }

        /// <summary>
        /// dup and dup2 from the C library copy file descriptors, and here they point descriptor 1
        /// at a file and back, so a program started meanwhile writes its standard output into that
        /// file.
        /// </summary>
        [DllImport("libc")] private static extern int dup(int fd);
        [DllImport("libc")] private static extern int dup2(int fd, int fd2);

        [Fact]
        public void Start_alerts_every_address_opens_the_page_and_Stop_ends_the_thread()
        {
            // Removes settings saved by an earlier run in stubs/, so the window opens without that
            // run's pages and addresses.
            File.Delete(Path.Combine(Window.Stubs, "urlwatcher.dat"));
            string out_file = Path.Combine(Window.NewDir(), "stdout");
            // A copy of the real standard output, kept for the finally block to restore.
            int saved_out = dup(1);
            using (PageServer srv = new PageServer())
            using (Window w = new Window(Window.Stubs))
            {
                srv.Body = "big sale";
                w.Get<TextBox>("_from_email").Text = "watcher@localhost";
                w.Get<TextBox>("_smtp_server").Text = "localhost";
                // The page text already holds the search text, so with this short interval the
                // first check should alert.
                w.Get<TextBox>("_interval_tb").Text = "1";
                string[] emails = { "a@localhost", "b@localhost" };
                foreach (string email in emails)
                    w.AddEmail(email);
                w.AddPage(srv.Url, "sale", true, false, true);

                TextBox msg = w.Get<TextBox>("_msg_box");
                List<string> shown = new List<string>();
                // Records every text the message box shows, because later messages replace earlier
                // ones and the order of checking and changed is asserted below.
                msg.TextChanged += (s, e) => shown.Add(msg.Text);

                // the browser stand-in prints to the standard output it is handed
                using (FileStream fs = File.Create(out_file)) { dup2((int)fs.SafeFileHandle.DangerousGetHandle(), 1); }
                // Descriptor 1 keeps its own copy after dup2, so closing the file stream above
                // doesn't close the redirected output.
                try
                {
                    w.Click("_start_btn");
                    // DoEvents lets the window handle pending events, message box updates among
                    // them, while the test waits up to 30 seconds for a message containing
                    // changed.
                    for (Stopwatch sw = Stopwatch.StartNew(); sw.ElapsedMilliseconds < 30000 && !shown.Any(t => t.Contains("changed")); Thread.Sleep(10))
                        Application.DoEvents();
                }
                finally
                {
                    // Standard output is restored before Stop even when the wait throws, so later
                    // tests write to the real output.
                    dup2(saved_out, 1);
                    w.Click("_stop_btn");
                }

                Assert.True(w.Get<Thread>("thrd").Join(10000));
                int checking = shown.FindIndex(t => t.Contains(" checking\r\n" + srv.Url));
                // The checking message for this address must come strictly before its changed
                // message; if changed never showed, FindIndex gives -1, the range ends at -2 and
                // the assert fails.
                Assert.InRange(checking, 0, shown.FindIndex(t => t.Contains(srv.Url + " \r\nchanged")) - 1);

                // Reads every message the SMTP server filed under new/ and keeps those whose
                // subject names this page's alert.
                string[] mails = Directory.GetFiles(Path.Combine(Mailbox, "new")).Select(File.ReadAllText)
                                          .Where(m => m.Contains("Subject: " + srv.Url + " alert")).ToArray();
                // Every listed address must have got such a message, since an address with none
                // drops out of the filtered sequence and the comparison fails.
                Assert.Equal(emails, emails.Where(e => mails.Any(m => m.Contains("To: " + e))));

                // The page is opened by a separate program whose output can come after the alert,
                // so the file is polled for up to 10 seconds before the check.
                for (Stopwatch sw = Stopwatch.StartNew(); sw.ElapsedMilliseconds < 10000 && !File.ReadAllText(out_file).Contains(srv.Url); Thread.Sleep(50)) { }
                Assert.Contains("iexplore.exe: opening " + srv.Url, File.ReadAllText(out_file));
            }
        }
    }
}
