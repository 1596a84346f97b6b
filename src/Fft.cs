/*
 * Turns a sampled time-domain signal into a spectrum and adjusts the result. load_fid reads the
 * signal through a loader chosen by q.data_type and copies it into gp.proc_buffer, interleaved as
 * real, imaginary, real, imaginary. It also sets gp.td_eff, which do_fp_and_bias, circular_ls and
 * do_fft all rely on, so load_fid must run first. do_fft transforms the buffer in place, and
 * extract_data copies the bins into separate real and imaginary arrays. The phase, reverse,
 * magnitude and power helpers then work on those arrays, and settings applied from p are copied
 * into q.
 */
namespace SpinWorks {
	using System;

	public static class Fft {

		// main fft
		// pairs of doubles for each complex value
		public static void fft(double[] data, int npairs, int sign) {
			// data is real0,imag0,real1,imag1,,...

			int n = 2 * npairs;
			int i, j, m, istep;
			// isize is first the bit-reversed counter in 1-based odd slots. In the butterflies it
			// is reused as the index of the partner element.
			int isize = 1;
			double wr, wi, wpr, wpi, wtemp, theta, temp;

			for (i = 1; i < n; i += 2) {
				// Swapping only when isize > i exchanges each pair once. Example with npairs=4: at
				// i=3, isize=5, so complex points 1 and 2 trade places, which is binary 01 against
				// 10.
				if (isize > i) {
					temp = data[isize - 1];
					data[isize - 1] = data[i - 1];
					data[i - 1] = temp;
					temp = data[isize];
					data[isize] = data[i];
					data[i] = temp;
				}

				j = n / 2;
				while ((j >= 2) && (isize > j)) {
					isize -= j;
					j /= 2;
				}

				isize += j;
			}

			for (m = 2; n > m; m = istep) {
				istep = 2 * m;
				theta = 2 * Math.PI / (sign * m);
				wtemp = Math.Sin(0.5 * theta);
				// wpr equals cos(theta) - 1 and wpi equals sin(theta), so the twiddle factor can
				// be advanced by recurrence instead of calling Cos and Sin for every j.
				wpr = -2.0 * wtemp * wtemp;
				wpi = Math.Sin(theta);
				wr = 1.0;
				wi = 0.0;

				for (j = 1; j < m; j += 2) {
					for (i = j; i <= n; i += istep) {
						isize = i + m;
						double tempr = wr * data[isize - 1] - wi * data[isize];
						double tempi = wr * data[isize] + wi * data[isize - 1];
						// Butterfly: the partner element gets top minus twiddle times partner, and
						// the top element gets top plus that product, so both results come from
						// the original values.
						data[isize - 1] = data[i - 1] - tempr;
						data[isize] = data[i] - tempi;
						data[i - 1] += tempr;
						data[i] += tempi;
					}

					wtemp = wr;
					wr = wtemp * wpr - wi * wpi + wr;
					wi = wi * wpr + wtemp * wpi + wi;
				}
			}
		}

		public static void do_phase(double[] reals, double[] imags, int size, double ph_0, double ph_1) {
			try {
				double phase;
				double r;
				double im;

				for (int i = 0; i < size; i++) {
					// The phase grows linearly from ph_0 at i=0 toward ph_0 + ph_1 at i=size. The
					// constant converts degrees to radians. Each point is multiplied by
					// e^(i*phase).
					phase = (0.017453293 * (ph_0 + (double)i / (double)size * ph_1));        // phase in rads

					r = reals[i];
					im = imags[i];
					reals[i] = r * Math.Cos(phase) - im * Math.Sin(phase);
					imags[i] = im * Math.Cos(phase) + r * Math.Sin(phase);
				}
			} catch (Exception ex) {
				util.show_and_log("do_phase: " + ex.Message);
			}
		}

		public static void do_mc(double[] reals, double[] imags, int size) {
			try {
				for (int i = 0; i < size; i++) {
					// The magnitude overwrites reals, and imags is left unchanged for the caller.
					reals[i] = Math.Sqrt(reals[i] * reals[i] + imags[i] * imags[i]);
				}
			} catch (Exception ex) {
				util.show_and_log("do_mc: " + ex.Message);
				return;
			}

			imags = null;
		}

		public static void do_ps(double[] reals, double[] imags, int size) {
			try {
				for (int i = 0; i < size; i++) {
					// Power spectrum: the squared magnitude, with no square root.
					reals[i] = reals[i] * reals[i] + imags[i] * imags[i];
				}
			} catch (Exception ex) {
				util.show_and_log("do_ps: " + ex.Message);
				return;
			}

			imags = null;
		}

		public static void do_fft(double[] proc_buffer, int td_eff, int SI, int aq_mode) {
			int i;
			int npts;

			// npts = min(td_eff, 2*SI) limits how many values are spread out.
			if (td_eff > 2 * SI) {
				npts = 2 * SI;
			} else {
				npts = td_eff;
			}

			// spread real points into complex pairs
			if (aq_mode == 1) {
				// The loop runs backwards so each source value is read before anything overwrites
				// it. Index 0 already sits in place. Example: [a,b,c] becomes [a,0,b,0,c]. The
				// result needs 2*npts slots, which the 4*SI buffer that load_fid allocates for
				// aq_mode 1 provides.
				for (i = npts - 1; i > 0; i--) {
					proc_buffer[2 * i] = proc_buffer[i];
					proc_buffer[i] = 0.0;
				}
			}

			// Spread real data gives twice as many complex pairs, so aq_mode 1 transforms 2*SI
			// points. Any other aq_mode leaves the buffer untransformed.
			if ((aq_mode == 0) || (aq_mode == 2) || (aq_mode == 3)) {
				fft(proc_buffer, SI, 1);
			} else if (aq_mode == 1) {
				fft(proc_buffer, 2 * SI, 1);
			}
		}

		public static void dsp_phase(int row_id, global_par gp, data_par q) {
			double proc_filt_delay = 0;

			// The tables give a total phase in degrees, chosen by DSPFVS and DECIM. A DECIM
			// missing from a table gives 0, and zero leaves the data untouched. aq_mode 3 always
			// skips the tables and takes the GRPDLY branch.
			if ((q.DSPFVS == 10) && (q.aq_mode != 3)) {
				switch (q.DECIM) {
						// TopSpin 2.1 manual pg 461
						// Precision 2 manual (SI = 2k)
					case 2:
						proc_filt_delay = 16110.0; break;
					case 3:
						proc_filt_delay = 12060.0; break;
					case 4:
						proc_filt_delay = 23985.0; break;
					case 6:
						proc_filt_delay = 21270.0; break;
					case 8:
						proc_filt_delay = 24682.5; break;
					case 12:
						proc_filt_delay = 21735.0; break;
					case 16:
						proc_filt_delay = 25031.25; break;
					case 24:
						proc_filt_delay = 21967.5; break;
					case 32:
						proc_filt_delay = 25205.62; break;
					case 48:
						proc_filt_delay = 22083.75; break;
					case 64:
						proc_filt_delay = 25292.8; break;
					case 96:
						proc_filt_delay = 22141.87; break;
					case 128:
						proc_filt_delay = 25336.4; break;
					case 192:
						proc_filt_delay = 22170.93; break;
					case 256:
						proc_filt_delay = 25358.2; break;
					case 384:
						proc_filt_delay = 22185.46; break;
					case 512:
						proc_filt_delay = 25369.1; break;
					case 768:
						proc_filt_delay = 22192.73; break;
					case 1024:
						proc_filt_delay = 25374.55; break;
					case 1536:
						proc_filt_delay = 22196.36; break;
					case 2048:
						proc_filt_delay = 25377.27; break;
					default:
						// do nothing
						proc_filt_delay = 0; break;
				}
			}
			// precision 3
			else if ((q.DSPFVS == 11) && (q.aq_mode != 3)) {
				switch (q.DECIM) {
						// this is from Precision 3 manual for DECIM = 2048
						// we assume that shifts are relative not absolute
						// DECIM = 2 is obtained by extrapolation of the above array
					case 2:
						proc_filt_delay = 16560.0; break;
					case 3:
						proc_filt_delay = 13140.0; break;
					case 4:
						proc_filt_delay = 17280.0; break;
					case 6:
						proc_filt_delay = 18060.0; break;
					case 8:
						proc_filt_delay = 19170.0; break;
					case 12:
						proc_filt_delay = 25020.0; break;
					case 16:
						proc_filt_delay = 26010.0; break;
					case 24:
						proc_filt_delay = 25260.0; break;
					case 32:
						proc_filt_delay = 26190.0; break;
					case 48:
						proc_filt_delay = 25380.0; break;
					case 64:
						proc_filt_delay = 26280.0; break;
					case 96:
						proc_filt_delay = 25440; break;
					case 128:
						proc_filt_delay = 26100; break;
					case 192:
						proc_filt_delay = 25680; break;
					case 256:
						proc_filt_delay = 26010; break;
					case 384:
						proc_filt_delay = 25800; break;
					case 512:
						proc_filt_delay = 25965; break;
					case 768:
						proc_filt_delay = 25860; break;
					case 1024:
						proc_filt_delay = 25942.5; break;
					case 1536:
						proc_filt_delay = 25890; break;
					case 2048:
						proc_filt_delay = 25931.25; break;
					default:
						proc_filt_delay = 0;
						break;
				}
			} else if ((q.DSPFVS == 12) && (q.aq_mode != 3)) {
				switch (q.DECIM) {
						// this is from Precision 3 manual for DECIM = 2048
						// we assume that shifts are relative not absolute
						// DECIM = 2 is obtained by extrapolation of the above array
					case 2:
						proc_filt_delay = 16560.0; break;
					case 3:
						proc_filt_delay = 13140.0; break;
					case 4:
						proc_filt_delay = 17280.0; break;
					case 6:
						proc_filt_delay = 18060.0; break;
					case 8:
						proc_filt_delay = 19170.0; break;
					case 12:
						proc_filt_delay = 25020.0; break;
					case 16:
						proc_filt_delay = 25785.0; break;
					case 24:
						proc_filt_delay = 25260.0; break;
					case 32:
						proc_filt_delay = 25965.0; break;
					case 48:
						proc_filt_delay = 25380.0; break;
					case 64:
						proc_filt_delay = 26055.0; break;
					case 96:
						proc_filt_delay = 25440; break;
					case 128:
						proc_filt_delay = 26100; break;
					case 192:
						proc_filt_delay = 25680; break;
					case 256:
						proc_filt_delay = 26010; break;
					case 384:
						proc_filt_delay = 25800; break;
					case 512:
						proc_filt_delay = 25965; break;
					case 768:
						proc_filt_delay = 25860; break;
					case 1024:
						proc_filt_delay = 25942.5; break;
					case 1536:
						proc_filt_delay = 25890; break;
					case 2048:
						proc_filt_delay = 25931.25; break;
					default:
						proc_filt_delay = 0;
						break;
				}
			} else if ((q.DSPFVS >= 20 && q.DSPFVS <= 23) || q.aq_mode == 3) {
				// A delay counted in points becomes degrees, 360 per point. For example, GRPDLY =
				// 2 gives 720 degrees spread across the SI points.
				proc_filt_delay = q.GRPDLY * 360.0;
			} else if (q.DSPFVS == -1) {
				// DSPFVS of -1 returns without any change or message. Any other unlisted version
				// is reported before returning.
				return;
			} else {
				util.show_and_log(string.Format("Data appears to be DSP, but with unknown DSP firmware version:\n{0} DECIM: {1}", q.DSPFVS, q.DECIM));
				return;
			}

			// A negative row_id selects the 1D arrays, and a non-negative row_id selects that row
			// of the 2D float arrays.
			if (row_id < 0 && proc_filt_delay != 0.0) {
				if (gp.log_on) {
					util.log_error(string.Format("DSP phasing, phase = {0:F2}", proc_filt_delay));
				}
				for (int i = 0; i < q.SI; ++i) {
					double phase = (0.017453293 * ((double)i / (double)q.SI * proc_filt_delay));
					double r = gp.data_array[i];
					double im = gp.i_data_array[i];
					// These formulas multiply the complex conjugate of each point by e^(i*phase),
					// so the imaginary sign is flipped as well as rotated. At i=0 the phase is 0,
					// so only the imaginary part is negated.
					gp.data_array[i] = r * Math.Cos(phase) + im * Math.Sin(phase);
					gp.i_data_array[i] = r * Math.Sin(phase) - im * Math.Cos(phase);
				}
			} else if (row_id >= 0 && proc_filt_delay != 0.0) {
				// Logging only for row 0 writes one message per 2D dataset instead of one per row.
				if (gp.log_on && row_id == 0) {
					util.log_error(string.Format("DSP phasing, phase = {0:F2}", proc_filt_delay));
				}
				for (int i = 0; i < q.SI; ++i) {
					double phase = (0.017453293 * ((double)i / (double)q.SI * proc_filt_delay));
					double r = gp.rows_real[row_id, i];
					double im = gp.rows_imag[row_id, i];
					gp.rows_real[row_id, i] = (float)((double)r * Math.Cos(phase) + im * Math.Sin(phase));
					gp.rows_imag[row_id, i] = (float)((double)r * Math.Sin(phase) - im * Math.Cos(phase));
				}
			}

			return;
		}

		public static void rev_data(int row_id, global_par gp, data_par q, data_par q_ind) {
			if (row_id < 0) {
				// Reverses the order of the first SI points in place. With an odd SI, the middle
				// point stays where it is.
				for (int i = 0; i < q.SI / 2; i++) {
					double temp = gp.data_array[i];
					gp.data_array[i] = gp.data_array[q.SI - 1 - i];
					gp.data_array[q.SI - 1 - i] = temp;

					temp = gp.i_data_array[i];
					gp.i_data_array[i] = gp.i_data_array[q.SI - 1 - i];
					gp.i_data_array[q.SI - 1 - i] = temp;
				}
			} else {
				for (int i = 0; i < q.SI / 2; i++) {
					float temp = gp.rows_real[row_id, i];
					gp.rows_real[row_id, i] = gp.rows_real[row_id, q.SI - 1 - i];
					gp.rows_real[row_id, q.SI - 1 - i] = temp;

					temp = gp.rows_imag[row_id, i];
					gp.rows_imag[row_id, i] = gp.rows_imag[row_id, q.SI - 1 - i];
					gp.rows_imag[row_id, q.SI - 1 - i] = temp;
				}
			}
		}

		public static void extract_data(double[] proc_buffer, double[] reals, double[] imag, int SI, int aq_mode) {
			// Swaps the two halves so that bin 0 lands at the centre. With SI=8, reals[4] gets bin
			// 0 (buffer[0]) and reals[0] gets bin 4 (buffer[8]).
			if ((aq_mode == 0) || (aq_mode == 2) || (aq_mode == 3)) {
				for (int i = SI / 2; i < SI; ++i) {
					reals[i] = proc_buffer[2 * (i - (SI / 2))];
				}

				for (int i = 0; i < (SI / 2); ++i) {
					reals[i] = proc_buffer[2 * (i + (SI / 2))];
				}

				for (int i = SI / 2; i < SI; ++i) {
					imag[i] = proc_buffer[2 * (i - (SI / 2)) + 1];
				}

				for (int i = 0; i < (SI / 2); ++i) {
					imag[i] = proc_buffer[2 * (i + (SI / 2)) + 1];
				}
			} else if (aq_mode == 1) {
				// Of the 2*SI transformed pairs, only the first SI are taken, in reverse order.
				// i=0 reads pair SI-1 and i=SI-1 reads pair 0.
				for (int i = 0; i < SI; ++i) {
					reals[i] = proc_buffer[2 * SI - 1 - (2 * i + 1)];
					imag[i] = proc_buffer[2 * SI - 1 - 2 * i];
				}
			}
		}

		public static void do_fp_and_bias(global_par gp, data_par p, data_par q) {
			// scale first 2 proc_buffer elements for complex data
			// scale only first element (first pt) for real data

			gp.proc_buffer[0] = gp.proc_buffer[0] * p.fcor;

			if ((q.aq_mode == 0) || (q.aq_mode == 2) || (q.aq_mode == 3)) {
				gp.proc_buffer[1] = gp.proc_buffer[1] * p.fcor;
			}

			// q records the factor that was applied, and fid_bias is recorded the same way below.
			q.fcor = p.fcor;

			if (p.fid_bias) {
				double B_real = 0;
				double B_imag = 0;
				double M_real = 0;
				double M_imag = 0;
				int n_bias = 0;

				// The offset is the mean of the last eighth of the signal. i2 is rounded up to an
				// even index so it starts on a real slot. Example: td_eff=1000 gives i2=875,
				// rounded to 876, which averages 62 complex points.
				int i2 = gp.td_eff - gp.td_eff / 8;
				if ((i2 % 2) != 0) ++i2;

				for (int i = i2; i < gp.td_eff; i += 2) {
					B_real += gp.proc_buffer[i];
					B_imag += gp.proc_buffer[i + 1];
					++n_bias;
				}

				M_real = B_real / n_bias;
				M_imag = B_imag / n_bias;

				// The complex mean is subtracted from every pair in td_eff, including the scaled
				// first point.
				for (int i = 0; i < gp.td_eff; i += 2) {
					gp.proc_buffer[i] = gp.proc_buffer[i] - M_real;
					gp.proc_buffer[i + 1] = gp.proc_buffer[i + 1] - M_imag;
				}

				q.fid_bias = p.fid_bias;
			}
		}
		//#################################################//
		// 	Function: load_fid
		//	Loads a 1 dimensional fid from the data file

		public static bool load_fid(global_par gp, data_par p, data_par q) {
			int retval = -1;
			int tgt_i;

			// get the FID
			if (q.data_type == 1) {
				// Each loader returns a count. A result of zero or less, or a data_type with no
				// branch here, leaves retval non-positive, and the load fails.
				retval = file_util.get_varian_fid(q.data_path, gp, q);
			} else if (q.data_type == 0) {
				if (q.DTYPA == 2) {
					retval = file_util.get_double_fid(q.data_path, q, gp);
				} else {
					retval = file_util.get_fid(q.data_path, q, gp); // normal fid
				}
			} else if (q.data_type == 4) {
				// data_type 4 uses a signal already held in gp.fid and only checks its length.
				if (gp.fid != null) retval = gp.fid.Length;
			} else if (q.data_type == 7) {
				retval = file_util.get_cdff_type_2_fid(q.data_path, gp.vblock, gp, q);
			} else if (q.data_type == 5) {
				retval = Simpson.read_simp_fid(q.data_path, gp, p, q);

			} else if (q.data_type == 2) {
				retval = jdf_util.get_jdf_fid_1D(q.data_path, gp, q);
			} else if (q.data_type == 8) {
				retval = file_util_Magritek.get_fid(q.data_path, q, gp);
			}

			if (retval <= 0) {
				util.show_and_log("cannot load FID");
				return false;
			}

			// The buffer is freed and then reallocated. aq_mode 1 gets 4*SI values so that do_fft
			// has room to spread the real points into pairs.
			util.free_proc_buffer(gp);

			// alloc proc buffer
			if (q.aq_mode == 0 || q.aq_mode == 2 || q.aq_mode == 3) {
				util.alloc_proc_buffer(2 * p.SI, gp); // complex buffer
			} else if (q.aq_mode == 1)
				util.alloc_proc_buffer(4 * p.SI, gp);

			// zero proc buffer
			// left_shift removes points at the beginning of the sampled data;
			// a negative value adds points at the start.

			int left_shift;

			if (q.aq_mode == 0 || q.aq_mode == 2 || q.aq_mode == 3) {
				if ((p.left_shift % 2) != 0) {
					// An odd shift for complex data only raises a warning. Loading continues,
					// which swaps the real and imaginary roles.
					util.show_and_log("For complex data, left or right shift value should be even");
				}
			}

			left_shift = p.left_shift;
			util.zero_proc_buffer(gp);

			// td_eff = min(TD, 2*SI), so values beyond the buffer's complex capacity are dropped.
			if (q.TD <= 2 * p.SI) {
				gp.td_eff = (int)q.TD;
			} else {
				gp.td_eff = 2 * p.SI; // SI is SImax
			}

			// Slots that are not copied keep the zeros written by zero_proc_buffer. Example:
			// left_shift=-2 with td_eff=10 fills slots 2..9 from fid[0..7], leaving two leading
			// zeros.
			if (left_shift >= 0) {
				for (tgt_i = 0; tgt_i < gp.td_eff - left_shift; ++tgt_i) {
					gp.proc_buffer[tgt_i] = gp.fid[tgt_i + left_shift];
				}
			} else if (left_shift < 0) {
				for (tgt_i = 0; tgt_i - left_shift < gp.td_eff; ++tgt_i) {
					gp.proc_buffer[tgt_i - left_shift] = gp.fid[tgt_i];
				}
			}

			if (q.data_type == 1 || q.data_type == 3 || q.data_type == 2 || p.REVERSE) {
				// No 0.5 multiplication for i=0
				for (tgt_i = 1; tgt_i < gp.td_eff; tgt_i += 2) {
					// Negating every imaginary slot conjugates the signal, which mirrors the
					// frequency axis of the spectrum.
					gp.proc_buffer[tgt_i] = -gp.proc_buffer[tgt_i];
				}
			}

			// Magic Angle Phase Sensitive
			if (q.aq_mode == 1) {
				// Negating slots 1 and 2 of each group of four gives a sign pattern of +, -, -, +
				// over the real points.
				for (tgt_i = 0; tgt_i < gp.td_eff; tgt_i += 4) {
					gp.proc_buffer[tgt_i + 1] = -gp.proc_buffer[tgt_i + 1];
					gp.proc_buffer[tgt_i + 2] = -gp.proc_buffer[tgt_i + 2];
				}
			}

			// alloc_proc moved down here because td_effective is used in the line above
			util.free_proc(gp);
			// alloc_proc sizes the real and imaginary arrays and is called only after td_eff has
			// been set above.
			util.alloc_proc(gp, p, q); // reals, imag

			q.left_shift = p.left_shift;

			return true;
		}

		public static void circular_ls(global_par gp, data_par p, data_par q) {
			int i, j;
			// Rotates the first td_eff values left by p.cls, which is expected to lie between 0
			// and td_eff. Example: with cls=2, [a,b,c,d,e,f] becomes [c,d,e,f,a,b]. The copy keeps
			// the wrapped values from being overwritten before they are moved.
			double[] temp_buf = new double[gp.td_eff];

			for (i = 0; i < gp.td_eff; ++i) {
				temp_buf[i] = gp.proc_buffer[i];
			}

			for (i = 0; i < gp.td_eff - p.cls; ++i) {
				gp.proc_buffer[i] = temp_buf[i + p.cls];
			}

			j = 0;
			for (i = gp.td_eff - p.cls; i < gp.td_eff; ++i) {
				gp.proc_buffer[i] = temp_buf[j];
				j++;
			}

			q.cls = p.cls;
		}
	}
}
