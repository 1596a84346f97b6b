/*
 * Lays out five fixed groups of text boxes. Their buttons only re-raise public events, and the
 * dialog itself reads no files and parses nothing. A handler gets the dialog as sender and reads
 * the string properties, which pass straight through to the boxes, so setting a property
 * beforehand pre-fills its box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Modeless panel for FID arithmetic on files in the data folder. Each button raises its
    /// event with the dialog as sender; the handlers read the file names and values below.
    /// </summary>
    public class FID_MathDialog : Form
    {
        private GroupBox SplitGroup;
        private Label RealFileLabel;
        private TextBox RealFileTextBox;
        private Label ImagFileLabel;
        private TextBox ImagFileTextBox;
        private Button SplitButton;
        private GroupBox CombineGroup;
        private Label Fid1Label;
        private TextBox Fid1TextBox;
        private Label Fid1MultLabel;
        private TextBox Fid1MultTextBox;
        private Label Fid2Label;
        private TextBox Fid2TextBox;
        private Label Fid2MultLabel;
        private TextBox Fid2MultTextBox;
        private Label ResultLabel;
        private TextBox ResultTextBox;
        private Button CombineButton;
        private Button AddSubButton;
        private GroupBox SaveGroup;
        private Label OutputLabel;
        private TextBox OutputTextBox;
        private Button SaveButton;
        private GroupBox PhaseGroup;
        private Label Phase0Label;
        private TextBox Phase0TextBox;
        private Label PhaseIncrLabel;
        private TextBox PhaseIncrTextBox;
        private Label PhaseOutputLabel;
        private TextBox PhaseOutputTextBox;
        private Button PhaseButton;
        private GroupBox PhaseFileGroup;
        private Label Phase0FileLabel;
        private TextBox Phase0FileTextBox;
        private Label PhaseIncrFileLabel;
        private TextBox PhaseIncrFileTextBox;
        private Label PhaseFileLabel;
        private TextBox PhaseFileTextBox;
        private Button PhaseFileButton;
        /// <summary>
        /// Also set as CancelButton, so Escape closes the window like a click.
        /// </summary>
        private Button CloseButton;

        /// <summary>
        /// Each event passes this dialog as sender rather than the button, so a handler can cast
        /// sender and reach every field. With no subscriber, ?.Invoke makes the click do nothing.
        /// </summary>
        public event EventHandler split_t1;
        public event EventHandler save_fid;
        public event EventHandler phase_fid_file;
        public event EventHandler phase_fid;
        public event EventHandler combine_fids;
        public event EventHandler add_sub_fids;

        /// <summary>
        /// Returns the raw box text, untrimmed and unparsed; an empty box gives an empty string,
        /// and turning it into a number or file name is left to the handlers.
        /// </summary>
        public string real_file
        {
            get { return RealFileTextBox.Text; }
            set { RealFileTextBox.Text = value; }
        }

        public string imag_file
        {
            get { return ImagFileTextBox.Text; }
            set { ImagFileTextBox.Text = value; }
        }

        public string fid1
        {
            get { return Fid1TextBox.Text; }
            set { Fid1TextBox.Text = value; }
        }

        /// <summary>
        /// combine_fids and add_sub_fids are raised from the same group, so both see the same FID
        /// names, multipliers and result name.
        /// </summary>
        public string fid1_mult
        {
            get { return Fid1MultTextBox.Text; }
            set { Fid1MultTextBox.Text = value; }
        }

        public string fid2
        {
            get { return Fid2TextBox.Text; }
            set { Fid2TextBox.Text = value; }
        }

        public string fid2_mult
        {
            get { return Fid2MultTextBox.Text; }
            set { Fid2MultTextBox.Text = value; }
        }

        public string fid_result
        {
            get { return ResultTextBox.Text; }
            set { ResultTextBox.Text = value; }
        }

        public string fid_output
        {
            get { return OutputTextBox.Text; }
            set { OutputTextBox.Text = value; }
        }

        /// <summary>
        /// The Phase FID and Phase FID File groups have separate boxes, so a value typed in one
        /// does not show in the other's properties.
        /// </summary>
        public string phase0
        {
            get { return Phase0TextBox.Text; }
            set { Phase0TextBox.Text = value; }
        }

        public string phase_incr
        {
            get { return PhaseIncrTextBox.Text; }
            set { PhaseIncrTextBox.Text = value; }
        }

        public string phase_fid_output
        {
            get { return PhaseOutputTextBox.Text; }
            set { PhaseOutputTextBox.Text = value; }
        }

        public string phase0_file
        {
            get { return Phase0FileTextBox.Text; }
            set { Phase0FileTextBox.Text = value; }
        }

        public string phase_incr_file
        {
            get { return PhaseIncrFileTextBox.Text; }
            set { PhaseIncrFileTextBox.Text = value; }
        }

        public string phase_fid_file_inout
        {
            get { return PhaseFileTextBox.Text; }
            set { PhaseFileTextBox.Text = value; }
        }

        public FID_MathDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The layout is fixed: each group is 420 pixels wide at x = 12, with its first button at x
        /// = 315, and the groups stack 8 pixels apart. For example, the save group at y = 198
        /// follows the combine group at 75 + 115 + 8.
        /// </summary>
        private void InitializeComponent()
        {
            this.SplitGroup = new GroupBox();
            this.RealFileLabel = new Label();
            this.RealFileTextBox = new TextBox();
            this.ImagFileLabel = new Label();
            this.ImagFileTextBox = new TextBox();
            this.SplitButton = new Button();
            this.CombineGroup = new GroupBox();
            this.Fid1Label = new Label();
            this.Fid1TextBox = new TextBox();
            this.Fid1MultLabel = new Label();
            this.Fid1MultTextBox = new TextBox();
            this.Fid2Label = new Label();
            this.Fid2TextBox = new TextBox();
            this.Fid2MultLabel = new Label();
            this.Fid2MultTextBox = new TextBox();
            this.ResultLabel = new Label();
            this.ResultTextBox = new TextBox();
            this.CombineButton = new Button();
            this.AddSubButton = new Button();
            this.SaveGroup = new GroupBox();
            this.OutputLabel = new Label();
            this.OutputTextBox = new TextBox();
            this.SaveButton = new Button();
            this.PhaseGroup = new GroupBox();
            this.Phase0Label = new Label();
            this.Phase0TextBox = new TextBox();
            this.PhaseIncrLabel = new Label();
            this.PhaseIncrTextBox = new TextBox();
            this.PhaseOutputLabel = new Label();
            this.PhaseOutputTextBox = new TextBox();
            this.PhaseButton = new Button();
            this.PhaseFileGroup = new GroupBox();
            this.Phase0FileLabel = new Label();
            this.Phase0FileTextBox = new TextBox();
            this.PhaseIncrFileLabel = new Label();
            this.PhaseIncrFileTextBox = new TextBox();
            this.PhaseFileLabel = new Label();
            this.PhaseFileTextBox = new TextBox();
            this.PhaseFileButton = new Button();
            this.CloseButton = new Button();
            this.SplitGroup.SuspendLayout();
            this.CombineGroup.SuspendLayout();
            this.SaveGroup.SuspendLayout();
            this.PhaseGroup.SuspendLayout();
            this.PhaseFileGroup.SuspendLayout();
            this.SuspendLayout();
            // split a 2D FID into its odd and even t1 increments
            this.SplitGroup.Location = new Point(12, 12);
            this.SplitGroup.Size = new Size(420, 55);
            this.SplitGroup.Text = "Split t1 (2D)";
            this.RealFileLabel.Location = new Point(10, 25);
            this.RealFileLabel.Size = new Size(55, 20);
            this.RealFileLabel.Text = "Real file:";
            this.RealFileTextBox.Location = new Point(70, 22);
            this.RealFileTextBox.Size = new Size(80, 20);
            this.ImagFileLabel.Location = new Point(160, 25);
            this.ImagFileLabel.Size = new Size(60, 20);
            this.ImagFileLabel.Text = "Imag. file:";
            this.ImagFileTextBox.Location = new Point(225, 22);
            this.ImagFileTextBox.Size = new Size(80, 20);
            this.SplitButton.Location = new Point(315, 20);
            this.SplitButton.Size = new Size(95, 24);
            this.SplitButton.Text = "Split t1";
            this.SplitButton.Click += (s, e) => split_t1?.Invoke(this, e);
            this.SplitGroup.Controls.Add(this.RealFileLabel);
            this.SplitGroup.Controls.Add(this.RealFileTextBox);
            this.SplitGroup.Controls.Add(this.ImagFileLabel);
            this.SplitGroup.Controls.Add(this.ImagFileTextBox);
            this.SplitGroup.Controls.Add(this.SplitButton);
            // combine two FID files into one (interleaved t1), or add them point by point
            this.CombineGroup.Location = new Point(12, 75);
            this.CombineGroup.Size = new Size(420, 115);
            this.CombineGroup.Text = "Combine / Add FIDs";
            this.Fid1Label.Location = new Point(10, 25);
            this.Fid1Label.Size = new Size(55, 20);
            this.Fid1Label.Text = "FID 1:";
            this.Fid1TextBox.Location = new Point(70, 22);
            this.Fid1TextBox.Size = new Size(80, 20);
            this.Fid1MultLabel.Location = new Point(160, 25);
            this.Fid1MultLabel.Size = new Size(60, 20);
            this.Fid1MultLabel.Text = "times:";
            this.Fid1MultTextBox.Location = new Point(225, 22);
            this.Fid1MultTextBox.Size = new Size(80, 20);
            this.Fid2Label.Location = new Point(10, 53);
            this.Fid2Label.Size = new Size(55, 20);
            this.Fid2Label.Text = "FID 2:";
            this.Fid2TextBox.Location = new Point(70, 50);
            this.Fid2TextBox.Size = new Size(80, 20);
            this.Fid2MultLabel.Location = new Point(160, 53);
            this.Fid2MultLabel.Size = new Size(60, 20);
            this.Fid2MultLabel.Text = "times:";
            this.Fid2MultTextBox.Location = new Point(225, 50);
            this.Fid2MultTextBox.Size = new Size(80, 20);
            this.ResultLabel.Location = new Point(10, 81);
            this.ResultLabel.Size = new Size(55, 20);
            this.ResultLabel.Text = "Result:";
            this.ResultTextBox.Location = new Point(70, 78);
            this.ResultTextBox.Size = new Size(80, 20);
            this.CombineButton.Location = new Point(315, 20);
            this.CombineButton.Size = new Size(95, 24);
            this.CombineButton.Text = "Combine FIDs";
            this.CombineButton.Click += (s, e) => combine_fids?.Invoke(this, e);
            this.AddSubButton.Location = new Point(315, 48);
            this.AddSubButton.Size = new Size(95, 24);
            this.AddSubButton.Text = "Add/Sub FIDs";
            this.AddSubButton.Click += (s, e) => add_sub_fids?.Invoke(this, e);
            this.CombineGroup.Controls.Add(this.Fid1Label);
            this.CombineGroup.Controls.Add(this.Fid1TextBox);
            this.CombineGroup.Controls.Add(this.Fid1MultLabel);
            this.CombineGroup.Controls.Add(this.Fid1MultTextBox);
            this.CombineGroup.Controls.Add(this.Fid2Label);
            this.CombineGroup.Controls.Add(this.Fid2TextBox);
            this.CombineGroup.Controls.Add(this.Fid2MultLabel);
            this.CombineGroup.Controls.Add(this.Fid2MultTextBox);
            this.CombineGroup.Controls.Add(this.ResultLabel);
            this.CombineGroup.Controls.Add(this.ResultTextBox);
            this.CombineGroup.Controls.Add(this.CombineButton);
            this.CombineGroup.Controls.Add(this.AddSubButton);
            // write the FID in memory to a file
            this.SaveGroup.Location = new Point(12, 198);
            this.SaveGroup.Size = new Size(420, 55);
            this.SaveGroup.Text = "Save FID";
            this.OutputLabel.Location = new Point(10, 25);
            this.OutputLabel.Size = new Size(55, 20);
            this.OutputLabel.Text = "Output:";
            this.OutputTextBox.Location = new Point(70, 22);
            this.OutputTextBox.Size = new Size(80, 20);
            this.SaveButton.Location = new Point(315, 20);
            this.SaveButton.Size = new Size(95, 24);
            this.SaveButton.Text = "Save FID";
            this.SaveButton.Click += (s, e) => save_fid?.Invoke(this, e);
            this.SaveGroup.Controls.Add(this.OutputLabel);
            this.SaveGroup.Controls.Add(this.OutputTextBox);
            this.SaveGroup.Controls.Add(this.SaveButton);
            // phase the FID in memory (degrees, incremented per t1 row) and write it out
            this.PhaseGroup.Location = new Point(12, 261);
            this.PhaseGroup.Size = new Size(420, 85);
            this.PhaseGroup.Text = "Phase FID";
            this.Phase0Label.Location = new Point(10, 25);
            this.Phase0Label.Size = new Size(55, 20);
            this.Phase0Label.Text = "Phase:";
            this.Phase0TextBox.Location = new Point(70, 22);
            this.Phase0TextBox.Size = new Size(80, 20);
            this.PhaseIncrLabel.Location = new Point(160, 25);
            this.PhaseIncrLabel.Size = new Size(60, 20);
            this.PhaseIncrLabel.Text = "Increment:";
            this.PhaseIncrTextBox.Location = new Point(225, 22);
            this.PhaseIncrTextBox.Size = new Size(80, 20);
            this.PhaseOutputLabel.Location = new Point(10, 53);
            this.PhaseOutputLabel.Size = new Size(55, 20);
            this.PhaseOutputLabel.Text = "Output:";
            this.PhaseOutputTextBox.Location = new Point(70, 50);
            this.PhaseOutputTextBox.Size = new Size(80, 20);
            this.PhaseButton.Location = new Point(315, 20);
            this.PhaseButton.Size = new Size(95, 24);
            this.PhaseButton.Text = "Phase FID";
            this.PhaseButton.Click += (s, e) => phase_fid?.Invoke(this, e);
            this.PhaseGroup.Controls.Add(this.Phase0Label);
            this.PhaseGroup.Controls.Add(this.Phase0TextBox);
            this.PhaseGroup.Controls.Add(this.PhaseIncrLabel);
            this.PhaseGroup.Controls.Add(this.PhaseIncrTextBox);
            this.PhaseGroup.Controls.Add(this.PhaseOutputLabel);
            this.PhaseGroup.Controls.Add(this.PhaseOutputTextBox);
            this.PhaseGroup.Controls.Add(this.PhaseButton);
            // phase a 2D FID file in place
            this.PhaseFileGroup.Location = new Point(12, 354);
            this.PhaseFileGroup.Size = new Size(420, 85);
            this.PhaseFileGroup.Text = "Phase FID File";
            this.Phase0FileLabel.Location = new Point(10, 25);
            this.Phase0FileLabel.Size = new Size(55, 20);
            this.Phase0FileLabel.Text = "Phase:";
            this.Phase0FileTextBox.Location = new Point(70, 22);
            this.Phase0FileTextBox.Size = new Size(80, 20);
            this.PhaseIncrFileLabel.Location = new Point(160, 25);
            this.PhaseIncrFileLabel.Size = new Size(60, 20);
            this.PhaseIncrFileLabel.Text = "Increment:";
            this.PhaseIncrFileTextBox.Location = new Point(225, 22);
            this.PhaseIncrFileTextBox.Size = new Size(80, 20);
            this.PhaseFileLabel.Location = new Point(10, 53);
            this.PhaseFileLabel.Size = new Size(55, 20);
            this.PhaseFileLabel.Text = "File:";
            this.PhaseFileTextBox.Location = new Point(70, 50);
            this.PhaseFileTextBox.Size = new Size(80, 20);
            this.PhaseFileButton.Location = new Point(315, 20);
            this.PhaseFileButton.Size = new Size(95, 24);
            this.PhaseFileButton.Text = "Phase File";
            this.PhaseFileButton.Click += (s, e) => phase_fid_file?.Invoke(this, e);
            this.PhaseFileGroup.Controls.Add(this.Phase0FileLabel);
            this.PhaseFileGroup.Controls.Add(this.Phase0FileTextBox);
            this.PhaseFileGroup.Controls.Add(this.PhaseIncrFileLabel);
            this.PhaseFileGroup.Controls.Add(this.PhaseIncrFileTextBox);
            this.PhaseFileGroup.Controls.Add(this.PhaseFileLabel);
            this.PhaseFileGroup.Controls.Add(this.PhaseFileTextBox);
            this.PhaseFileGroup.Controls.Add(this.PhaseFileButton);
            this.CloseButton.Location = new Point(357, 449);
            this.CloseButton.Size = new Size(75, 25);
            this.CloseButton.Text = "Close";
            this.CloseButton.Click += (s, e) => this.Close();
            this.CancelButton = this.CloseButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(444, 486);
            this.Controls.Add(this.SplitGroup);
            this.Controls.Add(this.CombineGroup);
            this.Controls.Add(this.SaveGroup);
            this.Controls.Add(this.PhaseGroup);
            this.Controls.Add(this.PhaseFileGroup);
            this.Controls.Add(this.CloseButton);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.ShowInTaskbar = false;
            this.Text = "FID Math";
            this.SplitGroup.ResumeLayout(false);
            this.SplitGroup.PerformLayout();
            this.CombineGroup.ResumeLayout(false);
            this.CombineGroup.PerformLayout();
            this.SaveGroup.ResumeLayout(false);
            this.SaveGroup.PerformLayout();
            this.PhaseGroup.ResumeLayout(false);
            this.PhaseGroup.PerformLayout();
            this.PhaseFileGroup.ResumeLayout(false);
            this.PhaseFileGroup.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
