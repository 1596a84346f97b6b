/*
 * Reads a text file of points into the program's shared state, as either a computed spectrum or an
 * FID. Both readers scan the file line by line. Header lines before a DATA line give NP (the point
 * count) and SW (the width in Hz), each line after it holds two numbers per point, and an END line
 * stops reading. read_simp_spect scales the points into the calc arrays, while read_simp_fid
 * builds gp.fid and the data arrays and sets acquisition values in p and q. Each returns the
 * number of points read, or -1 after showing an error message.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
    class Simpson
    {
        /// <summary>
        /// These are parser states: PARAM while header keywords are read, DATA once a line starting
        /// with DATA is seen. The mode changes only after a line is handled, so the DATA line
        /// itself is never parsed as a point.
        /// </summary>
        const int PARAM = 0;
        const int DATA = 1;
        const int SPECT = 2;
        const int FID = 3;

        /// <summary>
        /// The first column of each point goes to gp.calc_array and the second to gp.i_calc_array.
        /// When a data set is open, NP must match q.SI; when none is open, the file sets SI, SF and
        /// SW in p and q instead.
        /// </summary>
        public static int read_simp_spect(string FileName, global_par gp, data_par p, data_par q)
        {
            int mode = PARAM;
            string lin;
            char[] delim = { ' ', '=', ',' };
            string[] words;
            // max starts far below any real value, so the first point's first column always
            // replaces it.
            double sw = 0.0, max = -1.0E10;
            // np keeps 16384 if the header has no NP line, but the arrays then stay at length 1,
            // so the point-count check after the loop fails.
            int i=0, np = 16384;
            double[] ppm = new double[1];
            double[] data = new double[1];
            int j=0;


            StreamReader file;
            try
            {
                file = new StreamReader(FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("cannot open: {0}\n{1}", FileName, ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                util.log_error(string.Format("cannot open: {0}\n{1}", FileName, ex.Message));
                return (-1);
            }
            while ((lin = file.ReadLine()) != null)
            {
                // Lines of two characters or fewer are skipped without a message.
                if (lin.Length > 2)
                {
                    // Spaces, equals signs and commas all separate words, so "NP=8192" and "NP =
                    // 8192" both give the same two words. A line made only of delimiters gives no
                    // words; words[0] then throws, and the catch shows the line and reading goes
                    // on.
                    words = lin.Split(delim, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length>0 && Equals(words[0], "END")) break;
                    if (mode == PARAM)
                    {
                        try
                        {
                            if (Equals(words[0], "NP"))
                            {
                                try 
                                {
                                    np = Convert.ToInt32(words[1], SW_main.num_format); 
                                }
                                catch (Exception EX) 
                                { 
                                    MessageBox.Show(string.Format("error converting size value \n{0}", EX.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    file.Close();
                                    return (-1);
                                }
                                // An open data set fixes the size, because the points are later
                                // copied index by index up to q.SI.
                                if (gp.data_array != null && np != q.SI)
                                {
                                    MessageBox.Show(String.Format("Simpson spectrum size: {0} != experimental size: {1}\nThese must be equal!", np,q.SI), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    file.Close();
                                    return (-1);
                                }
                                // The arrays are sized only after NP passes these checks; nine is
                                // the smallest size accepted.
                                if (np > 8)
                                {
                                    ppm = new double[np];
                                    data = new double[np];
                                }
                                else
                                {
                                    MessageBox.Show(String.Format("Simpson spectrum size: {0} too small!", np), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    file.Close();
                                    return (-1);
                                }
                            }
                        }
                        catch (Exception EX)
                        {
                            MessageBox.Show(string.Format("1 {0}\n{1}", lin, EX.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        try
                        {
                            if (Equals(words[0], "SW"))
                            {
                                sw = Convert.ToDouble(words[1],SW_main.num_format);
                            }
                        }
                        catch (Exception EX)
                        {
                            MessageBox.Show(string.Format("1 {0}\n{1}", lin, EX.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else if (mode == DATA)
                    {
                        try
                        {
                            // Once j reaches np, the store throws before j++, so each extra data
                            // line raises a message but j stays at np.
                            ppm[j] = Convert.ToDouble(words[0], SW_main.num_format);
                            data[j] = Convert.ToDouble(words[1], SW_main.num_format);
                            if (ppm[j] > max) max = ppm[j];
                            j++;
                        }
                        catch (Exception EX)
                        {
                            MessageBox.Show(string.Format("1 {0}\n{1}", lin, EX.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    if (words.Length>0 && Equals(words[0], "DATA")) mode = DATA;
                }
            }
            // Too few points, or no NP line at all, ends the read here with nothing written to gp.
            if (j != np)
            {
                MessageBox.Show(string.Format(" points read {0} != NP {1}", j, np), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                file.Close();
                return (-1);
            }
            // With no data set open, the file defines the axis. Example: sw = 10000 Hz, SFO1 = 400
            // and np = 8192 give hzperpt of about 1.22 Hz, SF = 400 - 0.005 = 399.995 and SW = 25.
            if (gp.data_array == null)
            {
                p.SI = np;
                q.offset = sw;
                q.hzperpt = sw / p.SI;

                q.SF = q.SFO1 - sw / 2.0 / 1.0E6;
                p.SF = q.SF;
                q.SW = sw / q.SFO1;
                p.SW = q.SW;
            }
            util.alloc_calc(gp, p, q);
            // The largest first-column value maps to 500000; for example, max 2.0 gives a scale of
            // 250000. Both columns use the same factor, so their ratio is kept.
            double scale = 500000.0 / max;
            i = 0;
            while (i<q.SI)
            {
                gp.calc_array[i] = ppm[i] * scale;
                gp.i_calc_array[i] = data[i] * scale;
                i++;
            }
            gp.calc_max = Math.Abs(util.dscan(gp.calc_array, q.SI, 0, q.SI));
            file.Close();
            return (j);
        }

        /// <summary>
        /// Makes the file the current data. The second column becomes gp.data_array, the first
        /// becomes gp.i_data_array, and both are interleaved in gp.fid. Unlike read_simp_spect, it
        /// does not compare NP with an open data set.
        /// </summary>
        public static int read_simp_fid(string FileName, global_par gp, data_par p, data_par q)
        {
            int mode = PARAM;
            string lin;
            char[] delim = { ' ', '=', ',' };
            string[] words;
            // Here max is the largest absolute value over both columns, so after scaling every
            // point stays within plus or minus 5000000.
            double sw = 0.0, max = 0.0;
            int i=0, np = 16384;
            double[] ppm = new double[1];
            double[] data = new double[1];
            int j=0;

            StreamReader file;
            try
            {
                file = new StreamReader(FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("cannot open: {0}\n{1}", FileName, ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                util.log_error(string.Format("cannot open: {0}\n{1}", FileName, ex.Message));
                return (-1);
            }
            while ((lin = file.ReadLine()) != null)
            {
                if (lin.Length > 2)
                {
                    words = lin.Split(delim, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length>0 && Equals(words[0], "END")) break;
                    if (mode == PARAM)
                    {
                        try
                        {
                            if (Equals(words[0], "NP"))
                            {
                                np = Convert.ToInt32(words[1], SW_main.num_format);
                                // For an NP from 2 to 8, the arrays stay at length 1, so at most
                                // one point is stored and the count check after the loop rejects
                                // the file.
                                if (np > 8)
                                {
                                    ppm = new double[np];
                                    data = new double[np];
                                }
                            }
                        }
                        catch (Exception EX)
                        {
                            MessageBox.Show(string.Format("1 {0}\n{1}", lin, EX.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        try
                        {
                            if (Equals(words[0], "SW"))
                            {
                                sw = Convert.ToDouble(words[1],SW_main.num_format);
                            }
                        }
                        catch (Exception EX)
                        {
                            MessageBox.Show(string.Format("1 {0}\n{1}", lin, EX.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else if (mode == DATA)
                    {
                        try
                        {
                            
                            data[j] = Convert.ToDouble(words[0], SW_main.num_format);
                            ppm[j] = Convert.ToDouble(words[1], SW_main.num_format);
                            if(Math.Abs(ppm[j])>Math.Abs(max)) max = Math.Abs(ppm[j]);
                            if(Math.Abs(data[j])>Math.Abs(max)) max = Math.Abs(data[j]);
                            j++;
                        }
                        catch (Exception EX)
                        {
                            MessageBox.Show(string.Format("1 {0}\n{1}", lin, EX.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    if (words.Length>0 && Equals(words[0], "DATA")) mode = DATA;
                }
            }
            if (j != np)
            {
                MessageBox.Show(string.Format(" points read {0} != NP {1}", j, np), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                file.Close();
                return (-1);
            }
            // TD counts real and imaginary values separately, so np complex points give TD = 2*np.
            q.TD = 2*np;
            q.SW_Hz = sw;
            // When simpson_referenced is set, SF, offset, freq1 and freq2 are kept as they were.
            // Otherwise they centre on SFO1; for example, sw = 20000 gives freq1 = 10000 and freq2
            // = -10000.
            if (!q.simpson_referenced)
            {
                q.SF = q.SFO1;
                p.SF = q.SF;
                q.offset = sw / 2.0;
                gp.freq1 = q.offset;
                gp.freq2 = -q.offset;
            }
            q.SW = sw / q.SFO1;
            p.SW = q.SW;

            gp.fid = new double[q.TD];
            // with no data set open SI is still 0; the spectrum arrays take the grown size
            if (p.SI == 0) p.SI = 1;
            while (p.SI < np) p.SI *= 2;
            // For example, np = 1000 starting from SI = 0 grows 1, 2, 4 and so on up to 1024,
            // while an SI already at or above np is kept.
            q.SI = p.SI;
            // the step size follows the grown size
            q.hzperpt = sw / p.SI;
            util.alloc_proc(gp, p, q);
            // For example, max 0.5 gives a scale of 10000000.
            double scale = 5000000.0 / max;
            i = 0;
            while (i<np)
            {
                // gp.fid stores each pair at 2*i and 2*i+1, so point 3 fills fid[6] and fid[7].
                gp.data_array[i] = ppm[i] * scale;
                gp.i_data_array[i] = data[i] * scale;
                gp.fid[2*i] = gp.data_array[i];
                gp.fid[2*i+1] = gp.i_data_array[i];
                i++;
            }
            // data_max takes the larger of the absolute values util.dscan returns for the two
            // scaled arrays over q.SI points.
            double max1 = Math.Abs(util.dscan(gp.data_array, q.SI, 0, q.SI));
            double max2 = Math.Abs(util.dscan(gp.i_data_array, q.SI, 0, q.SI));
            if (max2 > max1) gp.data_max = max2;
            else gp.data_max = max1;
            gp.raw_max = gp.data_max;
            // fid_scale makes raw_max span 80 percent of gp.dysize; for example, dysize 500 and
            // raw_max 5000000 give 0.00008.
            gp.fid_scale = (double)gp.dysize * 0.8 / gp.raw_max;
            // dwell is the time between points in seconds, and t2 is np times dwell; for example,
            // 1000 points at sw = 10000 Hz give 0.1 s.
            q.dwell = 1.0 / sw;
            gp.t1 = 0.0;
            gp.t2 = (double)(q.TD / 2) * q.dwell;
            q.data_type = 5;
            file.Close();
            return (j);
        }

    }
}
