/*
 * Saves SpinWorks 3D data sets and their settings to disk and reads them back. Display and
 * processing parameters go to a text file of "key= value" lines in the data folder. save_par_3D
 * writes that file; get_par_3D parses it into the data_par objects and then works out point
 * spacing, widths and offsets again. Planes of the four real/imaginary quadrant arrays held in
 * global_par are stored as raw binary files in an SW_3D subfolder, one file per quadrant and plane
 * number: save_plane_3D writes them and load_plane_XYt or load_plane_XZt reads them back,
 * depending on the mode used to save. The whole cube in Proc_3D.XYZ is stored the same way, one
 * file per f1 index, by save_cube_3D and read_cube_3D, and failures these methods catch come back
 * as a message or log entry plus a negative code or false.
 */
namespace SpinWorks
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>Utility routines for reading and writing of files for SpinWorks version 4.</summary>
    internal static class file_util_3D
    {
        /// <summary>Saves all 3D display parameters in SpinWorks v4 3D format.</summary>
        /// <returns>-1 for an improper data type; -3 if an exception occurs while
        /// writing, -4 if a file creation exception occurs;
        /// otherwise returns 1.</returns>
        public static int save_par_3D(global_par gp, data_par q, data_par q_f2, data_par q_f1)
        {
            StreamWriter file;
            // Stays 1.0, meaning no scaling, unless the 2D data maximum exceeds the limit tested
            // below.
            double fscale = 1.0;

            // When the largest 2D data value exceeds 2.0e9, the ratio to that limit is stored as
            // scale_factor. For example, a maximum of 5.0e9 gives 2.5, and any maximum up to 2.0e9
            // keeps 1.0. The value is only written to the file; get_par_3D has no branch for the
            // scale_factor key.
            if (gp.data_max_2D > 2.0e9)
            {
                fscale = gp.data_max_2D / 2.0e9;
            }
            // Only data types 0 and 1 are accepted. Any other type returns -1 before the file is
            // opened, so an existing parameter file is left as it was.
            if ((q.data_type != 0) && (q.data_type != 1))
            {
                return (-1);
            }
            // The path is built by plain concatenation, so data_folder must already end with a
            // path separator: a folder of "data/" gives "data/3D_par". The StreamWriter created
            // from this path replaces any existing file of that name.
            string parfilename = string.Format("{0}3D_par", q.data_folder);
            try
            {
                file = new StreamWriter(parfilename);
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("save_proc_3D():\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // -4 separates a failure to create the file from a failure while writing lines,
                // which returns -3.
                return (-4);
            }
            // Local time, formatted with the current culture. It goes only into a "##" line, which
            // the reader never matches to a key.
            DateTime now = DateTime.Now;
            // write parameter file
            try
            {
                // Header lines begin with "##". Split by the reader's delimiters, their first word
                // is "##", which equals no key, so get_par_3D skips them.
                file.WriteLine("## SpinWorks 4 3D parameters for: {0}", q.data_folder);
                file.WriteLine("## saved:  {0}", now.ToString());
                // Line-break characters are replaced one by one with ';' so the title stays on one
                // line. A "\r\n" pair therefore becomes ";;", which get_par_3D turns back into
                // "\r\n". A single ';' is read back as it stands.
                string cTitle = gp.plot_title.Replace('\n', ';');
                cTitle = cTitle.Replace('\r', ';');
                // get_par_3D recovers the title by cutting the first seven characters of the line,
                // so this exact prefix "title= " has to stay as it is.
                file.WriteLine("title= {0}", cTitle);
                // Keys without a suffix hold q, and the _f1 and _f2 keys hold q_f1 and q_f2; the
                // same pattern runs through the whole file.
                file.WriteLine("size= {0}", q.SI);
                file.WriteLine("size_f1= {0}", q_f1.SI);
                file.WriteLine("size_f2= {0}", q_f2.SI);
                // SF and SFO1 are written with eight decimals through SW_main.num_format.
                // get_par_3D parses numbers with '.' as the decimal separator, so the output of
                // this format must use '.' for the values to load again.
                file.WriteLine(string.Format(SW_main.num_format, "sf= {0:F8}", q.SF));
                file.WriteLine(string.Format(SW_main.num_format, "sf_f1= {0:F8}", q_f1.SF));
                file.WriteLine(string.Format(SW_main.num_format, "sf_f2= {0:F8}", q_f2.SF));
                file.WriteLine(string.Format(SW_main.num_format, "sf_trans= {0:F8}", q.SFO1));
                file.WriteLine(string.Format(SW_main.num_format, "sf_trans_f1= {0:F8}", q_f1.SFO1));
                file.WriteLine(string.Format(SW_main.num_format, "sf_trans_f2= {0:F8}", q_f2.SFO1));
                // The width is stored in Hz, as SFO1 times SW. For example, SW 12.0 with SFO1
                // 500.13 writes 6001.560, and get_par_3D divides by SFO1 to get SW back.
                file.WriteLine(string.Format(SW_main.num_format, "sw= {0:F3}", q.SFO1 * q.SW));
                file.WriteLine(string.Format(SW_main.num_format, "sw_f1= {0:F3}", q_f1.SFO1 * q_f1.SW));
                file.WriteLine(string.Format(SW_main.num_format, "sw_f2= {0:F3}", q_f2.SFO1 * q_f2.SW));
                file.WriteLine(string.Format(SW_main.num_format, "scale_factor= {0:F8}", fscale));
                // Twelve region edges follow, for regions 1 to 3: the _f2 edges go under the plain
                // freq keys and the _f1 edges under the _indirect keys. These, like the paths,
                // plot flags, plot sizes, font heights and pen thickness further down, are keys
                // that get_par_3D does not read.
                file.WriteLine(string.Format(SW_main.num_format, "roi1_freq1= {0:F4}", gp.roi_1_f2_left));
                file.WriteLine(string.Format(SW_main.num_format, "roi1_freq2= {0:F4}", gp.roi_1_f2_right));
                file.WriteLine(string.Format(SW_main.num_format, "roi1_freq1_indirect= {0:F4}", gp.roi_1_f1_left));
                file.WriteLine(string.Format(SW_main.num_format, "roi1_freq2_indirect= {0:F4}", gp.roi_1_f1_right));
                file.WriteLine(string.Format(SW_main.num_format, "roi2_freq1= {0:F4}", gp.roi_2_f2_left));
                file.WriteLine(string.Format(SW_main.num_format, "roi2_freq2= {0:F4}", gp.roi_2_f2_right));
                file.WriteLine(string.Format(SW_main.num_format, "roi2_freq1_indirect= {0:F4}", gp.roi_2_f1_left));
                file.WriteLine(string.Format(SW_main.num_format, "roi2_freq2_indirect= {0:F4}", gp.roi_2_f1_right));
                file.WriteLine(string.Format(SW_main.num_format, "roi3_freq1= {0:F4}", gp.roi_3_f2_left));
                file.WriteLine(string.Format(SW_main.num_format, "roi3_freq2= {0:F4}", gp.roi_3_f2_right));
                file.WriteLine(string.Format(SW_main.num_format, "roi3_freq1_indirect= {0:F4}", gp.roi_3_f1_left));
                file.WriteLine(string.Format(SW_main.num_format, "roi3_freq2_indirect= {0:F4}", gp.roi_3_f1_right));

                // Phase, window, lb, gf and ssb entries are written for q and q_f1 only; q_f2 has
                // none of them in this file.
                file.WriteLine(string.Format(SW_main.num_format, "phase0= {0:F4}", q.PHC0));
                file.WriteLine(string.Format(SW_main.num_format, "phase1= {0:F4}", q.PHC1));
                file.WriteLine(string.Format(SW_main.num_format, "phase0_f1= {0:F4}", q_f1.PHC0));
                file.WriteLine(string.Format(SW_main.num_format, "phase1_f1= {0:F4}", q_f1.PHC1));
                // get_par_3D parses wdw and wdw_f1 with Convert.ToInt32, so what these lines print
                // has to be a whole number.
                file.WriteLine("wdw= {0}", q.WDW);
                file.WriteLine("wdw_f1= {0}", q_f1.WDW);
                file.WriteLine(string.Format(SW_main.num_format, "lb= {0:F4}", q.LB));
                file.WriteLine(string.Format(SW_main.num_format, "lb_f1= {0:F4}", q_f1.LB));
                file.WriteLine(string.Format(SW_main.num_format, "gf= {0:F4}", q.GB));
                file.WriteLine(string.Format(SW_main.num_format, "gf_f1= {0:F4}", q_f1.GB));
                file.WriteLine(string.Format(SW_main.num_format, "ssb= {0:F4}", q.ssb));
                file.WriteLine(string.Format(SW_main.num_format, "ssb_f1= {0:F4}", q_f1.ssb));
                file.WriteLine(string.Format("f2_path= {0}", gp.f2_trace_path));
                file.WriteLine(string.Format("f1_path= {0}", gp.f1_trace_path));
                file.WriteLine(string.Format(SW_main.num_format, "x_size= {0:F1}", gp.plot_xsize));
                file.WriteLine(string.Format(SW_main.num_format, "y_size= {0:F1}", gp.plot_ysize));
                file.WriteLine(string.Format("plot_axis= {0}", gp.plot_axis));
                file.WriteLine(string.Format("plot_frame= {0}", gp.plot_frame));
                file.WriteLine(string.Format("plot_integrals= {0}", gp.plot_integrals));
                file.WriteLine(string.Format("plot_parameters= {0}", gp.plot_parameters));
                file.WriteLine(string.Format("plot_peak_labels= {0}", gp.plot_peak_labels));
                file.WriteLine(string.Format("plot_simulated= {0}", gp.plot_simulated));
                file.WriteLine(string.Format("plot_spectrum= {0}", gp.plot_spectrum));
                file.WriteLine(string.Format("plot_grid= {0}", gp.plot_grid));
                file.WriteLine(string.Format("parameters_right= {0}", gp.parameters_right));
                file.WriteLine(string.Format(SW_main.num_format, "axis_font_height= {0:F1}", gp.axis_font_height));
                file.WriteLine(string.Format(SW_main.num_format, "peak_font_height= {0:F1}", gp.peak_font_height));
                file.WriteLine(string.Format(SW_main.num_format, "integ_font_height= {0:F1}", gp.integ_font_height));
                file.WriteLine(string.Format(SW_main.num_format, "title_font_height= {0:F1}", gp.title_font_height));
                file.WriteLine(string.Format(SW_main.num_format, "par_font_height= {0:F1}", gp.par_font_height));
                file.WriteLine(string.Format(SW_main.num_format, "spect_pen_thickness= {0:F2}", gp.spect_pen_thickness));
            }
            catch (Exception e)
            {
                // A write failure closes the file, which then holds only the lines written so far,
                // and returns -3.
                MessageBox.Show(string.Format("save_par_3D() raised the following exception:\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK);
                file.Close();
                return (-3);
            }
            // Closing flushes the buffered writer, and only then are all lines sure to be in the
            // file. 1 is the only success code.
            file.Close();
            return (1); // successful termination
        }
        /// <summary>Reads display and data set parameters from a 3D SpinWorks
        /// display parameter file.</summary>
        /// <returns>true for success, false otherwise.</returns>
        public static bool get_par_3D(string FileName, global_par gp,
            data_par p, data_par p_f2, data_par p_f1, data_par q, data_par q_f2, data_par q_f1)
        {
            string line;
            // Splitting on spaces and '=' with empty entries removed turns "sf= 500.13000000" into
            // ["sf", "500.13000000"]. words[0] is the key and words[1] the value; any further
            // words are ignored.
            char[] delimiter = { ' ', '=' };
            string[] words;
            // A fresh NumberFormatInfo is culture-independent. Setting '.' as the decimal
            // separator makes parsing the same whatever the user's regional settings are.
            System.Globalization.NumberFormatInfo nf = new System.Globalization.NumberFormatInfo();
            nf.NumberDecimalSeparator = ".";

            // SI, SF and sw values are collected here and applied only after the whole file has
            // been read. That way each derived quantity uses the final SFO1 and size, whatever the
            // line order. A key that is absent keeps its default: 0 for sizes and widths, 500.0
            // for the frequencies.
            int size_f2 = 0;
            int size_f1 = 0;
            int size_ind = 0;
            double sf_f2 = 500.0;
            double sf_f1 = 500.0;
            double sf_ind = 500.0;
            double sw_f2 = 0;
            double sw_f1 = 0;
            double sw_ind = 0;

            StreamReader file;
            try
            {
                file = new StreamReader(FileName);
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("get_par_3D():\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // If the file cannot be opened, the method returns false before changing any
                // parameter.
                return false;
            }
            // Lines of three characters or fewer are skipped. Every other line is tested against
            // every key below, and keys are compared as whole strings, so each line matches at
            // most one key and "sf" never catches "sf_f1". A line whose first word is not a key
            // passes through with no effect.
            while ((line = file.ReadLine()) != null)  // look for the end of the file
            {
                if (line.Length > 3)
                {
                    words = line.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
                    try
                    {
                        // Each key has its own try block. A value that fails to parse, or a
                        // missing value (words[1] out of range), shows the line and ends the load
                        // with false. Fields already set from earlier lines keep their new values.
                        if (object.Equals(words[0], "title"))
                        {
                            // The title may contain spaces, so it is taken from the raw line
                            // rather than from words, and Remove(0, 7) drops "title= ". A title
                            // line shorter than seven characters makes Remove throw, which ends
                            // the load with false.
                            string txt = line.Remove(0, 7);
                            gp.plot_title = txt.Replace(";;", "\r\n");
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("title {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "size"))
                        {
                            // size fills the q/p pair, size_f1 the _f1 pair and size_f2 the _f2
                            // pair. All three are applied only after the loop.
                            size_ind = Convert.ToInt32(words[1]);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("size {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "size_f1"))
                        {
                            size_f1 = Convert.ToInt32(words[1]);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("size_f1 {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "size_f2"))
                        {
                            size_f2 = Convert.ToInt32(words[1]);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("size_f2 {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "sf"))
                        {
                            // The three SF values wait in locals like the sizes. Lines without a
                            // key leave the 500.0 default.
                            sf_ind = Convert.ToDouble(words[1], nf);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("sf {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "sf_f1"))
                        {
                            sf_f1 = Convert.ToDouble(words[1], nf);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("sf_f1 {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "sf_f2"))
                        {
                            sf_f2 = Convert.ToDouble(words[1], nf);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("sf_f2 {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "sf_trans"))
                        {
                            // SFO1 is set at once on both q and p, unlike SF and SI. The steps
                            // after the loop therefore use the last sf_trans value in the file, or
                            // the previous SFO1 if there is none.
                            q.SFO1 = Convert.ToDouble(words[1], nf);
                            p.SFO1 = q.SFO1;
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("sf_trans {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "sf_trans_f1"))
                        {
                            q_f1.SFO1 = Convert.ToDouble(words[1], nf);
                            p_f1.SFO1 = q_f1.SFO1;
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("sf_trans_f1 {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "sf_trans_f2"))
                        {
                            // The f2 transmitter frequency is mirrored from q_f2 into p_f2 in the
                            // same way.
                            q_f2.SFO1 = Convert.ToDouble(words[1], nf);
                            p_f2.SFO1 = q_f2.SFO1;
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("sf_trans_f1 {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "sw"))
                        {
                            // sw is in Hz, as save_par_3D writes it. It is turned back into SW
                            // after the loop, once SFO1 is final.
                            sw_ind = Convert.ToDouble(words[1], nf);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("sw {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "sw_f1"))
                        {
                            sw_f1 = Convert.ToDouble(words[1], nf);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("sw_f1 {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "sw_f2"))
                        {
                            sw_f2 = Convert.ToDouble(words[1], nf);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("sw_f1 {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "phase0"))
                        {
                            // Phases, window type, lb, gf and ssb go straight into q and q_f1.
                            // None of these keys changes the p objects.
                            q.PHC0 = Convert.ToDouble(words[1], nf);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("phase0 {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "phase1"))
                        {
                            q.PHC1 = Convert.ToDouble(words[1], nf);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("phase1 {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "phase0_f1"))
                        {
                            q_f1.PHC0 = Convert.ToDouble(words[1], nf);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("phase0_f1 {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "phase1_f1"))
                        {
                            q_f1.PHC1 = Convert.ToDouble(words[1], nf);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("phase1_f1 {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "wdw"))
                        {
                            // Window values are parsed as integers with the current culture, not
                            // with nf.
                            q.WDW = Convert.ToInt32(words[1]);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("wdw {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "wdw_f1"))
                        {
                            q_f1.WDW = Convert.ToInt32(words[1]);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("wdw_f1 {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "lb"))
                        {
                            q.LB = Convert.ToDouble(words[1], nf);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("lb {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "lb_f1"))
                        {
                            q_f1.LB = Convert.ToDouble(words[1], nf);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("lb_f1 {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "gf"))
                        {
                            q.GB = Convert.ToDouble(words[1], nf);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("gf {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "gf_f1"))
                        {
                            q_f1.GB = Convert.ToDouble(words[1], nf);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("gf_f1 {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "ssb"))
                        {
                            q.ssb = Convert.ToDouble(words[1], nf);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("ssb {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    try
                    {
                        if (object.Equals(words[0], "ssb_f1"))
                        {
                            q_f1.ssb = Convert.ToDouble(words[1], nf);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("ssb_f1 {0}\n{1}", line, e.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                }
            }
            // From here the collected values are applied in a fixed order: sizes first, then SF,
            // then sw. A later step can overwrite the hzperpt or offset that an earlier step set.
            file.Close();
            // data sizes
            if (size_ind != q.SI)
            {
                // A size that differs from the current one is copied to p and q. hzperpt is then
                // recomputed as the present SW times SFO1, the width in Hz, divided by the new
                // size. For example, SW 12.0, SFO1 500.0 and SI 4096 give 6000/4096 ≈ 1.465 Hz per
                // point. An absent size key leaves 0 here, which differs from any nonzero SI and
                // is copied in.
                p.SI = size_ind;
                q.SI = p.SI;
                q.hzperpt = (q.SW * q.SFO1) / q.SI;
            }
            if (size_f1 != q_f1.SI)
            {
                p_f1.SI = size_f1;
                q_f1.SI = p_f1.SI;
                // Same rule for the f1 objects, using q_f1's own SW and SFO1.
                q_f1.hzperpt = (q_f1.SW * q_f1.SFO1) / q_f1.SI;
            }
            if (size_f2 != q_f2.SI)
            {
                p_f2.SI = size_f2;
                q_f2.SI = p_f2.SI;
                // Same rule for the f2 objects.
                q_f2.hzperpt = (q_f2.SW * q_f2.SFO1) / q_f2.SI;
            }
            // A new SF is copied to q and p, and the offset is recomputed. It is the SFO1 minus SF
            // difference, from MHz to Hz, plus half the spectral width in Hz. For example, SFO1
            // 500.132, SF 500.130 and SW 12.0 give 2000 + 3000.8 ≈ 5000.8 Hz.
            if (sf_ind != q.SF)
            {
                q.SF = sf_ind;
                p.SF = q.SF;
                q.offset = (q.SFO1 - p.SF) * 1.0e6 + q.SW * q.SFO1 / 2.0;
            }
            if (sf_f1 != q_f1.SF)
            {
                q_f1.SF = sf_f1;
                p_f1.SF = q_f1.SF;
                // Same offset formula for f1, using the SF just copied into p_f1.
                q_f1.offset = (q_f1.SFO1 - p_f1.SF) * 1.0e6 + q_f1.SW * q_f1.SFO1 / 2.0;
            }
            if (sf_f2 != q_f2.SF)
            {
                q_f2.SF = sf_f2;
                p_f2.SF = q_f2.SF;
                q_f2.offset = (q_f2.SFO1 - p_f2.SF) * 1.0e6 + q_f2.SW * q_f2.SFO1 / 2.0;
            }
            // A nonzero sw replaces the SW, hzperpt and offset set above. SW becomes the Hz width
            // divided by SFO1, and hzperpt uses the SI already updated by the size step. For
            // example, sw 6000, SFO1 500.0 and SI 4096 give SW 12.0 and hzperpt ≈ 1.465. A width
            // of 0, which is what an absent key leaves, keeps the earlier values.
            if (sw_ind != 0.0)
            {
                q.SW = sw_ind / q.SFO1;
                q.hzperpt = sw_ind / q.SI;
                q.offset = (q.SFO1 - p.SF) * 1.0e6 + q.SW * q.SFO1 / 2.0;
            }
            if (sw_f1 != 0.0)
            {
                // Same override for f1 with the _f1 objects; SW is only ever written on q_f1,
                // never on p_f1.
                q_f1.SW = sw_f1 / q_f1.SFO1;
                q_f1.hzperpt = sw_f1 / q_f1.SI;
                q_f1.offset = (q_f1.SFO1 - p_f1.SF) * 1.0e6 + q_f1.SW * q_f1.SFO1 / 2.0;
            }
            if (sw_f2 != 0.0)
            {
                // Same override for f2.
                q_f2.SW = sw_f2 / q_f2.SFO1;
                q_f2.hzperpt = sw_f2 / q_f2.SI;
                q_f2.offset = (q_f2.SFO1 - p_f2.SF) * 1.0e6 + q_f2.SW * q_f2.SFO1 / 2.0;
            }

            // true means the file was read to its end. Keys that were absent leave either their
            // defaults or the previous field values.
            return true;
        }
        /// <summary>Saves the three 2D contour plots in a plane (XZ or XY).</summary>
        /// <param name="mode">0 => XZ(t) -- conventional 3D; 1 => XY(t) -- snapshot 3D.</param>
        /// <param name="plane">plane to be saved (0, 1, 2, ..., size_f1).</param>
        /// <param name="gp">global parameters (input).</param>
        /// <param name="q">experiment parameters.</param>
        /// <param name="q_ind">experiment parameters for indirect dimension.</param>
        /// <returns>-1 for an improper data type; -3 if a file open or write
        /// exception occurs; otherwise returns the number of bytes written.</returns>
        public static int save_plane_3D(int mode, int plane, global_par gp, data_par q, data_par q_ind)
        {
            BinaryWriter data_file;
            FileStream file;
            // Running total over every quadrant file written. It becomes the success return value,
            // or 0 when all four arrays are null.
            int bytes = 0;

            // Only data types 0 and 1 are accepted; any other type returns -1 before any folder or
            // file is touched.
            if ((q.data_type != 0) && (q.data_type != 1))
            {
                return (-1);
            }
            String rrfilename = String.Empty;
            String ripfilename = String.Empty;
            String irfilename = String.Empty;
            String iifilename = String.Empty;
            // check SW_3D folder existence
            if (!Directory.Exists(q.data_folder + "SW_3D"))
            {
                // Saving creates the SW_3D subfolder when it is missing, whereas both loaders
                // return -2 in that case. data_folder must end with a separator, since "SW_3D" is
                // appended directly.
                Directory.CreateDirectory(q.data_folder + "SW_3D");
            }
            // Mode 0 gives the 3D_XZt_* names that load_plane_XZt reads, and mode 1 the 3D_XYt_*
            // names that load_plane_XYt reads. The plane number becomes the file extension, so
            // plane 5 in mode 1 writes "SW_3D/3D_XYt_rr.5" under the data folder. Any other mode
            // leaves the names empty, and opening then fails with -3 if any array is present.
            if (mode == 0)
            {
                rrfilename = string.Format("{0}SW_3D{1}3D_XZt_rr.{2}", q.data_folder, SW_main.sep, plane);
                ripfilename = string.Format("{0}SW_3D{1}3D_XZt_ri.{2}", q.data_folder, SW_main.sep, plane);
                irfilename = string.Format("{0}SW_3D{1}3D_XZt_ir.{2}", q.data_folder, SW_main.sep, plane);
                iifilename = string.Format("{0}SW_3D{1}3D_XZt_ii.{2}", q.data_folder, SW_main.sep, plane);
            }
            else if (mode == 1)    // XYt
            {
                rrfilename = string.Format("{0}SW_3D{1}3D_XYt_rr.{2}", q.data_folder, SW_main.sep, plane);
                ripfilename = string.Format("{0}SW_3D{1}3D_XYt_ri.{2}", q.data_folder, SW_main.sep, plane);
                irfilename = string.Format("{0}SW_3D{1}3D_XYt_ir.{2}", q.data_folder, SW_main.sep, plane);
                iifilename = string.Format("{0}SW_3D{1}3D_XYt_ii.{2}", q.data_folder, SW_main.sep, plane);
            }
            // real_real
            if (gp.rows_real != null)
            {
                // A quadrant is written only when its array exists. A null array skips its file,
                // and any older file of that name stays on disk. FileMode.Create truncates an
                // existing file before writing.
                try
                {
                    file = new FileStream(rrfilename, FileMode.Create);
                    data_file = new BinaryWriter(file);
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("save_plane_3D():\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK);
                    return (-3);
                }
                try
                {
                    // The outer loop runs over the indirect size q_ind.SI and the inner one over
                    // q.SI, so values go out row by row, counted as four bytes (sizeof(float))
                    // each. For example, 128 × 1024 points give 524,288 bytes per file. The
                    // loaders read in exactly this order, so both sizes must be the same when
                    // saving and loading.
                    for (int i = 0; i < q_ind.SI; i++)
                    {
                        for (int j = 0; j < q.SI; j++)
                        {
                            data_file.Write(gp.rows_real[i, j]);
                            bytes += sizeof(float);
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("save_plane_3D():\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    // A write failure returns -3 at once. Quadrants after this one are not
                    // written, and the bytes counted so far are not returned.
                    return (-3);
                }
                file.Close();
                data_file.Close();
            }
            // real_imag
            if (gp.rows_imag != null)
            {
                // rows_imag goes to the _ri file, irows_real to _ir and irows_imag to _ii. Both
                // loaders use the same pairing of file and array.
                try
                {
                    file = new FileStream(ripfilename, FileMode.Create);
                    data_file = new BinaryWriter(file);
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("save_plane_3D():\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return (-3);
                }
                try
                {
                    for (int i = 0; i < q_ind.SI; i++)
                    {
                        for (int j = 0; j < q.SI; j++)
                        {
                            data_file.Write(gp.rows_imag[i, j]);
                            bytes += sizeof(float);
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("save_plane_3D():\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return (-3);
                }
                file.Close();
                data_file.Close();
            }
            // imag_real
            if (gp.irows_real != null)
            {
                try
                {
                    file = new FileStream(irfilename, FileMode.Create);
                    data_file = new BinaryWriter(file);
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("save_plane_3D():\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return (-3);
                }
                try
                {
                    for (int i = 0; i < q_ind.SI; i++)
                    {
                        for (int j = 0; j < q.SI; j++)
                        {
                            data_file.Write(gp.irows_real[i, j]);
                            bytes += sizeof(float);
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("save_plane_3D:\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return (-3);
                }
                file.Close();
                data_file.Close();
            }
            // imag_imag
            if (gp.irows_imag != null)
            {
                try
                {
                    file = new FileStream(iifilename, FileMode.Create);
                    data_file = new BinaryWriter(file);
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("save_plane_3D):\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return (-3);
                }
                try
                {
                    for (int i = 0; i < q_ind.SI; i++)
                    {
                        for (int j = 0; j < q.SI; j++)
                        {
                            data_file.Write(gp.irows_imag[i, j]);
                            bytes += sizeof(float);
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("save_plane_3D():\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return (-3);
                }
                file.Close();
                data_file.Close();
            }
            // The byte count is logged only when logging is on. With all four arrays present it is
            // four times one file's size, for example 2,097,152 bytes for 128 × 1024 points.
            if (gp.log_on)
            {
                util.log_error(string.Format("save_plane_3D(): bytes written = {0}", bytes));
            }
            return (bytes);
        }
        /// <summary>Loads a XYt (snapshot 3D) plane.</summary>
        /// <param name="plane">plane to be loaded (0, 1, 2, ..., size_f1).</param>
        /// <param name="gp">global parameters (input).</param>
        /// <param name="q">experiment parameters.</param>
        /// <param name="q_ind">experiment parameters for indirect dimension.</param>
        /// <returns>-1 for an improper data type; -2 if there is no 3D data folder;
        /// -3 if a read exception occurs; otherwise returns the number of bytes read.</returns>
        public static int load_plane_XYt(int plane, global_par gp, data_par q, data_par q_ind)
        {
            // Counts only the bytes of quadrant files that were actually opened and read.
            int bytes = 0;

            if ((q.data_type != 0) && (q.data_type != 1))
            {
                return (-1);
            }
            int i, j;
            String rrfilename = String.Empty;
            String ripfilename = String.Empty;
            String irfilename = String.Empty;
            String iifilename = String.Empty;
            // check SW_3D folder existence
            if (!Directory.Exists(q.data_folder + "SW_3D"))
            {
                // Returns -2 when the SW_3D subfolder does not exist. Nothing is read, and the
                // arrays in gp keep their contents.
                return (-2);
            }
            // These are the names save_plane_3D writes in mode 1; the plane number is the file
            // extension.
            rrfilename = string.Format("{0}SW_3D{1}3D_XYt_rr.{2}", q.data_folder, SW_main.sep, plane);
            ripfilename = string.Format("{0}SW_3D{1}3D_XYt_ri.{2}", q.data_folder, SW_main.sep, plane);
            irfilename = string.Format("{0}SW_3D{1}3D_XYt_ir.{2}", q.data_folder, SW_main.sep, plane);
            iifilename = string.Format("{0}SW_3D{1}3D_XYt_ii.{2}", q.data_folder, SW_main.sep, plane);
            // real_real
            FileStream file;
            BinaryReader data_file;
            try
            {
                // FileMode.Open needs an existing file. A missing real-real file is shown in a
                // message box but does not end the load, so the other three quadrants are still
                // tried.
                file = new FileStream(rrfilename, FileMode.Open);
                data_file = new BinaryReader(file);
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("load_plane_XYt(): no real-real data???\n  {0}", e.Message));
                data_file = null;
                file = null;
            }
            // Null reader and stream mark a file that could not be opened; the matching array then
            // keeps whatever it held before.
            if ((data_file != null) && (file != null))
            {
                try
                {
                    // The arrays in gp must already be allocated to at least q_ind.SI × q.SI. They
                    // are filled row by row in the order save_plane_3D wrote them. A file shorter
                    // than that makes ReadSingle throw at end of stream, giving -3 with the array
                    // partly overwritten.
                    for (i = 0; i < q_ind.SI; i++)
                    {
                        for (j = 0; j < q.SI; j++)
                        {
                            gp.rows_real[i, j] = data_file.ReadSingle();
                            bytes += sizeof(float);
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("load_plane_3D():\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return (-3);
                }
                file.Close();
                data_file.Close();
            }
            // real_imag
            try
            {
                file = new FileStream(ripfilename, FileMode.Open);
                data_file = new BinaryReader(file);
            }
            catch (Exception e)
            {
                // A missing imaginary quadrant is only logged to the scratch folder, with no
                // message box. save_plane_3D skips null arrays, so a plane can exist without these
                // files.
                util.log_error(e.Message, gp.scratch_folder);
                data_file = null;
                file = null;
            }
            if ((data_file != null) && (file != null))
            {
                try
                {
                    for (i = 0; i < q_ind.SI; i++)
                    {
                        for (j = 0; j < q.SI; j++)
                        {
                            // Each value is stored at the same [row, column] position it was
                            // written from, so the data comes back in the same layout.
                            gp.rows_imag[i, j] = (float)data_file.ReadSingle();
                            bytes += sizeof(float);
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("load_plane_XYt():\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return (-3);
                }
                file.Close();
                data_file.Close();
            }
            // imag_real
            try
            {
                file = new FileStream(irfilename, FileMode.Open);
                data_file = new BinaryReader(file);
            }
            catch (Exception e)
            {
                util.log_error(e.Message, gp.scratch_folder);
                data_file = null;
                file = null;
            }
            if ((data_file != null) && (file != null))
            {
                // A read failure in any quadrant returns -3 at once; the quadrants after it are
                // not attempted.
                try
                {
                    for (i = 0; i < q_ind.SI; i++)
                    {
                        for (j = 0; j < q.SI; j++)
                        {
                            gp.irows_real[i, j] = (float)data_file.ReadSingle();
                            bytes += sizeof(float);
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("load_plane_XYt():\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return (-3);
                }
                file.Close();
                data_file.Close();
            }
            // imag_imag
            try
            {
                file = new FileStream(iifilename, FileMode.Open);
                data_file = new BinaryReader(file);
            }
            catch (Exception e)
            {
                util.log_error(e.Message, gp.scratch_folder);
                data_file = null;
                file = null;
            }
            if ((data_file != null) && (file != null))
            {
                try
                {
                    for (i = 0; i < q_ind.SI; i++)
                    {
                        for (j = 0; j < q.SI; j++)
                        {
                            gp.irows_imag[i, j] = (float)data_file.ReadSingle();
                            bytes += sizeof(float);
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("load_plane_XYt():\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return (-3);
                }
                file.Close();
                data_file.Close();
            }
            // For example, if only the rr file exists for 128 × 1024 points, the logged and
            // returned count is 524,288.
            if (gp.log_on)
            {
                util.log_error(string.Format("load_plane_XYt(): bytes read = {0}", bytes));
            }
            return (bytes);
        }
        /// <summary>Loads a XZt (conventional 3D) plane.</summary>
        /// <param name="plane">plane to be loaded (0, 1, 2, ..., size_f1).</param>
        /// <param name="gp">global parameters (input).</param>
        /// <param name="q">experiment parameters.</param>
        /// <param name="q_ind">experiment parameters for indirect dimension.</param>
        /// <returns>-1 for an improper data type; -2 if there is no 3D data folder;
        /// -3 if a read exception occurs; otherwise returns the number of bytes read.</returns>
        public static int load_plane_XZt(int plane, global_par gp, data_par q, data_par q_ind)
        {
            // Counts only the bytes of quadrant files that were actually opened and read, four per
            // value.
            int bytes = 0;

            if ((q.data_type != 0) && (q.data_type != 1))
            {
                return (-1);
            }
            int i, j;
            String rrfilename = String.Empty;
            String ripfilename = String.Empty;
            String irfilename = String.Empty;
            String iifilename = String.Empty;
            // check SW_3D folder existence
            if (!Directory.Exists(q.data_folder + "SW_3D"))
            {
                // Returns -2 when the SW_3D subfolder is missing; the arrays in gp are left
                // unchanged.
                return (-2);
            }
            // These are the 3D_XZt_* names that save_plane_3D writes in mode 0. Apart from these
            // names and the message texts, the steps match load_plane_XYt.
            rrfilename = string.Format("{0}SW_3D{1}3D_XZt_rr.{2}", q.data_folder, SW_main.sep, plane);
            ripfilename = string.Format("{0}SW_3D{1}3D_XZt_ri.{2}", q.data_folder, SW_main.sep, plane);
            irfilename = string.Format("{0}SW_3D{1}3D_XZt_ir.{2}", q.data_folder, SW_main.sep, plane);
            iifilename = string.Format("{0}SW_3D{1}3D_XZt_ii.{2}", q.data_folder, SW_main.sep, plane);
            // real_real
            FileStream file;
            BinaryReader data_file;
            try
            {
                // A missing real-real file brings up a message box but the load goes on, leaving
                // rows_real as it was.
                file = new FileStream(rrfilename, FileMode.Open);
                data_file = new BinaryReader(file);
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("load_plane_XZt(): no real-real data???\n  {0}", e.Message));
                data_file = null;
                file = null;
            }
            if ((data_file != null) && (file != null))
            {
                try
                {
                    // gp arrays must be at least q_ind.SI × q.SI. A short file ends in -3, with
                    // the array partly filled.
                    for (i = 0; i < q_ind.SI; i++)
                    {
                        for (j = 0; j < q.SI; j++)
                        {
                            gp.rows_real[i, j] = data_file.ReadSingle();
                            bytes += sizeof(float);
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("load_plane_3D():\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return (-3);
                }
                file.Close();
                data_file.Close();
            }
            // real_imag
            try
            {
                file = new FileStream(ripfilename, FileMode.Open);
                data_file = new BinaryReader(file);
            }
            catch (Exception e)
            {
                // A missing real-imaginary file is only logged, so a plane saved with rows_imag
                // null loads without a message.
                util.log_error(e.Message, gp.scratch_folder);
                data_file = null;
                file = null;
            }
            if ((data_file != null) && (file != null))
            {
                try
                {
                    for (i = 0; i < q_ind.SI; i++)
                    {
                        for (j = 0; j < q.SI; j++)
                        {
                            gp.rows_imag[i, j] = (float)data_file.ReadSingle();
                            bytes += sizeof(float);
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("load_plane_XZt():\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return (-3);
                }
                file.Close();
                data_file.Close();
            }
            // imag_real
            try
            {
                file = new FileStream(irfilename, FileMode.Open);
                data_file = new BinaryReader(file);
            }
            catch (Exception e)
            {
                // The same quiet logging applies to the imaginary-real file.
                util.log_error(e.Message, gp.scratch_folder);
                data_file = null;
                file = null;
            }
            if ((data_file != null) && (file != null))
            {
                try
                {
                    for (i = 0; i < q_ind.SI; i++)
                    {
                        for (j = 0; j < q.SI; j++)
                        {
                            gp.irows_real[i, j] = (float)data_file.ReadSingle();
                            bytes += sizeof(float);
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("load_plane_XZt():\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return (-3);
                }
                file.Close();
                data_file.Close();
            }
            // imag_imag
            try
            {
                file = new FileStream(iifilename, FileMode.Open);
                data_file = new BinaryReader(file);
            }
            catch (Exception e)
            {
                // The same quiet logging applies to the imaginary-imaginary file.
                util.log_error(e.Message, gp.scratch_folder);
                data_file = null;
                file = null;
            }
            if ((data_file != null) && (file != null))
            {
                try
                {
                    for (i = 0; i < q_ind.SI; i++)
                    {
                        for (j = 0; j < q.SI; j++)
                        {
                            gp.irows_imag[i, j] = (float)data_file.ReadSingle();
                            bytes += sizeof(float);
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("load_plane_XZt():\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return (-3);
                }
                file.Close();
                data_file.Close();
            }
            // The logged byte count covers the quadrants read; a missing file adds nothing to it.
            if (gp.log_on)
            {
                util.log_error(string.Format("load_plane_XZt(): bytes read = {0}", bytes));
            }
            return (bytes);
        }
        /// <summary>Saves the full 3D dataset as separate planes (XY) for each point in the indirect dimensions.</summary>
        /// <param name="folder">name of the data folder.</param>
        /// <param name="size_f3">f3 dimension.</param>
        /// <param name="size_f2">f2 dimension.</param>
        /// <param name="size_f1">f1 dimension.</param>
        /// <returns>number of bytes written (or -1 if a file could not be created,
        /// -2 if an error occurred writing the file).</returns>
        public static int save_cube_3D(string folder, int size_f3, int size_f2, int size_f1)
        {
            // Total over all plane files; on success it equals size_f1 × size_f2 × size_f3 × 4.
            int bytes = 0;
            string rrfilename = string.Empty;
            // Writes one file per f1 index i, named 3D_XYZ_rrr.i, so size_f1 = 32 gives extensions
            // .0 to .31. The SW_3D subfolder is not created here: if it is absent, the first open
            // fails and -1 is returned.
            for (int i = 0; i < size_f1; i++)
            {
                rrfilename = string.Format("{0}SW_3D{1}3D_XYZ_rrr.{2}", folder, SW_main.sep, i);
                FileStream file;
                BinaryWriter bw;
                try
                {
                    // FileMode.Create replaces an existing plane file of the same index.
                    file = new FileStream(rrfilename, FileMode.Create);
                    bw = new BinaryWriter(file);
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("save_cube_3D():\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK);
                    util.log_error(string.Format("save_cube_3D():\n  {0}", e.Message));
                    // -1 means a plane file could not be created. Files for lower i are already
                    // complete on disk.
                    return (-1);
                }
                // Within a file the f2 index j is the outer loop and the f3 index k the inner one,
                // so values that follow each other run along f3. One file holds size_f3 × size_f2
                // values, for example 512 × 64 × 4 = 131,072 bytes.
                for (int j = 0; j < size_f2; j++)
                {
                    for (int k = 0; k < size_f3; k++)
                    {
                        try
                        {
                            // Proc_3D.XYZ is indexed [f3, f2, f1], so it must cover all three
                            // sizes passed in.
                            bw.Write(Proc_3D.XYZ[k, j, i]);
                            bytes += sizeof(float);
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(string.Format("save_cube_3D():  {0}  {1}  {2}\n  {3}", k, j, i, e.Message), "SpinWorks 4", MessageBoxButtons.OK);
                            util.log_error(string.Format("save_cube_3D():  {0}  {1}  {2}\n  {3}", k, j, i, e.Message));
                            // A write failure returns -2 at once, with the position k, j, i in the
                            // message and log. Planes with lower i are already complete on disk.
                            return (-2);
                        }
                    }
                }
                file.Close();
                bw.Close();
            }

            // For example, 512 × 64 × 32 points give 32 files and 4,194,304 bytes in total.
            return (bytes);
        }
        /// <summary>Reads the full 3D dataset as separate planes (XY) for each point in the indirect dimensions.</summary>
        /// <param name="folder">name of the data folder.</param>
        /// <param name="size_f3">f3 dimension.</param>
        /// <param name="size_f2">f2 dimension.</param>
        /// <param name="size_f1">f1 dimension.</param>
        /// <returns>number of bytes read (or -1 if a file could not be opened,
        /// -2 if an error occurred reading the file).</returns>
        public static int read_cube_3D(string folder, int size_f3, int size_f2, int size_f1)
        {
            // Total bytes read over all plane files, four per value.
            int bytes = 0;
            string rrfilename = string.Empty;
            // Reads the files save_cube_3D wrote, one per f1 index, in the same i, j, k order,
            // straight into Proc_3D.XYZ. The array must already be sized for all three dimensions.
            for (int i = 0; i < size_f1; i++)
            {
                rrfilename = string.Format("{0}SW_3D{1}3D_XYZ_rrr.{2}", folder, SW_main.sep, i);
                FileStream file;
                BinaryReader br;
                try
                {
                    // A missing plane file returns -1. Planes with lower i have already been
                    // loaded into XYZ.
                    file = new FileStream(rrfilename, FileMode.Open);
                    br = new BinaryReader(file);
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("read_cube_3D():\n  {0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK);
                    util.log_error(string.Format("read_cube_3D():\n  {0}", e.Message));
                    return (-1);
                }
                // The loop order must match save_cube_3D (j over f2 outside, k over f3 inside), or
                // values land in the wrong cells.
                for (int j = 0; j < size_f2; j++)
                {
                    for (int k = 0; k < size_f3; k++)
                    {
                        try
                        {
                            // A file shorter than size_f3 × size_f2 values throws at end of stream
                            // and returns -2, with XYZ partly updated.
                            Proc_3D.XYZ[k, j, i] = br.ReadSingle();
                            bytes += sizeof(float);
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(string.Format("read_cube_3D():  {0}  {1}  {2}\n  {3}", k, j, i, e.Message), "SpinWorks 4", MessageBoxButtons.OK);
                            util.log_error(string.Format("read_cube_3D():  {0}  {1}  {2}\n  {3}", k, j, i, e.Message));
                            return (-2);
                        }
                    }
                }
                file.Close();
                br.Close();
            }
            // On success this equals size_f1 × size_f2 × size_f3 × 4.
            return (bytes);
        }
    }
}
