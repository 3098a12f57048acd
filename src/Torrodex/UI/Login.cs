/*
 * Handles sign-in. The account service checks the username and password; a positive id is stored
 * in Me with the credentials and the auto-login choice, and Core's shared Client connects. When
 * the client raises OnConnected, the Window is created on the main thread through ThreadManager
 * and this form hides. Closing this form ends the application.
 */
using LanvonexUniversalLib.Logging;
using NiloxUniversalLib.Accounts;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Torrodex.UI
{
    /// <summary>
    /// Signs in with the account service, remembers the user in Me and connects to the server; once
    /// connected the Window takes its place.
    /// </summary>
    public class Login : Form
    {
        public static Login instance = null;
        private Label lbusername;
        private TextBox tbusername;
        private Label lbpassword;
        private TextBox tbpassword;
        private CheckBox cbautologin;
        private Button btlogin;
        private Label lbstatus;
        private IContainer components = null;

        public Login()
        {
            instance = this;
            InitializeComponent();
        }

        private void Login_Load(object sender, EventArgs e)
        {
            // loadME reads the file before it waits, so the saved choice is known here.
            Me.loadME();
            cbautologin.Checked = Me.autologin;
        }

        private void btlogin_Click(object sender, EventArgs e)
        {
            TryLogin(tbusername.Text, tbpassword.Text);
        }

        public void TryLogin(string username, string password)
        {
            int id = AccountService.SignIn(username, password);
            // Any id of zero or below counts as a refusal. The status text then asks for both
            // fields, and nothing is stored and no connection is made.
            if (id <= 0)
            {
                Log.Warning("[Login] - Sign in refused");
                lbstatus.Text = "Username and password are needed!";
                return;
            }

            Me.setCredentials(id, username, password);
            Me.setAutologin(cbautologin.Checked);
            lbstatus.Text = "Connecting...";

            Client client = Core.instance.client;
            // Removing the handler before adding it keeps only one attached when login is clicked
            // again, so a single connection opens only one Window.
            client.OnConnected -= Client_OnConnected;
            client.OnConnected += Client_OnConnected;
            client.ConnectToServer();
        }

        /// <summary>Raised on the connect callback's thread, so the Window is opened on the main thread.</summary>
        private void Client_OnConnected(object sender, EventArgs e)
        {
            ThreadManager.QueExecuteOnMainThread(() =>
            {
                Core.window = new Window();
                Core.window.Show();
                // Hide keeps this form alive, so Login_FormClosed does not run here.
                Hide();
            });
        }

        private void Login_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Ends the whole application, including any open Window.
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
            lbusername = new Label();
            tbusername = new TextBox();
            lbpassword = new Label();
            tbpassword = new TextBox();
            cbautologin = new CheckBox();
            btlogin = new Button();
            lbstatus = new Label();
            SuspendLayout();
            // 
            // lbusername
            // 
            lbusername.ForeColor = Color.White;
            lbusername.Location = new Point(30, 30);
            lbusername.Name = "lbusername";
            lbusername.Size = new Size(240, 15);
            lbusername.Text = "Username";
            // 
            // tbusername
            // 
            tbusername.Location = new Point(30, 48);
            tbusername.Name = "tbusername";
            tbusername.Size = new Size(240, 20);
            tbusername.TabIndex = 0;
            // 
            // lbpassword
            // 
            lbpassword.ForeColor = Color.White;
            lbpassword.Location = new Point(30, 80);
            lbpassword.Name = "lbpassword";
            lbpassword.Size = new Size(240, 15);
            lbpassword.Text = "Password";
            // 
            // tbpassword
            // 
            tbpassword.Location = new Point(30, 98);
            tbpassword.Name = "tbpassword";
            tbpassword.Size = new Size(240, 20);
            tbpassword.TabIndex = 1;
            tbpassword.UseSystemPasswordChar = true;
            // 
            // cbautologin
            // 
            cbautologin.ForeColor = Color.White;
            cbautologin.Location = new Point(30, 128);
            cbautologin.Name = "cbautologin";
            cbautologin.Size = new Size(240, 20);
            cbautologin.TabIndex = 2;
            cbautologin.Text = "stay logged in";
            // 
            // btlogin
            // 
            btlogin.Location = new Point(30, 158);
            btlogin.Name = "btlogin";
            btlogin.Size = new Size(240, 30);
            btlogin.TabIndex = 3;
            btlogin.Text = "Log in";
            btlogin.UseVisualStyleBackColor = true;
            btlogin.Click += new EventHandler(btlogin_Click);
            // 
            // lbstatus
            // 
            lbstatus.ForeColor = Color.White;
            lbstatus.Location = new Point(30, 196);
            lbstatus.Name = "lbstatus";
            lbstatus.Size = new Size(240, 20);
            // 
            // Login
            // 
            AcceptButton = btlogin;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(42, 42, 42);
            ClientSize = new Size(300, 230);
            Controls.Add(lbusername);
            Controls.Add(tbusername);
            Controls.Add(lbpassword);
            Controls.Add(tbpassword);
            Controls.Add(cbautologin);
            Controls.Add(btlogin);
            Controls.Add(lbstatus);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "Login";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Torrodex - Login";
            Load += new EventHandler(Login_Load);
            FormClosed += new FormClosedEventHandler(Login_FormClosed);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
