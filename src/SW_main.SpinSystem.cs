/*
 * Menu handlers that edit the spin system used for spectrum simulation: chemical shifts, J
 * couplings, dipolar couplings, and simulation and spectral options, plus a handler that clears
 * the system. Each editor copies current values from the shared objects sp, q, p and gp into a
 * modal dialog, returns at once on Cancel, and parses the edited text back with num_format. It
 * then writes the whole spin system through ss_util.write_spins to a file named spin_system in the
 * data folder or the scratch folder. A field that fails to convert is reported through
 * util.show_and_log and keeps its previous value, since the assignment never runs. The coupling
 * editors keep parallel arrays that map each dialog row back to its matrix indices.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Printing;
using System.Resources;
using System.Windows.Forms;
using System.Net.Sockets;

namespace SpinWorks {
    public partial class SW_main : Form {
        /// <summary>
        /// load_shifts reads shift slots 0 through 11 whatever n_shifts holds, so an empty system
        /// is first set up by ss_util.init_sim with 12 before the dialog is filled.
        /// </summary>
        private void MenuSpinSystemEditShifts_Click(object sender, EventArgs e) {
            if (sp.n_shifts == 0) { ss_util.init_sim(12, sp); }
            ShiftDialog shift_dlg = new ShiftDialog(q.SFO1);
            // change dialog font depending on screen resolution
            if (font_height == 14 || font_height == 16) {
                // Larger bold dialog font, used only when font_height is exactly 14 or 16; other
                // heights keep the dialog's own font.
                shift_dlg.Font = new Font("Microsoft Sans Serif", (float)11.0, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            }
            load_shifts(shift_dlg);
            // Only units 0 and 1 are passed to the dialog; any other stored value leaves the
            // dialog's default unit in place.
            if (sp.shift_unit == 0) { shift_dlg.shift_unit = 0; }
            if (sp.shift_unit == 1) { shift_dlg.shift_unit = 1; }
            shift_dlg.FreqLabel.Text = String.Format(num_format, "Freq = {0:F4} MHz", q.SFO1);
            // Cancel returns before get_shifts runs, so sp and the spin_system file stay as they
            // were.
            if (shift_dlg.ShowDialog() == DialogResult.Cancel) { return; }
            get_shifts(shift_dlg);
            // Any unit the dialog returns other than 0 or 1 is stored as 0.
            if (shift_dlg.shift_unit == 0) { sp.shift_unit = 0; }
            else if (shift_dlg.shift_unit == 1) { sp.shift_unit = 1; }
            else { sp.shift_unit = 0; }
            shift_dlg.Dispose();
            //write spin system
            string path;
            // Without a loaded spectrum (data_array null), or with a data folder name shorter than
            // two characters, the file goes to the scratch folder; otherwise it goes to the data
            // folder. Either way the name is the folder, then sep, then spin_system.
            if (gp.data_array == null || q.data_folder.Length < 2) {
                path = String.Format("{0}{1}spin_system", gp.scratch_folder, sep);
            } else {
                path = String.Format("{0}{1}spin_system", q.data_folder, sep);
            }
            if (gp.log_on) { util.log_error("Edit Shifts: writing spin system to: " + path); }
            ss_util.write_spins(path, gp, sp, q);
        }
        /// <summary>
        /// Rows are built shift by shift. Shifts of type "2*1", "2*2" or "2*3" get a diagonal row
        /// J(i,i). Each later shift j gets a row J(i,j), and when both shifts have one of those
        /// types a reverse row J(j,i) as well. Example with calc_mode 0 and types "1", "2*1",
        /// "2*2": rows J(1,2), J(1,3), J(2,2), J(2,3), J(3,2), J(3,3), six in all.
        /// </summary>
        private void MenuSpinSystemEditJ_Click(object sender, EventArgs e) {
            bool first_p;
            int i, j, n_dlg, iDlg = 0;
            // Each row's matrix indices are saved here so edited values can be written back to the
            // right cell. The row count must stay within the 64 + 2 capacity shared by these
            // arrays and the dialog.
            int[] iDlg1 = new int[64 + 2], iDlg2 = new int[64 + 2];
            JCouplingDialog J_dlg = new JCouplingDialog(64 + 2);
            // change dialog font depending on screen resolution
            if (font_height == 14 || font_height == 16) {
                J_dlg.Font = new Font("Microsoft Sans Serif", (float)11.0, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            }
            for (i = 0; i < sp.n_shifts; i++) {
                first_p = true;
                if (sp.shifts[i].type.Equals("2*1") || sp.shifts[i].type.Equals("2*2") || sp.shifts[i].type.Equals("2*3")) {
                    if (first_p) {
                        // Dialog text uses 1-based numbers followed by the shift labels. A first
                        // shift labelled A gives "J(1,1)= J(A,A) = ".
                        J_dlg.coupling_label[iDlg].Text = String.Format("J({0},{1})= J({2},{3}) = ", i + 1, i + 1,
                                                              sp.shifts[i].label, sp.shifts[i].label);
                        J_dlg.coupling[iDlg].Text = String.Format(num_format, "{0:F5}", sp.j_coupling.value[i, i]);
                        J_dlg.coupling_iterate[iDlg].Checked = sp.j_coupling.iterate[i, i];
                        // j_coupling.index records which dialog row shows this matrix entry, the
                        // reverse of the iDlg1/iDlg2 mapping.
                        sp.j_coupling.index[i, i] = iDlg;
                        iDlg1[iDlg] = i;
                        iDlg2[iDlg] = i;
                        iDlg++;
                        first_p = false;
                    }
                }
                // Pairs are visited only with j > i, so each pair is listed once unless the
                // reverse row below is added.
                for (j = i + 1; j < sp.n_shifts; j++) {
                    // calc_mode 0 lists every pair. calc_mode 1 lists only pairs of the same
                    // species. Any other calc_mode value lists no off-diagonal pairs.
                    if (sp.calc_mode == 0 || (sp.calc_mode == 1 && sp.shifts[i].species.Equals(sp.shifts[j].species))) {
                        J_dlg.coupling_label[iDlg].Text = String.Format("J({0},{1})= J({2},{3}) = ", i + 1, j + 1,
                                                              sp.shifts[i].label, sp.shifts[j].label);
                        J_dlg.coupling[iDlg].Text = String.Format(num_format, "{0:F5}", sp.j_coupling.value[i, j]);
                        J_dlg.coupling_iterate[iDlg].Checked = sp.j_coupling.iterate[i, j];
                        sp.j_coupling.index[i, j] = iDlg;
                        iDlg1[iDlg] = i;
                        iDlg2[iDlg] = j;
                        iDlg++;
                        // The reverse entry value[j, i] is shown as its own row only when both
                        // shifts carry one of the three listed types.
                        if (sp.shifts[i].type.Equals("2*1") || sp.shifts[i].type.Equals("2*2") || sp.shifts[i].type.Equals("2*3")) {
                            if (sp.shifts[j].type.Equals("2*1") || sp.shifts[j].type.Equals("2*2") || sp.shifts[j].type.Equals("2*3")) {
                                J_dlg.coupling_label[iDlg].Text = String.Format("J({0},{1})= J({2},{3}) = ", j + 1, i + 1,
                                                              sp.shifts[j].label, sp.shifts[i].label);
                                J_dlg.coupling[iDlg].Text = String.Format(num_format, "{0:F5}", sp.j_coupling.value[j, i]);
                                J_dlg.coupling_iterate[iDlg].Checked = sp.j_coupling.iterate[j, i];
                                sp.j_coupling.index[j, i] = iDlg;
                                iDlg1[iDlg] = j;
                                iDlg2[iDlg] = i;
                                iDlg++;
                                first_p = false;
                            }
                        }
                    }
                }
            }
            // n_dlg fixes how many rows are read back. iDlg is reset to 0 so the same row numbers
            // index iDlg1 and iDlg2.
            n_dlg = iDlg;
            if (J_dlg.ShowDialog() == DialogResult.Cancel) { return; }
            iDlg = 0;
            for (; iDlg < n_dlg; iDlg++) {
                // When a value fails to convert, the old coupling is kept, but the row's iterate
                // checkbox is still copied on the next line.
                try { sp.j_coupling.value[iDlg1[iDlg], iDlg2[iDlg]] = Convert.ToDouble(J_dlg.coupling[iDlg].Text, num_format); }
                catch (Exception ex) { util.show_and_log("Error converting: " + J_dlg.coupling[iDlg].Text + " to Double", ex.Message); }
                sp.j_coupling.iterate[iDlg1[iDlg], iDlg2[iDlg]] = J_dlg.coupling_iterate[iDlg].Checked;
            }
            //write spin system
            string path;
            if (gp.data_array == null || q.data_folder.Length < 2) {
                path = String.Format("{0}{1}spin_system", gp.scratch_folder, sep);
            } else {
                path = String.Format("{0}{1}spin_system", q.data_folder, sep);
            }
            if (gp.log_on) { util.log_error("Edit J couplings: writing spin system to: " + path); }
            ss_util.write_spins(path, gp, sp, q);
            // The dialog is disposed only after the file has been written, since the read-back
            // loop above needs its controls.
            J_dlg.Dispose();
        }
        /// <summary>
        /// Dipolar couplings are listed over the upper triangle including the diagonal, with no
        /// species filter and no index bookkeeping in d_coupling. Example with two shifts of types
        /// "1" and "2": rows D(1,2) and D(2,2).
        /// </summary>
        private void MenuSpinSystemEditD_Click(object sender, EventArgs e) {
            int i, j, n_dlg, iDlg = 0;
            int[] iDlg1 = new int[64 + 2], iDlg2 = new int[64 + 2];
            DCouplingDialog D_dlg = new DCouplingDialog(64 + 2);
            // change dialog font depending on screen resolution
            if (font_height == 14 || font_height == 16) {
                D_dlg.Font = new Font("Microsoft Sans Serif", (float)11.0, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            }
            for (i = 0; i < sp.n_shifts; i++) {
                for (j = i; j < sp.n_shifts; j++) {
                    // A diagonal row appears only for shift types "2" or "3"; every off-diagonal
                    // pair always appears.
                    if (j != i || (j == i && (sp.shifts[i].type.Equals("2") || sp.shifts[i].type.Equals("3")))) {
                        D_dlg.coupling_label[iDlg].Text = String.Format("D({0},{1})= D({2},{3}) = ", i + 1, j + 1,
                                                              sp.shifts[i].label, sp.shifts[j].label);
                        // Dipolar values are shown to four decimals, J couplings to five.
                        D_dlg.coupling[iDlg].Text = String.Format(num_format, "{0:F4}", sp.d_coupling.value[i, j]);
                        D_dlg.coupling_iterate[iDlg].Checked = sp.d_coupling.iterate[i, j];
                        iDlg1[iDlg] = i;
                        iDlg2[iDlg] = j;
                        iDlg++;
                    }
                }
            }
            n_dlg = iDlg;
            if (D_dlg.ShowDialog() == DialogResult.Cancel) { return; }
            iDlg = 0;
            for (; iDlg < n_dlg; iDlg++) {
                try { sp.d_coupling.value[iDlg1[iDlg], iDlg2[iDlg]] = Convert.ToDouble(D_dlg.coupling[iDlg].Text, num_format); }
                catch (Exception ex) { util.show_and_log("Error converting: " + D_dlg.coupling[iDlg].Text + " to Double", ex.Message); }
                sp.d_coupling.iterate[iDlg1[iDlg], iDlg2[iDlg]] = D_dlg.coupling_iterate[iDlg].Checked;
            }
            //write spin system
            string path;
            if (gp.data_array == null || q.data_folder.Length < 2) {
                path = String.Format("{0}{1}spin_system", gp.scratch_folder, sep);
            } else {
                path = String.Format("{0}{1}spin_system", q.data_folder, sep);
            }
            if (gp.log_on) { util.log_error("Edit Dipolar Couplings: writing spin system to: " + path); }
            ss_util.write_spins(path, gp, sp, q);
            D_dlg.Dispose();
        }
        /// <summary>
        /// The old linewidth, spectral width, offset, frequency and lineshape are saved so later
        /// steps can tell what changed. With a spectrum loaded, the spectral fields are neither
        /// filled nor read back, and the change flag is acted on only in the no-spectrum branch.
        /// </summary>
        private void MenuSpinSystemEditOptions_Click(object sender, EventArgs e) {
            bool spectrum = false, change = false;
            double linewidth_old, sw_old, offset_old, sf_old;
            int lineshape_old;
            if (gp.data_array != null) { spectrum = true; }
            linewidth_old = sp.linewidth;
            // The spectral width is held as the product SW × SFO1, the same form the dialog shows
            // and that hzperpt later divides by SI.
            sw_old = q.SW * q.SFO1;
            offset_old = q.offset;
            sf_old = q.SFO1;
            lineshape_old = sp.lineshape;
            SimOptionsDialog options_dlg = new SimOptionsDialog(spectrum);
            // change dialog font depending on screen resolution
            if (font_height == 14 || font_height == 16) {
                options_dlg.Font = new Font("Microsoft Sans Serif", (float)11.0, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            }
            // lineshape 0 maps to a checked dialog option and 1 to unchecked; other stored values
            // leave the dialog default.
            if (sp.lineshape == 0) { options_dlg.lineshape = true; }
            else if (sp.lineshape == 1) { options_dlg.lineshape = false; }
            options_dlg.linewidth = String.Format(num_format, "{0:F3}", sp.linewidth);
            options_dlg.group_linewidth = String.Format(num_format, "{0:F3}", sp.group_linewidth);
            options_dlg.trans_thresh = String.Format(num_format, "{0:F5}", sp.trans_thresh);
            if (!spectrum) {
                options_dlg.offset = String.Format(num_format, "{0:F3}", q.offset);
                options_dlg.sw = String.Format(num_format, "{0:F3}", q.SFO1 * q.SW);
                options_dlg.sf = String.Format(num_format, "{0:F7}", q.SFO1);
                options_dlg.size = String.Format(num_format, "{0}", q.SI);
            }
            if (sp.optmiz == 1) { options_dlg.optimize = true; }
            if (sp.autasn == 1) { options_dlg.autoassign = true; }
            if (sp.autdel == 1) { options_dlg.autoignore = true; }
            options_dlg.itrlim = String.Format(num_format, "{0}", sp.itrlim);
            options_dlg.rmslim = String.Format(num_format, "{0:F4}", sp.rmslim);
            options_dlg.asnrms = String.Format(num_format, "{0:F4}", sp.asnrms);
            // rngfra is shown as a percentage and divided by 100 when read back. Example: 0.25
            // shows as "25.0" and returns as 0.25.
            options_dlg.rngfra = String.Format(num_format, "{0:F1}", sp.rngfra * 100.0);
            options_dlg.asnlim = String.Format(num_format, "{0:F3}", sp.asnlim);
            options_dlg.ignlim = String.Format(num_format, "{0:F3}", sp.ignlim);
            options_dlg.asnmod = String.Format(num_format, "{0}", sp.asnmod);
            options_dlg.t2 = String.Format(num_format, "{0:F3}", sp.t2);
            // rc, ie and pop are addressed with indices starting at 1: rc at [1,2], [1,3] and
            // [2,3], ie in rows 2 and 3 with columns 1 to 5, and pop at 1 to 3.
            options_dlg.rc12 = String.Format(num_format, "{0:F2}", sp.rc[1, 2]);
            options_dlg.rc13 = String.Format(num_format, "{0:F2}", sp.rc[1, 3]);
            options_dlg.rc23 = String.Format(num_format, "{0:F2}", sp.rc[2, 3]);
            options_dlg.mu = sp.mu;
            options_dlg.nconfig = String.Format("{0}", sp.nconfig);
            // The ie entries are integers and are formatted without num_format.
            options_dlg.pv21 = String.Format("{0}", sp.ie[2, 1]);
            options_dlg.pv22 = String.Format("{0}", sp.ie[2, 2]);
            options_dlg.pv23 = String.Format("{0}", sp.ie[2, 3]);
            options_dlg.pv24 = String.Format("{0}", sp.ie[2, 4]);
            options_dlg.pv25 = String.Format("{0}", sp.ie[2, 5]);
            options_dlg.pv31 = String.Format("{0}", sp.ie[3, 1]);
            options_dlg.pv32 = String.Format("{0}", sp.ie[3, 2]);
            options_dlg.pv33 = String.Format("{0}", sp.ie[3, 3]);
            options_dlg.pv34 = String.Format("{0}", sp.ie[3, 4]);
            options_dlg.pv35 = String.Format("{0}", sp.ie[3, 5]);
            options_dlg.pop1 = String.Format(num_format, "{0:F4}", sp.pop[1]);
            options_dlg.pop2 = String.Format(num_format, "{0:F4}", sp.pop[2]);
            options_dlg.pop3 = String.Format(num_format, "{0:F4}", sp.pop[3]);
            // time_out is shown divided by 10 with integer division and multiplied by 10 on
            // return, so a remainder is lost. Example: 35 shows as "3" and returns as 30.
            options_dlg.time_out = String.Format("{0}", sp.time_out / 10);
            if (options_dlg.ShowDialog() == DialogResult.Cancel) { return; }
            if (options_dlg.lineshape) { sp.lineshape = 0; }
            else if (!options_dlg.lineshape) { sp.lineshape = 1; }
            // A lineshape flip or a linewidth move of more than 0.01 marks the display for
            // regeneration.
            if (sp.lineshape != lineshape_old) { change = true; }
            try { sp.linewidth = Convert.ToDouble(options_dlg.linewidth, num_format); }
            catch (Exception ex) { util.show_and_log("cannot convert linewidth value", ex.Message); }
            if (Math.Abs(sp.linewidth - linewidth_old) > 0.01) { change = true; }
            try { sp.group_linewidth = Convert.ToDouble(options_dlg.group_linewidth, num_format); }
            catch (Exception ex) { util.show_and_log("cannot convert grouping linewidth value", ex.Message); }
            try { sp.trans_thresh = Convert.ToDouble(options_dlg.trans_thresh, num_format); }
            catch (Exception ex) { util.show_and_log("cannot convert transition threshold value", ex.Message); }
            if (options_dlg.optimize) { sp.optmiz = 1; }
            else { sp.optmiz = 0; }
            if (options_dlg.autoassign) { sp.autasn = 1; }
            else { sp.autasn = 0; }
            if (options_dlg.autoignore) { sp.autdel = 1; }
            else { sp.autdel = 0; }
            //edit spectral parameters
            if (!spectrum) {
                // These locals are fallbacks that remain in use when the matching dialog field
                // fails to convert.
                double sf, sw, offset;
                int size;
                sf = q.SF;
                sw = q.SW * q.SFO1;
                offset = 5000.0;
                size = 32768;

                try { offset = Convert.ToDouble(options_dlg.offset, num_format); }
                catch (Exception ex) { util.show_and_log("cannot convert offset value", ex.Message); }
                try { sw = Convert.ToDouble(options_dlg.sw, num_format); }
                catch (Exception ex) { util.show_and_log("cannot convert spectral width value", ex.Message); }
                try { sf = Convert.ToDouble(options_dlg.sf, num_format); }
                catch (Exception ex) { util.show_and_log("cannot convert spectrometer freq value", ex.Message); }
                try { size = Convert.ToInt32(options_dlg.size); }
                catch (Exception ex) { util.show_and_log("cannot convert size value", ex.Message); }
                // A new point count updates SI in both q and p, recomputes hzperpt from the new
                // width, and reallocates working storage through util.alloc_calc. Example: sw 5000
                // with SI 32768 gives hzperpt ≈ 0.1526.
                if (size != q.SI) {
                    q.SI = size;
                    p.SI = q.SI;
                    q.hzperpt = sw / q.SI;
                    util.alloc_calc(gp, p, q);
                    change = true;
                }
                // SW is derived from the width using SFO1 as it stands at this point. If the
                // frequency also changes, SW is rederived from the new frequency further down.
                if (Math.Abs(sw - sw_old) > 0.0000001) {
                    q.SW = sw / q.SFO1;
                    p.SW = q.SW;
                    q.hzperpt = sw / q.SI;
                    change = true;
                }
                // The offset is always stored. OFFSET is offset divided by SFO1 and is recomputed
                // below when the frequency changes.
                q.offset = offset;
                if (Math.Abs(offset - offset_old) > 0.0000001) {
                    q.OFFSET = (float)(q.offset / q.SFO1);
                    p.OFFSET = q.OFFSET;
                    change = true;
                }
                q.SFO1 = sf;
                if (Math.Abs(sf_old - q.SFO1) > 0.0000001) {
                    p.SFO1 = q.SFO1;
                    q.OFFSET = (float)(q.offset / q.SFO1);
                    p.OFFSET = q.OFFSET;
                    // SF is computed from the new SFO1 before SW is rescaled on the following
                    // lines. Example: SFO1 400, SW 10, offset 5000 gives 400 + (2000 − 5000) / 1e6
                    // = 399.997.
                    q.SF = q.SFO1 + (q.SFO1 * q.SW / 2.0 - q.offset) / 1000000.0;
                    p.SF = q.SF;
                    q.SW = sw / sf;
                    p.SW = q.SW;
                    q.hzperpt = sw / q.SI;
                    change = true;
                }
                // genspec runs only in calc_mode 0. The display range always resets to run from
                // the offset down by the full width, the cursor is cleared, and Invalidate
                // repaints the panel.
                if (change) {
                    if (sp.calc_mode == 0) { graph_util.genspec(gp, sp, q); }
                    gp.freq1 = q.offset;
                    gp.freq2 = q.offset - q.SW * q.SFO1;
                    gp.cursor_flag = 0;
                    DrawingPanel.Invalidate();
                }
            }
            //edit simulation parameters
            try { sp.itrlim = Convert.ToInt32(options_dlg.itrlim); }
            catch (Exception ex) { util.show_and_log("cannot convertiteration limit value", ex.Message); }
            // Each simulation parameter converts in its own try block, so one bad field does not
            // stop the rest from being read.
            try { sp.rmslim = Convert.ToDouble(options_dlg.rmslim, num_format); }
            catch (Exception ex) { util.show_and_log("cannot convert rms limit value", ex.Message); }
            try { sp.asnrms = Convert.ToDouble(options_dlg.asnrms, num_format); }
            catch (Exception ex) { util.show_and_log("cannot convert autoassign rms", ex.Message); }
            try { sp.rngfra = Convert.ToDouble(options_dlg.rngfra, num_format) / 100.0; }
            catch (Exception ex) { util.show_and_log("cannot convert range fraction value", ex.Message); }
            try { sp.asnlim = Convert.ToDouble(options_dlg.asnlim, num_format); }
            catch (Exception ex) { util.show_and_log("cannot convert assign limit value", ex.Message); }
            try { sp.ignlim = Convert.ToDouble(options_dlg.ignlim, num_format); }
            catch (Exception ex) { util.show_and_log("cannot convert autoignore rms value", ex.Message); }
            try { sp.asnmod = Convert.ToInt32(options_dlg.asnmod); }
            catch (Exception ex) { util.show_and_log("cannot convert asnmod value", ex.Message); }
            try { sp.t2 = Convert.ToDouble(options_dlg.t2, num_format); }
            catch (Exception ex) { util.show_and_log("cannot convert T2 value", ex.Message); }
            try { sp.rc[1, 2] = Convert.ToDouble(options_dlg.rc12, num_format); }
            catch (Exception ex) { util.show_and_log("cannot convert rc[1,2] linewidth value", ex.Message); }
            try { sp.rc[1, 3] = Convert.ToDouble(options_dlg.rc13, num_format); }
            catch (Exception ex) { util.show_and_log("cannot convert rc[1,3] value", ex.Message); }
            try { sp.rc[2, 3] = Convert.ToDouble(options_dlg.rc23, num_format); }
            catch (Exception ex) { util.show_and_log("cannot convert rc[2,3] value", ex.Message); }
            // mu is passed through as is, with no text conversion.
            sp.mu = options_dlg.mu;
            try { sp.nconfig = Convert.ToInt32(options_dlg.nconfig); }
            catch (Exception ex) { util.show_and_log("cannot convert nconfig value", ex.Message); }
            try { sp.ie[2, 1] = Convert.ToInt32(options_dlg.pv21); }
            catch (Exception ex) { util.show_and_log("cannot convert permutation 2,1 vector value", ex.Message); }
            try { sp.ie[2, 2] = Convert.ToInt32(options_dlg.pv22); }
            catch (Exception ex) { util.show_and_log("cannot convert permutation vector 2,2 value", ex.Message); }
            try { sp.ie[2, 3] = Convert.ToInt32(options_dlg.pv23); }
            catch (Exception ex) { util.show_and_log("cannot convert permutation vector 2,3 value", ex.Message); }
            try { sp.ie[2, 4] = Convert.ToInt32(options_dlg.pv24); }
            catch (Exception ex) { util.show_and_log("cannot convert permutation vector 2,4 value", ex.Message); }
            try { sp.ie[2, 5] = Convert.ToInt32(options_dlg.pv25); }
            catch (Exception ex) { util.show_and_log("cannot convert permutation vector 2,5 value", ex.Message); }
            try { sp.ie[3, 1] = Convert.ToInt32(options_dlg.pv31); }
            catch (Exception ex) { util.show_and_log("cannot convert permutation vector 3,1 value", ex.Message); }
            try { sp.ie[3, 2] = Convert.ToInt32(options_dlg.pv32); }
            catch (Exception ex) { util.show_and_log("cannot convert permutation vector 3,2 value", ex.Message); }
            try { sp.ie[3, 3] = Convert.ToInt32(options_dlg.pv33); }
            catch (Exception ex) { util.show_and_log("cannot convert permutation vector 3,3 value", ex.Message); }
            try { sp.ie[3, 4] = Convert.ToInt32(options_dlg.pv34); }
            catch (Exception ex) { util.show_and_log("cannot convert permutation vector 3,4 value", ex.Message); }
            try { sp.ie[3, 5] = Convert.ToInt32(options_dlg.pv35); }
            catch (Exception ex) { util.show_and_log("cannot convert permutation vector 3,5 value", ex.Message); }
            try { sp.pop[1] = Convert.ToDouble(options_dlg.pop1, num_format); }
            catch (Exception ex) { util.show_and_log("cannot convert pop[1] value", ex.Message); }
            try { sp.pop[2] = Convert.ToDouble(options_dlg.pop2, num_format); }
            catch (Exception ex) { util.show_and_log("cannot convert pop[2] value", ex.Message); }
            try { sp.pop[3] = Convert.ToDouble(options_dlg.pop3, num_format); }
            catch (Exception ex) { util.show_and_log("cannot convert pop[3] value", ex.Message); }
            try { sp.time_out = Convert.ToInt32(options_dlg.time_out) * 10; }
            catch (Exception ex) { util.show_and_log("cannot convert sim time out value", ex.Message); }
            //write spin system
            string path;
            // The path rule matches the other editors: scratch folder without a loaded spectrum or
            // with a short data folder name, data folder otherwise.
            if (gp.data_array == null || q.data_folder.Length < 2) {
                path = String.Format("{0}{1}spin_system", gp.scratch_folder, sep);
            } else {
                path = String.Format("{0}{1}spin_system", q.data_folder, sep);
            }
            if (gp.log_on) { util.log_error("Edit Sim Options: writing spin system to: " + path); }
            ss_util.write_spins(path, gp, sp, q);
            if (gp.log_on) { util.log_error("simulation options and DNMR pars edited"); }
            // The dialog is disposed after all its fields have been read. The Cancel path above
            // returns without reaching this call.
            options_dlg.Dispose();
        }
        private void MenuSpinSystemClear_Click(object sender, EventArgs e) {
            // Only the count is reset and the shift and coupling arrays are left as they are. The
            // next shift edit then runs init_sim because the count is zero. No spin_system file is
            // written here.
            sp.n_shifts = 0;
            if (gp.log_on) { util.log_error("spin system cleared"); }
            StatusStripLabel2.Text = "spin system cleared";
        }
        /// <summary>
        /// Fills the shift dialog's twelve fixed slots from sp.shifts[0] to [11] regardless of
        /// n_shifts. The stored spin value is shown one lower, so spin 1 becomes 0, and each
        /// frequency is formatted to four decimals with num_format.
        /// </summary>
        private void load_shifts(ShiftDialog dlg) {
            dlg.type_0 = sp.shifts[0].type;
            dlg.label_0 = sp.shifts[0].label;
            dlg.species_0 = sp.shifts[0].species;
            dlg.spin_0 = sp.shifts[0].spin - 1;
            dlg.freq_0 = String.Format(num_format, "{0:F4}", sp.shifts[0].freq);
            dlg.iterate_0 = sp.shifts[0].iterate;
            dlg.type_1 = sp.shifts[1].type;
            dlg.label_1 = sp.shifts[1].label;
            dlg.species_1 = sp.shifts[1].species;
            dlg.spin_1 = sp.shifts[1].spin - 1;
            dlg.freq_1 = String.Format(num_format, "{0:F4}", sp.shifts[1].freq);
            dlg.iterate_1 = sp.shifts[1].iterate;
            dlg.type_2 = sp.shifts[2].type;
            dlg.label_2 = sp.shifts[2].label;
            dlg.species_2 = sp.shifts[2].species;
            dlg.spin_2 = sp.shifts[2].spin - 1;
            dlg.freq_2 = String.Format(num_format, "{0:F4}", sp.shifts[2].freq);
            dlg.iterate_2 = sp.shifts[2].iterate;
            dlg.type_3 = sp.shifts[3].type;
            dlg.label_3 = sp.shifts[3].label;
            dlg.species_3 = sp.shifts[3].species;
            dlg.spin_3 = sp.shifts[3].spin - 1;
            dlg.freq_3 = String.Format(num_format, "{0:F4}", sp.shifts[3].freq);
            dlg.iterate_3 = sp.shifts[3].iterate;
            dlg.type_4 = sp.shifts[4].type;
            dlg.label_4 = sp.shifts[4].label;
            dlg.species_4 = sp.shifts[4].species;
            dlg.spin_4 = sp.shifts[4].spin - 1;
            dlg.freq_4 = String.Format(num_format, "{0:F4}", sp.shifts[4].freq);
            dlg.iterate_4 = sp.shifts[4].iterate;
            dlg.type_5 = sp.shifts[5].type;
            dlg.label_5 = sp.shifts[5].label;
            dlg.species_5 = sp.shifts[5].species;
            dlg.spin_5 = sp.shifts[5].spin - 1;
            dlg.freq_5 = String.Format(num_format, "{0:F4}", sp.shifts[5].freq);
            dlg.iterate_5 = sp.shifts[5].iterate;
            dlg.type_6 = sp.shifts[6].type;
            dlg.label_6 = sp.shifts[6].label;
            dlg.species_6 = sp.shifts[6].species;
            dlg.spin_6 = sp.shifts[6].spin - 1;
            dlg.freq_6 = String.Format(num_format, "{0:F4}", sp.shifts[6].freq);
            dlg.iterate_6 = sp.shifts[6].iterate;
            dlg.type_7 = sp.shifts[7].type;
            dlg.label_7 = sp.shifts[7].label;
            dlg.species_7 = sp.shifts[7].species;
            dlg.spin_7 = sp.shifts[7].spin - 1;
            dlg.freq_7 = String.Format(num_format, "{0:F4}", sp.shifts[7].freq);
            dlg.iterate_7 = sp.shifts[7].iterate;
            dlg.type_8 = sp.shifts[8].type;
            dlg.label_8 = sp.shifts[8].label;
            dlg.species_8 = sp.shifts[8].species;
            dlg.spin_8 = sp.shifts[8].spin - 1;
            dlg.freq_8 = String.Format(num_format, "{0:F4}", sp.shifts[8].freq);
            dlg.iterate_8 = sp.shifts[8].iterate;
            dlg.type_9 = sp.shifts[9].type;
            dlg.label_9 = sp.shifts[9].label;
            dlg.species_9 = sp.shifts[9].species;
            dlg.spin_9 = sp.shifts[9].spin - 1;
            dlg.freq_9 = String.Format(num_format, "{0:F4}", sp.shifts[9].freq);
            dlg.iterate_9 = sp.shifts[9].iterate;
            dlg.type_10 = sp.shifts[10].type;
            dlg.label_10 = sp.shifts[10].label;
            dlg.species_10 = sp.shifts[10].species;
            dlg.spin_10 = sp.shifts[10].spin - 1;
            dlg.freq_10 = String.Format(num_format, "{0:F4}", sp.shifts[10].freq);
            dlg.iterate_10 = sp.shifts[10].iterate;
            // Slot 11 is the last one the dialog offers; shifts past index 11 are not shown.
            dlg.type_11 = sp.shifts[11].type;
            dlg.label_11 = sp.shifts[11].label;
            dlg.species_11 = sp.shifts[11].species;
            dlg.spin_11 = sp.shifts[11].spin - 1;
            dlg.freq_11 = String.Format(num_format, "{0:F4}", sp.shifts[11].freq);
            dlg.iterate_11 = sp.shifts[11].iterate;
        }
    }
}
