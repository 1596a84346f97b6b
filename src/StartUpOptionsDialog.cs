/*
 * Modal form that only holds values: the caller sets the properties before ShowDialog and, if it
 * returns OK, reads them back, since OK and Cancel close the form through their DialogResult. Each
 * property maps onto exactly one control. There are no events and no checks, so the folder, font
 * height and window size fields come back as free text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Modal dialog for the start-up options that registry_util keeps: the folders, the data
    /// format, auto load and auto save, A4 paper, the screen font height, the extended print
    /// dialog and the window size. Numbers go in and out as text; the caller converts them.
    /// </summary>
    public class StartUpOptionsDialog : Form
    {
        private Label DataFolderLabel;
        private TextBox DataFolderTextBox;
        private Label ModuleFolderLabel;
        private TextBox ModuleFolderTextBox;
        private Label ScratchFolderLabel;
        private TextBox ScratchFolderTextBox;
        private Label DataFormatLabel;
        private ComboBox DataFormatComboBox;
        private CheckBox AutoLoadCheckBox;
        private CheckBox AutoSaveCheckBox;
        private CheckBox A4PaperCheckBox;
        private CheckBox ExDialogCheckBox;
        private Label FontHeightLabel;
        private TextBox FontHeightTextBox;
        private Label WindowSizeLabel;
        private TextBox WindowWidthTextBox;
        private Label TimesLabel;
        private TextBox WindowHeightTextBox;
        private Label WindowSizeNoteLabel;
        private Button OK_Button;
        private Button Cancel_Button;

        /// <summary>
        /// Folder texts pass through exactly as typed, with no check that the folder exists.
        /// </summary>
        public string data_folder
        {
            get { return DataFolderTextBox.Text; }
            set { DataFolderTextBox.Text = value; }
        }

        public string module_folder
        {
            get { return ModuleFolderTextBox.Text; }
            set { ModuleFolderTextBox.Text = value; }
        }

        public string scratch_folder
        {
            get { return ScratchFolderTextBox.Text; }
            set { ScratchFolderTextBox.Text = value; }
        }

        /// <summary>
        /// "Bruker" or "VNMR", the texts kept under "Data Format".
        /// </summary>
        public string data_format
        {
            // The list starts with no selection, so this returns null until a format is set or
            // picked.
            get { return (string)DataFormatComboBox.SelectedItem; }
            set { DataFormatComboBox.SelectedItem = value; }
        }

        public bool auto_load
        {
            get { return AutoLoadCheckBox.Checked; }
            set { AutoLoadCheckBox.Checked = value; }
        }

        public bool auto_save
        {
            get { return AutoSaveCheckBox.Checked; }
            set { AutoSaveCheckBox.Checked = value; }
        }

        public bool a4_paper
        {
            get { return A4PaperCheckBox.Checked; }
            set { A4PaperCheckBox.Checked = value; }
        }

        public bool use_exdialog
        {
            get { return ExDialogCheckBox.Checked; }
            set { ExDialogCheckBox.Checked = value; }
        }

        public string font_height
        {
            get { return FontHeightTextBox.Text; }
            set { FontHeightTextBox.Text = value; }
        }

        /// <summary>
        /// Width and height are separate texts; the note under them marks 0 and -1 as special
        /// values, which the caller has to interpret.
        /// </summary>
        public string window_width
        {
            get { return WindowWidthTextBox.Text; }
            set { WindowWidthTextBox.Text = value; }
        }

        public string window_height
        {
            get { return WindowHeightTextBox.Text; }
            set { WindowHeightTextBox.Text = value; }
        }

        public StartUpOptionsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fixed pixel layout with 6 by 13 font scaling. DropDownList blocks free typing, so
        /// data_format can only be one of the two listed items or null.
        /// </summary>
        private void InitializeComponent()
        {
            this.DataFolderLabel = new Label();
            this.DataFolderTextBox = new TextBox();
            this.ModuleFolderLabel = new Label();
            this.ModuleFolderTextBox = new TextBox();
            this.ScratchFolderLabel = new Label();
            this.ScratchFolderTextBox = new TextBox();
            this.DataFormatLabel = new Label();
            this.DataFormatComboBox = new ComboBox();
            this.AutoLoadCheckBox = new CheckBox();
            this.AutoSaveCheckBox = new CheckBox();
            this.A4PaperCheckBox = new CheckBox();
            this.ExDialogCheckBox = new CheckBox();
            this.FontHeightLabel = new Label();
            this.FontHeightTextBox = new TextBox();
            this.WindowSizeLabel = new Label();
            this.WindowWidthTextBox = new TextBox();
            this.TimesLabel = new Label();
            this.WindowHeightTextBox = new TextBox();
            this.WindowSizeNoteLabel = new Label();
            this.OK_Button = new Button();
            this.Cancel_Button = new Button();
            this.SuspendLayout();
            this.DataFolderLabel.Location = new Point(12, 15);
            this.DataFolderLabel.Size = new Size(120, 20);
            this.DataFolderLabel.Text = "Default data folder:";
            this.DataFolderTextBox.Location = new Point(140, 12);
            this.DataFolderTextBox.Size = new Size(260, 20);
            this.ModuleFolderLabel.Location = new Point(12, 45);
            this.ModuleFolderLabel.Size = new Size(120, 20);
            this.ModuleFolderLabel.Text = "Module folder:";
            this.ModuleFolderTextBox.Location = new Point(140, 42);
            this.ModuleFolderTextBox.Size = new Size(260, 20);
            this.ScratchFolderLabel.Location = new Point(12, 75);
            this.ScratchFolderLabel.Size = new Size(120, 20);
            this.ScratchFolderLabel.Text = "Scratch folder:";
            this.ScratchFolderTextBox.Location = new Point(140, 72);
            this.ScratchFolderTextBox.Size = new Size(260, 20);
            this.DataFormatLabel.Location = new Point(12, 105);
            this.DataFormatLabel.Size = new Size(120, 20);
            this.DataFormatLabel.Text = "Data format:";
            this.DataFormatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.DataFormatComboBox.Items.AddRange(new object[] { "Bruker", "VNMR" });
            this.DataFormatComboBox.Location = new Point(140, 102);
            this.DataFormatComboBox.Size = new Size(100, 21);
            this.AutoLoadCheckBox.Location = new Point(12, 132);
            this.AutoLoadCheckBox.Size = new Size(190, 20);
            this.AutoLoadCheckBox.Text = "Auto load";
            this.AutoSaveCheckBox.Location = new Point(210, 132);
            this.AutoSaveCheckBox.Size = new Size(190, 20);
            this.AutoSaveCheckBox.Text = "Auto save processed data";
            this.A4PaperCheckBox.Location = new Point(12, 157);
            this.A4PaperCheckBox.Size = new Size(190, 20);
            this.A4PaperCheckBox.Text = "A4 paper";
            this.ExDialogCheckBox.Location = new Point(210, 157);
            this.ExDialogCheckBox.Size = new Size(190, 20);
            this.ExDialogCheckBox.Text = "Extended print dialog";
            this.FontHeightLabel.Location = new Point(12, 188);
            this.FontHeightLabel.Size = new Size(120, 20);
            this.FontHeightLabel.Text = "Font height (pixels):";
            this.FontHeightTextBox.Location = new Point(140, 185);
            this.FontHeightTextBox.Size = new Size(60, 20);
            this.WindowSizeLabel.Location = new Point(12, 218);
            this.WindowSizeLabel.Size = new Size(120, 20);
            this.WindowSizeLabel.Text = "Window size:";
            this.WindowWidthTextBox.Location = new Point(140, 215);
            this.WindowWidthTextBox.Size = new Size(60, 20);
            this.TimesLabel.Location = new Point(205, 218);
            this.TimesLabel.Size = new Size(15, 20);
            this.TimesLabel.Text = "x";
            this.WindowHeightTextBox.Location = new Point(222, 215);
            this.WindowHeightTextBox.Size = new Size(60, 20);
            // the start-up rule: a size above 600 x 400 is used, a negative one maximizes
            this.WindowSizeNoteLabel.Location = new Point(140, 240);
            this.WindowSizeNoteLabel.Size = new Size(260, 20);
            this.WindowSizeNoteLabel.Text = "(0: default size, -1: maximized)";
            this.OK_Button.DialogResult = DialogResult.OK;
            this.OK_Button.Location = new Point(244, 270);
            this.OK_Button.Size = new Size(75, 25);
            this.OK_Button.Text = "OK";
            this.Cancel_Button.DialogResult = DialogResult.Cancel;
            this.Cancel_Button.Location = new Point(325, 270);
            this.Cancel_Button.Size = new Size(75, 25);
            this.Cancel_Button.Text = "Cancel";
            this.AcceptButton = this.OK_Button;
            this.CancelButton = this.Cancel_Button;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(412, 307);
            this.Controls.Add(this.DataFolderLabel);
            this.Controls.Add(this.DataFolderTextBox);
            this.Controls.Add(this.ModuleFolderLabel);
            this.Controls.Add(this.ModuleFolderTextBox);
            this.Controls.Add(this.ScratchFolderLabel);
            this.Controls.Add(this.ScratchFolderTextBox);
            this.Controls.Add(this.DataFormatLabel);
            this.Controls.Add(this.DataFormatComboBox);
            this.Controls.Add(this.AutoLoadCheckBox);
            this.Controls.Add(this.AutoSaveCheckBox);
            this.Controls.Add(this.A4PaperCheckBox);
            this.Controls.Add(this.ExDialogCheckBox);
            this.Controls.Add(this.FontHeightLabel);
            this.Controls.Add(this.FontHeightTextBox);
            this.Controls.Add(this.WindowSizeLabel);
            this.Controls.Add(this.WindowWidthTextBox);
            this.Controls.Add(this.TimesLabel);
            this.Controls.Add(this.WindowHeightTextBox);
            this.Controls.Add(this.WindowSizeNoteLabel);
            this.Controls.Add(this.OK_Button);
            this.Controls.Add(this.Cancel_Button);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Start-up Options";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
