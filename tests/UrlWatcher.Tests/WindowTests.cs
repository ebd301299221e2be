/*
 * Checks the settings file round trip and the window's handling of pages, addresses and options,
 * each test working in a fresh temporary start folder. SaveSettings writes every option away from
 * its default, so a value lost in saving, loading or display shows up as a mismatch. State is read
 * back through Window's reflection helpers and UrlWatcherData's fields.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace UrlWatcher.Tests
{
    public class WindowTests
    {
        /// <summary>writes urlwatcher.dat in dir with each option away from its default</summary>
        private static void SaveSettings(string dir)
        {
            UrlWatcherData d = new UrlWatcherData();
            d.play_audio = d.beep = d.status_report = true;
            d.open_page = false;
            d.audio_file = "alert.wav";
            d.from_email = "watcher@localhost";
            d.smtp_server = "localhost";
            d.interval = 42;
            d.emails.Add("a@localhost");
            d.emails.Add("b@localhost");
            // The page's run state is also set away from its fresh values (alert true, active
            // false, first_run false), so the load test can show that it is reset.
            d.pages.Add(new UrlClass { url = "http://127.0.0.1/a", srch_txt = "sold out", content = "old page", contains_srch_txt = true,
                                       any_change = true, stop_after_change = true, alert = true, active = false, first_run = false });
            d.SaveFile(Path.Combine(dir, "urlwatcher.dat"));
        }

        [Fact]
        public void SaveFile_LoadFile_keep_settings_and_reset_page_state()
        {
            string dir = Window.NewDir();
            SaveSettings(dir);
            UrlWatcherData r = new UrlWatcherData();
            // LoadFile reports success with true for an existing file.
            Assert.True(r.LoadFile(Path.Combine(dir, "urlwatcher.dat")));
            Assert.Equal(new object[] { true, "alert.wav", true, "watcher@localhost", "localhost", false, 42, true },
                         new object[] { r.play_audio, r.audio_file, r.beep, r.from_email, r.smtp_server, r.open_page, r.interval, r.status_report });
            Assert.Equal(new object[] { "a@localhost", "b@localhost" }, r.emails.ToArray());
            UrlClass p = (UrlClass)r.pages[0];
            Assert.Equal(new object[] { "http://127.0.0.1/a", "sold out", "old page", true, true, true },
                         new object[] { p.url, p.srch_txt, p.content, p.contains_srch_txt, p.any_change, p.stop_after_change });
            // Run state isn't kept: after loading, alert is false and active and first_run are
            // true, whatever was saved.
            Assert.Equal(new[] { false, true, true }, new[] { p.alert, p.active, p.first_run });
            // A missing file makes LoadFile return false rather than throw.
            Assert.False(new UrlWatcherData().LoadFile(Path.Combine(dir, "none.dat")));
        }

        [Fact]
        public void Window_shows_the_settings_of_its_start_folder()
        {
            string dir = Window.NewDir();
            SaveSettings(dir);
            using (Window w = new Window(dir))
            {
                // The list shows each page by its url and the addresses in saved order.
                Assert.Equal(new object[] { "http://127.0.0.1/a" }, w.Get<ListBox>("_url_list").Items.Cast<object>());
                Assert.Equal(new object[] { "a@localhost", "b@localhost" }, w.Get<ListBox>("_email_lb").Items.Cast<object>());
                Assert.Equal(new[] { true, false, true, true }, new[] { w.Get<CheckBox>("_beep").Checked, w.Get<CheckBox>("_open_page_btn").Checked,
                             w.Get<CheckBox>("_play_audio").Checked, w.Get<CheckBox>("_status_report").Checked });
                // The interval is shown as text, so the saved 42 appears as "42".
                Assert.Equal(new[] { "alert.wav", "watcher@localhost", "localhost", "42" },
                             new[] { w.Get<TextBox>("_audio_tb").Text, w.Get<TextBox>("_from_email").Text,
                                     w.Get<TextBox>("_smtp_server").Text, w.Get<TextBox>("_interval_tb").Text });
            }
        }

        [Fact]
        public void Add_puts_the_page_with_its_rule_in_the_list_and_needs_a_url()
        {
            using (Window w = new Window(Window.NewDir()))
            {
                // The three flags map in order to contains_srch_txt, any_change and
                // stop_after_change.
                w.AddPage("http://127.0.0.1/a", "in stock", true, false, true);
                UrlClass p = (UrlClass)w.Data.pages[0];
                Assert.Equal(new object[] { "http://127.0.0.1/a", "in stock", true, false, true },
                             new object[] { p.url, p.srch_txt, p.contains_srch_txt, p.any_change, p.stop_after_change });
                Assert.Equal(new object[] { "http://127.0.0.1/a" }, w.Get<ListBox>("_url_list").Items.Cast<object>());

                // An empty url is refused with an error in the message box, and the list keeps its
                // one page.
                w.Get<TextBox>("_url_tb").Text = "";
                w.Click("_add_btn");
                Assert.Equal("ERROR: You must enter the url before adding", w.Get<TextBox>("_msg_box").Text);
                Assert.Single(w.Data.pages);
            }
        }

        [Fact]
        public void Selecting_a_page_shows_it_edits_go_to_it_and_Del_removes_it()
        {
            using (Window w = new Window(Window.NewDir()))
            {
                w.AddPage("http://127.0.0.1/a", "first", true, false, false);
                w.AddPage("http://127.0.0.1/b", "second", false, true, true);
                UrlClass a = (UrlClass)w.Data.pages[0], b = (UrlClass)w.Data.pages[1];

                // Setting SelectedIndex raises the selection change, which fills the fields from
                // page a.
                w.Get<ListBox>("_url_list").SelectedIndex = 0;
                Assert.Equal("first", w.Get<TextBox>("_srch_tb").Text);
                Assert.Equal(new[] { true, false, false }, new[] { w.Get<CheckBox>("_contains").Checked,
                             w.Get<CheckBox>("_any_change").Checked, w.Get<CheckBox>("_stop_after").Checked });

                // Each field edit goes straight to the selected page object with no Add click,
                // while page b keeps its values.
                w.Get<TextBox>("_srch_tb").Text = "edited";
                w.Get<CheckBox>("_contains").Checked = false;
                w.Get<CheckBox>("_any_change").Checked = true;
                w.Get<CheckBox>("_stop_after").Checked = true;
                Assert.Equal(new object[] { "edited", false, true, true }, new object[] { a.srch_txt, a.contains_srch_txt, a.any_change, a.stop_after_change });
                Assert.Equal("second", b.srch_txt);

                // Del removes the selected page from both the data and the list, leaving b as the
                // only item.
                w.Click("_del_btn");
                Assert.Equal(new object[] { b }, w.Data.pages.ToArray());
                Assert.Equal(new object[] { "http://127.0.0.1/b" }, w.Get<ListBox>("_url_list").Items.Cast<object>());

                // with no page selected, edits go to no page
                w.Get<TextBox>("_srch_tb").Text = "after del";
                w.Get<CheckBox>("_contains").Checked = true;
                // No page is selected after Del, so b keeps the search text and contains flag it
                // got from Add.
                Assert.Equal(new object[] { "second", false }, new object[] { b.srch_txt, b.contains_srch_txt });
            }
        }

        [Fact]
        public void Email_addresses_are_added_and_deleted_and_need_an_address()
        {
            using (Window w = new Window(Window.NewDir()))
            {
                // The empty third address is refused, and its error is what the message box shows
                // last.
                foreach (string email in new[] { "a@localhost", "b@localhost", "" })
                    w.AddEmail(email);
                Assert.Equal("ERROR: You must enter the email address before adding", w.Get<TextBox>("_msg_box").Text);

                // Del acts on the selected address, so selecting index 0 removes a@localhost from
                // data and list alike.
                w.Get<ListBox>("_email_lb").SetSelected(0, true);
                w.Click("_del_email_btn");
                Assert.Equal(new object[] { "b@localhost" }, w.Data.emails.ToArray());
                Assert.Equal(new object[] { "b@localhost" }, w.Get<ListBox>("_email_lb").Items.Cast<object>());
            }
        }

        [Fact]
        public void Option_boxes_set_the_settings_and_the_chosen_audio_file_is_kept()
        {
            using (Window w = new Window(Window.NewDir()))
            {
                w.Get<CheckBox>("_beep").Checked = true;
                w.Get<CheckBox>("_open_page_btn").Checked = false;
                w.Get<CheckBox>("_play_audio").Checked = true;
                w.Get<CheckBox>("_status_report").Checked = true;
                w.Get<TextBox>("_from_email").Text = "watcher@localhost";
                w.Get<TextBox>("_smtp_server").Text = "localhost";
                w.Get<TextBox>("_interval_tb").Text = "30";
                // 30s isn't a number and leaves the interval at 30 from the text before, as the
                // assert below expects.
                w.Get<TextBox>("_interval_tb").Text = "30s";
                UrlWatcherData d = w.Data;
                Assert.Equal(new object[] { true, false, true, true, "watcher@localhost", "localhost", 30 },
                             new object[] { d.beep, d.open_page, d.play_audio, d.status_report, d.from_email, d.smtp_server, d.interval });

                // the file dialog's Open, as when a file is chosen in it
                OpenFileDialog dlg = w.Get<OpenFileDialog>("openFileDialog1");
                // OnFileOk is protected, so reflection raises the FileOk event without showing the
                // dialog, and the handler copies FileName to the settings and the audio box.
                dlg.FileName = "/tmp/alert.wav";
                typeof(FileDialog).GetMethod("OnFileOk", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dlg, new object[] { new CancelEventArgs() });
                Assert.Equal("/tmp/alert.wav", d.audio_file);
                Assert.Equal("/tmp/alert.wav", w.Get<TextBox>("_audio_tb").Text);
            }
        }

        [Fact]
        public void Close_saves_the_settings_and_the_next_start_shows_them()
        {
            string dir = Window.NewDir();
            using (Window w = new Window(dir))
            {
                w.AddPage("http://127.0.0.1/a", "x", true, false, false);
                w.AddEmail("a@localhost");
                // Close must save urlwatcher.dat in the start folder and dispose the form, and the
                // second Window then loads that file.
                w.Click("_close_btn");
                Assert.True(w.Form.IsDisposed);
            }
            using (Window w = new Window(dir))
            {
                // The second window, in the same folder, shows the page and address added before
                // Close.
                Assert.Equal(new object[] { "http://127.0.0.1/a" }, w.Get<ListBox>("_url_list").Items.Cast<object>());
                Assert.Equal(new object[] { "a@localhost" }, w.Data.emails.ToArray());
            }
        }
    }
}
