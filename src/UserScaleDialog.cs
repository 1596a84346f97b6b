/*
 * Modal dialog with a text box for the scale and a label for its unit; both properties read and
 * write the controls directly, so they work before and after showing. OK and Cancel close it
 * through DialogResult, also from Enter and Escape.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Modal dialog of View > Set Fixed Scale > User Defined: the horizontal scale of the plot,
    /// in the unit that unit names (Hz/cm or ppm/cm, after the F2 axis units).
    /// </summary>
    public class UserScaleDialog : Form
    {
        private Label ScaleLabel;
        private TextBox ScaleTextBox;
        private Label UnitLabel;
        private Button OK_Button;
        private Button Cancel_Button;

        /// <summary>
        /// The raw, unparsed text; the reader must handle input that is not a number.
        /// </summary>
        public string scale
        {
            get { return ScaleTextBox.Text; }
            set { ScaleTextBox.Text = value; }
        }

        public string unit
        {
            get { return UnitLabel.Text; }
            set { UnitLabel.Text = value; }
        }

        public UserScaleDialog()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.ScaleLabel = new Label();
            this.ScaleTextBox = new TextBox();
            this.UnitLabel = new Label();
            this.OK_Button = new Button();
            this.Cancel_Button = new Button();
            this.SuspendLayout();
            this.ScaleLabel.Location = new Point(12, 15);
            this.ScaleLabel.Size = new Size(60, 20);
            this.ScaleLabel.Text = "Scale:";
            this.ScaleTextBox.Location = new Point(75, 12);
            this.ScaleTextBox.Size = new Size(90, 20);
            this.UnitLabel.Location = new Point(170, 15);
            this.UnitLabel.Size = new Size(60, 20);
            this.UnitLabel.Text = "Hz/cm";
            this.OK_Button.DialogResult = DialogResult.OK;
            this.OK_Button.Location = new Point(74, 45);
            this.OK_Button.Size = new Size(75, 25);
            this.OK_Button.Text = "OK";
            this.Cancel_Button.DialogResult = DialogResult.Cancel;
            this.Cancel_Button.Location = new Point(155, 45);
            this.Cancel_Button.Size = new Size(75, 25);
            this.Cancel_Button.Text = "Cancel";
            this.AcceptButton = this.OK_Button;
            this.CancelButton = this.Cancel_Button;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(242, 82);
            this.Controls.Add(this.ScaleLabel);
            this.Controls.Add(this.ScaleTextBox);
            this.Controls.Add(this.UnitLabel);
            this.Controls.Add(this.OK_Button);
            this.Controls.Add(this.Cancel_Button);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "User Defined Scale";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
