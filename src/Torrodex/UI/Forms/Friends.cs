/*
 * Shows the friend list the server sends and turns button clicks into requests through ClientSend.
 * The page never edits the list itself; Refresh asks the server to send it again. updateFriendlist
 * keeps the list, so a selected row's index points to the same User when inviting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Torrodex.UI.Forms
{
    /// <summary>
    /// The friends page: the friend list with online state, add a friend by username and invite the
    /// selected friend to the party.
    /// </summary>
    public class Friends : Form
    {
        public static Friends instance = null;
        private List<User> friendlist = new List<User>();
        private ListBox lbfriends;
        private Button btrefresh;
        private TextBox tbusername;
        private Button btaddfriend;
        private Button btinvite;
        private IContainer components = null;

        public Friends()
        {
            instance = this;
            InitializeComponent();
        }

        /// <summary>
        /// Works through instance, so a Friends page must already exist when this is called. Rows
        /// follow the order of friends, and friendlist is replaced, not merged, so row i always
        /// matches friends[i].
        /// </summary>
        public static void updateFriendlist(List<User> friends)
        {
            instance.friendlist = friends;
            instance.lbfriends.Items.Clear();
            foreach (User friend in friends)
            {
                instance.lbfriends.Items.Add(friend.Username + (friend.online ? " (online)" : " (offline)"));
            }
        }

        private void btrefresh_Click(object sender, EventArgs e)
        {
            ClientSend.sendUpdateFriendlist();
        }

        private void btaddfriend_Click(object sender, EventArgs e)
        {
            ClientSend.sendAddFriend(tbusername.Text);
        }

        private void btinvite_Click(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when no row is selected, so nothing is sent then.
            if (lbfriends.SelectedIndex >= 0)
            {
                ClientSend.sendInviteToParty(friendlist[lbfriends.SelectedIndex].Username);
            }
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
            lbfriends = new ListBox();
            btrefresh = new Button();
            tbusername = new TextBox();
            btaddfriend = new Button();
            btinvite = new Button();
            SuspendLayout();
            // 
            // lbfriends
            // 
            lbfriends.BackColor = Color.FromArgb(42, 42, 42);
            lbfriends.ForeColor = Color.White;
            lbfriends.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            lbfriends.Location = new Point(12, 12);
            lbfriends.Name = "lbfriends";
            lbfriends.Size = new Size(400, 627);
            // 
            // btrefresh
            // 
            btrefresh.Location = new Point(430, 12);
            btrefresh.Name = "btrefresh";
            btrefresh.Size = new Size(120, 25);
            btrefresh.Text = "Refresh";
            btrefresh.UseVisualStyleBackColor = true;
            btrefresh.Click += new EventHandler(btrefresh_Click);
            // 
            // tbusername
            // 
            tbusername.Location = new Point(430, 54);
            tbusername.Name = "tbusername";
            tbusername.Size = new Size(200, 20);
            // 
            // btaddfriend
            // 
            btaddfriend.Location = new Point(636, 52);
            btaddfriend.Name = "btaddfriend";
            btaddfriend.Size = new Size(120, 25);
            btaddfriend.Text = "Add friend";
            btaddfriend.UseVisualStyleBackColor = true;
            btaddfriend.Click += new EventHandler(btaddfriend_Click);
            // 
            // btinvite
            // 
            btinvite.Location = new Point(430, 92);
            btinvite.Name = "btinvite";
            btinvite.Size = new Size(200, 25);
            btinvite.Text = "Invite to party";
            btinvite.UseVisualStyleBackColor = true;
            btinvite.Click += new EventHandler(btinvite_Click);
            // 
            // Friends
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(42, 42, 42);
            ClientSize = new Size(1064, 651);
            Controls.Add(lbfriends);
            Controls.Add(btrefresh);
            Controls.Add(tbusername);
            Controls.Add(btaddfriend);
            Controls.Add(btinvite);
            FormBorderStyle = FormBorderStyle.None;
            Name = "Friends";
            Text = "Friends";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
