using System;

namespace SpinWorks
{
    /// <summary>
    /// The fields used from the 28-byte header in front of each block of a Varian/Agilent fid
    /// file.
    /// </summary>
    public class datablockhead
    {
        public short status;            // value 8: 32-bit floats, value 4: 32-bit integers, neither: 16-bit
        public short index;             // block index
    }
}
