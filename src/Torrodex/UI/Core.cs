/*
 * A start-up form that is never seen (opacity zero). It owns the network client and a 100 ms
 * WinForms timer that calls ThreadManager.UpdateMain on the UI thread. The constructor clears
 * leftover cached songs and logs how many were removed. On load it opens the Login window, hides
 * itself and loads song data. Static members expose the single instance, the login and window
 * forms, and helpers that show or hide the console window.
 */
using LanvonexUniversalLib.Logging;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Torrodex.UI
{
    public class Core : Form
    {
        #region openconsole
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// ShowWindow nCmdShow values: 0 hides the window, 5 shows it at its current size and
        /// position.
        /// </summary>
        const int SW_HIDE = 0;
        const int SW_SHOW = 5;

        public static void ShowConsole()
        {
            ShowWindow(GetConsoleWindow(), SW_SHOW);
            isConsoleVisivle = true;
        }
        public static void HideConsole()
        {
            ShowWindow(GetConsoleWindow(), SW_HIDE);
            isConsoleVisivle = false;
        }
        #endregion
        public static Core instance = null;
        public static Login login = null;
        public static Window window = null;
        /// <summary>
        /// Starts true and changes only through ShowConsole and HideConsole, not when the console
        /// is shown or hidden by other means.
        /// </summary>
        public static bool isConsoleVisivle = true;
        public Client client = null;

        public Timer timer = null;
        private Label label1;
        private IContainer components = null;


        public Core()
        {
            instance = this;
            client = new Client();
            timer = new Timer();
            timer.Interval = 100;
            timer.Tick += Timer_Tick;
            timer.Enabled = true;
            timer.Start();

            Log.Warning(SongHandler.clearCache().ToString() + " leftover cached songs deleted");
            InitializeComponent();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            ThreadManager.UpdateMain();
        }

        private void Core_Load(object sender, EventArgs e)
        {
            login = new Login();
            login.Show();
            Hidde();
            
            SongHandler.loadData();
        }

        public async void Hidde()
        {
            // Hide runs after a short delay so that it comes after the Load handler and the form's
            // first display, which would otherwise make it visible again.
            await Task.Delay(10);
            this.Hide();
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Core));
            label1 = new Label();
            SuspendLayout();
            // 
            // label1
            // 
            label1.Location = new Point(12, 9);
            label1.Name = "label1";
            label1.Size = new Size(137, 39);
            label1.TabIndex = 0;
            label1.Text = "Error";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // Core
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(161, 57);
            Controls.Add(label1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "Core";
            Opacity = 0D;
            Text = "Core";
            Load += new EventHandler(Core_Load);
            ResumeLayout(false);
        }
    }
}
