using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// A small window laid over the drawing panel that shows the region of the spectrum that
    /// was on display when it was made (freq1..freq2 of its own global_par), at its own vertical
    /// scales. Its place, size and scales go to gp.print_inset_box[box_number] for printing:
    /// Sized is raised when it is moved, resized or rescaled (mouse wheel).
    /// </summary>
    public class inset_window : Form
    {
        /// <summary>
        /// The inset's own display state: a copy of the view values of the main global_par,
        /// sharing its data arrays and integrals, with the window's size as dxsize and dysize.
        /// </summary>
        public global_par gp;
        private data_par q;
        public int box_number;
        public double yscale;
        public double calc_yscale;

        public event EventHandler Sized;

        public inset_window(global_par main_gp, data_par q, int box_number)
        {
            this.q = q;
            this.box_number = box_number;
            gp = new global_par();
            gp.freq1 = main_gp.freq1;
            gp.freq2 = main_gp.freq2;
            gp.data_array = main_gp.data_array;
            gp.calc_array = main_gp.calc_array;
            gp.expt_scale = main_gp.expt_scale;
            gp.expt_y_offset = main_gp.expt_y_offset;
            gp.calc_y_offset = main_gp.calc_y_offset;
            gp.axis_offset = main_gp.axis_offset;
            gp.axis_unit = main_gp.axis_unit;
            gp.show_simulated = main_gp.show_simulated;
            gp.show_integrals = main_gp.show_integrals;
            gp.back_colour = main_gp.back_colour;
            gp.spect_colour = main_gp.spect_colour;
            gp.sim_colour = main_gp.sim_colour;
            gp.integ_colour = main_gp.integ_colour;
            gp.axis_colour = main_gp.axis_colour;
            gp.integrals = main_gp.integrals;
            gp.n_integrals = main_gp.n_integrals;
            gp.integ_mode = main_gp.integ_mode;
            gp.integ_scale = main_gp.integ_scale;
            gp.integ_cal = main_gp.integ_cal;
            gp.integ_calibrated = main_gp.integ_calibrated;
            gp.int_digits = main_gp.int_digits;
            yscale = main_gp.expt_scale;
            calc_yscale = main_gp.calc_scale;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(300, 200);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Text = "Inset";
            this.ResumeLayout(false);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics gr = e.Graphics;
            gp.dxsize = ClientSize.Width;
            gp.dysize = ClientSize.Height;
            if (gp.dxsize < 2 || gp.dysize < 2) return;
            Brush brush = new SolidBrush(gp.back_colour);
            Brush axis_brush = new SolidBrush(gp.axis_colour);
            Font fnt = new Font("Verdana", (float)SW_main.font_height, FontStyle.Regular, GraphicsUnit.Pixel);
            gr.FillRectangle(brush, 0, 0, gp.dxsize, gp.dysize);
            graph_util.draw_spect(gr, gp.freq1, gp.freq2, yscale, 0, gp.expt_y_offset, gp.dxsize, gp.dysize,
                gp.data_array, 2, gp.spect_colour, gp, q);
            if (gp.calc_array != null && gp.show_simulated)
            {
                graph_util.draw_spect(gr, gp.freq1, gp.freq2, calc_yscale, 0, gp.calc_y_offset, gp.dxsize, gp.dysize,
                    gp.calc_array, 2, gp.sim_colour, gp, q);
            }
            // As in the printed inset, the integrals grow with the inset's magnification.
            if (gp.data_array != null && (gp.integ_mode || gp.show_integrals) && gp.n_integrals > 0)
            {
                graph_util.draw_integ(gr, gp.freq1, gp.freq2, gp.integ_scale * yscale / gp.expt_scale, 120, gp, q);
            }
            graph_util.draw_axis(gr, gp.freq1, gp.freq2, 0, gp.axis_offset, gp.dxsize, gp, q, q);
            gr.DrawString(String.Format(SW_main.num_format, "X {0:G4}", yscale / gp.expt_scale), fnt, axis_brush, 3, 3);
            brush.Dispose();
            axis_brush.Dispose();
            fnt.Dispose();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
            Sized?.Invoke(this, e);
        }

        protected override void OnMove(EventArgs e)
        {
            base.OnMove(e);
            Sized?.Invoke(this, e);
        }

        /// <summary>
        /// The wheel scales both spectra by 1.1 a step, as the main view's scale buttons do.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e.Delta > 0)
            {
                yscale *= 1.1;
                calc_yscale *= 1.1;
            }
            else if (e.Delta < 0)
            {
                yscale /= 1.1;
                calc_yscale /= 1.1;
            }
            Invalidate();
            Sized?.Invoke(this, e);
        }
    }
}
