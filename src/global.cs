using System;

namespace SpinWorks
{
    /// <summary>
    /// Codes held in q.data_type (file format), q.data_mode (dimensions), gp.display_mode and
    /// gp.axis_unit.
    /// </summary>
    static class global
    {
        // q.data_type, as get_data_type sets it
        public const int Bruker = 0;        // acqus beside the file
        public const int Varian = 1;        // procpar beside the file
        public const int JEOL = 2;          // .jdf
        public const int Protons = 4;       // JCAMP-DX, .dx or .jdx
        public const int NMRpipe = 6;       // .ft, .ft2, .ft3
        public const int Anasazi = 7;       // CDFF
        public const int Magritek = 8;

        // q.data_mode
        public const int Dim1 = 0;
        public const int Dim2 = 1;
        public const int Dim3 = 2;

        // gp.display_mode
        public const int NMR = 0;           // 1D spectrum
        public const int M2D = 1;           // 2D map
        public const int SIMP = 3;          // FID

        // gp.axis_unit
        public const int PPM = 1;           // 0 is Hz
    }
}
