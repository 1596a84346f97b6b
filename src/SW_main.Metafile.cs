using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpinWorks
{
  public partial class SW_main
  {
        // Printing
        /// <summary>
        /// The metafile forms of do_print_1D and do_print_2D: the page is drawn as for the
        /// printer, moved so that the plot, with its title above it, starts margin millimetres
        /// from the corner of the metafile.
        /// </summary>
        private void do_print_1D_MF(Graphics g, int margin)
        {
            to_metafile_origin(g, margin);
            do_print_1D(g);
        }

        private void do_print_2D_MF(Graphics g, int margin)
        {
            to_metafile_origin(g, margin);
            do_print_2D(g);
        }

        private void to_metafile_origin(Graphics g, int margin)
        {
            g.PageUnit = GraphicsUnit.Millimeter;
            g.TranslateTransform((float)(margin - gp.plot_xoffset),
                (float)(margin + gp.title_font_height + 1 - gp.plot_yoffset));
        }

        /// <summary>
        /// The toolbar's Print button does what File > Print… does.
        /// </summary>
        private void printToolStripButton_Click(object sender, EventArgs e)
        {
            MenuFilePrint_Click(sender, e);
        }
  }
}
