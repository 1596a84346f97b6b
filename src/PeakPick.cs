/*
 * Finds, refines, edits and exports peaks in the 1D spectrum held in gp.data_array, where point
 * index i sits at frequency q.offset - i*q.hzperpt, so frequency falls as the index rises.
 * find_peaks, find_peak and auto_pick all test for a point that stands above both neighbours by a
 * noise margin and above a fraction of gp.data_max, and they refine each hit to the parabolic
 * vertex that parab returns. Found peaks are kept in gp.peaks, with gp.n_peaks as the live count.
 * delete_peaks and delete_duplicates do not remove entries; they mark them with a -2000000000
 * frequency, the writers skip marked entries, and sort_peaks drops them by shortening the count.
 * save_peaks writes peaks.txt and list_peaks then opens it, while list_peaks_2D and the first
 * bin_data write and open their own text files under q.data_folder.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
    static class PeakPick
    {
        /// <summary>
        /// Upper bound on gp.n_peaks enforced by find_peaks; writes there go up to index MAX_PEAKS
        /// - 1 before the scan stops with a warning.
        /// </summary>
        public const int MAX_PEAKS = 4000;

        //--------------------------------------------------------------
        public static int find_peaks(double start, //in Hz
                                double end, //in Hz
                                 double sens, //sensitivity*noise
                                 double thresh, //abs. threshold
                                int size, //number of data points
                                global_par gp,
                                data_par q)
        {
            // Appends every peak found between start and end (Hz, in either order) to gp.peaks
            // from index gp.n_peaks onward, updates gp.n_peaks and returns how many this call
            // added. A point qualifies when its absolute value exceeds both neighbours' absolute
            // values by more than 2*sens*gp.data_noise and its sign-adjusted value exceeds
            // thresh*gp.data_max.
            int i;
            int j;
            int low;
            int high;
            double cutoff_max;
            double cutoff_noise;
            double div;
            double myFreq;

            // With no data loaded nothing is searched, 0 is returned and gp.n_peaks is left as it
            // was.
            if (gp.data_array == null)
            {
                MessageBox.Show("No experimental data!");
                return 0;
            }

            //high and low hold the boundaries within which to search for peaks
            low = (int)((q.offset - start) / q.hzperpt);
            // Hz to index: with offset 1000, hzperpt 2, start 900 and end 500, low is 50 and high
            // is 250; giving the bounds in the other order yields the same pair after the swap
            // below.
            high = (int)((q.offset - end) / q.hzperpt);
            if (low > high)
            {
                i = low;
                low = high;
                high = i;
            }
            // Clamped to the data; with high at most size the loop bound high - 1 keeps i + 1 at
            // or below size - 1.
            if (low < 0)
            {
                low = 0;
            }
            if (high >= size)
            {
                high = size;
            }

            // The noise margin is doubled: with sens 3 and data_noise 10 each neighbour must be
            // more than 60 below the candidate in absolute value.
            cutoff_noise = 2 * sens * gp.data_noise;
            cutoff_max = thresh * gp.data_max;

            // j continues from the existing count, so calls on different regions add to one list.
            j = gp.n_peaks;
            div = 0;

            // The first and last points of the range are never candidates, because each test reads
            // i - 1 and i + 1.
            for (i = low + 1; i < (high - 1); i++)
            {
                // pp_sign chooses what the threshold sees: 0 uses the absolute value so both signs
                // can pass, -1 negates the point so that with a positive cutoff only negative
                // points pass, and any other value uses the raw point.
                if (gp.pp_sign == 0) //auto
                {
                    myFreq = Math.Abs(gp.data_array[i]);
                }
                else if (gp.pp_sign == -1) //negative
                {
                    myFreq = -gp.data_array[i];
                }
                else //positive
                {
                    myFreq = gp.data_array[i];
                }

                // The neighbour comparison uses absolute values whatever pp_sign is, so a negative
                // peak counts as a local maximum of |data|.
                if (Math.Abs(gp.data_array[i]) - Math.Abs(gp.data_array[i - 1]) > cutoff_noise && 
                    Math.Abs(gp.data_array[i]) - Math.Abs(gp.data_array[i + 1]) > cutoff_noise  && 
                    myFreq > cutoff_max)
                {
                    gp.peaks[j] = new peak_info();
                    double frequency = parab(i, gp, q);
                    // The vertex is accepted only if it lies between the frequencies of points i +
                    // 1 and i - 1, that is within one point of i; this also rejects parab's value
                    // for a flat top.
                    if (frequency >= q.offset - (i + 1) * q.hzperpt && frequency <= q.offset - (i-1) * q.hzperpt)
                    {
                        gp.peaks[j].freq = frequency;
                    }
                    // Intensity is read from the data point nearest the stored frequency, not from
                    // the height of the fitted parabola.
                    gp.peaks[j].intensity = gp.data_array[util.freq_to_index(gp.peaks[j].freq, q)];
                    j++;
                    div++;
                }

                // Checked after every point, so the count stops exactly at MAX_PEAKS and the peaks
                // already gathered are kept.
                if (j >= MAX_PEAKS)
                {
                    MessageBox.Show("Too Many Peaks",
                                    "SpinWorks 4",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
                    break;
                }
            }

            // div equals j minus the count on entry, so the return value covers this call only.
            gp.n_peaks = j;
            return (int)div;
        }

        //-------------------------------------------------------------- find_peak
        public static double find_peak(double freq, //in Hz
                                       double range, //in multiples of linewidths!
                                       global_par gp,
                                       data_par q,
                                       sim_par sp)
        {
            // Looks for one peak near freq in windows of ±linewidth*factor, with factor 0.5, 1, 2,
            // 4 … for as long as it stays below range; range 3 tries 0.5, 1 and 2, and range 0.5
            // or less tries none. Each window is scanned from low to high index, that is from high
            // to low frequency. The first point that passes the find_peaks test with a bracketed
            // vertex is returned; if no window yields one, freq comes back unchanged.
            double frequency = 0.0;
            int i;
            int low;
            int high;
            double cutoff_noise;
            double cutoff_max;
            double myFreq;

            bool is_found = false;
            for (double factor = 0.5; !is_found && factor < range; factor *= 2)
            {
                // low uses freq plus the half-width and so maps to the smaller index; here q.SI
                // bounds the window, not a size argument.
                low = (int)((q.offset - freq - sp.linewidth*factor) / q.hzperpt);
                high = (int)((q.offset - freq + sp.linewidth*factor) / q.hzperpt);
                if (low < 0)
                {
                    low = 0;
                }
                if (high >= q.SI)
                {
                    high = q.SI;
                }

                // The thresholds come from the global pick settings gp.pp_sens and gp.pp_thresh
                // rather than from parameters.
                cutoff_noise = 2 * gp.pp_sens * gp.data_noise;
                cutoff_max = gp.pp_thresh * gp.data_max;


                // Starting at 1 and ending at Length - 2 keeps i - 1 and i + 1 inside the array
                // even when the clamped window touches an edge.
                for (i = Math.Max(low, 1); i <= Math.Min(high, gp.data_array.Length - 2); i++)
                {
                    if (gp.pp_sign == 0) //auto
                    {
                        myFreq = Math.Abs(gp.data_array[i]);
                    }
                    else if (gp.pp_sign == -1) //negative
                    {
                        myFreq = -gp.data_array[i];
                    }
                    else //positive
                    {
                        myFreq = gp.data_array[i];
                    }

                    if (Math.Abs(gp.data_array[i]) - Math.Abs(gp.data_array[i - 1]) > cutoff_noise &&
                        Math.Abs(gp.data_array[i]) - Math.Abs(gp.data_array[i + 1]) > cutoff_noise &&
                        myFreq > cutoff_max)
                    {
                        // frequency keeps the last vertex computed even if it fails the bracket
                        // test, but it is only returned when is_found is set.
                        frequency = parab(i, gp, q);
                        if (frequency >= q.offset - (i + 1) * q.hzperpt && frequency <= q.offset - (i - 1) * q.hzperpt)
                        {
                            is_found = true;
                        }
                    }
                    // Ends the inner scan; the outer loop condition !is_found then stops any wider
                    // window.
                    if (is_found)
                    {
                        break;
                    }
                }
            } // for loop

            if (is_found)
            {
                return frequency;
            }
            else
            {
                return freq;
            }
        }

        //--------------------------------------------------------------
        public static double auto_pick(
                        double freq, //in Hz
                        global_par gp,
                        data_par q,
                        sim_par sp)
        {
            // Returns the refined frequency of the signed local maximum nearest freq within ±5
            // linewidths, or 0.0 when none qualifies. Unlike find_peaks it ignores pp_sign and
            // compares signed values, so the point must exceed its neighbours and
            // gp.pp_thresh*gp.data_max without taking absolute values.
            double frequency_inv = 0.0;
            double frequency_dir = 0.0;
            double cutoff_noise;
            double cutoff_max;
            int low;
            int high;
            int i;

            bool is_found_inv = false;
            bool is_found_dir = false;
            cutoff_noise = 2 * gp.pp_sens * gp.data_noise;
            cutoff_max = gp.pp_thresh * gp.data_max;

            // The window spans ten linewidths: with linewidth 1 Hz, hzperpt 0.5, offset 1000 and
            // freq 500, low is 990 and high is 1010.
            low = (int)((q.offset - (freq + 5 * sp.linewidth)) / q.hzperpt);
            high = (int)((q.offset - (freq - 5 * sp.linewidth)) / q.hzperpt);
            if (low < 0)
            {
                low = 0;
            }
            if (high >= q.SI)
            {
                high = q.SI;
            }

            //look for an inverted peak first
            i = (low + high) / 2 - 1;
            // The first pass starts one point below the window centre and climbs in index toward
            // lower frequency, so frequency_inv is the first qualifying maximum on the
            // low-frequency side.
            for (i = Math.Max(i, 1); i <= Math.Min(high, gp.data_array.Length - 2); i++)
            {
                // Signed differences here, where find_peaks uses absolute ones.
                if (gp.data_array[i] - gp.data_array[i - 1] > cutoff_noise &&
                    gp.data_array[i] - gp.data_array[i + 1] > cutoff_noise &&
                    gp.data_array[i] > cutoff_max)
                {
                    frequency_inv = parab(i, gp, q);
                    if (frequency_inv >= q.offset - (i + 1) * q.hzperpt && frequency_inv <= q.offset - (i - 1) * q.hzperpt)
                    {
                        is_found_inv = true;
                    }
                }
                if (is_found_inv)
                {
                    break;
                }
            }
	        //look now for normal peak
            i = (low + high) / 2 + 1;
            // The second pass starts one point above the centre and descends in index toward
            // higher frequency, so frequency_dir is the first qualifying maximum on that side.
            for (i = Math.Min(i, gp.data_array.Length - 2); i >= Math.Max(low, 1); i--)
            {
                if (gp.data_array[i] - gp.data_array[i - 1] > cutoff_noise &&
                    gp.data_array[i] - gp.data_array[i + 1] > cutoff_noise &&
                    gp.data_array[i] > cutoff_max)
                {
                    frequency_dir = parab(i, gp, q);
                    if (frequency_dir >= q.offset - (i + 1) * q.hzperpt && frequency_dir <= q.offset - (i - 1) * q.hzperpt)
                    {
                        is_found_dir = true;
                    }
                }
                if (is_found_dir)
                {
                    break;
                }
            }
            //if either one is found, stop now
            if (is_found_inv && !is_found_dir)
            {		    
                return frequency_inv;
            }
            else if (is_found_dir && !is_found_inv)
            {
                return frequency_dir;
            }

	        //if none or both are found, do comparison
            if (is_found_inv)
            {
                if (is_found_dir)
                {
                    // With both found the closer one wins and a tie goes to frequency_inv: for
                    // freq 100, frequency_dir 102 and frequency_inv 97, 2 < 3 selects 102.
                    if (frequency_dir - freq < freq - frequency_inv)
                    {
                        return frequency_dir;
                    }
                    else
                    {
                        return frequency_inv;
                    }
                }
            }

            //if nothing is found, return 0
            return 0.0;
        }

        //-------------------------------------------------------------- parab()
        private static double parab(int i, global_par gp, data_par q)
        {
            // Fits a parabola through points i - 1, i and i + 1 and returns the frequency of its
            // vertex, which equals f + hzperpt*(ip - im)/(2*(ip - 2*i0 + im)). With hzperpt 1, f
            // 100, im 1, i0 3 and ip 2, the numerator is -599 and the denominator -3, giving
            // 99.833 Hz, pulled toward the larger neighbour at i + 1. i must lie between 1 and
            // Length - 2.
            double numerator;
            double denominator;

            double fp = q.offset - (i+1) * q.hzperpt;
            double f = q.offset - (i) * q.hzperpt;
            double fm = q.offset - (i-1) * q.hzperpt;

            double ip = gp.data_array[i+1];
            double i0 = gp.data_array[i];
            double im = gp.data_array[i-1];

            numerator = ip * (f + fm) + im * (fp + f) - 2 * i0 * (fp + fm);
            denominator = ip - 2*i0 + im;

            // A near-zero curvature has no usable vertex; the large negative result falls far
            // below the one-point bracket that the callers check, so they treat it as not found.
            if (denominator < .000001 && denominator > -.000001)
            {
                return -100000000000000000000.0;
            }

            return (0.5 * numerator/denominator);
        }

        //--------------------------------------------------------------------
        public static void clear_peaks(global_par gp)
        {
            // Disposes the first n_peaks entries and resets the count, so later appends overwrite
            // slots from index 0.
            for (int i = 0; i < gp.n_peaks; i++)
            {
                gp.peaks[i].Dispose();
            }
            gp.n_peaks = 0;
        }


        //--------------------------------------------------------------------
        public static void list_peaks(global_par gp,
                                      data_par q)
        {
            // Opens peaks.txt with the program the shell associates with it. It shows whatever
            // save_peaks last wrote to the same path, so save_peaks must run first; a failure to
            // start, such as a missing file, appears in a message box.
            string file_name = q.data_folder + "peaks.txt";
            try
            {
                System.Diagnostics.Process.Start(file_name);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("{0} \n {1}", ex.Message, file_name),
                                    "SpinWorks 4",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
            }
        }
        //--------------------------------------------------------------------
        public static void save_peaks(global_par gp,
                                      data_par q)
        {
            int i;

            // Overwrites peaks.txt in q.data_folder with a header and one line per live peak; if
            // the file cannot be opened, the error is shown and nothing is written.
            string file_name = q.data_folder + "peaks.txt";
            StreamWriter SW;

            try
            {
                SW = new StreamWriter(file_name);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("list_peaks():\n{0}\n{1}",
                                            ex.Message, file_name), "SpinWorks 4",
                                            MessageBoxButtons.OK, 
                                            MessageBoxIcon.Error);
                return;
            }

            SW.WriteLine(string.Format("SpinWorks 4 peak list for:    {0}", q.data_folder));
            SW.WriteLine(string.Format("peak #   freq. (Hz)    freq. (ppm)    intensity  intensity(Absolute)"));
            SW.WriteLine();

            for (i = 0; i < gp.n_peaks; i++)
            {
                try
                {
                    // Entries at 0 Hz or carrying the -2000000000 deletion mark are skipped, but
                    // numbering still uses i + 1, so skipped entries leave gaps. The columns are
                    // Hz, ppm (Hz / q.SF), intensity relative to gp.data_max and raw intensity,
                    // formatted with SW_main.num_format.
                    if (gp.peaks[i].freq != 0 && gp.peaks[i].freq > -1000000000)
                    {
                        SW.WriteLine(string.Format(SW_main.num_format,
                            "{0,4}   {1,10:0.000}    {2,10:0.0000}     {3,10:0.0000}  {4,14:0}",
                            i + 1,
                            gp.peaks[i].freq,
                            gp.peaks[i].freq / q.SF,
                            gp.peaks[i].intensity / gp.data_max,
                            gp.peaks[i].intensity));
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one line ends the listing, yet the writer is still closed
                    // below.
                    MessageBox.Show("1D peak list raised the following exception:" 
                                        + "\n" + ex.Message);
                    break;
                }
            }
            SW.Close();
        }
        //--------------------------------------------------------------------
        public static void list_peaks_2D(global_par gp,
                                      data_par q,
                                      data_par q_f1)
        {
            // Writes one block per live 2D peak to peaks_2D.txt and then opens the file. Each
            // block gives the label, F2 ppm from q.SF, F1 ppm as freq_f1 over q_f1.SF, and
            // intensity relative to gp.data_max_2D. It also lists the first n_cosy, n_tocsy,
            // n_noesy and n_hmbc values that parse_assignments stored.
            int i;

            string file_name = string.Format("{0}{1}peaks_2D.txt", q.data_folder, SW_main.sep);
            StreamWriter SW;

            try
            {
                SW = new StreamWriter(file_name);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("list_peaks_2D():\n{0}\n{1}",
                                            ex.Message, file_name),
                                    "SpinWorks 4",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                return;
            }

            SW.WriteLine(string.Format("SpinWorks 2D peak list for:    {0}", q.data_folder));
            SW.WriteLine();

            for (i = 0; i < gp.n_peaks; i++)
            {
                // Uses the same skip rule as save_peaks for zero and deleted frequencies.
                if (gp.peaks[i].freq != 0 && gp.peaks[i].freq > -1000000000)
                {
                    try
                    {
                        SW.WriteLine("{0} Assignment: {1}", i + 1, gp.peaks[i].label);
                        SW.WriteLine(string.Format(SW_main.num_format, "     F2 (ppm) = {0:#####.000}       F1 (ppm) =  {1:#####.000}     intensity = {2:F4}",
                                                gp.peaks[i].freq / q.SF, gp.peaks[i].freq_f1 / q_f1.SF, gp.peaks[i].intensity / gp.data_max_2D));

                        SW.Write("COSY:  ");
                        for (int j = 0; j < gp.peaks[i].n_cosy; j++)
                        {
                            SW.Write(string.Format("  {0:F3}", gp.peaks[i].cosy[j]));
                        }
                        SW.WriteLine();

                        SW.Write("TOCSY: ");
                        for (int j = 0; j < gp.peaks[i].n_tocsy; j++)
                        {
                            SW.Write(string.Format("  {0:F3}", gp.peaks[i].tocsy[j]));
                        }
                        SW.WriteLine();

                        SW.Write("NOESY: ");
                        for (int j = 0; j < gp.peaks[i].n_noesy; j++)
                        {
                            SW.Write(string.Format("  {0:F3}", gp.peaks[i].noesy[j]));
                        }
                        SW.WriteLine();
                        SW.Write("HMBC:  ");
                        for (int j = 0; j < gp.peaks[i].n_hmbc; j++)
                        {
                            SW.Write(string.Format("  {0:F3}", gp.peaks[i].hmbc[j]));
                        }
                        SW.WriteLine();
                        SW.WriteLine();

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("2D peak list raised the following exception:"
                                            + "\n" + ex.Message);
                        break;
                    }
                }
            }
            // The file is closed before Process.Start so the viewer opens the fully written
            // contents.
            SW.Close();

            try
            {
                System.Diagnostics.Process.Start(file_name);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("{0} \n {1}", ex.Message, file_name),
                                    "SpinWorks 4",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
            }
        }
        //--------------------------------------------------------------------
        public static int sort_peaks(
                                int n,
                                peak_info[] peaks)
        {
            // Orders the first n peaks by descending freq with an exchange sort that swaps
            // references whenever a later entry is higher, then cuts n at the first entry below
            // -1000000000. Deletion marks of -2000000000 sort to the end: freqs 5, -2000000000, 8
            // become 8, 5, -2000000000 and 2 is returned. The array is reordered in place, and the
            // caller must store the result as the new count.
            int i;
            int j;
            peak_info temp_peak = new peak_info();

            for (i = 0; i < n; i++)
            {
                for (j = i; j < n; j++)
                {
                    if (peaks[i].freq < peaks[j].freq)
                    {
                        temp_peak = peaks[i];
                        peaks[i] = peaks[j];
                        peaks[j] = temp_peak;
                    }
                }
            }

	        for (i = 0; i < n; i++)
	        {
		        if (peaks[i].freq < -1000000000)
		        {		    
			        break;
                }
            }
	        // If no marked entry is found, n is returned unchanged.
	        if (i < n)
	        {		
		        n = i;
	        }

	        return n;
        }


        //-----------------------------------------------------------
        public static void delete_peaks(global_par gp)
        {
            // Marks each peak strictly inside the displayed window (gp.freq2 < freq < gp.freq1)
            // with the -2000000000 deletion value and zero intensity, leaving gp.n_peaks
            // unchanged. In 2D mode the F1 frequency must also lie strictly between
            // gp.freq2_indirect and gp.freq1_indirect. Other display modes delete nothing.
            for (int i = 0; i < gp.n_peaks; i++)
            {
                if (gp.display_mode == (int)global_par.Display_Mode.One_D)
                {
                    if (gp.peaks[i].freq < gp.freq1 && gp.peaks[i].freq > gp.freq2)
                    {
                        gp.peaks[i].freq = -2000000000;
                        gp.peaks[i].intensity = 0.0;
                    }
                }
                else if (gp.display_mode == (int)global_par.Display_Mode.Two_D)
                {
                    if (gp.peaks[i].freq < gp.freq1 && gp.peaks[i].freq > gp.freq2)
                    {
                        if (gp.peaks[i].freq_f1 < gp.freq1_indirect && gp.peaks[i].freq_f1 > gp.freq2_indirect)
                        {
                            gp.peaks[i].freq = -2000000000;
                            gp.peaks[i].freq_f1 = -2000000000;
                            gp.peaks[i].intensity = 0.0;
                        }
                    }
                }
            }
        }

        //-----------------------------------------------------------
        public static void delete_duplicates(global_par gp)
        {
            // Compares every pair by exact freq equality and marks the later entry of each match
            // as deleted, so the lowest-index copy survives; values that differ by any rounding
            // are not merged, and already-marked entries are simply marked again.
            for (int i = 0; i < (gp.n_peaks - 1); i++)
            {
                for (int j = i + 1; j < gp.n_peaks; j++)
                {
                    if (gp.peaks[i].freq == gp.peaks[j].freq)
                    {
                        gp.peaks[j].freq = -2000000000;
                        gp.peaks[j].intensity = 0.0;
                    }
                }
            }
        }

        //------------------------------------------------------------
        public static void parse_assignments(string str,
                                             peak_info peak,
                                             int type /* 1: COSY, 2: TOCSY, 3: NOESY  4:HMBC */)
        {
            // Fills one assignment list of peak from numbers separated by spaces or newlines: type
            // 1 COSY, 2 TOCSY, 3 NOESY, 4 HMBC, and any other value changes nothing. The count is
            // reset first, so the new text replaces the old list. At most 10 values are stored,
            // and parsing stops at the first token that fails to convert, keeping the values
            // before it: "7.21 3.05 x 1.2" with type 1 stores 7.21 and 3.05, and n_cosy is 2.
            string[] ary;
            char[] delimiters = { ' ', '\n'};

            try
            {
                // Empty entries are removed, so runs of spaces are harmless, but tabs or commas
                // stay inside tokens and make the conversion fail.
                ary = str.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            }
            catch(Exception ex)
            {
                // A null str throws on Split; the message is logged to the scratch folder and the
                // peak is left untouched.
                util.log_error(ex.Message, SW_main.gp.scratch_folder);
                return;
            }

            if (type == 1) // COSY assignments
            {
                peak.n_cosy = 0;
                for (int i = 0; i < ary.Length; i++)
                {
                    if (i >= 10)
                    {
                        break;
                    }
                    try
                    {    
                        // Reads numbers with SW_main.num_format, the same provider the peak lists
                        // are written with.
                        peak.cosy[i] = Convert.ToDouble(ary[i], SW_main.num_format);
                    }
                    catch (Exception ex)
                    {
                        util.log_error(ex.Message, SW_main.gp.scratch_folder);
                        break;
                    }
                    ++peak.n_cosy;
                }
            }
            else if (type == 2) // TOCSY assignments
            {
                peak.n_tocsy = 0;
                for (int i = 0; i < ary.Length; i++)
                {
                    if (i >= 10)
                    {
                        break;
                    }
                    try
                    {
                        peak.tocsy[i] = Convert.ToDouble(ary[i], SW_main.num_format);
                    }
                    catch (Exception ex)
                    {
                        util.log_error(ex.Message, SW_main.gp.scratch_folder);
                        break;
                    }
                    ++peak.n_tocsy;
                }
            }
            else if (type == 3) // NOESY assignments
            {
                peak.n_noesy = 0;
                for (int i = 0; i < ary.Length; i++)
                {
                    if (i >= 10)
                    {
                        break;
                    }  
                    try
                    {
                        peak.noesy[i] = Convert.ToDouble(ary[i], SW_main.num_format);
                    }
                    catch (Exception ex)
                    {
                        util.log_error(ex.Message, SW_main.gp.scratch_folder);
                        break;
                    }
                    ++peak.n_noesy;
                }
            }
            else if (type == 4) //HMBC assignments
            {
                peak.n_hmbc = 0;
                for (int i = 0; i < ary.Length; i++)
                {
                    if (i >= 10)
                    {
                        break;
                    }
                    try
                    {
                        peak.hmbc[i] = Convert.ToDouble(ary[i], SW_main.num_format);
                    }
                    catch (Exception ex)
                    {
                        util.log_error(ex.Message, SW_main.gp.scratch_folder);
                        break;
                    }
                    ++peak.n_hmbc;
                }
            }
        }

        //-----------------------------------------------------------
		public static void bin_data(double[] array,
                                    double start_ppm,
                                    double end_ppm,
                                    double width_ppm,
                                    int method,
                                    data_par q,
                                    double data_max)
        {
            // Splits the span from start_ppm down to end_ppm into bins of width_ppm, converted to
            // Hz with q.SF, writes one line per bin to bin_file.txt and then opens the file.
            // Method 0 writes each bin's sum as a percentage of the total over all bins, 1 writes
            // the largest point both raw and divided by data_max, and 2 writes the mean point
            // value.
            int index;
            double start = start_ppm * q.SF;
            double end = end_ppm * q.SF;
            double width = width_ppm * q.SF;

            string file_name = string.Format("{0}{1}bin_file.txt", q.data_folder, SW_main.sep);
            StreamWriter SW;

            try
            {
                SW = new StreamWriter(file_name);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("list_peaks():\n{0}\n{1}",
                                            ex.Message, file_name),
                                    "SpinWorks 4",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                return;
            }

            if (method == 0) //integral chosen
            {
                SW.WriteLine(" start (ppm)      stop  (ppm)        integral");
            }
            else if (method == 1) //max chosen
            {
                SW.WriteLine(" start (ppm)      stop  (ppm)              max (raw)  max(normalized)");
            }
            else if (method == 2) //mean chosen
            {
                SW.WriteLine(" start (ppm)      stop  (ppm)                  mean");
            }

            // Integral and mean make two passes over the same bins: the first sums everything into
            // total, so the method-0 percentages add up to 100, and the second writes the rows.
            if (method == 0 || method == 2) //integral or mean chosen
            {
            
                //get total integral (needed for normalization)
                double point = start;
                double total = 0.0;
                do
                {		
                    // A bin covers indices from freq_to_index(point) up to, but not including,
                    // freq_to_index(point - width); lower frequency maps to the higher index, so
                    // the range ascends.
                    for(index=util.freq_to_index(point, q); index<util.freq_to_index(point-width, q); index++)
			        {
				        total += array[index];
			        }
			        // The do-while always handles the first bin and goes on while the next start
			        // stays above end + width: start 10, end 0 and width 2 Hz give bins 10-8, 8-6,
			        // 6-4 and 4-2.
			        point -= width;
                } while(point > end + width);

                //now handle each region in the spectrum
                point = start;
                do
                {		
			        double integral = 0.0;
			        double npts = 0.0;
			        for(index=util.freq_to_index(point, q); index<util.freq_to_index(point-width, q); index++)
			        {
				        integral += array[index];
				        npts += 1.0;
			        }
			        if (method == 0) //integral chosen
			        {
				        SW.WriteLine(string.Format(" {0,10:0.000}       {1,10:0.000}       {2,10:0.0000}",
                                                point/q.SF, (point-width)/q.SF, integral/total*100));
			        }
			        else if (method == 2) //mean chosen
			        {
				        SW.WriteLine(string.Format(" {0,10:0.000}       {1,10:0.000}       {2,16:0.0}",
                                                point/q.SF, (point-width)/q.SF, integral/npts));
			        }

			        point -= width;
                } while(point > end + width);
            }
            else if (method == 1) //max chosen
            {
                double max;
            
                double point = start;
                do
                {
                    // Starting far below any data makes the bin's first point the initial maximum.
                    max = -1e50;
                    for(index=util.freq_to_index(point, q); index<util.freq_to_index(point-width, q); index++)
                    {
				        if (array[index] > max)
				        {
					        max = array[index];
				        }
			        }
			        SW.WriteLine(string.Format(" {0,10:0.000}       {1,10:0.000}       {2,16:0.0}       {3,10:0.0000} ",
                                            point/q.SF, (point-width)/q.SF, max, max/data_max));
                    point -= width;
                } while (point > end + width);
            }
            else
            {
                // An unknown method writes no header or rows, but the empty file is still created,
                // closed and opened.
                MessageBox.Show("Unknown binning method???");
                util.log_error("unknown binning method");
            }
            // Closed before the file is opened so the viewer sees all rows.
            SW.Close();

            try
            {
                System.Diagnostics.Process.Start(file_name);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("{0} \n {1}", ex.Message, file_name),
                                    "SpinWorks 4",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
            }
        }


        //-----------------------------------------------------------
		public static void bin_data(double[] array,
                                    double start_ppm,
                                    double end_ppm,
                                    double width_ppm,
                                    int method,
                                    data_par q,
                                    double data_max,
                                    StreamWriter sw)
        {
            // Bins the same way as the overload above, but writes the rows to the caller's writer
            // sw, which is neither closed nor opened here; the caller owns it, so several calls
            // can write into one file.
            int index;
            double start = start_ppm * q.SF;
            double end = end_ppm * q.SF;
            double width = width_ppm * q.SF;

            if (method == 0) //integral chosen
            {
                sw.WriteLine(" start (ppm)      stop  (ppm)        integral");
            }
            else if (method == 1) //max chosen
            {
                sw.WriteLine(" start (ppm)      stop  (ppm)              max (raw)  max(normalized)");
            }
            else if (method == 2) //mean chosen
            {
                sw.WriteLine(" start (ppm)      stop  (ppm)                  mean");
            }

            if (method == 0 || method == 2) //integral or mean chosen
            {
            
                //get total integral (needed for normalization)
                double point = start;
                double total = 0.0;
                do
                {		
                    for(index=util.freq_to_index(point, q); index<util.freq_to_index(point-width, q); index++)
			        {
				        total += array[index];
			        }
			        point -= width;
                } while(point > end + width);

                //now handle each region in the spectrum
                point = start;
                do
                {		
			        double integral = 0.0;
			        double npts = 0.0;
			        for(index=util.freq_to_index(point, q); index<util.freq_to_index(point-width, q); index++)
			        {
				        integral += array[index];
				        npts += 1.0;
			        }
			        if (method == 0) //integral chosen
			        {
				        sw.WriteLine(string.Format(" {0,10:0.000}       {1,10:0.000}       {2,10:0.0000}",
                                                point/q.SF, (point-width)/q.SF, integral/total*100));
			        }
			        else if (method == 2) //mean chosen
			        {
				        sw.WriteLine(string.Format(" {0,10:0.000}       {1,10:0.000}       {2,16:0.0}",
                                                point/q.SF, (point-width)/q.SF, integral/npts));
			        }

			        point -= width;
                } while(point > end + width);
            }
            else if (method == 1) //max chosen
            {
                double max;
            
                double point = start;
                do
                {
                    max = -1e50;
                    for(index=util.freq_to_index(point, q); index<util.freq_to_index(point-width, q); index++)
                    {
				        if (array[index] > max)
				        {
					        max = array[index];
				        }
			        }
			        sw.WriteLine(string.Format(" {0,10:0.000}       {1,10:0.000}       {2,16:0.0}       {3,10:0.0000} ",
                                            point/q.SF, (point-width)/q.SF, max, max/data_max));
                    point -= width;
                } while (point > end + width);
            }
            else
            {
                // Unknown methods are reported through util.show_and_log, and nothing is written
                // to sw.
                util.show_and_log("unknown binning method");
            }
        }
    }
}
