/*
 * Shows a borderless, topmost notice near the bottom-right corner of the primary screen's working
 * area. create sets the text, starts the timer and shows the form, and the first tick stops the
 * timer and closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Torrodex
{
    /// <summary>
    /// A small notice that shows a text for some seconds and closes itself.
    /// </summary>
    public class Info : Form
    {
        private Label lbtext;
        private Timer timer;

        public Info()
        {
            InitializeComponent();
        }

        public static void create(string text, int seconds)
        {
            Info info = new Info();
            info.Text = text;
            info.lbtext.Text = text;
            // A value of 2 gives 2000 ms, so the notice closes after two seconds.
            info.timer.Interval = seconds * 1000;
            info.timer.Start();
            info.Show();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            Close();
        }

        private void InitializeComponent()
        {
            lbtext = new Label();
            timer = new Timer();
            SuspendLayout();
            // 
            // lbtext
            // 
            lbtext.Dock = DockStyle.Fill;
            lbtext.ForeColor = Color.White;
            lbtext.Name = "lbtext";
            lbtext.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // timer
            // 
            timer.Tick += new EventHandler(timer_Tick);
            // 
            // Info
            // 
            BackColor = Color.FromArgb(42, 42, 42);
            ClientSize = new Size(260, 50);
            Controls.Add(lbtext);
            FormBorderStyle = FormBorderStyle.None;
            Name = "Info";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(Screen.PrimaryScreen.WorkingArea.Right - 270, Screen.PrimaryScreen.WorkingArea.Bottom - 60);
            TopMost = true;
            Text = "Info";
            ResumeLayout(false);
        }
    }
}
