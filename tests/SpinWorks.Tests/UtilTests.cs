/*
 * Checks util's numeric helpers on small hand-built data_par and global_par values, without the
 * main window: frequency to point and pixel conversion, rms deviation and chi squared over a
 * region, the nearest peak within a tolerance, the order of the view limits, and the largest
 * magnitude in a span. Each test builds its own parameters; only the rms test touches shared
 * state, by putting a fresh sim_par in the static SW_main.sp.
 */
using Xunit;

namespace SpinWorks.Tests
{
    /// <summary>
    /// The rules of util that the jobs rest on.
    /// </summary>
    public class UtilTests
    {
        /// <summary>
        /// With offset as the frequency of index 0 and hzperpt as the step downward, index i sits
        /// at 3 - i Hz.
        /// </summary>
        static data_par Axis()
        {
            // 4 points from 3 Hz (index 0) down to 0 Hz (index 3)
            return new data_par { SI = 4, offset = 3.0, hzperpt = 1.0 };
        }

        [Fact]
        public void Frequencies_convert_to_points_and_pixels_and_back()
        {
            // At 1000 Hz for index 0 and 2 Hz per point, 900 Hz is (1000 - 900) / 2 = 50 points
            // in. 900.6 Hz is 49.7 points in and also gives 50, so freq_to_index rounds to the
            // nearest point rather than cutting the fraction off.
            data_par q = new data_par { SI = 1024, offset = 1000.0, hzperpt = 2.0 };
            Assert.Equal(0, util.freq_to_index(1000.0, q));
            Assert.Equal(50, util.freq_to_index(900.0, q));
            Assert.Equal(50, util.freq_to_index(900.6, q));
            Assert.Equal(900.0, q.offset - util.freq_to_index(900.0, q) * q.hzperpt);

            // hscale sets hzperpix from the limits and the panel width: 600 Hz across 601 pixels
            // is 1 Hz per pixel, so pixel 0 is 500 Hz and pixel 600 is 500 - 600 * 1 = -100 Hz.
            global_par gp = new global_par { freq1 = 500.0, freq2 = -100.0, dxsize = 601 };
            util.hscale(gp);
            Assert.Equal(1.0, gp.hzperpix, 9);
            Assert.Equal(500.0, util.pt_to_freq(0, gp), 9);
            Assert.Equal(-100.0, util.pt_to_freq(600, gp), 9);
        }

        [Fact]
        public void Rms_deviation_and_chi_squared_compare_experiment_and_calculation_over_the_region()
        {
            // The comparisons run with a fresh static sim_par.
            SW_main.sp = new sim_par();
            global_par gp = new global_par
            {
                data_array = new double[] { 1, 2, 3, 4 },
                calc_array = new double[] { 1, 2, 3, 4 },
                calc_scale = 1.0,
                expt_scale = 1.0
            };
            data_par q = Axis();
            Assert.Equal(0.0, util.rms_dev(3.0, 0.0, gp, q, false));
            Assert.Equal(0.0, util.chi_squared(3.0, 0.0, gp, q));

            // Every calculated point now lies 1 below the experiment, so the rms deviation is 1.
            // The expected 4/30 matches the four unit squared differences over the squared data, 1
            // + 4 + 9 + 16 = 30. Here the region is given low to high.
            gp.calc_array = new double[] { 0, 1, 2, 3 };
            Assert.Equal(1.0, util.rms_dev(3.0, 0.0, gp, q, false), 9);
            Assert.Equal(4.0 / 30.0, util.chi_squared(0.0, 3.0, gp, q), 9);
            // only the points of the region count
            Assert.Equal(1.0, util.rms_dev(1.0, 0.0, gp, q, false), 9);

            // scaled: the calculation is compared at the height it is drawn at
            gp.calc_scale = 2.0;
            // At calc_scale 2, each half-height point is drawn at 1, 2, 3, 4 and meets the
            // experiment. The result is zero only when the last argument asks for the scaled
            // comparison.
            gp.calc_array = new double[] { 0.5, 1, 1.5, 2 };
            Assert.Equal(0.0, util.rms_dev(3.0, 0.0, gp, q, true), 9);
            Assert.NotEqual(0.0, util.rms_dev(3.0, 0.0, gp, q, false));
        }

        [Fact]
        public void Closest_peak_is_the_nearest_within_the_tolerance()
        {
            // One pixel per Hz in both dimensions and a tolerance of 5. At (109, 50), peak 0 is 9
            // away and peak 1 is 1 away, so peak 1 wins. At (104, 52), peak 2 matches in F2 and is
            // 1 off in F1. At 200 Hz no peak is near, which gives -1.
            global_par gp = new global_par { hzperpix = 1.0, hzperpix_f1 = 1.0, n_peaks = 3 };
            gp.peaks[0] = new peak_info { freq = 100.0, freq_f1 = 50.0 };
            gp.peaks[1] = new peak_info { freq = 110.0, freq_f1 = 50.0 };
            gp.peaks[2] = new peak_info { freq = 104.0, freq_f1 = 53.0 };
            Assert.Equal(1, util.closest_peak(gp, 109.0, 50.0, 5));
            Assert.Equal(2, util.closest_peak(gp, 104.0, 52.0, 5));
            Assert.Equal(-1, util.closest_peak(gp, 200.0, 50.0, 5));
        }

        [Fact]
        public void Check_order_puts_the_larger_frequency_first_in_both_dimensions()
        {
            // freq1 below freq2 is swapped, while the indirect pair, already larger first, is left
            // as it was.
            global_par gp = new global_par { freq1 = 10, freq2 = 20, freq1_indirect = 5, freq2_indirect = 1 };
            util.check_order(gp);
            Assert.Equal(20, gp.freq1);
            Assert.Equal(10, gp.freq2);
            Assert.Equal(5, gp.freq1_indirect);
            Assert.Equal(1, gp.freq2_indirect);
        }

        [Fact]
        public void Dscan_finds_the_largest_magnitude_between_start_and_end()
        {
            // The start is included and the end left out. Span 1 to 5 sees -3, 2, -7, 5 and gives
            // the magnitude 7, missing 100 and 50; span 0 to 6 reaches the 100.
            double[] a = { 100, -3, 2, -7, 5, 50 };
            Assert.Equal(7.0, util.dscan(a, 6, 1, 5));
            // With n at 5, the end 6 is held to 5, so 50 at index 5 is still not reached.
            Assert.Equal(100.0, util.dscan(a, 6, 0, 6));
            // never past n
            Assert.Equal(7.0, util.dscan(a, 5, 1, 6));
        }
    }
}
