using System;

namespace SpinWorks
{
    /// <summary>
    /// An inset box to be printed with a 1D plot: the region freq1..freq2 drawn at its own
    /// vertical scales inside a box placed where its inset window lies on the display.
    /// </summary>
    public class inset_param
    {
        public bool active;             // false once its inset window is closed
        public double freq1;            // Hz, left edge of the inset region
        public double freq2;            // Hz, right edge
        public double yscale;           // vertical scale of the spectrum in the inset
        public double calc_yscale;      // vertical scale of the simulated spectrum

        // the inset window on the display, in pixels from the top left of the drawing panel
        public int box_x;
        public int box_y;
        public int box_width;
        public int box_height;

        // the box on the page, in the plot's units (mm) from the plot offsets
        public double page_x;
        public double page_y;
        public double page_width;
        public double page_height;

        /// <summary>Keeps the window's place and size on the display, then sizes the box on the page.</summary>
        public void calc_sizes(global_par gp, int x, int y, int width, int height)
        {
            box_x = x;
            box_y = y;
            box_width = width;
            box_height = height;
            calc_sizes(gp);
        }

        /// <summary>
        /// Scales the window's place and size from the display (gp.dxsize by gp.dysize pixels)
        /// to the plot (gp.plot_xsize by gp.plot_ysize), as the plot size changes.
        /// </summary>
        public void calc_sizes(global_par gp)
        {
            double xplotsize = gp.plot_xsize / gp.dxsize;
            double yplotsize = gp.plot_ysize / gp.dysize;
            page_x = box_x * xplotsize;
            page_y = box_y * yplotsize;
            page_width = box_width * xplotsize;
            page_height = box_height * yplotsize;
        }
    }
}
