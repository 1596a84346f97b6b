/*
 * Shows the stored shear angle with three decimals and, on OK, parses the edited text back into
 * p.mq_shear_angle; Cancel closes without touching p. SW_main.num_format is used both to format
 * and to parse, so the decimal separator matches both ways.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Modal dialog for the MQ MAS shearing transform parameter: the shear phase per t1
    /// increment (p.mq_shear_angle, degrees) that Proc_2D.proc_rows_shear applies. OK stores it.
    /// </summary>
    public class MQ_toolbox : Form
    {
        private data_par p;
        private Label ShearLabel;
        private TextBox ShearTextBox;
        private Button OK_Button;
        private Button Cancel_Button;

        public MQ_toolbox(global_par gp, data_par p, data_par q, data_par p_f1, data_par q_f1)
        {
            this.p = p;
            InitializeComponent();
            // Pressing OK without an edit stores the value as shown, so 19.4705 would come back as
            // 19.471.
            ShearTextBox.Text = String.Format(SW_main.num_format, "{0:F3}", p.mq_shear_angle);
        }

        private void InitializeComponent()
        {
            this.ShearLabel = new Label();
            this.ShearTextBox = new TextBox();
            this.OK_Button = new Button();
            this.Cancel_Button = new Button();
            this.SuspendLayout();
            this.ShearLabel.Location = new Point(12, 15);
            this.ShearLabel.Size = new Size(200, 20);
            this.ShearLabel.Text = "Shear angle per t1 increment (deg):";
            this.ShearTextBox.Location = new Point(220, 12);
            this.ShearTextBox.Size = new Size(100, 20);
            this.OK_Button.Location = new Point(164, 50);
            this.OK_Button.Size = new Size(75, 25);
            this.OK_Button.Text = "OK";
            this.OK_Button.Click += new EventHandler(this.OK_Button_Click);
            this.Cancel_Button.DialogResult = DialogResult.Cancel;
            this.Cancel_Button.Location = new Point(245, 50);
            this.Cancel_Button.Size = new Size(75, 25);
            this.Cancel_Button.Text = "Cancel";
            this.AcceptButton = this.OK_Button;
            this.CancelButton = this.Cancel_Button;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(332, 87);
            this.Controls.Add(this.ShearLabel);
            this.Controls.Add(this.ShearTextBox);
            this.Controls.Add(this.OK_Button);
            this.Controls.Add(this.Cancel_Button);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "MQ MAS Toolbox";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// OK has no DialogResult of its own, so the dialog closes only when this handler sets it
        /// after a successful parse; Enter reaches here through AcceptButton.
        /// </summary>
        private void OK_Button_Click(object sender, EventArgs e)
        {
            // A value that does not parse keeps the dialog open and p unchanged.
            try
            {
                p.mq_shear_angle = Convert.ToDouble(ShearTextBox.Text, SW_main.num_format);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Bad shear angle value \n" + ex.Message);
                return;
            }
            this.DialogResult = DialogResult.OK;
        }
    }
}
