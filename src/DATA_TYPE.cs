using System;

namespace SpinWorks
{
    /// <summary>
    /// The values of q.data_type whose processed 2D data can be saved (and read back when the
    /// data set is opened again): Bruker and Varian.
    /// </summary>
    static class DATA_TYPE
    {
        public const int M_DATA_TYPE_S = 0;
        public const int M_DATA_TYPE_HC = 1;
    }
}
