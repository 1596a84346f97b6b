using System;

namespace SpinWorks
{
    /// <summary>
    /// One integral region. 1D regions use start, end, bias and slope; 2D regions also use the
    /// F1 limits, the point indices and a label.
    /// </summary>
    public class integ_info
    {
        public double start;            // Hz, the higher frequency
        public double end;              // Hz
        public double start_f1;         // Hz, indirect dimension
        public double end_f1;
        public double bias;             // added to every point
        public double slope;            // added per point across the region
        public double value;            // raw integral
        public double scaled;           // value divided by the calibration
        public int point1;              // point indices of the 2D region
        public int point2;
        public int point1_f1;
        public int point2_f1;
        public string label;
    }
}
