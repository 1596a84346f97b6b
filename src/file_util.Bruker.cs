using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Globalization;

namespace SpinWorks
{
    // routines to read a Bruker format ser file (1D or 2D) and
    // also a par file.
    static partial class file_util
    {
        /// <summary>
        /// Returns false only when the file cannot be opened; a bad value on a recognized line is
        /// reported and skipped, and that field keeps whatever it held before. Processing keys (GB,
        /// LB, WDW, PH_mod, PHC0, PHC1, SSB, MC2) are stored in p with q's copy zeroed. TD, DECIM,
        /// DSPFVS, BYTORDA, AQSEQ, DIGMOD, NS, PULPROG, NUC1, INSTRUM and DTYPA go into q only,
        /// REVERSE goes into p only, and the remaining keys are written to both, so a later single
        /// read can use q alone.
        /// </summary>
        public static bool get_par(string FileName, data_par p, data_par q, global_par gp)
        {
            string line;
            // With empty entries removed, a line such as "##$NS= 16" splits into ["##$NS", "16"],
            // so entries[1] is the first token of the value and anything after a later space is
            // dropped.
            char[] delim = new char[] { ' ', '=' };
            string[] entries;
           
            if (gp.log_on)
            {
                // All logging in this method happens only when gp.log_on is set, so it costs
                // nothing otherwise.
                util.log_error("Opening parameter file:  " + FileName);
            }

            // move values of SFO1 to P, since 1 would have been overwritten by 2
            StreamReader fs;
            try
            {
                // On the normal path the reader is closed after the loop, near the end of the
                // method; the open failure below returns before any parameter is touched.
                fs = new StreamReader(FileName);
            }
            catch (Exception error)
            {
                util.show_and_log("get_par(), cannot open: " + FileName, error.Message);
                return false;
            }

            // The scan ends at end of file or at the first "##END" line, whichever comes first.
            while ((line = fs.ReadLine()) != null)
            {
                // Lines of three characters or fewer are skipped entirely, which keeps empty lines
                // away from the entries[0] tests below.
                if (line.Length > 3)
                {
                    entries = line.Split(delim,StringSplitOptions.RemoveEmptyEntries);
                    // Anything after "##END" is ignored, even if it repeats a key.
                    if (string.Equals(entries[0], "##END"))    // quit if at end
                        break;
                    // Each key has its own try block, so a failed conversion for one key is
                    // reported without stopping the others. entries[1] is only read after the key
                    // matches, so a key line with no value throws inside its own block and is
                    // reported there.
                    try
                    {
                        if (string.Equals(entries[0], "##$SFO1"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " + 
                                    string.Format("SFO1 = {0}", entries[1]));
                            }
                            // Floating-point values are parsed with SW_main.num_format, while the
                            // integer keys below use Convert.ToInt32 with no format provider.
                            q.SFO1 = Convert.ToDouble(entries[1], SW_main.num_format);
                            p.SFO1 = q.SFO1;
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$SFO2"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("SFO2 = {0}", entries[1]));
                            }
                            q.SFO2 = Convert.ToDouble(entries[1], SW_main.num_format);
                            p.SFO2 = q.SFO2;
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$SFO3"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("SFO3 = {0}", entries[1]));
                            }
                            q.SFO3 = Convert.ToDouble(entries[1], SW_main.num_format);
                            p.SFO3 = q.SFO3;
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        // string.Equals compares whole tokens, so "##$SW" does not match longer
                        // keys that start with the same letters, and "##$SF" below does not match
                        // "##$SFO1".
                        if (string.Equals(entries[0], "##$SW"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("SW = {0}", entries[1]));
                            }
                            // SW is later multiplied by SFO1 to get the spectral width in Hz for
                            // the dwell time, so both keys are needed for q.dwell to be
                            // meaningful.
                            q.SW = Convert.ToDouble(entries[1], SW_main.num_format);
                            p.SW = q.SW;
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$SF"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("SF = {0}", entries[1]));
                            }
                            q.SF = Convert.ToDouble(entries[1], SW_main.num_format);
                            p.SF = q.SF;
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$GB"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("GB = {0}", entries[1]));
                            }
                            // Zeroing q.GB keeps the acquisition copy free of processing settings,
                            // so line broadening from the file only takes effect through p.
                            p.GB = Convert.ToDouble(entries[1], SW_main.num_format);
                            q.GB = 0;
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$LB"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("LB = {0}", entries[1]));
                            }
                            p.LB = Convert.ToDouble(entries[1], SW_main.num_format);
                            q.LB = 0;
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$TD"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("TD = {0}", entries[1]));
                            }
                            // q.TD is the point count that get_fid and get_ser use to size gp.fid
                            // and the rows of gp.ser, which is why this file must be read before
                            // the data file.
                            q.TD = Convert.ToInt32(entries[1]);
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$DECIM"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("DECIM = {0}", entries[1]));
                            }
                            // DECIM is used after the loop: any value above 1 forces q.aq_mode to
                            // 2.
                            q.DECIM = Convert.ToInt32(entries[1]);
                        }
                    }
                    catch (Exception error)
                    {
                        // Unlike the other keys, a bad DECIM value is only logged to
                        // gp.scratch_folder, with no message shown, and q.DECIM falls back to 2.
                        // That catch runs only when the "##$DECIM" line itself fails, because
                        // other lines never reach the conversion.
                        util.log_error(error.Message, gp.scratch_folder);
                        q.DECIM = 2;
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$DSPFVS"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("DSPFVS = {0}", entries[1]));
                            }
                            q.DSPFVS = Convert.ToInt32(entries[1]);
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$GRPDLY"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("GRPDLY = {0}", entries[1]));
                            }
                            q.GRPDLY = Convert.ToDouble(entries[1], SW_main.num_format);
                            p.GRPDLY = q.GRPDLY;
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$SI"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("SI = {0}", entries[1]));
                            }
                            // SI is parsed into p first and then copied to q, the reverse of the
                            // other shared keys but with the same result.
                            p.SI = Convert.ToInt32(entries[1]);
                            q.SI = p.SI;
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$BYTORDA"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("BYTORDA = {0}", entries[1]));
                            }
                            // The data readers in this method's file compare BYTORDA only against
                            // 0 and 1, and treat 1 as big-endian file data and 0 as little-endian.
                            q.BYTORDA = Convert.ToInt32(entries[1]);
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$AQ_mod"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("AQ_mod = {0}", entries[1]));
                            }
                            // AQ_mod is turned into q.aq_mode after the loop.
                            q.AQ_mod = Convert.ToInt32(entries[1]);
                            p.AQ_mod = q.AQ_mod;
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$AQSEQ"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("  file = {0}   AQSEQ = {1}",FileName, entries[1]));
                            }
                            // The value of the AQSEQ key is stored in q.AQORDER.
                            q.AQORDER = Convert.ToInt32(entries[1]);
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$DIGMOD"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("DIGMOD = {0}", entries[1]));
                            }
                            q.DIGMOD = Convert.ToInt32(entries[1]);
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$NS"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("NS = {0}", entries[1]));
                            }
                            q.NS = Convert.ToInt32(entries[1]);
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$PULPROG"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("PULPROG = {0}", entries[1]));
                            }
                            // Only the first space-separated token of the pulse program entry is
                            // kept.
                            q.pulse_sequence = entries[1];
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$NUC1"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("NUC1 = {0}", entries[1]));
                            }
                            q.NUC1 = entries[1];
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$INSTRUM"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("INSTRUM = {0}", entries[1]));
                            }
                            q.INSTRUM = entries[1];
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$WDW"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("WDW = {0}", entries[1]));
                            }
                            // WDW is a processing setting, so it goes to p, and q.WDW is cleared.
                            p.WDW = Convert.ToInt32(entries[1]);
                            q.WDW = 0;
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$PH_mod"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("PH_mod = {0}", entries[1]));
                            }
                            p.PH_mod = Convert.ToInt32(entries[1]);
                            q.PH_mod = 0;
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }
                     
                    try
                    {
                        if (string.Equals(entries[0], "##$PHC0"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("PHC0 = {0}", entries[1]));
                            }
                            p.PHC0 = Convert.ToDouble(entries[1], SW_main.num_format);
                            q.PHC0 = 0;
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$PHC1"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("PHC1 = {0}", entries[1]));
                            }
                            p.PHC1 = Convert.ToDouble(entries[1], SW_main.num_format);
                            q.PHC1 = 0;
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$SSB"))
                        {
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("SSB = {0}", entries[1]));
                            }
                            // SSB is converted to degrees for p.ssb as 180 / SSB, so SSB = 2 gives
                            // 90 and SSB = 3 gives 60. Because 1.0 is a double, no integer
                            // division truncates the result.
                            p.SSB = Convert.ToInt32(entries[1]);
                            q.SSB = 0;
                            if (p.SSB >= 1)
                            {  // fraction of PI, assume sine window
                                p.ssb = 1.0 / p.SSB * 180.0;
                            }
                            else
                            {
                                // An SSB of 0 or any negative value gives a shift of 0.
                                p.ssb = 0;  // efective zero
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$MC2"))
                        {
                            // MC2 is logged after conversion, so the log shows the parsed integer,
                            // and a value that fails to convert logs nothing.
                            p.MC2 = Convert.ToInt32(entries[1]);
                            q.MC2 = 0;
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("MC2 = {0} ", p.MC2));
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$FnMODE"))
                        {
                            // FnMODE is stored in q first and then mirrored into p.
                            q.FnMODE = Convert.ToInt32(entries[1]);
                            p.FnMODE = q.FnMODE;
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("{0} \nFnMODE = {1} ", FileName, p.FnMODE));
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        if (string.Equals(entries[0], "##$DTYPA"))
                        {
                            q.DTYPA = Convert.ToInt32(entries[1]);
                            if (gp.log_on)
                            {
                                util.log_error("getpar()  " +
                                    string.Format("{0} \nDTYPA = {1} ", FileName, q.DTYPA));
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }

                    try
                    {
                        // The test is exact and case-sensitive, so only the value "yes" matches.
                        // p.REVERSE is never set to false here, so any earlier true value survives
                        // when the key is absent or holds another value.
                        if ((string.Equals(entries[0], "##$REVERSE")) && 
                            (string.Equals(entries[1], "yes")))
                        {
                            p.REVERSE = true;                          
                        }                      
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_par(): " + line, error.Message);
                    }
                }
            }

            // write into q values in case a single read is desired

            if (q.AQ_mod == 2)
            {
                // The AQ_mod mapping is 2 to aq_mode 1, and 1 or 3 to aq_mode 0. Any other AQ_mod
                // leaves q.aq_mode as it was before the call.
                q.aq_mode = 1;
            }
            else if ((q.AQ_mod == 1) || (q.AQ_mod == 3))
            {
                q.aq_mode = 0;
            }
            // The DECIM test comes after the AQ_mod mapping, so it overrides it: AQ_mod = 3 with
            // DECIM = 16 ends with aq_mode 2, not 0.
            if (q.DECIM > 1)
            {
                q.aq_mode = 2;
            }
            if (gp.log_on)
            {
                util.log_error(string.Format(
                     "get_par({0}): aq_mode = {1}", FileName, q.aq_mode));
            }

            // The spectral width in Hz is SW × SFO1, so SW = 20 and SFO1 = 400 give 8000 Hz and a
            // dwell of 1/8000 = 0.000125 s. If neither key was read, the double division yields
            // infinity rather than throwing.
            q.dwell = 1.0 / (q.SW * q.SFO1);
            // gp.expt_read is set only after the file opened and the scan finished.
            gp.expt_read = true;
            fs.Close();

            if (gp.log_on)
            {
                util.log_error(string.Format(
                    "get_par({0}): SW in Hz = {1:F4}", FileName, q.SW * q.SFO1));
            }

            return true;
        }

        /// <summary>
        /// Makes the same line scan as get_par but stores only SF, copied into both q and p, with
        /// no logging of matches. Returns false only when the file cannot be opened; a bad SF value
        /// is reported and the scan continues.
        /// </summary>
        public static bool get_SF(string FileName, data_par p, data_par q, global_par gp)
        {
            string line;
            char[] delim = new char[] { ' ', '=' };
            string[] entries;
            // A fresh NumberFormatInfo with "." as the separator makes a value like "400.13" parse
            // the same whatever the system locale. This differs from get_par, which uses
            // SW_main.num_format.
            NumberFormatInfo my_culture = new NumberFormatInfo();
            my_culture.NumberDecimalSeparator = ".";

            StreamReader fs;
            try
            {
                fs = new StreamReader(FileName);
            }
            catch (Exception error)
            {              
                util.show_and_log("get_SF: cannot open: " + FileName, error.Message);
                return false;
            }

            while ((line = fs.ReadLine()) != null)
            {
                if (line.Length > 3)
                {
                    entries = line.Split(delim, StringSplitOptions.RemoveEmptyEntries);
                    // As in get_par, "##END" stops the scan and short lines are skipped.
                    if (string.Equals(entries[0], "##END"))    // quit if at end
                        break;
                    try
                    {
                        if (string.Equals(entries[0], "##$SF"))
                        {
                            q.SF = Convert.ToDouble(entries[1], my_culture);
                            p.SF = q.SF;
                        }
                    }
                    catch (Exception error)
                    {
                        util.show_and_log("get_SF(): " + line, error.Message);
                    }
                }
            }
            fs.Close();
            return true;
        }
        
        // format_screw has TD, ok to read from scratch par
        //  MUST READ FID FILE BEFORE THE SER FILE SO TD TUNED

        public static int get_fid(string file_name, data_par q, global_par gp)
        {
            // Reads q.TD 32-bit integers from the fid file into a new gp.fid of doubles and
            // returns the number of bytes counted. It returns -1 if the file cannot be opened and
            // -2 if the array cannot be allocated. util.free_fid runs before the new array is
            // created.
            FileStream fs;
            int length = 0;

            // read the fid file
            try
            {
                fs = new FileStream(file_name, FileMode.Open, FileAccess.Read);
            }
            catch (Exception error)
            {               
                util.show_and_log("get_fid(): cannot open: " + file_name, error.Message);
                return -1;
            }

            // The BinaryReader wraps fs, and both are closed on every return after this point.
            BinaryReader fstream = new BinaryReader(fs);

            // allocate data arrays

            util.free_fid(gp);
            try
            {
                // A q.TD too large for memory, or a negative one, makes the allocation throw, and
                // the method returns -2 with no data read.
                gp.fid = new double[q.TD];
            }
            catch (Exception error)
            {               
                fs.Close();
                fstream.Close();
                util.show_and_log("get_fid(): cannot allocate space for fid " + file_name, error.Message);
                return -2;
            }

            // This buffer is replaced on each pass by the array that ReadBytes returns.
            byte[] data = new byte[4];

            for (int i = 0; i < q.TD; i++)
            {
                // read time domian data and transfer to gp.fid

                try
                {
                    // At end of file ReadBytes returns fewer than four bytes instead of throwing,
                    // and BitConverter.ToInt32 then throws on the short array, which sends control
                    // to the catch. length is incremented before that conversion.
                    data = fstream.ReadBytes(4);
                    length = length + 4;
                    // fix byte order if not PC
                    if (q.BYTORDA == 1 && !SW_main.BIG_ENDIAN)
                    {
                        // The swap rule: file big-endian (BYTORDA 1) on a little-endian host, or
                        // file little-endian (BYTORDA 0) on a big-endian host, needs reversal.
                        // Matching orders are read as they are.
                        rev_bytes(data, 0);
                    }
                    else if (q.BYTORDA == 0 && SW_main.BIG_ENDIAN)
                    {
                        rev_bytes(data, 0);
                    }
                                  
                    // Each integer sample is widened to double in gp.fid.
                    gp.fid[i] = BitConverter.ToInt32(data, 0);
                }
                catch (Exception error)
                {                 
                    // On a short file, q.TD is reduced to the count of points actually converted.
                    // For example, a 400-byte file read with TD = 128 fails at i = 100 with length
                    // = 404, so q.TD becomes (404 - 4) / 4 = 100.
                    util.show_and_log("get_fid(): FID size less than TD???" + file_name, error.Message);
                    // set remaining data points to zero
                    q.TD = (length - 4) / 4;
                    for (int j = length - 4; j < q.TD; j++)
                    {
                        gp.fid[j] = 0;
                    }
                    break;
                }
            }
            fs.Close();
            fstream.Close();
            // length counts bytes consumed by successful reads, plus the 4 counted for a failed
            // read.
            return length;
        }

        public static int get_double_fid(string file_name, data_par q, global_par gp)
        {
            FileStream fs;
            int length = 0;

            // read the fid file
            try
            {
                fs = new FileStream(file_name, FileMode.Open, FileAccess.Read);
            }
            catch (Exception error)
            {            
                MessageBox.Show(string.Format(
                    "{0}  {1}", error.Message, file_name),
                    "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                util.log_error("get_double_fid(): " + file_name + error.Message);
                return -1;
            }

            BinaryReader fstream = new BinaryReader(fs);

            // allocate data arrays

            util.free_fid(gp);
            try
            {
                // A new double array starts at zero, so points after a short read stay 0.
                gp.fid = new double[q.TD];
            }
            catch (Exception error)
            {
                MessageBox.Show(string.Format(
                    "get_fid(): cannot allocate space for fid\n{0}",error.Message),
                    "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                fs.Close();
                fstream.Close();
                util.log_error("get_double_fid(): cannot allocate space " + error.Message);
                return -2;
            }

            byte[] data = new byte[8];

            for (int i = 0; i < q.TD; i++)
            {
                // read time domian data and transfer to gp.fid

                try
                {
                    data = fstream.ReadBytes(8);
                    length = length + 8;
                    gp.fid[i] = BitConverter.ToDouble(data, 0);   
                }
                catch (Exception error)
                {
                    MessageBox.Show(string.Format(
                        "{0}\n FID size less than TD???",error.Message),
                        "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    util.log_error("get_double_fid(): FID size less than TD??? " + error.Message);
                    // On a short file the loop stops, but q.TD is left unchanged, unlike get_fid.
                    break;
                }
            }
            fs.Close();
            fstream.Close();
            return length;
        }


        // read ser file into an array
        public static int get_ser(string file_name, global_par gp, data_par p, 
            data_par q, data_par p_f1, data_par q_f1)
        {
            // Reads a 2D ser file into gp.ser as q_f1.TD rows of q.TD points, where each row is
            // stored in the file as a block padded to a multiple of 1024 bytes. It returns the
            // number of bytes counted, or -1 if the file info, opening or allocation fails.
            FileStream fs;
            FileInfo fi;

            int max;
            int length = 0;
            int size = 0;
            int block_size = 0;

            int i, j;

            byte[] data = new byte[4];
            bool error = false;

            try
            {
                fi = new FileInfo(file_name);
            }
            catch (Exception error_msg)
            {
                MessageBox.Show(string.Format(
                     "can't get ser file info \n{0}  \n{1}", error_msg.Message, file_name),
                    "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                util.log_error("get_ser: can't get info: " + file_name + error_msg.Message);
                return -1;
            }
            try
            {
                max = (int)fi.Length; // comp to data array size     
            }
            catch (Exception error_msg)
            {
                util.log_error("get_ser: can't get info: " + file_name + error_msg.Message);
                return -1;
            }

            // This rounds each row up to the next multiple of 1024 bytes. For example, TD = 1000
            // gives 4000 bytes and ss = 3.906, so ss + 0.49999 rounds to 4 and size is 4096. TD =
            // 256 gives exactly 1024, and TD = 100 gives 400 bytes, which pads to 1024.
            block_size = q.TD * 4;  // size of each row
            double ss = (double)block_size / 1024.0;
            size = Convert.ToInt32(ss + 0.49999) * 1024;

            // temp holds one padded row as integers, so it has size/4 entries, which is at least
            // q.TD.
            int[] temp = new int[size / 4];
         
            try
            {
                fs = new FileStream(file_name, FileMode.Open, FileAccess.Read);
            }
            catch (Exception error_msg)
            {
                MessageBox.Show(string.Format(
                     "can't open ser file \n{0}  \n{1}", error_msg.Message, file_name),
                    "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                util.log_error("get_ser: can't open: " + file_name + error_msg.Message);
                return -1;
            }
            BinaryReader fstream = new BinaryReader(fs);

            // allocate data arrays
            try
            {
                // The matrix is indexed [row, point], with q_f1.TD rows of q.TD points.
                gp.ser = new double[q_f1.TD,q.TD];
            }
            catch (Exception error_msg)
            {
                MessageBox.Show(string.Format(
                     "get_ser() allocation error\n{0}",error_msg.Message),         
                    "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                fs.Close();
                fstream.Close();
              
                util.log_error("get_ser: allocation error " + file_name + " " + error_msg.Message);
                return -1;
            }

            length = 0;
            // Reading every row's full padded block, padding included, leaves the stream at the
            // start of the next row, so no seek is needed.
            for (i = 0; i < q_f1.TD; i++)
            {
                // read in a series of rows values
                for (j = 0; j < size / 4; j++)
                {
                    // form column collection of rows
                    try
                    {
                        data = fstream.ReadBytes(4);

                        // As in get_fid, a read past the end returns a short array and
                        // BitConverter throws, which ends that row.
                        length = length + 4;
                        // fix byte order if not PC
                        if (q.BYTORDA == 1 && !SW_main.BIG_ENDIAN)
                        {
                            rev_bytes(data, 0);
                        }
                        else if (q.BYTORDA == 0 && SW_main.BIG_ENDIAN)
                        {
                            rev_bytes(data, 0);
                        }
                        // The byte-order rule is the same as in get_fid.
                        temp[j] = BitConverter.ToInt32(data, 0);
                    }
                    catch (Exception error_msg)
                    {
                        MessageBox.Show(string.Format(
                            "{0}\n SER size less than TD * TD1 ???",error_msg.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                      
                        // The error flag lets the partly read row be copied below, then stops the
                        // outer loop, so rows not yet read stay zero in gp.ser.
                        error = true;
                        util.log_error("get_ser: size error " + file_name + " " + error_msg.Message);
                        break;
                    }
                }
                // compact row to the length of the time domain 
                try
                {
                    // Only the first q.TD values of each row are kept; the padding read into temp
                    // is dropped.
                    for (j = 0; j < q.TD; j++)
                    {
                        gp.ser[i, j] = temp[j];
                    }
                }
                catch (Exception error_msg)
                {
                    MessageBox.Show(string.Format(
                        "ser file corrupt??? {0}", error_msg.Message),
                        "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                   
                    error = true;
                    util.log_error("get_ser: file corrupt?? " + file_name + error_msg.Message);
                    break;
                }
                if (error)
                    break;

            }
            fs.Close();
            fstream.Close();
            // The count includes the padding bytes of every row read.
            return length;
        }
        
        // this function gets the experiment number from the proc_path 
        public static int get_ex_no(string Path)
        {
            // Builds the number from the digits between the last separator and the final character
            // of Path, which is dropped first. With sep '/', ".../data/12/" becomes ".../data/12",
            // and the scan from the right gives 2×1 + 1×10 = 12, stopping at '/'.
            int mul = 1;
            int index;
            int ex_no = 0;

            try
            {
                // An empty Path makes Remove throw, which is caught here, and the method returns
                // -1.
                string temp = Path.Remove(Path.Length - 1, 1);
                for (index = temp.Length - 1; index > 0; index--)
                {
                    if (temp[index] == SW_main.sep)
                        break;
                    // A non-digit character before the separator makes Convert.ToInt32 throw a
                    // FormatException, so the method returns -1 after showing the message.
                    ex_no = ex_no + Convert.ToInt32(string.Format("{0}", temp[index])) * mul;
                    mul = mul * 10;
                }
            }
            catch (Exception error)
            {              
                MessageBox.Show(string.Format(
                     "get_ex_no(): \n{0}", error.Message),
                    "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                util.log_error("get_ex_no:  " + Path + error.Message);
                return -1;
            }

            return ex_no;
        }

        // set experiment number - ensures the parent folder doesn't change, data_folder
        // MUST be initialized first
        public static bool set_exno(int exno, data_par q, global_par gp)
        {
            
            // search for delimiter goes right to left through the path 

            int i = 0;
            int j = 0;
            // Drops the trailing separator, finds the last separator and strips the experiment
            // folder name, leaving the parent path with its separator. For example, "/d/exp/5/"
            // with exno 7 becomes "/d/exp/", so folder is "/d/exp/7/" and fid is "/d/exp/7/fid".
            string path = q.data_folder.Remove(q.data_folder.Length - 1, 1);
            for (i = path.Length - 1; i > 0; i--)
            {
                if (path[i] == SW_main.sep)
                    break;
            }
            // j is the length of the old experiment folder name, measured from the separator at
            // index i to the end.
            j = path.Length - i - 1;
            path = path.Remove(path.Length - j, j);
            string folder = string.Format("{0}{1}{2}", path, exno, SW_main.sep);
            string fid = string.Format("{0}{1}{2}fid", path, exno, SW_main.sep);
            FileInfo fi = new FileInfo(fid);

            // When the new fid file does not exist, q is left untouched and the method returns
            // false.
            if (!fi.Exists)
                return false;

            q.data_path = fid;
            q.data_folder = folder;

            return true;
        }

        // read XZ column from 4D data in stacked SER format
        public static int get_ser_XZ(int plane, global_par gp, data_par q, data_par q_f1, data_par q_f2)
        {
            // Extracts one plane from gp.ser_buffer when its q_f1.TD rows are stored contiguously.
            // The bytes per row come from dividing the buffer length by q_f1.TD × q_f2.TD.
            int max;
            int block_size;
            int length = 0;
            int buffer_idx = 0;
            int i,j;
            byte[] data = new byte[4];

            bool error = false;

            max = gp.ser_buffer.Length;
            // Integer division drops any remainder. For example, a 131072-byte buffer with q_f1.TD
            // = 8 and q_f2.TD = 4 gives 131072 / 32 = 4096 bytes, which is 1024 integers per row.
            block_size = max / (q_f1.TD * q_f2.TD);

            if (gp.log_on)
            {
                util.log_error(string.Format(
                    "get_ser_XZ(): ser_buffer length = {0}   block_size = {1}",max, block_size));
            }

            // temp must hold at least q.TD values, or the copy loop below throws and reports a
            // corrupt file.
            int[] temp = new int[block_size / 4];

            // pointer to the block within the file
            buffer_idx = block_size * q_f1.TD * plane;
                      
            // The plane's first row starts at block_size × q_f1.TD × plane. In the example above,
            // plane 2 starts at 4096 × 8 × 2 = 65536.
            for (i = 0; i < q_f1.TD; i++)
            {
                // read in a series of rows values
                for (j = 0; j < block_size / 4; j++)
                {
                    // form column collection of rows
                    try
                    {                    
                        // A plane number past the buffer makes these indexes throw, which shows
                        // the size message and stops the loop.
                        data[0] = gp.ser_buffer[buffer_idx];
                        data[1] = gp.ser_buffer[buffer_idx + 1];
                        data[2] = gp.ser_buffer[buffer_idx + 2];
                        data[3] = gp.ser_buffer[buffer_idx + 3];
                        
                        length = length + 4;
                        buffer_idx += 4;

                        // fix byte order if not PC
                        if (q.BYTORDA == 1 && !SW_main.BIG_ENDIAN)
                        {
                            rev_bytes(data, 0);
                        }
                        else if (q.BYTORDA == 0 && SW_main.BIG_ENDIAN)
                        {
                            rev_bytes(data, 0);
                        }
                        
                        temp[j] = BitConverter.ToInt32(data, 0);
                    }
                    catch (Exception error_msg)
                    {
                        MessageBox.Show(string.Format(
                            "{0}\n SER size less than TD * TD1 *TD2 ???",error_msg.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                      
                        error = true;
                        util.log_error("get_ser_XZ: size error " + error_msg.Message);
                        break;
                    }
                }
                // compact row to the length of the time domain 
                try
                {
                    for (j = 0; j < q.TD; j++)
                    {
                        // gp.ser must already have at least q_f1.TD rows and q.TD points per row.
                        // Otherwise this copy throws and is reported as a corrupt file.
                        gp.ser[i, j] = temp[j];
                    }
                }
                catch (Exception error_msg)
                {
                    MessageBox.Show(string.Format(
                        "ser file corrupt??? {0}", error_msg.Message),
                        "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                 
                    error = true;
                    util.log_error("get_ser_XZ: file corrupt?? " + error_msg.Message);
                    break;
                }
                if (error)
                    break;

            }
            if (gp.log_on)
            {
                util.log_error(string.Format("bytes read = {0}", length));
            }
            // length counts every byte taken from the buffer, padding included.
            return length;
        }

        // read XZ column from 4D data in offset stacked SER format
        public static int get_ser_XZ_321(int plane, global_par gp, data_par q, data_par q_f1, data_par q_f2)
        {
            // Extracts one plane from gp.ser_buffer when planes are interleaved, so row i of the
            // plane is block i × q_f2.TD + plane. It uses the same block size rule as get_ser_XZ.
            int max;
            int block_size;
            int length = 0;
            int buffer_idx = 0;
            int i, j;
            byte[] data = new byte[4];

            bool error = false;

            max = gp.ser_buffer.Length;
            // block_size is the size of each block - TD for this case
            block_size = max / (q_f1.TD * q_f2.TD);

            if (gp.log_on)
            {
                util.log_error(string.Format(
                    "get_ser_XZ_321(): ser_buffer length = {0}   block_size = {1}", max, block_size));
            }

            int[] temp = new int[block_size / 4];

            // loop over the row subblock of each f2 plane
        
            for (i = 0; i < q_f1.TD; i++)
            {
                // pointer to the subblock within each f2 block, 
                // each subblock is increased in address by f1_TD
                buffer_idx = plane * block_size + i * (q_f2.TD * block_size);

                // read in a series of rows values
                for (j = 0; j < block_size / 4; j++)
                {
                    // form column collection of rows
                    try
                    {
                        // Reads past the end of the buffer throw here and end the loop with a
                        // message.
                        data[0] = gp.ser_buffer[buffer_idx];
                        data[1] = gp.ser_buffer[buffer_idx + 1];
                        data[2] = gp.ser_buffer[buffer_idx + 2];
                        data[3] = gp.ser_buffer[buffer_idx + 3];

                        length = length + 4;
                        buffer_idx += 4;

                        // fix byte order if not PC
                        if (q.BYTORDA == 1 && !SW_main.BIG_ENDIAN)
                        {
                            rev_bytes(data, 0);
                        }
                        else if (q.BYTORDA == 0 && SW_main.BIG_ENDIAN)
                        {
                            rev_bytes(data, 0);
                        }

                        temp[j] = BitConverter.ToInt32(data, 0);
                    }
                    catch (Exception error_msg)
                    {
                        MessageBox.Show(string.Format(
                            "{0}\n SER size less than TD * TD1 *TD2 ???", error_msg.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);

                        error = true;
                        util.log_error("get_ser_XY: size error " + error_msg.Message);
                        break;
                    }
                }
                // compact row to the length of the time domain 
                try
                {
                    for (j = 0; j < q.TD; j++)
                    {
                        // This writes rows 0 to q_f1.TD - 1 of gp.ser, which must be allocated to
                        // that size and to at least q.TD points per row.
                        gp.ser[i, j] = temp[j];
                    }
                }
                catch (Exception error_msg)
                {
                    MessageBox.Show(string.Format(
                        "ser file corrupt??? {0}", error_msg.Message),
                        "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    error = true;
                    util.log_error("get_ser: file corrupt?? " + error_msg.Message);
                    break;
                }
                if (error)
                    break;

            }
            if (gp.log_on)
            {              
                // This loop indexes gp.ser[0..3, 0..1] outside any try block, so with logging on
                // gp.ser needs at least four rows and two points per row.
                for (i = 0; i < 4; i++)
                {
                    util.log_error(string.Format("  plane = {0}   i (row) = {1}     data = {2}   ,   {3}",
                        plane, i, gp.ser[i, 0], gp.ser[i, 1]));
                }
               
            }

            return length;
        }

        // read XZ (XY) column from 4D data in offset stacked SER format
        public static int get_ser_XY(int plane, global_par gp, data_par q, data_par q_f1, data_par q_f2)
        {
            // Like get_ser_XZ_321, but the stride between rows is q_f1.TD blocks and the loop runs
            // over q_f2.TD rows, so row i of the result is block i × q_f1.TD + plane.
            int max;
            int block_size;
            int length = 0;
            int buffer_idx = 0;
            int i, j;
            byte[] data = new byte[4];

            bool error = false;

            max = gp.ser_buffer.Length;
            // block_size is the size of each block - TD for this case
            block_size = max / (q_f1.TD * q_f2.TD);

            if (gp.log_on)
            {
                util.log_error(string.Format(
                    "get_ser_XY(): ser_buffer length = {0}   block_size = {1}", max, block_size));
            }

            int[] temp = new int[block_size / 4];

            // loop over the row subblock of each f2 plane

            for (i = 0; i < q_f2.TD; i++)
            {
                // pointer to the subblock within each f2 block, 
                // each row (f1) is increased by the block size of the f1 plane
                // each plane (f2) increases by the block size of the f2 plane
                buffer_idx = plane * block_size + i * (q_f1.TD * block_size);

                // read in a series of rows values
                for (j = 0; j < block_size / 4; j++)
                {
                    // form column collection of rows
                    try
                    {
                        // A plane or row past the buffer end makes these indexes throw, which
                        // shows the size message and stops the loop.
                        data[0] = gp.ser_buffer[buffer_idx];
                        data[1] = gp.ser_buffer[buffer_idx + 1];
                        data[2] = gp.ser_buffer[buffer_idx + 2];
                        data[3] = gp.ser_buffer[buffer_idx + 3];

                        length = length + 4;
                        buffer_idx += 4;

                        // fix byte order if not PC
                        if (q.BYTORDA == 1 && !SW_main.BIG_ENDIAN)
                        {
                            rev_bytes(data, 0);
                        }
                        else if (q.BYTORDA == 0 && SW_main.BIG_ENDIAN)
                        {
                            rev_bytes(data, 0);
                        }

                        temp[j] = BitConverter.ToInt32(data, 0);
                    }
                    catch (Exception error_msg)
                    {
                        MessageBox.Show(string.Format(
                            "{0}\n SER size less than TD * TD1 *TD2 ???", error_msg.Message),
                            "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);

                        error = true;
                        util.log_error("get_ser_XY: size error " + error_msg.Message);
                        break;
                    }
                }
                // compact row to the length of the time domain 
                try
                {
                    for (j = 0; j < q.TD; j++)
                    {
                        // This fills rows 0 to q_f2.TD - 1 of gp.ser, so the matrix needs that
                        // many rows here rather than q_f1.TD.
                        gp.ser[i, j] = temp[j];
                    }
                }
                catch (Exception error_msg)
                {
                    MessageBox.Show(string.Format(
                        "ser file corrupt??? {0}", error_msg.Message),
                        "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    error = true;
                    util.log_error("get_ser: file corrupt?? " + error_msg.Message);
                    break;
                }
                if (error)
                    break;

            }
            if (gp.log_on)
            {
                util.log_error(string.Format("get_ser_XY (312) bytes read = {0}", length));
            }
            // The count includes padding bytes, as in the other plane readers.
            return length;
        }

    }
}
