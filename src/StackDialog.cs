/*
 * Floating tool window whose buttons forward clicks as events and leave all drawing to
 * subscribers, which read index, the offset and size texts, x_size_auto, label_type and the chosen
 * colours from the dialog passed as sender. The two colour buttons share one ColorDialog and raise
 * their event only after the user confirms a colour. Enter raises Apply and Esc closes the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Modeless panel for the stacked traces. index is the 1-based trace the per-trace buttons
    /// act on; the offsets, size, label type and auto size apply to the whole stack. Each button
    /// raises its event with the dialog as sender; the colour buttons first set color or
    /// print_color from a colour chooser. Closing the dialog raises CloseDialog.
    /// </summary>
    public class StackDialog : Form
    {
        private Label IndexLabel;
        private NumericUpDown IndexUpDown;
        private Button ScaleUpButton;
        private Button ScaleDownButton;
        private Button ColourButton;
        private Button PrintColourButton;
        private Button ScaleUpAllButton;
        private Button ScaleDownAllButton;
        private Button RescaleButton;
        private Label OffsetY_Label;
        private TextBox OffsetY_TextBox;
        private Label OffsetX_Label;
        private TextBox OffsetX_TextBox;
        private Label SizeX_Label;
        private TextBox SizeX_TextBox;
        private CheckBox SizeAutoCheckBox;
        private Label LabelTypeLabel;
        private ComboBox LabelTypeComboBox;
        private Button ApplyButton;
        private Button CloseButton;
        private ColorDialog ColourDialog;

        public event EventHandler ScaleUp;
        public event EventHandler ScaleDown;
        public event EventHandler ScaleUpAll;
        public event EventHandler ScaleDownAll;
        public event EventHandler Rescale;
        public event EventHandler Apply;
        public event EventHandler ColourApply;
        public event EventHandler PrintColourApply;
        public event EventHandler CloseDialog;

        /// <summary>
        /// Screen and print colour last chosen for trace index.
        /// </summary>
        public Color color;
        /// <summary>
        /// Both fields stay Color.Empty until a colour is confirmed, and they keep the last choice
        /// even when index changes.
        /// </summary>
        public Color print_color;

        public int index
        {
            // Read-only; the NumericUpDown holds the value between 1 and SW_main.MAX_TRACES, as
            // set in InitializeComponent.
            get { return (int)IndexUpDown.Value; }
        }

        public string offset_y
        {
            get { return OffsetY_TextBox.Text; }
            set { OffsetY_TextBox.Text = value; }
        }

        public string offset_x
        {
            get { return OffsetX_TextBox.Text; }
            set { OffsetX_TextBox.Text = value; }
        }

        public string size_x
        {
            get { return SizeX_TextBox.Text; }
            set { SizeX_TextBox.Text = value; }
        }

        public bool x_size_auto
        {
            get { return SizeAutoCheckBox.Checked; }
            set { SizeAutoCheckBox.Checked = value; }
        }

        /// <summary>
        /// 0 trace number, 1 title, 2 folder, 3 no label.
        /// </summary>
        public int label_type
        {
            // InitializeComponent selects 0, so -1 appears only if the selection is cleared;
            // setting anything outside -1 to 3 makes the ComboBox throw.
            get { return LabelTypeComboBox.SelectedIndex; }
            set { LabelTypeComboBox.SelectedIndex = value; }
        }

        public StackDialog()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.IndexLabel = new Label();
            this.IndexUpDown = new NumericUpDown();
            this.ScaleUpButton = new Button();
            this.ScaleDownButton = new Button();
            this.ColourButton = new Button();
            this.PrintColourButton = new Button();
            this.ScaleUpAllButton = new Button();
            this.ScaleDownAllButton = new Button();
            this.RescaleButton = new Button();
            this.OffsetY_Label = new Label();
            this.OffsetY_TextBox = new TextBox();
            this.OffsetX_Label = new Label();
            this.OffsetX_TextBox = new TextBox();
            this.SizeX_Label = new Label();
            this.SizeX_TextBox = new TextBox();
            this.SizeAutoCheckBox = new CheckBox();
            this.LabelTypeLabel = new Label();
            this.LabelTypeComboBox = new ComboBox();
            this.ApplyButton = new Button();
            this.CloseButton = new Button();
            this.ColourDialog = new ColorDialog();
            ((System.ComponentModel.ISupportInitialize)(this.IndexUpDown)).BeginInit();
            this.SuspendLayout();
            this.IndexLabel.Location = new Point(12, 15);
            this.IndexLabel.Size = new Size(60, 20);
            this.IndexLabel.Text = "Trace #:";
            this.IndexUpDown.Location = new Point(80, 12);
            this.IndexUpDown.Maximum = SW_main.MAX_TRACES;
            this.IndexUpDown.Minimum = 1;
            this.IndexUpDown.Size = new Size(60, 20);
            this.IndexUpDown.Value = 1;
            this.ScaleUpButton.Location = new Point(12, 42);
            this.ScaleUpButton.Size = new Size(110, 25);
            this.ScaleUpButton.Text = "Scale Up";
            this.ScaleUpButton.Click += (s, e) => ScaleUp?.Invoke(this, e);
            this.ScaleDownButton.Location = new Point(128, 42);
            this.ScaleDownButton.Size = new Size(110, 25);
            this.ScaleDownButton.Text = "Scale Down";
            this.ScaleDownButton.Click += (s, e) => ScaleDown?.Invoke(this, e);
            this.ColourButton.Location = new Point(12, 72);
            this.ColourButton.Size = new Size(110, 25);
            this.ColourButton.Text = "Colour...";
            this.ColourButton.Click += new EventHandler(this.ColourButton_Click);
            this.PrintColourButton.Location = new Point(128, 72);
            this.PrintColourButton.Size = new Size(110, 25);
            this.PrintColourButton.Text = "Print Colour...";
            this.PrintColourButton.Click += new EventHandler(this.PrintColourButton_Click);
            this.ScaleUpAllButton.Location = new Point(12, 110);
            this.ScaleUpAllButton.Size = new Size(110, 25);
            this.ScaleUpAllButton.Text = "Scale Up All";
            this.ScaleUpAllButton.Click += (s, e) => ScaleUpAll?.Invoke(this, e);
            this.ScaleDownAllButton.Location = new Point(128, 110);
            this.ScaleDownAllButton.Size = new Size(110, 25);
            this.ScaleDownAllButton.Text = "Scale Down All";
            this.ScaleDownAllButton.Click += (s, e) => ScaleDownAll?.Invoke(this, e);
            this.RescaleButton.Location = new Point(12, 140);
            this.RescaleButton.Size = new Size(110, 25);
            this.RescaleButton.Text = "Rescale All";
            this.RescaleButton.Click += (s, e) => Rescale?.Invoke(this, e);
            this.OffsetY_Label.Location = new Point(12, 180);
            this.OffsetY_Label.Size = new Size(110, 20);
            this.OffsetY_Label.Text = "Y offset (pixels):";
            this.OffsetY_TextBox.Location = new Point(128, 177);
            this.OffsetY_TextBox.Size = new Size(110, 20);
            this.OffsetX_Label.Location = new Point(12, 207);
            this.OffsetX_Label.Size = new Size(110, 20);
            this.OffsetX_Label.Text = "X offset (pixels):";
            this.OffsetX_TextBox.Location = new Point(128, 204);
            this.OffsetX_TextBox.Size = new Size(110, 20);
            this.SizeX_Label.Location = new Point(12, 234);
            this.SizeX_Label.Size = new Size(110, 20);
            this.SizeX_Label.Text = "X size (pixels):";
            this.SizeX_TextBox.Location = new Point(128, 231);
            this.SizeX_TextBox.Size = new Size(110, 20);
            this.SizeAutoCheckBox.Location = new Point(128, 256);
            this.SizeAutoCheckBox.Size = new Size(110, 20);
            this.SizeAutoCheckBox.Text = "Auto X size";
            this.LabelTypeLabel.Location = new Point(12, 285);
            this.LabelTypeLabel.Size = new Size(110, 20);
            this.LabelTypeLabel.Text = "Trace labels:";
            this.LabelTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.LabelTypeComboBox.Items.AddRange(new object[] { "Number", "Title", "Folder", "None" });
            this.LabelTypeComboBox.Location = new Point(128, 282);
            this.LabelTypeComboBox.SelectedIndex = 0;
            this.LabelTypeComboBox.Size = new Size(110, 21);
            this.ApplyButton.Location = new Point(82, 320);
            this.ApplyButton.Size = new Size(75, 25);
            this.ApplyButton.Text = "Apply";
            this.ApplyButton.Click += (s, e) => Apply?.Invoke(this, e);
            this.CloseButton.Location = new Point(163, 320);
            this.CloseButton.Size = new Size(75, 25);
            this.CloseButton.Text = "Close";
            this.CloseButton.Click += (s, e) => this.Close();
            this.AcceptButton = this.ApplyButton;
            this.CancelButton = this.CloseButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(250, 357);
            this.Controls.Add(this.IndexLabel);
            this.Controls.Add(this.IndexUpDown);
            this.Controls.Add(this.ScaleUpButton);
            this.Controls.Add(this.ScaleDownButton);
            this.Controls.Add(this.ColourButton);
            this.Controls.Add(this.PrintColourButton);
            this.Controls.Add(this.ScaleUpAllButton);
            this.Controls.Add(this.ScaleDownAllButton);
            this.Controls.Add(this.RescaleButton);
            this.Controls.Add(this.OffsetY_Label);
            this.Controls.Add(this.OffsetY_TextBox);
            this.Controls.Add(this.OffsetX_Label);
            this.Controls.Add(this.OffsetX_TextBox);
            this.Controls.Add(this.SizeX_Label);
            this.Controls.Add(this.SizeX_TextBox);
            this.Controls.Add(this.SizeAutoCheckBox);
            this.Controls.Add(this.LabelTypeLabel);
            this.Controls.Add(this.LabelTypeComboBox);
            this.Controls.Add(this.ApplyButton);
            this.Controls.Add(this.CloseButton);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.ShowInTaskbar = false;
            this.Text = "Stacked Traces";
            ((System.ComponentModel.ISupportInitialize)(this.IndexUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void ColourButton_Click(object sender, EventArgs e)
        {
            // Cancelling the chooser leaves color unchanged and raises nothing. Because the
            // chooser is shared with the print colour button, it opens on whichever colour was
            // confirmed last in either one.
            if (ColourDialog.ShowDialog() != DialogResult.OK) return;
            color = ColourDialog.Color;
            ColourApply?.Invoke(this, e);
        }

        private void PrintColourButton_Click(object sender, EventArgs e)
        {
            if (ColourDialog.ShowDialog() != DialogResult.OK) return;
            print_color = ColourDialog.Color;
            PrintColourApply?.Invoke(this, e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Runs for every way of closing, whether the Close button, Esc or the title bar, so
            // subscribers hear of each close after the base handling.
            base.OnFormClosed(e);
            CloseDialog?.Invoke(this, e);
        }
    }
}
