using System;

namespace SpinWorks
{
    /// <summary>
    /// Parameters of the spin system and of its simulation (NUMMRIT, DNMR3/MEXICO, deconvolution).
    /// The spin system holds at most 12 shifts: the shift dialog has 12 slots and the J dialog
    /// 12 * 11 / 2 = 66 rows.
    /// </summary>
    public class sim_par
    {
        /// <summary>One chemical shift of the spin system.</summary>
        public class shift
        {
            public string type = string.Empty;      // number of nuclei: "1".."4", "2*1", "2*2", "2*3"
            public string label = string.Empty;     // name used by j(), d() and v() entries
            public string species = string.Empty;   // nucleus, e.g. "13C"
            public int spin = 1;                    // as given on the species line, from 1
            public double freq;                     // in the unit of shift_unit
            public bool iterate;                    // refined by the iteration
        }

        /// <summary>A matrix of couplings between the shifts, indexed [i, j] from 0.</summary>
        public class coupling
        {
            public double[,] value = new double[12, 12];
            public bool[,] iterate = new bool[12, 12];
            public int[,] index = new int[12, 12];  // row of the coupling dialog that shows [i, j]
        }

        public int calc_mode;           // sim_types: NUMMRIT, DNMR3 or DECON mode
        public int n_shifts;
        public shift[] shifts = new shift[12];
        public string[] temp_label = new string[12];    // labels saved before the shifts are edited
        public int shift_unit;          // 0 = Hz, 1 = ppm
        public coupling j_coupling = new coupling();
        public coupling d_coupling = new coupling();    // dipolar couplings, upper triangle
        public int n_trans;             // number of calculated transitions

        // line shape of the calculated spectrum
        public int lineshape;           // 0 = Lorentzian, 1 = Gaussian
        public double linewidth;        // in Hz
        public double group_linewidth;
        public double trans_thresh;

        // NUMMRIT iteration options
        public int optmiz;              // 1 = optimize
        public int autasn;              // 1 = autoassign
        public int autdel;              // 1 = autoignore
        public int itrlim;              // iteration limit
        public double rmslim;
        public double asnrms;
        public double asnlim;
        public double ignlim;
        public double rngfra;           // range fraction (0..1)
        public int asnmod;
        public int time_out;            // wait for the external programs, in steps of 0.1 s

        // DNMR3 / MEXICO exchange options, arrays used from index 1
        public double t2;
        public double[,] rc = new double[4, 4];     // rate constants between configurations 1..3
        public bool mu;                 // ##$MU 1 in the spin system file
        public int nconfig;             // number of configurations
        public int nmes;                // number of nuclei (groups) in the exchange
        public int[] nnmes = new int[13];           // nuclei in each group 1..nmes
        public int[,] ie = new int[4, 13];          // permutation vectors of configurations 2 and 3
        public double[] pop = new double[4];        // populations of configurations 1..3

        public sim_par()
        {
            for (int i = 0; i < shifts.Length; i++)
            {
                shifts[i] = new shift();
            }
            // the options start at their defaults
            ss_util.init_sim(shifts.Length, this);
        }
    }
}
