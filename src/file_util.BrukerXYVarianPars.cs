/*
 * Reads raw serial data and text parameter files for multidimensional spectra. get_ser_buffer
 * loads a whole binary file into gp.ser_buffer, and get_ser_XY_321 then slices one plane of a
 * three-dimensional set out of that buffer into gp.ser as 32-bit integers, swapping byte order
 * when needed. check_mode_varian and get_varian_pars scan a text file in which each parameter name
 * line is followed by a value line. They derive the dimensionality and fill the data_par objects
 * with frequencies, widths, offsets, sizes and processing defaults. get_ser_XY_321 needs
 * gp.ser_buffer loaded and q.TD, q_f1.TD and q_f2.TD set first; get_varian_pars sets those sizes.
 */
using System;
using System.IO;
using System.Globalization;
using System.Windows.Forms;

namespace SpinWorks
{
	internal static partial class file_util
	{

		//get_ser_XY for case where dimensions are 3 x 2 x 1 (e.g. HNcaCO)
		public static int get_ser_XY_321(int plane, global_par gp, data_par q, data_par q_f1, data_par q_f2) {
			// Copies q_f2.TD rows of one plane into gp.ser[row, point], row by row. Returns the
			// number of bytes read, or fewer if a read or copy fails partway.
			int size = gp.ser_buffer.Length;
			// Bytes per row, assuming the buffer holds exactly q_f1.TD * q_f2.TD rows. Example:
			// 4,194,304 bytes with TD1 = 64 and TD2 = 32 gives 2048 bytes, that is 512 integers
			// per row.
			int block_size = size/(q_f1.TD*q_f2.TD);
			// Each plane spans q_f2.TD rows, so with the numbers above plane 3 starts at 3 * 2048
			// * 32 = 196,608 bytes.
			int offset = plane*block_size*q_f2.TD;
			int pos_count = 0;
			int i, j;
			byte[] buf = new byte[4];
			bool finished = false;

			if(gp.log_on) {
				util.log_error(String.Format("get_ser_XY_321(): ser_buffer length = {0}   block_size = {1}", size, block_size));
				}

			// Holds one row of decoded integers and is reused for every row of the plane.
			int[] i_block = new int[block_size/4];

			if(gp.log_on) {
				util.log_error(String.Format("get_XY_321(): plane = {0}  offset = {1}", plane, offset));
				}
			
			for (i=0; i < q_f2.TD; i++) {
				// Reads four bytes per integer. An offset past the end of the buffer throws, which
				// stops the whole plane and leaves pos_count at the bytes read so far.
				for (j = 0; j < block_size/4; j++) {
					try {
						buf[0] = gp.ser_buffer[offset];
						buf[1] = gp.ser_buffer[offset+1];
						buf[2] = gp.ser_buffer[offset+2];
						buf[3] = gp.ser_buffer[offset+3];
						pos_count += 4;
						offset += 4;
						// The swap happens only when the file's order differs from the machine's,
						// so matching orders pass through untouched.
						if(q.BYTORDA == 1 && !SW_main.BIG_ENDIAN) {	// big-endian at 1, little at 0
							rev_bytes(buf, 0);
						} else if(q.BYTORDA == 0 && SW_main.BIG_ENDIAN) {
							rev_bytes(buf, 0);
						}
						i_block[j] = BitConverter.ToInt32(buf, 0);
					} catch(Exception ee) {
						MessageBox.Show(String.Format("{0}\n SER size less than TD * TD1 *TD2 ???", ee.Message), "SpinWorks 4", 
						                MessageBoxButtons.OK, MessageBoxIcon.Error);
						finished = true;
						util.log_error("get_ser_XY: size error " + ee.Message);
						break;
						}
					}		// end of j
				// Copies q.TD points from the row. If q.TD is larger than the number of integers
				// in a row, the index throws and the error is reported as a corrupt file.
				try {
					for(j = 0; j < q.TD; j++) {
						gp.ser[i, j] = i_block[j];
						}
					} catch(Exception eee) {
						MessageBox.Show(String.Format("ser file corrupt??? {0}", eee.Message), "SpinWorks 4", 
						                MessageBoxButtons.OK, MessageBoxIcon.Error);
						finished = true;
						util.log_error("get_ser: file corrupt?? " + eee.Message);
						break;
						}
				// The inner breaks leave only the j loops, so this flag is what ends the row loop
				// after an error.
				if(finished) { break; }
				}							// end of i
			
			if(gp.log_on) {
				util.log_error(String.Format("get_ser_XY (321) bytes read = {0}", pos_count));
				}
			if(gp.log_on) {
				// Logs the first four rows and their first four points as pairs. This needs gp.ser
				// to be at least 4 by 4.
				for(i = 0; i < 4; i++) {
					for(j = 0; j < 4; j += 2) {
						util.log_error(String.Format("  plane = {0}   i = {1}  j = {2}   data = {3}   ,   {4}",
						               plane, i, j, gp.ser[i, j], gp.ser[i, j+1]));
						}
					}
				}
			return pos_count;
			
			}			// end of get_ser_XY_321

		/// <summary>
		/// Returns the number of bytes now in gp.ser_buffer, or -1 after showing and logging any
		/// failure to stat, open or read the file.
		/// </summary>
		public static int get_ser_buffer(string file_name, global_par gp) {
			FileStream fs;
			FileInfo fi;
			try {
				fi = new FileInfo(file_name);
				// gp.ser_buffer is replaced here, before the open, so a failed open leaves it as an
				// empty buffer the size of the file rather than the earlier data. The length of a
				// missing file throws, and is reported as the info error.
				gp.ser_buffer = new byte[fi.Length];
				}
			catch(Exception e) {
				MessageBox.Show(String.Format("can't get ser file info \n{0}  \n{1}", e.Message, file_name), "SpinWorks 4", 
				                MessageBoxButtons.OK, MessageBoxIcon.Error);
				util.log_error("get_ser: can't get info: " + file_name + e.Message);
				return -1;
				}
			
			try {
				fs = new FileStream(file_name, FileMode.Open, FileAccess.Read);
				}
			catch(Exception e) {
				MessageBox.Show(String.Format("can't open ser file \n{0}  \n{1}", e.Message, file_name), "SpinWorks 4", 
				                MessageBoxButtons.OK, MessageBoxIcon.Error);
				util.log_error("get_ser: can't open: " + file_name + e.Message);
				return -1;
				}
			// The whole file is read in one call, so the buffer length equals the file length when
			// the read succeeds.
			BinaryReader br = new BinaryReader(fs);
			try {
				gp.ser_buffer = br.ReadBytes((int) fi.Length);
				}
			catch(Exception e) {
				MessageBox.Show(String.Format("can't read ser file \n{0}  \n{1}", e.Message, file_name), "SpinWorks 4", 
				                MessageBoxButtons.OK, MessageBoxIcon.Error);
				util.log_error("get_ser_buffer: can't read: " + file_name + e.Message);
				return -1;
				}
			fs.Close();
			br.Close();
			return gp.ser_buffer.Length;
			}			// end of get_ser_buffer
		
		/// <summary>
		/// Returns 3 when sw1, sw2 and ni2 are all positive, 2 when sw1 and ni are positive and ni2
		/// is zero, and 1 otherwise, including when none of them are found. Returns -1 if the file
		/// cannot be opened.
		/// </summary>
		public static int check_mode_varian(string FileName) {
			string str_line;
			char [] delimiters = {' ', '='};
			string[] parts;
			double sw1 = 0.0;
			double sw2 = 0.0;
			int ni = 0, ni2 = 0;
			
			// Parsing with an explicit '.' decimal separator keeps numbers like 6000.5 readable
			// whatever the current culture is.
			NumberFormatInfo provider = new NumberFormatInfo();
			provider.NumberDecimalSeparator = ".";
			
			StreamReader sr;
			try {
				sr = new StreamReader(@FileName);
				}
			catch(Exception e) {
				util.show_and_log("check_mode_varian():  " + FileName, e.Message);
				return -1;
				}
			
			while((str_line = sr.ReadLine()) != null) {
				// Splitting on spaces and '=' with empty entries removed turns a name line into
				// the name at parts[0]. On the value line that follows, the value sits at
				// parts[1].
				parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
				try {
					// String equality is exact, so "sw1" does not match "sw" or "sw2". A match
					// reads the next line as the value, so that value line is consumed and never
					// tested as a name.
					if(Object.Equals(parts[0], "sw1")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						sw1 = Convert.ToDouble(parts[1], provider);
						}
					}
				catch(Exception e) {
					util.show_and_log("check_mode_varian():  " + str_line, e.Message);
					}
				try {
					// Once a match has replaced parts with the value line, this and later tests
					// see the value line's first token instead of a name. In practice at most one
					// parameter is taken from each name line.
					if(Object.Equals(parts[0], "sw2")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						sw2 = Convert.ToDouble(parts[1], provider);
						}
					}
				catch(Exception e) {
					util.show_and_log("check_mode_varian():  " + str_line + e.Message);
					}
				try {
					if(Object.Equals(parts[0], "ni")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						ni = Convert.ToInt32(parts[1], provider);
						}
					}
				catch(Exception e) {
					util.show_and_log("check_mode_varian():  " + str_line + e.Message);
					}
				try {
					if(Object.Equals(parts[0], "ni2")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						ni2 = Convert.ToInt32(parts[1], provider);
						}
					}
				catch(Exception e) {
					util.show_and_log("check_mode_varian():  " + str_line + e.Message);
					}
				}
			sr.Close();
			// A value that fails to parse stays 0.0 or 0, which pushes the result toward the lower
			// dimension.
			if(sw1 > 0.0 && sw2 > 0.0 && ni2 > 0) { return 3; }
			if(sw1 > 0.0 && ni > 0 && ni2 == 0) { return 2; }
			return 1;
			}			// end of check_mode_varian
		
		/// <summary>
		/// Fills p, q and their F1 and F2 companions from a parameter file. Returns false only when
		/// the file cannot be opened; a value that fails to parse is reported and keeps its
		/// default.
		/// </summary>
		public static bool get_varian_pars(string file_name, data_par p, data_par p_f1, data_par p_f2, 
		                                   data_par q, data_par q_f1, data_par q_f2) {
			string str_line;
			char [] delimiters = {' ', '='};
			string[] parts;
			string axis = "undefined";
			string f1coef = String.Empty; ;
			bool detect_flag = false;
			double rfl = 0.0, rfp = 0.0;
			// These defaults are what the frequency and width arithmetic below uses when the file
			// lacks the matching entry.
			double reffreq = 500.0, reffreq1 = 500.0, reffreq2 = 500.0;
			int ni = 0, ni2 = 0;
			double sw1 = 0.0, sw2 = 0.0;
			double rfl1 = 0.0, rfp1 = 0.0;
			double rfl2 = 0.0, rfp2 = 0.0;
			string pulse_sequence = "undefined";
			double rp = 0.0, lp = 0.0;
			// sw holds the direct-dimension width in Hz. Exact matching keeps it apart from sw1
			// and sw2.
			double sw_f2 = 500.0;
			
			NumberFormatInfo provider = new NumberFormatInfo();
			provider.NumberDecimalSeparator = ".";
			
			StreamReader sr;
			try {
				sr = new StreamReader(@file_name);
				}
			catch(Exception e) {
				util.show_and_log("get_varian_pars():  " + file_name, e.Message);
				return false;
				}
			
			while((str_line = sr.ReadLine()) != null) {
				parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
				try {
					if(Object.Equals(parts[0], "sfrq")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						reffreq = Convert.ToDouble(parts[1], provider);
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "dfrq")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						reffreq1 = Convert.ToDouble(parts[1], provider);
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "dfrq2")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						reffreq2 = Convert.ToDouble(parts[1], provider);
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "tn")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						q.NUC1 = parts[1];
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "np")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						// np sets the direct size in both q and p.
						q.TD = Convert.ToInt32(parts[1]);
						p.TD = q.TD;
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "ni")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						ni = Convert.ToInt32(parts[1]);
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "ni2")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						ni2 = Convert.ToInt32(parts[1]);
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "ct")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						q.NS = Convert.ToInt32(parts[1]);
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "fn")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						// The same value is copied into both the p and q objects, here and for fn1
						// and fn2 below.
						p.SI = Convert.ToInt32(parts[1]);
						q.SI = p.SI;
					}
				}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "fn1")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						q_f1.SI = Convert.ToInt32(parts[1]);
						p_f1.SI = q_f1.SI;
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "fn2")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						q_f2.SI = Convert.ToInt32(parts[1]);
						p_f2.SI = q_f2.SI;
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "sw")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						sw_f2 = Convert.ToDouble(parts[1], provider);
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "sw1")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						sw1 = Convert.ToDouble(parts[1], provider);
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "sw2")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						sw2 = Convert.ToDouble(parts[1], provider);
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "rfp")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						rfp = Convert.ToDouble(parts[1], provider);
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "rfp1")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						rfp1 = Convert.ToDouble(parts[1], provider);
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "rfp2")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						rfp2 = Convert.ToDouble(parts[1], provider);
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "rfl")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						rfl = Convert.ToDouble(parts[1], provider);
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "rfl1")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						rfl1 = Convert.ToDouble(parts[1], provider);
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "rfl2")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						rfl2 = Convert.ToDouble(parts[1], provider);
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "axis")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						axis = parts[1];
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "seqfil")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						pulse_sequence = parts[1];
						q.pulse_sequence = pulse_sequence;
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "rp")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						rp = Convert.ToDouble(parts[1], provider);
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "lp")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						lp = Convert.ToDouble(parts[1], provider);
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "lb")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						p.LB = Convert.ToDouble(parts[1], provider);
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					// The value line is read and dropped, so it is not scanned as a name line.
					if(Object.Equals(parts[0], "phase")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						}
					}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "f1coef")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						for(int i = 1; i < parts.Length; i++) {
							f1coef += parts[i];
							}
						f1coef = f1coef.TrimStart(new char [] {'"'});
						f1coef = f1coef.TrimEnd(new char [] {'"'});
						if(SW_main.gp.log_on)  {
							util.show_and_log("Varian/Agilent f1coef = " + f1coef);
						}
					}
				}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}
				try {
					if(Object.Equals(parts[0], "array")) {
						str_line = sr.ReadLine();
						parts = str_line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						// The order of the two names in the array value picks 1 or 2 for
						// q.varian_array. Any other order leaves q.varian_array unchanged.
						if(parts[1].Contains("phase,phase2")) {
							q.varian_array = 1;
						} else if (parts[1].Contains("phase2,phase")) {
							q.varian_array = 2;
						}
					}
				}
				catch(Exception e) {
					util.show_and_log("get_varian_pars():  " + str_line, e.Message);
					}

				}		// end of while
			
			//Automatic detection mode:
			
			// GNCA_co
			if(pulse_sequence.Contains("ghn_co") && q.data_mode == 2) {
				// Sets window, shift and per-dimension MC2 and REVERSE values for this sequence.
				// The following blocks do the same for their own sequences.
				p.WDW = p_f1.WDW = p_f2.WDW = 4;
				p.WDW = 4;
				p.PH_mod = 1;
				p.ssb = p_f1.ssb = p_f2.ssb = 90.0;
				p_f2.PHC0 = -90.0;
				p_f2.PH_mod = 1;
				p_f2.MC2 = 5;
				p_f1.MC2 = 3;
				p.filter_type = 2;
				p_f1.REVERSE = true;
				detect_flag = true;
				}

			// gnoesyChsqc
			else if(pulse_sequence.Contains("gnoesyChsqc") && q.data_mode == 2) {
				p.WDW = p_f1.WDW = p_f2.WDW = 4;
				p.WDW = 4;
				p.PH_mod = 1;
				p.ssb = p_f1.ssb = p_f2.ssb = 90.0;
				p_f2.MC2 = 3;
				p_f1.MC2 = 3;
				p_f2.REVERSE = true;
				p_f1.REVERSE = true;
				p.filter_type = 2;
				detect_flag = true;
				}

			// gnoesyNhsqc
			else if(pulse_sequence.Contains("gnoesyNhsqc") && q.data_mode == 2) {
				p.WDW = p_f1.WDW = p_f2.WDW = 4;
				p.WDW = 4;
				p.PH_mod = 1;
				p_f2.PHC0 = -90.0;
				p_f2.PH_mod = 1;
				p.ssb = p_f1.ssb = p_f2.ssb = 90.0;
				p_f2.MC2 = 3;
				p_f1.MC2 = 3;
				p_f1.REVERSE = true;
				p.filter_type = 2;
				detect_flag = true;
				}

			// The two-dimensional cases are chosen by the exact joined coefficient string and run
			// only when no three-dimensional case matched.
			if(!detect_flag) {
				if(Object.Equals(f1coef, "100000-10") && q.data_mode == 1) {
					p_f1.MC2 = 3;
					p_f1.REVERSE = true;
					p_f1.WDW = 4;
					p.WDW = 4;
					p_f1.ssb = 90.0;
					p.ssb = 90.0;
					p_f1.PHC0 = 0.0;
					p_f1.PHC1 = 0.0;
					p_f1.PH_mod = 1;
					p.PH_mod = 1;
					detect_flag = true;
					}
				else if(Object.Equals(f1coef, "1001") || f1coef.Length < 4) {
					if(q.data_mode == 1) {
						p_f1.MC2 = 0;
						p_f1.WDW = 3;
						p.WDW = 3;
						// Only the two exact casings are tested, so a sequence name in mixed case
						// gets a shift of 0.
						if(pulse_sequence.Contains("HMBC") || pulse_sequence.Contains("hmbc")) {
							p_f1.ssb = 45;
							p.ssb = 45;
						} else {
							p_f1.ssb = 0.0;
							p.ssb = 0.0;
						}
						p_f1.PH_mod = 2;
						p.PH_mod = 0;
						p_f1.REVERSE = false;
						detect_flag = true;
						}
					}
				else if(Object.Equals(f1coef, "1010010-1") && q.data_mode == 1) {
					p_f1.WDW = 4;
					p.WDW = 4;
					p_f1.ssb = 90.0;
					p.ssb = 90.0;
					p_f1.REVERSE = true;
					p_f1.PHC0 = 0.0;
					p_f1.PHC1 = 0.0;
					p_f1.PH_mod = 1;
					p.PH_mod = 1;
					p_f1.MC2 = 5;
					detect_flag = true;
					}
				else if(Object.Equals(f1coef, "10-100101") && q.data_mode == 1) {
					p_f1.WDW = 4;
					p.WDW = 4;
					p_f1.ssb = 90.0;
					p.ssb = 90.0;
					p_f1.REVERSE = true;
					p_f1.PHC0 = 90.0;
					p_f1.PHC1 = 0.0;
					p_f1.MC2 = 5;
					p_f1.PH_mod = 1;
					p.PH_mod = 1;
					detect_flag = true;
					}
					else if(Object.Equals(f1coef, "10-100-10-1") && q.data_mode == 1) {
						p_f1.WDW = 4;
						p.WDW = 4;
						p_f1.ssb = 90.0;
						p.ssb = 90.0;
						p_f1.PH_mod = 0;
						p.PH_mod = 0;
						p_f1.PHC0 = -90.0;
						p_f1.PHC1 = 0.0;
						p_f1.MC2 = 5;
						p_f1.PH_mod = 1;
						p.PH_mod = 1;
						detect_flag = true;
					}
				}

			// Only two-dimensional data gets this warning. The settings that did not match keep
			// the values they held before.
			if(q.data_mode == 1) {
				if(!detect_flag) {
					MessageBox.Show("Cannot determine F1 detection mode, must be set manually");
					util.log_error("Cannot determine F1 detection mode, must be set manually");
					}
				}

			// set up some parameters for Bruker that consolidate:
			q.SFO1 = reffreq;
			q.SFO2 = reffreq1;
			q.SFO3 = reffreq2;
			
			// Removing the quotes and padding to three characters guarantees that axis[1] and
			// axis[2] exist. Example: "pd" becomes "pd ", so F1 takes dfrq and F2 keeps its
			// earlier SFO1.
			axis = axis.TrimStart(new char [] {'"'});
			axis = axis.TrimEnd(new char [] {'"'});
			axis = axis.PadRight(3);
			// Character 1 picks the F1 reference: p for sfrq, d or 1 for dfrq, 2 for dfrq2. Any
			// other character leaves q_f1.SFO1 as it was.
			if(axis[1] == 'p')	{					/* direct F1 axis				*/
				q_f1.SFO1 = reffreq;
			} else if(axis[1] == 'd' || axis[1] == '1') {
				q_f1.SFO1 = reffreq1;
			} else if(axis[1] == '2') {
				q_f1.SFO1 = reffreq2;
			}
			if(axis[2] == 'p') {
				q_f2.SFO1 = reffreq;
			} else if(axis[2] == 'd' || axis[2] == '1') {
				q_f2.SFO1 = reffreq1;
			} else if(axis[2] == '2') {
				q_f2.SFO1 = reffreq2;
			}
			
			// Hz per point is the width over the size. q.SI is not checked, so a zero size gives
			// infinity in double arithmetic instead of an exception.
			q.hzperpt = sw_f2/(double) q.SI;
			if(q_f1.SI != 0) {
				q_f1.hzperpt = sw1/q_f1.SI;
			}
			if(q_f2.SI != 0) {
				q_f2.hzperpt = sw2/(double) q_f2.SI;
			}
			
			// Offsets are in Hz. Example: sw = 6000, rfl = 3000 and rfp = 2000 give -3000 + 2000 +
			// 6000 = 5000 Hz.
			q.offset = -rfl + rfp + sw_f2;
			q_f1.offset = -rfl1 + rfp1 + sw1;
			q_f2.offset = -rfl2 + rfp2 + sw2;
			// The same numbers with sfrq = 500.13 give (3000 - 3000 + 2000) / 1e6 = 0.002 MHz, so
			// SF = 500.128.
			q.SF = reffreq - ((sw_f2/2.0 - rfl + rfp)/1000000.0);
			p.SF = q.SF;
			if(axis[1] == 'p') {
				q_f1.SF = reffreq - ((sw1/2.0 - rfl1 + rfp1)/1000000.0);
			} else if(axis[1] == 'd' || axis[1] == '1') {
				q_f1.SF = reffreq1 - ((sw1/2.0 - rfl1 + rfp1)/1000000.0);
				} else if(axis[1] == '2') {
					q_f1.SF = reffreq2 - ((sw1/2.0 - rfl1 + rfp1)/1000000.0);
				} else {
					q_f1.SF = q.SF;
			}
			p_f1.SF = q_f1.SF;
			if(axis[2] == 'p') {
				q_f2.SF = reffreq - ((sw2/2.0 - rfl2 + rfp2)/1000000.0);
			} else if(axis[2] == 'd' || axis[2] == '1') {
				q_f2.SF = reffreq1 - ((sw2/2.0 - rfl2 + rfp2)/1000000.0);
				} else if(axis[2] == '2') {
					q_f2.SF = reffreq2 - ((sw2/2.0 - rfl2 + rfp2)/1000000.0);
				} else {
					q_f2.SF = q.SF;
			}	
			
			p_f2.SF = q_f2.SF;
			// q.OFFSET and p.SW are divided by p.SFO1, which this method does not assign, so they
			// depend on what p already holds.
			q.OFFSET = (float) (q.offset/p.SFO1);
			p.OFFSET = q.OFFSET;
			// The 0.1 guard skips the division when the axis letter left SFO1 unset or zero.
			// OFFSET and SW then keep their earlier values.
			if(q_f1.SFO1 > 0.1) {
				q_f1.OFFSET = (float)(q_f1.offset/q_f1.SFO1);
				p_f1.OFFSET = q_f1.OFFSET;
				}
			if(q_f2.SFO1 > 0.1) {
				q_f2.OFFSET = (float)(q_f2.offset/q_f2.SFO1);
				p_f2.OFFSET = q_f2.OFFSET;
				}
			p.SW = (sw_f2/p.SFO1);
			q.SW = (sw_f2/q.SFO1);
			if(q_f1.SFO1 > 0.1) {
				q_f1.SW = (sw1/q_f1.SFO1);
				}
			if(q_f2.SFO1 > 0.1) {
				q_f2.SW = (sw2/q_f2.SFO1);
				}

			// The file's rp and lp are stored with their sign inverted.
			p.PHC0 = -rp;
			p.PHC1 = -lp;
		
			// In two-dimensional data F1 holds two points per increment unless MC2 is 0. Example:
			// ni = 128 gives TD = 256, or 128 when MC2 is 0. Three-dimensional data always doubles
			// both indirect sizes.
			if(q.data_mode == 1) {
				if(p_f1.MC2 == 0) {
					q_f1.TD = ni;
				} else {
					q_f1.TD = ni * 2;
				}
			} else if (q.data_mode == 2) {
				q_f1.TD = ni * 2;
				q_f2.TD = ni2 * 2;
			}
			
			q.aq_mode = 0;
			// The byte order and acquisition mode are fixed here rather than read from the file.
			q.BYTORDP = 1;
		
			if(SW_main.gp.log_on) {
				util.log_error(String.Format("get_varian_pars({0}): SFO1 = {1:F7}", file_name, q.SFO1));
				util.log_error(String.Format("get_varian_pars({0}): SFO2 = {1:F7}", file_name, q.SFO2));
				util.log_error(String.Format("get_varian_pars({0}): SFO3 = {1:F7}", file_name, q.SFO3));
				util.log_error(String.Format("get_varian_pars({0}): SF in direct, F1,   F2 = {1:F7}  {2:F7}  {3:F7}",
				                             	file_name, q.SF, q_f1.SF, q_f2.SF));
				util.log_error(String.Format("get_varian_pars({0}): SW in direct, F1,   F2 = {1:F3}  {2:F3}  {3:F3}",
				                             	file_name, q.SW, q_f1.SW, q_f2.SW));
				util.log_error("get_varian_pars(): " + pulse_sequence);
				}
			
			// SW * SFO1 is sw in Hz, so with sw = 6000 the dwell time is 1/6000, about 1.667e-4.
			q.dwell = 1.0/(q.SW * q.SFO1);
			sr.Close();
			return true;			// return true
			}			// end of get_varian_pars

		}
	}
