/*
 * Holds one watched web page's settings and check state, saves them as a versioned binary record,
 * and tests the page against its alert rule. CheckPage fetches the page without caching and keeps
 * the first fetch as a baseline. It then raises alert in one of two ways: when the page differs
 * from that baseline (any_change), or when the search text is present or absent, as
 * contains_srch_txt asks. Write and Read must keep the same field order, and Read ends by
 * restoring the runtime flags through Reset.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Cache;

namespace UrlWatcher
{
    public class UrlClass
    {
        public String url;            /** the url */ 
        public String content;        /** the content from the web-page */
        public String srch_txt;       /** search text for new pages */
        public bool contains_srch_txt;/** do the search result contain the text? */
        public bool active;           /** is this page active */
        public bool any_change;       /** has any changed occured in the page */
        public bool stop_after_change;/** stop checking this page after an alert condition. */
        public bool alert;            /** is this page in an alert condition? */
        public bool first_run;        /**     is this the first time checking this page */

        /// <summary>
        /// Constructor.  Set default values
        /// </summary>
        
        public UrlClass()
        {
            // By default a page is in the search-text mode where the alert fires when srch_txt is
            // missing from the page.
            contains_srch_txt = false;
            any_change = false;
            stop_after_change = false;
            alert = false;
            active = true;
            first_run = true;
        }

        /// <summary>
        /// reset the flags
        /// </summary>

        public void Reset()
        {
            // content and the mode flags are kept, but because first_run becomes true, the next
            // CheckPage replaces the stored baseline before comparing.
            alert = false;
            active = true;
            first_run = true;
        }

        /// <summary>
        /// Write a data stream for this class
        /// </summary>
        /// <param name="w"></param>

        public void Write(BinaryWriter w)
        {
            // The version is written first so Read can choose the layout to parse.
            int vers = 1;
            w.Write(vers);

            w.Write(url);

            // BinaryWriter throws on a null string, so a missing value is written as an empty
            // string and reads back as "" rather than null.
            if (content != null)
            {
                w.Write(content);
            }
            else { w.Write(""); }

            if (srch_txt != null)
            {
                w.Write(srch_txt);
            }
            else { w.Write(""); }


            w.Write(contains_srch_txt);
            w.Write(active);
            w.Write(any_change);
            w.Write(stop_after_change);
            w.Write(alert);
            w.Write(first_run);

        }

        /// <summary>
        /// Read a data stream for this class
        /// </summary>
        /// <param name="r"></param>

        public void Read(BinaryReader r)
        {
            int vers = r.ReadInt32();

            // Any version other than 1 reads nothing past the version number and leaves every
            // field unchanged.
            switch (vers)
            {
                case 1:
                    url = r.ReadString();
                    content = r.ReadString();
                    srch_txt = r.ReadString();
                    contains_srch_txt = r.ReadBoolean();
                    active = r.ReadBoolean();
                    any_change = r.ReadBoolean();
                    stop_after_change = r.ReadBoolean();
                    alert = r.ReadBoolean();
                    first_run = r.ReadBoolean();
                    // Calling Reset here discards the saved alert, active and first_run values, so
                    // every loaded page starts active, not alerting, and takes a fresh baseline on
                    // its first check.
                    Reset();
                    break;
            }
        }

        /// <summary>
        /// Check the web-page to see if the specified condition
        /// has changed.
        /// </summary>

        public void CheckPage()
        {
            // An inactive page returns before alert is cleared, so a page stopped after a change
            // keeps alert true.
            if (!active) { return; }

            // Clearing alert first means it reports only the result of this fetch.
            alert = false;

            try
            {

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);

                // Setting Cache Policy
                HttpRequestCachePolicy noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                // NoCacheNoStore forces a fresh copy from the server, so a cached response cannot
                // hide a change.
                req.CachePolicy = noCachePolicy;

                HttpWebResponse res = (HttpWebResponse)req.GetResponse();

                StreamReader sr = new StreamReader(res.GetResponseStream());

                string contents = sr.ReadToEnd();
                sr.Close();

                // An empty or single-space body is ignored entirely: no baseline is stored and no
                // alert is raised.
                if (contents.Length < 1) { return; }
                if (contents == " ") { return; }

                // first time through, store this page in the memory cache.
                // no need to do any checks.

                if (first_run)
                {
                    // The check still continues after storing the baseline. In any_change mode the
                    // comparison then finds the page equal, so there is no alert; in the
                    // search-text modes the first fetch is already tested.
                    content = contents;
                    first_run = false;
                }

                if (any_change)
                {
                    // An empty baseline is replaced by this fetch instead of being compared.
                    if (content.Length < 1)
                    {
                        content = contents;
                        return;
                    }

                    // Any difference alerts, even a changing timestamp. The baseline is not
                    // updated afterwards, so the alert repeats on every check until
                    // stop_after_change deactivates the page.
                    if (String.Compare(content, contents) != 0)
                    {
                        alert = true;
                        if (stop_after_change) { active = false; }
                    }

                    return;
                }

                if (contains_srch_txt)
                {
                    // Alert when the search text appears in the page.
                    if (contents.Contains(srch_txt))
                    {
                        alert = true;
                        if (stop_after_change) { active = false; }
                    }

                    return;
                }

                if (!contains_srch_txt)
                {
                    // Alert when the search text is missing; an empty srch_txt is always
                    // contained, so it never alerts.
                    if (!contents.Contains(srch_txt))
                    {
                        alert = true;
                        if (stop_after_change) { active = false; }
                    }

                    return;
                }


            }
            catch (Exception)
            {
            }


        }

    }
}
