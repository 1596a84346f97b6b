using System;

namespace SpinWorks
{
    /// <summary>The values of sp.calc_mode.</summary>
    enum sim_types
    {
        NUMMRIT_MODE = 0,
        DNMR3_MODE = 1,
        DECON_MODE = 2
    }
}
