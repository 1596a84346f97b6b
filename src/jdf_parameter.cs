using System;

namespace SpinWorks
{
    /// <summary>
    /// One 64-byte parameter record of a JEOL .jdf file, as read by
    /// jdf_util.get_parameter_from_jdf.
    /// </summary>
    public class jdf_parameter
    {
        public short unit_scaler;               // power of ten applied to the value
        public ushort[] units = new ushort[5];
        public byte[] unit_value = new byte[16]; // raw value bytes, read as value_type says
        public uint value_type;                 // 0 = string, 1 = int, 2 = double
        public string name;                     // 28 characters, padded
    }
}
