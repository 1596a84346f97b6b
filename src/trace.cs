using System;
using System.Drawing;

namespace SpinWorks
{
    /// <summary>
    /// One stacked trace: a copy of a 1D spectrum with the axis it was taken on, so it can be
    /// drawn beside the current spectrum even when that one has another size or width.
    /// </summary>
    public class trace
    {
        public double[] data;           // real part, size points
        public double[] idata;          // imaginary part, size points
        public int size;                // number of points (q.SI)
        public double offset;           // frequency of point 0 in Hz
        public double hzperpt;          // Hz per point
        public double yscale;           // vertical scale, like gp.expt_scale
        public Color color;             // colour on the screen
        public Color print_color = Color.Black; // printed traces that are not black get a thicker pen
        public string title;            // label for stack_label_type 1
        public string folder;           // label for stack_label_type 2

        /// <summary>
        /// Copies the current spectrum (gp.data_array and gp.i_data_array, q.SI points) with its
        /// axis, scale, colour, title and folder. Missing arrays leave zeros.
        /// </summary>
        public trace(global_par gp, data_par q)
        {
            size = q.SI;
            data = new double[size];
            idata = new double[size];
            if (gp.data_array != null)
                Array.Copy(gp.data_array, data, Math.Min(size, gp.data_array.Length));
            if (gp.i_data_array != null)
                Array.Copy(gp.i_data_array, idata, Math.Min(size, gp.i_data_array.Length));
            offset = q.offset;
            hzperpt = q.hzperpt;
            yscale = gp.expt_scale;
            color = gp.spect_colour;
            title = gp.plot_title;
            folder = q.data_folder;
        }
    }
}
