using System;

namespace SpinWorks
{
    /// <summary>
    /// Acquisition and processing parameters of one dimension of a data set. The program keeps
    /// them in pairs: p holds the processing values asked for, q the values the data has (as read
    /// from the files, or as last applied).
    /// </summary>
    public class data_par : ICloneable
    {
        // frequencies (MHz) and widths
        public double SF;               // spectrometer reference frequency
        public double SFO1;             // transmitter frequency of the observed channel
        public double SFO2;
        public double SFO3;
        public double SW;               // spectral width in ppm
        public double SW_Hz;            // spectral width in Hz
        public float OFFSET;            // left edge of the spectrum in ppm
        public double offset;           // frequency of the left edge of the spectrum in Hz
        public double hzperpt;          // Hz per data point
        public double dwell;            // 1 / (SW * SFO1), in seconds

        // sizes
        public int TD;                  // number of time domain points
        public int SI;                  // number of spectrum points
        public int NS;                  // number of scans
        public int nblocks;             // number of data blocks in the file

        // acquisition
        public int AQ_mod;
        public int AQORDER;
        public int BYTORDA;             // byte order of the fid
        public int BYTORDP;
        public int DECIM;
        public int DIGMOD;
        public int DSPFVS;
        public int DTYPA;               // 2 = data stored as doubles
        public int FnMODE;
        public double GRPDLY;           // digital filter group delay in points
        public string INSTRUM;
        public string NUC1;
        public string pulse_sequence;
        public int aq_mode;             // 0 complex, 1 sequential, 2 digital (DQD), 3 digital filter (JEOL)
        public int varian_array;

        // data description
        public int data_type;           // file format of the data
        public int data_mode;           // 0 = 1D, 1 = 2D, 2 = 3D
        public int domain_type;         // 0 = time domain, 1 = frequency domain
        public bool field_converted;
        public bool simpson_referenced;

        // paths
        public string data_folder;      // folder of the data, ending with the separator
        public string data_path;
        public string par_path;
        public string titlepath;

        // window function
        public int WDW;
        public double LB;
        public double GB;
        public int SSB;                 // sine bell shift as read from the files
        public double ssb;              // sine bell shift in degrees

        // phasing and transform
        public double PHC0;
        public double PHC1;
        public int PH_mod;
        public int MC2;
        public bool REVERSE;
        public double fcor = 0.5;       // scale of the first fid point
        public bool fid_bias;
        public int left_shift;
        public int cls;                 // circular left shift
        public double mq_shear_angle;

        // filtering and baseline
        public int filter_type;         // 0 = none, 1 = moving average, 2 = FF, 3 = diff baseline
        public int filter_points;
        public int baseline_filter;
        public double baseline_thresh;
        public double baseline_lambda;

        // linear prediction
        public int lp;
        public int lp_coef;
        public int lp_input;
        public int lp_pred;
        public double lp_cutoff;

        /// <summary>
        /// A copy of all the parameters. data_par holds no arrays or mutable objects, so a
        /// member-wise copy is a full copy.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
