/*
 * Reads NMRPipe binary spectra into the program's shared data structures. One method fills a 2D
 * matrix of real points; the other fills a 1D real array and, for complex data, a second array of
 * imaginary points. Both first read the 2048-byte header of 512 four-byte floats and decide the
 * byte order from the float at word 2. They then pick out fields by word index times four, using
 * the constants declared in the class. Header values become the size, observe frequency, spectral
 * width, Hz-per-point and offset fields of the data_par objects. A size check against the file
 * length guards the point read that follows, and each method returns the byte count read or a
 * negative code.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks {
    /// <summary>
    /// Both readers are static and keep what they decode either in locals or in the global_par and
    /// data_par objects passed to them. Each call overwrites the fields it sets on those objects.
    /// </summary>
    class NMRPipe {
        // ---  defines below are from the NMRPipe file README official documentation ---

        // NMRpipe parameter file defines
        // These a mostly unchanged from the official documentation

        /* Standard is 512. 
         * Making it extra big has no apparent effect. 
         */
        const int FDATASIZE = 512;
        /* All NMRPipe 4.x files. */
        const float FDORDERCONS = 2.345f;

        /* All NMRPipe files. */
        const int FDMAGIC = 0;
        /// <summary>
        /// Each FD constant here is a word index into the 512-float header, not a byte offset. The
        /// readers multiply it by 4 before calling BitConverter.ToSingle, so FDFLTORDER = 2 is read
        /// from bytes 8 to 11 of the header buffer.
        /// </summary>
        const int FDFLTFORMAT = 1;
        const int FDFLTORDER = 2;
        const int FDSIZE = 99;
        const int FDREALSIZE = 97; // unused and unimplemented */
        const int FDSPECNUM = 219;
        const int FDQUADFLAG = 106;
        const int FD2DPHASE = 256;
        const int FDTRANSPOSED = 221;
        const int FDDIMCOUNT = 9;
        const int FDDIMORDER = 24; /**** 24 through 27 ****/
        const int FDDIMORDER1 = 24;
        const int FDDIMORDER2 = 25;
        const int FDDIMORDER3 = 26;
        const int FDDIMORDER4 = 27;
        const int FDPIPEFLAG = 57;
        const int FDPIPECOUNT = 75; /*** not used ***/
        const int FDSLICECOUNT = 443;
        const int FDFILECOUNT = 442; /*** not used ***/
        const int FDFIRSTPLANE = 77;
        const int FDLASTPLANE = 78;
        const int FDPARTITION = 65;
        const int FDPLANELOC = 14;
        const int FDMAX = 247;
        const int FDMIN = 248;
        const int FDSCALEFLAG = 250;
        const int FDDISPMAX = 251;
        const int FDDISPMIN = 252;
        const int FDUSER1 = 70;
        const int FDUSER2 = 71;
        const int FDUSER3 = 72;
        const int FDUSER4 = 73;
        const int FDUSER5 = 74;
        const int FDLASTBLOCK = 359;
        const int FDCONTBLOCK = 360;
        const int FDBASEBLOCK = 361;
        const int FDPEAKBLOCK = 362;
        const int FDBMAPBLOCK = 363;
        const int FDHISTBLOCK = 364;
        const int FD1DBLOCK = 365;

        /* NMRPipe file header extension */
        const int FDMONTH = 294;
        const int FDDAY = 295;
        const int FDYEAR = 296;
        const int FDHOURS = 283;
        const int FDMINS = 284;
        const int FDSECS = 285;
        const int FDMCFLAG = 135;
        const int FDNOISE = 153; /*** not used ***/
        const int FDRANK = 180;
        const int FDTEMPERATURE = 157;
        const int FD2DVIRGIN = 399;
        const int FDTAU = 199;
        const int FDSRCNAME = 286;
        const int FDUSERNAME = 290;
        const int FDOPERNAME = 464;
        const int FDTITLE = 297;
        const int FDCOMMENT = 312;

        /* Dimension Parameters */

        const int FDF2LABEL = 16;
        const int FDF2APOD = 95;
        const int FDF2SW = 100;
        const int FDF2OBS = 119;
        const int FDF2ORIG = 101;
        const int FDF2UNITS = 152;
        const int FDF2QUADFLAG = 56;
        const int FDF2FTFLAG = 220;
        const int FDF2AQSIGN = 64;
        const int FDF2LB = 111;
        const int FDF2CAR = 66;

        const int FDF2CENTER = 79;
        const int FDF2OFFPPM = 480;
        const int FDF2P0 = 109;
        const int FDF2P1 = 110;

        const int FDF2APODCODE = 413;
        const int FDF2APODQ1 = 415;
        const int FDF2APODQ2 = 416;
        const int FDF2APODQ3 = 417;
        const int FDF2C1 = 418;
        const int FDF2ZF = 108;
        const int FDF2X1 = 257;
        const int FDF2XN = 258;

        const int FDF2FTSIZE = 96;
        const int FDF2TDSIZE = 386;


        const int FDF1LABEL = 18;
        const int FDF1APOD = 428;
        const int FDF1SW = 229;
        const int FDF1OBS = 218;
        const int FDF1ORIG = 249;
        const int FDF1UNITS = 234;
        const int FDF1FTFLAG = 222;
        const int FDF1AQSIGN = 475;
        const int FDF1LB = 243;
        const int FDF1QUADFLAG = 55;
        const int FDF1CAR = 67;
        const int FDF1CENTER = 80;
        const int FDF1OFFPPM = 481;
        const int FDF1P0 = 245;
        const int FDF1P1 = 246;

        const int FDF1APODCODE = 414;
        const int FDF1APODQ1 = 420;
        const int FDF1APODQ2 = 421;
        const int FDF1APODQ3 = 422;
        const int FDF1C1 = 423;
        const int FDF1ZF = 437;
        const int FDF1X1 = 259;
        const int FDF1XN = 260;

        const int FDF1FTSIZE = 98;
        const int FDF1TDSIZE = 387;

        const int FDF3LABEL = 20;
        const int FDF3APOD = 50;
        const int FDF3OBS = 10;
        const int FDF3SW = 11;
        const int FDF3ORIG = 12;
        const int FDF3FTFLAG = 13;
        const int FDF3AQSIGN = 476;
        const int FDF3SIZE = 15;
        const int FDF3QUADFLAG = 51;
        const int FDF3UNITS = 58;
        const int FDF3P0 = 60;
        const int FDF3P1 = 61;
        const int FDF3CAR = 68;
        const int FDF3CENTER = 81;
        const int FDF3OFFPPM = 482;

        const int FDF3APODCODE = 400;
        const int FDF3APODQ1 = 401;
        const int FDF3APODQ2 = 402;
        const int FDF3APODQ3 = 403;
        const int FDF3C1 = 404;
        const int FDF3ZF = 438;
        const int FDF3X1 = 261;
        const int FDF3XN = 262;

        const int FDF3FTSIZE = 200;
        const int FDF3TDSIZE = 388;

        const int FDF4LABEL = 22;
        const int FDF4APOD = 53;
        const int FDF4OBS = 28;
        const int FDF4SW = 29;
        const int FDF4ORIG = 30;
        const int FDF4FTFLAG = 31;
        const int FDF4AQSIGN = 477;
        const int FDF4SIZE = 32;
        const int FDF4QUADFLAG = 54;
        const int FDF4UNITS = 59;
        const int FDF4P0 = 62;
        const int FDF4P1 = 63;
        const int FDF4CAR = 69;
        const int FDF4CENTER = 82;
        const int FDF4OFFPPM = 483;

        const int FDF4APODCODE = 405;
        const int FDF4APODQ1 = 406;
        const int FDF4APODQ2 = 407;
        const int FDF4APODQ3 = 408;
        const int FDF4C1 = 409;
        const int FDF4ZF = 439;
        const int FDF4X1 = 263;
        const int FDF4XN = 264;

        const int FDF4FTSIZE = 201;
        const int FDF4TDSIZE = 389;


        // block sizes

        const int SIZE_NDLABEL = 8;
        /// <summary>
        /// Text field lengths are in bytes, and each one (8, 16, 32, 60, 160) is a whole number of
        /// 4-byte words. The readers rely on this when they reverse a field word by word to undo
        /// the global header swap.
        /// </summary>
        const int SIZE_F2LABEL = 8;
        const int SIZE_F1LABEL = 8;
        const int SIZE_F3LABEL = 8;
        const int SIZE_F4LABEL = 8;
        const int SIZE_SRCNAME = 16;
        const int SIZE_USERNAME = 16;
        const int SIZE_OPERNAME = 32;
        const int SIZE_COMMENT = 160;
        const int SIZE_TITLE = 60;

        // UCSF-NMR and VNMR/Chemagnetics conversions 
        const int NDPARM = 1000;
        const int BAD_DIM = -666;
        const int NULL_DIM = 0;
        const int CUR_XDIM = 1;
        const int CUR_YDIM = 2;
        const int CUR_ZDIM = 3;
        const int CUR_ADIM = 4;
        const int ABS_XDIM = -1;
        const int ABS_YDIM = -2;
        const int ABS_ZDIM = -3;
        const int ABS_ADIM = -4;
        const int CUR_HDIM = 9;
        const int CUR_VDIM = 10;

        // Legacy UCSF-NMR (Sparky) conversions. 
        const int NDSIZE = 1001;
        const int NDAPOD = 1002;
        const int NDSW = 1003;
        const int NDORIG = 1004;
        const int NDOBS = 1005;
        const int NDFTFLAG = 1006;
        const int NDQUADFLAG = 1007;
        const int NDUNITS = 1008;
        const int NDLABEL = 1009;
        const int NDLABEL1 = 1009;
        const int NDLABEL2 = 1010; /** Yes the Same **/
        const int NDP0 = 1011;
        const int NDP1 = 1012;
        const int NDCAR = 1013;
        const int NDCENTER = 1014;
        const int NDAQSIGN = 1015;
        const int NDAPODCODE = 1016;
        const int NDAPODQ1 = 1017;
        const int NDAPODQ2 = 1018;
        const int NDAPODQ3 = 1019;
        const int NDC1 = 1020;
        const int NDZF = 1021;
        const int NDX1 = 1022;
        const int NDXN = 1023;
        const int NDOFFPPM = 1024;

        /* For VNMRJ works with 'Y' bruker->NMRpipe conversions */
        const int NDFTSIZE = 1025;
        const int NDTDSIZE = 1026;

        const int MAX_NDPARM = 27;

        /* Unit Types */

        const int FD_SEC = 1;
        const int FD_HZ = 2;
        const int FD_PPM = 3;
        const int FD_PTS = 4;

        /* Complex Transform - fdf2QuadFlag */

        const int FD_MAGNITUDE = 0;  /* -1=> invert, 0=> bad, 1=> ordinary */
        const int FD_TPPI = 1;
        const int FD_STATES = 2;
        const int FD_IMAGE = 3; /* pseudo cosine transform - nmrPipe */

        /* Flags */

        const int FD_QUAD = 0;
        const int FD_COMPLEX = 0;

        /* Quadrature/single evil global overloading */
        const int FD_SINGLATURE = 1;

        /* Complex Conjugate Sign-Signal Convention - nmrPipe */
        const int FD_REAL = 1;
        const int FD_PSEUDOQUAD = 2;  /* Not for F2 - all dims - evilness */
        const int ALT_NONE = 0;
        const int ALT_SEQUENTIAL = 1;
        const int ALT_STATES = 2;     /* only for time domain data */

        const int ALT_NONE_NEG = 16;  /* Negate points prior to zero fill and FFT */
        const int ALT_SEQUENTIAL_NEG = 17;
        const int ALT_STATES_NEG = 18;
        const int FOLD_INVERT = -1; /* before-after mirror image */
        const int FOLD_BAD = 0;
        const int FOLD_ORDINARY = 1;


        /// <summary>
        /// Reads one 2D plane into gp.rows_real, with q describing F2 (columns) and q_f1 describing
        /// F1 (rows). Returns -1 when the file cannot be opened, -2 when the header cannot be read,
        /// -4 when a size is non-positive or larger than the file allows, and -3 when a point read
        /// fails. Otherwise it returns the bytes consumed, header included: 512 rows of 1024 points
        /// give 2048 + 2,097,152 = 2,099,200.
        /// </summary>
        public static int read_pipe_data(string file_name, global_par gp, data_par q, data_par q_f1) {
            if (gp.log_on) util.log_error("opening NMRPipe file: " + file_name);
            int i, j;
            // FDATASIZE * 4 is 2048 bytes, enough for the whole header, which is read once and
            // then decoded from this buffer.
            byte[] read_buffer = new byte[FDATASIZE * 4];  ///  8192     
            int bytes = 0;

            // Set by the byte order check below. Once true, it makes the method reverse every
            // header word, every text field a second time and every data float read later.
            bool swapped = false;

            q.data_path = file_name;

            // find number in the file name
            //   get ready to chop the last 3 digits off of the string
            string s_plane_id = file_name.Substring(file_name.Length - 7, 3);
            int plane_id;

            try {
                plane_id = Convert.ToInt32(s_plane_id);

            } catch (Exception ex) {
                // A tail that is not a number, such as "abc", falls back to plane 1, so a 3D title
                // then shows the position of the first plane.
                plane_id = 1;
                util.log_error(ex.Message, gp.scratch_folder);
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: plane ID = {0}; converted to {1}",
                s_plane_id, plane_id));

            FileStream f;
            try {
                f = new FileStream(file_name, FileMode.Open, FileAccess.Read);
            } catch (Exception ex) {
                MessageBox.Show(string.Format("read_pipe_data(): {0}  {1}", ex.Message, file_name), "SpinWorks 4",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                util.log_error(string.Format("read_pipe_data(): {0}  {1}", ex.Message, file_name));
                return -1;
            }
            // BinaryReader.Close also closes the underlying FileStream, which is why the later
            // exit paths close only binaryReader.
            BinaryReader binaryReader = new BinaryReader(f);
            try {
                // Reads the header byte by byte into read_buffer. A file shorter than 2048 bytes
                // makes ReadByte throw EndOfStreamException, and the method returns -2. bytes
                // counts these 2048 bytes toward the final return value.
                for (i = 0; i < FDATASIZE * 4; i++) {
                    read_buffer[i] = binaryReader.ReadByte();
                    bytes++;
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }

            float fdmagic;

            // Check the Magic numbers before we go further.
            float fdfltformat;
            try {
                // Word 2 holds the byte-order constant 2.345 when the file's float layout matches
                // the order BitConverter uses on this machine. Any other value, including garbage,
                // is taken to mean the opposite byte order.
                fdfltformat = BitConverter.ToSingle(read_buffer, FDFLTORDER * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: fdfltformat= {0}", fdfltformat));
            // The 0.001 tolerance is needed because 2.345 has no exact binary float form, so an
            // exact equality test could fail on a correctly ordered file.
            if (Math.Abs(fdfltformat - FDORDERCONS) > .001)
                swapped = true;
            // if swapped
            if (swapped) {
                i = 0;
                // Reverses each of the 512 words in place so that every later
                // BitConverter.ToSingle call on read_buffer sees native order. This has to happen
                // before any other header field is decoded.
                for (; i < FDATASIZE * 4; i += 4) {
                    file_util.rev_bytes(read_buffer, i);
                }
            }
            try {
                // The magic word is decoded and logged, but no decision below depends on it.
                fdmagic = BitConverter.ToSingle(read_buffer, FDMAGIC * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: fdmagic = {0}", fdmagic));

            float fddimcount;
            try {
                // The dimension count is used only at the end to pick the plot title: 2 gives an
                // X/Y title, 3 adds the Z plane position, and any other value gives a fixed text.
                fddimcount = BitConverter.ToSingle(read_buffer, FDDIMCOUNT * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: fddimcount = {0}", fddimcount));

            float fddimorder1;
            try {
                // The three dimension-order words are only logged. Point layout is chosen by the
                // transposed flag instead.
                fddimorder1 = BitConverter.ToSingle(read_buffer, FDDIMORDER1 * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("V fddimorder1 (X) = {0}", fddimorder1));

            float fddimorder2;
            try {
                fddimorder2 = BitConverter.ToSingle(read_buffer, FDDIMORDER2 * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: fddimorder2 (Y) = {0}", fddimorder2));

            float fddimorder3;
            try {
                fddimorder3 = BitConverter.ToSingle(read_buffer, FDDIMORDER3 * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: fddimorder3 (Z) = {0}", fddimorder3));

            float fdsize;
            try {
                // frequency domain size.  first block of the file.
                fdsize = BitConverter.ToSingle(read_buffer, FDSIZE * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: fdsize= {0}", fdsize));


            float f2quadflag;
            try {
                // Word FDPLANELOC is read into f2quadflag and only written to the log.
                f2quadflag = BitConverter.ToSingle(read_buffer, FDPLANELOC * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: fdplaneloc= {0}", f2quadflag));

            // use header for observed frequencies
            float f1obs;
            try {
                // f1obs holds the F3 observe frequency, read from word FDF3OBS. It later becomes
                // spec_width_from_f3, the MHz divisor that turns F3 Hz into ppm for the 3D title.
                f1obs = BitConverter.ToSingle(read_buffer, FDF3OBS * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f3obs = {0}", f1obs));

            float f2obs;
            try {
                f2obs = BitConverter.ToSingle(read_buffer, FDF2OBS * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f2obs = {0}", f2obs));

            float f1obs2;
            try {
                // f1obs2 is the F1 observe frequency; it becomes q_f1.SFO1 and the base of
                // q_f1.SF.
                f1obs2 = BitConverter.ToSingle(read_buffer, FDF1OBS * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f1obs = {0}", f1obs2));


            float f1car;
            try {
                // f1car is the F3 carrier and is only logged; the F1 carrier used in q_f1.SF is
                // f1car2, read next.
                f1car = BitConverter.ToSingle(read_buffer, FDF3CAR * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f3car = {0}", f1car));

            float f2car;
            try {
                f2car = BitConverter.ToSingle(read_buffer, FDF2CAR * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f2car = {0}", f2car));

            float f1car2;
            try {
                f1car2 = BitConverter.ToSingle(read_buffer, FDF1CAR * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f1car = {0}", f1car2));

            float f3centerppm;
            try {
                // The three center values are only logged; the frequency fields are built from
                // carrier, observe frequency, sweep width and origin.
                f3centerppm = BitConverter.ToSingle(read_buffer, FDF3CENTER * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f3center = {0}", f3centerppm));

            float f2centerppm;
            try {
                f2centerppm = BitConverter.ToSingle(read_buffer, FDF2CENTER * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f2center = {0}", f2centerppm));

            float f1centerppm;
            try {
                f1centerppm = BitConverter.ToSingle(read_buffer, FDF1CENTER * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f1center = {0}", f1centerppm));

            float f3sw;
            try {
                f3sw = BitConverter.ToSingle(read_buffer, FDF3SW * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f3sw = {0}", f3sw));

            float f2sw;
            try {
                f2sw = BitConverter.ToSingle(read_buffer, FDF2SW * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f2sw = {0}", f2sw));

            float f1sw;
            try {
                f1sw = BitConverter.ToSingle(read_buffer, FDF1SW * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f1sw = {0}", f1sw));

            float f3orig;
            try {
                f3orig = BitConverter.ToSingle(read_buffer, FDF3ORIG * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f3orig = {0}", f3orig));

            float f2orig;
            try {
                f2orig = BitConverter.ToSingle(read_buffer, FDF2ORIG * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f2orig = {0}", f2orig));

            float f1orig;
            try {
                f1orig = BitConverter.ToSingle(read_buffer, FDF1ORIG * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(string.Format(" f1orig = {0}", f1orig));

            float f3size;
            try {
                // The F3 size is used only to derive the Hz step between planes, hz_incr_f3, for
                // the 3D title.
                f3size = BitConverter.ToSingle(read_buffer, (FDF3FTSIZE * 4));
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f3ftsize = {0}", f3size));

            float f2size;
            try {
                f2size = BitConverter.ToSingle(read_buffer, (FDF2FTSIZE * 4));
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f2ftsize = {0}", f2size));

            float f1size;
            try {
                f1size = BitConverter.ToSingle(read_buffer, (FDF1FTSIZE * 4));
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f1ftsize = {0}", f1size));


            float f3x1;
            try {
                // Only the F2 pair of x1/xn changes a size below; the F3 and F1 pairs are logged
                // and nothing else.
                f3x1 = BitConverter.ToSingle(read_buffer, FDF3X1 * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f3x1= {0}   ", f3x1));

            float f3xn;
            try {
                f3xn = BitConverter.ToSingle(read_buffer, FDF3XN * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f3xn = {0}", f3xn));

            float f2x1;
            try {
                f2x1 = BitConverter.ToSingle(read_buffer, FDF2X1 * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f2x1= {0}   ", f2x1));

            float f2xn;
            try {
                f2xn = BitConverter.ToSingle(read_buffer, FDF2XN * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f2xn = {0}", f2xn));

            float f1x1;
            try {
                f1x1 = BitConverter.ToSingle(read_buffer, FDF1X1 * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f1x1= {0}    ", f1x1));

            float f1xn;
            try {
                f1xn = BitConverter.ToSingle(read_buffer, FDF1XN * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f1xn = {0}", f1xn));


            float temperature;
            try {
                temperature = BitConverter.ToSingle(read_buffer, FDTEMPERATURE * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: temperature= {0}", temperature));

            float transposed;
            try {
                // A value below 0.01 selects the row-by-row point layout, and anything larger
                // selects the transposed loop.
                transposed = BitConverter.ToSingle(read_buffer, FDTRANSPOSED * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: transposed = {0}", transposed));

            string s_title;
            try {
                // Each byte becomes one char with the same code, and nul bytes stay as '\0' here,
                // unlike in the labels below, where they become spaces.
                char[] chars_title = new char[SIZE_TITLE];
                // Text fields are stored as 4-byte words. When the file was swapped, each word is
                // reversed back before the bytes are read as characters, so its text is reversed
                // twice, which restores the original byte order. The
                // 60-byte title is 15 whole words.
                if (swapped)
                for (i = 0; i < SIZE_TITLE; i += 4) {
                    file_util.rev_bytes(read_buffer, FDTITLE * 4 + i);
                }
                for (i = 0; i < SIZE_TITLE; i++) {
                    chars_title[i] = (char)read_buffer[FDTITLE * 4 + 0 + i];
                }
                s_title = new string(chars_title);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(" title = {0}", s_title);

            string s_label1;
            try {
                char[] char_label1 = new char[SIZE_NDLABEL];

                // The 8-byte label is two words, so both are reversed when swapped. Unlike the F2 and F3
                // labels, this one is not trimmed, so the title keeps any padding spaces.
                if (swapped) {
                    file_util.rev_bytes(read_buffer, FDF1LABEL * 4);
                    file_util.rev_bytes(read_buffer, FDF1LABEL * 4 + 4);
                }
                // interpret '\0' as ' '
                for (i = 0; i < SIZE_NDLABEL; i++) {
                    // Nul padding becomes a space, so a short label such as "1H" followed by six
                    // nul bytes reads as "1H" plus six spaces.
                    if (read_buffer[FDF1LABEL * 4 + 0 + i] == 0) char_label1[i] = ' ';
                    else char_label1[i] = (char)read_buffer[FDF1LABEL * 4 + 0 + i];
                }
                s_label1 = new string(char_label1);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(" f1label = {0}", s_label1);

            string s_flabel;
            try {
                char[] char_flabel = new char[SIZE_NDLABEL];
                if (swapped) {
                    file_util.rev_bytes(read_buffer, FDF2LABEL * 4);
                    file_util.rev_bytes(read_buffer, FDF2LABEL * 4 + 4);
                }
                for (i = 0; i < SIZE_NDLABEL; i++) {
                    if (read_buffer[FDF2LABEL * 4 + i] == 0) char_flabel[i] = ' ';
                    else char_flabel[i] = (char)read_buffer[FDF2LABEL * 4 + i];
                }
                s_flabel = new string(char_flabel);
                // Trim drops the spaces that came from nul padding, so the "1H" example ends as
                // "1H" in the plot title.
                s_flabel = s_flabel.Trim();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(" f2label = {0}", s_flabel);

            string s_f3label;
            try {
                char[] char_f3label = new char[SIZE_NDLABEL];
                if (swapped) {
                    file_util.rev_bytes(read_buffer, FDF3LABEL * 4);
                    file_util.rev_bytes(read_buffer, FDF3LABEL * 4 + 4);
                }
                for (i = 0; i < SIZE_NDLABEL; i++) {
                    if (read_buffer[FDF3LABEL * 4 + i] == 0) char_f3label[i] = ' ';
                    else char_f3label[i] = (char)read_buffer[FDF3LABEL * 4 + i];
                }
                s_f3label = new string(char_f3label);
                s_f3label = s_f3label.Trim();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(" f3label = {0}", s_f3label);


            // data_mode is set to 1 only when both FT sizes truncate to positive integers;
            // otherwise the value it already had is left as it is.
            if ((int)f2size > 0 && (int)f1size > 0)
                q.data_mode = 1;

            // Sizes start from the FT size words, with q as F2 and q_f1 as F1. The cast truncates,
            // so a stored 1024.0 gives 1024.
            q.SI = (int)f2size;
            q_f1.SI = (int)f1size;

            q.SFO1 = f2obs;
            q_f1.SFO1 = f1obs2;
            // The F3 observe frequency in MHz, kept as a double for the Hz to ppm division in the
            // 3D title.
            double spec_width_from_f3 = (double)f1obs;

            // When both F2 extraction bounds are set, they replace the FT size. For example, x1 =
            // 101 and xn = 612 give 612 - 101 + 1 = 512 points. This happens before hzperpt is
            // computed, so the Hz step follows the extracted size.
            if (f2x1 != 0f && f2xn != 0f)
                q.SI = (int)(f2xn - f2x1) + 1;
            // SF is the observe frequency less the carrier shift. With SFO1 = 600 MHz and a
            // carrier of 4.7 ppm this is 600 - 4.7 × 600 / 1e6 = 599.99718 MHz.
            q.SF = q.SFO1 - (f2car * q.SFO1) / 1e6;
            q_f1.SF = f1obs2 - (f1car2 * f1obs2) / 1e6;
            // Sweep width in Hz divided by MHz gives ppm: 6000 Hz at 600 MHz is 10 ppm.
            q.SW = (double)f2sw / q.SFO1;   //  spec window            
            q_f1.SW = (double)f1sw / q_f1.SFO1;    // this is just for the scaling task

            // Only logged, as the F3 sweep width in ppm.
            double spec_width_from_3D = (double)f3sw / (double)spec_width_from_f3;

            // hz / pt
            q.hzperpt = (double)f2sw / (double)q.SI;
            // With hzperpt = sw / SI, offset - (SI - 1) × hzperpt = orig + sw - SI × hzperpt =
            // orig. So point 0 sits at the offset and the last point lands exactly on orig.
            // Example: sw = 6000 and SI = 1024 give hzperpt 5.859375, and orig = -1200 gives
            // offset 4794.140625 Hz.
            q.offset = f2orig + f2sw - q.hzperpt;

            // Same derivation for F1. The F1 size is never changed by extraction bounds, so it
            // stays the FT size read above.
            q_f1.hzperpt = (double)f1sw / (double)q_f1.SI;
            q_f1.offset = f1orig + f1sw - q_f1.hzperpt;


            // F3 step and first-plane position, with the same formula as F2. For f3sw = 2000 Hz,
            // f3size = 64 and f3orig = 4000, the step is 31.25 Hz and offset_f3 is 5968.75 Hz.
            double hz_incr_f3 = (double)f3sw / (double)f3size;
            double offset_f3 = (double)f3orig + (double)f3sw - hz_incr_f3;

            // Logs SF and the size, width, step and offset of all three axes, F3 included, even
            // though only F2 and F1 are stored in q and q_f1.
            if (gp.log_on) {
                util.log_error(String.Format("NMRPipe:  SF(F2) = {0:F7}   SF(F1) = {1:F7}", q.SF, q_f1.SF));
                util.log_error("NMRPipe: F3:");
                util.log_error(String.Format("   size = {0}    sw = {1}    hzperpt = {2}   offset = {3}",
                    f3size, spec_width_from_3D, hz_incr_f3, offset_f3));

                util.log_error("NMRPipe: F2:");
                util.log_error(String.Format("   size = {0}    sw = {1}    hzperpt = {2}   offset = {3}",
                    q.SI, q.SW, q.hzperpt, q.offset));

                util.log_error("NMRPipe: F1:");

                util.log_error(String.Format("   size = {0}    sw = {1}    hzperpt = {2}   offset = {3}",
                    q_f1.SI, q_f1.SW, q_f1.hzperpt, q_f1.offset));
            }

            // take care of this now
            if (q.SI <= 0 || q_f1.SI <= 0 ||
                (double)q.SI * (double)q_f1.SI * 4.0 > (double)(f.Length - FDATASIZE * 4)) {
                // Reached when either size is zero or negative, or when the points need more bytes
                // than follow the header. For example, 512 × 1024 points need 2,097,152 bytes
                // after the 2048-byte header. The product is formed in double, so large sizes
                // cannot overflow int.
                MessageBox.Show(String.Format("NMRPIPE read error F1 size = {0}  F2 size = {1}\n bad file format?",
                    q_f1.SI, q.SI), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);

                util.log_error(String.Format("NMRPIPE: read error F1 size = {0}  F2 size = {1} bad file format?",
                    q_f1.SI, q.SI));

                // Closing here releases the file before the -4 return; gp.expt_read stays as it
                // was.
                binaryReader.Close();
                return -4;
            }

            // Called before the point loops, with the F1 size first and the F2 size second,
            // matching the [row, column] indexing of gp.rows_real below.
            util_2D.alloc_rows((int)q_f1.SI, (int)q.SI, gp, q, q_f1);

            // This buffer is replaced by each ReadBytes call, which returns a new array.
            byte[] chars = new byte[4];

            // one single precision float per point;
            //  a transposed file holds its vectors along F1 instead of F2
            try {
                // A transposed value of 0 means the file holds q_f1.SI vectors of q.SI points
                // each.
                if (transposed < 0.01) {
                    for (i = 0; i < q_f1.SI; i++) {
                        for (j = 0; j < q.SI; j++) {
                            // At end of file ReadBytes returns fewer than 4 bytes; ToSingle then
                            // throws ArgumentException, the catch runs and the method returns -3.
                            chars = binaryReader.ReadBytes(4);

                            if (swapped)
                                file_util.rev_bytes(chars, 0);

                            // Each float is reversed first when the header was found swapped, so
                            // header and data share one byte order decision.
                            gp.rows_real[i, j] = BitConverter.ToSingle(chars, 0);
                            bytes += 4;
                        }
                    }
                } else {
                    // A transposed file holds q.SI vectors of q_f1.SI points. Storing at [j, i]
                    // puts them back in F1-row, F2-column order, so the second float of the file
                    // goes to rows_real[1, 0] instead of [0, 1].
                    for (i = 0; i < q.SI; i++) {
                        for (j = 0; j < q_f1.SI; j++) {
                            chars = binaryReader.ReadBytes(4);

                            if (swapped)
                                file_util.rev_bytes(chars, 0);

                            gp.rows_real[j, i] = BitConverter.ToSingle(chars, 0);
                            bytes += 4;
                        }
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show(String.Format("read_pipe_data():\n  {0}", ex.Message),
                    "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                util.log_error(String.Format("NMRPipe: read_pipe_data():\n  {0}", ex.Message));
                binaryReader.Close();
                return -3;
            }

            // The header float is compared exactly, so a count of 2.0 or 3.0 picks a title and any
            // other value falls to the last branch.
            if (fddimcount == 2)
                gp.plot_title = string.Format("X = {0}  Y = {1}", s_flabel, s_label1);
            else if (fddimcount == 3) {

                // Planes step down from offset_f3 by hz_incr_f3 and are divided by the F3 MHz to
                // give ppm. With the numbers above, plane 3 is 5968.75 - 2 × 31.25 = 5906.25 Hz,
                // which at 60.8 MHz is 97.142 ppm.
                double z = (offset_f3 - (plane_id - 1) * hz_incr_f3) / spec_width_from_f3;
                gp.plot_title = string.Format("X = {0}  Y = {1}  Z = {2} at  {3:F3} ppm  plane = {4} ",
                    s_flabel, s_label1, s_f3label, z, plane_id);

            } else
                gp.plot_title = "unknown dimension count";

            // Set only on this success path; every negative return leaves gp.expt_read unchanged.
            gp.expt_read = true;

            if (gp.log_on) util.log_error(String.Format("NMRPipe: bytes read = {0}", bytes));
            binaryReader.Close();
            // bytes is the 2048 header bytes plus four for each point stored.
            return bytes;

        }

        // ===============================================
        //             1D data processing from NMRPipe
        // ===============================================
        //
        public static int read_pipe_data_1D(string file_name, global_par gp, data_par q) {
            // Reads a 1D spectrum into gp.data_array, plus gp.i_data_array when the quad flag
            // marks complex data, and fills the F2 fields of q. Return codes match the 2D reader:
            // -1 open, -2 header, -4 size, -3 point read, else the bytes read. For example, 8192
            // complex points give 2048 + 32,768 + 32,768 = 67,584. It parses no plane number and
            // sets no plot title.
            if (gp.log_on) util.log_error("opening NMRPipe file: " + file_name);
            int i, j;
            // The 2048-byte header buffer, decoded in place after any byte-order swap.
            byte[] read_buffer = new byte[FDATASIZE * 4];  ///  8192     
            int bytes = 0;

            bool swapped = false;


            q.data_path = file_name;

            FileStream f;
            try {
                f = new FileStream(file_name, FileMode.Open, FileAccess.Read);
            } catch (Exception ex) {
                MessageBox.Show(string.Format("read_pipe_data(): {0}  {1}", ex.Message, file_name), "SpinWorks 4",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                util.log_error(string.Format("read_pipe_data(): {0}  {1}", ex.Message, file_name));
                return -1;
            }
            BinaryReader binaryReader = new BinaryReader(f);
            try {
                for (i = 0; i < FDATASIZE * 4; i++) {
                    read_buffer[i] = binaryReader.ReadByte();
                    bytes++;
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }



            float fdmagic;

            // Check the Magic numbers before we go further.
            float fdfltformat;
            try {
                // Same byte order test and whole-header swap as in the 2D reader; all fields below
                // are decoded after it.
                fdfltformat = BitConverter.ToSingle(read_buffer, FDFLTORDER * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: fdfltformat= {0}", fdfltformat));
            if (Math.Abs(fdfltformat - FDORDERCONS) > .001)
                swapped = true;
            // if swapped
            if (swapped) {
                i = 0;
                for (; i < FDATASIZE * 4; i += 4) {
                    file_util.rev_bytes(read_buffer, i);
                }
            }
            try {
                fdmagic = BitConverter.ToSingle(read_buffer, FDMAGIC * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }

            if (gp.log_on) util.log_error(String.Format("NMRPipe: fdmagic = {0}", fdmagic));

            // should be 0 or 1
            float fdquadflag;
            try {
                // YES!  matches the VNMRJ number!
                // will return 1 => magnitude spectrum; 0 => phase sensitive spectrum
                fdquadflag = BitConverter.ToSingle(read_buffer, (FDQUADFLAG * 4));  // vals[106]
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: fdquadflag = {0}", fdquadflag));

            // The general size word is only logged here; the point count comes from the F2 FT size
            // and the extraction bounds.
            float fdsize;
            try {
                // frequency domain size.  first block of the file.
                fdsize = BitConverter.ToSingle(read_buffer, (FDSIZE * 4));
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: fdsize= {0}", fdsize));


            float f2obs;
            try {
                f2obs = BitConverter.ToSingle(read_buffer, FDF2OBS * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f2obs = {0}", f2obs));

            float f2car;
            try {
                f2car = BitConverter.ToSingle(read_buffer, FDF2CAR * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f2car = {0}", f2car));

            float f2centerppm;
            try {
                f2centerppm = BitConverter.ToSingle(read_buffer, FDF2CENTER * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f2center = {0}", f2centerppm));

            float f2sw;
            try {
                f2sw = BitConverter.ToSingle(read_buffer, FDF2SW * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f2sw = {0}", f2sw));

            float f2orig;
            try {
                f2orig = BitConverter.ToSingle(read_buffer, FDF2ORIG * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f2orig = {0}", f2orig));

            float f2size;
            try {
                // Truncated to an int to become q.SI, unless both extraction bounds below are
                // nonzero.
                f2size = BitConverter.ToSingle(read_buffer, (FDF2FTSIZE * 4));
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f2ftsize = {0}", f2size));

            float f2x1;
            try {
                f2x1 = BitConverter.ToSingle(read_buffer, FDF2X1 * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f2x1= {0}   ", f2x1));

            float f2xn;
            try {
                f2xn = BitConverter.ToSingle(read_buffer, FDF2XN * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: f2xn = {0}", f2xn));

            float temperature;
            try {
                // some code(s) use FDTEMPERATURE
                temperature = BitConverter.ToSingle(read_buffer, FDTEMPERATURE * 4);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(String.Format("NMRPipe: temperature= {0}", temperature));

            string s_title;
            try {
                char[] chars_title = new char[SIZE_TITLE];
                for (i = 0; i < SIZE_TITLE; i += 4) {
                    // The words of a swapped file are reversed back after the global swap, as in
                    // the 2D reader.
                    if (swapped)
                        file_util.rev_bytes(read_buffer, FDTITLE * 4 + i);
                }
                for (i = 0; i < SIZE_TITLE; i++) {
                    chars_title[i] = (char)read_buffer[FDTITLE * 4 + 0 + i];
                }
                s_title = new string(chars_title);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(" title = {0}", s_title);



            // The F2 label is decoded, trimmed and logged, but this reader stores it nowhere.
            string s_flabel;
            try {
                char[] char_flabel = new char[SIZE_NDLABEL];
                if (swapped) {
                    file_util.rev_bytes(read_buffer, FDF2LABEL * 4);
                    file_util.rev_bytes(read_buffer, FDF2LABEL * 4 + 4);
                }
                for (i = 0; i < SIZE_NDLABEL; i++) {
                    if (read_buffer[FDF2LABEL * 4 + i] == 0) char_flabel[i] = ' ';
                    else char_flabel[i] = (char)read_buffer[FDF2LABEL * 4 + i];
                }
                s_flabel = new string(char_flabel);
                s_flabel = s_flabel.Trim();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                util.log_error("NMRPipe: " + ex.Message);
                return -2;
            }
            if (gp.log_on) util.log_error(" f2label = {0}", s_flabel);

            //   end reads

            q.SI = (int)f2size;
            q.SFO1 = f2obs;

            // Both bounds must be nonzero for the override. For example, x1 = 1 and xn = 4096 give
            // 4096 points, which also sets the step below.
            if (f2x1 != 0f && f2xn != 0f)
                q.SI = (int)(f2xn - f2x1) + 1;
            // Same carrier correction as the 2D reader: 600 MHz with a 4.7 ppm carrier gives
            // 599.99718 MHz.
            q.SF = q.SFO1 - (f2car * q.SFO1) / 1e6;
            q.SW = (double)f2sw / q.SFO1;   //  spec window            

            // hz / pt
            q.hzperpt = (double)f2sw / (double)q.SI;
            // As in 2D, point 0 lies at this offset and point SI - 1 lands on f2orig. For example,
            // sw 6000, SI 4096 and orig -1200 give a step of 1.46484375 and an offset of
            // 4798.53515625 Hz.
            q.offset = f2orig + f2sw - q.hzperpt;


            if (gp.log_on) {
                util.log_error(String.Format("NMRPipe:  SF(F2) = {0:F7}", q.SF));

                util.log_error("NMRPipe: F2:");

                util.log_error(String.Format("   size = {0}    sw = {1}    hzperpt = {2}   offset = {3}",
                    q.SI, q.SW, q.hzperpt, q.offset));
            }

            // take care of this now
            if (q.SI <= 0 || (double)q.SI * 4.0 > (double)(f.Length - FDATASIZE * 4)) {
                // Reached when SI is not positive or the real block needs more bytes than follow
                // the header; 8192 points need 32,768 bytes. Only the real block is counted here,
                // so a file holding it but not the imaginary block passes and then ends in the
                // imaginary read with -3.
                MessageBox.Show(String.Format("NMRPIPE read error  F2 size = {0}\n bad file format?",
                    q.SI), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);

                util.log_error(String.Format("NMRPIPE: read error  F2 size = {0} bad file format?",
                    q.SI));

                binaryReader.Close();
                return -4;
            }

            // allocate  space in global array
            util.alloc_proc(gp, (int)q.SI);

            // The loops below index gp.data_array and gp.i_data_array from 0 to SI - 1.
            byte[] chars = new byte[4];
            try {

                // Reads the SI real floats that directly follow the header, reversing each one
                // when the header was found swapped.
                for (j = 0; j < q.SI; j++) {

                    chars = binaryReader.ReadBytes(4);             // single precision floats,   4 bytes each

                    if (swapped)
                        file_util.rev_bytes(chars, 0);

                    gp.data_array[j] = (float)BitConverter.ToSingle(chars, 0);

                    bytes += 4;
                }

            } catch (Exception ex) {
                MessageBox.Show(String.Format("read_pipe_data_1D():\n  {0}", ex.Message),
                    "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                util.log_error(String.Format("NMRPipe: read_pipe_data()_1D:\n  {0}", ex.Message));
                binaryReader.Close();
                return -3;
            }


            // if quadrature detected complex mode read indirect component
            if (fdquadflag < 0.001) {
                // read raw frame
                try {

                    // Runs only when the quad flag is below 0.001, that is 0. The imaginary block
                    // follows the SI real floats, so this read picks up where the real loop
                    // stopped. With the flag at 1, any bytes after the real block are left unread.
                    for (j = 0; j < q.SI; j++) {

                        chars = binaryReader.ReadBytes(4);

                        if (swapped)
                            file_util.rev_bytes(chars, 0);

                        // Point j of the imaginary block pairs with point j of gp.data_array.
                        gp.i_data_array[j] = (float)BitConverter.ToSingle(chars, 0);

                        bytes += 4;
                    }
                } catch (Exception ex) {
                    MessageBox.Show(string.Format("read_pipe_data()_1D imaginaries:\n  {0}", ex.Message),
                        "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    util.log_error(string.Format("NMRPipe: read_pipe_data()_1D imaginaries:\n  {0}", ex.Message));
                    binaryReader.Close();
                    return -3;
                }
            } // end if quadrature complex spectrum 

            // Set only after every point read has succeeded.
            gp.expt_read = true;

            if (gp.log_on) util.log_error(String.Format("NMRPipe: bytes read = {0}", bytes));
            binaryReader.Close();
            // The total counts the header, the real block and the imaginary block when one was
            // read.
            return bytes;
        }
    }
}
