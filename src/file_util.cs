/*
 * Saves a processed 1D spectrum and reads it back as three files in the data folder: a text
 * parameter file of "key= value" lines and two binary files of real and imaginary points.
 * save_proc_1D writes the parameters from gp and q first, then the two point arrays as 8-byte
 * values. read_proc_1D parses the parameter file into gp, p and q, reallocates the arrays when the
 * stored size differs, recomputes the frequency scale, then fills gp's arrays from the binary
 * files. get_slice_no reads a number from a fixed position near the end of a path. Failures are
 * shown and logged and reported as negative return codes, while success returns a byte count.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Globalization;

namespace SpinWorks
{
  internal static partial class file_util
  {
    private const int
      IDENTIFIER = 0,
      HEADER_SIZE = 1,
      DIMENSIONS = 2,
      DATA_FORMAT = 3,
      DATA_POINTS_DIM_1 = 96,
      DATA_TYPE_DIM_1 = 97,
      DOMAIN_TYPE_DIM_1 = 98,
      SW_DIM_1 = 112,
      SF_DIM_1 = 113,
      REF_SHIFT_DIM_1 = 114,
      REF_POINT_DIM_1 = 115,
      LB = 119,
      NS = 259,
      PULPROG = 260,
      COMMENT = 300,
      DATA_POINTS_DIM_2 = 136,
      DATA_TYPE_DIM_2 = 137,
      DOMAIN_TYPE_DIM_2 = 138,
      SW_DIM_2 = 152,
      SF_DIM_2 = 153,
      REF_SHIFT_DIM_2 = 154,
      DATA_START = 1026;

    /// <summary>
    /// Takes the three characters that sit just before the last four characters of the path. For
    /// example, "...\017\raw" yields "017", which returns 17. A path shorter than 7 characters
    /// makes Substring throw, which shows a message box and returns -1. Three characters that are
    /// not an integer are only logged, and the method returns 1.
    /// </summary>
    public static int get_slice_no(string Path)
    {
      try
      {
        string folder = Path.Substring(Path.Length - 7, 3);
        try
        {
          return Convert.ToInt32(folder);
        }
        catch (System.Exception ex)
        {
          util.log_error(ex.Message, SW_main.gp.scratch_folder);
          return 1;
        }
      }
      catch (System.Exception ex)
      {
        MessageBox.Show(string.Format("get_slice_no(): \n{0}", ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        util.log_error("get_slice_no:  " + Path + ex.Message);
        return -1;
      }
    }

    /// <summary>
    /// Returns -1 for data_type 4 and writes nothing. Returns -4 if the parameter file cannot be
    /// created, -3 if writing it or creating the real file fails, and -2 if the imaginary file
    /// cannot be created. Otherwise it returns 8 bytes for each point written: with q.SI = 1024 and
    /// both arrays present, that is 16384. A null array still leaves an empty file behind and adds
    /// nothing to the count.
    /// </summary>
    public static int save_proc_1D(global_par gp, data_par q)
    {
      if (q.data_type == 4)
        return -1;
      int bytes_written = 0;
      // Always written as 1.0, so read_proc_1D multiplies the saved doubles by 1 when loading
      // them.
      double scale_factor = 1.0;
      // The file names are appended straight onto data_folder, so data_folder must already end
      // with a path separator.
      string real_path = string.Format("{0}1D_real", q.data_folder);
      string imag_path = string.Format("{0}1D_imag", q.data_folder);
      string par_path = string.Format("{0}1D_par", q.data_folder);
      StreamWriter streamWriter;
      try
      {
        streamWriter = new StreamWriter(par_path);
      }
      catch (System.Exception ex)
      {
        util.show_and_log("save_proc_1D(): ", ex.Message);
        return -4;
      }
      DateTime now = DateTime.Now;
      try
      {
        streamWriter.WriteLine("## SpinWorks 4.1 1D parameters for: {0}", q.data_folder);
        streamWriter.WriteLine("## saved:  {0}", now.ToString());
        // The title must fit on one line of the parameter file. A "\r\n" break therefore becomes
        // ";;", which read_proc_1D turns back into "\r\n".
        string title = gp.plot_title.Replace('\n', ';').Replace('\r', ';');
        streamWriter.WriteLine("title= {0}", title);
        streamWriter.WriteLine("size= {0}", q.SI);
        streamWriter.WriteLine(string.Format(SW_main.num_format, "sf= {0:F8}", q.SF));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "sf_trans= {0:F8}", q.SFO1));
        // Stored in Hz as SW times SFO1. read_proc_1D divides by SFO1 again, so SW 20 at SFO1 400
        // is saved as 8000.000 and restored as 20.
        streamWriter.WriteLine(string.Format(SW_main.num_format, "sw= {0:F3}", q.SFO1 * q.SW));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "scale_factor= {0:F4}", scale_factor));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "vscale= {0:G8}", gp.expt_scale));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "ymax= {0:F3}", gp.data_max));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "data_max= {0:F2}", gp.data_max));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "freq1= {0:F4}", gp.freq1));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "freq2= {0:F4}", gp.freq2));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "integ_scale= {0:F12}", gp.integ_scale));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "integ_cal= {0:F12}", gp.integ_cal));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "roi1_freq1= {0:F4}", gp.roi_1_f2_left));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "roi1_freq2= {0:F4}", gp.roi_1_f2_right));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "roi2_freq1= {0:F4}", gp.roi_2_f2_left));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "roi2_freq2= {0:F4}", gp.roi_2_f2_right));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "roi3_freq1= {0:F4}", gp.roi_3_f2_left));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "roi3_freq2= {0:F4}", gp.roi_3_f2_right));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "phase0= {0:F4}", q.PHC0));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "phase1= {0:F4}", q.PHC1));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "wdw= {0}", q.WDW));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "lb= {0:F4}", q.LB));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "gf= {0:F4}", q.GB));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "ssb= {0:F4}", q.ssb));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "x_size= {0:F1}", gp.plot_xsize));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "y_size= {0:F1}", gp.plot_ysize));
        // Booleans are written with their default text, "True" or "False", which is what
        // Convert.ToBoolean parses on reading.
        streamWriter.WriteLine(string.Format("plot_axis= {0}", gp.plot_axis));
        streamWriter.WriteLine(string.Format("plot_frame= {0}", gp.plot_frame));
        streamWriter.WriteLine(string.Format("plot_integrals= {0}", gp.plot_integrals));
        streamWriter.WriteLine(string.Format("plot_parameters= {0}", gp.plot_parameters));
        streamWriter.WriteLine(string.Format("plot_peak_labels= {0}", gp.plot_peak_labels));
        streamWriter.WriteLine(string.Format("plot_simulated= {0}", gp.plot_simulated));
        streamWriter.WriteLine(string.Format("plot_spectrum= {0}", gp.plot_spectrum));
        streamWriter.WriteLine(string.Format("plot_grid= {0}", gp.plot_grid));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "axis_font_height= {0:F1}", gp.axis_font_height));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "peak_font_height= {0:F1}", gp.peak_font_height));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "integ_font_height= {0:F1}", gp.integ_font_height));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "title_font_height= {0:F1}", gp.title_font_height));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "par_font_height= {0:F1}", gp.par_font_height));
        streamWriter.WriteLine(string.Format(SW_main.num_format, "spect_pen_thickness= {0:F2}", gp.spect_pen_thickness));
        // This flag tells read_proc_1D to read 8-byte doubles. A parameter file without it is read
        // as 4-byte integers.
        streamWriter.WriteLine("double_data= true");
      }
      catch (System.Exception ex)
      {
        util.show_and_log("save_proc_1D() raised the following exception: ", ex.Message);
        // Closing the writer on failure releases the file handle. The partly written parameter
        // file is left on disk.
        streamWriter.Close();
        return -3;
      }
      streamWriter.Close();
      BinaryWriter binaryWriter;
      try
      {
        // FileMode.Create truncates any existing file, so the old points are replaced rather than
        // appended to.
        FileStream fileStream = new FileStream(real_path, FileMode.Create);
        binaryWriter = new BinaryWriter(fileStream);
      }
      catch (System.Exception ex)
      {
        util.show_and_log("save_proc_1D(): ", ex.Message);
        return -3;
      }
      if (gp.data_array != null)
      {
        // gp.data_array must hold at least q.SI values. This loop sits outside any try, so a
        // shorter array throws to the caller.
        for (int index = 0; index < q.SI; ++index)
        {
          // Each value is counted as 8 bytes, matching the double_data= true flag written above.
          binaryWriter.Write(gp.data_array[index]);
          bytes_written += 8;
        }
      }
      binaryWriter.Close();
      FileStream imag_stream;
      try
      {
        imag_stream = new FileStream(imag_path, FileMode.Create);
        binaryWriter = new BinaryWriter(imag_stream);
      }
      catch (System.Exception ex)
      {
        util.show_and_log("save_proc_1D(): ", ex.Message);
        return -2;
      }
      if (gp.i_data_array != null)
      {
        for (int index = 0; index < q.SI; ++index)
        {
          binaryWriter.Write(gp.i_data_array[index]);
          bytes_written += 8;
        }
      }
      imag_stream.Close();
      binaryWriter.Close();
      // The total byte count is logged only when logging is switched on.
      if (gp.log_on)
        util.log_error(string.Format("save_proc_1D(): bytes written = {0}", bytes_written));
      return bytes_written;
    }

    /// <summary>
    /// Accepts only data_type 0 or 1 and returns -1 for any other. Return codes are -2 when the
    /// parameter file cannot be opened, -3 for a bad or out-of-range parameter or an unopenable
    /// real file, -4 when reading real points fails, -5 when the imaginary file cannot be opened,
    /// and -6 when reading imaginary points fails. Otherwise it returns the number of bytes read.
    /// Parameters go into gp, p and q, and several values are copied into both p and q.
    /// </summary>
    public static int read_proc_1D(global_par gp, data_par p, data_par q)
    {
      // Numbers parse with '.' as the decimal separator whatever the current culture is.
      NumberFormatInfo numberFormatInfo = new NumberFormatInfo();
      numberFormatInfo.NumberDecimalSeparator = ".";
      int size = 0;
      // These are defaults for keys missing from the file. sf stays 500, a zero sw_hz skips the
      // width recalculation, and a false double_data reads the points as 4-byte integers.
      double sf = 500.0;
      int bytes_read = 0;
      double sw_hz = 0.0;
      double scale_factor = 1.0;
      bool double_data = false;
      if (q.data_type != 0 && q.data_type != 1)
        return -1;
      string real_path = string.Format("{0}1D_real", q.data_folder);
      string imag_path = string.Format("{0}1D_imag", q.data_folder);
      string par_path = string.Format("{0}1D_par", q.data_folder);
      StreamReader streamReader;
      try
      {
        streamReader = new StreamReader(par_path);
      }
      catch (System.Exception ex)
      {
        // During auto_load the message box is suppressed, but the error is still logged.
        if (!gp.auto_load)
          MessageBox.Show(string.Format("read_proc_1D():\n  {0}", ex.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        util.log_error("read_proc_1D(): " + ex.Message);
        return -2;
      }
      scale_factor = 1.0;
      string[] words;
      string line;
      while ((line = streamReader.ReadLine()) != null)
      {
        // Lines of three characters or fewer are skipped, which keeps words[0] and words[1]
        // from being read on blank lines.
        if (line.Length > 3)
        {
          // Splits on spaces and '=' and drops empty pieces, so "sf= 400.13" gives ["sf",
          // "400.13"]. Keys match exactly and case-sensitively. Unknown keys and "##" lines match
          // nothing and are ignored. A matching key with no value makes words[1] throw, which
          // returns -3.
          words = line.Split(new char[2]
          {
            ' ',
            '='
          }, StringSplitOptions.RemoveEmptyEntries);
          try
          {
            if (object.Equals(words[0], "title"))
            {
              // Drops the seven characters "title= " as save_proc_1D writes them. The rest of the
              // line is kept whole, so spaces inside the title survive, which Split would not
              // allow.
              string title = line.Remove(0, 7);
              gp.plot_title = title.Replace(";;", "\r\n");
            }
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "size"))
              size = Convert.ToInt32(words[1]);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "sf"))
              sf = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          // This range test runs after every line, not only after the sf line. A value outside 0.1
          // to 10000, such as 0.05, therefore stops the read with -3 as soon as it is parsed.
          if (sf > 10000.0 || sf < 0.1)
          {
            util.show_and_log("read_proc_1D(): " + line, "sf out of range");
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "sf_trans"))
            {
              // The transmitter frequency is copied into both q and p.
              q.SFO1 = Convert.ToDouble(words[1], numberFormatInfo);
              p.SFO1 = q.SFO1;
            }
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "sw"))
            {
              sw_hz = Convert.ToDouble(words[1], numberFormatInfo);
              // A width above 1e8 Hz stops the read with -3.
              if (sw_hz > 1.0 * Math.Pow(10.0, 8.0) || sf < 0.001)
              {
                util.show_and_log("read_proc_1D(): " + line, "sw out of range");
                return -3;
              }
            }
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            // Every point read below is multiplied by this value.
            if (object.Equals(words[0], "scale_factor"))
              scale_factor = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "vscale"))
              gp.expt_scale = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "data_max"))
              gp.data_max = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "integ_scale"))
              gp.integ_scale = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "integ_cal"))
              gp.integ_cal = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "freq1"))
              gp.freq1 = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "freq2"))
              gp.freq2 = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "roi1_freq1"))
              gp.roi_1_f2_left = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "roi1_freq2"))
              gp.roi_1_f2_right = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "roi2_freq1"))
              gp.roi_2_f2_left = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "roi2_freq2"))
              gp.roi_2_f2_right = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "roi3_freq1"))
              gp.roi_3_f2_left = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "roi3_freq2"))
              gp.roi_3_f2_right = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            // The phase values go into p, while the window settings below go into q.
            if (object.Equals(words[0], "phase0"))
              p.PHC0 = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "phase1"))
              p.PHC1 = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "wdw"))
              q.WDW = Convert.ToInt32(words[1]);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "lb"))
              q.LB = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "gf"))
              q.GB = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "ssb"))
              q.ssb = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "x_size"))
              gp.plot_xsize = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "y_size"))
              gp.plot_ysize = Convert.ToDouble(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            // Convert.ToBoolean accepts "True" or "False" in any letter case. Any other text
            // throws and returns -3.
            if (object.Equals(words[0], "plot_axis"))
              gp.plot_axis = Convert.ToBoolean(words[1]);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "plot_frame"))
              gp.plot_frame = Convert.ToBoolean(words[1]);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "plot_integrals"))
              gp.plot_integrals = Convert.ToBoolean(words[1]);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "plot_parameters"))
              gp.plot_parameters = Convert.ToBoolean(words[1]);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "plot_peak_labels"))
              gp.plot_peak_labels = Convert.ToBoolean(words[1]);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "plot_simulated"))
              gp.plot_simulated = Convert.ToBoolean(words[1]);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "plot_spectrum"))
              gp.plot_spectrum = Convert.ToBoolean(words[1]);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "plot_title_flag"))
              gp.plot_title_flag = Convert.ToBoolean(words[1]);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "plot_grid"))
              gp.plot_grid = Convert.ToBoolean(words[1]);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            // The font heights and pen thickness are parsed as single-precision values.
            if (object.Equals(words[0], "axis_font_height"))
              gp.axis_font_height = Convert.ToSingle(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "peak_font_height"))
              gp.peak_font_height = Convert.ToSingle(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "integ_font_height"))
              gp.integ_font_height = Convert.ToSingle(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "title_font_height"))
              gp.title_font_height = Convert.ToSingle(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "par_font_height"))
              gp.par_font_height = Convert.ToSingle(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            if (object.Equals(words[0], "spect_pen_thickness"))
              gp.spect_pen_thickness = Convert.ToSingle(words[1], numberFormatInfo);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
          try
          {
            // Chooses the binary layout used by both data loops below: 8-byte doubles when true,
            // 4-byte integers otherwise.
            if (object.Equals(words[0], "double_data"))
              double_data = Convert.ToBoolean(words[1]);
          }
          catch (System.Exception ex)
          {
            util.show_and_log("read_proc_1D(): " + line, ex.Message);
            return -3;
          }
        }
      }
      streamReader.Close();
      // Every size-derived value is computed only after the whole file is read, so the order of
      // keys in the file does not matter. A new size is copied to p and q, and hzperpt is
      // refreshed from the current SW. gp's arrays are then freed and reallocated for the new
      // size. A file with no size line leaves size at 0, so SI becomes 0 and no points are read.
      if (size != q.SI)
      {
        p.SI = size;
        q.SI = p.SI;
        q.hzperpt = q.SW * q.SFO1 / q.SI;
        util.free_proc(gp);
        util.alloc_proc(gp, p, q);
      }
      // The offset follows (SFO1 - SF) * 1e6 + SW * SFO1 / 2. For example, SFO1 400.13, SF 400.10
      // and SW 20 give 30000 + 4001.3 = 34001.3.
      if (sf != q.SF)
      {
        q.SF = sf;
        p.SF = q.SF;
        q.offset = (q.SFO1 - p.SF) * 1000000.0 + q.SW * q.SFO1 / 2.0;
      }
      // When the file gives a width in Hz, SW, hzperpt and the offset are rebuilt from it. freq1
      // and freq2 are then set to span the full width, overriding any values read from the file.
      // For example, sw_hz 8000 with SFO1 = SF = 400 and SI 16384 gives SW 20, hzperpt 0.48828125,
      // freq1 4000 and freq2 -4000.
      if (sw_hz != 0.0)
      {
        q.SW = sw_hz / q.SFO1;
        q.hzperpt = sw_hz / q.SI;
        q.offset = (q.SFO1 - p.SF) * 1000000.0 + q.SW * q.SFO1 / 2.0;
        gp.freq1 = q.offset;
        gp.freq2 = q.offset - sw_hz;
      }
      BinaryReader binaryReader;
      FileStream stream;
      try
      {
        // FileShare.Read lets other readers open the file at the same time.
        stream = new FileStream(real_path, FileMode.Open, FileAccess.Read, FileShare.Read);
        binaryReader = new BinaryReader(stream);
      }
      catch (System.Exception ex)
      {
        util.show_and_log("read_proc_1D(): ", ex.Message);
        return -3;
      }
      try
      {
        // Exactly q.SI values are read, 8 or 4 bytes each, and scaled by scale_factor. A file
        // shorter than that throws at its end, which returns -4.
        for (int index = 0; index < q.SI; ++index)
        {
          if (double_data)
          {
            gp.data_array[index] = binaryReader.ReadDouble() * scale_factor;
            bytes_read += 8;
          }
          else
          {
            gp.data_array[index] = binaryReader.ReadInt32() * scale_factor;
            bytes_read += 4;
          }
        }
      }
      catch (System.Exception ex)
      {
        util.show_and_log("read_proc_1D(): ", ex.Message);
        return -4;
      }
      stream.Close();
      binaryReader.Close();
      try
      {
        stream = new FileStream(imag_path, FileMode.Open, FileAccess.Read, FileShare.Read);
        binaryReader = new BinaryReader(stream);
      }
      catch (System.Exception ex)
      {
        util.show_and_log("read_proc_1D() exception: ", ex.Message);
        return -5;
      }
      try
      {
        // Imaginary points are read only for double data. Otherwise i_data_array is left
        // untouched, but the imaginary file must still open or the method returns -5.
        for (int index = 0; index < q.SI; ++index)
        {
          if (double_data)
          {
            gp.i_data_array[index] = binaryReader.ReadDouble() * scale_factor;
            bytes_read += 8;
          }
        }
      }
      catch (System.Exception ex)
      {
        util.show_and_log("read_proc_1D() exception: ", ex.Message);
        return -6;
      }
      stream.Close();
      binaryReader.Close();
      // The display mode is switched only when at least one byte was read.
      if (bytes_read > 0)
        gp.display_mode = 0;
      if (gp.log_on)
        util.log_error(string.Format("read_proc_1D(): bytes read = {0}", bytes_read));
      // Returns the total bytes from both files. For example, 16384 double points in each file
      // give 262144.
      return bytes_read;
    }
  }
}
