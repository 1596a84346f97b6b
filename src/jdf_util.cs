/*
 * Reads JDF binary NMR data files into the program's parameter and data structures. get_jdf_pars
 * loads the whole file into memory and decodes fixed-offset header fields into the shared static
 * header hd. It then walks the 64-byte parameter records and fills the direct-dimension (p, q) and
 * indirect-dimension (p_f1, q_f1) data_par objects, plus the plot limits in global_par. The data
 * readers then load the file again and depend on what that pass set: q.TD, q.SI and q.BYTORDA,
 * and, for 2D, hd.n_sections, hd.data_start, hd.data_length and hd.data_points. get_jdf_pars must
 * therefore run first, on the same file, before get_jdf_fid_1D, get_jdf_fid_2D or
 * get_jdf_spect_1D.
 */
using System;
using System.Windows.Forms;

namespace SpinWorks {
   /// <summary>
   /// Every member is static, so the header decoded by one call stays in hd and is what the later
   /// data-reading calls see.
   /// </summary>
   class jdf_util {
      /// <summary>
      /// Caps how many 64-byte parameter records are read; 8192 records cover a parameter block of
      /// up to 524288 bytes.
      /// </summary>
      private const int MAX_PAR_SIZE = 8192;

      /// <summary>
      /// One header instance for the whole process; each get_jdf_pars call overwrites its fields,
      /// and a 2D conversion reads whatever the most recent call left here.
      /// </summary>
      private static jdf_header hd = new jdf_header();

      /// <summary>
      /// These codes are compared both with the low six bits of the DATA_TYPE byte and with the
      /// per-dimension entries of data_axis_type.
      /// </summary>
      private const byte REAL = 1;  // Real header values listed
      private const byte TPPI = 2;  // N-type sampling = TPPI
      private const byte COMPLEX = 3;  // Complex data
      private const byte REAL_COMPLEX = 4;  // Hypercomplex, 4 dataset channels
      private const byte ENVELOPE = 5;  // Complex, but TPPI data

      private const int ONE_D = 1;
      private const int TWO_D = 2;
      private const int THREE_D = 3;
      private const int SMALL_TWO_D = 12;

      // header field names and byte offsets

      private const int ENDIAN = 8;  // 0 = little, 1 = big
      /// <summary>
      /// Single-byte fields: the dimension count at 12, the existence bit flags at 13 and the data
      /// type code at 14.
      /// </summary>
      private const int DATA_DIMENSION_NUMBER = 12;
      private const int DATA_DIMENSION_EXISTS = 13;
      private const int DATA_TYPE = 14;
      private const int TRANSLATE = 16;
      private const int DATA_AXIS_TYPE = 24;
      private const int DATA_UNITS = 32;  // unsigned integer;  0x0000 = Hz, 0x000B = arb
      private const int TITLE = 48;
      /// <summary>
      /// Each array field holds eight entries, one per dimension, and starts where the previous one
      /// ends: 176 plus 8 four-byte values gives 208, 208 plus 32 gives 240, and 240 plus 32 gives
      /// 272.
      /// </summary>
      private const int DATA_POINTS = 176;   // unsigned integer;  # complex pts (or pairs for 2D)
      private const int DATA_OFFSET_START = 208; // unsigned integer;  usually zero
      private const int DATA_OFFSET_STOP = 240;  // unsigned integer;  number of pts - 1
      /// <summary>
      /// Eight 8-byte doubles each: 272 plus 64 gives 336, and 336 plus 64 ends at 400.
      /// </summary>
      private const int DATA_AXIS_START = 272; // double;  in Hz (or index number if unitless)
      private const int DATA_AXIS_STOP = 336;  // double;  in Hz (or number of points if unitless)
      private const int COMMENT = 680;
      /// <summary>
      /// 1064 plus eight doubles gives 1128 (ZERO_POINT), and 1128 plus 64 gives 1192 (REVERSED),
      /// which holds eight single bytes.
      /// </summary>
      private const int BASE_FREQ = 1064; // double
      private const int REVERSED = 1192;  // BYTE (char), 1 = reversed spectrum
      private const int PARAM_START = 1212; // unsigned integer;  starting byte for parameter block
      private const int PARAM_LENGTH = 1216; // unsigned integer;  # bytes in parameter block
      private const int ZERO_POINT = 1128; // double; x pt corresponding to zero frequency
      private const int DATA_START = 1284; // unsigned integer;  byte offset for data section
      /// <summary>
      /// This 8-byte field ends at byte 1296, the furthest fixed header position read; the minimum
      /// file length check in get_jdf_pars is based on it.
      /// </summary>
      private const int DATA_LENGTH = 1288; // unsigned __int64;  bytes of data

      //  given file name of a .jdf file, return a structure par holding the
      //  relevant FID parameters.

      /*   JEOL data header

               file_identifier:  char [8];
               endian:  char;  "0" for little, "1" for big
               data_dimension_number:  char;

               data_dimension_exist   this is also abbreviated by "Data Dim" 
                 typedef enum            
                 {
                     NO_DATA ,
                     EXIST ,            bit 6 - y dimensions exist
                     REAL_EXIST ,
                     IMAGINARY_EXIST ,
                     COMPLEX_EXIST ,     lowest 5 bits of byte - 10000  (16) - x dimension exists
                     HYPERCOMPLEX_EXIST ,
                     ALL_EXIST 
                 }   DATA_EXIST ;
               char:  data_dimension_exist;

               date_type:  

                   typedef enum
                   {
                       REAL ,                    0x01  (data_type & TDR_MAIN_VALUE = 1)
                       TPPI ,                     0x02
                       COMPLEX ,                0x03
                       REAL_COMPLEX ,    0x04
                       ENVELOPE_COMPLEX  0x05
                   }   DATA_TYPE ;

               float:  translate[8];

                  typedef enum   values are from 13 (1Ch) to 15 (1Eh) [note - difference from glossary?!?
                   {
                       UNDIFINED ,
                       FID = 13 ,
                       SECONDARY ,
                       IMAGE ,
                       AMPLITUDE ,
                       PHASE ,
                       REAL_PART ,
                       IMAGINARY_PART
                   }   DATA_AXIS_TYPE 

               unsigned int:  data_units[4];  

                   0x0000  =  Hz
                   0x000B  =  arb

                   typedef enum
                   {
                       HZ = 0x0000 ,
                       KHZ = 0x0001 ,
                       MHZ = 0x0002 ,
                       GHZ = 0x0003 ,
                       THZ = 0x0004 ,

                       RAD_PER_SEC = 0x0501 ,
                       K_RAD_PER_SEC = 0x0502 ,
                       M_RAD_PER_SEC = 0x0503 ,
                       G_RAD_PER_SEC = 0x0504 ,
                       T_RAD_PER_SEC = 0x0505 ,

                       PPM = 0x0A02 ,

                       ARB_UNITS = 0x000B ,
                       INDEX = 0x0010
                   }   DATA_UNITS ; 

               char:  title[128];

               unsigned int:  data_points[8];

               unsigned int data_offset_start[8]

               unsigned int data_offset_stop [8];

               double data_axis_start[8];  // units of Hz

               double data_axis_stop [8];

               char comment [128];

               double base_freq [8];  

               char reversed [8];

               unsigned int param_start;

               unsigned int param_length;

               double zero random[8];  // data value corresponding to zero frequency

               unsigned int data_start;

               unsigned __int64 data_length
      */


      //  get parameters for a 1D or 2D from JDF binary header.

      public static int get_jdf_pars (string FileName,
         global_par gp, data_par p, data_par p_f1, data_par q, data_par q_f1) {

         // Returns -1 on any I/O or unsupported-type failure before parameters are filled.
         // Otherwise it returns 1 when data_units[0] is 0x1a01 and 2 in every other case. p and q
         // describe the direct dimension, and p_f1 and q_f1 are filled only for 2D (data_mode 1).
         int err_code = 0;
         int idx;
         byte[] buffer;
         long buf_len;
         // Each loop iteration below writes its own slot, so the array holds every record read, in
         // file order.
         jdf_parameter[] temp_par = new jdf_parameter[MAX_PAR_SIZE];

         // fields extracted from the parameter section

         double SF, offset = 0.0, SFO1 = 0.0, SW = 0.0;
         // The _f1 values come from the Y_ parameter records and describe the indirect dimension;
         // they stay zero when a file has no such records.
         double SF_f1, offset_f1 = 0.0, SFO1_f1 = 0.0, SW_f1 = 0.0;
         int TD = 0, TD_f1 = 0;
         int rec_loop_number, ID_f1;
         bool[] dim_exist = new bool[8];
         // Becomes true when a DIGITAL_FILTER value contains TRUE; it switches on the group-delay
         // calculation and sets aq_mode to 3.
         bool s_flag = false;
         // orders_n comes from the first ORDERS token and is the stage count for
         // calc_JEOL_group_delay; orders and factors hold at most eight stages each.
         int orders_n = 0;
         double[] orders = new double[8], factors = new double[8];


         // parts of header to get:
         // NS
         // SW
         // TD

         // place into full buffer

         System.IO.FileInfo myFile;
         
         // A malformed path makes the FileInfo constructor throw; the message is shown and logged
         // and -1 returned.
         try {
            myFile = new System.IO.FileInfo (FileName);
         }
         catch (Exception ex) {
            util.show_and_log(ex.Message);
            return -1;
         }

         // Length throws when the file does not exist, so a missing file is reported here rather
         // than at open.
         try {
            buf_len = myFile.Length;
         }
         catch (Exception ex) {
            util.show_and_log(ex.Message);
            return -1;
         }

         // 1288 + 8 = 1296 bytes is the end of the last fixed header field, so every fixed-offset
         // read below stays inside the buffer.
         if (buf_len < DATA_LENGTH + 8) {
            util.show_and_log("get_jdf_file():  " + FileName + " is too short for a JDF header");
            return -1;
         }

         // The whole file is held in memory; the parameter block and data section are both indexed
         // directly from this buffer.
         buffer = new byte[buf_len];
         char[] delims = {' ', '=', ','};
         string[] order_strings;

         System.IO.FileStream fileStream;

         try {
            fileStream = new System.IO.FileStream (FileName, System.IO.FileMode.Open, 
                System.IO.FileAccess.Read);
         }
         catch (Exception ex) {
            util.show_and_log("get_jdf_file():  " +
                FileName + ex.Message);
            return -1;
         }
         
         System.IO.BinaryReader inStream = new System.IO.BinaryReader (fileStream);

         try {
            // Reads byte by byte up to the length reported above; a file that shrinks meanwhile
            // raises EndOfStreamException, handled below.
            for (int i = 0; i < buf_len; i++) {
               buffer[i] = inStream.ReadByte();
            }
            ++err_code;  // err_code = 1 at this point
         }
         catch (Exception ex) {
             // Read failures are shown in a message box and logged, and the stream is closed
             // before returning -1.
             MessageBox.Show(ex.Message, "SpinWorks 4",
                MessageBoxButtons.OK, MessageBoxIcon.Error);

            util.log_error("get_jdf_file():  " +
                                   FileName + ex.Message);
            fileStream.Close();
            return -1;
         }
         fileStream.Close();
         inStream.Close();


         // Each of the 8 bytes is widened to one char; padding bytes are kept in the string.
         hd.file_identifier = get_string_from_jdf(buffer, 0, 8);
         idx = ENDIAN;
         // 0 means little-endian. This byte later decides whether parameter values are
         // byte-reversed and sets q.BYTORDA.
         hd.endian = buffer[idx];

         idx = DATA_DIMENSION_NUMBER;
         hd.data_dimension_number = buffer[idx];

         idx = DATA_DIMENSION_EXISTS;
         hd.data_dimension_exist = buffer[idx];

         // Bit 0x80 marks the x dimension and bit 0x40 the y dimension.
         if ((hd.data_dimension_exist & 0x80) != 0) {
            dim_exist[0] = true;
         }

         if ((hd.data_dimension_exist & 0x40) != 0) {
            dim_exist[1] = true;
         }

         idx = DATA_TYPE;
         hd.data_type = buffer[idx];

         idx = TRANSLATE;
         for (int i = 0; i < 8; i++) {
            hd.translate[i] = buffer[idx+i];
         }

         // Only the low six bits are compared, so 0x41 reads as REAL (1D, data_mode 0) and 0x42 as
         // TPPI (2D, data_mode 1). Any other value, e.g. COMPLEX (3), returns -1 before any
         // parameter is filled.
         if ((hd.data_type & 0x3f) == REAL) { // type = Real or Tppi
            q.data_mode = 0; // just call it 1D
         }
         else if ((hd.data_type & 0x3f) == TPPI) { 
            q.data_mode = 1; // make it 2D
         }
         else {
            util.show_and_log (String.Format("get jdf file(): unsupported dimension #: {0}", 
               (hd.data_type & 0x3f)));
            return -1;
         }

         idx = DATA_AXIS_TYPE;
         // get major axis type
         for (int i = 0; i < 8; i++) {
            // One byte per dimension; entry 1 later chooses how the F1 dimension is set up and how
            // many sections the 2D data has.
            hd.data_axis_type[i] = buffer[idx+i];
            if (gp.log_on) {
               util.log_error (String.Format("   hd.data_axis_type[{0}] = {1}", 
                                            i, hd.data_axis_type[i]));
            }
         }


         // 124 characters from byte 48 end at 172, short of DATA_POINTS at 176.
         hd.title = get_string_from_jdf (buffer, TITLE, 124);

         if (gp.log_on) {
            util.log_error ("   title = " + hd.title);
         }

         idx = DATA_UNITS;
         // Unlike the other numeric header fields, these are read without byte reversal;
         // data_units[0] is compared with 0x1a01 at the end to choose the return code.
         hd.data_units[0] = BitConverter.ToUInt16(buffer,idx);
         hd.data_units[1] = BitConverter.ToUInt16(buffer,idx+1);

         if (gp.log_on) {
            util.log_error (String.Format("   header units[0] = {0}",hd.data_units[0]));
            util.log_error (String.Format("   header units[1] = {0}",hd.data_units[1]));
         }

         // Numeric header fields go through rev_bytes or rev_bytes_64 whatever the endian byte
         // says, whereas parameter values further down are reversed only when the endian byte is
         // 0.
         idx = DATA_POINTS;
         for (int i = 0; i < 8; i++) {
            // The reversal is done in place on the shared buffer before BitConverter reads the
            // same four bytes.
            file_util.rev_bytes (buffer, idx);
            hd.data_points[i] = BitConverter.ToUInt32(buffer, idx);
            idx += 4;
            if (gp.log_on) {
               util.log_error (String.Format("   hd.data_points[{0}] = {1}  ", 
                  i, hd.data_points[i]));
            }
         }

         // Eight 4-byte values from 208 end at 240, which is exactly DATA_OFFSET_STOP.
         idx = DATA_OFFSET_START;
         for (int i = 0; i < 8; i++) {
            file_util.rev_bytes (buffer, idx);
            hd.data_offset_start[i] = BitConverter.ToUInt32(buffer, idx);
            idx += 4;
            if (gp.log_on) {
               util.log_error (String.Format("   hd.data_offset_start[{0}] = {1}  ", 
                  i, hd.data_offset_start[i]));
            }
         }

         idx = DATA_OFFSET_STOP;
         for (int i = 0; i < 8; i++) {
            file_util.rev_bytes (buffer, idx);
            hd.data_offset_stop[i] = BitConverter.ToUInt32(buffer, idx);
            idx += 4;
            if (gp.log_on) {
               util.log_error (String.Format("   hd.data_offset_stop[{0}] = {1}  ", 
                  i, hd.data_offset_stop[i]));
            }
         }

         // The step of 8 walks eight doubles from 272 to 335.
         idx = DATA_AXIS_START;
         for (int i = 0; i < 8; i++) {
            file_util.rev_bytes_64 (buffer, idx);
            hd.data_axis_stop[i] = BitConverter.ToDouble(buffer, idx);
            idx += 8;
            if (gp.log_on) {
               util.log_error (String.Format("   hd.data_axis_stop[{0}] = {1}  ", 
                  i, hd.data_axis_stop[i]));
            }
         }

         idx = DATA_AXIS_STOP;
         for (int i = 0; i < 8; i++) {
            file_util.rev_bytes_64 (buffer, idx);
            hd.data_axis_stop[i] = BitConverter.ToDouble(buffer, idx);
            idx += 8;
            if (gp.log_on) {
               util.log_error (String.Format("   hd.data_axis_stop[{0}] = {1}  ", 
                  i, hd.data_axis_stop[i]));
            }
         }

         // The 128-character comment field, padding included, becomes the plot title further down.
         hd.comment = get_string_from_jdf (buffer, COMMENT, 128);

         if (gp.log_on) {
            util.log_error ("   comment = " + hd.comment);
         }

         // 64 bytes from 1064 end at 1128, where ZERO_POINT begins.
         idx = BASE_FREQ;
         for (int i = 0; i < 8; i++) {
            file_util.rev_bytes_64 (buffer, idx);
            hd.base_freq[i] = BitConverter.ToDouble(buffer, idx);
            idx += 8;
            if (gp.log_on) {
               util.log_error (String.Format("   hd.base_freq[{0}] = {1}  ", 
                  i, hd.base_freq[i]));
            }
         }


         idx = REVERSED;
         for (int i = 0; i < 8; i++) {
            // Only a byte equal to exactly 1 counts as reversed; reversed[1] later sets
            // p_f1.REVERSE for TPPI-style F1 data.
            if (buffer[idx] == 1) {
               hd.reversed[i] = true;
            }
            else {
               hd.reversed[i] = false;
            }
            idx += 1;
            if (gp.log_on) {
               util.log_error (String.Format("   hd.reversed[{0}] = {1}  ", 
                  i, hd.reversed[i]));
            }
         }

         // The parameter records themselves begin 16 bytes after this offset; see the loop start
         // below.
         idx = PARAM_START;
         file_util.rev_bytes (buffer, idx);
         hd.param_start = BitConverter.ToUInt32(buffer,idx);
         if (gp.log_on) {
            util.log_error (String.Format("   Parameter start = {0}", hd.param_start));
         }

         idx = PARAM_LENGTH;
         file_util.rev_bytes (buffer, idx);
         hd.param_length = BitConverter.ToUInt32(buffer,idx);
         if (gp.log_on) {
            util.log_error (String.Format("   Parameter length = {0}", hd.param_length));
         }

         // Read after the parameter fields even though it sits at a lower offset; the order does
         // not matter because every read uses an absolute offset.
         idx = ZERO_POINT;
         for (int i = 0; i < 8; i++) {
            file_util.rev_bytes_64 (buffer, idx);
            hd.zero_point[i] = BitConverter.ToDouble(buffer, idx);
            idx += 8;
            if (gp.log_on) {
               util.log_error (String.Format("   hd.zero_point[{0}] = {1}  ", 
                  i, hd.zero_point[i]));
            }
         }

         // The 2D converters use this stored value; the 1D fid and spectrum readers decode the
         // same field again from their own copy of the file.
         idx = DATA_START;
         file_util.rev_bytes (buffer, idx);
         hd.data_start = BitConverter.ToUInt32(buffer,idx);
         if (gp.log_on) {
            util.log_error (String.Format("   data start = {0}   ", hd.data_start));
         }

         // Divided by 8 later to get the number of doubles in the data section.
         idx = DATA_LENGTH;
         file_util.rev_bytes_64 (buffer, idx);
         hd.data_length = BitConverter.ToUInt64(buffer,idx);
         if (gp.log_on) {
            util.log_error (String.Format("   hd.data length = {0}   ", hd.data_length));
         }

         // parameter section

         int param_cnt = 0;

         if (gp.log_on) {
            util.log_error ("***  JEOL parameter block read starting ***");
         }

         // Records are 64 bytes each, starting 16 bytes past param_start. The loop stops at a
         // negative index (a huge offset cast to int), when fewer than 64 bytes remain, at the end
         // of the block, or after MAX_PAR_SIZE records. Example: param_start 1300 and param_length
         // 640 give indexes 1316, 1380, … up to 1892, i.e. 10 records.
         for (idx = (int)hd.param_start + 16; idx >= 0 && idx <= buffer.Length - 64 &&
                          idx < hd.param_start + 16 + hd.param_length && param_cnt < MAX_PAR_SIZE; 
                          param_cnt++, idx += 64) {
            temp_par[param_cnt] = get_parameter_from_jdf (buffer, idx);

            // The integer and float forms in this log are decoded before the endian reversal
            // below, so on little-endian files they show the raw bytes.
            if (gp.log_on) {
               util.log_error (string.Empty);
               util.log_error ("new parameter >>");
               util.log_error (String.Format("  name = {0}",temp_par[param_cnt].name));
               util.log_error (String.Format("  unit scaler = {0}",temp_par[param_cnt].unit_scaler));
               string s_str = string.Empty;
               for (int i = 0; i < 5; i++) {
                  s_str += String.Format ("   units = {0}   ", temp_par[param_cnt].units[i]);
               }
               util.log_error (s_str);

               s_str = string.Empty;
               for (int i = 0; i < 16; i++) {
                  s_str += String.Format ("   value = {0}   ", temp_par[param_cnt].unit_value[i]);
               }
               util.log_error (s_str);
               util.log_error (String.Format("value type = {0}",temp_par[param_cnt].value_type));
               if (temp_par[param_cnt].value_type == 0) {
                  util.log_error (String.Format("string value = {0}", 
                     get_string_from_jdf (temp_par[param_cnt].unit_value, 0, 16)));
               }
               if (temp_par[param_cnt].value_type == 1) {
                  util.log_error (String.Format("integer value = {0}", 
                     BitConverter.ToInt32(temp_par[param_cnt].unit_value, 0)));
               }
               if (temp_par[param_cnt].value_type == 2) {
                  util.log_error (String.Format("float value = {0}", 
                     BitConverter.ToDouble(temp_par[param_cnt].unit_value, 0)));
               }

            }



            // Names are compared exactly and case-sensitively after trailing spaces are trimmed; a
            // 4-byte count is byte-reversed only when the endian byte is 0.
            if ((temp_par[param_cnt].name.TrimEnd() == "SCANS")) {
               if (hd.endian == 0) {
                  file_util.rev_bytes (temp_par[param_cnt].unit_value, 0);
               }
               q.NS = BitConverter.ToInt32(temp_par[param_cnt].unit_value,0);
            }

            if ((temp_par[param_cnt].name.TrimEnd() == "X_FREQ")) {
               if (hd.endian == 0) {
                  file_util.rev_bytes_64 (temp_par[param_cnt].unit_value, 0);
               }
               // The value is scaled by 10 to the power unit_scaler. Example: 400.13 with scaler 6
               // gives 4.0013e8; when the first two unit words are 0x0d01 and 0x000d it is divided
               // by 1e6, giving 400.13 in MHz.
               SFO1 = BitConverter.ToDouble(temp_par[param_cnt].unit_value,0) * 
                  Math.Pow(10.0, (double)temp_par[param_cnt].unit_scaler);
               if (temp_par[param_cnt].units[0] == 0x0d01 &&
                   temp_par[param_cnt].units[1] == 0x000d) {
                  SFO1 = SFO1 / 1.0e6;
               }
               // convert units if necessary
            }

            if ((temp_par[param_cnt].name.TrimEnd() == "Y_FREQ")) {
               if (hd.endian == 0) {
                  file_util.rev_bytes_64 (temp_par[param_cnt].unit_value, 0);
               }
               // Same decoding as X_FREQ, for the indirect dimension's frequency.
               SFO1_f1 = BitConverter.ToDouble(temp_par[param_cnt].unit_value,0) * 
                  Math.Pow(10.0, (double)temp_par[param_cnt].unit_scaler);
               if (temp_par[param_cnt].units[0] == 0x0d01 &&
                   temp_par[param_cnt].units[1] == 0x000d) {
                  SFO1_f1 = SFO1_f1 / 1.0e6;
               }
               // convert units if necessary
            }

            if ((temp_par[param_cnt].name.TrimEnd() == "X_SWEEP")) {
               if (hd.endian == 0) {
                  file_util.rev_bytes_64 (temp_par[param_cnt].unit_value, 0);
               }
               // Scaled by 10^unit_scaler with no unit check; later code treats the result as Hz,
               // e.g. 8000.
               SW = BitConverter.ToDouble(temp_par[param_cnt].unit_value,0) *
                  Math.Pow(10.0, (double)temp_par[param_cnt].unit_scaler);
               }

            if ((temp_par[param_cnt].name.TrimEnd() == "Y_SWEEP")) {
               if (hd.endian == 0) {
                  file_util.rev_bytes_64 (temp_par[param_cnt].unit_value, 0);
               }
               SW_f1 = BitConverter.ToDouble(temp_par[param_cnt].unit_value,0) *
                  Math.Pow(10.0, (double)temp_par[param_cnt].unit_scaler);
            }

            if ((temp_par[param_cnt].name.TrimEnd() == "X_OFFSET")) {
               if (hd.endian == 0) {
                  file_util.rev_bytes_64 (temp_par[param_cnt].unit_value, 0);
               }
               // Scaled like the sweep width; it is later used in ppm, as in SF = SFO1 -
               // offset*SFO1/1e6.
               offset = BitConverter.ToDouble(temp_par[param_cnt].unit_value,0) *
                  Math.Pow(10.0, (double)temp_par[param_cnt].unit_scaler);
            }

            if ((temp_par[param_cnt].name.TrimEnd() == "Y_OFFSET")) {
               if (hd.endian == 0) {
                  file_util.rev_bytes_64 (temp_par[param_cnt].unit_value, 0);
               }
               offset_f1 = BitConverter.ToDouble(temp_par[param_cnt].unit_value,0) *
                  Math.Pow(10.0, (double)temp_par[param_cnt].unit_scaler);
            }

            if ((temp_par[param_cnt].name.TrimEnd() == "X_POINTS")) {
               if (hd.endian == 0) {
                  file_util.rev_bytes (temp_par[param_cnt].unit_value, 0);
               }
               // Complex point count of the direct dimension; it is doubled into TD once the loop
               // finishes.
               TD = BitConverter.ToInt32(temp_par[param_cnt].unit_value,0);
            }

            if ((temp_par[param_cnt].name.TrimEnd() == "Y_POINTS")) {
               if (hd.endian == 0) {
                  file_util.rev_bytes (temp_par[param_cnt].unit_value, 0);
               }
               TD_f1 = BitConverter.ToInt32(temp_par[param_cnt].unit_value,0);
            }

            if ((temp_par[param_cnt].name.TrimEnd() == "EXPERIMENT")) {
               // Taken only when value_type is 0 (a string); 16 bytes at most, padding included.
               if (temp_par[param_cnt].value_type == 0) {
                  q.pulse_sequence = 
                     get_string_from_jdf (temp_par[param_cnt].unit_value, 0, 16);
               }
            }

            if ((temp_par[param_cnt].name.TrimEnd() == "DIGITAL_FILTER")) {
               // Any value whose 16 bytes contain the text TRUE turns the digital-filter handling
               // on.
               string tmp_str = get_string_from_jdf(temp_par[param_cnt].unit_value, 0, 16);
               tmp_str.TrimEnd();
               if (tmp_str.Contains ("TRUE")) {
                  s_flag = true;
               }
            }

            // populate factors & orders lists

            if ((temp_par[param_cnt].name.TrimEnd() == "ORDERS")) {
               // The text is split on spaces, '=' and commas with empty entries dropped. Example:
               // "3,2,4,5" gives orders_n 3 and orders 2, 4, 5. A first token that is not an
               // integer makes Convert.ToInt32 throw, and nothing in this method catches it.
               string tmp_str = get_string_from_jdf(temp_par[param_cnt].unit_value, 0, 16);
               tmp_str.TrimEnd();
               order_strings = tmp_str.Split(delims, 
                  StringSplitOptions.RemoveEmptyEntries);
               // strings should be     <ORDERS>,...,...,...
               //                       <first skipped>,first,second,third
               if (order_strings.Length > 0) {
                  orders_n = Convert.ToInt32 (order_strings[0]);
               }
               // At most eight orders are kept, stored one slot lower than their token index
               // because token 0 is the count.
               for (int i = 1; i < order_strings.Length && i < orders.Length; i++) {
                  orders[i-1] = Convert.ToDouble (order_strings[i], SW_main.num_format);
               }
            }

            if ((temp_par[param_cnt].name.TrimEnd() == "FACTORS")) {
               // Every token is a factor, parsed with SW_main.num_format as the format provider;
               // only the first 16 bytes of the value are seen.
               string tmp_str = get_string_from_jdf(temp_par[param_cnt].unit_value, 0, 16);
               tmp_str.TrimEnd();
               order_strings = tmp_str.Split(delims, 
                  StringSplitOptions.RemoveEmptyEntries);
               // should get a list of doubles
               for (int i = 0; i < order_strings.Length && i < factors.Length; i++) {
                  factors[i] = Convert.ToDouble (order_strings[i], SW_main.num_format);
               }
            }
         }

         // ------------<   use temp_par parameter list to finish building g structures   >----------


         q.SFO1 = SFO1;
         // p receives a copy of each q value, so both objects describe the same direct dimension.
         p.SFO1 = q.SFO1;
         // Hz divided by MHz gives ppm, e.g. 8000 / 400 = 20. With no X_FREQ record SFO1 stays 0
         // and this division gives infinity or NaN.
         q.SW = SW / q.SFO1;  // normalized to MHz
         p.SW = q.SW;
         // Example: 16384 complex points become TD 32768 values.
         q.TD = 2 * TD;  // note complex # points into TD
         p.TD = q.TD;
         // SI starts at TD and is rounded up to a power of two below.
         p.SI = q.TD;

         if (q.data_mode == 1) {  // 2D
            q_f1.SFO1 = SFO1_f1;
            p_f1.SFO1 = q_f1.SFO1;
            q_f1.SW = SW_f1 / q_f1.SFO1; // normalized to MHz
            p_f1.SW = q_f1.SW;
            // Axis types REAL (1) and REAL_COMPLEX (4) keep TD_f1 as read and select the
            // two-section (magnitude) conversion.
            if (hd.data_axis_type[1] == REAL_COMPLEX || 
                  hd.data_axis_type[1] == REAL) {
               q_f1.TD = TD_f1;
               hd.n_sections = 2;
            } 
            if (hd.data_axis_type[1] == REAL_COMPLEX &&
                hd.data_axis_type[1] == REAL_COMPLEX ) { // States N type
               // For REAL_COMPLEX this also sets MC2 0, window 3 in both dimensions and PH_mod 2.
               p_f1.MC2 = 0;
               p.WDW = 3;
               p_f1.WDW = 3;
               p_f1.PH_mod = 2;
               hd.n_sections = 2;
            } 
            if (hd.data_axis_type[1] == COMPLEX &&
                hd.data_axis_type[1] == COMPLEX ) { // TPPI
               // COMPLEX (3) doubles TD_f1, selects the four-section hypercomplex conversion, sets
               // MC2 3, window 4 with ssb 90 in both dimensions, and takes the F1 reverse flag
               // from the header. For any other axis type, q_f1.TD is not set here and
               // hd.n_sections keeps the value left by an earlier call.
               q_f1.TD = 2 * TD_f1;
               p_f1.MC2 = 3;
               p.WDW = 4;
               p_f1.WDW = 4;
               p.ssb = 90.0;
               p_f1.ssb = 90.0;
               hd.n_sections = 4;
               if (hd.reversed[1]) {
                  p_f1.REVERSE = true;
               }
            }

            // Seeds F1 SI with twice F1 TD before it is rounded to a power of two.
            p_f1.SI = q_f1.TD * 2; // start with some safe value - gets fixed later

         }

      


         // get "next power of two" greater than TD for SI
      
         int i_pow_2 = 64;
         // Doubles i_pow_2 while SI exceeds it, with 64 as the minimum. Examples: SI 20000 becomes
         // 32768; SI 32768 stays 32768 because 32767/32768 is 0; SI 0 gives 64 because -1/64
         // truncates to 0.
         while ((p.SI - 1) / i_pow_2 > 0) {
            i_pow_2 *= 2;
         }
         p.SI = i_pow_2;
         q.SI = p.SI;
         // Example: SFO1 400 MHz and offset 5 ppm give SF = 400 - 5*400/1e6 = 399.998 MHz.
         q.SF  = q.SFO1 - offset*SFO1/1.0e6;
         p.SF  = q.SF;
         // Example: 8000 Hz over 32768 points gives about 0.244 Hz per point.
         q.hzperpt = SW/q.SI;
         p.hzperpt = q.hzperpt;
         // The left edge in Hz: (400 - 399.998)*1e6 = 2000, plus 8000/2, gives 6000 Hz; freq2
         // below is then 6000 - 8000 = -2000 Hz.
         q.offset = (q.SFO1 - q.SF)*1.0e6 + SW/2.0; 
         p.offset = q.offset;

         if (q.data_mode == 1) {
            // Same rounding for F1, but with 32 as the minimum size.
            i_pow_2 = 32;
            while ((p_f1.SI - 1) / i_pow_2 > 0) {
               i_pow_2 *= 2;
            }
            p_f1.SI = i_pow_2;
            q_f1.SI = p_f1.SI;
            q_f1.SF  = q_f1.SFO1 - offset_f1*SFO1_f1/1.0e6;
            p_f1.SF  = q_f1.SF;
            q_f1.hzperpt = SW_f1/q_f1.SI;
            p_f1.hzperpt = q_f1.hzperpt;
            q_f1.offset = (q_f1.SFO1 - q_f1.SF)*1.0e6 + SW_f1/2.0; 
            p_f1.offset = q_f1.offset;
            p_f1.lp_pred = q_f1.TD; // needs to be set here for NUSlib operations.
         }

         // special group-delay calculation for AQ_mod 4 and 5 files.

         if (s_flag) {
            // Needs orders, factors and orders_n from the ORDERS and FACTORS records; without them
            // the sum is 0.
            q.GRPDLY = calc_JEOL_group_delay (orders, factors, orders_n);
            p.GRPDLY = q.GRPDLY;
         }

         // Example: 2*8000 / 32768 gives about 0.49 Hz of line broadening.
         p.LB = 2.0*SW / q.TD;

         // Plot limits in Hz, from the left edge down to the left edge minus the full sweep width.
         gp.freq1 = q.offset;
         gp.freq2 = q.offset - SW;

         if (q.data_mode == 1) {
            gp.freq1_indirect = q_f1.offset;
            gp.freq2_indirect = q_f1.offset - SW_f1;
         }

         // The header comment, with its padding, becomes the plot title.
         gp.plot_title = hd.comment;
         gp.plot_title.TrimEnd();

         if (hd.endian == 0) {
            // The data readers reverse every 8-byte value when BYTORDA is 1, matching the
            // parameter values above, which are reversed only when the endian byte is 0.
            q.BYTORDA = 1;  // intel
         }
         else {
            q.BYTORDA = 0;
         }

         p.BYTORDA = q.BYTORDA;   // intel processor?  (1 = yes)

         if (s_flag) {
            // Only the DIGITAL_FILTER flag decides this mode.
            q.aq_mode = 3;
         }
         else {
            q.aq_mode = 0;
         }

         if (hd.data_axis_type[1] == 4) {
            // Axis type 4 (REAL_COMPLEX) also clears MC2 on q_f1; the branch above set it on p_f1.
            q_f1.MC2 = 0;
         }


         p.aq_mode = q.aq_mode; // states-TPPI in F1
         // SW in ppm times SFO1 in MHz is SW in Hz, so the dwell is 1/8000 = 125 µs in the running
         // example.
         q.dwell = 1.0 / (q.SW * q.SFO1);

         if (gp.log_on) {
            util.log_error (String.Format("***  NS = {0}",q.NS));
            util.log_error (String.Format("***  SFO1 = {0}",q.SFO1));
            util.log_error (String.Format("***  SW = {0}",q.SW));
            util.log_error (String.Format("***  TD = {0}",q.TD));

            if (q.data_mode == 1) {
               util.log_error (String.Format("***  SFO1 (F1) = {0}", q_f1.SFO1));
               util.log_error (String.Format("***  SW (F1) = {0}", q_f1.SW));
               util.log_error (String.Format("***  TD (F1) = {0}", q_f1.TD));
            }
         }

         if (hd.data_units[0] == Convert.ToUInt16(0x1a01)) {  // JEOL data set processed with Delta, doesn't have all pars
            // For this unit code SI falls back to the raw complex count TD, not doubled and not a
            // power of two, and hzperpt is recomputed from it.
            q.SI = TD;
            p.SI = q.SI;
            q.hzperpt = SW/q.SI;
            p.hzperpt = q.hzperpt;  // this is probably wrong.
            return 1; // signals a file with all required data - should have parameter and data section properly read
         }

         // Every file not matching the unit code above ends here.
         return 2; // signals a file with incomplete data - needs picket fence
      } // get jdf parameters in two steps


      /// <summary>
      /// Needs q.TD and q.BYTORDA from get_jdf_pars. Returns 1 after filling gp.fid, -1 on read or
      /// size errors, and -2 if the array cannot be allocated. Exceptions from FileInfo or Length
      /// are not caught here.
      /// </summary>
      public static int get_jdf_fid_1D (string FileName, global_par gp, data_par q) {
         int err_code = 0;
         int idx;
         byte[] buffer;
         long buf_len;
         System.IO.FileStream fileStream;

         System.IO.FileInfo myFile = new System.IO.FileInfo(FileName);
         buf_len = myFile.Length;


         buffer = new byte[buf_len];

       try {
           fileStream = new System.IO.FileStream(FileName, System.IO.FileMode.Open,
                System.IO.FileAccess.Read);
         }
         catch (Exception ex) {
             MessageBox.Show(String.Format( "{0}  {1}", ex.Message, FileName), "SpinWorks 4",
               MessageBoxButtons.OK, MessageBoxIcon.Error);

            util.log_error("get_jdf_file():  " +
                                   FileName + ex.Message);
            return -1;
         }
         
         System.IO.BinaryReader inStream = new System.IO.BinaryReader (fileStream);

         try {
            for (int i = 0; i < buf_len; i++) {
               buffer[i] = inStream.ReadByte();
            }
            ++err_code;
         }
         catch (Exception ex) {
             MessageBox.Show(ex.Message, "SpinWorks 4",
                MessageBoxButtons.OK, MessageBoxIcon.Error);

            util.log_error("get_jdf_file():  " +
                                   FileName + ex.Message);
            fileStream.Close();
            return -1;
         }
         fileStream.Close();
         inStream.Close();

         // The 4-byte DATA_START field must lie inside the file before it is decoded.
         if (buf_len < DATA_START + 4) {
            util.show_and_log("get_jdf_file():  " + FileName + " is too short for a JDF header");
            return -1;
         }
         // The data offset is decoded again from this copy of the file. A value of 2^31 or more
         // turns negative and is rejected, as is a data section too short for TD doubles.
         file_util.rev_bytes (buffer, DATA_START);
         idx = BitConverter.ToInt32(buffer, DATA_START);
         // Example: TD 32768 needs 262144 bytes after the data offset.
         if (idx < 0 || (long)idx + 8L * q.TD > buf_len) {
            util.show_and_log("get_jdf_file():  data section exceeds file size " + FileName);
            return -1;
         }

         try {
            gp.fid = new double[q.TD];
         }
         catch (Exception ex) {
             MessageBox.Show(String.Format("get_jdf_file(): cannot allocate space for fid\n{0}",
                                          ex.Message), "SpinWorks 4",
                MessageBoxButtons.OK, MessageBoxIcon.Error);

            util.log_error("get_jdf_file(): cannot allocate space for fid " +
                                   FileName + " " + ex.Message);
            return -2;
         }

         // convert binary to double
         int i_dat = 0;
         // 8*q.TD/2 is (8*TD)/2 bytes, i.e. TD/2 doubles of real data. With TD 4, bytes
         // idx..idx+15 fill fid[0] and fid[2].
         for (int i_byte = idx; i_byte < (idx + 8 * q.TD/2); i_byte = i_byte + 8) {
            if (q.BYTORDA == 1) {
               file_util.rev_bytes_64 (buffer, i_byte);
            }
            gp.fid[i_dat] = BitConverter.ToDouble(buffer, i_byte);
            i_dat+=2;  // skip imag points - there are none in 1D
         }

         // imag points
         i_dat = 1;
         // The imaginary block starts right after the real one; with TD 4 it fills fid[1] and
         // fid[3], giving interleaved real/imaginary pairs.
         for (int i_byte = (idx + 8*q.TD/2); i_byte < (idx + 8*q.TD/2) + 8 * q.TD/2; i_byte = i_byte + 8) {
            if (q.BYTORDA == 1) {
               file_util.rev_bytes_64 (buffer, i_byte);
            }
            gp.fid[i_dat] = BitConverter.ToDouble(buffer, i_byte);
            i_dat+=2; // skip real
         }

         // Equals 1 once the file has been read.
         return err_code;
      }

      public static int get_jdf_fid_2D (string FileName, global_par gp, 
                              data_par q, data_par q_f1) {
         // Needs hd, q.TD, q_f1.TD and q.BYTORDA from get_jdf_pars on the same file. The
         // converter's return value is not checked; the method returns 1 once the file is read and
         // gp.ser is allocated.
         int err_code = 0;
         int idx;
         byte[] buffer;
         long buf_len;
         System.IO.FileStream fileStream;

         System.IO.FileInfo myFile = new System.IO.FileInfo(FileName);
         buf_len = myFile.Length;


         buffer = new byte[buf_len];
         try {
            fileStream = new System.IO.FileStream(FileName, System.IO.FileMode.Open,
                System.IO.FileAccess.Read);
         }
         catch (Exception ex) {
            util.show_and_log ("get_jdf_fid_2D():  " + FileName + ex.Message);
            return -1;
         }

         System.IO.BinaryReader inStream = new System.IO.BinaryReader (fileStream);

         try {
            for (int i = 0; i < buf_len; i++) {
               buffer[i] = inStream.ReadByte();
            }
            ++err_code;
         }
         catch (Exception ex) {
            util.show_and_log ("get_jdf_fid_2D():  " + FileName + ex.Message);
            fileStream.Close();
            return -1;
         }
         fileStream.Close();
         inStream.Close();

         try {
            // Rows are F1 increments and columns are direct-dimension values; a new array starts
            // out all zeros.
            gp.ser = new double[q_f1.TD, q.TD];
         }
         catch (Exception ex) {
            util.show_and_log("get_jdf_fid_2D(): cannot allocate space for fid " +
                                   FileName + " " + ex.Message);
            return -2;
         }

         // read the binary blocks to fill the serial array

         if (hd.n_sections == 2) {  // mag-mode
            // n_sections 2 is set for F1 axis types REAL and REAL_COMPLEX. Any n_sections other
            // than 2 or 4 leaves ser all zeros.
            convert_jeol_data_mag (buffer, gp, q, q_f1);
         }

         if (hd.n_sections == 4) {  // phase sensitive - has to be saved by SW
            // n_sections 4 is set for F1 axis type COMPLEX.
            convert_jeol_data_hypercomplex (buffer, gp, q, q_f1);
         }



         return err_code;
      } //get_jdf_fid_2D 


      // convert single-channel JEOL magnitude kind of data

      private static int convert_jeol_data_mag (byte[] buffer, global_par gp, 
                                                data_par q, data_par q_f1) {

         // The data section is split into two halves, a and b, each stored as 32×32 tiles. Both
         // are de-tiled into row-major order, interleaved as real/imaginary pairs, then copied row
         // by row into gp.ser. Returns the number of values copied, or -1.
         double[] a_dat, b_dat, j_dat;
         int n_tot, idx2;
         double[] a_sec, b_sec, c_sec, d_sec;
         int i_sec;
         int c5, d5, four, five;
         int n_bytes;

         // Ensures data_start + data_length lies inside the buffer before any offset arithmetic.
         if (!data_section_fits (buffer)) {
            util.show_and_log ("convert_jeol_data_mag(): data section exceeds file size");
            return -1;
         }
         // Number of doubles in the whole data section; each half holds n_tot/2.
         n_tot = (int)hd.data_length/8;
         n_bytes = 0;
         // The rows rounded down to a multiple of 32, times data_points[0], must fit in one half,
         // and the ser grid must fit in n_tot. Example: points 1024 × 256 with data_length 4194304
         // give n_tot 524288, half 262144 = 256 × 1024.
         if ((ulong)(hd.data_points[1]/32*32) * (ulong)hd.data_points[0] > (ulong)(n_tot/2) ||
             (long)q_f1.TD * q.TD > n_tot) {
            util.show_and_log ("convert_jeol_data_mag(): data points exceed data section");
            return -1;
         }
         
         try {
            j_dat = new double[n_tot];
            a_dat = new double[n_tot/2];
            b_dat = new double[n_tot/2];
            a_sec = new double[n_tot/2];
            b_sec = new double[n_tot/2];
         }
         catch (Exception ex) {
            util.show_and_log ("convert_jeol_data_mag(): cannot allocate space", 
               ex.Message);
            
            return -1;
         }
         

         // separate various sections of data
         idx2 = 0;
         // The first half of the data section fills a_dat, with each double reversed when BYTORDA
         // is 1.
         for (int idx = (int)hd.data_start; idx2 < a_dat.Length && idx < (int)hd.data_start + (int)hd.data_length/2; 
             idx += 8) {
            if (q.BYTORDA == 1) {
               file_util.rev_bytes_64 (buffer, idx);
            }
            a_dat[idx2] = BitConverter.ToDouble(buffer, idx);
               idx2++;
         }

         idx2 = 0;
         // The second half, starting at data_length/2 bytes, fills b_dat.
         for (int idx = (int)hd.data_start + (int)hd.data_length/2;
                  idx2 < b_dat.Length && idx < (int)hd.data_start + (int)hd.data_length; idx += 8) {
            if (q.BYTORDA == 1) {
               file_util.rev_bytes_64 (buffer, idx);
            }
            b_dat[idx2] = BitConverter.ToDouble(buffer, idx);
            idx2++;
         }
         


      // sort data out from sections

      int c4, d4, sec_start;

      c4 = 0;
      d4 = 0;
      sec_start = 0;

      // Tiles are stored one after another. c3 is the tile row, c2 the row within a tile, four the
      // tile column and d5 the column within a tile, so the source index is c3*dp0*32 + four*1024
      // + c2*32 + d5. Example with dp0 64: c3 0, c2 1, four 1, d5 0 read index 1056 into output
      // position 96 (row 1, column 32).
      for (int c3 = 0; c3 < hd.data_points[1]/32; c3++) {
         // transform 32x32 blocks back to 1D array
         c5 = 0;
         for (int c2 = 0; c2 < 32; c2++) { // scroll through block region in slow dim
            for (four = 0; four < hd.data_points[0]/32; four++) {
               for (d5 = 0; d5 < 32; d5++) {
                  // Rows beyond the last full block of 32 are never copied, so their positions
                  // stay zero.
                  a_sec[c4] = a_dat[c3*hd.data_points[0]*32 + c2*32 + four*32*32 + d5];
                  b_sec[c4] = b_dat[c3*hd.data_points[0]*32 + c2*32 + four*32*32 + d5];
                  c4++;
               }
            } 
         }
      }

      // convert these array to pairs of real/imag 1D array

      for (int cnt2 = 0; cnt2 < n_tot/2; cnt2++) {
         // a values become the even (real) slots and b values the odd (imaginary) slots: j_dat[0]
         // = a0, j_dat[1] = b0.
         j_dat[cnt2*2] = a_sec[cnt2];
         j_dat[cnt2*2 +1] = b_sec[cnt2];
      }


     // copy values into serial array

      int ser_cnt;

      ser_cnt = 0;
      // Consecutive runs of q.TD values become successive rows; the check above guarantees q_f1.TD
      // × q.TD ≤ n_tot.
      for (int cnt2 = 0; cnt2 < q_f1.TD; cnt2++) {
         for (int cnt = 0; cnt < q.TD; cnt++) {
            gp.ser[cnt2,cnt] = j_dat[ser_cnt];
            ser_cnt++;
            n_bytes++;
         }
      }

      // Counts values copied (q_f1.TD × q.TD), not bytes.
      return n_bytes;
  }  // convert_jeol_data_mag


      // convert data sets that have 4 channels per increment to a serial array - note data has to be
      // stored in SW format.


   private static int convert_jeol_data_hypercomplex (byte[] buffer, global_par gp, 
                              data_par q, data_par q_f1) {

       // The data section is split into four quarters f, g, h and i, each de-tiled like the
       // magnitude case. Each point pair then fills a 2×2 cell of gp.ser. Returns the number of
       // values written, or -1.
       double[] f_dat, g_dat, h_dat, i_dat, f_sec, g_sec, h_sec, i_sec;
       int  n_tot;
       int n_bytes, idx, idx3, idx2, d3, c3, d5, five, four;

       n_bytes = 0;  // necessary for warning suppression
       if (!data_section_fits (buffer)) {
          util.show_and_log ("convert_jeol_data_hypercomplex(): data section exceeds file size");
          return -1;
       }
       n_tot = (int)hd.data_length/8;
       // A quarter must hold both the tiled rows and the (TD_f1/2) × (TD/2) points read by the
       // final copy.
       if ((ulong)(hd.data_points[1]/32*32) * (ulong)hd.data_points[0] > (ulong)(n_tot/4) ||
           (long)(q_f1.TD/2) * (q.TD/2) > n_tot/4) {
          util.show_and_log ("convert_jeol_data_hypercomplex(): data points exceed data section");
          return -1;
       }

         try {
            f_dat = new double[n_tot/4];
            g_dat = new double[n_tot/4];
            h_dat = new double[n_tot/4];
            i_dat = new double[n_tot/4];
         }
         catch (Exception ex) {
            util.show_and_log ("convert_jeol_data_hypercomplex(): cannot create space for JEOL fid", 
               ex.Message);
            return -1;
         }

         // separate various sections of data
         idx2 = 0;
         // Quarter boundaries are at byte multiples of data_length/4. Example: data_length 32768
         // gives four quarters of 8192 bytes, 1024 doubles each.
         for (idx = (int)hd.data_start; idx2 < f_dat.Length && idx < (int)hd.data_start + (int)hd.data_length/4; 
             idx += 8) {
            if (q.BYTORDA == 1) {
               file_util.rev_bytes_64 (buffer, idx);
            }
            f_dat[idx2] = BitConverter.ToDouble(buffer, idx);
               idx2++;
         }

         idx2 = 0;
         for (idx = (int)hd.data_start + (int)hd.data_length/4;
                  idx2 < g_dat.Length && idx < (int)hd.data_start + (int)hd.data_length/2; idx += 8) {
            if (q.BYTORDA == 1) {
               file_util.rev_bytes_64 (buffer, idx);
            }
            g_dat[idx2] = BitConverter.ToDouble(buffer, idx);
            idx2++;
         }
 
         idx2 = 0;
         for (idx = (int)hd.data_start + (int)hd.data_length/2;
                  idx2 < h_dat.Length && idx < (int)hd.data_start + 3*(int)hd.data_length/4; idx += 8) {
            if (q.BYTORDA == 1) {
               file_util.rev_bytes_64 (buffer, idx);
            }
            h_dat[idx2] = BitConverter.ToDouble(buffer, idx);
            idx2++;
         }

         idx2 = 0;
         for (idx = (int)hd.data_start + 3*(int)hd.data_length/4;
                  idx2 < i_dat.Length && idx < (int)hd.data_start + (int)hd.data_length; idx += 8) {
            if (q.BYTORDA == 1) {
               file_util.rev_bytes_64 (buffer, idx);
            }
            i_dat[idx2] = BitConverter.ToDouble(buffer, idx);
            idx2++;
         }
         try {
            f_sec = new double[n_tot/4];
            g_sec = new double[n_tot/4];
            h_sec = new double[n_tot/4];
            i_sec = new double[n_tot/4];
         }
         catch (Exception ex) {
            util.show_and_log ("convert_jeol_data_hypercomplex(): cannot create space for sorted JEOL fid", 
               ex.Message);
            return -1;
         }

      // sort data out from sections

      idx3 = 0;

      // Uses the same tile index formula as the magnitude conversion, applied to all four quarters
      // at once.
      for (c3 = 0; c3 < hd.data_points[1]/32; c3++) {
         // transform 32x32 blocks back to 1D array
         for (d3 = 0; d3 < 32; d3++) { // scroll through block region in slow dim
            for (four = 0; four < hd.data_points[0]/32; four++) {
               for (d5 = 0; d5 < 32; d5++) {
                  f_sec[idx3] = f_dat[c3*hd.data_points[0]*32 + d3*32 + four*32*32 + d5];
                  g_sec[idx3] = g_dat[c3*hd.data_points[0]*32 + d3*32 + four*32*32 + d5];
                  h_sec[idx3] = h_dat[c3*hd.data_points[0]*32 + d3*32 + four*32*32 + d5];
                  i_sec[idx3] = i_dat[c3*hd.data_points[0]*32 + d3*32 + four*32*32 + d5];
                  idx3++;
               }
            } 
         }
      }

      // copy values into serial array

      idx2 = 0;
      // f goes to ser[2r,2c], g to ser[2r,2c+1], h to ser[2r+1,2c] and i to ser[2r+1,2c+1], read
      // from index c + r*(TD/2). Example with TD 8: r 1, c 2 read index 6 and write ser[2,4],
      // [2,5], [3,4] and [3,5].
      for (five = 0; five < q_f1.TD/2; five++) {
         for (four = 0; four < q.TD/2; four++) {
            gp.ser[five*2,four*2] = f_sec[four + five*(q.TD/2)];
            gp.ser[five*2,four*2+1] = g_sec[four + five*(q.TD/2)];
            gp.ser[five*2+1,four*2] = h_sec[four + five*(q.TD/2)];
            gp.ser[five*2+1,four*2+1] = i_sec[four + five*(q.TD/2)];
            n_bytes += 4;
         }
      }


      // Four values are counted per cell, so this equals the number of ser entries written.
      return n_bytes;
  }
 


      /// <summary>
      /// Reads a processed spectrum: SI real doubles followed by SI imaginary doubles, into
      /// gp.data_array and gp.i_data_array. Needs q.SI and q.BYTORDA from get_jdf_pars. Returns the
      /// number of bytes converted, or -1 or -2.
      /// </summary>
      public static int get_jdf_spect_1D(string FileName, global_par gp, data_par q) {
         int err_code = 0;
         int idx;
         byte[] buffer;
         long buf_len;
         System.IO.FileStream fileStream;
         System.IO.FileInfo myFile = new System.IO.FileInfo(FileName);
         buf_len = myFile.Length;
         int i_dat;

         buffer = new byte[buf_len];

         try {
            fileStream = new System.IO.FileStream(FileName, System.IO.FileMode.Open,
                System.IO.FileAccess.Read);
         }
         catch (Exception ex) {
             MessageBox.Show(String.Format("{0}  {1}", ex.Message, FileName), "SpinWorks 4",
               MessageBoxButtons.OK, MessageBoxIcon.Error);

            util.log_error("get_jdf_spect():  " +
                                   FileName + ex.Message);
            return -1;
         }
         
         System.IO.BinaryReader inStream = new System.IO.BinaryReader (fileStream);

         try {
            for (int i = 0; i < buf_len; i++) {
               buffer[i] = inStream.ReadByte();
            }
         }
         catch (Exception ex) {
             MessageBox.Show(ex.Message, "SpinWorks 4",
                MessageBoxButtons.OK, MessageBoxIcon.Error);

            util.log_error("get_jdf_spect():  " +
                                   FileName + ex.Message);
            fileStream.Close();
            return -1;
         }
         fileStream.Close();
         inStream.Close();

         if (buf_len < DATA_START + 4) {
            util.show_and_log("get_jdf_spect():  " + FileName + " is too short for a JDF header");
            return -1;
         }
         file_util.rev_bytes (buffer, DATA_START);
         idx = BitConverter.ToInt32(buffer, DATA_START);
         // The real and imaginary blocks need 16 bytes per point, e.g. SI 32768 needs 524288 bytes
         // after the data offset.
         if (idx < 0 || (long)idx + 16L * q.SI > buf_len) {
            util.show_and_log("get_jdf_spect():  data section exceeds file size " + FileName);
            return -1;
         }

         try {
            // Allocates the processed arrays of length SI; failure is reported and -2 returned.
            util.alloc_proc (gp, q.SI);
         }
         catch (Exception ex) {
             MessageBox.Show(String.Format("get_jdf_file(): cannot allocate space for fid\n{0}",
                                          ex.Message), "SpinWorks 4",
                MessageBoxButtons.OK, MessageBoxIcon.Error);

            util.log_error("get_jdf_file(): cannot allocate space for fid " +
                                   FileName + " " + ex.Message);
            return -2;
         }

         // convert binary to double
         i_dat = 0;
         // The real block is read first, adding 8 per value to the returned count.
         for (int i_byte = idx; i_byte < (idx + 8 * q.SI); i_byte = i_byte + 8) {
            if (q.BYTORDA == 1) {
               file_util.rev_bytes_64 (buffer, i_byte);
            }
            gp.data_array[i_dat] = BitConverter.ToDouble(buffer, i_byte);
            i_dat++;  
            err_code += 8;
         }

         // imag points
         i_dat = 0;
         // The imaginary block begins 8*SI bytes after the data offset, right after the real
         // block.
         for (int i_byte = (idx + 8*q.SI); i_byte < (idx + 8 * q.SI) + 8 * q.SI; i_byte = i_byte + 8) {
            if (q.BYTORDA == 1) {
               file_util.rev_bytes_64 (buffer, i_byte);
            }
            gp.i_data_array[i_dat] = BitConverter.ToDouble(buffer, i_byte);
            i_dat++; 
            err_code+=8;
         }

         // Shows SI and the byte count in a message box before returning that count.
         MessageBox.Show (String.Format ("q.SI = {0}  bytes read = {1}", q.SI, err_code));
         return err_code;
      }





      /// <summary>
      /// Tests data_length against the buffer first, then compares data_start with buffer length
      /// minus data_length, so the check never has to add the two unsigned values. Example: buffer
      /// 10000 bytes and length 8000 allow a start of at most 2000.
      /// </summary>
      private static bool data_section_fits (byte[] buffer) {
         return (ulong)hd.data_length <= (ulong)buffer.Length &&
                (ulong)hd.data_start <= (ulong)buffer.Length - (ulong)hd.data_length;
      }


      /// <summary>
      /// Each byte becomes the char with the same code value. Reading does not stop at zero bytes,
      /// so the result always has exactly length characters, padding included.
      /// </summary>
      private static string get_string_from_jdf (byte[] buffer, int index, int length) {
           char[] os_string = new char[length];

         for (int i = 0; i < length; i++) {
               os_string[i] = (char)buffer[index+i];
         }

         return new string(os_string, 0, length);
      }


      /// <summary>
      /// A 64-byte record layout: a 16-bit scaler at byte 4, unit words from byte 6, 16 raw value
      /// bytes at byte 16, a 32-bit value type at byte 32 and a 28-character name at byte 36,
      /// ending at 64. Only the value bytes are later byte-reversed by the caller.
      /// </summary>
      private static jdf_parameter get_parameter_from_jdf (byte[] buffer, int index) {

         jdf_parameter t_par = new jdf_parameter();

         t_par.unit_scaler = BitConverter.ToInt16(buffer,index+4);
         for (int i = 0; i < 5; i++) {
            // Each 16-bit unit word is read at byte offsets 6 through 10, one byte apart.
            t_par.units[i] = BitConverter.ToUInt16(buffer, index+6+i);
         }
         for (int i = 0; i < 16; i++) {
            t_par.unit_value[i] = buffer[index+16+i];
         }
         t_par.value_type = BitConverter.ToUInt32(buffer, index+32);

         t_par.name = get_string_from_jdf (buffer, index+36, 28);

         return t_par;
      }

      /// <summary>
      /// For each stage i, (order_i − 1) is divided by the product of factors i through n−1; the
      /// terms are summed and halved. Example: orders 3, 5 and factors 2, 4 give 2/8 + 4/4 = 1.25,
      /// halved to 0.625.
      /// </summary>
      private static double calc_JEOL_group_delay (double[] orders, double[] factors, int n_stages) {

         /* calculate the group delay of the filter, based on RS2D and JEOL code.

            This is the simplified version which doen't consider whether the stage is VMB or not based
            upon the stage type, but just assumes VMB.
         */

         double GRPDLY_FILT = 0.0;  // matches RS2d
         double tsub;


         try {
            // n_stages above 8 overruns the arrays; the exception is caught below and the delay
            // becomes 0.0. Zero or negative n_stages gives 0.
            for (int i = 0; i < n_stages; i++) {
               tsub = factors[i];

               for (int j = i+1; j < n_stages; j++) {
                  tsub *= factors[j];
               }

               // A zero factor gives a double division by zero (infinity), not an exception.
               GRPDLY_FILT += (orders[i] - 1.0) / tsub;
            }

         }
         catch (Exception ex) {
            util.log_error("Exception during calculation JEOL group delay" + ex.Message);
            return 0.0;
         }

         // The summed stage delays are halved to give the returned group delay.
         return 0.5 * GRPDLY_FILT;

      }


    }
        
} 
