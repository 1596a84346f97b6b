using System;

namespace SpinWorks
{
    internal static class lp
    {
        /// <summary>
        /// Complex forward-backward LP on the interleaved buffer; dir 2 takes sizes from p and q,
        /// any other value from p_ind and q_ind. Returns false only when the prediction routine
        /// fails.
        /// </summary>
        public static bool do_ZhuBax_LP(int dir, global_par gp, data_par p, data_par q, data_par p_ind, data_par q_ind)
        {
            float cutoff;
            int tdSize, n_not_zero, n_predict, tdsi2, i;

            if (dir == 2) // Direct
            {
                // TD counts real values, so halving gives complex points; e.g. TD 1024 gives 512
                // points.
                tdSize = q.TD / 2;
                n_not_zero = p.lp_coef;
                // lp_pred is halved into complex points; a negative value keeps its sign here but
                // only its magnitude reaches the predictor.
                n_predict = p.lp_pred / 2;
                cutoff = (float)p.lp_cutoff;
                tdsi2 = q.SI;
            }
            else
            {
                // MC2 zero keeps the indirect TD as the complex count; otherwise it is halved like
                // the direct size.
                if (p_ind.MC2 == 0)
                    tdSize = q_ind.TD;
                else
                    tdSize = q_ind.TD / 2;

                n_not_zero = p_ind.lp_coef;
                n_predict = p_ind.lp_pred / 2;
                cutoff = (float)p_ind.lp_cutoff;
                tdsi2 = q_ind.SI;
            }

            // Room for the measured points plus the predicted tail, so the predictor can write
            // past tdSize.
            int n = tdSize + Math.Abs(n_predict);

            // the Complex class stores real and imaginary parts 
            Complex[] x = new Complex[n];
            for (i = 0; i < n; i++)
                x[i] = new Complex(0, 0);


            // Copy data into x
            int m = 0;
            // Stops at SI as well, so a buffer shorter than TD leaves the rest of x at zero.
            for (i = 0; i < tdSize && i < tdsi2; i++)
            {
                x[m].r = gp.proc_buffer[2 * i];
                x[m].i = gp.proc_buffer[2 * i + 1];
                m++;
            }

            // Do the prediction
            if (!lp_cs.Zhu_Bax_lp(x, tdSize, n_not_zero, Math.Abs(n_predict), cutoff))
            {
                util.log_error("Zhu-Bax  LP routine returns error");
                return false;
            }

            // copy the results back into the proc_buffer
            gp.td_eff = 2 * tdSize + 2 * n_predict;
            if (gp.td_eff > 2 * tdsi2)
                gp.td_eff = 2 * tdsi2;

            for (i = 0; i < gp.td_eff / 2; i++)
            {
                gp.proc_buffer[2 * i] = x[i].r;
                gp.proc_buffer[2 * i + 1] = x[i].i;
            }



            return true;
        }
        /// <summary>
        /// Same as the six-argument overload but every size and LP setting comes from p and q
        /// whatever the direction.
        /// </summary>
        public static bool do_ZhuBax_LP(int dir, global_par gp, data_par p, data_par q)
        {
            float cutoff;
            int tdSize, n_not_zero, n_predict, tdsi2, i;

            if (dir == 2) // Direct
                tdSize = q.TD / 2;
            else
            {
                if (p.MC2 == 0)
                    tdSize = q.TD;
                else
                    tdSize = q.TD / 2;
            }
            n_not_zero = p.lp_coef;
            n_predict = p.lp_pred / 2;
            cutoff = (float)p.lp_cutoff;
            tdsi2 = q.SI;



            int n = tdSize + Math.Abs(n_predict);

            // the Complex class stores real and imaginary parts 
            Complex[] x = new Complex[n];
            for (i = 0; i < n; i++)
                x[i] = new Complex(0, 0);


            // Copy data into x
            int m = 0;
            for (i = 0; i < tdSize && i < tdsi2; i++)
            {
                x[m].r = gp.proc_buffer[2 * i];
                x[m].i = gp.proc_buffer[2 * i + 1];
                m++;
            }

            // Do the prediction
            if (!lp_cs.Zhu_Bax_lp(x, tdSize, n_not_zero, Math.Abs(n_predict), cutoff))
            {
                util.log_error("Zhu-Bax LP routine returns error");
                return false;
            }

            // copy the results back into the proc_buffer
            gp.td_eff = 2 * tdSize + 2 * n_predict;
            if (gp.td_eff > 2 * tdsi2)
                gp.td_eff = 2 * tdsi2;

            for (i = 0; i < gp.td_eff / 2; i++)
            {
                gp.proc_buffer[2 * i] = x[i].r;
                gp.proc_buffer[2 * i + 1] = x[i].i;
            }



            return true;
        }
        // Calculate backwards LP only along F2 rows
        public static void do_back_lp_f2(global_par gp, data_par p, data_par q)
        {
            // Refuses when more input points are asked for than complex points exist, leaving the
            // buffer untouched.
            if (p.lp_input > q.TD / 2)
            {
                util.show_and_log("LP Backwards: too many input points");
                return;
            }

            // copy the points on the first row into the buffer
            // that passed to the LP routine
            // may not copy all the data, if sizes do not match
            int m, tomove;
            // Copies at most SI values in and out, so data beyond that stays as it was.
            if (p.SI < q.TD)
                tomove = p.SI;
            else
                tomove = q.TD;

            double[] buf = new double[q.TD];
            for (m = 0; m < tomove; m++)
                buf[m] = gp.proc_buffer[m];

            // Call the LP routine
            lp_cs.lp_back(buf, p.lp_coef, p.lp_input, p.lp_pred, p.lp_cutoff);

            // copy the data back
            for (m = 0; m < tomove; m++)
                gp.proc_buffer[m] = buf[m];

        }

    }//end C# class

    // This LP class was adapted from the classic LP.FOR code
    /*
     * Zhu_Bax_lp applies linear prediction to data
     * stored in an array x[] of complex numbers, i.e. x[n]
     * is a complex number.
     *
     * The input data x[0] - x[npoints-1] consist of complex 
     * points (FIDs). First, 'n' and 'npred' must be specified.
     *
     * The following code will change x[npoints] - x[npoints+npred-1]
     * into predicted complex data.
     *
     * Call: Zhu_Bax_lp(x, npoints, n, npred, cutoff);
     *       x        = array of complex numbers
     *       npoints  = # of input points
     *       n        = order of linear prediction
     *       npred    = # of points to predict (>= 0)
     *       cutoff   = singular value cut off ratio
     *
     * The linear prediction is assumed to be of the form:
     *
     * x[i] = r[0]*x[i-1] + r[1]*x[i-2] + ... + r[n-1]*x[i-n]
     *
     * where r[0], ... , r[n-1] are the linear prediction coefficients.
     *
     * The algorithm follows that described in:
     *
     * [1] D. W. Tufts and R. Kumaresan, "Singular Value Decomposition and
     *     Improved Frequency Estimation Using Linear Prediction, 
     *     IEEE Trans. Acoustics, Speech, and Signal Processing, ASSP 30, 671-675
     *     (1982).
     *
     * and
     *
     * [2] A. A. Zhu and V. Bax, "Forward-Backward and Ramp Contraint Linear 
     *      Prediction Methods for Multidimensional NMR Data Processing," 
     *     J. Magn. Reson. 92, 222-228 (1991).
     *
     * Similar code to computational method [1] and [2] can be found in Tufts'
     * fortran FBLP routine.
     */
    // Complex lp routine
    internal class lp_cs
    {

        /// <summary>
        /// TOL1 zeroes imaginary parts that are tiny relative to the real part; TOL2 scales the
        /// Laguerre convergence bound.
        /// </summary>
        const double TOL1 = 2.0e-6;
        const double TOL2 = 1.0e-7;
        const int MAX_ITER = 80;
        /// <summary>
        /// Every MT-th Laguerre step is shortened by a fraction to break cycles; MAX_ITER over MT
        /// gives eight such steps, matching the eight fractions.
        /// </summary>
        const int MT = 10;

        public static bool Zhu_Bax_lp(Complex[] x, int npoints, int n, int npred, double cutoff)
        {

            DateTime t1 = DateTime.Now;
            long start = t1.Ticks;


            bool polish = false;
            // Rows of the data matrix; each row holds n consecutive points starting one after its
            // index.
            int m = npoints - n - 1; // length of `future' block series, u


            Complex[,] u;    // matrix composed from data 
            Complex[,] v;    // matrix of singular vectors

            // allocate some memory
            try
            {
                u = new Complex[m + 1, n];
                v = new Complex[n, n];
            }

            catch (Exception e)
            {
                util.show_and_log("LP: u, v, allocation error " + e.Message);
                return false;
            }
            int i, j;

            // zero all the v Complex
            for (i = 0; i < n; i++)
            {
                for (j = 0; j < n; j++)
                {
                    v[i, j] = new Complex(0, 0);

                }
            }
            // Allocate memory
            Complex[] s = new Complex[n];
            for (i = 0; i < n; i++)
                s[i] = new Complex(0, 0);

            Complex[] forward_coeffs = new Complex[n + 1];
            for (i = 0; i < n + 1; i++)
                forward_coeffs[i] = new Complex(0, 0);
            Complex[] backward_coeffs = new Complex[n + 1];
            for (i = 0; i < n + 1; i++)
                backward_coeffs[i] = new Complex(0, 0);
            Complex[] f = new Complex[n + 1];
            for (i = 0; i < n + 1; i++)
                f[i] = new Complex(0, 0);

            Complex[] forward_roots = new Complex[n];
            for (i = 0; i < n; i++)
                forward_roots[i] = new Complex(0, 0);
            Complex[] backward_roots = new Complex[n];
            for (i = 0; i < n; i++)
                backward_roots[i] = new Complex(0, 0);

            Complex res = new Complex(0, 0);
            Complex sum = new Complex(0, 0);

            // Assign points in x to u matrix
            for (i = 0; i < m; i++)
            {
                for (j = 0; j < n; j++)
                {
                    u[i, j] = new Complex(0, 0);
                    u[i, j].r = x[i + j + 1].r;
                    u[i, j].i = x[i + j + 1].i;
                }
            }

            // The SVD threshold scales the cutoff by the raw data maximum; on failure the
            // predicted region is zeroed so the caller never uses stale values.
            if (!Csvd.csvdc_cs_split(u, m, n, s, forward_coeffs, u, v, 21, cutoff * SW_main.gp.raw_max))
            {
                util.log_error("LP error forward_backward_lp(): Complex svd failed, no convergence");
                Complex.zero_vector(x, npoints, npred);
                return (false);
            }

            // Sets any singular values s[j] &lt cutoff = 0
            Csvd.csvd_refine(s, cutoff, n);

            /* Calculate LP coefficients */
            Csvd.csvd_fit(u, v, s, f, x, m, n, n + 1);

            // The leading coefficient is fixed at one before negation so the vector forms a monic
            // prediction polynomial for root finding.
            f[n].r = 1.0; // write 1 in first element of vector
            f[n].i = 0.0;
            negate_vector(f, n); // negate vector (multiply by -1)


            // Roots outside the unit circle would make the prediction grow; moving them inside
            // keeps the predicted signal decaying.
            poly_roots(f, n, forward_roots, polish, forward_coeffs);

            // Reflect roots outside unit circle to inside unit circle
            reflect_roots(forward_roots, n);

            // Calculate LP coefficients from reflected roots
            poly_coeffs(f, n, forward_roots);

            /* Backward block data set */
            Csvd.csvd_fit(u, v, s, backward_coeffs, x, m, n, 0);


            backward_coeffs[n].r = 1.0; // write 1 in first element of vector
            backward_coeffs[n].i = 0.0;
            negate_vector(backward_coeffs, n);

            // Reverse coefficients
            for (i = 0; i < n / 2; i++)
            {
                Complex c = new Complex(0, 0);
                c.r = backward_coeffs[i].r;
                c.i = backward_coeffs[i].i;

                backward_coeffs[i].r = backward_coeffs[(n - i - 1)].r;
                backward_coeffs[i].i = backward_coeffs[(n - i - 1)].i;

                backward_coeffs[(n - i - 1)].r = c.r;
                backward_coeffs[(n - i - 1)].i = c.i;
            }

            poly_roots(backward_coeffs, n, backward_roots, polish, forward_coeffs);

            // Conjugate roots
            for (i = 0; i < n; i++)
                backward_roots[i].conj();

            // Reflect roots outside unit circle to inside unit circle
            reflect_roots(backward_roots, n);

            // Calculate coefficients from reflected roots
            poly_coeffs(backward_coeffs, n, backward_roots);

            // Average forward and backward coefficients and recompute roots
            Complex.complex_add_vect(f, f, backward_coeffs, n);

            Complex.complex_scale_vect(f, 0.5, n);
            negate_vector(f, n);
            poly_roots(f, n, forward_roots, polish, forward_coeffs);

            reflect_roots(forward_roots, n);
            poly_coeffs(f, n, forward_roots);



            int k;


            // Each new point is a weighted sum of the n points before it, including points
            // predicted on earlier passes.
            for (k = 0; k < npred; k++)
            {
                sum.zero();

                for (j = 0; j < n; j++)
                {
                    res = f[j] * x[npoints - n + k + j];
                    sum += res;
                }

                x[npoints + k].r = sum.r;
                x[npoints + k].i = sum.i;
            }

            // Ticks are 100 ns, so dividing by 10000 gives milliseconds.
            if (SW_main.gp.log_on)
            {
                t1 = DateTime.Now;
                long stop = t1.Ticks;
                util.log_error(string.Format("Time for FBLP = {0} msec", (stop - start) / 10000.0));
            }
            return (true);

        }

        // Backwards LP along F2 rows

        public static void lp_back(double[] data,  /* pass/return data vector */
                                    int n_coef,    /* LP order          */
                                    int n_input,   /* # of data points used */
                                    int n_points,  /* # of points to keep */
                                    double cutoff)  /* SVD THRESHOLD     */
        {
            int i, j;
            int k;
            double sum;
            bool ok;

            double[,] a = new double[n_input, n_coef];
            double[,] v = new double[n_coef, n_coef];
            double[] s = new double[n_coef];
            double[] pred_coef = new double[n_coef];
            double[] B = new double[n_input];

            //  B = -data % X
            for (i = 0; i < n_input; i++)
            {
                for (j = 0; j < n_coef; j++)
                    a[i, j] = data[i + j + n_points + 1];
            }

            ok = Svd.svd(a, v, s, n_input, n_coef);
            if (ok)
            {
                for (i = 0; i < n_input; i++)
                    B[i] = data[i + n_points];

                Svd.svd_fit(a, v, s, pred_coef, B, cutoff, n_input, n_coef);
            }
            else
            {
                for (i = 0; i < n_coef; i++)
                    pred_coef[i] = 0.0;
            }
            // do the prediction
            for (k = n_points - 1; k >= 0; k--)
            {
                sum = 0.0;
                for (j = 0; j < n_coef; j++)
                    sum += pred_coef[j] * data[k + j + 1];

                data[k] = sum;
            }
        }

        // Negate vector (usually the polynomial root coefficients after SVD)
        private static void negate_vector(Complex[] v, int n)
        {
            // Invert elements in vector
            for (int j = 0; j < n; j++)
            {
                v[j].r = -v[j].r;
                v[j].i = -v[j].i;
            }
        }

        // Reflect roots about unit circle
        private static void reflect_roots(Complex[] z, int n)
        {
            for (int j = 0; j < n; j++)
            {
                // Squared modulus; dividing the root by it maps z to 1/conj(z), keeping the phase
                // and inverting the radius, e.g. radius 2 becomes 0.5.
                double pow = z[j].r * z[j].r + z[j].i * z[j].i;
                if (pow > 1)
                {
                    pow = 1 / pow;
                    z[j].r *= pow;
                    z[j].i *= pow;
                }
            }
        }

        /* Given the roots of a polynomial of degree n, compute the coefficients. Routine is
           in-place so c_coeffs can be the same as the roots. */
        private static void poly_coeffs(Complex[] c, int n, Complex[] c_roots)
        {

            int ii, jj;

            Complex t = new Complex(0, 0);
            c[0].r = c_roots[0].r;
            c[0].i = c_roots[0].i;

            for (ii = 1; ii < n; ii++)
            {
                c[ii] = c[ii - 1] + c_roots[ii];

                for (jj = ii - 1; jj > 0; jj--)
                {
                    t = c[jj] * c_roots[ii];
                    c[jj] = c[jj - 1] - t;
                }

                t = c_roots[ii] * c[0];
                c[0].r = t.r;
                c[0].i = t.i;

                c[0].r *= -1;
                c[0].i *= -1;
            }
        }

        /* This routine finds the roots of the polynomial of degree n with complex coefficients
            a[n]x[n]+a[n-1]x[n-1]+...+a[0]x[0], where a{}=0 on input is allowed. roots[] is
            an array containing the n roots on output. The input array is not destroyed.
        */
        private static bool poly_roots(Complex[] a, int n, Complex[] roots, bool polish, Complex[] w)
        {
            int i, j;
            Complex x = new Complex(0, 0);
            Complex b = new Complex(0, 0);
            Complex c = new Complex(0, 0);
            Complex d = new Complex(0, 0);

            // Works on a copy in w so deflation leaves the input coefficients intact.
            Complex.complex_copy(w, a, n + 1);


            for (j = n - 1; j >= 0; j--)
            {
                x.zero();


                // If Laguerre from zero fails, starts from 1 and then from i; only when all three
                // fail does the search give up.
                if (!laguerre(w, j + 1, x))
                {
                    x.r = 1;
                    x.i = 0;
                    if (!laguerre(w, j + 1, x))
                    {
                        x.r = 0;
                        x.i = 1;
                        if (!laguerre(w, j + 1, x))
                            return false;

                    }
                }



                if (Math.Abs(x.i) <= TOL1 * Math.Abs(x.r))
                    x.i = 0;
                roots[j].r = x.r;
                roots[j].i = x.i;

                // Synthetic division removes the found root, lowering the degree for the next
                // search.
                b.r = w[j + 1].r;
                b.i = w[j + 1].i;
                for (i = j; i >= 0; i--)
                {
                    c.i = w[i].i;
                    c.r = w[i].r;
                    w[i].r = b.r;
                    w[i].i = b.i;

                    d = x * b;
                    b = d + c;
                }
            }



            if (polish)
            { // optionally polish roots
                for (j = 0; j < n; j++)
                {
                    if (!laguerre(a, n, roots[j]))
                        return false;
                }
            }



            // Order roots by their real parts
            for (j = 1; j < n; j++)
            {
                x.r = roots[j].r;
                x.i = roots[j].i;
                for (i = j - 1; i >= 0; i--)
                {
                    if (roots[i].r <= x.r)
                        break;
                    roots[i + 1].r = roots[i].r;
                    roots[i + 1].i = roots[i].i;
                }
                roots[i + 1].r = x.r;
                roots[i + 1].i = x.i;
            }

            return true;
        }

        // Laguerre's method for polynomial root finding (from Numerical Recipes)
        private static bool laguerre(Complex[] a, int n, Complex x)
        {
            // Step fractions used on every MT-th iteration to break limit cycles.
            double[] frac = { 0.5, 0.25, 0.75, 0.13, 0.38, 0.62, 0.88, 1.0 };
            int j, iter;
            double err, abx, abp, abm;
            int k;
            Complex dx = new Complex(0, 0);
            Complex x1 = new Complex(0, 0);
            Complex b = new Complex(0, 0);
            Complex d = new Complex(0, 0);
            Complex f = new Complex(0, 0);
            Complex g = new Complex(0, 0);
            Complex h = new Complex(0, 0);
            Complex sq = new Complex(0, 0);
            Complex gp = new Complex(0, 0);
            Complex gm = new Complex(0, 0);
            Complex g2 = new Complex(0, 0);
            Complex temp = new Complex(0, 0);



            for (iter = 0; iter < MAX_ITER; iter++)
            {
                b.r = a[n].r;
                b.i = a[n].i;

                err = Complex.Abs(b);
                d.zero();
                f.zero();
                abx = Complex.Abs(x);
                // Horner evaluation of the polynomial and its first two derivatives, with err
                // tracking the rounding bound.
                for (j = n - 1; j >= 0; j--)
                {
                    temp = x * f;
                    f = temp + d;
                    temp = x * d;
                    d = temp + b;
                    temp = x * b;
                    b = temp + a[j];

                    err = Complex.Abs(b) + abx * err;

                }
                err *= TOL2;

                // Converged once the polynomial value falls within the estimated rounding error.
                if (Complex.Abs(b) <= err)
                    return true;

                g = d / b;
                g2 = g * g;

                f.r *= 2;
                f.i *= 2;
                temp = f / b;
                h = g2 - temp;

                h.r *= n;
                h.i *= n;
                temp = h - g2;
                temp.r *= (n - 1);
                temp.i *= (n - 1);
                sq = Complex.Sqrt(temp);

                gp = g + sq;
                gm = g - sq;
                abp = Complex.Abs(gp);
                abm = Complex.Abs(gm);

                // The larger denominator gives the smaller, steadier step.
                if (abp < abm)
                {
                    gp.r = gm.r;
                    gp.i = gm.i;
                }
                if (Math.Max(abp, abm) > 0)
                {
                    temp.r = n;
                    temp.i = 0;
                    dx = temp / gp;
                }
                else
                {
                    // With both denominators zero, takes a step of size 1+|x| in a direction that
                    // changes with each iteration.
                    dx.r = (1 + abx) * Math.Cos(iter + 1);
                    dx.i = (1 + abx) * Math.Sin(iter + 1);
                }
                x1 = x - dx;
                if (Complex.complex_equal(x1, x))
                    return true;

                if ((iter + 1) % MT != 0)
                {
                    x.r = x1.r;
                    x.i = x1.i;
                }
                else
                {
                    // Some alternative method if we don't converge after MT cycles
                    k = iter / MT;
                    dx.r *= frac[k];
                    dx.i *= frac[k];
                    x.r -= dx.r;
                    x.i -= dx.i;
                }
            }
            return false;

        }
    }

}//end C# namespace
