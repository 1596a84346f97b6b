/*
 * Loads a parameter text file and its binary data for one- or two-dimensional spectra into the
 * shared parameter objects and global buffers. get_par scans "key = value" lines and stores point
 * and step counts, frequencies, scan count, title and experiment name into q (direct dimension)
 * and q_f1 (F1). It sets processing defaults in p and p_f1 from the experiment name, then derives
 * sweep width, dwell, offset and reference frequency. get_fid reads one row of 4-byte floats into
 * gp.fid, and get_ser reads q_f1.TD rows into gp.ser. Both take their sizes from q.TD and q_f1.TD,
 * so get_par has to run first, and both negate the second value of each pair.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace SpinWorks
{
	class file_util_Magritek
	{
		// ****************************************************************
		// get_par()
		// ****************************************************************

		public static Boolean get_par(string FileName, global_par gp, data_par p, data_par q, data_par p_f1, data_par q_f1)
		{
			string line;
			// Splitting on both spaces and '=' turns a line such as "nrPnts = 1024" into the two
			// tokens "nrPnts" and "1024", whatever spacing surrounds the sign.
			char[] sep = { ' ', '=' };
			string[] tokens;
			// Stays zero unless dwellTime is read; a nonzero value later replaces Bandwidth with
			// its reciprocal.
			double DwellTime = 0.0;
			double Bandwidth = 2e-3;
			double Bandwidth2 = 2e-3;
			double LowestFrequency = 0.0;
			double LowestFrequency2 = 0.0;           // look for LowestFrequency2 in Parmag - used for 2-D Jres
			// Left at zero when no nrSteps key is present, which makes data_mode 0 below.
			int nsteps = 0;

			// Cleared so that the check after parsing can tell whether b1Freq2 was given, and fall
			// back to the direct-dimension frequency if not.
			q_f1.SFO1 = 0.0;

			if (gp.log_on == true)
			{
				util.log_error("Opening parameter file:  " + FileName);
			}

			StreamReader sr;

			try
			{
				sr = new StreamReader(FileName);
			}
			catch (Exception e)
			{
				util.show_and_log("get_par(), cannot open: " + FileName, e.Message);
				return false;
			}

			// process line by line

			while ((line = sr.ReadLine()) != null)
			{
				// Lines of three characters or fewer are skipped. Longer lines are tested against
				// every key below, each in its own try, so a bad number or a key with no value
				// (tokens[1] out of range) is reported and the remaining keys are still tried.
				if (line.Length > 3)
				{
					tokens = line.Split(sep, StringSplitOptions.RemoveEmptyEntries);

					try
					{
						if (tokens[0] == "nrPnts")
						{
							if (gp.log_on == true)
							{
								util.log_error("get_par()  " + String.Format("nrPnts = {0}", tokens[1]));
							}

							// TD is twice nrPnts, e.g. 1024 gives 2048, matching the interleaved
							// pairs that get_fid reads.
							q.TD = Convert.ToInt32(tokens[1]) * 2;
						}
					}
					catch (Exception e)
					{
						util.show_and_log("get_par(): " + line, e.Message);
					}


					try     // number of F1 steps
					{
						if (tokens[0] == "nrSteps")
						{
							if (gp.log_on == true)
							{
								util.log_error("get_par()  " + String.Format("nrSteps = {0}", tokens[1]));
							}
							nsteps = Convert.ToInt32(tokens[1]);
						}
					}
					catch (Exception e)
					{
						util.show_and_log("get_par(): " + line, e.Message);
					}


					try
					{
						if (tokens[0] == "b1Freq")
						{
							if (gp.log_on == true)
							{
								util.log_error("getpar()  " + String.Format("b1Freq = {0} MHz", tokens[1]));
							}
							q.SFO1 = Convert.ToDouble(tokens[1], SW_main.num_format);
						}
					}
					catch (Exception e)
					{
						util.show_and_log("get_par(): " + line, e.Message);
					}


					try
					{
						if (tokens[0] == "b1Freq2")
						{
							if (gp.log_on == true)
							{
								util.log_error("getpar()  " + String.Format("b1Freq = {0} MHz", tokens[1]));
							}
							q_f1.SFO1 = Convert.ToDouble(tokens[1], SW_main.num_format);
						}
					}
					catch (Exception e)
					{
						util.show_and_log("get_par(): " + line, e.Message);
					}



					try
					{
						if (tokens[0] == "dwellTime")
						{
							if (gp.log_on == true)
							{
								util.log_error("get_par()  " + String.Format("DwellTime = {0} usec", tokens[1]));
							}

							// Microseconds to seconds: 100 becomes 1e-4 s.
							DwellTime = Convert.ToDouble(tokens[1], SW_main.num_format) * 1e-6;
						}
					}
					catch (Exception e)
					{
						util.show_and_log("get_par(): " + line, e.Message);
					}



					try
					{
						if (tokens[0] == "bandwidth")
						{
							if (gp.log_on == true)
							{
								util.log_error("get_par()  " + String.Format("bandwidth = {0} kHz", tokens[1]));
							}

							// kHz to Hz: 10 becomes 10000.
							Bandwidth = Convert.ToDouble(tokens[1], SW_main.num_format) * 1e3;
						}
					}
					catch (Exception e)
					{
						util.show_and_log("get_par(): " + line, e.Message);
					}


					try                     // look for 2nd bandwidth - used for 2-D Jres
					{
						if (tokens[0] == "bandwidth2")
						{
							if (gp.log_on == true)
							{
								util.log_error("get_par()  " + String.Format("bandwidth2 = {0} kHz", tokens[1]));
							}

							Bandwidth2 = Convert.ToDouble(tokens[1], SW_main.num_format) * 1e3;
						}
					}
					catch (Exception e)
					{
						util.show_and_log("get_par(): " + line, e.Message);
					}


					try
					{
						if (tokens[0] == "lowestFrequency")
						{
							if (gp.log_on == true)
							{
								util.log_error("getpar()  " + String.Format("lowestFrequency = {0} Hz", tokens[1]));
							}
							LowestFrequency = Convert.ToDouble(tokens[1], SW_main.num_format);
						}
					}
					catch (Exception e)
					{
						util.show_and_log("get_par(): " + line, e.Message);
					}


					try
					{
						if (tokens[0] == "lowestFrequency2")
						{
							if (gp.log_on == true)
							{
								util.log_error("getpar()  " + String.Format("lowestFrequency2 = {0} Hz", tokens[1]));
							}
							LowestFrequency2 = Convert.ToDouble(tokens[1], SW_main.num_format);
						}
					}
					catch (Exception e)
					{
						util.show_and_log("get_par(): " + line, e.Message);
					}



					try
					{
						if (tokens[0] == "nrScans")
						{
							if (gp.log_on == true)
							{
								util.log_error("get_par()  " + String.Format("nrScans = {0}", tokens[1]));
							}
							q.NS = Convert.ToInt32(tokens[1]);
						}
					}
					catch (Exception e)
					{
						util.show_and_log("get_par(): " + line, e.Message);
					}

					try
					{
						if (tokens[0] == "graphTitle")
						{
							if (gp.log_on == true)
							{
								util.log_error("get_par()  " + String.Format("graphTitle = {0}", tokens[1]));
							}

							// Surrounding double quotes are trimmed from the value token.
							gp.plot_title = tokens[1];
							gp.plot_title = gp.plot_title.TrimStart('"');
							gp.plot_title = gp.plot_title.TrimEnd('"');
						}
					}
					catch (Exception e)
					{
						util.show_and_log("get_par(): " + line, e.Message);
					}


					try
					{
						if (tokens[0] == "experiment")
						{
							if (gp.log_on == true)
							{
								util.log_error("get_par()  " + String.Format("experiment = {0}", tokens[1]));
							}

							q.pulse_sequence = tokens[1];
							q.pulse_sequence = q.pulse_sequence.TrimStart('"');
							q.pulse_sequence = q.pulse_sequence.TrimEnd('"');
						}
					}
					catch (Exception e)
					{
						util.show_and_log("get_par(): " + line, e.Message);
					}
				}


				// This block and the calculations below sit inside the read loop, so they run
				// again after each line; the values left after the last line reflect every key
				// found in the file.
				if (nsteps == 0)
				{
					q.data_mode = 0;        // no F1 steps
				}
				else
				{
					q.data_mode = 1;        // there are F1 steps
					q_f1.TD = nsteps;
				}




				// With F1 steps but no b1Freq2, F1 uses the same spectrometer frequency as the
				// direct dimension.
				if ((q.data_mode == 1) && (q_f1.SFO1 == 0.0)) q_f1.SFO1 = q.SFO1;


				// correct some of the defaults that were poorly chosen in Spinworks

				if (q.pulse_sequence == "HMBC")
				{
					p.WDW = 4;          // Kaiser window
					p_f1.WDW = 4;       // Kaiser window
					p.ssb = 75;        // Centers the Kaiser window for 10.0 Hz
					p_f1.ssb = 75.0;
				}

				if ((q.pulse_sequence == "HETCOR") || (q.pulse_sequence == "HSQC") || (q.pulse_sequence == "HMQC"))
				{
					p.WDW = 4;          // Kaiser window
					p_f1.WDW = 4;       // Kaiser window
					p.ssb = 90;     // Centers the Kaiser window for 20.0 Hz
					p_f1.ssb = 90;
				}

				if (q.pulse_sequence == "JRES")
				{
					p.WDW = 1;          // Lorentz to Gauss
					p_f1.WDW = 3;       // Sine bell
					p.LB = 1.0;         // gentle Lorentz to Gauss (in Hz)
				}


				p_f1.MC2 = 0;       // magnitude constructed from last row
				p_f1.PH_mod = 2;    // magnitude calculation
				p_f1.REVERSE = true;    // reverse is on (keep it this way)


				// calculate SW from dwellTime and bandwidth

				if (DwellTime != 0)
					Bandwidth = 1.0 / DwellTime;        // 1/DwellTime overrides the stated Bandwidth (bug in Magritek spec file)

				// Example: dwellTime 100 us gives Bandwidth 10000 Hz; with b1Freq 400 MHz, SW =
				// 10000 / 400 = 25 ppm, since Hz divided by MHz is ppm.
				q.SW = Bandwidth / q.SFO1;              // SW in ppm;
				q.dwell = 1.0 / Bandwidth;              // seconds, for the FID display
				// With lowestFrequency -5000 Hz and Bandwidth 10000 Hz, offset = 5000 and the
				// centre offset - Bandwidth/2 = 0 Hz, so SF equals SFO1. In general SF is SFO1
				// shifted by that centre frequency converted from Hz to MHz.
				q.offset = LowestFrequency + Bandwidth;
				q.SF = q.SFO1 - (q.offset - (Bandwidth / 2)) / 1.0e6;

				// SI equals TD here, so for the example above hzperpt = 10000 / 2048, about 4.88
				// Hz per point.
				q.SI = q.TD;
				q.hzperpt = Bandwidth / q.SI;

				if (q.data_mode == 1)
				{
					// F1 uses the same formulas with bandwidth2, lowestFrequency2 and the F1
					// frequency; absent keys keep the initial values set at the top.
					q_f1.SW = Bandwidth2 / q_f1.SFO1;
					q_f1.offset = LowestFrequency2 + Bandwidth2;
					q_f1.SF = q_f1.SFO1 - (q_f1.offset - (Bandwidth2 / 2)) / 1.0e6;
					q_f1.TD = nsteps;           // TD in F1 direction = number of steps
					q_f1.SI = q_f1.TD * 2;          // size of real + imaginary FT not yet done
				}

			} // end of while loop

			sr.Close();


			// True only means the file opened; lines that failed to parse were reported but do not
			// change the result.
			return true;
		}


		// ****************************************************************
		// get_fid()
		// ****************************************************************

		public static Int32 get_fid(string FileName, data_par q,
										global_par gp)
		{
			FileStream fs;
			BinaryReader br;
			Int32 n_bytes = 0;
			byte[] b = new byte[4];     // tmp buffer

			// Returns -1 if the file cannot be opened, -2 if the buffer cannot be allocated,
			// otherwise the count of bytes added while reading data values.
			try
			{
				fs = new FileStream(FileName, FileMode.Open, FileAccess.Read);
			}
			catch (Exception e)
			{
				util.show_and_log("get_fid(): cannot open: " + FileName,
									e.Message);
				return -1;
			}

			br = new BinaryReader(fs);

			util.free_fid(gp);        // free any old FID/spec


			try
			{
				// Sized from q.TD, so get_par must have filled q first.
				gp.fid = new System.Double[q.TD];
			}
			catch (Exception e)
			{
				fs.Close();
				br.Close();
				util.show_and_log("get_fid(): cannot allocate space for fid "
									+ FileName, e.Message);
				return -2;
			}


			// read/ignore the header

			for (Int32 i = 0; i < (q.TD / 2) + 8; i++)
				b = br.ReadBytes(4);


			// read the data...

			for (Int32 i = 0; i < q.TD; i++)
			{
				// The header skipped above is TD/2 + 8 four-byte words, e.g. 1032 words (4128
				// bytes) for TD = 2048. Each data value is then a 4-byte float decoded in the
				// machine's byte order.
				try
				{
					b = br.ReadBytes(4); n_bytes += 4;
					gp.fid[i] = BitConverter.ToSingle(b, 0);
				}
				catch (Exception e)
				{
					util.show_and_log("get_fid(): FID size less than TD???"
										+ FileName, e.Message);
					// ReadBytes returns a short array at end of stream and ToSingle then throws.
					// n_bytes already counts that failed read, so subtracting 4 leaves the number
					// of complete values: failure on the 11th read gives n_bytes 44 and TD 10.
					q.TD = (n_bytes - 4) / 4;

					for (Int32 j = n_bytes - 4; j < q.TD; j++)
					{
						gp.fid[j] = 0.0;
					}

					break;
				}
			}


			// Negates the second value of every pair (indices 1, 3, 5, ...), i.e. takes the
			// complex conjugate of each interleaved point.
			for (Int32 i = 1; i < q.TD; i += 2)
				gp.fid[i] = -gp.fid[i];


			fs.Close();
			br.Close();

			return n_bytes;
		}



		// ****************************************************************
		// get_ser()
		// ****************************************************************

		public static Int32 get_ser(string FileName, data_par q, data_par q_f1,
										global_par gp)
		{
			FileStream fs;
			BinaryReader br;
			Int32 n_bytes = 0;
			byte[] b = new byte[4];     // tmp buffer

			// Same return codes as get_fid: -1 on open failure, -2 on allocation failure,
			// otherwise bytes of data read.
			try
			{
				fs = new FileStream(FileName, FileMode.Open, FileAccess.Read);
			}
			catch (Exception e)
			{
				util.show_and_log("get_ser(): cannot open: " + FileName,
									e.Message);
				return -1;
			}

			br = new BinaryReader(fs);

			util.free_fid(gp);        // free any old FID/spec


			try
			{
				// One row per F1 step (q_f1.TD), each holding q.TD interleaved values; both sizes
				// come from get_par.
				gp.ser = new System.Double[q_f1.TD, q.TD];
			}
			catch (Exception e)
			{
				fs.Close();
				br.Close();
				util.show_and_log("get_ser(): cannot allocate space for ser "
									+ FileName, e.Message);
				return -2;
			}


			// read/ignore the header

			for (Int32 i = 0; i < 8; i++)
				b = br.ReadBytes(4);


			// read the data...

			for (Int32 s = 0; s < q_f1.TD; s++)
			{
				// Unlike get_fid, the header is a fixed 8 words (32 bytes) and rows follow back to
				// back. Each pass reads one pair and negates its second value inline; for TD =
				// 2048, i runs 0 to 2046 and fills all 2048 columns.
				for (Int32 i = 0; i < (q.TD - 1); i += 2)
				{
					b = br.ReadBytes(4); n_bytes += 4;
					gp.ser[s, i] = BitConverter.ToSingle(b, 0);
					b = br.ReadBytes(4); n_bytes += 4;
					gp.ser[s, i + 1] = -BitConverter.ToSingle(b, 0);
				}
			}


			fs.Close();
			br.Close();

			// For even q.TD and a complete file this equals q_f1.TD * q.TD * 4; e.g. 128 rows of
			// 2048 values give 1048576.
			return n_bytes;
		}

	} // end of class file_util_Magritek
}
