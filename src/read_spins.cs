/*
 * Loads a spin-system description from a text file into the simulation parameters in up to two
 * passes. The first pass walks the file as a series of sections separated by blank lines: options,
 * title, shifts, couplings, then parameters. Before that pass it clears the shift and J-coupling
 * entries in use, sets the shift count to zero and calls ss_util.init_sim. Labels in j(...),
 * d(...) and v(...) entries are turned into shift indices by label_to_index, so the shifts must
 * come before any line that names them. When calc_mode is 0 or 1, a second pass rereads the whole
 * file for "##$" keyed values.
 */
using System;
using System.Windows.Forms;
using System.Globalization;

namespace SpinWorks
{
    /// <summary>
    /// Holds only constants and static methods, so no state is kept between reads.
    /// </summary>
    class read_spins
    {
        const int FULL =   1;
        /// <summary>
        /// Section numbers for the mode counter. The first pass starts in OPTIONS, and each blank
        /// line outside the shift section moves on by one section.
        /// </summary>
        const int OPTIONS = 0;
        const int TITLE =  1;
        const int SHIFTS = 2;
        const int COUPLINGS = 3;
        const int PARAMETERS = 4;

        /// <summary>
        /// Returns 1 after a complete read. Returns -1 when the file cannot be opened or a
        /// first-pass value fails to convert, and sp may then be partly filled. gp is used only to
        /// set the plot title, and q only supplies SFO1 for shift conversion.
        /// </summary>
        public static int read(string FileName, global_par gp, sim_par sp, data_par q)
        {
            string input_line;
            string prev_input_line = string.Empty;
            // Tokens are split on '=', tab or space with empty entries removed, so "1 = 3.5" and
            // "1=3.5" both give ["1","3.5"].
            char[] delim_rp = { '=', '\t',' ' };
            char[] delim_comma = { ',' };
            string[] split;
            // Doubles are parsed with '.' as the decimal separator whatever the machine culture,
            // so "7.25" reads as 7.25 on every system.
            System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            string spec = string.Empty;
            string slabel;
            string label;
            int n1, n2, i, j;
            // Carried from one shift line to the next and changed only by a species line with a
            // third token, so a later "species" line without one keeps the earlier spin.
            int spin = 1;
            int mode = TITLE;
            int optmethod = 0;
            System.IO.StreamReader sr1;

            try
            {
                sr1 = new System.IO.StreamReader(FileName);
            }
            catch (Exception ex)
            {
                // Nothing in sp has been changed yet when this failure is reported.
                MessageBox.Show(String.Format("cannot open spin system file: \n{0}\n{1}",FileName,ex.Message),
                    "SpinWorks 4",MessageBoxButtons.OK,MessageBoxIcon.Error);
                util.log_error(String.Format("cannot open spin system file: \n{0}\n{1}", FileName, ex.Message));
                return -1;
            }

            // Clears the slots of the previous system, bounded by the old n_shifts, which is set
            // back to zero just below. The inner loop clears the matching n_shifts by n_shifts
            // block of J values and iterate flags.
            for (i = 0; i < sp.n_shifts; i++)
            {
                sp.shifts[i].type = string.Empty;
                sp.shifts[i].freq = 0.0;
                sp.shifts[i].spin = 1;
                sp.shifts[i].species = string.Empty;
                sp.shifts[i].label = string.Empty;
                sp.shifts[i].iterate = false;
                for (j = 0; j < sp.n_shifts; j++)
                {
                    sp.j_coupling.value[i, j] = 0.0;
                    sp.j_coupling.iterate[i, j] = false;
                }
            }

            // i is the slot for the next shift. It starts at zero with n_shifts, and the two are
            // increased together, so within the shift section i equals n_shifts.
            i = 0;
            mode = 0;
            sp.n_shifts = 0;


            ss_util.init_sim(12,sp);

            while ((input_line = sr1.ReadLine()) != null)
            {
                split = input_line.Split(delim_rp, StringSplitOptions.RemoveEmptyEntries);

                // A blank line ends the current section and resets i. Inside the shift section a
                // single blank line is ignored here, so species groups can be separated by one
                // blank line.
                if (input_line.Length == 0 && mode != SHIFTS)
                {
                    mode++;
                    i = 0;
                }
                // Two blank lines in a row end the shift section and jump to COUPLINGS. For
                // example, a shift line, then a blank line (still SHIFTS, prev now blank), then a
                // second blank line gives mode 3.
                if (input_line.Length == 0 && prev_input_line.Length == 0 && mode == SHIFTS)
                {
                    mode = 3;
                    i = 0;
                }

                // Because this is set before the section handlers run, their later tests of
                // prev_input_line.Length check that the current line is not blank.
                prev_input_line = input_line;

                if (mode == OPTIONS)
                {
                    
                    // Leading '#' characters are stripped, so "#optimize=yes" splits to
                    // ["optimize","yes"], while "##$T2=1.0" becomes ["$T2","1.0"] and matches no
                    // key. Only lines with exactly two tokens are looked at, and unknown keys are
                    // passed over.
                    input_line = input_line.TrimStart('#');
                    split = input_line.Split(delim_rp, StringSplitOptions.RemoveEmptyEntries);
                    if (split.Length == 2 && split[0].Length != 0)
                    {
                        try
                        {
                            if (object.Equals(split[0], "optimize"))
                            {
                                // Only the exact, case-sensitive value "yes" gives 1; anything
                                // else gives 0. The autoassign and autoignore keys follow the same
                                // rule.
                                if (object.Equals(split[1], "yes"))
                                {
                                    sp.optmiz = 1;
                                }
                                else
                                {
                                    sp.optmiz = 0;
                                }
                            }
                            else if (object.Equals(split[0], "autoassign"))
                            {
                                if (object.Equals(split[1], "yes"))
                                {
                                    sp.autasn = 1;
                                }
                                else
                                {
                                    sp.autasn = 0;
                                }
                            }
                            else if (object.Equals(split[0], "autoignore"))
                            {
                                if (object.Equals(split[1], "yes"))
                                {
                                    sp.autdel = 1;
                                }
                                else
                                {
                                    sp.autdel = 0;
                                }
                            }
                            else if (object.Equals(split[0], "linewidth"))
                            {
                                sp.group_linewidth = Convert.ToDouble(split[1], nfi);
                            }
                            else if (object.Equals(split[0], "iterations"))
                            {
                                // Integer options are parsed with the current culture; only
                                // doubles go through nfi.
                                sp.itrlim = Convert.ToInt32(split[1]);
                            }
                            else if (object.Equals(split[0], "rmslimit"))
                            {
                                sp.rmslim = Convert.ToDouble(split[1], nfi);
                            }
                            else if (object.Equals(split[0], "assignrms"))
                            {
                                sp.asnrms = Convert.ToDouble(split[1], nfi);
                            }
                            else if (object.Equals(split[0], "assignlimit"))
                            {
                                sp.asnlim = Convert.ToDouble(split[1], nfi);
                            }
                            else if (object.Equals(split[0], "ignorelimit"))
                            {
                                sp.ignlim = Convert.ToDouble(split[1], nfi);
                            }
                            else if (object.Equals(split[0], "rangefraction"))
                            {
                                sp.rngfra = Convert.ToDouble(split[1], nfi);
                            }
                            else if (object.Equals(split[0], "assignmod"))
                            {
                                sp.asnmod = Convert.ToInt32(split[1]);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad number in any option ends the whole read with -1, and options
                            // already set stay set.
                            MessageBox.Show(String.Format("conversion error: spin system file: \n{0} \n{1}",FileName,ex.Message),
                                "SpinWorks 4",MessageBoxButtons.OK,MessageBoxIcon.Error);
                            util.log_error(String.Format("conversion error: spin system file: \n{0} \n{1}", FileName, ex.Message));
                            return -1;
                        }
                    }
                }

                // The title is taken from every line handled in this section, including the blank
                // line that opened it. The last title line therefore wins, and it is applied only
                // while gp.data_array is null.
                if (mode == TITLE)
                {
                    label = input_line;
                    if (gp.data_array == null) gp.plot_title = label;
                }

                // The length test skips lines made only of separators. Only the first character of
                // the first token is taken to decide whether the line holds a shift.
                if (mode == SHIFTS && split.Length > 0)
                {
                    char[] chars_list = split[0].ToCharArray(0, 1);
                    if (object.Equals(split[0], "species"))
                    {
                        // A species line sets the species for the shift lines that follow.
                        // "species H spin 2" sets spec to "H" and spin to 2. "species C x" resets
                        // spin to 1, and "species C" leaves spin as it was.
                        if (split.Length > 1) spec = split[1];
                        if (split.Length > 2)
                        {
                            if (object.Equals(split[2], "spin"))
                            {
                                try
                                {
                                    // "spin" with no value after it makes split[3] throw. That is
                                    // caught here and ends the read like a bad number.
                                    spin = Convert.ToInt32(split[3]);
                                }
                                catch (Exception ex)
                                {

                                    MessageBox.Show(String.Format("conversion error: spin system file: \n{0} \n{1}", FileName, ex.Message),
                                        "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    util.log_error(String.Format("conversion error: spin system file: \n{0} \n{1}", FileName, ex.Message));
                                    return -1;
                                }
                            }
                            else
                            {
                                spin = 1;
                            }
                        }
                    }
                    else if (is_digit(chars_list[0]) && prev_input_line.Length != 0)
                    {
                        sp.shifts[i].type = split[0];
                        try
                        {
                            // When shift_unit is 1, the value read is divided by q.SFO1; otherwise
                            // it is stored as written.
                            if (sp.shift_unit == 1) // ppm
                            {
                                sp.shifts[i].freq = Convert.ToDouble(split[1], nfi) / q.SFO1;
                            }
                            else
                            {
                                sp.shifts[i].freq = Convert.ToDouble(split[1], nfi);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(String.Format("conversion error: spin system file: \n{0} \n{1}",FileName,ex.Message),
                                "SpinWorks 4",MessageBoxButtons.OK,MessageBoxIcon.Error);
                            util.log_error(String.Format("conversion error: spin system file: \n{0} \n{1}", FileName, ex.Message));
                            return -1;
                        }
                        sp.shifts[i].species = spec;
                        sp.shifts[i].spin = spin;
                        // An optional "name <label>" after the frequency gives the label that
                        // j(...), d(...) and v(...) entries look up. For example, "1 3.5 name Ha"
                        // stores the label "Ha".
                        if (split.Length > 3 && object.Equals(split[2], "name"))
                        {
                            sp.shifts[i].label = split[3];
                        }
                        // Both counters move on only after the frequency has been parsed, so a
                        // failed line leaves no counted slot.
                        i++;
                        sp.n_shifts++;
                    }
                }

                if (mode == COUPLINGS && prev_input_line.Length != 0)
                {
                    char[] chars_list = split[0].ToCharArray();
                    // In the numeric form, the first two characters of the token are 1-based shift
                    // numbers, so only shifts 1 to 9 can be named. "12 7.0" sets
                    // j_coupling.value[0,1] to 7.0, and the order is kept as written, so "21"
                    // writes [1,0]. A one-character token or a 0 throws inside the try and ends
                    // the read with -1.
                    if (is_digit(chars_list[0]))
                    {
                        try
                        {
                            n1 = Convert.ToInt32(chars_list[0].ToString());
                            n2 = Convert.ToInt32(chars_list[1].ToString());
                            sp.j_coupling.value[n1 - 1, n2 - 1] = Convert.ToDouble(split[1], nfi);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(String.Format("conversion error: spin system file: \n{0} \n{1}", FileName, ex.Message),
                                "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            util.log_error(String.Format("conversion error: spin system file: \n{0} \n{1}", FileName, ex.Message));
                            return -1;
                        }
                    }
                    else if (chars_list[0] == 'j' && chars_list[1] == '(')
                    {
                        chars_list[0] = ' ';
                        chars_list[1] = ' ';
                        chars_list[split[0].Length - 1] = ' ';
                        char[] widgetsChars = { 'j', '(' };
                        // TrimStart removes any leading run of 'j' and '(' characters, and TrimEnd
                        // removes any trailing ')'.
                        string jcouple = split[0].TrimStart(widgetsChars);
                        widgetsChars = new char[]{ ')' };
                        jcouple = jcouple.TrimEnd(widgetsChars);
                        string[] split_string_1 = jcouple.Split(delim_comma, StringSplitOptions.RemoveEmptyEntries);
                        n1 = label_to_index(split_string_1[0], sp);
                        n2 = label_to_index(split_string_1[1], sp);
                        try
                        {
                            sp.j_coupling.value[n1, n2] = Convert.ToDouble(split[1], nfi);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(String.Format("conversion error: spin system file: \n{0} \n{1}", FileName, ex.Message),
                                "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            util.log_error(String.Format("conversion error: spin system file: \n{0} \n{1}", FileName, ex.Message));
                            return -1;
                        }
                    }
                    else if (chars_list[0] == 'd' && chars_list[1] == '(')
                    {
                        chars_list[0] = ' ';
                        chars_list[1] = ' ';
                        chars_list[split[0].Length - 1] = ' ';
                        int num;
                        char[] widgetsChars = { 'd', '(' };
                        string dcouple = split[0].TrimStart(widgetsChars);
                        widgetsChars = new char[] { ')' };
                        dcouple = dcouple.TrimEnd(widgetsChars);
                        string[] split_string_1 = dcouple.Split(delim_comma, StringSplitOptions.RemoveEmptyEntries);
                        n1 = label_to_index(split_string_1[0], sp);
                        n2 = label_to_index(split_string_1[1], sp);
                        if (n1 > n2)
                        {
                            num = n1;
                            n1 = n2;
                            n2 = num;
                        }
                        try
                        {
                            sp.d_coupling.value[n1, n2] = Convert.ToDouble(split[1], nfi);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(String.Format("conversion error: spin system file: \n{0} \n{1}", FileName, ex.Message),
                                "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            util.log_error(String.Format("conversion error: spin system file: \n{0} \n{1}", FileName, ex.Message));
                            return -1;
                        }
                    }
                }

                // This section only sets iterate flags, marking which shifts and couplings may be
                // varied; it never changes a value.
                if (mode == PARAMETERS && prev_input_line.Length != 0)
                {
                    char[] chars_list = split[0].ToCharArray();
                    // A single digit marks one shift by its 1-based number, so "3" sets
                    // shifts[2].iterate.
                    if (is_digit(chars_list[0]) && split[0].Length == 1)
                    {
                        optmethod++;
                        try
                        {
                            n1 = Convert.ToInt32(split[0]);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(String.Format("conversion error: spin system file: \n{0} \n{1}", FileName, ex.Message),
                                "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            util.log_error(String.Format("conversion error: spin system file: \n{0} \n{1}", FileName, ex.Message));
                            return -1;
                        }
                        sp.shifts[n1-1].iterate = true;
                    }
                    else if (is_digit(chars_list[0]) && split[0].Length == 2) 
                    {
                        optmethod++;
                        try
                        {
                            n1 = Convert.ToInt32(chars_list[0].ToString());
                            n2 = Convert.ToInt32(chars_list[1].ToString());
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(String.Format("conversion error: spin system file: \n{0} \n{1}", FileName, ex.Message),
                                "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            util.log_error(String.Format("conversion error: spin system file: \n{0} \n{1}", FileName, ex.Message));
                            return -1;
                        }
                        sp.j_coupling.iterate[n1 - 1, n2 - 1] = true;
                    }
                    else if (chars_list[0] == 'v' && chars_list[1] == '(')
                    {
                        optmethod++;
                        chars_list[0] = ' ';
                        chars_list[1] = ' ';
                        chars_list[split[0].Length - 1] = ' ';
                        char[] widgetsChars = { 'v', '(' };
                        string vchem = split[0].TrimStart(widgetsChars);
                        widgetsChars = new char[] { ')' };
                        vchem = vchem.TrimEnd(widgetsChars);
                        slabel = vchem;
                        n1 = label_to_index(slabel, sp);
                        sp.shifts[n1].iterate = true;
                    }
                    else if (chars_list[0] == 'j' && chars_list[1] == '(')
                    {
                        optmethod++;
                        chars_list[0] = ' ';
                        chars_list[1] = ' ';
                        chars_list[split[0].Length - 1] = ' ';
                        char[] widgetsChars = { 'j', '(' };
                        string jcouple = split[0].TrimStart(widgetsChars);
                        widgetsChars = new char[] { ')' };
                        jcouple = jcouple.TrimEnd(widgetsChars);
                        string[] split_string_1 = jcouple.Split(delim_comma, StringSplitOptions.RemoveEmptyEntries);
                        n1 = label_to_index(split_string_1[0], sp);
                        n2 = label_to_index(split_string_1[1], sp);
                        sp.j_coupling.iterate[n1, n2] = true;
                    }
                    else if (chars_list[0] == 'd' && chars_list[1] == '(')
                    {
                        optmethod++;
                        chars_list[0] = ' ';
                        chars_list[1] = ' ';
                        chars_list[split[0].Length - 1] = ' ';
                        int num;
                        char[] widgetsChars = { 'd', '(' };
                        string dcouple = split[0].TrimStart(widgetsChars);
                        widgetsChars = new char[] { ')' };
                        dcouple = dcouple.TrimEnd(widgetsChars);
                        string[] split_string_1 = dcouple.Split(delim_comma, StringSplitOptions.RemoveEmptyEntries);
                        n1 = label_to_index(split_string_1[0], sp);
                        n2 = label_to_index(split_string_1[1], sp);
                        if (n1 > n2)
                        {
                            num = n1;
                            n1 = n2;
                            n2 = num;
                        }
                        sp.d_coupling.iterate[n1, n2] = true;
                    }
                }
            }
            sr1.Close();

            // Runs only for calc_mode 0 or 1. It rereads the whole file without regard to
            // sections, and the first token must match a "##$" key exactly. An open failure here
            // is shown but, unlike the first one, not logged.
            if (sp.calc_mode == 1 || sp.calc_mode == 0)
            {
                try
                {
                    sr1 = new System.IO.StreamReader(FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(String.Format("cannot open spin system file: \n{0}\n{1}", FileName, ex.Message),
                        "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return -1;
                }

                while ((input_line = sr1.ReadLine()) != null)
                {
                    // Lines of three characters or fewer are skipped without being split.
                    if (input_line.Length > 3)
                    {
                        try
                        {
                            split = input_line.Split(delim_rp, StringSplitOptions.RemoveEmptyEntries);
                            // The rc, pop and ie entries are indexed from 1, following the numbers
                            // in the keys.
                            if (object.Equals(split[0], "##$RC[1][2]")) sp.rc[1, 2] = Convert.ToDouble(split[1], nfi);
                            if (object.Equals(split[0], "##$RC[1][3]")) sp.rc[1, 3] = Convert.ToDouble(split[1], nfi);
                            if (object.Equals(split[0], "##$RC[2][3]")) sp.rc[2, 3] = Convert.ToDouble(split[1], nfi);
                            if (object.Equals(split[0], "##$T2")) sp.t2 = Convert.ToDouble(split[1], nfi);
                            // mu is true only when the integer given is 1; any other integer gives
                            // false.
                            if (object.Equals(split[0], "##$MU"))
                            {
                                n2 = Convert.ToInt32(split[1]);
                                if (n2 == 1)
                                {
                                    sp.mu = true;
                                }
                                else
                                {
                                    sp.mu = false;
                                }
                            }
                            if (object.Equals(split[0], "##$NCONFIG")) sp.nconfig = Convert.ToInt32(split[1]);
                            // A PVEC line needs five integers. With fewer, the values before the
                            // missing token are already stored when the exception is raised:
                            // "##$PVEC2 1 2 3" sets ie[2,1] to ie[2,3] and then fails on split[4].
                            if (object.Equals(split[0], "##$PVEC2"))
                            {
                                sp.ie[2, 1] = Convert.ToInt32(split[1]);
                                sp.ie[2, 2] = Convert.ToInt32(split[2]);
                                sp.ie[2, 3] = Convert.ToInt32(split[3]);
                                sp.ie[2, 4] = Convert.ToInt32(split[4]);
                                sp.ie[2, 5] = Convert.ToInt32(split[5]);
                            }
                            if (object.Equals(split[0], "##$PVEC3"))
                            {
                                sp.ie[3, 1] = Convert.ToInt32(split[1]);
                                sp.ie[3, 2] = Convert.ToInt32(split[2]);
                                sp.ie[3, 3] = Convert.ToInt32(split[3]);
                                sp.ie[3, 4] = Convert.ToInt32(split[4]);
                                sp.ie[3, 5] = Convert.ToInt32(split[5]);
                            }
                            if (object.Equals(split[0], "##$POP[1]")) sp.pop[1] = Convert.ToDouble(split[1], nfi);
                            if (object.Equals(split[0], "##$POP[2]")) sp.pop[2] = Convert.ToDouble(split[1], nfi);
                            if (object.Equals(split[0], "##$POP[3]")) sp.pop[3] = Convert.ToDouble(split[1], nfi);
                            // LWIDTH sets sp.linewidth, a separate field from the group_linewidth
                            // that the linewidth option sets.
                            if (object.Equals(split[0], "##$LWIDTH")) sp.linewidth = Convert.ToDouble(split[1], nfi);
                        }
                        catch (Exception ex)
                        {
                            // A bad line in this pass is reported and logged, and reading goes on
                            // with the next line. The read still returns 1.
                            MessageBox.Show(String.Format("parsing:\n{0}\n raised the following exception:\n{1}", input_line, ex.Message),
                                "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            util.log_error(String.Format("parsing:\n{0}\n raised the following exception:\n{1}", input_line, ex.Message));
                        }
                    }
                }
                sr1.Close();
            }

            return 1;
        }

        /// <summary>
        /// Searches the shifts read so far, in order, for an exact, case-sensitive label match and
        /// returns the first matching index. A label that matches nothing gives 0, the same index
        /// as the first shift.
        /// </summary>
        static int label_to_index(string label_string, sim_par sp)
        {
            int i;
            int n = 0;
            
            for (i = 0; i < sp.n_shifts; i++)
            {
                if (object.Equals(label_string, sp.shifts[i].label))
                {
                    n = i;
                    break;
                }
            }
            
            return n;
        }

        static bool is_float(string s)
        {
            System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            try
            {
                Convert.ToDouble(s,nfi);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when the character on its own parses as an integer, which for one character
        /// means '0' to '9'; signs and letters throw and give false.
        /// </summary>
        static bool is_digit(char c)
        {
            try
            {
                Convert.ToInt32(c.ToString());
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
