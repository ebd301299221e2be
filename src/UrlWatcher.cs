/*
 * Hosts a Windows Forms editor for a list of watched pages, alert options and email recipients,
 * all held in one UrlWatcherData object. That object is loaded from urlwatcher.dat in the working
 * directory at startup and saved back before each run and on close. Event handlers copy each
 * control's value straight into it, and per-page values go to the page at curr_sel, so list box
 * rows and udata.pages must keep the same indexes. Start runs udata.checkUrls on a background
 * thread, and SetText lets that thread post messages to the message box. Main opens the form only
 * after an external program leaves the expected number in a temporary file.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using Microsoft.VisualBasic;

namespace UrlWatcher
{
	public class UrlWatcher : System.Windows.Forms.Form
	{
		private UrlWatcherData udata;
		/// <summary>
		/// Holds -1 when no page is selected; the per-page handlers skip their writes then, so
		/// editing the search controls for a new url can't overwrite an existing page.
		/// </summary>
		private int curr_sel;		// currently selected page
		/// <summary>
		/// The single checker thread; every Start aborts the previous one before replacing it, so
		/// at most one checkUrls loop runs from this form.
		/// </summary>
		private Thread thrd;
		private string start_dir;
		/// <summary>
		/// Resolved once from the working directory, so the load here and every later save use the
		/// same path even if the current directory changes.
		/// </summary>
		private string data_file;
		private System.Windows.Forms.ListBox _url_list;
		private System.Windows.Forms.Button _add_btn;
		private System.Windows.Forms.Button _del_btn;
		private System.Windows.Forms.TextBox _url_tb;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox _srch_tb;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.CheckBox _contains;
		private System.Windows.Forms.CheckBox _beep;
		private System.Windows.Forms.CheckBox _play_audio;
		private System.Windows.Forms.TextBox _audio_tb;
		private System.Windows.Forms.Button _choose_audio_btn;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.ListBox _email_lb;
		private System.Windows.Forms.Button _add_email_btn;
		private System.Windows.Forms.Button _del_email_btn;
		private System.Windows.Forms.TextBox _email_tb;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox _open_page_btn;
		private System.Windows.Forms.Button _start_btn;
		private System.Windows.Forms.Button _close_btn;
		private System.Windows.Forms.TextBox _msg_box;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox _from_email;
		private System.Windows.Forms.TextBox _smtp_server;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox _interval_tb;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.CheckBox _any_change;
		private System.Windows.Forms.CheckBox _stop_after;
		private System.Windows.Forms.Button _stop_btn;
		private System.Windows.Forms.CheckBox _status_report;
		private System.ComponentModel.Container components = null;

		public UrlWatcher()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			udata = new UrlWatcherData();
			// The back-reference is set before LoadFile and before any thread starts, so it is in
			// place whenever udata's code runs.
			udata.parent = this;
			
			curr_sel = -1;
			start_dir = Directory.GetCurrentDirectory();
			data_file = Path.Combine(start_dir, "urlwatcher.dat");
			// The load must come before updateWin, which copies udata into the controls; those
			// assignments fire the change handlers, which write the same values back into udata.
			udata.LoadFile(data_file);
			updateWin();

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UrlWatcher));
			this._url_list = new System.Windows.Forms.ListBox();
			this._add_btn = new System.Windows.Forms.Button();
			this._del_btn = new System.Windows.Forms.Button();
			this._url_tb = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this._stop_after = new System.Windows.Forms.CheckBox();
			this._any_change = new System.Windows.Forms.CheckBox();
			this._contains = new System.Windows.Forms.CheckBox();
			this._srch_tb = new System.Windows.Forms.TextBox();
			this._beep = new System.Windows.Forms.CheckBox();
			this._play_audio = new System.Windows.Forms.CheckBox();
			this._audio_tb = new System.Windows.Forms.TextBox();
			this._choose_audio_btn = new System.Windows.Forms.Button();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this._status_report = new System.Windows.Forms.CheckBox();
			this._smtp_server = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this._from_email = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this._del_email_btn = new System.Windows.Forms.Button();
			this._add_email_btn = new System.Windows.Forms.Button();
			this._email_lb = new System.Windows.Forms.ListBox();
			this.label2 = new System.Windows.Forms.Label();
			this._email_tb = new System.Windows.Forms.TextBox();
			this._open_page_btn = new System.Windows.Forms.CheckBox();
			this._start_btn = new System.Windows.Forms.Button();
			this._close_btn = new System.Windows.Forms.Button();
			this._msg_box = new System.Windows.Forms.TextBox();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.label5 = new System.Windows.Forms.Label();
			this._interval_tb = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this._stop_btn = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// _url_list
			// 
			this._url_list.Location = new System.Drawing.Point(16, 56);
			this._url_list.Name = "_url_list";
			this._url_list.Size = new System.Drawing.Size(376, 56);
			this._url_list.TabIndex = 0;
			this._url_list.SelectedIndexChanged += new System.EventHandler(this._url_list_SelectedIndexChanged);
			// 
			// _add_btn
			// 
			this._add_btn.Location = new System.Drawing.Point(400, 24);
			this._add_btn.Name = "_add_btn";
			this._add_btn.Size = new System.Drawing.Size(64, 23);
			this._add_btn.TabIndex = 1;
			this._add_btn.Text = "Add";
			this._add_btn.Click += new System.EventHandler(this._add_btn_Click);
			// 
			// _del_btn
			// 
			this._del_btn.Location = new System.Drawing.Point(400, 56);
			this._del_btn.Name = "_del_btn";
			this._del_btn.Size = new System.Drawing.Size(64, 23);
			this._del_btn.TabIndex = 2;
			this._del_btn.Text = "Del";
			this._del_btn.Click += new System.EventHandler(this._del_btn_Click);
			// 
			// _url_tb
			// 
			this._url_tb.Location = new System.Drawing.Point(40, 24);
			this._url_tb.Name = "_url_tb";
			this._url_tb.Size = new System.Drawing.Size(352, 20);
			this._url_tb.TabIndex = 3;
			this._url_tb.Enter += new System.EventHandler(this._url_tb_Enter);
			this._url_tb.TextChanged += new System.EventHandler(this._url_tb_TextChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(24, 16);
			this.label1.TabIndex = 4;
			this.label1.Text = "url";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.groupBox2,
																					this._url_list,
																					this._add_btn,
																					this._del_btn,
																					this._url_tb,
																					this.label1});
			this.groupBox1.Location = new System.Drawing.Point(16, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(472, 218);
			this.groupBox1.TabIndex = 5;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Web Pages";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this._stop_after,
																					this._any_change,
																					this._contains,
																					this._srch_tb});
			this.groupBox2.Location = new System.Drawing.Point(16, 120);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(448, 83);
			this.groupBox2.TabIndex = 7;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Search Text";
			// 
			// _stop_after
			// 
			this._stop_after.AutoSize = true;
			this._stop_after.Location = new System.Drawing.Point(240, 49);
			this._stop_after.Name = "_stop_after";
			this._stop_after.Size = new System.Drawing.Size(113, 17);
			this._stop_after.TabIndex = 9;
			this._stop_after.Text = "Stop After Change";
			this._stop_after.UseVisualStyleBackColor = true;
			this._stop_after.CheckedChanged += new System.EventHandler(this._stop_after_CheckedChanged);
			// 
			// _any_change
			// 
			this._any_change.AutoSize = true;
			this._any_change.Location = new System.Drawing.Point(150, 49);
			this._any_change.Name = "_any_change";
			this._any_change.Size = new System.Drawing.Size(84, 17);
			this._any_change.TabIndex = 8;
			this._any_change.Text = "Any Change";
			this._any_change.UseVisualStyleBackColor = true;
			this._any_change.CheckedChanged += new System.EventHandler(this._any_change_CheckedChanged);
			// 
			// _contains
			// 
			this._contains.Location = new System.Drawing.Point(8, 47);
			this._contains.Name = "_contains";
			this._contains.Size = new System.Drawing.Size(136, 24);
			this._contains.TabIndex = 7;
			this._contains.Text = "Contains search text";
			this._contains.CheckedChanged += new System.EventHandler(this._contains_CheckedChanged);
			// 
			// _srch_tb
			// 
			this._srch_tb.Location = new System.Drawing.Point(8, 20);
			this._srch_tb.Name = "_srch_tb";
			this._srch_tb.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this._srch_tb.Size = new System.Drawing.Size(425, 20);
			this._srch_tb.TabIndex = 6;
			this._srch_tb.TextChanged += new System.EventHandler(this._srch_tb_TextChanged);
			// 
			// _beep
			// 
			this._beep.Location = new System.Drawing.Point(16, 235);
			this._beep.Name = "_beep";
			this._beep.Size = new System.Drawing.Size(64, 24);
			this._beep.TabIndex = 6;
			this._beep.Text = "Beep";
			this._beep.CheckedChanged += new System.EventHandler(this._beep_CheckedChanged);
			// 
			// _play_audio
			// 
			this._play_audio.Location = new System.Drawing.Point(16, 267);
			this._play_audio.Name = "_play_audio";
			this._play_audio.Size = new System.Drawing.Size(104, 24);
			this._play_audio.TabIndex = 7;
			this._play_audio.Text = "Play Audio File";
			this._play_audio.CheckedChanged += new System.EventHandler(this._play_audio_CheckedChanged);
			// 
			// _audio_tb
			// 
			this._audio_tb.Location = new System.Drawing.Point(112, 267);
			this._audio_tb.Name = "_audio_tb";
			this._audio_tb.Size = new System.Drawing.Size(272, 20);
			this._audio_tb.TabIndex = 8;
			this._audio_tb.TextChanged += new System.EventHandler(this._audio_tb_TextChanged);
			// 
			// _choose_audio_btn
			// 
			this._choose_audio_btn.Location = new System.Drawing.Point(384, 267);
			this._choose_audio_btn.Name = "_choose_audio_btn";
			this._choose_audio_btn.Size = new System.Drawing.Size(24, 23);
			this._choose_audio_btn.TabIndex = 9;
			this._choose_audio_btn.Text = "...";
			this._choose_audio_btn.Click += new System.EventHandler(this._choose_audio_btn_Click);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this._status_report,
																					this._smtp_server,
																					this.label4,
																					this._from_email,
																					this.label3,
																					this._del_email_btn,
																					this._add_email_btn,
																					this._email_lb,
																					this.label2,
																					this._email_tb});
			this.groupBox3.Location = new System.Drawing.Point(16, 307);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(472, 183);
			this.groupBox3.TabIndex = 10;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Email Alerts";
			// 
			// _status_report
			// 
			this._status_report.AutoSize = true;
			this._status_report.Location = new System.Drawing.Point(21, 160);
			this._status_report.Name = "_status_report";
			this._status_report.Size = new System.Drawing.Size(91, 17);
			this._status_report.TabIndex = 20;
			this._status_report.Text = "Status Report";
			this._status_report.UseVisualStyleBackColor = true;
			this._status_report.CheckedChanged += new System.EventHandler(this._status_report_CheckedChanged);
			// 
			// _smtp_server
			// 
			this._smtp_server.Location = new System.Drawing.Point(296, 120);
			this._smtp_server.Name = "_smtp_server";
			this._smtp_server.Size = new System.Drawing.Size(112, 20);
			this._smtp_server.TabIndex = 19;
			this._smtp_server.TextChanged += new System.EventHandler(this._smtp_server_TextChanged);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(224, 128);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(64, 16);
			this.label4.TabIndex = 18;
			this.label4.Text = "smtp server";
			// 
			// _from_email
			// 
			this._from_email.Location = new System.Drawing.Point(88, 120);
			this._from_email.Name = "_from_email";
			this._from_email.Size = new System.Drawing.Size(112, 20);
			this._from_email.TabIndex = 17;
			this._from_email.TextChanged += new System.EventHandler(this._from_email_TextChanged);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 128);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 16);
			this.label3.TabIndex = 16;
			this.label3.Text = "From Email";
			// 
			// _del_email_btn
			// 
			this._del_email_btn.Location = new System.Drawing.Point(400, 64);
			this._del_email_btn.Name = "_del_email_btn";
			this._del_email_btn.Size = new System.Drawing.Size(64, 23);
			this._del_email_btn.TabIndex = 13;
			this._del_email_btn.Text = "Del";
			this._del_email_btn.Click += new System.EventHandler(this._del_email_btn_Click);
			// 
			// _add_email_btn
			// 
			this._add_email_btn.Location = new System.Drawing.Point(400, 32);
			this._add_email_btn.Name = "_add_email_btn";
			this._add_email_btn.Size = new System.Drawing.Size(64, 23);
			this._add_email_btn.TabIndex = 12;
			this._add_email_btn.Text = "Add";
			this._add_email_btn.Click += new System.EventHandler(this._add_email_btn_Click);
			// 
			// _email_lb
			// 
			this._email_lb.Location = new System.Drawing.Point(16, 56);
			this._email_lb.Name = "_email_lb";
			this._email_lb.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this._email_lb.Size = new System.Drawing.Size(376, 56);
			this._email_lb.TabIndex = 11;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 32);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(40, 16);
			this.label2.TabIndex = 15;
			this.label2.Text = "Email";
			// 
			// _email_tb
			// 
			this._email_tb.Location = new System.Drawing.Point(80, 32);
			this._email_tb.Name = "_email_tb";
			this._email_tb.Size = new System.Drawing.Size(312, 20);
			this._email_tb.TabIndex = 14;
			// 
			// _open_page_btn
			// 
			this._open_page_btn.Location = new System.Drawing.Point(112, 235);
			this._open_page_btn.Name = "_open_page_btn";
			this._open_page_btn.Size = new System.Drawing.Size(104, 24);
			this._open_page_btn.TabIndex = 11;
			this._open_page_btn.Text = "Open Page";
			this._open_page_btn.CheckedChanged += new System.EventHandler(this._open_page_btn_CheckedChanged);
			// 
			// _start_btn
			// 
			this._start_btn.Location = new System.Drawing.Point(16, 499);
			this._start_btn.Name = "_start_btn";
			this._start_btn.Size = new System.Drawing.Size(75, 23);
			this._start_btn.TabIndex = 12;
			this._start_btn.Text = "Start";
			this._start_btn.Click += new System.EventHandler(this._start_btn_Click);
			// 
			// _close_btn
			// 
			this._close_btn.Location = new System.Drawing.Point(408, 499);
			this._close_btn.Name = "_close_btn";
			this._close_btn.Size = new System.Drawing.Size(75, 23);
			this._close_btn.TabIndex = 13;
			this._close_btn.Text = "Close";
			this._close_btn.Click += new System.EventHandler(this._close_btn_Click);
			// 
			// _msg_box
			// 
			this._msg_box.AcceptsReturn = true;
			this._msg_box.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._msg_box.Location = new System.Drawing.Point(16, 533);
			this._msg_box.Multiline = true;
			this._msg_box.Name = "_msg_box";
			this._msg_box.ReadOnly = true;
			this._msg_box.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this._msg_box.Size = new System.Drawing.Size(472, 83);
			this._msg_box.TabIndex = 14;
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.FileOk += new System.ComponentModel.CancelEventHandler(this.openFileDialog1_FileOk);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(209, 240);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(42, 13);
			this.label5.TabIndex = 15;
			this.label5.Text = "Interval";
			// 
			// _interval_tb
			// 
			this._interval_tb.Location = new System.Drawing.Point(257, 235);
			this._interval_tb.Name = "_interval_tb";
			this._interval_tb.Size = new System.Drawing.Size(127, 20);
			this._interval_tb.TabIndex = 16;
			this._interval_tb.TextChanged += new System.EventHandler(this._interval_tb_TextChanged);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(387, 240);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(29, 13);
			this.label6.TabIndex = 17;
			this.label6.Text = "secs";
			// 
			// _stop_btn
			// 
			this._stop_btn.Location = new System.Drawing.Point(212, 499);
			this._stop_btn.Name = "_stop_btn";
			this._stop_btn.Size = new System.Drawing.Size(75, 23);
			this._stop_btn.TabIndex = 18;
			this._stop_btn.Text = "Stop";
			this._stop_btn.Click += new System.EventHandler(this._stop_btn_Click);
			// 
			// UrlWatcher
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(504, 625);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this._stop_btn,
																		  this.label6,
																		  this._interval_tb,
																		  this.label5,
																		  this._msg_box,
																		  this._close_btn,
																		  this._start_btn,
																		  this._open_page_btn,
																		  this.groupBox3,
																		  this._choose_audio_btn,
																		  this._audio_tb,
																		  this._play_audio,
																		  this._beep,
																		  this.groupBox1});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "UrlWatcher";
			this.Text = "UrlWatcher";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			string start_dir = Directory.GetCurrentDirectory();
			string tmp_file = Path.Combine(start_dir, "~sdfjue33");
			string run_file = Path.Combine(start_dir, "urlrun.exe");

			// The temporary file is deleted first so a copy left by an earlier launch can't be
			// read. Shell waits with no timeout until urlrun.exe exits.
			File.Delete(tmp_file);
			Interaction.Shell(run_file, AppWinStyle.NormalFocus, true, -1);
			if (File.Exists(tmp_file))
			{
				FileStream fs = new FileStream(tmp_file, FileMode.Open,
					FileAccess.Read);
				BinaryReader r = new BinaryReader(fs);
				int num = r.ReadInt32();
				r.Close();
				fs.Close();
				File.Delete(tmp_file);
				// The form runs only when the file exists and its first Int32 is 84773; otherwise
				// Main returns and the process ends.
				if (num == 84773)
				{
					Application.Run(new UrlWatcher());
				}
			}			
		}

		/// <summary>
		/// Loads the first selected row's settings into the shared search controls. curr_sel is set
		/// before the controls change, so their handlers write the same values back into this page
		/// rather than into the previous one.
		/// </summary>
		private void _url_list_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			for (int i=0; i < _url_list.Items.Count; i++)
			{
				if (_url_list.GetSelected(i))
				{
					UrlClass uc = (UrlClass)udata.pages[i];
					curr_sel = i;
					_srch_tb.Text = uc.srch_txt;
					_contains.Checked = uc.contains_srch_txt;
					_contains.Update();
					_any_change.Checked = uc.any_change;
					_any_change.Update();
					_stop_after.Checked = uc.stop_after_change;
					_stop_after.Update();
					return;
				}
			}
		}

		/// <summary>
		/// The new page takes its url plus whatever the search controls show. It is appended to
		/// both udata.pages and the list box, keeping their indexes equal. Duplicate urls are not
		/// checked and become separate entries.
		/// </summary>
		private void _add_btn_Click(object sender, System.EventArgs e)
		{
			if (_url_tb.Text.Length < 1)
			{
				SetText("ERROR: You must enter the url before adding");
				return;
			}
			UrlClass uc = new UrlClass();
			uc.url = _url_tb.Text;
			uc.srch_txt = _srch_tb.Text;
			uc.contains_srch_txt = _contains.Checked;
			uc.any_change = _any_change.Checked;
			uc.stop_after_change = _stop_after.Checked;

			udata.pages.Add(uc);
			_url_list.Items.Add(uc.url);
			_url_list.Update();
		}

		/// <summary>
		/// Removes the first selected row from both lists at the same index. With no selection the
		/// loop ends at Count and nothing is removed. curr_sel is reset because rows after the
		/// removed one shift down by one.
		/// </summary>
		private void _del_btn_Click(object sender, System.EventArgs e)
		{
			if (_url_list.Items.Count < 1)
				return;

			int cnt;
			for (cnt=0; cnt < _url_list.Items.Count; cnt++)
			{
				if (_url_list.GetSelected(cnt))
					break;
			}
			
			if (cnt < _url_list.Items.Count)
			{
				curr_sel = -1;
				udata.pages.RemoveAt(cnt);
				_url_list.Items.RemoveAt(cnt);
				_url_list.Update();
			}
		}

		/// <summary>
		/// Applies only to the selected page; with none selected, the checkbox just feeds the next
		/// Add. The any-change and stop-after handlers follow the same rule.
		/// </summary>
		private void _contains_CheckedChanged(object sender, System.EventArgs e)
		{
			if (curr_sel == -1)
				return;

			((UrlClass)udata.pages[curr_sel]).contains_srch_txt = 
				_contains.Checked;

		}

		private void _beep_CheckedChanged(object sender, System.EventArgs e)
		{
			udata.beep = _beep.Checked;
		}

		private void _open_page_btn_CheckedChanged(object sender, System.EventArgs e)
		{
			udata.open_page = _open_page_btn.Checked;
		}

		private void _play_audio_CheckedChanged(object sender, System.EventArgs e)
		{
			udata.play_audio = _play_audio.Checked;
		}

		private void _choose_audio_btn_Click(object sender, System.EventArgs e)
		{
			openFileDialog1.ShowDialog();
		}

		private void _add_email_btn_Click(object sender, System.EventArgs e)
		{
			if (_email_tb.Text.Length < 1)
			{
				SetText("ERROR: You must enter the email address before adding");
				return;
			}
			udata.emails.Add(_email_tb.Text);
			_email_lb.Items.Add(_email_tb.Text);
			_email_lb.Update();
		}

		private void _del_email_btn_Click(object sender, System.EventArgs e)
		{
			if (_email_lb.Items.Count < 1)
				return;

			int cnt;
			// Walks from the last row to the first so removals don't shift rows not yet checked:
			// with rows 0 to 3 and rows 1 and 3 selected, 3 goes first and index 1 still names the
			// same address.
			for (cnt=_email_lb.Items.Count-1; cnt >= 0; cnt--)
			{
				if (_email_lb.GetSelected(cnt))
				{
					udata.emails.RemoveAt(cnt);
					_email_lb.Items.RemoveAt(cnt);
				}
			}
			_email_lb.Update();
		}

		private void _start_btn_Click(object sender, System.EventArgs e)
		{
			// Saving first makes the file match the settings the new thread will read. The thread
			// is a background thread, so it doesn't keep the process alive once the form closes.
			udata.SaveFile(data_file);

			_msg_box.Text = "Running";
			_msg_box.Update();
			if (thrd != null)
				thrd.Abort();
			thrd = new Thread(new ThreadStart(udata.checkUrls));
			thrd.IsBackground = true;
			thrd.Start();
		}

		private void _close_btn_Click(object sender, System.EventArgs e)
		{
			// Stops the checker, then saves every setting, including those changed since the last
			// Start.
			if (thrd != null)
				thrd.Abort();
			udata.SaveFile(data_file);
			Close();
		}

		private void updateWin()
		{
			// Reset because Clear drops the old selection.
			curr_sel = -1;
			// update url list
			_url_list.Items.Clear();
			for (int cnt=0; cnt < udata.pages.Count; cnt++)
			{
				UrlClass uc = (UrlClass)udata.pages[cnt];
				_url_list.Items.Add(uc.url);
			}
			_url_list.Update();
			// update email list
			_email_lb.Items.Clear();
			for (int cnt=0; cnt < udata.emails.Count; cnt++)
			{
				_email_lb.Items.Add(udata.emails[cnt]);
			}
			_email_lb.Update();
			_beep.Checked = udata.beep;
			_beep.Update();
			_open_page_btn.Checked = udata.open_page;
			_open_page_btn.Update();
			_play_audio.Checked = udata.play_audio;
			_play_audio.Update();
			_audio_tb.Text = udata.audio_file;
			_audio_tb.Update();
			_from_email.Text = udata.from_email;
			_from_email.Update();
			_smtp_server.Text = udata.smtp_server;
			_smtp_server.Update();
			_interval_tb.Text = udata.interval.ToString();
			_interval_tb.Update();
			_status_report.Checked = udata.status_report;
			_status_report.Update();
		}

		private void _srch_tb_TextChanged(object sender, System.EventArgs e)
		{
			if (curr_sel == -1)
				return;

			((UrlClass)udata.pages[curr_sel]).srch_txt = _srch_tb.Text;
		}

		private void _from_email_TextChanged(object sender, System.EventArgs e)
		{
			udata.from_email = _from_email.Text;
		}

		private void _smtp_server_TextChanged(object sender, System.EventArgs e)
		{
			udata.smtp_server = _smtp_server.Text;
		}

		private void _audio_tb_TextChanged(object sender, System.EventArgs e)
		{
			udata.audio_file = _audio_tb.Text;
		}

		private void openFileDialog1_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Setting the text also fires _audio_tb_TextChanged, which stores the chosen path in
			// udata.audio_file.
			_audio_tb.Text = openFileDialog1.FileName;
			_audio_tb.Update();
		}

		private void _interval_tb_TextChanged(object sender, System.EventArgs e)
		{
			// Empty or non-numeric text leaves udata.interval unchanged, so typing "a" after "30"
			// keeps 30. Zero and negative numbers are stored as typed.
			if (_interval_tb.Text.Length < 1)
				return;
			
			int interval;
			if (Int32.TryParse(_interval_tb.Text, out interval))
				udata.interval = interval;
		}

		private void _any_change_CheckedChanged(object sender, System.EventArgs e)
		{
			if (curr_sel == -1)
				return;

			((UrlClass)udata.pages[curr_sel]).any_change = 
				_any_change.Checked;
		}

		private void _stop_after_CheckedChanged(object sender, System.EventArgs e)
		{
			if (curr_sel == -1)
				return;

			((UrlClass)udata.pages[curr_sel]).stop_after_change = 
				_stop_after.Checked;
		}

		private void _stop_btn_Click(object sender, System.EventArgs e)
		{
			_msg_box.Text = "Stopped";
			_msg_box.Update();
			if (thrd != null)
				thrd.Abort();
		}

		delegate void SetTextCallback(string text);
		/// <summary>
		/// Can be called from the checker thread. Off the UI thread it re-invokes itself through
		/// Invoke, which blocks until the UI thread has set the text.
		/// </summary>
		public void SetText(string text)
		{
			if (_msg_box.InvokeRequired)
			{
				SetTextCallback d = new SetTextCallback(SetText);
				this.Invoke(d, new object[] { text });
			}
			else
			{
				_msg_box.Text = text;
			}
		}

		private void _url_tb_TextChanged(object sender, System.EventArgs e)
		{
			// Typing a url deselects the list, so the search controls now describe a new page for
			// Add, and their handlers stop writing into the page that was selected.
			_url_list.ClearSelected();
			curr_sel = -1;
		}

		private void _url_tb_Enter(object sender, System.EventArgs e)
		{
			_url_list.ClearSelected();
			curr_sel = -1;
		}

		private void _status_report_CheckedChanged(object sender, System.EventArgs e)
		{
			udata.status_report = _status_report.Checked;
		}

		/// <summary>
		/// Repeats Main's check while the form is open. A number other than 84773 stops the
		/// checker, saves the settings and closes the form. If the file is missing, nothing
		/// happens.
		/// </summary>
		private void validDateLic()
		{
			string tmp_file = Path.Combine(start_dir, "~sdfjue33");
			string run_file = Path.Combine(start_dir, "urlrun.exe");

			File.Delete(tmp_file);
			Interaction.Shell(run_file, AppWinStyle.NormalFocus, true, -1);
			if (File.Exists(tmp_file))
			{
				FileStream fs = new FileStream(tmp_file, FileMode.Open,
					FileAccess.Read);
				BinaryReader r = new BinaryReader(fs);
				int num = r.ReadInt32();
				r.Close();
				fs.Close();
				File.Delete(tmp_file);
				if (num != 84773)
				{
					if (thrd != null)
						thrd.Abort();
					udata.SaveFile(data_file);
					Close();
				}
			}			
		}
	}
}
