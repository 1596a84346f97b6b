using System;

namespace SpinWorks
{
    /// <summary>
    /// The fields used from the 32-byte file header of a Varian/Agilent fid file (big-endian in
    /// the file; file_util swaps the bytes before reading them).
    /// </summary>
    public class datafilehead
    {
        public int nblocks;             // number of blocks, bytes 0-3
        public int np;                  // number of values per block, bytes 8-11
        public short status;            // status bits, bytes 26-27
        public int nbheaders;           // number of block headers per block, bytes 28-31
    }
}
