/*
 * Loads a processed two-dimensional data set from the folder in q.data_folder. It reads a text
 * parameter file of key/value lines first, then up to four binary quadrant files of 32-bit
 * integers. Parsed values go into the shared gp, p, p_f1, q and q_f1 objects: plain keys feed the
 * direct-dimension objects (p, q) and keys ending in _f1 or _indirect feed the indirect ones.
 * Sizes and frequencies from the text decide the array dimensions, so all text is parsed, derived
 * values are recomputed and alloc_rows is called before any binary data is read. The result is the
 * number of data bytes read, or a negative code when a step fails.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Globalization;


namespace SpinWorks
{
 static partial class file_util
 {
   /// <summary>
   /// Returns -1 for a q.data_type other than 0 or 1, -4 when the parameter file cannot be opened,
   /// and -3 on a malformed key or a short binary file. Otherwise it returns the total bytes read
   /// from the quadrant files, which is 0 when none of the four could be opened.
   /// </summary>
   public static int read_proc_2D(global_par gp, data_par p, data_par p_f1, data_par q, data_par q_f1)
   {
    // reads and processes 2D data from a directory

    string line;
    // Splitting on both space and '=' with empty entries removed gives the same words for
    // "size=1024", "size = 1024" and "size 1024": the key in words[0] and the value in words[1].
    char[] delim = { ' ', '=' };
    string[] words;
    // Floating-point values are parsed with '.' as the decimal separator whatever the machine
    // culture is. The integer and boolean conversions below do not pass this format.
    NumberFormatInfo dp = new NumberFormatInfo();
    Int32 size = 0;
    Int32 size_f1 = 0;
    Int32 bytes = 0;
    Int32 i, j;
    // These defaults apply when the file lacks the key. Both reference frequencies default to 500,
    // and a width of 0 means no width was given, so the post-parse width blocks are skipped.
    double sf = 500.0, sf_f1 = 500.0, bf1_sw = 0.0, bf2_sw = 0.0;
    // A default of 1 leaves the binary integers unscaled apart from the conversion to float.
    double scale_factor = 1.0;

    dp.NumberDecimalSeparator = ".";
    // Clearing both paths first means a parameter file without f2_path or f1_path leaves null
    // rather than a path left over from an earlier load.
    gp.f2_trace_path = null;
    gp.f1_trace_path = null;

    if ((q.data_type != 0) && (q.data_type != 1))
      return -1;

    // Each path is a plain concatenation, so data_folder must already end with a directory
    // separator. The four quadrant files fill rows_real, rows_imag, irows_real and irows_imag, and
    // 2D_par holds the text parameters.
    string path1 = string.Format("{0}2D_rr",q.data_folder);
    string path2 = string.Format("{0}2D_ri",q.data_folder);
    string path3 = string.Format("{0}2D_ir",q.data_folder);
    string path4 = string.Format("{0}2D_ii",q.data_folder);
    string path5 = string.Format("{0}2D_par",q.data_folder);

    FileStream ifp;
    BinaryReader br;

    StreamReader fs;

    try
    {
      fs = new StreamReader(path5);
    }
    catch (Exception a)
    {
      // auto_load suppresses only this dialog, and the return code is still -4. Parse errors later
      // on show dialogs regardless of auto_load.
      if (!gp.auto_load)
        MessageBox.Show(String.Format("read_proc_2D():\n  {0}", a.Message),
                         "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
      return -4;
    }

    while ((line = fs.ReadLine()) != null)
    {
      // Lines of three characters or fewer are skipped. A longer line made only of spaces and '='
      // yields no words, so the first check throws on words[0] and the method returns -3 through
      // the title handler.
      if (line.Length > 3)
      {
       words = line.Split(delim,StringSplitOptions.RemoveEmptyEntries);

       // Every key test runs for every line, with no else chain. Only the block whose key equals
       // words[0] exactly (case-sensitive) assigns. A matched key with no value throws on
       // words[1], and its handler returns -3. A key repeated in the file takes its last value.
       try
       {
        if (words[0].Equals("title"))
        {
         // The first seven characters, the key and separator of "title =", are dropped and the
         // rest of the raw line is kept, spaces included; ";;" then becomes a line break. Example:
         // "title = A;;B" is stored as " A", CRLF, "B". A title line shorter than seven characters
         // throws and returns -3.
         var words2 = line.Remove(0,7);
         gp.plot_title = words2.Replace(";;",Convert.ToString("\r\n"));
        }
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("title {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        // size is the number of values per row (the inner read loop) and size_f1 is the number of
        // rows. Both are applied to SI after parsing.
        if (words[0].Equals("size"))
         size = Convert.ToInt32(words[1]);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("size {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        if (words[0].Equals("size_f1"))
         size_f1 = Convert.ToInt32(words[1]);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("size_f1 {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        if (words[0].Equals("scale_factor"))
	 scale_factor = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("scale_factor {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        if (words[0].Equals("sf"))
	 sf = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("sf {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        if (words[0].Equals("sf_f1"))
	 sf_f1 = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("sf_f1 {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        // The transmitter frequency is copied into both p and q because the post-parse formulas
        // read q.SFO1. It takes effect before those formulas because they run only after the whole
        // file is read.
        if (words[0].Equals("sf_trans"))
	{
	 q.SFO1 = Convert.ToDouble(words[1], dp);
	 p.SFO1 = q.SFO1;
	}
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("sf_trans {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        if (words[0].Equals("sf_trans_f1"))
	{
	 q_f1.SFO1 = Convert.ToDouble(words[1], dp);
	 p_f1.SFO1 = q_f1.SFO1;
	}
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("sf_trans_f1 {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try 
       {
	 // The widths are held in locals and applied only after the file is read, so their position in
	 // the file does not matter.
	 if (words[0].Equals("sw"))
	   bf2_sw = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
	 MessageBox.Show(String.Format("sw {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	 return -3;
       }

       try 
       {
	 if (words[0].Equals("sw_f1"))
	   bf1_sw = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
	 MessageBox.Show(String.Format("sw_f1 {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	 return -3;
       }

       try
       {
        // In the roi keys, freq1 and freq2 set the left and right edges of gp's region fields. The
        // _indirect variants go to the f1 edges and the plain ones to the f2 edges.
        if (words[0].Equals("roi1_freq1"))
         gp.roi_1_f2_left = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("roi1_freq1 {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        if (words[0].Equals("roi1_freq2"))
         gp.roi_1_f2_right = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("roi1_freq2 {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        if (words[0].Equals("roi1_freq1_indirect"))
         gp.roi_1_f1_left = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("roi1_freq1_indirect {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        if (words[0].Equals("roi1_freq2_indirect"))
         gp.roi_1_f1_right = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("roi1_freq2_indirect {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        if (words[0].Equals("roi2_freq1"))
         gp.roi_2_f2_left = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("roi2_freq1 {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        if (words[0].Equals("roi2_freq2"))
         gp.roi_2_f2_right = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("roi2_freq2 {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        if (words[0].Equals("roi2_freq1_indirect"))
         gp.roi_2_f1_left = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("roi2_freq1_indirect {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        if (words[0].Equals("roi2_freq2_indirect"))
         gp.roi_2_f1_right = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("roi2_freq2_indirect {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        if (words[0].Equals("roi3_freq1"))
         gp.roi_3_f2_left = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("roi3_freq1 {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        if (words[0].Equals("roi3_freq2"))
         gp.roi_3_f2_right = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("roi3_freq2 {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        if (words[0].Equals("roi3_freq1_indirect"))
         gp.roi_3_f1_left = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("roi3_freq1_indirect {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        if (words[0].Equals("roi3_freq2_indirect"))
         gp.roi_3_f1_right = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("roi3_freq2_indirect {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        // Phase corrections are stored only in p and p_f1, not in q or q_f1.
        if (words[0].Equals("phase0"))
         p.PHC0 = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("phase0 {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        if (words[0].Equals("phase1"))
         p.PHC1 = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("phase1 {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        if (words[0].Equals("phase0_f1"))
         p_f1.PHC0 = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("phase0_f1 {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

       try
       {
        if (words[0].Equals("phase1_f1"))
         p_f1.PHC1 = Convert.ToDouble(words[1], dp);
       }
       catch (Exception a)
       {
        MessageBox.Show(String.Format("phase1_f1 {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return -3;
       }

      try
      {
       // Window type, line broadening, gf and ssb go only into q and q_f1.
       if (words[0].Equals("wdw"))
        q.WDW = Convert.ToInt32(words[1]);
      }
      catch (Exception a)
      {
       MessageBox.Show(String.Format("wdw {0}\n{1}", line, a.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
       return -3;
      }

      try
      {
       if (words[0].Equals("wdw_f1"))
        q_f1.WDW = Convert.ToInt32(words[1]);
      }
      catch (Exception a)
      {
       MessageBox.Show(String.Format("wdw_f1 {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
       return -3;
      }

      try
      {
       if (words[0].Equals("lb"))
        q.LB = Convert.ToDouble(words[1], dp);
      }
      catch (Exception a)
      {
       MessageBox.Show(String.Format("lb {0}\n{1}", line, a.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
       return -3;
      }

      try
      {
       if (words[0].Equals("lb_f1"))
        q_f1.LB = Convert.ToDouble(words[1], dp);
      }
      catch (Exception a)
      {
       MessageBox.Show(String.Format("lb_f1 {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
       return -3;
      }

      try
      {
       if (words[0].Equals("gf"))
        q.GB = Convert.ToDouble(words[1], dp);
      }
      catch (Exception a)
      {
       MessageBox.Show(String.Format("gf {0}\n{1}", line, a.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
       return -3;
      }

      try
      {
       if (words[0].Equals("gf_f1"))
        q_f1.GB = Convert.ToDouble(words[1], dp);
      }
      catch (Exception a)
      {
       MessageBox.Show(String.Format("gf_f1 {0}\n{1}", line, a.Message),"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
       return -3;
      }

      try
      {
       if (words[0].Equals("ssb"))
        q.ssb = Convert.ToDouble(words[1], dp);
      }
      catch (Exception a)
      {
       MessageBox.Show(String.Format("ssb {0}\n{1}", line, a.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
       return -3;
      }

      try
      {
       if (words[0].Equals("ssb_f1"))
        q_f1.ssb = Convert.ToDouble(words[1], dp);
      }
      catch (Exception a)
      {
       MessageBox.Show(String.Format("ssb_f1 {0}\n{1}", line, a.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
       return -3;
      }

      try
      {
       // Each linear-prediction key is mirrored into both q_f1 and p_f1. Errors here go through
       // util.show_and_log instead of a direct dialog, and still return -3.
       if (words[0].Equals("lp_f1"))
        {
         q_f1.lp = Convert.ToInt32(words[1]);
	 p_f1.lp = q_f1.lp;
	}
      }
      catch (Exception f)
      {
       util.show_and_log(line + "  " + f.Message);
       return -3;
      }

      try
      {
       if (words[0].Equals("lp_coef_f1"))
        {
         q_f1.lp_coef = Convert.ToInt32(words[1]);
	 p_f1.lp_coef = q_f1.lp_coef;
	}
      }
      catch (Exception f)
      {
       util.show_and_log(line + "  " + f.Message);
       return -3;
      }

      try
      {
       if (words[0].Equals("lp_cutoff_f1"))
        {
         q_f1.lp_cutoff = Convert.ToDouble(words[1], dp);
	 p_f1.lp_cutoff = q_f1.lp_cutoff;
	}
      }
      catch (Exception f)
      {
       util.show_and_log(line + "  " + f.Message);
       return -3;
      }

      try
      {
       if (words[0].Equals("lp_input_f1"))
        {
         q_f1.lp_input = Convert.ToInt32(words[1]);
	 p_f1.lp_input = q_f1.lp_input;
	}
      }
      catch (Exception f)
      {
       util.show_and_log(line + "  " + f.Message);
       return -3;
      }

      try
      {
       if (words[0].Equals("lp_pred_f1"))
        {
         q_f1.lp_pred = Convert.ToInt32(words[1]);
	 p_f1.lp_pred = q_f1.lp_pred;
	}
      }
      catch (Exception f)
      {
       util.show_and_log(line + "  " + f.Message);
       return -3;
      }

	try
	{
	  // The Length check tolerates a missing value, and a failure only shows a message without
	  // ending the load. Only the first token is stored, so a path containing a space or '=' is
	  // cut at that character.
	  if (words[0].Equals("f2_path") && (words.Length > 1))
	    gp.f2_trace_path = words[1];
	}
	catch (Exception a)
	{
	  MessageBox.Show(String.Format("f2_path {0}\n{1}", line, a.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	}

	try
	{
	  if (words[0].Equals("f1_path") && (words.Length > 1))
	    gp.f1_trace_path = words[1];
	}
	catch (Exception a)
	{
	  MessageBox.Show(String.Format("f1_path {0}\n{1}", line, a.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	}

        try
        {
	  if (words[0].Equals("x_size"))
              gp.plot_xsize = Convert.ToDouble(words[1], dp);
	}
        catch (Exception a)
        {
	  MessageBox.Show(String.Format("xsize {0}\n{1}", line, a.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	  return -3;
	}

        try
        {
	  if (words[0].Equals("y_size"))
              gp.plot_ysize = Convert.ToDouble(words[1], dp);
	}
        catch (Exception a)
        {
	  MessageBox.Show(String.Format("ysize {0}\n{1}", line, a.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	  return -3;
	}

       try
       {
	// Convert.ToBoolean accepts "True" or "False" in any letter case. Other text such as "1" or
	// "yes" throws and ends the load with -3.
	if (words[0].Equals("plot_axis"))
	 gp.plot_axis = Convert.ToBoolean(words[1]);
       }
       catch (Exception a)
       {
	 MessageBox.Show(String.Format("plot_axis {0}\n{1}", line, a.Message),
	                 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	 return -3;
       }

       try
       {
	if (words[0].Equals("plot_frame"))
	 gp.plot_frame = Convert.ToBoolean(words[1]);
       }
       catch (Exception a)
       {
	 MessageBox.Show(String.Format("plot_frame {0}\n{1}", line, a.Message),
	                 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	 return -3;
       }

       try
       {
	if (words[0].Equals("plot_integrals"))
	 gp.plot_integrals = Convert.ToBoolean(words[1]);
       }
       catch (Exception a)
       {
	 MessageBox.Show(String.Format("plot_integrals {0}\n{1}", line, a.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	 return -3;
       }

       try
       {
	if (words[0].Equals("plot_parameters"))
	 gp.plot_parameters = Convert.ToBoolean(words[1]);
       }
       catch (Exception a)
       {
	 MessageBox.Show(String.Format("plot_parameters {0}\n{1}", line, a.Message),
	                 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	 return -3;
       }

       try
       {
	if (words[0].Equals("plot_peak_labels"))
	 gp.plot_peak_labels = Convert.ToBoolean(words[1]);
       }
       catch (Exception a)
       {
	 MessageBox.Show(String.Format("plot_peak_labels {0}\n{1}", line, a.Message),
	                 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	 return -3;
       }

       try
       {
	if (words[0].Equals("plot_simulated"))
	 gp.plot_simulated = Convert.ToBoolean(words[1]);
       }
       catch (Exception a)
       {
	 MessageBox.Show(String.Format("plot_simulated {0}\n{1}", line, a.Message),
	                 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	 return -3;
       }

       try
       {
	 if (words[0].Equals("plot_spectrum"))
	   gp.plot_spectrum = Convert.ToBoolean(words[1]);
       }
       catch (Exception a)
       {
	 MessageBox.Show(String.Format("plot_spectrum {0}\n{1}", line, a.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	 return -3;
       }

       try
       {
	if (words[0].Equals("plot_title_flag"))
	 gp.plot_title_flag = Convert.ToBoolean(words[1]);
       }
       catch (Exception a)
       {
	 MessageBox.Show(String.Format("plot_title_flag {0}\n{1}", line, a.Message),
	                 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	 return -3;
       }

       try
       {
	if (words[0].Equals("plot_grid"))
	 gp.plot_grid = Convert.ToBoolean(words[1]);
       }
       catch (Exception a)
       {
	 MessageBox.Show(String.Format("plot_grid {0}\n{1}", line, a.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	 return -3;
       }

       try
       {
	if (words[0].Equals("parameters_right"))
	  gp.parameters_right = Convert.ToBoolean(words[1]);
       }
       catch (Exception a)
       {
	 MessageBox.Show(String.Format("parameters_right {0}\n{1}", line, a.Message),
	                 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	 return -3;
       }

       try
       {
	// Font heights and pen thickness are parsed as float using the '.' separator.
	if (words[0].Equals("axis_font_height"))
	 gp.axis_font_height = Convert.ToSingle(words[1], dp);
       }
       catch (Exception a)
       {
	 MessageBox.Show(String.Format("axis_font_height {0}\n{1}", line, a.Message),
	                 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	 return -3;
       }

       try
       {
	if (words[0].Equals("peak_font_height"))
	 gp.peak_font_height = Convert.ToSingle(words[1], dp);
       }
       catch (Exception a)
       {
	 MessageBox.Show(String.Format("peak_font_height {0}\n{1}", line, a.Message),
	                 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	 return -3;
       }

       try
       {
	if (words[0].Equals("integ_font_height"))
	 gp.integ_font_height = Convert.ToSingle(words[1], dp);
       }
       catch (Exception a)
       {
	 MessageBox.Show(String.Format("integ_font_height {0}\n{1}", line, a.Message),
	                 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	 return -3;
       }

       try
       {
	if (words[0].Equals("title_font_height"))
	 gp.title_font_height = Convert.ToSingle(words[1], dp);
       }
       catch (Exception a)
       {
	 MessageBox.Show(String.Format("title_font_height {0}\n{1}", line, a.Message),
	                 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	 return -3;
       }

       try
       {
	if (words[0].Equals("par_font_height"))
	 gp.par_font_height = Convert.ToSingle(words[1], dp);
       }
       catch (Exception a)
       {
	 MessageBox.Show(String.Format("par_font_height {0}\n{1}", line, a.Message),
	                 "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	 return -3;
       }

       try
       {
	if (words[0].Equals("spect_pen_thickness"))
	 gp.spect_pen_thickness = Convert.ToSingle(words[1], dp);
       }
       catch (Exception a)
       {
	 MessageBox.Show(String.Format("spect_pen_thickness {0}\n{1}", line, a.Message)
	                ,"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
	 return -3;
       }
      }
    }

    fs.Close();

    // SI changes only when the file's size differs from it. A file with no size key leaves size at
    // 0, which sets SI to 0. hzperpt here combines the current q.SW with the SFO1 just parsed, and
    // the sw block below recomputes it when a width was given.
    if (size != q.SI)
    {
      p.SI = size;
      q.SI = p.SI;
      q.hzperpt = q.SW * q.SFO1 / q.SI;
    }

    // offset is the high end of the axis: the gap SFO1 minus SF times 1e6, plus half the width
    // SW*SFO1. Example: SFO1 500.001, SF 500 and SW 10 give 1000 + 2500.005 = 3500.005.
    if (sf != q.SF)
    {
      q.SF = sf;
      p.SF = q.SF;
      q.offset = (q.SFO1 - p.SF)*1000000.0 + q.SW*q.SFO1/2.0;
    }

    // This block applies the same size rule to the indirect dimension. A missing size_f1 sets
    // q_f1.SI to 0, which leaves zero rows to allocate and read.
    if (size_f1 != q_f1.SI)
    {
      p_f1.SI = size_f1;
      q_f1.SI = p_f1.SI;
      q_f1.hzperpt = q_f1.SW * q_f1.SFO1 / q_f1.SI;
    }

    if (sf_f1 != q_f1.SF)
    {
      q_f1.SF = sf_f1;
      p_f1.SF = q_f1.SF;
      q_f1.offset = (q_f1.SFO1 - p_f1.SF)*1000000.0 + q_f1.SW*q_f1.SFO1/2.0;
    }

    // This block runs after the size and sf blocks, so it uses the updated q.SI and p.SF, and its
    // hzperpt and offset replace theirs. Example: sw 5000, SFO1 500, SI 1024 and SF 500 give SW
    // 10, hzperpt about 4.883, offset 2500, freq1 2500 and freq2 -2500.
    if (bf2_sw != 0.0)
    {
      q.SW = bf2_sw / q.SFO1;
      q.hzperpt = bf2_sw / q.SI;
      q.offset = (q.SFO1 - p.SF)*1000000.0 + q.SW*q.SFO1/2.0;
      gp.freq1 = q.offset;
      gp.freq2 = q.offset - bf2_sw;
    }

    // This is the same derivation for the indirect dimension, and it sets the indirect display
    // range in freq1_indirect and freq2_indirect.
    if (bf1_sw != 0.0)
    {
      q_f1.SW = bf1_sw / q_f1.SFO1;
      q_f1.hzperpt = bf1_sw / q_f1.SI;
      q_f1.offset = (q_f1.SFO1 - p_f1.SF)*1000000.0 + q_f1.SW*q_f1.SFO1/2.0;
      gp.freq1_indirect = q_f1.offset;
      gp.freq2_indirect = q_f1.offset - bf1_sw;
    }

    // Allocation must come after the SI updates. The arrays are sized q_f1.SI rows by q.SI
    // columns, matching the read loops below.
    util_2D.alloc_rows(q_f1.SI, q.SI, gp, q, q_f1);

    try
    {
      // A missing rr file is shown and logged but does not stop the load. The other three files
      // are still tried, and their absence is only logged.
      ifp = new FileStream(path1, FileMode.Open);
      br = new BinaryReader(ifp);
    }
    catch (Exception a)
    {
      util.show_and_log("read_proc_2D(): no real-real data??: ", a.Message);
      br = null;
      ifp = null;
    }

    if ((br != null) && (ifp != null))
    {
      try
      {
        // Values are read row by row, each row holding q.SI 32-bit integers in BinaryReader's
        // little-endian order, and each is scaled. A file shorter than q_f1.SI*q.SI*4 bytes throws
        // and returns -3, while extra trailing bytes are ignored. Example: 256 rows of 1024 values
        // need 1,048,576 bytes.
        for(i = 0 ; i < q_f1.SI ; ++i)
            for(j = 0 ; j < q.SI ; ++j)
            {
                gp.rows_real[i,j] = br.ReadInt32() * (float)scale_factor;
                // bytes counts 4 per value across all four files, so it is the sum of the sizes
                // actually consumed.
                bytes += 4;
            }
      }
      catch (Exception a)
      {
        util.show_and_log("read_proc_2D():", a.Message);
        return -3;
      }

      ifp.Close();
      br.Close();
    }

    // ifp and br are reused for each file. The catch resets them to null so that a failed open
    // skips the read instead of using the previous, already closed stream.
    try
    {
      ifp = new FileStream(path2, FileMode.Open);
      br = new BinaryReader(ifp);
    }
    catch (Exception a)
    {
      // The ri, ir and ii files are optional in the same way, but a failed open is only written to
      // the log in scratch_folder, without a dialog.
      util.log_error(a.Message, gp.scratch_folder);
      br = null;
      ifp = null;
    }

    if ((br != null) && (ifp != null))
    {
      try
      {
        for(i = 0 ; i < q_f1.SI ; ++i)
            for(j = 0 ; j < q.SI ; ++j)
            {
                gp.rows_imag[i,j] = br.ReadInt32() * (float)scale_factor;
                bytes += 4;
            }
      }
      catch (Exception a)
      {
        util.show_and_log("read_proc_2D(): ", a.Message);
        return -3;
      }

      ifp.Close();
      br.Close();
    }

    try
    {
      ifp = new FileStream(path3, FileMode.Open);
      br = new BinaryReader(ifp);
    }
    catch (Exception a)
    {
      util.log_error(a.Message, gp.scratch_folder);
      br = null;
      ifp = null;
    }

    if ((br != null) && (ifp != null))
    {
      try
      {
        for(i = 0 ; i < q_f1.SI ; ++i)
            for(j = 0 ; j < q.SI ; ++j)
            {
                gp.irows_real[i,j] = br.ReadInt32() * (float)scale_factor;
                bytes += 4;
            }
      }
      catch (Exception a)
      {
        util.show_and_log("read_proc_2D() ", a.Message);
        return -3;
      }

      ifp.Close();
      br.Close();
    }

    try
    {
      ifp = new FileStream(path4, FileMode.Open);
      br = new BinaryReader(ifp);
    }
    catch (Exception a)
    {
      util.log_error(a.Message, gp.scratch_folder);
      br = null;
      ifp = null;
    }

    if ((br != null) && (ifp != null))
    {
      try
      {
        for(i = 0 ; i < q_f1.SI ; ++i)
            for(j = 0 ; j < q.SI ; ++j)
            {
                gp.irows_imag[i,j] = br.ReadInt32()  * (float)scale_factor;
                bytes += 4;
            }
      }
      catch (Exception a)
      {
        util.show_and_log("read_proc_2D(): ", a.Message);
        return -3;
      }

      ifp.Close();
      br.Close();
    }

    // Scale factors are computed only after all quadrants are loaded, so they see the scaled data.
    util_2D.calc_scale_factors_2D(gp, q, q_f1);
    // The plot scale is set so the value in gp.data_max_2D spans 80% of gp.dysize. Example: dysize
    // 500 and data_max_2D 1e6 give 4e-4. This line reads gp as calc_scale_factors_2D leaves it.
    gp.expt_scale = gp.dysize * 0.8 / gp.data_max_2D;

    // display_mode switches only when some data was read. With no quadrant file, it keeps its
    // previous value.
    if (bytes > 0)
      gp.display_mode = 1;

    if (gp.log_on)
      util.log_error(String.Format("read_proc_2D(): bytes read = {0}",bytes));

    // A return of 0 lets callers tell "parameters loaded but no data" apart from the negative
    // error codes.
    return bytes;
   }
  }
}
