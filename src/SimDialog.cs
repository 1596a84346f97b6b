/*
 * Floating tool window that turns each simulation button press into a public event, so a handler
 * can cast the sender back to the dialog and read rc; the dialog itself runs nothing. A click
 * whose event has no subscriber does nothing, and the Close button or Esc only closes the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Modeless simulation panel. Each button raises its event with the dialog as sender; rc is
    /// the exchange rate constant (sp.rc[1,2]) used by the DNMR3 and MEXICO runs.
    /// </summary>
    public class SimDialog : Form
    {
        private Label RateLabel;
        private TextBox RateTextBox;
        private Button NUMMRIT_Button;
        private Button DNMR3_Button;
        private Button MEXICO_Button;
        private Button ListButton;
        private Button LoadOptButton;
        private Button AssignButton;
        private Button DeleteButton;
        private Button FindCursorButton;
        private Button RMS_Button;
        private Button CloseButton;

        public event EventHandler run_NUMMRIT;
        public event EventHandler run_DNMR3;
        public event EventHandler run_MEXICO;
        public event EventHandler List;
        public event EventHandler LoadOpt;
        public event EventHandler Assign;
        public event EventHandler Delete;
        public event EventHandler find_cursor;
        public event EventHandler calc_RMS;

        /// <summary>
        /// Raw text of the rate box with no check, so the caller has to parse it and handle an
        /// empty or malformed value.
        /// </summary>
        public string rc
        {
            get { return RateTextBox.Text; }
            set { RateTextBox.Text = value; }
        }

        public SimDialog()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.RateLabel = new Label();
            this.RateTextBox = new TextBox();
            this.NUMMRIT_Button = new Button();
            this.DNMR3_Button = new Button();
            this.MEXICO_Button = new Button();
            this.ListButton = new Button();
            this.LoadOptButton = new Button();
            this.AssignButton = new Button();
            this.DeleteButton = new Button();
            this.FindCursorButton = new Button();
            this.RMS_Button = new Button();
            this.CloseButton = new Button();
            this.SuspendLayout();
            this.NUMMRIT_Button.Location = new Point(12, 12);
            this.NUMMRIT_Button.Size = new Size(120, 25);
            this.NUMMRIT_Button.Text = "Run NUMMRIT";
            this.NUMMRIT_Button.Click += (s, e) => run_NUMMRIT?.Invoke(this, e);
            this.DNMR3_Button.Location = new Point(12, 42);
            this.DNMR3_Button.Size = new Size(120, 25);
            this.DNMR3_Button.Text = "Run DNMR3";
            this.DNMR3_Button.Click += (s, e) => run_DNMR3?.Invoke(this, e);
            this.MEXICO_Button.Location = new Point(12, 72);
            this.MEXICO_Button.Size = new Size(120, 25);
            this.MEXICO_Button.Text = "Run MEXICO";
            this.MEXICO_Button.Click += (s, e) => run_MEXICO?.Invoke(this, e);
            this.RateLabel.Location = new Point(140, 47);
            this.RateLabel.Size = new Size(110, 20);
            this.RateLabel.Text = "Rate constant k12:";
            this.RateTextBox.Location = new Point(250, 44);
            this.RateTextBox.Size = new Size(100, 20);
            this.ListButton.Location = new Point(12, 110);
            this.ListButton.Size = new Size(165, 25);
            this.ListButton.Text = "List Output";
            this.ListButton.Click += (s, e) => List?.Invoke(this, e);
            this.LoadOptButton.Location = new Point(185, 110);
            this.LoadOptButton.Size = new Size(165, 25);
            this.LoadOptButton.Text = "Load Optimized";
            this.LoadOptButton.Click += (s, e) => LoadOpt?.Invoke(this, e);
            this.AssignButton.Location = new Point(12, 140);
            this.AssignButton.Size = new Size(165, 25);
            this.AssignButton.Text = "Auto Assign in Region";
            this.AssignButton.Click += (s, e) => Assign?.Invoke(this, e);
            this.DeleteButton.Location = new Point(185, 140);
            this.DeleteButton.Size = new Size(165, 25);
            this.DeleteButton.Text = "Delete Assigned in Region";
            this.DeleteButton.Click += (s, e) => Delete?.Invoke(this, e);
            this.FindCursorButton.Location = new Point(12, 170);
            this.FindCursorButton.Size = new Size(165, 25);
            this.FindCursorButton.Text = "Find Transition";
            this.FindCursorButton.Click += (s, e) => find_cursor?.Invoke(this, e);
            this.RMS_Button.Location = new Point(185, 170);
            this.RMS_Button.Size = new Size(165, 25);
            this.RMS_Button.Text = "Calculate RMS";
            this.RMS_Button.Click += (s, e) => calc_RMS?.Invoke(this, e);
            this.CloseButton.Location = new Point(275, 210);
            this.CloseButton.Size = new Size(75, 25);
            this.CloseButton.Text = "Close";
            this.CloseButton.Click += (s, e) => this.Close();
            this.CancelButton = this.CloseButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(362, 247);
            this.Controls.Add(this.NUMMRIT_Button);
            this.Controls.Add(this.DNMR3_Button);
            this.Controls.Add(this.MEXICO_Button);
            this.Controls.Add(this.RateLabel);
            this.Controls.Add(this.RateTextBox);
            this.Controls.Add(this.ListButton);
            this.Controls.Add(this.LoadOptButton);
            this.Controls.Add(this.AssignButton);
            this.Controls.Add(this.DeleteButton);
            this.Controls.Add(this.FindCursorButton);
            this.Controls.Add(this.RMS_Button);
            this.Controls.Add(this.CloseButton);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.ShowInTaskbar = false;
            this.Text = "Simulation";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
