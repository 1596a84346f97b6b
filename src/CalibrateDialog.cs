/*
 * Collects reference values for the direct and indirect axes as text; the caller sets and reads
 * ref_direct and ref_indirect around the dialog, and each Zero button fills its box with 0.0. The
 * F1 label, box and button are public so the caller can change or hide that row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Modal dialog that takes the reference value of the cursor position on the direct (F2)
    /// and indirect (F1) axes. The caller relabels the axes and hides the F1 row in 1D.
    /// </summary>
    public class CalibrateDialog : Form
    {
        public Label F2_label;
        private TextBox Cal_direct_TextBox;
        private Button F2_zero;
        public Label F1_label;
        public TextBox Cal_indirect_TextBox;
        public Button F1_zero;
        private Button OK_Button;
        private Button Cancel_Button;

        public string ref_direct
        {
            get { return Cal_direct_TextBox.Text; }
            set { Cal_direct_TextBox.Text = value; }
        }

        public string ref_indirect
        {
            get { return Cal_indirect_TextBox.Text; }
            set { Cal_indirect_TextBox.Text = value; }
        }

        public CalibrateDialog()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.F2_label = new Label();
            this.Cal_direct_TextBox = new TextBox();
            this.F2_zero = new Button();
            this.F1_label = new Label();
            this.Cal_indirect_TextBox = new TextBox();
            this.F1_zero = new Button();
            this.OK_Button = new Button();
            this.Cancel_Button = new Button();
            this.SuspendLayout();
            this.F2_label.Location = new Point(12, 15);
            this.F2_label.Size = new Size(70, 20);
            this.F2_label.Text = "F2:";
            this.Cal_direct_TextBox.Location = new Point(90, 12);
            this.Cal_direct_TextBox.Size = new Size(110, 20);
            this.F2_zero.Location = new Point(208, 10);
            this.F2_zero.Size = new Size(50, 24);
            this.F2_zero.Text = "Zero";
            this.F2_zero.Click += new EventHandler(this.F2_zero_Click);
            this.F1_label.Location = new Point(12, 45);
            this.F1_label.Size = new Size(70, 20);
            this.F1_label.Text = "F1:";
            this.Cal_indirect_TextBox.Location = new Point(90, 42);
            this.Cal_indirect_TextBox.Size = new Size(110, 20);
            this.F1_zero.Location = new Point(208, 40);
            this.F1_zero.Size = new Size(50, 24);
            this.F1_zero.Text = "Zero";
            this.F1_zero.Click += new EventHandler(this.F1_zero_Click);
            this.OK_Button.DialogResult = DialogResult.OK;
            this.OK_Button.Location = new Point(102, 80);
            this.OK_Button.Size = new Size(75, 25);
            this.OK_Button.Text = "OK";
            this.Cancel_Button.DialogResult = DialogResult.Cancel;
            this.Cancel_Button.Location = new Point(183, 80);
            this.Cancel_Button.Size = new Size(75, 25);
            this.Cancel_Button.Text = "Cancel";
            this.AcceptButton = this.OK_Button;
            this.CancelButton = this.Cancel_Button;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(270, 117);
            this.Controls.Add(this.F2_label);
            this.Controls.Add(this.Cal_direct_TextBox);
            this.Controls.Add(this.F2_zero);
            this.Controls.Add(this.F1_label);
            this.Controls.Add(this.Cal_indirect_TextBox);
            this.Controls.Add(this.F1_zero);
            this.Controls.Add(this.OK_Button);
            this.Controls.Add(this.Cancel_Button);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Calibrate";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void F2_zero_Click(object sender, EventArgs e)
        {
            // Writes the text 0.0, not a number; the caller parses it like any typed value.
            Cal_direct_TextBox.Text = "0.0";
        }

        private void F1_zero_Click(object sender, EventArgs e)
        {
            Cal_indirect_TextBox.Text = "0.0";
        }
    }
}
