using System;

namespace SpinWorks
{
    /// <summary>
    /// A second 2D data set drawn beside the one on display (View > Overlay 2D): its spectrum,
    /// axes, contour levels, contour segments and the count of cached image cells
    /// (graph_util_2D.ovl_pix).
    /// </summary>
    public class ovl_2D
    {
        public string title;
        public float[,] rows_real;          // spectrum [F1 row, F2 point]
        public int size;                    // F2 points
        public int size_f1;                 // F1 rows
        public double offset;               // frequency of point 0 in Hz, F2
        public double offset_f1;            // F1
        public double hzperpt;              // Hz per point, F2
        public double hzperpt_f1;           // F1
        public bool new_2D_view = true;     // the image or contours must be worked out again
        public int pix_count;               // cells in graph_util_2D.ovl_pix
        public bool pos_only;
        public global_par.contour_level[] pos_level = new global_par.contour_level[SW_main.MAX_LEVELS];
        public global_par.contour_level[] neg_level = new global_par.contour_level[SW_main.MAX_LEVELS];
        public int n_segments;
        public int n_segments_neg;
        public global_par.contour_segment[] seg_pos;    // made by contour.do_contours
        public global_par.contour_segment[] seg_neg;

        public ovl_2D()
        {
            for (int i = 0; i < SW_main.MAX_LEVELS; i++)
            {
                pos_level[i] = new global_par.contour_level();
                neg_level[i] = new global_par.contour_level();
            }
        }
    }
}
