using System;

namespace SpinWorks
{
    /// <summary>
    /// A picked peak (1D, or 2D with freq_f1), also used for the deconvolution peaks (width,
    /// gauss and the iterate flags). A 2D peak can list up to 10 assigned frequencies for each
    /// of COSY, TOCSY, NOESY and HMBC.
    /// </summary>
    public class peak_info : IDisposable
    {
        public double freq;             // Hz; -2000000000 marks a deleted peak
        public double freq_f1;          // Hz, indirect dimension of a 2D peak
        public double intensity;
        public string label;

        // deconvolution
        public double width;            // line width in Hz
        public double gauss;            // Gaussian fraction in percent, 0 = Lorentzian
        public bool freq_iterate = true;        // the optimize loop refines the flagged values
        public bool intensity_iterate = true;
        public bool width_iterate = true;
        public bool gauss_iterate;

        // assignments
        public int n_cosy;
        public int n_tocsy;
        public int n_noesy;
        public int n_hmbc;
        public double[] cosy = new double[10];
        public double[] tocsy = new double[10];
        public double[] noesy = new double[10];
        public double[] hmbc = new double[10];

        public peak_info()
        {
        }

        /// <summary>A 2D peak at (freq, freq_f1).</summary>
        public peak_info(double freq, double freq_f1, double intensity, string label)
        {
            this.freq = freq;
            this.freq_f1 = freq_f1;
            this.intensity = intensity;
            this.label = label;
        }

        /// <summary>A deconvolution peak.</summary>
        public peak_info(double freq, double intensity, double width, double gauss, string label)
        {
            this.freq = freq;
            this.intensity = intensity;
            this.width = width;
            this.gauss = gauss;
            this.label = label;
        }

        /// <summary>A peak holds managed memory only, so there is nothing to release.</summary>
        public void Dispose()
        {
        }
    }
}
