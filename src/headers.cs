/*
 * Declares two plain data holders with public fields and no logic beyond allocating arrays.
 * jdf_header holds file metadata: identifiers, versions, section start/length pairs, and per-axis
 * values in arrays sized to eight, matching its eight data_axis_title fields. File_Info holds
 * per-axis translate, offset and submatrix arrays plus submatrix edge and size values. Callers
 * fill and read the fields directly.
 */
namespace SpinWorks
{
    // A C# version of the JDF_Header. AKA 'jeol data file header'
    public class jdf_header
    {
        public string file_identifier;
        public byte endian;
        public byte major_version;
        public uint minor_version;
        public byte data_dimension_number;
        public byte data_dimension_exist;
        public byte data_type;
        public byte[] translate;
        public byte instrument;
        public byte[] data_axis_type;
        public ushort[] data_units;
        public string title;
        public byte[] data_axis_ranged;
        public uint[] data_points;
        public uint[] data_offset_start;
        public uint[] data_offset_stop;
        public double[] data_axis_start;
        public double[] data_axis_stop;
        public ushort creation_date;
        public ushort creation_time;
        public ushort revision_date;
        public ushort revision_time;
        public string node_name;
        public string site;
        public string author;
        public string comment;
        public string data_axis_title1;
        public string data_axis_title2;
        public string data_axis_title3;
        public string data_axis_title4;
        public string data_axis_title5;
        public string data_axis_title6;
        public string data_axis_title7;
        public string data_axis_title8;
        public double[] base_freq;
        public double[] zero_point;
        public bool[] reversed;
        public byte reserved;
        public bool annotation_ok;
        public uint history_used;
        public uint history_length;
        public uint param_start;
        public uint param_length;
        public uint[] list_start;
        public uint[] list_length;
        public uint data_start;
        public ulong data_length;
        public uint context_start;
        public uint context_length;
        public uint annote_start;
        public uint annote_length;
        public uint total_size;
        public byte[] unit_location;
        public byte[] extended_units1;
        public byte[] extended_units2;
        /// <summary>
        /// Not set by the constructor, so it starts at 0 until a caller assigns it.
        /// </summary>
        public int n_sections;

        /// <summary>
        /// Allocates eleven per-axis arrays of eight zeroed or false elements, so indices 0 to 7
        /// are always usable. data_axis_ranged, list_start, list_length, unit_location and both
        /// extended_units arrays are not allocated here and stay null until assigned, as do all
        /// string fields.
        /// </summary>
        public jdf_header()
        {
            data_points = new uint[8];
            data_axis_type = new byte[8];
            translate = new byte[8];
            data_units = new ushort[8];
            data_offset_start = new uint[8];
            data_offset_stop = new uint[8];
            data_axis_start = new double[8];
            data_axis_stop = new double[8];
            base_freq = new double[8];
            zero_point = new double[8];
            reversed = new bool[8];
        }



    }

    public class File_Info{
            public byte[] translate;
            public uint[] offset_start;
            public uint[] offset_stop;
            public uint[] submatrices;
            public uint submatrix_edge;
            public uint submatrix_size;

        /// <summary>
        /// Allocates the four per-axis arrays with eight zeroed slots each; submatrix_edge and
        /// submatrix_size keep their default 0 until set.
        /// </summary>
        public File_Info()
        {
            translate = new byte[8];
            offset_start  = new uint[8];
            offset_stop = new uint[8];
            submatrices = new uint[8];
        }

    }

}
