using System;
using System.Drawing;

namespace SpinWorks
{
    /// <summary>
    /// The program's shared state: the data arrays of the spectrum on display, the display and
    /// plot settings, peaks, integrals, 2D contour levels, slices and stacked traces. One instance
    /// is made in the SW_main constructor and handed to every workspace; the registry values are
    /// loaded into it afterwards (registry_util.load_registry_values).
    /// </summary>
    public class global_par
    {
        /// <summary>The values of display_mode that are named (3 is the FID display).</summary>
        public enum Display_Mode { One_D = 0, Two_D = 1 }

        /// <summary>One calculated transition of the simulation.</summary>
        public class calc_peak
        {
            public int trans_no;            // transition number as listed by the simulation
            public double calc_freq;        // calculated frequency in Hz
            public double obs_freq;         // assigned (observed) frequency in Hz, 0 = unassigned
            public double intensity;
            public double rel_width;        // linewidth relative to sp.linewidth
        }

        /// <summary>One 2D contour level: its threshold and its display colour.</summary>
        public class contour_level
        {
            public double value;            // threshold, in data units
            public int red;
            public int green;
            public int blue;
        }

        /// <summary>One line segment of a contour plot, in data points of the two axes.</summary>
        public class contour_segment
        {
            public int level;               // index into pos_level or neg_level
            public double x1;               // direct dimension
            public double y1;               // indirect dimension
            public double x2;
            public double y2;
        }

        // folders and start-up options (from the registry)
        public string base_folder;
        public string module_folder;
        public string scratch_folder;
        public bool auto_load;
        public bool auto_save;
        public bool a4_paper;
        public bool log_on;                 // extended logging

        // display window, in pixels
        public int display_mode;            // 0 = spectrum, 1 = 2D, 3 = FID (Display_Mode)
        public int dxsize;                  // size of the drawing panel
        public int dysize;
        public int axis_offset = 40;        // frequency axis above the bottom of the panel
        public int expt_y_offset = 100;     // zero line of the experimental spectrum
        public int calc_y_offset = 300;     // zero line of the calculated spectrum
        public int cursor_flag;             // 0 = none, 1 = one cursor, 2 = two cursors
        public bool tracking_cursor;
        public bool show_spectrum = true;
        public bool show_simulated = true;
        public bool show_integrals;
        public bool show_zero_line;
        public int axis_unit;               // 0 = Hz, 1 = ppm
        public int axis_unit_indirect;      // 0 = Hz, 1 = ppm
        public int peak_unit;               // 0 = Hz, 1 = ppm

        // display colours; MenuEditRestoreColours_Click sets the same values, and they are the
        // fallbacks of registry_util.get_colours
        public Color back_colour = Color.Black;
        public Color spect_colour = Color.Yellow;
        public Color sim_colour = Color.CornflowerBlue;
        public Color integ_colour = Color.White;
        public Color axis_colour = Color.Cyan;
        public Color cursor_colour = Color.SpringGreen;

        // 1D view
        public double freq1;                // left and right edge of the view, in Hz
        public double freq2;
        public double new_freq1;            // cursor positions, in Hz
        public double new_freq2;
        public double last_freq1;           // the view before the last zoom
        public double last_freq2;
        public double hzperpix;
        public double t1;                   // left and right edge of the FID view, in s
        public double t2;
        public double new_t1;
        public double new_t2;
        public double expt_scale;           // pixels per data unit
        public double calc_scale;
        public double fid_scale;
        public double spect_scale;
        public double data_max;
        public double calc_max;
        public double raw_max;              // largest value of the FID or ser file
        public double data_noise;
        public bool v_rescale;              // set the vertical scale again after processing
        public bool match_on;
        public bool interp_on;
        public int trans_index;             // transition under the assignment cursor
        public int vblock = 1;              // block of a multi-block (arrayed) data set, from 1
        public int block_2D;                // row of the 2D data shown as 1D

        // data
        public double[] data_array;         // real spectrum
        public double[] i_data_array;       // imaginary spectrum
        public double[] calc_array;         // calculated spectrum
        public double[] i_calc_array;
        public double[] fid;
        public double[,] ser;               // 2D time domain data [increment, point]
        public byte[] ser_buffer;           // ser file as read
        public double[] proc_buffer;        // complex work buffer of the transforms
        public int proc_buffer_size;
        public int td_eff;                  // points of proc_buffer in use
        public bool expt_read;
        public bool ea_sort_done;           // echo/anti-echo rows of ser already sorted

        // phasing and baseline
        public bool phase_mode;
        public double ph0;                  // phase of the display in phase mode, in degrees
        public double ph1;
        public double pivot;                // pivot point of the 1st order phase
        public double pivot_ind;
        public bool bpt_mode;               // setting baseline points
        public int n_bl_pts;
        public double[] baseline_x = new double[200];   // point index; at most 199 points are set
        public double[] baseline_y = new double[200];
        public double[] baseline_sig = new double[200];
        public int abs_degree;              // polynomial degree of the baseline correction, at most 5

        // peaks
        public int n_peaks;
        public peak_info[] peaks = new peak_info[PeakPick.MAX_PEAKS];
        public int active_peak;
        public double pp_thresh;            // peak pick minimum, fraction of data_max
        public double pp_sens;              // peak pick sensitivity, multiple of the noise
        public int pp_sign;                 // 0 = auto (both signs), -1 = negative, 1 = positive
        public int pp_digits;
        public bool adjust_mi;              // the peak pick minimum is being dragged

        // integrals
        public bool integ_mode;
        public int n_integrals;
        public integ_info[] integrals = new integ_info[SW_main.MAX_INTEGRALS];
        public int current_integral = -1;   // -1 = none selected
        public double current_bias;
        public double current_slope;
        public double integ_scale = 1.0e-5;
        public double integ_scale_2D;
        public double integ_cal;            // integral that displays as 1
        public double int_cal_value;
        public bool integ_calibrated;
        public int int_digits;

        // simulation and deconvolution
        public calc_peak[] calc_peaks;      // sp.n_trans entries, made when a simulation is read
        public int n_decon_peaks;
        public peak_info[] decon_peaks = new peak_info[PeakPick.MAX_PEAKS];

        // stacked traces
        public int n_traces;
        public trace[] stack_trace = new trace[SW_main.MAX_TRACES];
        public int stack_x_offset;          // pixels between traces
        public int stack_y_offset;
        public int stack_x_size;
        public bool stack_x_size_auto = true;
        public int stack_label_type;        // 0 = number, 1 = title, 2 = folder

        // 2D view
        public float[,] rows_real;          // spectrum [F1 row, F2 point]
        public float[,] rows_imag;
        public float[,] irows_real;
        public float[,] irows_imag;
        public double data_max_2D;
        public double data_max_3D;
        public double freq1_indirect;
        public double freq2_indirect;
        public double new_freq1_indirect;
        public double new_freq2_indirect;
        public double last_freq1_indirect;
        public double last_freq2_indirect;
        public double hzperpix_f1;
        public int left_2D = 60;            // margins of the 2D plot in the panel
        public int right_2D;                // right, top and size are set on every 2D draw
        public int top_2D;
        public int bottom_2D = 40;
        public int xsize_2D;
        public int ysize_2D;
        public bool new_2D_view = true;     // the image or contours must be worked out again
        public int display_2D;              // 0 = image, 1 = contours
        public bool rotate_2D;
        public bool overlay_2D;
        public bool pos_only;
        public int n_levels = SW_main.MAX_LEVELS;
        public contour_level[] pos_level = new contour_level[SW_main.MAX_LEVELS];
        public contour_level[] neg_level = new contour_level[SW_main.MAX_LEVELS];
        public int n_segments;
        public int n_segments_neg;
        public contour_segment[] seg_pos;   // made by contour.do_contours
        public contour_segment[] seg_neg;
        public int row_col;                 // 0 = rows, 1 = columns, 2 = peaks
        public int nslices;
        public int active_slice;
        // one entry more than MAX_BOXES: a click after the last slice still writes at nslices
        public int[] slice_no = new int[SW_main.MAX_BOXES + 1];
        public double[] row_scale = new double[SW_main.MAX_BOXES + 1];

        // F1 and F2 traces of the 2D plot
        public bool f1_trace_on;
        public bool f2_trace_on;
        public bool f1_from_scan;           // taken from the 2D data, not read from a file
        public bool f2_from_scan;
        public string f1_trace_path;
        public string f2_trace_path;
        public double[] f1_trace;
        public double[] f2_trace;
        public int size_f1_trace;
        public int size_f2_trace;
        public double offset_f1_trace;      // frequency of point 0, in Hz
        public double offset_f2_trace;
        public double hzperpt_f1_trace;
        public double hzperpt_f2_trace;
        public double f1_trace_scale;
        public double f2_trace_scale;
        public bool f1_trace_scale_active;
        public bool f2_trace_scale_active;

        // 3D
        public int mode_3D;                 // 0 = XZ planes, 1 = XY planes
        public int current_plane;
        public int dimensions_processed;

        // regions of interest, in Hz
        public double roi_1_f2_left;
        public double roi_1_f2_right;
        public double roi_1_f1_left;
        public double roi_1_f1_right;
        public double roi_2_f2_left;
        public double roi_2_f2_right;
        public double roi_2_f1_left;
        public double roi_2_f1_right;
        public double roi_3_f2_left;
        public double roi_3_f2_right;
        public double roi_3_f1_left;
        public double roi_3_f1_right;

        // HOGWASH
        public double loop_gain;
        public double threshold;
        public double rec_width;
        public bool synmask;
        public int hw_mask_shape;
        public double fmask;
        public double frange;
        public double syn_mask_width;
        public double loop_gain_f1;
        public double loop_gain_f2;
        public double threshold_f1;
        public double threshold_f2;
        public int mask_points_f1;
        public int mask_points_f2;
        public double rec_width_f1;
        public double rec_width_f2;
        public int hw_shape_f1;
        public int hw_shape_f2;

        // binning
        public double bin_start;
        public double bin_end;
        public double bin_width;
        public int bin_method;

        // plot (printing), sizes in mm; registry_util sets 280 x 150 for A4 paper. What is
        // shown on the screen at start (spectrum, simulation, integrals, axis) is printed too.
        public string plot_title = string.Empty;
        public bool plot_title_flag = true;
        public double plot_xsize = 240.0;
        public double plot_ysize = 150.0;
        public double plot_xoffset = 20.0;
        public double plot_yoffset = 30.0;
        public double trace_offset;
        public bool plot_axis = true;
        public bool plot_frame;
        public bool plot_grid;
        public bool plot_integrals = true;
        public bool plot_integral_values;
        public bool plot_parameters;
        public bool parameters_right;
        public bool plot_peak_labels;
        public bool plot_simulated = true;
        public bool plot_spectrum = true;
        public bool colour_contour;
        public float axis_font_height = 3.0f;
        public float title_font_height = 4.0f;
        public float par_font_height = 2.5f;
        public float peak_font_height = 2.5f;
        public float integ_font_height = 2.5f;
        public float spect_pen_thickness = 0.2f;                  // mm, the thin axis pen of the printout
        public Color print_spect_colour = Color.Black;
        public Color print_sim_colour = Color.Blue;
        public Color print_axis_colour = Color.Red;
        public Color print_integ_colour = Color.Black;
        public int n_boxes;
        public inset_param[] print_inset_box = new inset_param[SW_main.MAX_BOXES];

        public global_par()
        {
            for (int i = 0; i < SW_main.MAX_LEVELS; i++)
            {
                pos_level[i] = new contour_level();
                neg_level[i] = new contour_level();
            }
        }

        /// <summary>
        /// Clears what belongs to the data set on display before another one is opened: the data
        /// arrays, peaks, integrals, baseline points and slices, and the modes and cursors that
        /// refer to them. Display settings, the simulation's spin system and stacked traces stay.
        /// </summary>
        public void new_data()
        {
            data_array = null;
            i_data_array = null;
            calc_array = null;
            i_calc_array = null;
            fid = null;
            ser = null;
            ser_buffer = null;
            rows_real = null;
            rows_imag = null;
            irows_real = null;
            irows_imag = null;

            n_peaks = 0;
            n_decon_peaks = 0;
            n_integrals = 0;
            current_integral = -1;
            integ_calibrated = false;
            n_bl_pts = 0;
            nslices = 0;
            active_slice = 0;

            cursor_flag = 0;
            integ_mode = false;
            phase_mode = false;
            bpt_mode = false;

            block_2D = 0;
            current_plane = 0;
            dimensions_processed = 0;
            ea_sort_done = false;
            new_2D_view = true;
        }
    }
}
