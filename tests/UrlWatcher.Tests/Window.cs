/*
 * Opens the program's main form in a chosen start folder and reaches its private controls and data
 * by reflection, so tests can fill fields and click buttons as a user would. The constructor
 * changes the process's current folder before creating the form, which reads its settings from
 * there, and Dispose puts the earlier folder back.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// Mono's WinForms wants one thread: no test runs beside another
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UrlWatcher.Tests
{
    /// <summary>
    /// The program's window, opened behind the licence check as
    /// new UrlWatcher() with dir as its start folder, and shown so
    /// that its buttons can be clicked.
    /// </summary>

    public class Window : IDisposable
    {
        /// <summary>stubs/, the start folder of the README's start</summary>
        public static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));

        public readonly UrlWatcher Form;
        /// <summary>
        /// Read as the Window is created, before the constructor changes folder, so Dispose can
        /// return to it.
        /// </summary>
        private readonly string prev_dir = Directory.GetCurrentDirectory();

        public Window(string dir)
        {
            Directory.SetCurrentDirectory(dir);
            Form = new UrlWatcher();
            // The form must be shown, since PerformClick does nothing for a button that cannot be
            // selected, as on a hidden form.
            Form.Show();
        }

        public static string NewDir()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        /// <summary>
        /// Reads a private instance field of the form by name; a wrong name makes GetField return
        /// null and this throws NullReferenceException, while a wrong T throws
        /// InvalidCastException.
        /// </summary>
        public T Get<T>(string name)
        {
            return (T)typeof(UrlWatcher).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public UrlWatcherData Data { get { return Get<UrlWatcherData>("udata"); } }

        public void Click(string button) { Get<Button>(button).PerformClick(); }

        /// <summary>
        /// Fills the page fields and then clicks Add, so the new page takes its rule from the
        /// controls as set here.
        /// </summary>
        public void AddPage(string url, string srch, bool contains, bool any_change, bool stop_after)
        {
            Get<TextBox>("_url_tb").Text = url;
            Get<TextBox>("_srch_tb").Text = srch;
            Get<CheckBox>("_contains").Checked = contains;
            Get<CheckBox>("_any_change").Checked = any_change;
            Get<CheckBox>("_stop_after").Checked = stop_after;
            Click("_add_btn");
        }

        public void AddEmail(string email)
        {
            Get<TextBox>("_email_tb").Text = email;
            Click("_add_email_btn");
        }

        /// <summary>
        /// Disposing the form and then restoring the folder leaves the process as the next test
        /// expects to find it.
        /// </summary>
        public void Dispose()
        {
            Form.Dispose();
            Directory.SetCurrentDirectory(prev_dir);
        }
    }
}
