/*
 * Shows PartyHandler's static state and sends party requests through ClientSend, but changes none
 * of that state itself. UpdateData redraws the id label and the member list from PartyHandler. It
 * runs once when the page is built and is public, so later changes can be shown; it returns early
 * while no page exists.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Torrodex.UI.Forms
{
    /// <summary>
    /// The party page: its id, the members with the owner marked, create, join by id, leave and
    /// invite by username.
    /// </summary>
    public class Party : Form
    {
        public static Party instance = null;
        private Label lbpartyid;
        private ListBox lbmembers;
        private Button btcreate;
        private TextBox tbpartyid;
        private Button btjoin;
        private Button btleave;
        private TextBox tbinvite;
        private Button btinvite;
        private IContainer components = null;

        public Party()
        {
            instance = this;
            InitializeComponent();
            UpdateData();
        }

        /// <summary>Shows what PartyHandler holds; does nothing while no page exists.</summary>
        public static void UpdateData()
        {
            if (instance == null)
            {
                return;
            }
            // When isinparty is true and partyID is 12, the label reads "Party 12"; otherwise it
            // reads "No party", whatever partyID holds.
            instance.lbpartyid.Text = PartyHandler.isinparty ? "Party " + PartyHandler.partyID : "No party";
            instance.lbmembers.Items.Clear();
            // The list is cleared before this check, so leaving a party leaves it empty.
            if (!PartyHandler.isinparty)
            {
                return;
            }
            foreach (User user in PartyHandler.users)
            {
                // A member whose NiloxID equals ownerID gets " (owner)" after the name.
                instance.lbmembers.Items.Add(user.Username + (user.NiloxID == PartyHandler.ownerID ? " (owner)" : ""));
            }
        }

        private void btcreate_Click(object sender, EventArgs e)
        {
            ClientSend.createParty();
        }

        private void btjoin_Click(object sender, EventArgs e)
        {
            // Text such as "12a", or an empty box, fails TryParse, shows a one-second notice and
            // sends nothing.
            if (!int.TryParse(tbpartyid.Text, out int partyID))
            {
                Info.create("The party id must be a number!", 1);
                return;
            }
            ClientSend.joinParty(partyID);
        }

        private void btleave_Click(object sender, EventArgs e)
        {
            // Sends whatever id PartyHandler last held.
            ClientSend.leaveParty(PartyHandler.partyID);
        }

        private void btinvite_Click(object sender, EventArgs e)
        {
            ClientSend.sendInviteToParty(tbinvite.Text);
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
            lbpartyid = new Label();
            lbmembers = new ListBox();
            btcreate = new Button();
            tbpartyid = new TextBox();
            btjoin = new Button();
            btleave = new Button();
            tbinvite = new TextBox();
            btinvite = new Button();
            SuspendLayout();
            // 
            // lbpartyid
            // 
            lbpartyid.ForeColor = Color.White;
            lbpartyid.Location = new Point(12, 12);
            lbpartyid.Name = "lbpartyid";
            lbpartyid.Size = new Size(400, 20);
            // 
            // lbmembers
            // 
            lbmembers.BackColor = Color.FromArgb(42, 42, 42);
            lbmembers.ForeColor = Color.White;
            lbmembers.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            lbmembers.Location = new Point(12, 40);
            lbmembers.Name = "lbmembers";
            lbmembers.Size = new Size(400, 590);
            // 
            // btcreate
            // 
            btcreate.Location = new Point(430, 40);
            btcreate.Name = "btcreate";
            btcreate.Size = new Size(120, 25);
            btcreate.Text = "Create party";
            btcreate.UseVisualStyleBackColor = true;
            btcreate.Click += new EventHandler(btcreate_Click);
            // 
            // tbpartyid
            // 
            tbpartyid.Location = new Point(430, 82);
            tbpartyid.Name = "tbpartyid";
            tbpartyid.Size = new Size(200, 20);
            // 
            // btjoin
            // 
            btjoin.Location = new Point(636, 80);
            btjoin.Name = "btjoin";
            btjoin.Size = new Size(120, 25);
            btjoin.Text = "Join party";
            btjoin.UseVisualStyleBackColor = true;
            btjoin.Click += new EventHandler(btjoin_Click);
            // 
            // btleave
            // 
            btleave.Location = new Point(430, 120);
            btleave.Name = "btleave";
            btleave.Size = new Size(120, 25);
            btleave.Text = "Leave party";
            btleave.UseVisualStyleBackColor = true;
            btleave.Click += new EventHandler(btleave_Click);
            // 
            // tbinvite
            // 
            tbinvite.Location = new Point(430, 162);
            tbinvite.Name = "tbinvite";
            tbinvite.Size = new Size(200, 20);
            // 
            // btinvite
            // 
            btinvite.Location = new Point(636, 160);
            btinvite.Name = "btinvite";
            btinvite.Size = new Size(120, 25);
            btinvite.Text = "Invite";
            btinvite.UseVisualStyleBackColor = true;
            btinvite.Click += new EventHandler(btinvite_Click);
            // 
            // Party
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(42, 42, 42);
            ClientSize = new Size(1064, 651);
            Controls.Add(lbpartyid);
            Controls.Add(lbmembers);
            Controls.Add(btcreate);
            Controls.Add(tbpartyid);
            Controls.Add(btjoin);
            Controls.Add(btleave);
            Controls.Add(tbinvite);
            Controls.Add(btinvite);
            FormBorderStyle = FormBorderStyle.None;
            Name = "Party";
            Text = "Party";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
