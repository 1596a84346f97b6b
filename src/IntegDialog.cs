/*
 * Builds a tool window whose buttons only forward clicks as events carrying the dialog as sender.
 * Two -100..100 track bars raise BiasChanged or SlopeChanged on Scroll, and two sensitivity lists
 * share one set of power-of-ten strings. A handler combines bias or slope with the matching
 * sensitivity property to get the change, and reads cal or label_2D for the calibrate and 2D
 * actions. The Close button and Esc both close the form, after which OnFormClosed raises
 * IntegClose.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Modeless integration panel. Each button raises its event with the dialog as sender, the
    /// bias and slope track bars raise BiasChanged and SlopeChanged, and closing the dialog
    /// raises IntegClose. A track bar position times its sensitivity is the change added to
    /// the selected integral's bias or slope; the caller sets the bars back to 0 when another
    /// integral is selected.
    /// </summary>
    public class IntegDialog : Form
    {
        private Button ScaleUpButton;
        private Button ScaleDownButton;
        private Button DeleteCurrentButton;
        private Button DeleteAllButton;
        private Button ListButton;
        private Button ReadButton;
        private Label CalLabel;
        private TextBox CalTextBox;
        private Button CalibrateButton;
        private Label Label2D_Label;
        private TextBox Label2D_TextBox;
        private Button Integ2D_Button;
        private Label BiasLabel;
        /// <summary>
        /// Public so the caller can set Value back to 0; a Value set in code does not raise Scroll,
        /// so no BiasChanged follows.
        /// </summary>
        public TrackBar BiasTrackBar;
        private ComboBox BiasSensComboBox;
        private Label SlopeLabel;
        public TrackBar SlopeTrackBar;
        private ComboBox SlopeSensComboBox;
        private Button CloseButton;

        public event EventHandler Calibrate;
        public event EventHandler DeleteCurrent;
        public event EventHandler DeleteAll;
        public event EventHandler List;
        public event EventHandler Read;
        public event EventHandler ScaleUp;
        public event EventHandler ScaleDown;
        public event EventHandler BiasChanged;
        public event EventHandler SlopeChanged;
        public event EventHandler Integ_2D;
        public event EventHandler IntegClose;

        public string cal
        {
            get { return CalTextBox.Text; }
            set { CalTextBox.Text = value; }
        }

        public string label_2D
        {
            get { return Label2D_TextBox.Text; }
        }

        public int bias
        {
            get { return BiasTrackBar.Value; }
        }

        public int slope
        {
            get { return SlopeTrackBar.Value; }
        }

        public double bias_sensitivity
        {
            // Parses the selected list text with the invariant culture so "0.001" reads the same
            // under any locale; a bar at 25 with sensitivity 0.1 gives a change of 2.5.
            get { return Convert.ToDouble(BiasSensComboBox.Text, CultureInfo.InvariantCulture); }
        }

        public double slope_sensitivity
        {
            // The slope list starts at index 0, "0.001", while bias starts at index 3, "1".
            get { return Convert.ToDouble(SlopeSensComboBox.Text, CultureInfo.InvariantCulture); }
        }

        public IntegDialog()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            string[] sensitivities = new string[] { "0.001", "0.01", "0.1", "1", "10", "100", "1000", "10000", "100000" };
            this.ScaleUpButton = new Button();
            this.ScaleDownButton = new Button();
            this.DeleteCurrentButton = new Button();
            this.DeleteAllButton = new Button();
            this.ListButton = new Button();
            this.ReadButton = new Button();
            this.CalLabel = new Label();
            this.CalTextBox = new TextBox();
            this.CalibrateButton = new Button();
            this.Label2D_Label = new Label();
            this.Label2D_TextBox = new TextBox();
            this.Integ2D_Button = new Button();
            this.BiasLabel = new Label();
            this.BiasTrackBar = new TrackBar();
            this.BiasSensComboBox = new ComboBox();
            this.SlopeLabel = new Label();
            this.SlopeTrackBar = new TrackBar();
            this.SlopeSensComboBox = new ComboBox();
            this.CloseButton = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.BiasTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SlopeTrackBar)).BeginInit();
            this.SuspendLayout();
            this.ScaleUpButton.Location = new Point(12, 12);
            this.ScaleUpButton.Size = new Size(110, 25);
            this.ScaleUpButton.Text = "Scale Up";
            this.ScaleUpButton.Click += (s, e) => ScaleUp?.Invoke(this, e);
            this.ScaleDownButton.Location = new Point(128, 12);
            this.ScaleDownButton.Size = new Size(110, 25);
            this.ScaleDownButton.Text = "Scale Down";
            this.ScaleDownButton.Click += (s, e) => ScaleDown?.Invoke(this, e);
            this.DeleteCurrentButton.Location = new Point(12, 42);
            this.DeleteCurrentButton.Size = new Size(110, 25);
            this.DeleteCurrentButton.Text = "Delete Current";
            this.DeleteCurrentButton.Click += (s, e) => DeleteCurrent?.Invoke(this, e);
            this.DeleteAllButton.Location = new Point(128, 42);
            this.DeleteAllButton.Size = new Size(110, 25);
            this.DeleteAllButton.Text = "Delete All";
            this.DeleteAllButton.Click += (s, e) => DeleteAll?.Invoke(this, e);
            this.ListButton.Location = new Point(12, 72);
            this.ListButton.Size = new Size(110, 25);
            this.ListButton.Text = "List";
            this.ListButton.Click += (s, e) => List?.Invoke(this, e);
            this.ReadButton.Location = new Point(128, 72);
            this.ReadButton.Size = new Size(110, 25);
            this.ReadButton.Text = "Read";
            this.ReadButton.Click += (s, e) => Read?.Invoke(this, e);
            this.CalLabel.Location = new Point(12, 110);
            this.CalLabel.Size = new Size(62, 20);
            this.CalLabel.Text = "Cal. value:";
            this.CalTextBox.Location = new Point(75, 107);
            this.CalTextBox.Size = new Size(80, 20);
            this.CalibrateButton.Location = new Point(163, 105);
            this.CalibrateButton.Size = new Size(75, 24);
            this.CalibrateButton.Text = "Calibrate";
            this.CalibrateButton.Click += (s, e) => Calibrate?.Invoke(this, e);
            this.Label2D_Label.Location = new Point(12, 140);
            this.Label2D_Label.Size = new Size(60, 20);
            this.Label2D_Label.Text = "2D label:";
            this.Label2D_TextBox.Location = new Point(75, 137);
            this.Label2D_TextBox.Size = new Size(80, 20);
            this.Integ2D_Button.Location = new Point(163, 135);
            this.Integ2D_Button.Size = new Size(75, 24);
            this.Integ2D_Button.Text = "Add 2D";
            this.Integ2D_Button.Click += (s, e) => Integ_2D?.Invoke(this, e);
            this.BiasLabel.Location = new Point(12, 172);
            this.BiasLabel.Size = new Size(120, 20);
            this.BiasLabel.Text = "Bias (sensitivity):";
            this.BiasSensComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.BiasSensComboBox.Items.AddRange(sensitivities);
            this.BiasSensComboBox.Location = new Point(158, 169);
            this.BiasSensComboBox.SelectedIndex = 3;
            this.BiasSensComboBox.Size = new Size(80, 21);
            this.BiasTrackBar.Location = new Point(12, 195);
            this.BiasTrackBar.Maximum = 100;
            this.BiasTrackBar.Minimum = -100;
            this.BiasTrackBar.Size = new Size(226, 45);
            this.BiasTrackBar.TickFrequency = 10;
            this.BiasTrackBar.Scroll += (s, e) => BiasChanged?.Invoke(this, e);
            this.SlopeLabel.Location = new Point(12, 247);
            this.SlopeLabel.Size = new Size(120, 20);
            this.SlopeLabel.Text = "Slope (sensitivity):";
            this.SlopeSensComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.SlopeSensComboBox.Items.AddRange(sensitivities);
            this.SlopeSensComboBox.Location = new Point(158, 244);
            this.SlopeSensComboBox.SelectedIndex = 0;
            this.SlopeSensComboBox.Size = new Size(80, 21);
            this.SlopeTrackBar.Location = new Point(12, 270);
            this.SlopeTrackBar.Maximum = 100;
            this.SlopeTrackBar.Minimum = -100;
            this.SlopeTrackBar.Size = new Size(226, 45);
            this.SlopeTrackBar.TickFrequency = 10;
            this.SlopeTrackBar.Scroll += (s, e) => SlopeChanged?.Invoke(this, e);
            this.CloseButton.Location = new Point(163, 325);
            this.CloseButton.Size = new Size(75, 25);
            this.CloseButton.Text = "Close";
            this.CloseButton.Click += (s, e) => this.Close();
            this.CancelButton = this.CloseButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(250, 362);
            this.Controls.Add(this.ScaleUpButton);
            this.Controls.Add(this.ScaleDownButton);
            this.Controls.Add(this.DeleteCurrentButton);
            this.Controls.Add(this.DeleteAllButton);
            this.Controls.Add(this.ListButton);
            this.Controls.Add(this.ReadButton);
            this.Controls.Add(this.CalLabel);
            this.Controls.Add(this.CalTextBox);
            this.Controls.Add(this.CalibrateButton);
            this.Controls.Add(this.Label2D_Label);
            this.Controls.Add(this.Label2D_TextBox);
            this.Controls.Add(this.Integ2D_Button);
            this.Controls.Add(this.BiasLabel);
            this.Controls.Add(this.BiasSensComboBox);
            this.Controls.Add(this.BiasTrackBar);
            this.Controls.Add(this.SlopeLabel);
            this.Controls.Add(this.SlopeSensComboBox);
            this.Controls.Add(this.SlopeTrackBar);
            this.Controls.Add(this.CloseButton);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.ShowInTaskbar = false;
            this.Text = "Integration";
            ((System.ComponentModel.ISupportInitialize)(this.BiasTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SlopeTrackBar)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Raised after base.OnFormClosed, so FormClosed subscribers run before IntegClose
            // listeners.
            IntegClose?.Invoke(this, e);
        }
    }
}
