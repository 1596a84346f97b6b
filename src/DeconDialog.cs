/*
 * Gives a panel for editing one fitted peak at a time: the host handles its events, reads index
 * and the four text properties, and writes back values and rms. The form does no fitting itself;
 * every button except Close only raises its event with the form as sender, and the host decides
 * what the step, Opt or Apply does. Closing by any route fires CloseDialog after the base close
 * handling, so the host can drop its reference.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Modeless deconvolution panel. index picks the peak (1-based, 1..n_peaks); the four fields
    /// show its parameters, rms the fit. Each button raises its event with the dialog as sender,
    /// and closing the dialog raises CloseDialog.
    /// </summary>
    public class DeconDialog : Form
    {
        private Label IndexLabel;
        private NumericUpDown IndexUpDown;
        private Label RmsLabel;
        private Label RmsValueLabel;
        private Label FreqLabel;
        private TextBox FreqTextBox;
        private Button FreqPlusButton;
        private Button FreqMinusButton;
        private Button FreqOptButton;
        private Label AmplitudeLabel;
        private TextBox AmplitudeTextBox;
        private Button AmplitudePlusButton;
        private Button AmplitudeMinusButton;
        private Button AmplitudeOptButton;
        private Label WidthLabel;
        private TextBox WidthTextBox;
        private Button WidthPlusButton;
        private Button WidthMinusButton;
        private Button WidthOptButton;
        private Label GaussLabel;
        private TextBox GaussTextBox;
        private Button GaussPlusButton;
        private Button GaussMinusButton;
        private Button GaussOptButton;
        private Button ApplyButton;
        private Button OptimizeButton;
        private Button StackButton;
        private Button ListButton;
        private Button DumpButton;
        private Button RescaleButton;
        private Button CloseButton;

        /// <summary>
        /// Fires whenever the peak number changes, by arrows or typing, and is the host's cue to
        /// reload the four fields for that peak.
        /// </summary>
        public event EventHandler IndexChanged;
        public event EventHandler FreqPlus;
        public event EventHandler FreqMinus;
        public event EventHandler FreqOpt;
        public event EventHandler AmplitudePlus;
        public event EventHandler AmplitudeMinus;
        public event EventHandler AmplitudeOpt;
        public event EventHandler WidthPlus;
        public event EventHandler WidthMinus;
        public event EventHandler WidthOpt;
        public event EventHandler GaussPlus;
        public event EventHandler GaussMinus;
        public event EventHandler GaussOpt;
        public event EventHandler Apply;
        public event EventHandler CloseDialog;
        public event EventHandler Optimize;
        public event EventHandler Stack;
        public event EventHandler List;
        public event EventHandler Dump;
        public event EventHandler Rescale;

        public int index
        {
            // The up-down limits keep this between 1 and n_peaks, so a zero-based array needs
            // index - 1; with n_peaks of 3 the value is 1, 2 or 3.
            get { return (int)IndexUpDown.Value; }
        }

        public string frequency
        {
            get { return FreqTextBox.Text; }
            set { FreqTextBox.Text = value; }
        }

        public string amplitude
        {
            get { return AmplitudeTextBox.Text; }
            set { AmplitudeTextBox.Text = value; }
        }

        public string width
        {
            get { return WidthTextBox.Text; }
            set { WidthTextBox.Text = value; }
        }

        public string gauss
        {
            get { return GaussTextBox.Text; }
            set { GaussTextBox.Text = value; }
        }

        public string rms
        {
            get { return RmsValueLabel.Text; }
            set { RmsValueLabel.Text = value; }
        }

        public DeconDialog(int n_peaks)
        {
            InitializeComponent();
            // Set after InitializeComponent, where Value is already 1; n_peaks must be at least 1
            // for index to stay in 1..n_peaks.
            IndexUpDown.Maximum = n_peaks;
        }

        private void InitializeComponent()
        {
            this.IndexLabel = new Label();
            this.IndexUpDown = new NumericUpDown();
            this.RmsLabel = new Label();
            this.RmsValueLabel = new Label();
            this.FreqLabel = new Label();
            this.FreqTextBox = new TextBox();
            this.FreqPlusButton = new Button();
            this.FreqMinusButton = new Button();
            this.FreqOptButton = new Button();
            this.AmplitudeLabel = new Label();
            this.AmplitudeTextBox = new TextBox();
            this.AmplitudePlusButton = new Button();
            this.AmplitudeMinusButton = new Button();
            this.AmplitudeOptButton = new Button();
            this.WidthLabel = new Label();
            this.WidthTextBox = new TextBox();
            this.WidthPlusButton = new Button();
            this.WidthMinusButton = new Button();
            this.WidthOptButton = new Button();
            this.GaussLabel = new Label();
            this.GaussTextBox = new TextBox();
            this.GaussPlusButton = new Button();
            this.GaussMinusButton = new Button();
            this.GaussOptButton = new Button();
            this.ApplyButton = new Button();
            this.OptimizeButton = new Button();
            this.StackButton = new Button();
            this.ListButton = new Button();
            this.DumpButton = new Button();
            this.RescaleButton = new Button();
            this.CloseButton = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.IndexUpDown)).BeginInit();
            this.SuspendLayout();
            this.IndexLabel.Location = new Point(12, 15);
            this.IndexLabel.Size = new Size(100, 20);
            this.IndexLabel.Text = "Peak #:";
            this.IndexUpDown.Location = new Point(120, 12);
            this.IndexUpDown.Minimum = 1;
            this.IndexUpDown.Size = new Size(60, 20);
            this.IndexUpDown.Value = 1;
            this.IndexUpDown.ValueChanged += (s, e) => IndexChanged?.Invoke(this, e);
            this.RmsLabel.Location = new Point(195, 15);
            this.RmsLabel.Size = new Size(40, 20);
            this.RmsLabel.Text = "RMS:";
            this.RmsValueLabel.BorderStyle = BorderStyle.Fixed3D;
            this.RmsValueLabel.Location = new Point(240, 12);
            this.RmsValueLabel.Size = new Size(100, 20);
            this.FreqLabel.Location = new Point(12, 45);
            this.FreqLabel.Size = new Size(100, 20);
            this.FreqLabel.Text = "Frequency (ppm):";
            this.FreqTextBox.Location = new Point(120, 42);
            this.FreqTextBox.Size = new Size(90, 20);
            this.FreqPlusButton.Location = new Point(218, 40);
            this.FreqPlusButton.Size = new Size(35, 24);
            this.FreqPlusButton.Text = "+";
            this.FreqPlusButton.Click += (s, e) => FreqPlus?.Invoke(this, e);
            this.FreqMinusButton.Location = new Point(256, 40);
            this.FreqMinusButton.Size = new Size(35, 24);
            this.FreqMinusButton.Text = "-";
            this.FreqMinusButton.Click += (s, e) => FreqMinus?.Invoke(this, e);
            this.FreqOptButton.Location = new Point(294, 40);
            this.FreqOptButton.Size = new Size(46, 24);
            this.FreqOptButton.Text = "Opt";
            this.FreqOptButton.Click += (s, e) => FreqOpt?.Invoke(this, e);
            this.AmplitudeLabel.Location = new Point(12, 75);
            this.AmplitudeLabel.Size = new Size(100, 20);
            this.AmplitudeLabel.Text = "Amplitude:";
            this.AmplitudeTextBox.Location = new Point(120, 72);
            this.AmplitudeTextBox.Size = new Size(90, 20);
            this.AmplitudePlusButton.Location = new Point(218, 70);
            this.AmplitudePlusButton.Size = new Size(35, 24);
            this.AmplitudePlusButton.Text = "+";
            this.AmplitudePlusButton.Click += (s, e) => AmplitudePlus?.Invoke(this, e);
            this.AmplitudeMinusButton.Location = new Point(256, 70);
            this.AmplitudeMinusButton.Size = new Size(35, 24);
            this.AmplitudeMinusButton.Text = "-";
            this.AmplitudeMinusButton.Click += (s, e) => AmplitudeMinus?.Invoke(this, e);
            this.AmplitudeOptButton.Location = new Point(294, 70);
            this.AmplitudeOptButton.Size = new Size(46, 24);
            this.AmplitudeOptButton.Text = "Opt";
            this.AmplitudeOptButton.Click += (s, e) => AmplitudeOpt?.Invoke(this, e);
            this.WidthLabel.Location = new Point(12, 105);
            this.WidthLabel.Size = new Size(100, 20);
            this.WidthLabel.Text = "Width (Hz):";
            this.WidthTextBox.Location = new Point(120, 102);
            this.WidthTextBox.Size = new Size(90, 20);
            this.WidthPlusButton.Location = new Point(218, 100);
            this.WidthPlusButton.Size = new Size(35, 24);
            this.WidthPlusButton.Text = "+";
            this.WidthPlusButton.Click += (s, e) => WidthPlus?.Invoke(this, e);
            this.WidthMinusButton.Location = new Point(256, 100);
            this.WidthMinusButton.Size = new Size(35, 24);
            this.WidthMinusButton.Text = "-";
            this.WidthMinusButton.Click += (s, e) => WidthMinus?.Invoke(this, e);
            this.WidthOptButton.Location = new Point(294, 100);
            this.WidthOptButton.Size = new Size(46, 24);
            this.WidthOptButton.Text = "Opt";
            this.WidthOptButton.Click += (s, e) => WidthOpt?.Invoke(this, e);
            this.GaussLabel.Location = new Point(12, 135);
            this.GaussLabel.Size = new Size(100, 20);
            this.GaussLabel.Text = "Gauss (%):";
            this.GaussTextBox.Location = new Point(120, 132);
            this.GaussTextBox.Size = new Size(90, 20);
            this.GaussPlusButton.Location = new Point(218, 130);
            this.GaussPlusButton.Size = new Size(35, 24);
            this.GaussPlusButton.Text = "+";
            this.GaussPlusButton.Click += (s, e) => GaussPlus?.Invoke(this, e);
            this.GaussMinusButton.Location = new Point(256, 130);
            this.GaussMinusButton.Size = new Size(35, 24);
            this.GaussMinusButton.Text = "-";
            this.GaussMinusButton.Click += (s, e) => GaussMinus?.Invoke(this, e);
            this.GaussOptButton.Location = new Point(294, 130);
            this.GaussOptButton.Size = new Size(46, 24);
            this.GaussOptButton.Text = "Opt";
            this.GaussOptButton.Click += (s, e) => GaussOpt?.Invoke(this, e);
            this.ApplyButton.Location = new Point(12, 170);
            this.ApplyButton.Size = new Size(80, 25);
            this.ApplyButton.Text = "Apply";
            this.ApplyButton.Click += (s, e) => Apply?.Invoke(this, e);
            this.OptimizeButton.Location = new Point(96, 170);
            this.OptimizeButton.Size = new Size(80, 25);
            this.OptimizeButton.Text = "Optimize All";
            this.OptimizeButton.Click += (s, e) => Optimize?.Invoke(this, e);
            this.StackButton.Location = new Point(180, 170);
            this.StackButton.Size = new Size(80, 25);
            this.StackButton.Text = "Stack";
            this.StackButton.Click += (s, e) => Stack?.Invoke(this, e);
            this.RescaleButton.Location = new Point(264, 170);
            this.RescaleButton.Size = new Size(76, 25);
            this.RescaleButton.Text = "Rescale";
            this.RescaleButton.Click += (s, e) => Rescale?.Invoke(this, e);
            this.ListButton.Location = new Point(12, 200);
            this.ListButton.Size = new Size(80, 25);
            this.ListButton.Text = "List";
            this.ListButton.Click += (s, e) => List?.Invoke(this, e);
            this.DumpButton.Location = new Point(96, 200);
            this.DumpButton.Size = new Size(80, 25);
            this.DumpButton.Text = "Dump XY";
            this.DumpButton.Click += (s, e) => Dump?.Invoke(this, e);
            this.CloseButton.Location = new Point(264, 200);
            this.CloseButton.Size = new Size(76, 25);
            this.CloseButton.Text = "Close";
            this.CloseButton.Click += (s, e) => this.Close();
            this.AcceptButton = this.ApplyButton;
            this.CancelButton = this.CloseButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(352, 237);
            this.Controls.Add(this.IndexLabel);
            this.Controls.Add(this.IndexUpDown);
            this.Controls.Add(this.RmsLabel);
            this.Controls.Add(this.RmsValueLabel);
            this.Controls.Add(this.FreqLabel);
            this.Controls.Add(this.FreqTextBox);
            this.Controls.Add(this.FreqPlusButton);
            this.Controls.Add(this.FreqMinusButton);
            this.Controls.Add(this.FreqOptButton);
            this.Controls.Add(this.AmplitudeLabel);
            this.Controls.Add(this.AmplitudeTextBox);
            this.Controls.Add(this.AmplitudePlusButton);
            this.Controls.Add(this.AmplitudeMinusButton);
            this.Controls.Add(this.AmplitudeOptButton);
            this.Controls.Add(this.WidthLabel);
            this.Controls.Add(this.WidthTextBox);
            this.Controls.Add(this.WidthPlusButton);
            this.Controls.Add(this.WidthMinusButton);
            this.Controls.Add(this.WidthOptButton);
            this.Controls.Add(this.GaussLabel);
            this.Controls.Add(this.GaussTextBox);
            this.Controls.Add(this.GaussPlusButton);
            this.Controls.Add(this.GaussMinusButton);
            this.Controls.Add(this.GaussOptButton);
            this.Controls.Add(this.ApplyButton);
            this.Controls.Add(this.OptimizeButton);
            this.Controls.Add(this.StackButton);
            this.Controls.Add(this.RescaleButton);
            this.Controls.Add(this.ListButton);
            this.Controls.Add(this.DumpButton);
            this.Controls.Add(this.CloseButton);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.ShowInTaskbar = false;
            this.Text = "Deconvolution";
            ((System.ComponentModel.ISupportInitialize)(this.IndexUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Raised after base.OnFormClosed, so FormClosed handlers have already run when the
            // host hears of it.
            CloseDialog?.Invoke(this, e);
        }
    }
}
