using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SpinWorks
{
  public partial class SW_main 
  {
        /// <summary>
        /// The path separator of this platform, used in file paths and registry key names.
        /// </summary>
        public static readonly char sep = Path.DirectorySeparatorChar;
        public static readonly bool BIG_ENDIAN = !BitConverter.IsLittleEndian;
        public static readonly bool mono_runtime = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// Start-up options that registry_util reads and stores.
        /// </summary>
        public static int font_height = 12;
        public static bool use_exdialog = true;
        public static int window_width;
        public static int window_height;

        /// <summary>
        /// Set while a bottom panel button is being handled, so the mouse-up that follows does
        /// not start a drag zoom; scrolled is set while the scroll bar is being moved.
        /// </summary>
        private bool inhibit_drag_zoom;
        private bool scrolled;

        /// <summary>
        /// The values of gp.display_mode.
        /// </summary>
        public enum plot { one_d = 0, two_d = 1 }
  }
}
