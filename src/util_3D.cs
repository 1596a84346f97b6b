using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace SpinWorks
{
    class util_3D
    {
   
public static void load_XY_plane(int plane, float[, ,] cube, global_par gp, data_par q, data_par q_f2)
// loads XY plane from the cube to prepare for the processing
{
    int i, j;
    // the plane processing (Hilbert transform, phasing, baseline) works on all four quadrants,
    // which the Y or Z transform and the reading of a processed cube release
    if (gp.rows_imag == null || gp.irows_real == null || gp.irows_imag == null)
        util_2D.alloc_rows(q_f2.SI, q.SI, gp, q, q_f2);
    for (i = 0; i < q.SI; i++)
        for (j = 0; j < q_f2.SI; j++)
            gp.rows_real[j, i] = cube[i, j, plane];
}

public static void load_XZ_plane(int plane, float[, ,] cube, global_par gp, data_par q, data_par q_f1)
// loads XZ plane from the cube to prepare for the processing
{
    int i, j;
    if (gp.rows_imag == null || gp.irows_real == null || gp.irows_imag == null)
        util_2D.alloc_rows(q_f1.SI, q.SI, gp, q, q_f1);
    for (i = 0; i < q.SI; i++)
        for (j = 0; j < q_f1.SI; j++)
            gp.rows_real[j, i] = cube[i, plane, j];
}

public static void store_XY_plane(int plane, float[, ,] cube, global_par gp, data_par q, data_par q_f2)
// stores the processed XY plane back into the cube
{
    int i, j;
    for (i = 0; i < q.SI; i++)
        for (j = 0; j < q_f2.SI; j++)
            cube[i, j, plane] = gp.rows_real[j, i];
}

public static void store_XZ_plane(int plane, float[, ,] cube, global_par gp, data_par q, data_par q_f1)
// stores the processed XZ plane back into the cube
{
    int i, j;
    for (i = 0; i < q.SI; i++)
        for (j = 0; j < q_f1.SI; j++)
            cube[i, plane, j] = gp.rows_real[j, i];
}

public static double max_3D(global_par gp, data_par q, data_par q_f2, data_par q_f1)
// returns the overall maximum absolute value in the 3D dataset
{
    double F = 0;
    int i,  j, k;
    try
    {
        for (i = 0; i <q.SI; i++)
            for (j = 0; j < q_f2.SI; j++)
                for (k = 0; k < q_f1.SI; k++)
                    if (Math.Abs(Proc_3D.XYZ[i, j, k]) > F)
                        F = Math.Abs(Proc_3D.XYZ[i, j, k]);
    }
    catch (Exception exc)
    {
        util.log_error("max_3D(): " + exc.Message);
        // Any exception, such as an index out of range, returns 10000 instead of a real maximum.
        return 10000;   // indicate exceeded maximum 
    }
    return F;
}
    }
}
