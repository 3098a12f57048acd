/*
 * Hosts the signed-in user's main window: a top row of buttons swaps one page form at a time into
 * the central panel, and a bottom bar holds the song title, progress bar, playback and volume
 * controls, and a field for adding a song by URL. Playback buttons, bar clicks, adding songs,
 * joining parties and the Cue and Friends refreshes send requests through ClientSend. Other code
 * reaches the window through the static instance to call setSongPercentage and DisplayInvite.
 * Closing the window disconnects the client and exits the application.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Torrodex.UI.Forms;

namespace Torrodex.UI
{
    /// <summary>
    /// The main window after login: the pages (Search, Party, Cue, Friends) inside it, the playing
    /// song with its bar and controls, and party invites.
    /// </summary>
    public class Window : Form
    {
        /// <summary>
        /// Set by the constructor to the most recently built Window; it stays null until one
        /// exists.
        /// </summary>
        public static Window instance = null;
        public Label lbsongtitle;
        private Panel pnpages;
        private Panel pnpage;
        private Button btsearch;
        private Button btparty;
        private Button btcue;
        private Button btfriends;
        private ProgressBar pbsong;
        private Button btplay;
        private Button btpause;
        private Button btnext;
        private TrackBar tbvolume;
        private TextBox tburl;
        private Button btaddsong;
        private Panel pninvite;
        private Label lbinvite;
        private Button btjoin;
        private Button btdecline;
        /// <summary>
        /// Sender id of the invite shown last; a newer DisplayInvite overwrites it, and Join sends
        /// whichever id is stored.
        /// </summary>
        private int invitefrom = 0;
        private IContainer components = null;

        public Window()
        {
            instance = this;
            InitializeComponent();
            ShowPage(Search.instance ?? new Search());
        }

        /// <summary>Shows a page form inside the window in place of the one shown before.</summary>
        private void ShowPage(Form page)
        {
            pnpage.Controls.Clear();
            // A Form can only be added as a child control once TopLevel is false; otherwise
            // Controls.Add throws.
            page.TopLevel = false;
            page.FormBorderStyle = FormBorderStyle.None;
            page.Dock = DockStyle.Fill;
            pnpage.Controls.Add(page);
            page.Show();
        }

        public void setSongPercentage(int percentage)
        {
            // Clamps into the bar's range, because setting Value outside Minimum..Maximum throws;
            // with the default 0..100, 130 becomes 100 and -5 becomes 0.
            pbsong.Value = Math.Max(pbsong.Minimum, Math.Min(pbsong.Maximum, percentage));
        }

        public void DisplayInvite(int fromUserID, string username)
        {
            invitefrom = fromUserID;
            lbinvite.Text = username + " invites you to their party";
            pninvite.Visible = true;
            pninvite.BringToFront();
        }

        private void btsearch_Click(object sender, EventArgs e)
        {
            ShowPage(Search.instance ?? new Search());
        }

        private void btparty_Click(object sender, EventArgs e)
        {
            ShowPage(Party.instance ?? new Party());
        }

        private void btcue_Click(object sender, EventArgs e)
        {
            ShowPage(Cue.instance ?? new Cue());
            ClientSend.sendGetCue(PartyHandler.partyID);
        }

        private void btfriends_Click(object sender, EventArgs e)
        {
            ShowPage(Friends.instance ?? new Friends());
            ClientSend.sendUpdateFriendlist();
        }

        private void pbsong_MouseClick(object sender, MouseEventArgs e)
        {
            // Sends the click position as a fraction of the bar width: a click at x = 260 on a
            // 1040-pixel bar sends 0.25.
            ClientSend.skip((float)e.X / pbsong.Width);
        }

        private void btplay_Click(object sender, EventArgs e)
        {
            ClientSend.play();
        }

        private void btpause_Click(object sender, EventArgs e)
        {
            ClientSend.pause();
        }

        private void btnext_Click(object sender, EventArgs e)
        {
            ClientSend.next();
        }

        private void tbvolume_Scroll(object sender, EventArgs e)
        {
            // The trackbar runs from 0 to 100, so 75 gives a volume of 0.75; this handler sends
            // nothing to the server.
            SongHandler.sp.setVolume(tbvolume.Value / 100f);
        }

        private void btaddsong_Click(object sender, EventArgs e)
        {
            ClientSend.addsong(tburl.Text);
        }

        private void btjoin_Click(object sender, EventArgs e)
        {
            ClientSend.joinParty(invitefrom);
            pninvite.Visible = false;
        }

        private void btdecline_Click(object sender, EventArgs e)
        {
            pninvite.Visible = false;
        }

        private void Window_FormClosed(object sender, FormClosedEventArgs e)
        {
            Core.instance.client.Disconnect();
            Application.Exit();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            pnpages = new Panel();
            btsearch = new Button();
            btparty = new Button();
            btcue = new Button();
            btfriends = new Button();
            pnpage = new Panel();
            lbsongtitle = new Label();
            pbsong = new ProgressBar();
            btplay = new Button();
            btpause = new Button();
            btnext = new Button();
            tbvolume = new TrackBar();
            tburl = new TextBox();
            btaddsong = new Button();
            pninvite = new Panel();
            lbinvite = new Label();
            btjoin = new Button();
            btdecline = new Button();
            pnpages.SuspendLayout();
            pninvite.SuspendLayout();
            ((ISupportInitialize)tbvolume).BeginInit();
            SuspendLayout();
            // 
            // pnpages
            // 
            pnpages.Controls.Add(btsearch);
            pnpages.Controls.Add(btparty);
            pnpages.Controls.Add(btcue);
            pnpages.Controls.Add(btfriends);
            pnpages.Dock = DockStyle.Top;
            pnpages.Name = "pnpages";
            pnpages.Size = new Size(1064, 40);
            // 
            // btsearch
            // 
            btsearch.Location = new Point(12, 8);
            btsearch.Name = "btsearch";
            btsearch.Size = new Size(90, 25);
            btsearch.Text = "Search";
            btsearch.UseVisualStyleBackColor = true;
            btsearch.Click += new EventHandler(btsearch_Click);
            // 
            // btparty
            // 
            btparty.Location = new Point(108, 8);
            btparty.Name = "btparty";
            btparty.Size = new Size(90, 25);
            btparty.Text = "Party";
            btparty.UseVisualStyleBackColor = true;
            btparty.Click += new EventHandler(btparty_Click);
            // 
            // btcue
            // 
            btcue.Location = new Point(204, 8);
            btcue.Name = "btcue";
            btcue.Size = new Size(90, 25);
            btcue.Text = "Cue";
            btcue.UseVisualStyleBackColor = true;
            btcue.Click += new EventHandler(btcue_Click);
            // 
            // btfriends
            // 
            btfriends.Location = new Point(300, 8);
            btfriends.Name = "btfriends";
            btfriends.Size = new Size(90, 25);
            btfriends.Text = "Friends";
            btfriends.UseVisualStyleBackColor = true;
            btfriends.Click += new EventHandler(btfriends_Click);
            // 
            // pnpage
            // 
            pnpage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pnpage.Location = new Point(0, 40);
            pnpage.Name = "pnpage";
            pnpage.Size = new Size(1064, 651);
            // 
            // lbsongtitle
            // 
            lbsongtitle.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            lbsongtitle.ForeColor = Color.White;
            lbsongtitle.Location = new Point(12, 700);
            lbsongtitle.Name = "lbsongtitle";
            lbsongtitle.Size = new Size(500, 20);
            lbsongtitle.Text = "No song";
            // 
            // pbsong
            // 
            pbsong.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pbsong.Location = new Point(12, 724);
            pbsong.Name = "pbsong";
            pbsong.Size = new Size(1040, 16);
            pbsong.MouseClick += new MouseEventHandler(pbsong_MouseClick);
            // 
            // btplay
            // 
            btplay.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btplay.Location = new Point(12, 750);
            btplay.Name = "btplay";
            btplay.Size = new Size(70, 25);
            btplay.Text = "Play";
            btplay.UseVisualStyleBackColor = true;
            btplay.Click += new EventHandler(btplay_Click);
            // 
            // btpause
            // 
            btpause.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btpause.Location = new Point(88, 750);
            btpause.Name = "btpause";
            btpause.Size = new Size(70, 25);
            btpause.Text = "Pause";
            btpause.UseVisualStyleBackColor = true;
            btpause.Click += new EventHandler(btpause_Click);
            // 
            // btnext
            // 
            btnext.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnext.Location = new Point(164, 750);
            btnext.Name = "btnext";
            btnext.Size = new Size(70, 25);
            btnext.Text = "Next";
            btnext.UseVisualStyleBackColor = true;
            btnext.Click += new EventHandler(btnext_Click);
            // 
            // tbvolume
            // 
            tbvolume.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            tbvolume.Location = new Point(250, 746);
            tbvolume.Maximum = 100;
            tbvolume.Name = "tbvolume";
            tbvolume.Size = new Size(150, 45);
            tbvolume.TickStyle = TickStyle.None;
            tbvolume.Value = 100;
            tbvolume.Scroll += new EventHandler(tbvolume_Scroll);
            // 
            // tburl
            // 
            tburl.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            tburl.Location = new Point(620, 752);
            tburl.Name = "tburl";
            tburl.Size = new Size(330, 20);
            // 
            // btaddsong
            // 
            btaddsong.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btaddsong.Location = new Point(956, 750);
            btaddsong.Name = "btaddsong";
            btaddsong.Size = new Size(96, 25);
            btaddsong.Text = "Add song";
            btaddsong.UseVisualStyleBackColor = true;
            btaddsong.Click += new EventHandler(btaddsong_Click);
            // 
            // pninvite
            // 
            pninvite.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            pninvite.BackColor = Color.FromArgb(64, 64, 64);
            pninvite.Controls.Add(lbinvite);
            pninvite.Controls.Add(btjoin);
            pninvite.Controls.Add(btdecline);
            pninvite.Location = new Point(752, 48);
            pninvite.Name = "pninvite";
            pninvite.Size = new Size(300, 70);
            pninvite.Visible = false;
            // 
            // lbinvite
            // 
            lbinvite.ForeColor = Color.White;
            lbinvite.Location = new Point(8, 8);
            lbinvite.Name = "lbinvite";
            lbinvite.Size = new Size(284, 20);
            // 
            // btjoin
            // 
            btjoin.Location = new Point(8, 36);
            btjoin.Name = "btjoin";
            btjoin.Size = new Size(90, 25);
            btjoin.Text = "Join";
            btjoin.UseVisualStyleBackColor = true;
            btjoin.Click += new EventHandler(btjoin_Click);
            // 
            // btdecline
            // 
            btdecline.Location = new Point(104, 36);
            btdecline.Name = "btdecline";
            btdecline.Size = new Size(90, 25);
            btdecline.Text = "Decline";
            btdecline.UseVisualStyleBackColor = true;
            btdecline.Click += new EventHandler(btdecline_Click);
            // 
            // Window
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(42, 42, 42);
            ClientSize = new Size(1064, 790);
            Controls.Add(pninvite);
            Controls.Add(pnpage);
            Controls.Add(pnpages);
            Controls.Add(lbsongtitle);
            Controls.Add(pbsong);
            Controls.Add(btplay);
            Controls.Add(btpause);
            Controls.Add(btnext);
            Controls.Add(tbvolume);
            Controls.Add(tburl);
            Controls.Add(btaddsong);
            Name = "Window";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Torrodex";
            FormClosed += new FormClosedEventHandler(Window_FormClosed);
            pnpages.ResumeLayout(false);
            pninvite.ResumeLayout(false);
            ((ISupportInitialize)tbvolume).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
