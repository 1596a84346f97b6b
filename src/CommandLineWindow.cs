using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Modeless window of View > Command Line: one line where a command is typed. Enter puts the
    /// line into SW_main.command_line, raises Command (the main window runs command_event) and
    /// empties the line for the next command.
    /// </summary>
    public class CommandLineWindow : Form
    {
        private TextBox CommandTextBox;

        public event EventHandler Command;

        public CommandLineWindow()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.CommandTextBox = new TextBox();
            this.SuspendLayout();
            this.CommandTextBox.Dock = DockStyle.Fill;
            this.CommandTextBox.Font = new Font("Courier New", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)0));
            this.CommandTextBox.KeyDown += new KeyEventHandler(this.CommandTextBox_KeyDown);
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(400, 22);
            this.Controls.Add(this.CommandTextBox);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.ShowInTaskbar = false;
            this.Text = "Command Line";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void CommandTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter) return;
            e.SuppressKeyPress = true;
            SW_main.command_line = CommandTextBox.Text;
            CommandTextBox.Clear();
            Command?.Invoke(this, EventArgs.Empty);
        }
    }
}
