using System;
using System.Collections.Generic;

namespace SpinWorks
{
    /// <summary>
    /// Contour segments of the 2D display and the interpolated grid of the 2D image. A segment's
    /// x counts F2 points and its y F1 rows, both from point 0 of the spectrum; the drawing code
    /// (graph_util_2D, print_util_2D) turns them into pixels.
    /// </summary>
    static class contour
    {
        /// <summary>
        /// Contours of the spectrum on display over the points in view (gp.freq1 .. freq2 and
        /// freq1_indirect .. freq2_indirect): gp.seg_pos for the positive levels and, unless
        /// positive levels only are shown, gp.seg_neg for the negative ones.
        /// </summary>
        public static void do_contours(global_par gp, data_par q, data_par q_ind)
        {
            List<global_par.contour_segment> pos = new List<global_par.contour_segment>();
            List<global_par.contour_segment> neg = new List<global_par.contour_segment>();
            if (gp.rows_real != null)
            {
                int a_min, a_max, d_min, d_max;
                view(gp.freq1, gp.freq2, q.offset, q.hzperpt, Math.Min(q.SI, gp.rows_real.GetLength(1)), out a_min, out a_max);
                view(gp.freq1_indirect, gp.freq2_indirect, q_ind.offset, q_ind.hzperpt,
                    Math.Min(q_ind.SI, gp.rows_real.GetLength(0)), out d_min, out d_max);
                trace(gp.rows_real, a_min, a_max, d_min, d_max, gp.pos_level, gp.n_levels, 1, pos);
                if (!gp.pos_only)
                    trace(gp.rows_real, a_min, a_max, d_min, d_max, gp.neg_level, gp.n_levels, -1, neg);
            }
            gp.seg_pos = pos.ToArray();
            gp.n_segments = gp.seg_pos.Length;
            gp.seg_neg = neg.ToArray();
            gp.n_segments_neg = gp.seg_neg.Length;
        }

        /// <summary>
        /// The same for the second spectrum of the dual display, over the same frequencies in
        /// view, with its own axes and levels.
        /// </summary>
        public static void do_contours(ovl_2D ovl, global_par gp)
        {
            List<global_par.contour_segment> pos = new List<global_par.contour_segment>();
            List<global_par.contour_segment> neg = new List<global_par.contour_segment>();
            if (ovl.rows_real != null)
            {
                int a_min, a_max, d_min, d_max;
                view(gp.freq1, gp.freq2, ovl.offset, ovl.hzperpt, Math.Min(ovl.size, ovl.rows_real.GetLength(1)), out a_min, out a_max);
                view(gp.freq1_indirect, gp.freq2_indirect, ovl.offset_f1, ovl.hzperpt_f1,
                    Math.Min(ovl.size_f1, ovl.rows_real.GetLength(0)), out d_min, out d_max);
                trace(ovl.rows_real, a_min, a_max, d_min, d_max, ovl.pos_level, gp.n_levels, 1, pos);
                if (!ovl.pos_only)
                    trace(ovl.rows_real, a_min, a_max, d_min, d_max, ovl.neg_level, gp.n_levels, -1, neg);
            }
            ovl.seg_pos = pos.ToArray();
            ovl.n_segments = ovl.seg_pos.Length;
            ovl.seg_neg = neg.ToArray();
            ovl.n_segments_neg = ovl.seg_neg.Length;
        }

        /// <summary>
        /// The points a_min .. a_max (F2) and rows d_min .. d_max (F1) of rows on a grid of half
        /// points: db_array[2 * (i - d_min), 2 * (j - a_min)] is rows[i, j], and the cells between
        /// are cubic interpolations through the two points on each side (the two beside them at
        /// the ends of the data). db_array holds 2 * (d_max - d_min + 1) by 2 * (a_max - a_min + 1).
        /// </summary>
        public static void interpolate_2D(float[,] rows, float[,] db_array, int a_min, int a_max, int d_min, int d_max)
        {
            int n_rows = rows.GetLength(0);
            int n_points = rows.GetLength(1);
            int n_i = db_array.GetLength(0);
            int n_j = db_array.GetLength(1);

            // along F2 on each data row needed, then along F1 between those rows
            int r_first = d_min - 1;
            float[][] h = new float[n_i / 2 + 3][];
            for (int r = 0; r < h.Length; r++)
            {
                int row = clamp(r_first + r, n_rows);
                h[r] = new float[n_j];
                for (int j2 = 0; j2 < n_j; j2++)
                {
                    int j = a_min + j2 / 2;
                    if (j2 % 2 == 0)
                        h[r][j2] = rows[row, clamp(j, n_points)];
                    else
                        h[r][j2] = half(rows[row, clamp(j - 1, n_points)], rows[row, clamp(j, n_points)],
                            rows[row, clamp(j + 1, n_points)], rows[row, clamp(j + 2, n_points)]);
                }
            }
            for (int i2 = 0; i2 < n_i; i2++)
            {
                int r = i2 / 2 + 1;     // h[r] is row d_min + i2 / 2
                for (int j2 = 0; j2 < n_j; j2++)
                {
                    if (i2 % 2 == 0)
                        db_array[i2, j2] = h[r][j2];
                    else
                        db_array[i2, j2] = half(h[r - 1][j2], h[r][j2], h[r + 1][j2], h[r + 2][j2]);
                }
            }
        }

        // the cubic through four evenly spaced values, halfway between the middle two
        static float half(float v0, float v1, float v2, float v3)
        {
            return (-v0 + 9.0f * v1 + 9.0f * v2 - v3) / 16.0f;
        }

        static int clamp(int k, int n)
        {
            return k < 0 ? 0 : (k >= n ? n - 1 : k);
        }

        // the points from f1 to f2 (Hz) on an axis whose point 0 is at offset, inside 0 .. n - 1
        static void view(double f1, double f2, double offset, double hzperpt, int n, out int k1, out int k2)
        {
            k1 = point((offset - Math.Max(f1, f2)) / hzperpt, n);
            k2 = point((offset - Math.Min(f1, f2)) / hzperpt, n);
        }

        static int point(double x, int n)
        {
            if (double.IsNaN(x) || x < 0) return 0;
            if (x > n - 1) return n - 1;
            return (int)Math.Round(x);
        }

        /// <summary>
        /// Contour lines through the cells of rows between points a_min .. a_max and rows
        /// d_min .. d_max, one set per level (marching squares). sign -1 traces the negative
        /// levels: the values and levels are taken with their sign turned.
        /// </summary>
        static void trace(float[,] rows, int a_min, int a_max, int d_min, int d_max,
            global_par.contour_level[] levels, int n_levels, int sign, List<global_par.contour_segment> segs)
        {
            if (n_levels > levels.Length) n_levels = levels.Length;
            double[] lv = new double[n_levels];
            for (int k = 0; k < n_levels; k++) lv[k] = Math.Abs(levels[k].value);

            for (int i = d_min; i < d_max; i++)
            {
                for (int j = a_min; j < a_max; j++)
                {
                    // corners counter-clockwise from (j, i)
                    double v0 = sign * rows[i, j];
                    double v1 = sign * rows[i, j + 1];
                    double v2 = sign * rows[i + 1, j + 1];
                    double v3 = sign * rows[i + 1, j];
                    double lo = Math.Min(Math.Min(v0, v1), Math.Min(v2, v3));
                    double hi = Math.Max(Math.Max(v0, v1), Math.Max(v2, v3));
                    for (int k = 0; k < n_levels; k++)
                    {
                        double l = lv[k];
                        if (l <= 0 || l < lo || l >= hi) continue;
                        cell(i, j, v0, v1, v2, v3, l, k, segs);
                    }
                }
            }
        }

        // the segments of one level in the cell whose lower left corner is point j of row i; a
        // corner is inside the contour when it lies above the level
        static void cell(int i, int j, double v0, double v1, double v2, double v3, double l, int level,
            List<global_par.contour_segment> segs)
        {
            int c = (v0 > l ? 1 : 0) | (v1 > l ? 2 : 0) | (v2 > l ? 4 : 0) | (v3 > l ? 8 : 0);
            switch (c)
            {
                case 1: case 14: add(i, j, v0, v1, v2, v3, l, level, 3, 0, segs); break;
                case 2: case 13: add(i, j, v0, v1, v2, v3, l, level, 0, 1, segs); break;
                case 3: case 12: add(i, j, v0, v1, v2, v3, l, level, 3, 1, segs); break;
                case 4: case 11: add(i, j, v0, v1, v2, v3, l, level, 1, 2, segs); break;
                case 6: case 9: add(i, j, v0, v1, v2, v3, l, level, 0, 2, segs); break;
                case 7: case 8: add(i, j, v0, v1, v2, v3, l, level, 3, 2, segs); break;
                case 5: case 10:
                    // a saddle: the middle of the cell decides which corners the region joins
                    bool mid = (v0 + v1 + v2 + v3) / 4.0 > l;
                    if (mid == (c == 5))
                    {
                        // the lines go round the corners below the level
                        add(i, j, v0, v1, v2, v3, l, level, 0, 1, segs);
                        add(i, j, v0, v1, v2, v3, l, level, 2, 3, segs);
                    }
                    else
                    {
                        add(i, j, v0, v1, v2, v3, l, level, 3, 0, segs);
                        add(i, j, v0, v1, v2, v3, l, level, 1, 2, segs);
                    }
                    break;
            }
        }

        static void add(int i, int j, double v0, double v1, double v2, double v3, double l, int level,
            int e1, int e2, List<global_par.contour_segment> segs)
        {
            global_par.contour_segment s = new global_par.contour_segment();
            s.level = level;
            crossing(i, j, v0, v1, v2, v3, l, e1, out s.x1, out s.y1);
            crossing(i, j, v0, v1, v2, v3, l, e2, out s.x2, out s.y2);
            segs.Add(s);
        }

        /// <summary>
        /// Where the level crosses an edge of the cell, by linear interpolation between the edge's
        /// two corners: edge 0 runs from (j, i) to (j + 1, i), 1 from (j + 1, i) to (j + 1, i + 1),
        /// 2 from (j, i + 1) to (j + 1, i + 1) and 3 from (j, i) to (j, i + 1).
        /// </summary>
        static void crossing(int i, int j, double v0, double v1, double v2, double v3, double l, int edge,
            out double x, out double y)
        {
            switch (edge)
            {
                case 0: x = j + (l - v0) / (v1 - v0); y = i; break;
                case 1: x = j + 1; y = i + (l - v1) / (v2 - v1); break;
                case 2: x = j + (l - v3) / (v2 - v3); y = i + 1; break;
                default: x = j; y = i + (l - v0) / (v3 - v0); break;
            }
        }
    }
}
