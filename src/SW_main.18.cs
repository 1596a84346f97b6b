using System.Windows.Forms;

namespace SpinWorks
{
  public partial class SW_main 
  {
  }
}
