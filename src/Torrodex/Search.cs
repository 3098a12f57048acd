/*
 * A borderless window for searching songs. The search button sends the typed text through
 * ClientSend.searchQuerry. Results arrive later through updateSearchresult, which refills the grid
 * and keeps a list in the same order. Clicking a cell in the last column, the play buttons,
 * requests the song at the clicked row. The constructor stores the form in the static instance so
 * other code can deliver results to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Torrodex
{
    /// <summary>
    /// opens up a window to search for the song instead of using the onscreen search
    /// </summary>
    public class Search : Form
    {
        /// <summary>
        /// Holds the most recently constructed Search; each new form replaces it.
        /// </summary>
        public static Search instance;
        private DataGridView dataGridView1;
        private Button button1;
        private TextBox tbsearch;
        private DataGridViewTextBoxColumn title;
        private DataGridViewTextBoxColumn author;
        private DataGridViewTextBoxColumn duration;
        private DataGridViewButtonColumn play;
        public List<global::Song> currentlist = new List<global::Song>();
        private IContainer components = null;

        public Search()
        {
            instance = this;
            InitializeComponent();
        }

        void button1_Click(object sender, EventArgs e)
        {
            ClientSend.searchQuerry(tbsearch.Text);
        }

        public void updateSearchresult(List<global::Song> result)
        {
            dataGridView1.Rows.Clear();
            // A copy is kept so that grid row n keeps matching currentlist[n] even if the caller
            // later changes its own list.
            currentlist = result.ToList();

            foreach (global::Song song in result)
            {
                dataGridView1.Rows.Add(song.title,song.author,song.duration);
            }
        }

        private void dataGridView1_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.ColumnIndex == dataGridView1.Columns.Count -1)
            {
                // RowIndex is -1 for a header click, and the upper bound skips any row with no
                // matching entry in currentlist.
                if(e.RowIndex >= 0 && e.RowIndex <= currentlist.Count - 1)
                {
                    ClientSend.requestSong(currentlist[e.RowIndex]);
                }
            }
        }

        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Search));
            dataGridView1 = new DataGridView();
            title = new DataGridViewTextBoxColumn();
            author = new DataGridViewTextBoxColumn();
            duration = new DataGridViewTextBoxColumn();
            play = new DataGridViewButtonColumn();
            button1 = new Button();
            tbsearch = new TextBox();
            ((ISupportInitialize)dataGridView1).BeginInit();
            SuspendLayout();
            // 
            // dataGridView1
            // 
            dataGridView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView1.Columns.AddRange(new DataGridViewColumn[] { title, author, duration, play });
            dataGridView1.Location = new Point(12, 166);
            dataGridView1.Name = "dataGridView1";
            dataGridView1.RowHeadersVisible = false;
            dataGridView1.Size = new Size(1040, 473);
            dataGridView1.TabIndex = 0;
            dataGridView1.CellContentClick += new DataGridViewCellEventHandler(dataGridView1_CellContentClick);
            dataGridView1.CellMouseClick += new DataGridViewCellMouseEventHandler(dataGridView1_CellMouseClick);
            // 
            // title
            // 
            title.HeaderText = "Title";
            title.Name = "title";
            title.ReadOnly = true;
            title.Width = 200;
            // 
            // author
            // 
            author.HeaderText = "Author";
            author.Name = "author";
            author.ReadOnly = true;
            author.Width = 200;
            // 
            // duration
            // 
            duration.HeaderText = "Duration";
            duration.Name = "duration";
            duration.ReadOnly = true;
            // 
            // play
            // 
            play.HeaderText = "play";
            play.Name = "play";
            // 
            // button1
            // 
            button1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button1.Location = new Point(929, 48);
            button1.Name = "button1";
            button1.Size = new Size(76, 67);
            button1.TabIndex = 1;
            button1.Text = "btsearch";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click);
            // 
            // tbsearch
            // 
            tbsearch.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            tbsearch.Location = new Point(117, 72);
            tbsearch.Name = "tbsearch";
            tbsearch.Size = new Size(792, 20);
            tbsearch.TabIndex = 2;
            // 
            // Search
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(42, 42, 42);
            ClientSize = new Size(1064, 651);
            Controls.Add(tbsearch);
            Controls.Add(button1);
            Controls.Add(dataGridView1);
            FormBorderStyle = FormBorderStyle.None;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "Search";
            Text = "Search";
            ((ISupportInitialize)dataGridView1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
