/*
 * Reads big-endian binary acquisition files into the shared global_par arrays. get_varian_fid
 * loads one block into gp.fid, get_varian_ser loads every block of a 2D file into gp.ser, and four
 * 3D readers copy one plane's blocks out of gp.ser_buffer into gp.ser. Each of them parses a
 * 32-byte file header and then walks blocks that begin with a 28-byte block header, whose 16-bit
 * status word at offset 2 selects the sample type (bit 8 float, bit 4 32-bit integer). When
 * SW_main.BIG_ENDIAN is false, each multi-byte field is passed through rev_bytes or rev_bytes_16
 * before BitConverter reads it. The 3D readers never open the file, so get_ser_buffer_Varian must
 * fill gp.ser_buffer first, and gp.ser must already be sized for the plane.
 */
using System;
using System.Windows.Forms;
using System.IO;


namespace SpinWorks {
    static partial class file_util {




        /// <summary>
        /// read the bytes for a varian fid into gp.fid, an array of doubles
        /// </summary>

        public static int get_varian_fid(string file_name, global_par gp, data_par q) {

            // Returns the number of sample bytes read across all blocks walked, not counting the
            // 32-byte file header or any 28-byte block header, or -1 if the file cannot be opened,
            // its header cannot be read or gp.fid cannot be allocated.
            FileStream file;
            datafilehead dfh = new datafilehead();
            datablockhead dbh = new datablockhead();
                        
            byte[] word = new byte[32];
            byte[] dfh_buffer = new byte[28];
            
            int bytes = 0;

            try {
                file = new FileStream(file_name, FileMode.Open, FileAccess.Read);
            }
            catch (Exception e) {
                util.show_and_log("get_varian_fid():  " + file_name, e.Message);  
                return -1;
            }
            // The BinaryReader shares one position with the stream, so after the 32 header bytes
            // the block loop starts exactly at the first block header.
            BinaryReader breader = new BinaryReader(file);

            // Reading the header byte by byte means a file shorter than 32 bytes raises
            // EndOfStreamException here, and the method returns -1.
            try {
                for (int i = 0; i < 32; i++)
                    word[i] = breader.ReadByte();
            }
            catch (Exception e) {
                util.show_and_log("get_varian_fid():  " + file_name, e.Message);            
                return -1;
            }

            // Field layout used by every reader in this file: nblocks is the 32-bit word at 0, np
            // at 8, status is the 16-bit word at 26, and nbheaders at 28.
            if (!SW_main.BIG_ENDIAN) {
                rev_bytes(word, 0);
                rev_bytes(word, 4);
                rev_bytes(word, 8);
                rev_bytes(word, 28);
                rev_bytes_16(word, 26);
            }

            dfh.np = BitConverter.ToInt32(word, 8);
            dfh.nblocks = BitConverter.ToInt32(word, 0);
            dfh.nbheaders = BitConverter.ToInt32(word, 28);
            dfh.status = BitConverter.ToInt16(word, 26);
            // q.nblocks is handed back to the caller before the block check, so it is set even
            // when the requested block is out of range.
            q.nblocks = dfh.nblocks;

            // gp.vblock is one-based. A request past the last block is reset to 1 with a message
            // box and a log entry. A value below 1 is not caught here; it makes the loop below run
            // zero times, leaving gp.fid untouched and returning 0.
            if (gp.vblock > dfh.nblocks) {
                MessageBox.Show("requested block number greater than \n blocks acquired \n reset to 1");
                util.log_error("requested block number greater than \n blocks acquired \n reset to 1");
                gp.vblock = 1;
            }

            // Blocks are read in order from the first, and each pass reallocates and overwrites
            // gp.fid, so only block gp.vblock survives. For example, vblock = 3 reads blocks 1, 2
            // and 3 and leaves block 3's data. The walk stays aligned only if every block holds
            // exactly q.TD samples after its 28-byte header.
            for (int i = 1; i <= gp.vblock && i <= dfh.nblocks; i++) {
                for (int j = 0; j < 28; j++)
                    dfh_buffer[j] = breader.ReadByte();

                // Only the status word at offset 2 of the block header is used, so only that
                // 16-bit field is reversed.
                if (!SW_main.BIG_ENDIAN) {
                    rev_bytes_16(dfh_buffer, 2);
                }
           
                dbh.status = BitConverter.ToInt16(dfh_buffer, 2);

                // Bit 8 is tested first, so a header with both bits 8 and 4 set is read as 32-bit
                // float. Float samples are stored as double with no scaling.
                if ((dbh.status & 8) != 0) {

                    if (gp.log_on)
                        util.log_error("get_varian_fid(): 32 bit float");

                    // gp.fid is sized from q.TD, which the caller sets, not from dfh.np read from
                    // the header. A failed allocation aborts the whole read with -1.
                    try { gp.fid = new double[q.TD]; }
                    catch (Exception e) {
                        MessageBox.Show(String.Format("get_varian_fid(): cannot allocate space for fid\n{0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        util.log_error("get_varian_fid():  " + file_name + e.Message);
                        return -1;
                    }                    

                    byte[] value = new byte[4];
                    float z;
                    for (int point = 0; point < q.TD; point++) {
                        try {
                            // ReadBytes returns a shorter array at end of stream instead of
                            // throwing. A truncated block therefore surfaces as an exception in a
                            // later step of this try, at the latest from BitConverter, and lands
                            // in the catch below.
                            value = breader.ReadBytes(4);
                            bytes += 4;
                            if (!SW_main.BIG_ENDIAN)
                                rev_bytes(value, 0);
                            z = BitConverter.ToSingle(value, 0);
                            gp.fid[point] = (double)z;
                        }
                        catch (Exception e) {
                            // The break only leaves the sample loop. Points after the failure keep
                            // the 0.0 from the fresh allocation, and the block loop still moves on
                            // to the next block if more were requested.
                            MessageBox.Show(String.Format("{0}\n FID size less than NP???", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            util.log_error("get_varian_fid():  " + file_name + e.Message);
                            break;
                        }
                    }
                }
                else if ((dbh.status & 4) != 0) {

                    if (gp.log_on)
                        util.log_error("get_varian_fid(): 32 bit integer");

                    try { gp.fid = new double[q.TD]; }
                    catch (Exception e) {
                        MessageBox.Show(String.Format("get_varian_fid(): cannot allocate space for fid\n{0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        util.log_error("get_varian_fid():  " + file_name + e.Message);
                        return -1;
                    }
                    
                    byte[] value = new byte[4];
                    for (int point = 0; point < q.TD; point++) {
                        try {
                            value = breader.ReadBytes(4);
                            bytes += 4;
                            if (!SW_main.BIG_ENDIAN)
                                rev_bytes(value, 0);                          
                            gp.fid[point] = BitConverter.ToInt32(value, 0);
                        }
                        catch (Exception e) {
                            MessageBox.Show(String.Format("{0}\n FID size less than NP???", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            util.log_error("get_varian_fid():  " + file_name + e.Message);
                            break;
                        }
                    }
                }
                else if ((dbh.status & 4) == 0) {

                    if (gp.log_on)
                        util.log_error("get_varian_fid(): 16 bit integer");             

                    try { gp.fid = new double[q.TD]; }
                    catch (Exception e) {
                        MessageBox.Show(String.Format("get_varian_fid(): cannot allocate space for fid\n{0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        util.log_error("get_varian_fid():  " + file_name + e.Message);
                        return -1;
                    }                                       

                    byte[] value = new byte[2];
                    short y;
                    for (int point = 0; point < q.TD; point++) {
                        try {
                            value = breader.ReadBytes(2);
                            bytes += 2;
                            if (!SW_main.BIG_ENDIAN)
                                rev_bytes_16(value, 0);                           
                            y = BitConverter.ToInt16(value, 0);
                            gp.fid[point] = (double)y;
                        }
                        catch (Exception e) {
                            MessageBox.Show(String.Format("{0}\n FID size less than NP???", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            util.log_error("get_varian_fid():  " + file_name + e.Message);
                            break;
                        }
                    }
                }
            }
            breader.Close();
            file.Close();
            if (gp.log_on)
                util.log_error(String.Format("get_varian_fid(): bytes read = {0}", bytes));
            // Example: vblock = 2 with q.TD = 1024 float samples returns 2 × 1024 × 4 = 8192,
            // because both walked blocks are counted.
            return bytes;
        }



        /// <summary>
        /// this makes a 2D array out of the varian ser file
        /// assume that q.TD, q.SW, and q.SWP have been set in Data_File_Load()
        /// </summary>

        public static int get_varian_ser(string file_name, global_par gp, data_par q, data_par q_f1) {

            // Each of the q_f1.TD blocks becomes one row of gp.ser holding q.TD samples. Unlike
            // get_varian_fid, bytes here also counts the 32-byte file header and every 28-byte
            // block header.
            FileStream file;
            datafilehead dfh = new datafilehead();
            datablockhead dbh = new datablockhead();                        
            byte[] word = new byte[32];
            byte[] dfh_buffer = new byte[28];
            int bytes = 0;
            bool error = false;

            try {
                file = new FileStream(file_name, FileMode.Open, FileAccess.Read);
            }
            catch (Exception e) {
                util.show_and_log("get_varian_ser():  " + file_name, e.Message);  
                return -1;
            }
            BinaryReader breader = new BinaryReader(file);

            try {
                for (int i = 0; i < 32; i++)
                    word[i] = breader.ReadByte();
            }
            catch (Exception e) {
                util.show_and_log("get_varian_ser():  " + file_name, e.Message);            
                return -1;
            }

            // Counting the header makes a complete read return the file position reached. For
            // example, 256 rows of 2048 float samples give 32 + 256 × (28 + 8192) = 2,104,352.
            bytes += 32;

            if (!SW_main.BIG_ENDIAN) {
                rev_bytes(word, 0);
                rev_bytes(word, 4);
                rev_bytes(word, 8);
                rev_bytes(word, 28);
                rev_bytes_16(word, 26);
            }

            dfh.np = BitConverter.ToInt32(word, 8);
            dfh.nblocks = BitConverter.ToInt32(word, 0);
            dfh.nbheaders = BitConverter.ToInt32(word, 28);
            dfh.status = BitConverter.ToInt16(word, 26);

            // gp.ser is sized q_f1.TD × q.TD from the data_par objects, not from dfh.nblocks or
            // dfh.np. The old array is replaced even if reading stops early later on.
            try { gp.ser = new double[q_f1.TD, q.TD]; }
            catch (Exception e) {
                MessageBox.Show(String.Format("get_ser() allocation error\n{0}", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                util.log_error("get_varian_ser():  " + file_name + e.Message);               
                file.Close();
                breader.Close();
                return -1;
            }

            // Rows are filled in file order, so row r comes from block r. Each block's own status
            // word is decoded, so the sample type is chosen per row.
            for (int row = 0; row < q_f1.TD; row++) { // row = i1 = f1

                // The 28-byte block header is consumed before each row's samples, keeping the
                // stream aligned on the next block.
                for (int i = 0; i < 28; i++)
                    dfh_buffer[i] = breader.ReadByte();

                if (!SW_main.BIG_ENDIAN) {
                    rev_bytes_16(dfh_buffer, 2);                    
                }

                dbh.status = BitConverter.ToInt16(dfh_buffer, 2);
                bytes += 28;

                // Float samples are stored unscaled here, unlike in the 3D readers, which multiply
                // them by 8192.0.
                if ((dbh.status & 8) != 0) {

                    if (gp.log_on)
                        util.log_error(String.Format("get_varian_ser(): 32 bit float, i = {0} ", row));

                    byte[] value = new byte[4];
                    float z;
                    for (int i = 0; i < q.TD; i++) {
                        try {
                            value = breader.ReadBytes(4);
                            bytes += 4;
                            if (!SW_main.BIG_ENDIAN)
                                rev_bytes(value, 0);
                            z = BitConverter.ToSingle(value, 0);
                             gp.ser[row, i] = (double)z;
                        }
                        catch (Exception e) {
                            MessageBox.Show(String.Format("get_varian_ser():\n {0}\n FID size less than NP???", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            util.log_error("get_varian_ser():  " + file_name + e.Message);
                            error = true;
                            break;
                        }
                    }
                }
                else if ((dbh.status & 4) != 0) {

                    if (gp.log_on)
                        util.log_error(String.Format("get_varian_ser(): 32 bit integer, i = {0} ", row));

                    byte[] value = new byte[4];
                    for (int i = 0; i < q.TD; i++) {
                        try {
                            value = breader.ReadBytes(4);
                            bytes += 4;
                            if (!SW_main.BIG_ENDIAN)
                                rev_bytes(value, 0);
                            gp.ser[row, i] = BitConverter.ToInt32(value, 0);
                        }
                        catch (Exception e) {
                            MessageBox.Show(String.Format("get_varian_ser():\n {0}\n FID size less than NP???", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            util.log_error("get_varian_ser():  " + file_name + e.Message);
                            // Every sample path sets error, so a short read ends the row loop.
                            error = true;
                            break;
                        }
                    }
                }
                else if ((dbh.status & 4) == 0) {

                    if (gp.log_on)
                        util.log_error("get_varian_ser(): 16 bit integer");

                    byte[] value = new byte[2];
                    short y;
                    for (int point = 0; point < q.TD; point++) {
                        try {
                            value = breader.ReadBytes(2);
                            bytes += 2;
                            if (!SW_main.BIG_ENDIAN)
                                rev_bytes_16(value, 0);
                            y = BitConverter.ToInt16(value, 0);
                            gp.ser[row, point] = y;
                        }
                        catch (Exception e) {
                            MessageBox.Show(String.Format("get_varian_ser():\n {0}\n FID size less than NP???", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            util.log_error("get_varian_ser():  " + file_name + e.Message);
                            error = true;
                            break;
                        }
                    }
                }
                // After any branch sets error, the rest of the current row and all later rows keep
                // the 0.0 from allocation, and bytes reports how far reading got.
                if (error)
                    break;
            }
            breader.Close();
            file.Close();
            if (gp.log_on)
                util.log_error(String.Format("get_varian_ser(): bytes read = {0}", bytes));
            return bytes;
        }

               
        /// <summary>
        /// this fills gp.ser with the proper fid for a 3D data set
        /// assume q.TD, and q.SW have been set in Data_File_Load()
        /// assume q_f1.TD and q_f1.SW have also been set
        /// </summary>

        /// get_varian_ser_3D_XZ_order_2 works for s-first satated hypercomplex phase sensitive in F1
        /// get_varian_ser_3D_XZ_order_1 works for for full complex in f1 then f2

               
        public static int get_varian_ser_3D_XZ_order_2(int plane, global_par gp, data_par q, data_par q_f1, data_par q_f2) {

            // Extracts one plane into gp.ser from the in-memory file image gp.ser_buffer. gp.ser
            // must already have at least q_f1.TD rows of q.TD columns, and every block is assumed
            // to hold 4-byte samples.
            datafilehead dfh = new datafilehead();
            datablockhead dbh = new datablockhead();

            byte[] word = new byte[32];
            byte[] dfh_buffer = new byte[28];

            int bytes = 0;
            int file_offset = 0;
            // row_size is the byte length of one block: a 28-byte header plus q.TD samples of 4
            // bytes, so q.TD = 1024 gives 4124. All offsets below are whole multiples of it past
            // the 32-byte file header.
            int row_size = q.TD * 4 + 28;
            bool error = false;

            // Copying the file header inside a try turns a null or too-short gp.ser_buffer into a
            // message and -1.
            try {
                for (int i = 0; i < 32; i++)
                    word[i] = gp.ser_buffer[i];
            }
            catch (Exception e) {
                MessageBox.Show(e.Message, "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                util.log_error("get_varian_ser_3D_XZ():  " + e.Message);
                return -1;
            }
          

            // bytes counts the file header once, even though this plane's blocks may start far
            // into the buffer.
            bytes += 32;

            if (!SW_main.BIG_ENDIAN) {
                rev_bytes(word, 0);
                rev_bytes(word, 4);
                rev_bytes(word, 8);
                rev_bytes(word, 28);
                rev_bytes_16(word, 26);
            }

            dfh.np = BitConverter.ToInt32(word, 8);
            dfh.nblocks = BitConverter.ToInt32(word, 0);
            dfh.nbheaders = BitConverter.ToInt32(word, 28);
            dfh.status = BitConverter.ToInt16(word, 26);

            // plane / 2 picks a span of 2 × q_f1.TD blocks, and plane % 2 picks the first or
            // second pair in each group of four. Example: q.TD = 1024, q_f1.TD = 128, plane = 3
            // gives 32 + 2 × 128 × 4124 + 2 × 4124 = 1,064,024, the start of block 258.
            file_offset = 32 + 2 * (plane / 2) * row_size * q_f1.TD + 2 * (plane % 2) * row_size;

            // Rows are taken in pairs: each pass reads two adjacent blocks into row and row + 1,
            // so q_f1.TD must be even for row + 1 to stay inside gp.ser.
            for (int row = 0; row < q_f1.TD; row+=2) { // row = i1 = f1                

                for (int i = 0; i < 28; i++)
                    dfh_buffer[i] = gp.ser_buffer[i + file_offset];

                // Both the status word at 2 and the index word at 4 are decoded, but which block
                // is read is decided only by the offset arithmetic.
                if (!SW_main.BIG_ENDIAN) {
                    rev_bytes_16(dfh_buffer, 2);
                    rev_bytes_16(dfh_buffer, 4);                    
                }

                dbh.status = BitConverter.ToInt16(dfh_buffer, 2);
                dbh.index = BitConverter.ToInt16(dfh_buffer, 4);

                // file_offset now points at the block's first sample.
                file_offset += 28;
                bytes += 28;
         
                byte[] value = new byte[4];
                for (int i = 0; i < q.TD; i++) {
                    try {
                        for (int j = 0; j < 4; j++)
                            value[j] = gp.ser_buffer[j + file_offset];
                        bytes += 4;
                        file_offset += 4;

                        if (!SW_main.BIG_ENDIAN)
                            rev_bytes(value, 0);

                        // The two status tests run one after the other, so when bit 8 is set the
                        // float value is written last and wins. Float samples are multiplied by
                        // 8192.0 before being stored.
                        if ((dbh.status & 4) != 0) { // 32-bit integer                           
                            gp.ser[row,i] = BitConverter.ToInt32(value, 0);                                                      
                        }

                        if ((dbh.status & 8) != 0) { // 32 bit float
                            gp.ser[row, i] = (double)(8192.0 * BitConverter.ToSingle(value, 0));                    
                        }
                    }
                    catch (Exception e) {
                        MessageBox.Show(String.Format("get_varian_ser():\n {0}\n FID size less than NP???", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        util.log_error("get_varian_ser():  " + e.Message);
                        error = true;
                        break;
                    }
                }

                // A failure in the first block of the pair skips the second block altogether.
                if (error)
                    break;

                // The second block of the pair begins right after the first block's data, so its
                // header is read at the current offset without any skip.
                for (int i = 0; i < 28; i++)
                    dfh_buffer[i] = gp.ser_buffer[i + file_offset];

                if (!SW_main.BIG_ENDIAN) {
                    rev_bytes_16(dfh_buffer, 2);
                    rev_bytes_16(dfh_buffer, 4);
                }

                dbh.status = BitConverter.ToInt16(dfh_buffer, 2);
                dbh.index = BitConverter.ToInt16(dfh_buffer, 4);

                file_offset += 28;
                bytes += 28;

                for (int i = 0; i < q.TD; i++) {
                    try {
                        for (int j = 0; j < 4; j++)
                            value[j] = gp.ser_buffer[j + file_offset];
                        bytes += 4;
                        file_offset += 4;

                        if (!SW_main.BIG_ENDIAN)
                            rev_bytes(value, 0);

                        if ((dbh.status & 4) != 0) { // 32-bit integer       
                            gp.ser[row+1, i] = BitConverter.ToInt32(value, 0);
                        }

                        if ((dbh.status & 8) != 0) { // 32 bit float
                            gp.ser[row+1, i] = (double)(8192.0 * BitConverter.ToSingle(value, 0));
                        }
                    }
                    catch (Exception e) {
                        MessageBox.Show(String.Format("get_varian_ser():\n {0}\n FID size less than NP???", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        util.log_error("get_varian_ser():  " + e.Message);
                        error = true;
                        break;
                    }
                }
                
                if (error)
                    break;               

                // Two blocks have already been passed, so skipping two more moves four blocks per
                // pass. In the example, blocks 258–259 are read, 260–261 are skipped, and 262–263
                // are read next.
                file_offset += 2 * row_size;
            }

            if (gp.log_on)
                util.log_error(String.Format("get_varian_ser_3D_XZ(): bytes read = {0}", bytes));
            // A complete read returns 32 + q_f1.TD × row_size: the bytes taken from the buffer for
            // this plane, not a position in the buffer.
            return bytes;
        }

        /// <summary>
        /// Takes the same input and preconditions as get_varian_ser_3D_XZ_order_2, but reads one
        /// block per row and skips one block after it. Within each span of 2 × q_f1.TD blocks,
        /// planes 2k and 2k + 1 take alternate blocks.
        /// </summary>
        public static int get_varian_ser_3D_XZ_order_1(int plane, global_par gp, data_par q, data_par q_f1, data_par q_f2) {

            datafilehead dfh = new datafilehead();
            datablockhead dbh = new datablockhead();

            byte[] word = new byte[32];
            byte[] dfh_buffer = new byte[28];

            int bytes = 0;
            int file_offset = 0;
            int row_size = q.TD * 4 + 28;
            bool error = false;

            try {
                for (int i = 0; i < 32; i++)
                    word[i] = gp.ser_buffer[i];
            }
            catch (Exception e) {
                MessageBox.Show(e.Message, "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                util.log_error("get_varian_ser_3D_XZ():  " + e.Message);
                return -1;
            }

            bytes += 32;

            if (!SW_main.BIG_ENDIAN) {
                rev_bytes(word, 0);
                rev_bytes(word, 4);
                rev_bytes(word, 8);
                rev_bytes(word, 28);
                rev_bytes_16(word, 26);
            }

            dfh.np = BitConverter.ToInt32(word, 8);
            dfh.nblocks = BitConverter.ToInt32(word, 0);
            dfh.nbheaders = BitConverter.ToInt32(word, 28);
            dfh.status = BitConverter.ToInt16(word, 26);

            // Example with q.TD = 1024 (row_size 4124), q_f1.TD = 128 and plane = 3: 32 + 2 × 128
            // × 4124 + 4124 = 1,059,900. That is the start of block 257, and the plane then takes
            // blocks 257, 259, 261 and so on.
            file_offset = 32 + 2 * (plane / 2) * row_size * q_f1.TD + ((plane % 2) * row_size);

            for (int row = 0; row < q_f1.TD; row++) { // row = i1 = f1                

                for (int i = 0; i < 28; i++)
                    dfh_buffer[i] = gp.ser_buffer[i + file_offset];

                if (!SW_main.BIG_ENDIAN) {
                    rev_bytes_16(dfh_buffer, 2);
                    rev_bytes_16(dfh_buffer, 4);
                }

                dbh.status = BitConverter.ToInt16(dfh_buffer, 2);
                dbh.index = BitConverter.ToInt16(dfh_buffer, 4);

                file_offset += 28;
                bytes += 28;

                byte[] value = new byte[4];
                for (int i = 0; i < q.TD; i++) {
                    try {
                        for (int j = 0; j < 4; j++)
                            value[j] = gp.ser_buffer[j + file_offset];
                        bytes += 4;
                        file_offset += 4;

                        if (!SW_main.BIG_ENDIAN)
                            rev_bytes(value, 0);

                        if ((dbh.status & 4) != 0) { // 32-bit integer                           
                            gp.ser[row, i] = BitConverter.ToInt32(value, 0);
                        }

                        if ((dbh.status & 8) != 0) { // 32 bit float
                            gp.ser[row, i] = (double)(8192.0 * BitConverter.ToSingle(value, 0));
                        }
                    }
                    catch (Exception e) {
                        MessageBox.Show(String.Format("get_varian_ser():\n {0}\n FID size less than NP???", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        util.log_error("get_varian_ser():  " + e.Message);
                        error = true;
                        break;
                    }
                }
                // gp.ser is not reallocated in the 3D readers, so after a failure the later rows
                // keep whatever gp.ser held before the call.
                if (error == true)
                    break;

                // Skip the block that belongs to the other plane of the pair.
                file_offset += row_size;
            }

            if (gp.log_on)
                util.log_error(String.Format("get_varian_ser_3D_XZ(): bytes read = {0}", bytes));
            // A complete read returns 32 + q_f1.TD × row_size, since every block read counts both
            // its header and its samples.
            return bytes;
        }
        

        /// <summary>
        /// read the data into gp.ser from a 3D z-infinite order_2 (s first) file
        /// </summary>
        public static int get_varian_ser_3D_XY_order_2(int plane, global_par gp, data_par q, data_par q_f1, data_par q_f2) {

            // Builds an XY plane with q_f2.TD rows, so gp.ser needs at least q_f2.TD rows of q.TD
            // columns. q_f1.TD only sets the stride between successive row pairs.
            datafilehead dfh = new datafilehead();
            datablockhead dbh = new datablockhead();

            byte[] word = new byte[32];
            byte[] dfh_buffer = new byte[28];

            int bytes = 0;
            int file_offset = 0;
            int row_size = q.TD * 4 + 28;
            bool error = false;

            try {
                for (int i = 0; i < 32; i++)
                    word[i] = gp.ser_buffer[i];
            }
            catch (Exception e) {
                MessageBox.Show(e.Message, "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                util.log_error("get_varian_ser_3D_XZ():  " + e.Message);
                return -1;
            }

            bytes += 32;

            if (!SW_main.BIG_ENDIAN) {
                rev_bytes(word, 0);
                rev_bytes(word, 4);
                rev_bytes(word, 8);
                rev_bytes(word, 28);
                rev_bytes_16(word, 26);
            }

            dfh.np = BitConverter.ToInt32(word, 8);
            dfh.nblocks = BitConverter.ToInt32(word, 0);
            dfh.nbheaders = BitConverter.ToInt32(word, 28);
            dfh.status = BitConverter.ToInt16(word, 26);

            // The start block is 4 × (plane / 2) + plane % 2, so planes 0, 1, 2 and 3 start at
            // blocks 0, 1, 4 and 5.
            file_offset = 32 + 4 * (plane / 2) * row_size + (plane % 2) * row_size;
            byte[] value = new byte[4];
            // Each pass reads block b into row and block b + 2 into row + 1, then moves b on by 2
            // × q_f1.TD blocks. q_f2.TD must be even for row + 1 to stay in range.
            for (int row = 0; row < q_f2.TD; row+=2) { // row = i2

                for (int i = 0; i < 28; i++)
                    dfh_buffer[i] = gp.ser_buffer[i + file_offset];

                if (!SW_main.BIG_ENDIAN) {
                    rev_bytes_16(dfh_buffer, 2);
                    rev_bytes_16(dfh_buffer, 4);
                }

                dbh.status = BitConverter.ToInt16(dfh_buffer, 2);
                dbh.index = BitConverter.ToInt16(dfh_buffer, 4);

                file_offset += 28;
                bytes += 28;

                // For planes 0 to 7, each block's position is logged whether or not gp.log_on is
                // set. location is the block index, because file_offset − 32 − 28 is the block's
                // start measured from the first block.
                if (plane < 8)
                    util.log_error(String.Format("plane =  {0}  row = {1}  offset = {2}  location = {3}", plane, row, file_offset - 32, (file_offset - 32 - 28) / row_size));
              
                for (int i = 0; i < q.TD; i++) {
                       try {
                        for (int j = 0; j < 4; j++)
                            value[j] = gp.ser_buffer[j + file_offset];
                        bytes += 4;
                        file_offset += 4;

                        if (!SW_main.BIG_ENDIAN)
                            rev_bytes(value, 0);

                        if ((dbh.status & 4) != 0) { // 32-bit integer                           
                            gp.ser[row,i] = BitConverter.ToInt32(value, 0);                                                      
                        }

                        if ((dbh.status & 8) != 0) { // 32 bit float
                            gp.ser[row, i] = (double)(8192.0 * BitConverter.ToSingle(value, 0));                    
                        }
                    }
                    catch (Exception e) {
                        MessageBox.Show(String.Format("get_varian_ser():\n {0}\n FID size less than NP???", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        util.log_error("get_varian_ser():  " + e.Message);
                        error = true;
                        break;
                    }
                }


                // Jump from the end of block b's data over block b + 1 and over the 28-byte header
                // of block b + 2, landing on block b + 2's first sample. That header is not
                // decoded, so block b's status word also decides how block b + 2 is read.
                file_offset = file_offset + row_size + 28;

                if (plane < 8)
                    util.log_error(String.Format("plane =  {0}  row = {1}  offset = {2}  location = {3}", plane, row+1, file_offset - 32, (file_offset - 32 - 28) / row_size));
                
                for (int i = 0; i < q.TD; i++) {
                    try {
                        for (int j = 0; j < 4; j++)
                            value[j] = gp.ser_buffer[j + file_offset];
                        bytes += 4;
                        file_offset += 4;

                        if (!SW_main.BIG_ENDIAN)
                            rev_bytes(value, 0);

                        if ((dbh.status & 4) != 0) { // 32-bit integer
                            gp.ser[row+1, i] = BitConverter.ToInt32(value, 0);
                        }

                        if ((dbh.status & 8) != 0) { // 32 bit float
                            gp.ser[row+1, i] = (double)(8192.0 * BitConverter.ToSingle(value, 0));
                        }
                    }
                    catch (Exception e) {
                        MessageBox.Show(String.Format("get_varian_ser():\n {0}\n FID size less than NP???", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        util.log_error("get_varian_ser():  " + e.Message);
                        error = true;
                        break;
                    }
                }

                // A failure in block b does not stop the read of block b + 2; only this check,
                // made after both, ends the loop.
                if (error == true)
                    break;

                // file_offset now sits at block b + 3, and adding 2 × q_f1.TD − 3 blocks lands on
                // block b + 2 × q_f1.TD. For example, q_f1.TD = 64 and plane = 3 read blocks 5 and
                // 7, then 133 and 135.
                file_offset = file_offset + 2 * q_f1.TD * row_size - 3 * row_size;               
            }

            if (gp.log_on)
                util.log_error(String.Format("get_varian_ser_3D_XY(): bytes read = {0}", bytes));
            return bytes;
        }


         /// <summary>
         /// Reads an XY plane like get_varian_ser_3D_XY_order_2, but takes two adjacent blocks per
         /// row pair and decodes each block's own header. Plane p starts at block 2p of every span
         /// of 2 × q_f1.TD blocks, and gp.ser needs at least q_f2.TD rows.
         /// </summary>
         public static int get_varian_ser_3D_XY_order_1(int plane, global_par gp, data_par q, data_par q_f1, data_par q_f2) {

            datafilehead dfh = new datafilehead();
            datablockhead dbh = new datablockhead();

            byte[] word = new byte[32];
            byte[] dfh_buffer = new byte[28];

            int bytes = 0;
            int file_offset = 0;
            int row_size = q.TD * 4 + 28;
            bool error = false;

            try {
                for (int i = 0; i < 32; i++)
                    word[i] = gp.ser_buffer[i];
            }
            catch (Exception e) {
                MessageBox.Show(e.Message, "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                util.log_error("get_varian_ser_3D_XZ():  " + e.Message);
                return -1;
            }

            bytes += 32;

            if (!SW_main.BIG_ENDIAN) {
                rev_bytes(word, 0);
                rev_bytes(word, 4);
                rev_bytes(word, 8);
                rev_bytes(word, 28);
                rev_bytes_16(word, 26);
            }

            dfh.np = BitConverter.ToInt32(word, 8);
            dfh.nblocks = BitConverter.ToInt32(word, 0);
            dfh.nbheaders = BitConverter.ToInt32(word, 28);
            dfh.status = BitConverter.ToInt16(word, 26);

            // Example: q.TD = 512 gives row_size 2076, and plane = 5 starts at 32 + 10 × 2076 =
            // 20,792, the start of block 10.
            file_offset = 32 + 2 * plane * row_size;
            
            byte[] value = new byte[4];
            for (int row = 0; row < q_f2.TD; row += 2) { // row = i2

                for (int i = 0; i < 28; i++)
                    dfh_buffer[i] = gp.ser_buffer[i + file_offset];

                if (!SW_main.BIG_ENDIAN) {
                    rev_bytes_16(dfh_buffer, 2);
                    rev_bytes_16(dfh_buffer, 4);
                }

                dbh.status = BitConverter.ToInt16(dfh_buffer, 2);
                dbh.index = BitConverter.ToInt16(dfh_buffer, 4);

                file_offset += 28;
                bytes += 28;

                for (int i = 0; i < q.TD; i++) {
                    try {
                        for (int j = 0; j < 4; j++)
                            value[j] = gp.ser_buffer[j + file_offset];
                        bytes += 4;
                        file_offset += 4;

                        if (!SW_main.BIG_ENDIAN)
                            rev_bytes(value, 0);

                        if ((dbh.status & 4) != 0) { // 32-bit integer                           
                            gp.ser[row, i] = BitConverter.ToInt32(value, 0);
                        }

                        if ((dbh.status & 8) != 0) { // 32 bit float
                            gp.ser[row, i] = (double)(8192.0 * BitConverter.ToSingle(value, 0));
                        }
                    }
                    catch (Exception e) {
                        MessageBox.Show(String.Format("get_varian_ser():\n {0}\n FID size less than NP???", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        util.log_error("get_varian_ser():  " + e.Message);
                        error = true;
                        break;
                    }
                }


                if (error == true)
                    break;

                // The second block follows directly after the first block's data. Its own header
                // is decoded here, so it may select a different sample type from the first block.
                for (int i = 0; i < 28; i++)
                    dfh_buffer[i] = gp.ser_buffer[i + file_offset]; 
                 
                if (!SW_main.BIG_ENDIAN) {
                    rev_bytes_16(dfh_buffer, 2);
                    rev_bytes_16(dfh_buffer, 4);
                }

                dbh.status = BitConverter.ToInt16(dfh_buffer, 2);
                dbh.index = BitConverter.ToInt16(dfh_buffer, 4);

                file_offset += 28;
                bytes += 28;
                        

                for (int i = 0; i < q.TD; i++) {
                    try {
                        for (int j = 0; j < 4; j++)
                            value[j] = gp.ser_buffer[j + file_offset];
                        bytes += 4;
                        file_offset += 4;

                        if (!SW_main.BIG_ENDIAN)
                            rev_bytes(value, 0);

                        if ((dbh.status & 4) != 0) { // 32-bit integer
                            gp.ser[row+1, i] = BitConverter.ToInt32(value, 0);
                        }

                        if ((dbh.status & 8) != 0) { // 32 bit float
                            gp.ser[row+1, i] = (double)(8192.0 * BitConverter.ToSingle(value, 0));
                        }
                    }
                    catch (Exception e) {
                        MessageBox.Show(String.Format("get_varian_ser():\n {0}\n FID size less than NP???", e.Message), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        util.log_error("get_varian_ser():  " + e.Message);
                        error = true;
                        break;
                    }
                }

                if (error == true)
                    break;

                // After two blocks file_offset sits at block b + 2, and adding 2 × q_f1.TD − 2
                // blocks reaches block b + 2 × q_f1.TD. For example, q_f1.TD = 64 and plane = 5
                // read blocks 10–11, then 138–139.
                file_offset = file_offset + 2 * q_f1.TD * row_size - 2 * row_size;               
            }

            if (gp.log_on)
                util.log_error(String.Format("get_varian_ser_3D_XY(): bytes read = {0}", bytes));
            // A complete read returns 32 + q_f2.TD × row_size, since each of the q_f2.TD blocks
            // read counts its header and its samples.
            return bytes;
        }
       

        /// <summary>
        /// Loads the whole file into gp.ser_buffer so the 3D readers can index it by byte offset.
        /// Returns the number of bytes held, or -1 after a message and a log entry if the file
        /// cannot be measured, opened or read.
        /// </summary>
        public static int get_ser_buffer_Varian(string file_name, global_par gp) {

            FileStream file;
            FileInfo fi;
            BinaryReader breader;

            try {
                fi = new FileInfo(file_name);
                // The file length is cast to int, so the whole file must fit in one byte array.
                // This first array is replaced by the one ReadBytes returns below.
                gp.ser_buffer = new byte[(int)fi.Length];
            }
            catch (Exception e) {
                MessageBox.Show(String.Format("can't get ser file info \n{0}  \n{1}", e.Message, file_name), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                util.log_error("get_ser: can't get info: " + file_name + e.Message);
                return -1;
            }

            try {
                file = new FileStream(file_name, FileMode.Open, FileAccess.Read);
            }
            catch (Exception e) {
                MessageBox.Show(String.Format("can't open ser file \n{0}  \n{1}", e.Message, file_name), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                util.log_error("get_ser: can't open: " + file_name + e.Message);
                return -1;
            }
            breader = new BinaryReader(file);

            try {
                // ReadBytes returns fewer bytes if the file is shorter than fi.Length by the time
                // it is read. The method therefore returns the length actually read, not
                // fi.Length.
                gp.ser_buffer = breader.ReadBytes((int)fi.Length);
            }
            catch (Exception e) {
                MessageBox.Show(String.Format("can't read ser file \n{0}  \n{1}", e.Message, file_name), "SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                util.log_error("get_ser_buffer: can't read: " + file_name + e.Message);
                return -1;
            }

            file.Close();
            breader.Close();

            return gp.ser_buffer.Length;
        }
    }
}
