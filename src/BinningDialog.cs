/*
 * Collects a binning region, bin width and method as raw text and a list index: the caller fills
 * the properties before showing the form and reads them back after OK. Nothing is parsed or
 * checked here, so the caller must convert and validate the strings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Modal dialog for the binning region, bin width and method.
    /// </summary>
    public class BinningDialog : Form
    {
        private Label StartLabel;
        private TextBox StartTextBox;
        private Label EndLabel;
        private TextBox EndTextBox;
        private Label WidthLabel;
        private TextBox WidthTextBox;
        private Label MethodLabel;
        private ComboBox MethodComboBox;
        private Button OK_Button;
        private Button Cancel_Button;

        public string bin_start
        {
            get { return StartTextBox.Text; }
            set { StartTextBox.Text = value; }
        }

        public string bin_end
        {
            get { return EndTextBox.Text; }
            set { EndTextBox.Text = value; }
        }

        public string bin_width
        {
            get { return WidthTextBox.Text; }
            set { WidthTextBox.Text = value; }
        }

        /// <summary>
        /// 0 integral, 1 maximum, 2 mean (the methods PeakPick's binning knows).
        /// </summary>
        public int method
        {
            // Reads -1 until method is set or the user picks an entry, since the list starts with
            // nothing selected.
            get { return MethodComboBox.SelectedIndex; }
            // Values other than -1, 0, 1 or 2 make the combo box throw
            // ArgumentOutOfRangeException.
            set { MethodComboBox.SelectedIndex = value; }
        }

        public BinningDialog()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.StartLabel = new Label();
            this.StartTextBox = new TextBox();
            this.EndLabel = new Label();
            this.EndTextBox = new TextBox();
            this.WidthLabel = new Label();
            this.WidthTextBox = new TextBox();
            this.MethodLabel = new Label();
            this.MethodComboBox = new ComboBox();
            this.OK_Button = new Button();
            this.Cancel_Button = new Button();
            this.SuspendLayout();
            this.StartLabel.Location = new Point(12, 15);
            this.StartLabel.Size = new Size(80, 20);
            this.StartLabel.Text = "Bin start:";
            this.StartTextBox.Location = new Point(100, 12);
            this.StartTextBox.Size = new Size(100, 20);
            this.EndLabel.Location = new Point(12, 45);
            this.EndLabel.Size = new Size(80, 20);
            this.EndLabel.Text = "Bin end:";
            this.EndTextBox.Location = new Point(100, 42);
            this.EndTextBox.Size = new Size(100, 20);
            this.WidthLabel.Location = new Point(12, 75);
            this.WidthLabel.Size = new Size(80, 20);
            this.WidthLabel.Text = "Bin width:";
            this.WidthTextBox.Location = new Point(100, 72);
            this.WidthTextBox.Size = new Size(100, 20);
            this.MethodLabel.Location = new Point(12, 105);
            this.MethodLabel.Size = new Size(80, 20);
            this.MethodLabel.Text = "Method:";
            this.MethodComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.MethodComboBox.Items.AddRange(new object[] { "Integral", "Maximum", "Mean" });
            this.MethodComboBox.Location = new Point(100, 102);
            this.MethodComboBox.Size = new Size(100, 21);
            this.OK_Button.DialogResult = DialogResult.OK;
            this.OK_Button.Location = new Point(44, 140);
            this.OK_Button.Size = new Size(75, 25);
            this.OK_Button.Text = "OK";
            this.Cancel_Button.DialogResult = DialogResult.Cancel;
            this.Cancel_Button.Location = new Point(125, 140);
            this.Cancel_Button.Size = new Size(75, 25);
            this.Cancel_Button.Text = "Cancel";
            this.AcceptButton = this.OK_Button;
            this.CancelButton = this.Cancel_Button;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(212, 177);
            this.Controls.Add(this.StartLabel);
            this.Controls.Add(this.StartTextBox);
            this.Controls.Add(this.EndLabel);
            this.Controls.Add(this.EndTextBox);
            this.Controls.Add(this.WidthLabel);
            this.Controls.Add(this.WidthTextBox);
            this.Controls.Add(this.MethodLabel);
            this.Controls.Add(this.MethodComboBox);
            this.Controls.Add(this.OK_Button);
            this.Controls.Add(this.Cancel_Button);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Binning Parameters";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
