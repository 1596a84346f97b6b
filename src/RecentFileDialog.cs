/*
 * Lists recent data sets in a modal dialog and reports the chosen row. The constructor copies
 * paths, pulse programs and titles from recent_files until n_files or the first "??" path; after
 * the dialog closes, the caller reads index, which is -1 when no row is selected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Modal list of the recently opened data sets; index is the chosen row (-1 for none).
    /// </summary>
    public class RecentFileDialog : Form
    {
        private ListView FileListView;
        private ColumnHeader PathColumn;
        private ColumnHeader SeqColumn;
        private ColumnHeader TitleColumn;
        private Button OK_Button;
        private Button Cancel_Button;

        public int index
        {
            get { return FileListView.SelectedIndices.Count > 0 ? FileListView.SelectedIndices[0] : -1; }
        }

        public RecentFileDialog(recent_files files)
        {
            InitializeComponent();
            // the list is filled from the top; a slot never used reads "??"
            for (int i = 0; i < files.n_files && files.file_path[i] != "??"; i++)
            {
                FileListView.Items.Add(new ListViewItem(new string[] { files.file_path[i], files.seq_name[i], files.short_text[i] }));
            }
            // Preselecting the top row lets Enter, bound to Open through AcceptButton, open it
            // without a click.
            if (FileListView.Items.Count > 0) FileListView.Items[0].Selected = true;
        }

        private void InitializeComponent()
        {
            this.FileListView = new ListView();
            this.PathColumn = new ColumnHeader();
            this.SeqColumn = new ColumnHeader();
            this.TitleColumn = new ColumnHeader();
            this.OK_Button = new Button();
            this.Cancel_Button = new Button();
            this.SuspendLayout();
            this.PathColumn.Text = "Data set";
            this.PathColumn.Width = 330;
            this.SeqColumn.Text = "Pulse program";
            this.SeqColumn.Width = 110;
            this.TitleColumn.Text = "Title";
            this.TitleColumn.Width = 200;
            this.FileListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.FileListView.Columns.AddRange(new ColumnHeader[] { this.PathColumn, this.SeqColumn, this.TitleColumn });
            this.FileListView.FullRowSelect = true;
            this.FileListView.HideSelection = false;
            this.FileListView.Location = new Point(12, 12);
            this.FileListView.MultiSelect = false;
            this.FileListView.Size = new Size(660, 190);
            this.FileListView.View = View.Details;
            this.FileListView.DoubleClick += new EventHandler(this.FileListView_DoubleClick);
            this.OK_Button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.OK_Button.DialogResult = DialogResult.OK;
            this.OK_Button.Location = new Point(516, 212);
            this.OK_Button.Size = new Size(75, 25);
            this.OK_Button.Text = "Open";
            this.Cancel_Button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.Cancel_Button.DialogResult = DialogResult.Cancel;
            this.Cancel_Button.Location = new Point(597, 212);
            this.Cancel_Button.Size = new Size(75, 25);
            this.Cancel_Button.Text = "Cancel";
            this.AcceptButton = this.OK_Button;
            this.CancelButton = this.Cancel_Button;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(684, 249);
            this.Controls.Add(this.FileListView);
            this.Controls.Add(this.OK_Button);
            this.Controls.Add(this.Cancel_Button);
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Recent Data Sets";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void FileListView_DoubleClick(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal dialog just as the Open button does.
            this.DialogResult = DialogResult.OK;
        }
    }
}
