/*
 * Holds the watcher's settings and its list of UrlClass pages, saves and loads them as one binary
 * file, and runs the endless check loop. checkUrls first resets all pages. Each pass reports
 * progress through parent.SetText, calls CheckPage on every active page, and on an alert emails
 * each address, optionally opens the page, plays a sound or beeps. It then sleeps for interval
 * seconds and, when status_report is set, emails an hourly summary to the first address. SaveFile
 * and LoadFile share one field order, and each page writes its own record.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Net;
using System.Net.Mail;
using System.Net.Cache;
using Microsoft.VisualBasic;

namespace UrlWatcher
{
    /// <summary>
    /// Contains the data structures that are used in this
    /// application.  This also contains the main logic of
    /// the app.
    /// </summary>
    
    public class UrlWatcherData
    {
        /// <summary>
        /// Holds UrlClass objects; every use casts the element back to UrlClass.
        /// </summary>
        public ArrayList pages;    /** Url pages to check */
        /// <summary>
        /// Holds address strings; LoadFile adds them as String and SaveFile casts them back.
        /// </summary>
        public ArrayList emails;   /** email's to notify    */
        public bool play_audio;    /** play audio  */
        public String audio_file;  /** audio file     */
        public bool beep;          /** make the pc beep?  */
        public String from_email;  /** the from email address when sending alerts */
        public String smtp_server; /** the smtp server to use when sending emails */
        public bool open_page;     /** should the page be opened when an alert is thrown? */
        public int interval;       /** the interval in seconds between checks */
        /// <summary>
        /// Receives the progress and alert text shown to the user through SetText.
        /// </summary>
        public UrlWatcher parent;  /** the parent of this */
        public bool status_report; /** if checked, send periodic status reports */

        /// <summary>
        /// Constructor.  This creates the data structures
        /// and sets default values
        /// </summary>

        public UrlWatcherData()
        {
            pages = new ArrayList();
            emails = new ArrayList();
            play_audio = false;
            beep = false;
            open_page = true;
            status_report = false;

            // Five seconds between passes; checkUrls sleeps interval * 1000 milliseconds.
            interval = 5;
        }

        /// <summary>
        /// Save the current project data in a file
        /// </summary>
        /// <param name="fname"></param>
        /// <returns></returns>

        public bool SaveFile(String fname)
        {
            int vers = 1;
            // FileMode.Create overwrites any existing file with this name.
            FileStream f = new FileStream(fname, FileMode.Create);
            BinaryWriter w = new BinaryWriter(f);

            // LoadFile reads this version number but does not branch on it.
            w.Write(vers);

            w.Write(play_audio);

            if (audio_file != null)
            { w.Write(audio_file); }
            else { w.Write(""); }

            w.Write(beep);

            if (from_email != null)
            { w.Write(from_email); }
            else { w.Write(""); }

            if (smtp_server != null)
            { w.Write(smtp_server); }
            else { w.Write(""); }

            w.Write(open_page);

            w.Write(interval);

            w.Write(status_report);

            // Each count is written before its entries so LoadFile knows how many records follow.
            w.Write(emails.Count);
            for (int i = 0; i < emails.Count; i++)
            {
                w.Write(((String)emails[i]));
            }


            w.Write(pages.Count);
            for (int i = 0; i < pages.Count; i++)
            {
                ((UrlClass)pages[i]).Write(w);
            }

            w.Close();
            f.Close();

            return true;
        }

        /// <summary>
        /// Load in a data file for this project
        /// </summary>
        /// <param name="fname"></param>
        /// <returns></returns>

        public bool LoadFile(String fname)
        {
            // A missing file returns false and leaves the current data untouched.
            if (!File.Exists(fname)) { return false; }

            FileStream f = new FileStream(fname, FileMode.Open,
                                          FileAccess.Read);

            String s;
            BinaryReader r = new BinaryReader(f);

            int vers = r.ReadInt32();

            play_audio = r.ReadBoolean();
            audio_file = r.ReadString();
            beep = r.ReadBoolean();
            from_email = r.ReadString();
            smtp_server = r.ReadString();
            open_page = r.ReadBoolean();
            interval = r.ReadInt32();
            status_report = r.ReadBoolean();

            // Loaded addresses and pages are appended to the existing lists, so loading into
            // populated data adds to it rather than replacing it.
            int size = r.ReadInt32();
            for (int i = 0; i < size; i++)
            {
                s = r.ReadString();
                emails.Add(s);
            }

            size = r.ReadInt32();
            for (int i = 0; i < size; i++)
            {
                // A new UrlClass for each record; its Read resets the runtime flags.
                UrlClass c = new UrlClass();
                c.Read(r);
                pages.Add(c);
            }

            r.Close();
            f.Close();

            return true;
        }


        /// <summary>
        /// Send an alert email for a changed url.
        /// 
        /// NOTE: This is using the default email credentials
        /// for where to send this email from.
        /// </summary>
        /// <param name="to"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>

        private void sendEmail(String to, String subject, String body)
        {
            // The sender and server come from the saved settings, and both objects are disposed
            // once the message is sent.
            using (MailMessage objMsg =
                        new MailMessage(from_email, to, subject, body))
            using (SmtpClient client = new SmtpClient(smtp_server))
            {
                // Authenticates as the current Windows user rather than with stored credentials.
                client.Credentials = CredentialCache.DefaultNetworkCredentials;
                client.Send(objMsg);
            }
        }


        /// <summary>
        /// The main logic of this application.
        /// This runs continual until the user stops it.
        /// It checks each url to see if the conditions are
        /// met and then takes action.
        /// </summary>

        public void checkUrls()
        {
            int i;

            // Resetting first makes every page active and takes a fresh baseline on the first
            // pass.
            for (i = 0; i < pages.Count; i++)
            {
                ((UrlClass)pages[i]).Reset();
            }

            // track_day is when the loop started, and prev_elapsed_hr is the last whole hour for
            // which a status report was sent.
            DateTime track_day = DateTime.Now;
            int prev_elapsed_hr = 0;

            // The loop has no exit condition; it runs until its thread is stopped.
            while (true)
            {
                String s = "";
                for (i = 0; i < pages.Count; i++)
                {
                    UrlClass c = (UrlClass)pages[i];
                    // Pages deactivated after a change are skipped for the rest of the run.
                    if (!c.active) { continue; }

                    s = DateTime.Now.ToString() + " checking\r\n";
                    s += c.url + "\r\n";
                    parent.SetText(s);

                    c.CheckPage();

                    // if we have an alert condition

                    if (c.alert)
                    {
                        // notify each email

                        foreach (String email in emails)
                        {
                            // One message is sent per address, and each send blocks until it
                            // finishes.
                            sendEmail(email, c.url + " alert", c.url + " \nchanged at " + DateTime.Now.ToString());
                        }

                        // open the page

                        if (open_page)
                        {
                            String command = @"C:\Program Files\Internet Explorer\iexplore.exe " + c.url;
                            // Starts the browser maximized and does not wait for it to exit, so
                            // the loop continues.
                            Interaction.Shell(command, AppWinStyle.MaximizedFocus, false, 1);
                        }

                        s = DateTime.Now.ToString() + " " + c.url + " \r\nchanged";
                        parent.SetText(s);

                        // play audio for alert

                        if (play_audio)
                        {
                            System.Media.SoundPlayer sp = new System.Media.SoundPlayer(audio_file);
                            // Play returns at once, and a new player is created for every alert.
                            sp.Play();
                        }

                        if (beep)
                        {
                            // Console.Beep plays 100 Hz for 20000 ms, so the loop blocks for 20
                            // seconds on each beeping alert.
                            System.Console.Beep(100, 20000);
                        }
                    }

                }

                // s still holds the text for the last page checked or alerted, so the sleeping
                // notice is shown after it.
                s = s + DateTime.Now.ToString() + " ...sleeping for " + interval.ToString()
                    + " secs...";
                parent.SetText(s);

                // sleep a certain number of seconds.

                System.Threading.Thread.Sleep(interval * 1000);

                if (status_report)
                {
                    DateTime curr_day = DateTime.Now;
                    // Example: after 1.2 hours (int)TotalHours is 1, which exceeds 0, so a report
                    // goes out and prev_elapsed_hr becomes 1; the next report waits until 2 hours
                    // have passed.
                    TimeSpan elapsed = curr_day - track_day;

                    // if another hour has passed, send an email
                    if ((int)elapsed.TotalHours > prev_elapsed_hr) 
                    {
                        // With no addresses, prev_elapsed_hr stays unchanged, so the hour test
                        // keeps passing on every pass but nothing is sent.
                        if (emails.Count > 0)
                        {
                            prev_elapsed_hr = (int)elapsed.TotalHours;

                            String body = "Active Urls:\n";
                            int k;
                            for (k = 0; k < pages.Count; k++)
                            {
                                if (((UrlClass)pages[k]).active)
                                {
                                    body += ((UrlClass)pages[k]).url + "\n";
                                }
                            }

                            body += "\nChanged Urls:\n";
                            for (k = 0; k < pages.Count; k++)
                            {
                                // Pages stopped after a change keep alert true and always appear
                                // here; other pages appear only if their last check alerted.
                                if (((UrlClass)pages[k]).alert)
                                {
                                    body += ((UrlClass)pages[k]).url + "\n";
                                }
                            }

                            // send to first email address 

                            sendEmail((String)emails[0], "UrlWatcher running for " + 
                                        prev_elapsed_hr.ToString() + " hours", body);

                        }
                    }
                }

            }


        }
    }
}
