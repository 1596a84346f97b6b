/*
 * Builds a fixed-size modal dialog. The caller sets curr_freq, which is shown read-only and
 * skipped by Tab, then reads desired_freq after OK; Enter and Esc press OK and Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Modal dialog that shows the current spectrometer frequency (SFO1, MHz) and takes the one
    /// the data should be converted to.
    /// </summary>
    public class FieldConverter : Form
    {
        private Label CurrFreqLabel;
        private TextBox CurrFreqTextBox;
        private Label DesiredFreqLabel;
        private TextBox DesiredFreqTextBox;
        private Button OK_Button;
        private Button Cancel_Button;

        public string curr_freq
        {
            get { return CurrFreqTextBox.Text; }
            set { CurrFreqTextBox.Text = value; }
        }

        /// <summary>
        /// Returns the raw text unparsed, so an empty or non-numeric entry reaches the caller as
        /// typed.
        /// </summary>
        public string desired_freq
        {
            get { return DesiredFreqTextBox.Text; }
            set { DesiredFreqTextBox.Text = value; }
        }

        public FieldConverter()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.CurrFreqLabel = new Label();
            this.CurrFreqTextBox = new TextBox();
            this.DesiredFreqLabel = new Label();
            this.DesiredFreqTextBox = new TextBox();
            this.OK_Button = new Button();
            this.Cancel_Button = new Button();
            this.SuspendLayout();
            this.CurrFreqLabel.Location = new Point(12, 15);
            this.CurrFreqLabel.Size = new Size(160, 20);
            this.CurrFreqLabel.Text = "Current frequency (MHz):";
            this.CurrFreqTextBox.Location = new Point(180, 12);
            this.CurrFreqTextBox.ReadOnly = true;
            this.CurrFreqTextBox.Size = new Size(120, 20);
            this.CurrFreqTextBox.TabStop = false;
            this.DesiredFreqLabel.Location = new Point(12, 45);
            this.DesiredFreqLabel.Size = new Size(160, 20);
            this.DesiredFreqLabel.Text = "Desired frequency (MHz):";
            this.DesiredFreqTextBox.Location = new Point(180, 42);
            this.DesiredFreqTextBox.Size = new Size(120, 20);
            this.OK_Button.DialogResult = DialogResult.OK;
            this.OK_Button.Location = new Point(144, 80);
            this.OK_Button.Size = new Size(75, 25);
            this.OK_Button.Text = "OK";
            this.Cancel_Button.DialogResult = DialogResult.Cancel;
            this.Cancel_Button.Location = new Point(225, 80);
            this.Cancel_Button.Size = new Size(75, 25);
            this.Cancel_Button.Text = "Cancel";
            this.AcceptButton = this.OK_Button;
            this.CancelButton = this.Cancel_Button;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(312, 117);
            this.Controls.Add(this.CurrFreqLabel);
            this.Controls.Add(this.CurrFreqTextBox);
            this.Controls.Add(this.DesiredFreqLabel);
            this.Controls.Add(this.DesiredFreqTextBox);
            this.Controls.Add(this.OK_Button);
            this.Controls.Add(this.Cancel_Button);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Convert Field";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
