/*
 * Shows a fixed-size About box whose label takes SW_main.version when the form is built; Enter and
 * Escape both close it as OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Modal box that shows the program version (SW_main.version).
    /// </summary>
    public class AboutBox : Form
    {
        private Label VersionLabel;
        private Button OK_Button;

        public AboutBox()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.VersionLabel = new Label();
            this.OK_Button = new Button();
            this.SuspendLayout();
            this.VersionLabel.Location = new Point(12, 12);
            this.VersionLabel.Size = new Size(376, 50);
            this.VersionLabel.Text = SW_main.version;
            this.VersionLabel.TextAlign = ContentAlignment.MiddleCenter;
            this.OK_Button.DialogResult = DialogResult.OK;
            this.OK_Button.Location = new Point(163, 72);
            this.OK_Button.Size = new Size(75, 25);
            this.OK_Button.Text = "OK";
            this.AcceptButton = this.OK_Button;
            this.CancelButton = this.OK_Button;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(400, 109);
            this.Controls.Add(this.VersionLabel);
            this.Controls.Add(this.OK_Button);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "About";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
