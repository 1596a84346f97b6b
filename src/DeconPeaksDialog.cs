/*
 * Builds one row of fields per peak inside a scrolling panel, and exposes each column as a public
 * array for the caller to fill and read. OK and Cancel close the dialog through their
 * DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Modal table of deconvolution peaks, one row per peak (n rows): frequency (ppm),
    /// amplitude, width (Hz) and Gauss fraction (%), each with a check box that marks it for
    /// optimisation. Rows with an empty frequency are unused.
    /// </summary>
    public class DeconPeaksDialog : Form
    {
        private Label FreqHeader;
        private Label AmplitudeHeader;
        private Label WidthHeader;
        private Label GaussHeader;
        private Label[] RowLabel;
        /// <summary>
        /// Index i of each array is row i + 1, placed at y = 3 + 26 × i, so the tenth row sits at y
        /// = 237. Rows below the panel's 420 pixels scroll.
        /// </summary>
        public TextBox[] frequency;
        public TextBox[] amplitude;
        public TextBox[] width;
        public TextBox[] gaussian;
        public CheckBox[] freq_iterate;
        public CheckBox[] amp_iterate;
        public CheckBox[] width_iterate;
        public CheckBox[] gauss_iterate;
        private Panel RowPanel;
        private Button OK_Button;
        private Button Cancel_Button;

        public DeconPeaksDialog(int n)
        {
            InitializeComponent(n);
        }

        private void InitializeComponent(int n)
        {
            this.FreqHeader = new Label();
            this.AmplitudeHeader = new Label();
            this.WidthHeader = new Label();
            this.GaussHeader = new Label();
            this.RowPanel = new Panel();
            this.RowLabel = new Label[n];
            this.frequency = new TextBox[n];
            this.amplitude = new TextBox[n];
            this.width = new TextBox[n];
            this.gaussian = new TextBox[n];
            this.freq_iterate = new CheckBox[n];
            this.amp_iterate = new CheckBox[n];
            this.width_iterate = new CheckBox[n];
            this.gauss_iterate = new CheckBox[n];
            this.OK_Button = new Button();
            this.Cancel_Button = new Button();
            this.SuspendLayout();
            this.RowPanel.SuspendLayout();
            this.FreqHeader.Location = new Point(42, 12);
            this.FreqHeader.Size = new Size(100, 20);
            this.FreqHeader.Text = "Freq. (ppm)";
            this.AmplitudeHeader.Location = new Point(147, 12);
            this.AmplitudeHeader.Size = new Size(100, 20);
            this.AmplitudeHeader.Text = "Amplitude";
            this.WidthHeader.Location = new Point(252, 12);
            this.WidthHeader.Size = new Size(100, 20);
            this.WidthHeader.Text = "Width (Hz)";
            this.GaussHeader.Location = new Point(357, 12);
            this.GaussHeader.Size = new Size(100, 20);
            this.GaussHeader.Text = "Gauss (%)";
            // One row per peak; the check box after each field marks it for optimisation.
            for (int i = 0; i < n; i++)
            {
                int y = 3 + 26 * i;
                this.RowLabel[i] = new Label();
                this.RowLabel[i].Location = new Point(0, y + 3);
                this.RowLabel[i].Size = new Size(30, 20);
                this.RowLabel[i].Text = String.Format("{0}", i + 1);
                this.RowLabel[i].TextAlign = ContentAlignment.TopRight;
                this.frequency[i] = new TextBox();
                this.frequency[i].Location = new Point(35, y);
                this.frequency[i].Size = new Size(80, 20);
                this.freq_iterate[i] = new CheckBox();
                this.freq_iterate[i].Location = new Point(118, y);
                this.freq_iterate[i].Size = new Size(20, 20);
                this.amplitude[i] = new TextBox();
                this.amplitude[i].Location = new Point(140, y);
                this.amplitude[i].Size = new Size(80, 20);
                this.amp_iterate[i] = new CheckBox();
                this.amp_iterate[i].Location = new Point(223, y);
                this.amp_iterate[i].Size = new Size(20, 20);
                this.width[i] = new TextBox();
                this.width[i].Location = new Point(245, y);
                this.width[i].Size = new Size(80, 20);
                this.width_iterate[i] = new CheckBox();
                this.width_iterate[i].Location = new Point(328, y);
                this.width_iterate[i].Size = new Size(20, 20);
                this.gaussian[i] = new TextBox();
                this.gaussian[i].Location = new Point(350, y);
                this.gaussian[i].Size = new Size(80, 20);
                this.gauss_iterate[i] = new CheckBox();
                this.gauss_iterate[i].Location = new Point(433, y);
                this.gauss_iterate[i].Size = new Size(20, 20);
                this.RowPanel.Controls.Add(this.RowLabel[i]);
                this.RowPanel.Controls.Add(this.frequency[i]);
                this.RowPanel.Controls.Add(this.freq_iterate[i]);
                this.RowPanel.Controls.Add(this.amplitude[i]);
                this.RowPanel.Controls.Add(this.amp_iterate[i]);
                this.RowPanel.Controls.Add(this.width[i]);
                this.RowPanel.Controls.Add(this.width_iterate[i]);
                this.RowPanel.Controls.Add(this.gaussian[i]);
                this.RowPanel.Controls.Add(this.gauss_iterate[i]);
            }
            this.RowPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.RowPanel.AutoScroll = true;
            this.RowPanel.Location = new Point(7, 35);
            this.RowPanel.Size = new Size(480, 420);
            this.OK_Button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.OK_Button.DialogResult = DialogResult.OK;
            this.OK_Button.Location = new Point(331, 465);
            this.OK_Button.Size = new Size(75, 25);
            this.OK_Button.Text = "OK";
            this.Cancel_Button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.Cancel_Button.DialogResult = DialogResult.Cancel;
            this.Cancel_Button.Location = new Point(412, 465);
            this.Cancel_Button.Size = new Size(75, 25);
            this.Cancel_Button.Text = "Cancel";
            this.AcceptButton = this.OK_Button;
            this.CancelButton = this.Cancel_Button;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(499, 502);
            this.Controls.Add(this.FreqHeader);
            this.Controls.Add(this.AmplitudeHeader);
            this.Controls.Add(this.WidthHeader);
            this.Controls.Add(this.GaussHeader);
            this.Controls.Add(this.RowPanel);
            this.Controls.Add(this.OK_Button);
            this.Controls.Add(this.Cancel_Button);
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Deconvolution Peaks";
            this.RowPanel.ResumeLayout(false);
            this.RowPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
