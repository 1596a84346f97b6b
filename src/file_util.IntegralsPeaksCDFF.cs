/*
 * Saves and restores integral regions and peak lists as plain-text files in the dataset's data
 * folder, deletes processed 1D/2D result files, and loads CDFF binary files by reading header
 * fields and float samples at fixed byte offsets. The integral and peak readers and writers share
 * gp.integrals/gp.n_integrals and gp.peaks/gp.n_peaks: writers skip entries marked with a large
 * negative sentinel, and readers reset the count and refill it from the file. Among the CDFF
 * loaders, get_cdff_type_2_pars must run first, because it sets q.TD, q.SI and q_f1.TD, which the
 * fid, ser and spect readers use for buffer sizes and block offsets. Numbers are read back with
 * '.' as the decimal separator.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks {
	
	static partial class file_util {

		/// <summary>
		/// Paths are built by appending the file name straight onto q.data_folder, so the folder
		/// string must already end with a separator. FileInfo.Delete does nothing for a missing
		/// file, so absent files are not errors. All eight deletes share one try block, so a
		/// failure on one file (for example access denied) skips every file after it.
		/// </summary>
		public static void delete_proc(data_par q) {

			FileInfo DataFileInfo;
			
			String Path = String.Format("{0}1D_real", q.data_folder);
			String Path_i = String.Format("{0}1D_imag", q.data_folder);
			String ParPath = String.Format("{0}1D_par", q.data_folder);
			String Path_par = String.Format("{0}2D_par", q.data_folder);
			String Path_rr = String.Format("{0}2D_rr", q.data_folder);
			String Path_ri = String.Format("{0}2D_ri", q.data_folder);
			String Path_ir = String.Format("{0}2D_ir", q.data_folder);
			String Path_ii = String.Format("{0}2D_ii", q.data_folder);

			try {
				DataFileInfo = new FileInfo(Path);
				DataFileInfo.Delete();
				DataFileInfo = new FileInfo(Path_i);
				DataFileInfo.Delete();
				DataFileInfo = new FileInfo(ParPath);
				DataFileInfo.Delete();
				DataFileInfo = new FileInfo(Path_par);
				DataFileInfo.Delete();
				DataFileInfo = new FileInfo(Path_rr);
				DataFileInfo.Delete();
				DataFileInfo = new FileInfo(Path_ri);
				DataFileInfo.Delete();
				DataFileInfo = new FileInfo(Path_ir);
				DataFileInfo.Delete();
				DataFileInfo = new FileInfo(Path_ii);
				DataFileInfo.Delete();
			}
			catch (Exception ex) {
				util.show_and_log("delete_proc(): " + ex.Message);
			}
		}


		// save data in the global integral storage array 
		public static void save_1D_integ(global_par gp, data_par q) {

			// With no integrals the method returns before opening the file, so an existing
			// 1D_integ file is left as it is.
			if (gp.n_integrals < 1)
				return;
			
			int i = 0;
			StreamWriter sw;
			string sw_path = q.data_folder + "1D_integ";

			try {
				// This StreamWriter constructor overwrites any existing file rather than appending
				// to it.
				sw = new StreamWriter(sw_path);
			}
			catch (Exception ex) {
				util.show_and_log("save_1D_integ(): " + sw_path, ex.Message);
				return;
			}

			for (i = 0; i < gp.n_integrals; i++) {
				// Entries whose start is at or below -1e30 are treated as empty and are not
				// written. Bias and slope are kept to only one decimal, so a slope of -1.57 is
				// stored, and later read back, as -1.6.
				if (gp.integrals[i].start > -1e30) {
					sw.WriteLine(String.Format(SW_main.num_format, "{0:F3}  {1:F3}  {2:F1}  {3:F1}",
								gp.integrals[i].start,
								gp.integrals[i].end,
								gp.integrals[i].bias,
								gp.integrals[i].slope));
				}
			}
			// Close flushes the buffered text to disk; without it the file may stay empty or be
			// cut short.
			sw.Close();
		}


		// save data in the global integral storage array 
		public static void save_2D_integ(global_par gp, data_par q) {

			// Writes the same range fields as the 1D form plus the F1 range and a label, but not
			// bias or slope. A null label formats as nothing, leaving four fields. A label
			// containing a space or '=' splits into extra words, and read_2D_integ then drops the
			// line.
			if (gp.n_integrals < 1)
				return;

			int i = 0;
			StreamWriter sw;
			string sw_path = q.data_folder + "2D_integ";

			try {
				sw = new StreamWriter(sw_path);
			}
			catch (Exception ex) {
				util.show_and_log("save_2D_integ(): " + sw_path, ex.Message);
				return;
			}

			for (i = 0; i < gp.n_integrals; i++) {
				if (gp.integrals[i].start > -1e30) {
					sw.WriteLine(String.Format(SW_main.num_format, "{0:F3}  {1:F3}  {2:F3}  {3:F3}  {4}",
								gp.integrals[i].start,
								gp.integrals[i].end,
								gp.integrals[i].start_f1,
								gp.integrals[i].end_f1,
								gp.integrals[i].label));
				}
			}

			sw.Close();
		}

		// read in integral file 

		public static void read_1D_integ(global_par gp, data_par q) {
			// A missing file returns early and leaves gp.n_integrals and the array unchanged.
			// Otherwise each line longer than three characters is split on spaces and '='. Two
			// words give a range with zero bias and slope; four words set all fields; any other
			// count is ignored. For example, "7.261  7.100  0.4  -1.6" yields four words and sets
			// start, end, bias and slope.
			string Line;
			char[] seps = { ' ', '=' };
			string[] words;

			string integpath = String.Format("{0}1D_integ", q.data_folder);

			FileInfo IntegFileInfo = new FileInfo(integpath);

			if (!IntegFileInfo.Exists) {
				return;
			}

			// A fresh NumberFormatInfo is culture-independent, so parsing does not follow the
			// user's locale.
			System.Globalization.NumberFormatInfo number_format = new System.Globalization.NumberFormatInfo();
			number_format.NumberDecimalSeparator = ".";

			StreamReader sr;

			try {
				sr = new StreamReader(integpath);
			}
			catch (Exception ex) {
				util.show_and_log("read_1D_integ(): " + integpath, ex.Message);
				return;
			}

			// The count is reset only after the file has opened, so a failed open keeps the
			// integrals already in memory.
			gp.n_integrals = 0;
			while ((Line = sr.ReadLine()) != null) {

				if (Line.Length > 3) {

					words = Line.Split(seps, StringSplitOptions.RemoveEmptyEntries);

					if (words.Length == 2) {

						try {
							// The slot is overwritten before parsing. If a conversion throws,
							// n_integrals is not advanced, so the next valid line reuses this
							// slot.
							gp.integrals[gp.n_integrals] = new integ_info();

							gp.integrals[gp.n_integrals].start = Convert.ToDouble(words[0], number_format);
							gp.integrals[gp.n_integrals].end = Convert.ToDouble(words[1], number_format);
							gp.integrals[gp.n_integrals].bias = 0;
							gp.integrals[gp.n_integrals].slope = 0;
							gp.n_integrals++;
						}
						catch (Exception ex) {
							util.show_and_log("read_1D_integ(): " + Line, ex.Message);
						}	
						
					}
					else if (words.Length == 4) {
						try {
							gp.integrals[gp.n_integrals] = new integ_info();

							gp.integrals[gp.n_integrals].start = Convert.ToDouble(words[0], number_format);
							gp.integrals[gp.n_integrals].end = Convert.ToDouble(words[1], number_format);
							gp.integrals[gp.n_integrals].bias = Convert.ToDouble(words[2], number_format);
							gp.integrals[gp.n_integrals].slope = Convert.ToDouble(words[3], number_format);
							gp.n_integrals++;
						}
						catch (Exception ex) {
							util.show_and_log("read_1D_integ(): " + Line, ex.Message);
						}	
					}

				}
			}

			sr.Close();
		}

		/// <summary>
		/// Unlike read_1D_integ, there is no existence check: a missing file fails in the
		/// StreamReader constructor, is reported, and leaves gp.n_integrals unchanged.
		/// </summary>
		public static void read_2D_integ(global_par gp, data_par q) {
			string Line;
			char[] seps = { ' ', '=' };
			string[] words;

			string integpath = String.Format("{0}2D_integ", q.data_folder);

			System.Globalization.NumberFormatInfo number_format = new System.Globalization.NumberFormatInfo();
			number_format.NumberDecimalSeparator = ".";

			StreamReader sr;

			try {
				sr = new StreamReader(integpath);
			}
			catch (Exception ex) {
				util.show_and_log(String.Format("cannot open: {0} {1}", integpath, ex.Message));
				return;
			}

			gp.n_integrals = 0;
			while ((Line = sr.ReadLine()) != null) {

				if (Line.Length > 3) {

					words = Line.Split(seps, StringSplitOptions.RemoveEmptyEntries);

					// Four words give the F2 and F1 ranges, and a fifth word becomes the label.
					// bias and slope are not assigned here.
					if (words.Length == 4 || words.Length == 5) {
						try {
							gp.integrals[gp.n_integrals] = new integ_info();

							gp.integrals[gp.n_integrals].start = Convert.ToDouble(words[0], number_format);
							gp.integrals[gp.n_integrals].end = Convert.ToDouble(words[1], number_format);
							gp.integrals[gp.n_integrals].start_f1 = Convert.ToDouble(words[2], number_format);
							gp.integrals[gp.n_integrals].end_f1 = Convert.ToDouble(words[3], number_format);
							if(words.Length == 5) gp.integrals[gp.n_integrals].label = words[4];
							gp.n_integrals++;
						}
						catch (Exception ex) {
							util.show_and_log(" read_2D_integ(): " + Line, ex.Message);
						}	
					}
				}
			}

			sr.Close();
		}

		// save peak data in the global peaks array 
		public static void save_2D_peaks(global_par gp, data_par q) {
			// Each peak becomes one record: a PEAK line (F2 frequency, F1 frequency, intensity,
			// label), then COSY, TOCSY, NOESY and HMBC lines listing that many stored values, then
			// a "#" line. Peaks whose freq is at or below -1e9 are skipped.
			if (gp.n_peaks < 1)
				return;

			int i = 0;
			StreamWriter sw;
			string sw_path = q.data_folder + "2D_peaks";

			try {
				sw = new StreamWriter(sw_path);
			}
			catch (Exception ex) {
				util.show_and_log("save_2D_peaks(): " + sw_path, ex.Message);
				return;
			}

			for (i = 0; i < gp.n_peaks; i++) {

				if (gp.peaks[i].freq > -1e9) {

					sw.WriteLine(String.Format(SW_main.num_format, "PEAK {0:F4}  {1:F4}  {2:F4} {3}",
								gp.peaks[i].freq,
								gp.peaks[i].freq_f1,
								gp.peaks[i].intensity,
								gp.peaks[i].label));

					// The keyword is written even when the list is empty. A bare "COSY " line
					// splits to one word, so read_2D_peaks adds no values for it. With two values
					// the line reads "COSY  3.12000  4.05000".
					sw.Write("COSY ");
					for (int j = 0; j < gp.peaks[i].n_cosy; j++) {
						sw.Write(String.Format(SW_main.num_format, " {0:F5}", gp.peaks[i].cosy[j]));
					}
					sw.WriteLine();

					sw.Write("TOCSY ");
					for (int j = 0; j < gp.peaks[i].n_tocsy; j++) {
						sw.Write(String.Format(SW_main.num_format, " {0:F5}", gp.peaks[i].tocsy[j]));
					}
					sw.WriteLine();

					sw.Write("NOESY ");
					for (int j = 0; j < gp.peaks[i].n_noesy; j++) {
						sw.Write(String.Format(SW_main.num_format, " {0:F5}", gp.peaks[i].noesy[j]));
					}
					sw.WriteLine();

					sw.Write("HMBC ");
					for (int j = 0; j < gp.peaks[i].n_hmbc; j++) {
						sw.Write(String.Format(SW_main.num_format, " {0:F5}", gp.peaks[i].hmbc[j]));
					}
					sw.WriteLine();

					// The "#" line is shorter than four characters, so read_2D_peaks skips it and
					// it only separates records.
					sw.WriteLine("#");
				}
			}

			sw.Close();
		}


		/// <summary>
		/// Reads peaks.txt, skips its first three lines, and takes the second and fifth
		/// whitespace-separated fields of each later line as frequency and intensity. A missing
		/// file or a failed open leaves gp.n_peaks unchanged.
		/// </summary>
		public static void read_1D_peaks(global_par gp, data_par q) {
			string Line;
			char[] seps = { ' ', '=' };
			string[] words;

			string peakspath = String.Format("{0}peaks.txt", q.data_folder);

			FileInfo IntegFileInfo = new FileInfo(peakspath);

			if (!IntegFileInfo.Exists) {
				return;
			}

			System.Globalization.NumberFormatInfo number_format = new System.Globalization.NumberFormatInfo();
			number_format.NumberDecimalSeparator = ".";

			StreamReader sr;

			try {
				sr = new StreamReader(peakspath);
			}
			catch (Exception ex) {
				util.show_and_log(String.Format("read_1D_peaks(): {0} {1}", peakspath, ex.Message));
				return;
			}

			// These three reads discard header lines. If the file has fewer lines, the while loop
			// below gets null and reads nothing.
			Line = sr.ReadLine();   // skip the first 3 lines
			Line = sr.ReadLine();
			Line = sr.ReadLine();

			gp.n_peaks = 0;
			while ((Line = sr.ReadLine()) != null) {

				if (Line.Length > 3) {
					words = Line.Split(seps, StringSplitOptions.RemoveEmptyEntries);
					if (words[0].Length >= 1) {

						try {
							gp.peaks[gp.n_peaks] = new peak_info();
							gp.peaks[gp.n_peaks].freq = Convert.ToDouble(words[1], number_format);
							gp.peaks[gp.n_peaks].intensity = Convert.ToDouble(words[4], number_format);
							gp.n_peaks++;
						}
						catch (Exception ex) {
							util.show_and_log(String.Format("read_1D_peaks(): {0}", ex.Message));
							// A parse error stops reading altogether, unlike the integral readers,
							// which skip the line. Peaks parsed before the bad line are kept.
							break;
						}	
					}
				}
			}

			sr.Close();

		}

		/// <summary>
		/// Parses the record format written by save_2D_peaks as a running state: a PEAK line starts
		/// a new peak, and each following COSY/TOCSY/NOESY/HMBC line appends values to the most
		/// recent peak. A keyword line that comes before any PEAK line indexes slot -1; the
		/// exception is caught and the line is logged.
		/// </summary>
		public static void read_2D_peaks(global_par gp, data_par q) {
			string Line;
			char[] seps = { ' ', '=' };
			string[] words;

			string peakspath = String.Format("{0}2D_peaks", q.data_folder);

			System.Globalization.NumberFormatInfo number_format = new System.Globalization.NumberFormatInfo();
			number_format.NumberDecimalSeparator = ".";
			StreamReader sr;

			try {
				sr = new StreamReader(peakspath);
			}
			catch (Exception ex) {
				util.show_and_log("read_2D_peaks(): " + peakspath, ex.Message);
				return;
			}

			gp.n_peaks = 0;
			while ((Line = sr.ReadLine()) != null) {

				if (Line.Length > 3) {
					words = Line.Split(seps, StringSplitOptions.RemoveEmptyEntries);
					if (words[0].Length >= 3) {

						try {
							// n_peaks is advanced before parsing. A PEAK line whose numbers fail
							// to parse therefore still leaves a peak in the list, holding only the
							// fields read before the failure.
							if (String.Equals(words[0], "PEAK")) {
								gp.n_peaks++;
								gp.peaks[gp.n_peaks - 1] = new peak_info();
								gp.peaks[gp.n_peaks - 1].freq = Convert.ToDouble(words[1], number_format);
								gp.peaks[gp.n_peaks - 1].freq_f1 = Convert.ToDouble(words[2], number_format);
								gp.peaks[gp.n_peaks - 1].intensity = Convert.ToDouble(words[3], number_format);
								// Trailing words are re-joined with a leading space each, so "PEAK
								// 3.12 4.05 1.00 H2 a" appends " H2 a" to the label.
								for (int j = 4; j < words.Length; j++) {
									gp.peaks[gp.n_peaks - 1].label += " " + words[j];
								}
							}
							else if (String.Equals(words[0], "COSY")) {
								for (int j = 1; j < words.Length; j++) {
									// The value index j - 1 and the count both grow by one per
									// word, so a line with three values fills cosy[0..2] and adds
									// three to n_cosy.
									gp.peaks[gp.n_peaks - 1].cosy[j - 1] = Convert.ToDouble(words[j], number_format);
									gp.peaks[gp.n_peaks - 1].n_cosy++;
								}
							}
							else if (String.Equals(words[0], "TOCSY")) {
								for (int j = 1; j < words.Length; j++) {
									gp.peaks[gp.n_peaks - 1].tocsy[j - 1] = Convert.ToDouble(words[j], number_format);
									gp.peaks[gp.n_peaks - 1].n_tocsy++;
								}
							}
							else if (String.Equals(words[0], "NOESY")) {
								for (int j = 1; j < words.Length; j++) {
									gp.peaks[gp.n_peaks - 1].noesy[j - 1] = Convert.ToDouble(words[j], number_format);
									gp.peaks[gp.n_peaks - 1].n_noesy++;
								}
							}
							else if (String.Equals(words[0], "HMBC")) {
								for (int j = 1; j < words.Length; j++) {
									gp.peaks[gp.n_peaks - 1].hmbc[j - 1] = Convert.ToDouble(words[j], number_format);
									gp.peaks[gp.n_peaks - 1].n_hmbc++;
								}
							}
						}
						catch (Exception ex){
							util.show_and_log("read_2D_peaks(): " + Line, ex.Message);
						}	
					}
				}
			}

			sr.Close();
		}

		/// <summary>
		/// Reverses the four bytes starting at index in place, swapping the byte order of one
		/// 32-bit value: 01 02 03 04 becomes 04 03 02 01. index + 3 must lie inside the array.
		/// </summary>
		public static void rev_bytes(byte[] array, int index) {

			byte temp;
			temp = array[index];
			array[index] = array[index + 3];
			array[index + 3] = temp;

			temp = array[index + 1];
			array[index + 1] = array[index + 2];
			array[index + 2] = temp;
		}

		/// <summary>
		/// Reverses eight bytes in place by swapping the outer pairs inward, converting the byte
		/// order of one 64-bit value.
		/// </summary>
		public static void rev_bytes_64(byte[] array, int index) {

			byte temp;
			temp = array[index];
			array[index] = array[index + 7];
			array[index + 7] = temp;

			temp = array[index + 1];
			array[index + 1] = array[index + 6];
			array[index + 6] = temp;

			temp = array[index + 2];
			array[index + 2] = array[index + 5];
			array[index + 5] = temp;

			temp = array[index + 3];
			array[index + 3] = array[index + 4];
			array[index + 4] = temp;
		}

		/// <summary>
		/// Swaps two adjacent bytes, reversing the byte order of one 16-bit value.
		/// </summary>
		public static void rev_bytes_16(byte[] array, int index) {

			byte temp;
			temp = array[index];
			array[index] = array[index + 1];
			array[index + 1] = temp;
		}

		/// <summary>
		/// Returns -1 if the file cannot be opened, -2 if the first word does not match or the
		/// header fails the checks, and otherwise the number of bytes read. The whole file is
		/// loaded into memory and every field is taken from a fixed offset using BitConverter's
		/// native byte order.
		/// </summary>
		public static int get_cdff_type_2_pars(string FileName, global_par gp, data_par p, data_par q, data_par p_f1, data_par q_f1) {
			int bytes_read = 0;
			FileStream fs;

			try {
				fs = new FileStream(FileName, FileMode.Open, FileAccess.Read);
			}
			catch (Exception ex) {
				MessageBox.Show(ex.Message + "  " + FileName, "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				util.log_error("get_cdff_type_2: cannot open:" + FileName + ex.Message);
				return -1;
			}
			
			FileInfo BrukerFileInfo = new FileInfo(FileName);
			byte[] byte_array = new byte[BrukerFileInfo.Length];
			BinaryReader br = new BinaryReader(fs);
			for (int i = 0; i < BrukerFileInfo.Length; i++) {
				byte_array[i] = br.ReadByte();
				bytes_read++;
			}
			br.Close();

			int magic = 0;
			try {
				magic = BitConverter.ToInt32(byte_array, 0);
			}
			catch (Exception ex) {
				util.log_error("error converting CDFF file magic word" + ex.Message);
				return -2;
			}

			if (magic != 0x04030201) {
				return -2;
			}

			if(gp.log_on)	util.log_error(String.Format("*** CDFF bytes read = {0}", bytes_read));

			// The data region read by the other CDFF loaders starts at byte 4104, and every header
			// field read here lies below that offset.
			if (byte_array.Length < 4104) {
				util.log_error("get_cdff_type_2: file too short for CDFF header " + FileName);
				return -2;
			}

			int header_size = BitConverter.ToInt32(byte_array, 4);
			int dimensions = BitConverter.ToInt32(byte_array, 8);
			int data_format = BitConverter.ToInt32(byte_array, 12);
			int block_size_pts = BitConverter.ToInt32(byte_array, 384);
			double sw = BitConverter.ToSingle(byte_array, 448);
			double sf = BitConverter.ToSingle(byte_array, 452);
			double ref_shift = BitConverter.ToSingle(byte_array, 456);
			double ref_pt = BitConverter.ToSingle(byte_array, 460);
			int data_type = BitConverter.ToInt32(byte_array, 388);
			int domain_type = BitConverter.ToInt32(byte_array, 392);
			double if_bias = BitConverter.ToSingle(byte_array, 476);

			int num_scans = BitConverter.ToInt32(byte_array, 1036);

			// Each complex point takes 8 bytes (two 4-byte floats), so one block must fit in the
			// bytes after the header. A file of 4104 + 8192 bytes allows at most 1024 points per
			// block.
			if (header_size < 0 || block_size_pts <= 0 || block_size_pts > (byte_array.Length - 4104) / 8) {
				util.log_error("get_cdff_type_2: invalid CDFF header values " + FileName);
				return -2;
			}

			// Counts the 8-byte points after a header of 4*header_size + 8 bytes. For example,
			// header_size 1024 gives a 4104-byte header; with 16384 data bytes that makes 2048
			// points, and a block size of 512 gives nblocks = 4. A partial final block is dropped
			// by the integer division.
			long data_rows = (BrukerFileInfo.Length - (4L * header_size + 8)) / 8;
			if (data_rows < 0) {
				util.log_error("get_cdff_type_2: invalid CDFF header size " + FileName);
				return -2;
			}

			int n_rows = (int)data_rows;
			int nblocks = n_rows / block_size_pts; 

			int complex_component = BitConverter.ToInt32(byte_array, 544);
			double sw_f1 = BitConverter.ToSingle(byte_array, 608);
			double sf_f1 = BitConverter.ToSingle(byte_array, 612);
			double ref_shift_f1 = BitConverter.ToSingle(byte_array, 616);

			if (gp.log_on) {
				util.log_error(String.Format("   - data_size (points) = {0} n_blocks = {1}", n_rows, nblocks));
				util.log_error(String.Format("   - header size(1) = {0}   size(96) = {1}  sw(112) = {2} ", header_size, block_size_pts, sw));
				util.log_error(String.Format("   - dimensions(2) = {0}   data format(3) = {1}", dimensions, data_format));
				util.log_error(String.Format("   - sf(113) = {0}   ref_shift(114) = {1}  ref_point(115) = {2} ", sf, ref_shift, ref_pt));
				util.log_error(String.Format("   - data type(97) = {0}   domain type(98) = {1}", data_type, domain_type));

				util.log_error(String.Format("   - data_size F1 (points) = {0} ", n_rows));
				util.log_error(String.Format("   - sf_f1 = {0}   ref_shift_f1 = {1}   sw_f1 = {2} ", sf_f1, ref_shift_f1, sw_f1)); 
			}

			// Copies up to 128 bytes as characters until a zero byte. Only the first j characters
			// form the string, so when the buffer is reused for the pulse sequence, leftover title
			// characters are not included.
			char[] seq_ascii = new char[128];
			int j;
			for(j=0; byte_array[1200+j]!=0 && j<128; j++) {
				seq_ascii[j] = (char)byte_array[1200+j];
			}
			gp.plot_title = new String(seq_ascii, 0, j);
			gp.plot_title = gp.plot_title.Trim();

			for (j = 0; byte_array[1040 + j] != 0 && j < 32; j++) {
				seq_ascii[j] = (char)byte_array[1040 + j];
			}
			q.pulse_sequence = new String(seq_ascii, 0, j);
			q.pulse_sequence = q.pulse_sequence.Trim();
		
			// set data parameters
			q.TD = 2*block_size_pts;
			// q.TD, set just above, counts real and imaginary values separately, so it is twice
			// the number of complex points per block.
			q.domain_type = domain_type;
			q.SFO1 = sf;
			// Example: sw 5000 and sf 500 give SW 10. With ref_shift 0, offset is 2500 and SF
			// stays 500. With ref_shift -500, offset is 2000 and SF is 500.0005.
			q.SW = sw/q.SFO1;
			q.offset = sw/2.0 + ref_shift;
			p.offset = q.offset;
			q.NS = num_scans;
			q.SF = q.SFO1+(q.SFO1*q.SW/2.0-q.offset)/1000000.0;
			p.SF = q.SF;

			// A nonzero header value is used directly. Otherwise LB is sw divided by the block
			// size, for example 5000 / 2048 ≈ 2.44.
			if(if_bias != 0) {
				p.LB = if_bias;
			}
			else {
				p.LB = sw/block_size_pts;  
			}				

			p.fid_bias = true;

			// SI is rounded up to the smallest power of two that is at least TD, with a minimum of
			// 64. TD 2048 stays 2048, TD 3000 becomes 4096, and TD 10 becomes 64. A domain_type
			// other than 0 or 1 leaves SI and hzperpt untouched.
			if (domain_type == 0) {   // time
				p.SI = q.TD;
				int itemp = 64;
				while ((p.SI-1)/itemp > 0) {
					itemp *= 2;
				}
				p.SI = itemp;
				q.SI = p.SI;
				q.hzperpt = sw / q.SI;
			}
			else if (domain_type == 1) {    // frequency
				// In the frequency domain, SI is the complex point count, not TD.
				p.SI = block_size_pts;
				q.SI = p.SI;
				q.hzperpt = sw / q.SI;
			}
			
			// complex_component and sw_f1 select the mode: zero component means 1D; a nonzero
			// component with no F1 width means stacked 1D blocks (nblocks recorded); a nonzero
			// component with an F1 width means 2D.
			if (complex_component == 0) {  // 1D
				q.data_mode = 0; 
			}
			else if (complex_component != 0 && sw_f1 == 0.0) {  // pseudo 2D
				q.nblocks = nblocks;
				q.data_mode = 0; 
			}
			else if (complex_component != 0 && sw_f1 != 0.0) {  // 2D
				q.data_mode = 1;
				// Each block is one F1 increment. F1 SI is the power of two at or above twice
				// nblocks, with a minimum of 64, so 128 blocks give 256.
				q_f1.TD = nblocks;
				q_f1.SFO1 = sf_f1;
				q_f1.SW = sw_f1 / q_f1.SFO1;
				q_f1.offset = sw_f1 / 2.0 + ref_shift_f1;
				p_f1.offset = q_f1.offset;
				q_f1.SF = q_f1.SFO1 + (q_f1.SFO1 * q_f1.SW / 2.0 - q_f1.offset) / 1000000.0;
				p_f1.SF = q_f1.SF;
				p_f1.SI = q_f1.TD * 2;
				int itemp = 64;
				while ((p_f1.SI - 1) / itemp > 0) {
					itemp *= 2;
				}
				p_f1.SI = itemp;
				q_f1.SI = p_f1.SI;
				q_f1.hzperpt = sw_f1 / q_f1.SI;

				p.WDW = 3;
				p_f1.WDW = 3;
				p_f1.PH_mod = 2;
				p_f1.REVERSE = true;
			}

			if (gp.log_on) {
				util.log_error(String.Format("  hzperpt (F2,F1) = {0}  {1}", q.hzperpt, q_f1.hzperpt));
				util.log_error(String.Format("  offset (F2,F1) = {0}   {1}", q.offset, q_f1.offset));
				util.log_error(String.Format("  sf (F2,F1) = {0}   {1}", q.SF, q_f1.SF));
				util.log_error(String.Format("  sw (F2,F1) = {0}   {1}", q.SW, q_f1.SW));
			}

			// SW * SFO1 gives back the header sw, so dwell is 1 / sw; for example, 5000 gives
			// 0.0002.
			q.dwell = 1.0 / (q.SW * q.SFO1); 
			return bytes_read;
		}

		/// <summary>
		/// block counts from 1. Block n starts at 4104 + (n - 1) * TD * 4 because a block holds TD
		/// 4-byte floats. With TD 2048, block 3 starts at 20488. The imaginary part of each pair is
		/// stored negated.
		/// </summary>
		public static int get_cdff_type_2_fid(string FileName, int block, global_par gp, data_par q) {

			FileInfo BrukerFileInfo = new FileInfo(FileName);
			byte[] byte_array = new byte[BrukerFileInfo.Length];
			FileStream fs;
			int bytes_read = 0;

			try {
				fs = new FileStream(FileName, FileMode.Open, FileAccess.Read);
			}
			catch (Exception ex) {
				MessageBox.Show(ex.Message + "  " + FileName, "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				util.log_error("get_cdff_type_2: cannot open:" + FileName + ex.Message);
				return -1;
			}

			BinaryReader br = new BinaryReader(fs);
			int i;
			for (i = 0; i < BrukerFileInfo.Length; i++) {
				byte_array[i] = br.ReadByte();
				bytes_read++;
			}

			// gp.fid is replaced before reading, so after a read error it holds a partly filled
			// new array.
			gp.fid = new double[q.TD];

			int index = 4104 + (block - 1) * q.TD * 4;

			try {
				for (i = 0; i < q.TD - 1; i += 2) {
					gp.fid[i] = BitConverter.ToSingle(byte_array, index);
					gp.fid[i + 1] = -BitConverter.ToSingle(byte_array, index + 4);
					index += 8;
				}
			}
			catch (Exception ex) {

				MessageBox.Show(String.Format("Error reading CDFF fid, bytes read = {0}\n{1}", bytes_read, ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				util.log_error(String.Format("Error reading CDFF fid, bytes read = {0} {1}", bytes_read, ex.Message));
				return -1;
			}

			fs.Close();
			br.Close();
			return bytes_read;
		}

		/// <summary>
		/// Allocates q_f1.TD rows of q.TD values and fills them in sequence from byte 4104, one
		/// block per row, in the same real/negated-imaginary layout as the fid reader.
		/// </summary>
		public static int get_cdff_type_2_ser(string FileName, global_par gp, data_par q, data_par q_f1) {

			FileInfo BrukerFileInfo = new FileInfo(FileName);
			byte[] byte_array = new byte[BrukerFileInfo.Length];

			FileStream fs;
			int bytes_read = 0;

			try {
				fs = new FileStream(FileName, FileMode.Open, FileAccess.Read);
			}
			catch (Exception ex) {
				MessageBox.Show(ex.Message + "  " + FileName, "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				util.log_error("get_cdff_type_2: cannot open:" + FileName + ex.Message);
				return -1;
			}

			BinaryReader br = new BinaryReader(fs);
			int i;
			for (i = 0; i < BrukerFileInfo.Length; i++) {
				byte_array[i] = br.ReadByte();
				bytes_read++;
			}

			try {
				gp.ser = new double[q_f1.TD, q.TD];
			}
			catch (Exception ex) {	
				MessageBox.Show(String.Format("get_cdff_type_2_ser() allocation error\n{0}", ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				fs.Close();
				br.Close();
				util.log_error("get_cdff_type_2_ser: allocation error " + FileName + " " + ex.Message);
				return -1;
			}

			int index = 4104;
			int j;
			try {
				for (i = 0; i < q_f1.TD; i++) {
					for (j = 0; j < q.TD - 1; j += 2) {
						gp.ser[i, j] = BitConverter.ToSingle(byte_array, index);
						gp.ser[i, j + 1] = -BitConverter.ToSingle(byte_array, index + 4);
						index += 8;
					}
				}
			}
			catch (Exception ex) {
				// The error is reported but the method still returns the byte count. Rows not
				// reached keep the zeros from the allocation.
				MessageBox.Show(String.Format("Error reading Anasazi 2D file: \n{0}", ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				util.log_error(String.Format("Error reading Anasazi 2D file: \n{0}", ex.Message));
			}

			br.Close();
			fs.Close();
			return bytes_read;
		}



		/// <summary>
		/// Reads up to q.SI complex points from the start of the given block into the existing
		/// gp.data_array and gp.i_data_array, which must hold at least SI entries. In the frequency
		/// domain the TD * 4 block stride equals 8 * SI bytes, one 8-byte point each.
		/// </summary>
		public static int get_cdff_type_2_spect(string FileName, int block, global_par gp, data_par q) {

			FileInfo BrukerFileInfo = new FileInfo(FileName);
			byte[] byte_array = new byte[BrukerFileInfo.Length];
			FileStream fs;
			int bytes_read = 0;

			try {
				fs = new FileStream(FileName, FileMode.Open, FileAccess.Read);
			}
			catch (Exception ex) {
				MessageBox.Show(ex.Message + "  " + FileName, "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				util.log_error("get_cdff_type_2: cannot open:" + FileName + ex.Message);
				return -1;
			}
		
			BinaryReader br = new BinaryReader(fs);
			int i;
			for (i = 0; i < BrukerFileInfo.Length; i++) {
				byte_array[i] = br.ReadByte();
				bytes_read++;
			}
			br.Close();

			int index = 4104 + (block-1) * q.TD * 4;

			try {
				// The loop also stops at the end of the file. Entries past the last point read
				// keep their previous values.
				for(i=0; i<q.SI && index<byte_array.Length ;index+=8, i++) {
					gp.data_array[i] = BitConverter.ToSingle(byte_array, index);
					gp.i_data_array[i] = -BitConverter.ToSingle(byte_array, index + 4);
				}
			}
			catch (Exception ex) {
				MessageBox.Show(String.Format("Error reading CDFF spectrum, bytes read = {0}\n{1}", bytes_read, ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				util.log_error(String.Format("Error reading CDFF spectrum, bytes read = {0} {1}", bytes_read, ex.Message));
				return -1;
			}

			return bytes_read;
		}
	
	}		// end of class
}
