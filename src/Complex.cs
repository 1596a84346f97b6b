using System;

namespace SpinWorks
{
    /// <summary>
    /// A complex number with its real part in r and its imaginary part in i. It is a class, so
    /// the routines of the linear prediction change the numbers they are handed in place.
    /// </summary>
    public class Complex
    {
        public double r;
        public double i;

        public Complex(double re, double im)
        {
            r = re;
            i = im;
        }

        public static Complex operator +(Complex a, Complex b)
        {
            return new Complex(a.r + b.r, a.i + b.i);
        }

        public static Complex operator -(Complex a, Complex b)
        {
            return new Complex(a.r - b.r, a.i - b.i);
        }

        public static Complex operator *(Complex a, Complex b)
        {
            return new Complex(a.r * b.r - a.i * b.i, a.r * b.i + a.i * b.r);
        }

        public static Complex operator /(Complex a, Complex b)
        {
            // Divides by the larger part of b first so the intermediate values do not overflow.
            double t, den;
            if (Math.Abs(b.r) >= Math.Abs(b.i))
            {
                t = b.i / b.r;
                den = b.r + t * b.i;
                return new Complex((a.r + t * a.i) / den, (a.i - t * a.r) / den);
            }
            t = b.r / b.i;
            den = b.i + t * b.r;
            return new Complex((a.r * t + a.i) / den, (a.i * t - a.r) / den);
        }

        /// <summary>Modulus of z.</summary>
        public static double Abs(Complex z)
        {
            double x = Math.Abs(z.r);
            double y = Math.Abs(z.i);
            double t;
            if (x == 0.0)
                return y;
            if (y == 0.0)
                return x;
            if (x > y)
            {
                t = y / x;
                return x * Math.Sqrt(1.0 + t * t);
            }
            t = x / y;
            return y * Math.Sqrt(1.0 + t * t);
        }

        /// <summary>Principal square root of z: the real part is never negative.</summary>
        public static Complex Sqrt(Complex z)
        {
            double x, y, w, t;
            if (z.r == 0.0 && z.i == 0.0)
                return new Complex(0, 0);
            x = Math.Abs(z.r);
            y = Math.Abs(z.i);
            if (x >= y)
            {
                t = y / x;
                w = Math.Sqrt(x) * Math.Sqrt(0.5 * (1.0 + Math.Sqrt(1.0 + t * t)));
            }
            else
            {
                t = x / y;
                w = Math.Sqrt(y) * Math.Sqrt(0.5 * (t + Math.Sqrt(1.0 + t * t)));
            }
            if (z.r >= 0.0)
                return new Complex(w, z.i / (2.0 * w));
            t = (z.i >= 0.0) ? w : -w;
            return new Complex(z.i / (2.0 * t), t);
        }

        /// <summary>Replaces the number by its complex conjugate.</summary>
        public void conj()
        {
            i = -i;
        }

        public void zero()
        {
            r = 0.0;
            i = 0.0;
        }

        /// <summary>True only when both parts are exactly equal.</summary>
        public static bool complex_equal(Complex a, Complex b)
        {
            return a.r == b.r && a.i == b.i;
        }

        /// <summary>c[k] = a[k] + b[k] for the first n elements; c may be a or b.</summary>
        public static void complex_add_vect(Complex[] c, Complex[] a, Complex[] b, int n)
        {
            for (int k = 0; k < n; k++)
            {
                double re = a[k].r + b[k].r;
                double im = a[k].i + b[k].i;
                c[k].r = re;
                c[k].i = im;
            }
        }

        /// <summary>Multiplies the first n elements of v by the real factor s.</summary>
        public static void complex_scale_vect(Complex[] v, double s, int n)
        {
            for (int k = 0; k < n; k++)
            {
                v[k].r *= s;
                v[k].i *= s;
            }
        }

        /// <summary>
        /// Copies the values of the first n elements of src into dst. The elements of dst stay
        /// their own objects, so changing dst later leaves src as it was.
        /// </summary>
        public static void complex_copy(Complex[] dst, Complex[] src, int n)
        {
            for (int k = 0; k < n; k++)
            {
                dst[k].r = src[k].r;
                dst[k].i = src[k].i;
            }
        }

        /// <summary>Sets the n elements of v from index start on to zero.</summary>
        public static void zero_vector(Complex[] v, int start, int n)
        {
            for (int k = start; k < start + n; k++)
            {
                v[k].r = 0.0;
                v[k].i = 0.0;
            }
        }
    }
}
