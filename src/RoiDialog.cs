using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Modal dialog of View > Define ROI and ROI > Define Regions: the limits of the three regions
    /// of interest in ppm, F2 (from, to) and, for 2D data, F1 (from, to). A region whose F2 boxes
    /// are empty is not defined.
    /// </summary>
    public class RoiDialog : Form
    {
        private Label[] RegionLabel = new Label[3];
        private Label[] HeadLabel = new Label[4];
        // [region, column]: columns F2 from, F2 to, F1 from, F1 to
        private TextBox[,] LimitTextBox = new TextBox[3, 4];
        private Button OK_Button;
        private Button Cancel_Button;

        /// <summary>The text of a limit: region 0 to 2, column 0 F2 from, 1 F2 to, 2 F1 from, 3 F1 to.</summary>
        public string get_limit(int region, int column)
        {
            return LimitTextBox[region, column].Text;
        }

        public void set_limit(int region, int column, string value)
        {
            LimitTextBox[region, column].Text = value;
        }

        /// <summary>The F1 columns, used for 2D data only.</summary>
        public bool f1_enabled
        {
            get { return LimitTextBox[0, 2].Enabled; }
            set
            {
                for (int i = 0; i < 3; i++)
                {
                    LimitTextBox[i, 2].Enabled = value;
                    LimitTextBox[i, 3].Enabled = value;
                }
            }
        }

        public RoiDialog()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            string[] heads = { "F2 from (ppm)", "F2 to (ppm)", "F1 from (ppm)", "F1 to (ppm)" };
            this.OK_Button = new Button();
            this.Cancel_Button = new Button();
            this.SuspendLayout();
            for (int j = 0; j < 4; j++)
            {
                this.HeadLabel[j] = new Label();
                this.HeadLabel[j].Location = new Point(80 + j * 90, 12);
                this.HeadLabel[j].Size = new Size(85, 20);
                this.HeadLabel[j].Text = heads[j];
                this.Controls.Add(this.HeadLabel[j]);
            }
            for (int i = 0; i < 3; i++)
            {
                this.RegionLabel[i] = new Label();
                this.RegionLabel[i].Location = new Point(12, 38 + i * 27);
                this.RegionLabel[i].Size = new Size(65, 20);
                this.RegionLabel[i].Text = string.Format("Region {0}:", i + 1);
                this.Controls.Add(this.RegionLabel[i]);
                for (int j = 0; j < 4; j++)
                {
                    this.LimitTextBox[i, j] = new TextBox();
                    this.LimitTextBox[i, j].Location = new Point(80 + j * 90, 35 + i * 27);
                    this.LimitTextBox[i, j].Size = new Size(80, 20);
                    this.Controls.Add(this.LimitTextBox[i, j]);
                }
            }
            this.OK_Button.DialogResult = DialogResult.OK;
            this.OK_Button.Location = new Point(275, 125);
            this.OK_Button.Size = new Size(75, 25);
            this.OK_Button.Text = "OK";
            this.Cancel_Button.DialogResult = DialogResult.Cancel;
            this.Cancel_Button.Location = new Point(356, 125);
            this.Cancel_Button.Size = new Size(75, 25);
            this.Cancel_Button.Text = "Cancel";
            this.AcceptButton = this.OK_Button;
            this.CancelButton = this.Cancel_Button;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(443, 162);
            this.Controls.Add(this.OK_Button);
            this.Controls.Add(this.Cancel_Button);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Regions of Interest";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
