/*
 * Holds a peak's label and four assignment lists for editing. The caller fills the properties,
 * shows the dialog modally and reads them back afterwards. Each property reads or writes its
 * control directly, so nothing is parsed or checked here. Edits still show in the getters after
 * Cancel, so the DialogResult decides whether to use them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Modal dialog to edit a 2D peak's label and its COSY, TOCSY, NOESY and HMBC assignments,
    /// one shift a line. f1 and f2 show the peak position.
    /// </summary>
    public class PeakAssignmentDlg : Form
    {
        private Label F2Label;
        private Label F1Label;
        private Label LabelLabel;
        private TextBox LabelTextBox;
        private Label COSY_Label;
        private TextBox COSY_TextBox;
        private Label TOCSY_Label;
        private TextBox TOCSY_TextBox;
        private Label NOESY_Label;
        private TextBox NOESY_TextBox;
        private Label HMBC_Label;
        private TextBox HMBC_TextBox;
        private Button OK_Button;
        private Button Cancel_Button;

        /// <summary>
        /// f2 and f1 only set the text of labels the user cannot edit, so the getters return
        /// whatever the caller last set.
        /// </summary>
        public string f2
        {
            get { return F2Label.Text; }
            set { F2Label.Text = value; }
        }

        public string f1
        {
            get { return F1Label.Text; }
            set { F1Label.Text = value; }
        }

        public string label
        {
            get { return LabelTextBox.Text; }
            set { LabelTextBox.Text = value; }
        }

        /// <summary>
        /// The four list boxes accept Enter as a new line, so Enter there adds a line; only in the
        /// single-line label box does Enter press OK.
        /// </summary>
        public string COSY_text
        {
            get { return COSY_TextBox.Text; }
            set { COSY_TextBox.Text = value; }
        }

        public string TOCSY_text
        {
            get { return TOCSY_TextBox.Text; }
            set { TOCSY_TextBox.Text = value; }
        }

        public string NOESY_text
        {
            get { return NOESY_TextBox.Text; }
            set { NOESY_TextBox.Text = value; }
        }

        public string HMBC_text
        {
            get { return HMBC_TextBox.Text; }
            set { HMBC_TextBox.Text = value; }
        }

        public PeakAssignmentDlg()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.F2Label = new Label();
            this.F1Label = new Label();
            this.LabelLabel = new Label();
            this.LabelTextBox = new TextBox();
            this.COSY_Label = new Label();
            this.COSY_TextBox = new TextBox();
            this.TOCSY_Label = new Label();
            this.TOCSY_TextBox = new TextBox();
            this.NOESY_Label = new Label();
            this.NOESY_TextBox = new TextBox();
            this.HMBC_Label = new Label();
            this.HMBC_TextBox = new TextBox();
            this.OK_Button = new Button();
            this.Cancel_Button = new Button();
            this.SuspendLayout();
            this.F2Label.Location = new Point(12, 12);
            this.F2Label.Size = new Size(150, 20);
            this.F1Label.Location = new Point(170, 12);
            this.F1Label.Size = new Size(150, 20);
            this.LabelLabel.Location = new Point(12, 42);
            this.LabelLabel.Size = new Size(50, 20);
            this.LabelLabel.Text = "Label:";
            this.LabelTextBox.Location = new Point(70, 39);
            this.LabelTextBox.Size = new Size(250, 20);
            this.COSY_Label.Location = new Point(12, 72);
            this.COSY_Label.Size = new Size(75, 20);
            this.COSY_Label.Text = "COSY";
            this.COSY_TextBox.AcceptsReturn = true;
            this.COSY_TextBox.Location = new Point(12, 92);
            this.COSY_TextBox.Multiline = true;
            this.COSY_TextBox.ScrollBars = ScrollBars.Vertical;
            this.COSY_TextBox.Size = new Size(75, 150);
            this.TOCSY_Label.Location = new Point(93, 72);
            this.TOCSY_Label.Size = new Size(75, 20);
            this.TOCSY_Label.Text = "TOCSY";
            this.TOCSY_TextBox.AcceptsReturn = true;
            this.TOCSY_TextBox.Location = new Point(93, 92);
            this.TOCSY_TextBox.Multiline = true;
            this.TOCSY_TextBox.ScrollBars = ScrollBars.Vertical;
            this.TOCSY_TextBox.Size = new Size(75, 150);
            this.NOESY_Label.Location = new Point(174, 72);
            this.NOESY_Label.Size = new Size(75, 20);
            this.NOESY_Label.Text = "NOESY";
            this.NOESY_TextBox.AcceptsReturn = true;
            this.NOESY_TextBox.Location = new Point(174, 92);
            this.NOESY_TextBox.Multiline = true;
            this.NOESY_TextBox.ScrollBars = ScrollBars.Vertical;
            this.NOESY_TextBox.Size = new Size(75, 150);
            this.HMBC_Label.Location = new Point(255, 72);
            this.HMBC_Label.Size = new Size(75, 20);
            this.HMBC_Label.Text = "HMBC";
            this.HMBC_TextBox.AcceptsReturn = true;
            this.HMBC_TextBox.Location = new Point(255, 92);
            this.HMBC_TextBox.Multiline = true;
            this.HMBC_TextBox.ScrollBars = ScrollBars.Vertical;
            this.HMBC_TextBox.Size = new Size(75, 150);
            this.OK_Button.DialogResult = DialogResult.OK;
            this.OK_Button.Location = new Point(174, 255);
            this.OK_Button.Size = new Size(75, 25);
            this.OK_Button.Text = "OK";
            this.Cancel_Button.DialogResult = DialogResult.Cancel;
            this.Cancel_Button.Location = new Point(255, 255);
            this.Cancel_Button.Size = new Size(75, 25);
            this.Cancel_Button.Text = "Cancel";
            this.AcceptButton = this.OK_Button;
            this.CancelButton = this.Cancel_Button;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(342, 292);
            this.Controls.Add(this.F2Label);
            this.Controls.Add(this.F1Label);
            this.Controls.Add(this.LabelLabel);
            this.Controls.Add(this.LabelTextBox);
            this.Controls.Add(this.COSY_Label);
            this.Controls.Add(this.COSY_TextBox);
            this.Controls.Add(this.TOCSY_Label);
            this.Controls.Add(this.TOCSY_TextBox);
            this.Controls.Add(this.NOESY_Label);
            this.Controls.Add(this.NOESY_TextBox);
            this.Controls.Add(this.HMBC_Label);
            this.Controls.Add(this.HMBC_TextBox);
            this.Controls.Add(this.OK_Button);
            this.Controls.Add(this.Cancel_Button);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Peak Assignment";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
