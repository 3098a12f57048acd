/*
 * Keeps the last cue in a static field, so it survives while no Cue page exists. setCue stores the
 * list and, when a page exists, rewrites the list box with one line per song. A new page then
 * replays the stored list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Torrodex.UI.Forms
{
    using Song = global::Song;

    /// <summary>
    /// The cue page: the songs queued in the party, as the server last sent them.
    /// </summary>
    public class Cue : Form
    {
        public static Cue instance = null;
        private static List<Song> cue = new List<Song>();
        private ListBox lbcue;
        private IContainer components = null;

        public Cue()
        {
            instance = this;
            InitializeComponent();
            // Fills the new list box with the cue that was kept before this page existed.
            setCue(cue);
        }

        /// <summary>Keeps the cue and shows it when the page exists.</summary>
        public static void setCue(List<Song> songs)
        {
            cue = songs;
            if (instance == null)
            {
                return;
            }
            instance.lbcue.Items.Clear();
            foreach (Song song in songs)
            {
                // A song titled A by B that lasts 180 seconds shows as "A - B (180s)".
                instance.lbcue.Items.Add(song.title + " - " + song.author + $" ({song.duration}s)");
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
            lbcue = new ListBox();
            SuspendLayout();
            // 
            // lbcue
            // 
            lbcue.BackColor = Color.FromArgb(42, 42, 42);
            lbcue.ForeColor = Color.White;
            lbcue.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lbcue.Location = new Point(12, 12);
            lbcue.Name = "lbcue";
            lbcue.Size = new Size(1040, 627);
            // 
            // Cue
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(42, 42, 42);
            ClientSize = new Size(1064, 651);
            Controls.Add(lbcue);
            FormBorderStyle = FormBorderStyle.None;
            Name = "Cue";
            Text = "Cue";
            ResumeLayout(false);
        }
    }
}
