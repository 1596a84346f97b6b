/*
 * The caller sets title, shows the dialog modally and uses the text only on OK; AcceptsReturn lets
 * Enter add a line in the box instead of pressing OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Modal dialog to edit the plot title (gp.plot_title); the title may span several lines.
    /// </summary>
    public class PlotTitleDialog : Form
    {
        private Label TitleLabel;
        private TextBox TitleTextBox;
        private Button OK_Button;
        private Button Cancel_Button;

        public string title
        {
            get { return TitleTextBox.Text; }
            set { TitleTextBox.Text = value; }
        }

        public PlotTitleDialog()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.TitleLabel = new Label();
            this.TitleTextBox = new TextBox();
            this.OK_Button = new Button();
            this.Cancel_Button = new Button();
            this.SuspendLayout();
            this.TitleLabel.Location = new Point(12, 12);
            this.TitleLabel.Size = new Size(100, 20);
            this.TitleLabel.Text = "Plot title:";
            this.TitleTextBox.AcceptsReturn = true;
            this.TitleTextBox.Location = new Point(12, 35);
            this.TitleTextBox.Multiline = true;
            this.TitleTextBox.ScrollBars = ScrollBars.Vertical;
            this.TitleTextBox.Size = new Size(376, 80);
            this.OK_Button.DialogResult = DialogResult.OK;
            this.OK_Button.Location = new Point(232, 125);
            this.OK_Button.Size = new Size(75, 25);
            this.OK_Button.Text = "OK";
            this.Cancel_Button.DialogResult = DialogResult.Cancel;
            this.Cancel_Button.Location = new Point(313, 125);
            this.Cancel_Button.Size = new Size(75, 25);
            this.Cancel_Button.Text = "Cancel";
            this.AcceptButton = this.OK_Button;
            this.CancelButton = this.Cancel_Button;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(400, 162);
            this.Controls.Add(this.TitleLabel);
            this.Controls.Add(this.TitleTextBox);
            this.Controls.Add(this.OK_Button);
            this.Controls.Add(this.Cancel_Button);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Plot Title";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
