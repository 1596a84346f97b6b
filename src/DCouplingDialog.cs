using System;
using System.Windows.Forms;

namespace SpinWorks
{
    /// <summary>
    /// Edits the dipolar couplings of the spin system: the scalar coupling dialog with its
    /// title and value column named for D.
    /// </summary>
    public class DCouplingDialog : JCouplingDialog
    {
        public DCouplingDialog(int n_rows) : base(n_rows)
        {
            this.table.GetControlFromPosition(1, 0).Text = "D (Hz)";
            this.Text = "Dipolar Couplings";
        }
    }
}
