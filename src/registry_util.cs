/*
 * Persists SpinWorks user settings in the current user's registry under a Software, SpinWorks
 * Software, SpinWorks_4 key path whose segments are joined with SW_main.sep. Private getters each
 * open that key read-only, read one value with a fallback default and turn it into a string, int
 * or bool. load_registry_values runs them all, copies the results into a global_par, a data_par
 * and static fields of SW_main, then logs them. set_registry_values, set_colours and write_mru_reg
 * go the other way: they create the key path when it cannot be opened, then write values back,
 * while get_mru_reg reads the recent-files list into a recent_files object. Booleans are stored as
 * integer 1 or 0, and colours as separate red, green and blue integers, which is the form the
 * readers expect back.
 */
using System;

using Microsoft.Win32;

using System.Drawing;

namespace SpinWorks {
    /// <summary>
    /// Keeps no fields of its own; each method opens its own RegistryKey handle on the key path and
    /// reads or writes only the values it names.
    /// </summary>
    static class registry_util {


        /// <summary>
        /// Fetch the last user selected data folder from the registry.
        /// </summary>
        private static string get_base_data_folder() {
            String reg_folder = null;
            RegistryKey SW_regkey = Registry.CurrentUser;

            try {
                // OpenSubKey returns null when the key does not exist, which the null check below
                // handles; an exception here is shown and logged, and execution continues.
                SW_regkey = SW_regkey.OpenSubKey(String.Format("Software{0}" 
                    + "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep)); 
            } catch (Exception ev) {
                util.show_and_log("get_base_folder: " + ev.Message);
            }
           
            if (SW_regkey != null) {
                // A key that exists but has no "Default Folder" value yields String.Empty, so
                // callers get an empty string for a missing value and for a missing key alike.
                reg_folder = (String)SW_regkey.GetValue("Default Folder", String.Empty);
            }

            if (reg_folder != null) {
                return reg_folder;
              }

            // Reached when the key is missing, giving the same empty result as a missing value.
            return String.Empty;
        }


        /// <summary>
        /// get the folder path for the Spinworks program modules
        /// </summary>
        /// <returns></returns>
        private static string get_module_folder() {
            string mfolder = null;
            RegistryKey SW_regkey = Registry.CurrentUser;

            try {
                SW_regkey = Registry.CurrentUser.OpenSubKey(String.Format("Software{0}" +
                    "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep));
            } catch (Exception ev) {
               util.show_and_log("get_module_folder: " + ev.Message);
            }

            if (SW_regkey != null) {
                // Two different fallbacks: with the key present but no "Module Folder" value the
                // result is "SpinWorks_4"; only when the key itself cannot be opened does the
                // method return "/usr/local/bin" below.
                mfolder = (string)SW_regkey.GetValue("Module Folder", "SpinWorks_4");
                SW_regkey.Close();
            }

            if (mfolder != null) {
                return mfolder;
            } else {
                return "/usr/local/bin"; 
            }
        }

        /// <summary>
        /// Scratch folder is where intermediate calculation results are stored.
        /// </summary>
        /// <returns></returns>
        private static string get_scratch_folder() {

            string sfolder = null;
            RegistryKey SW_regkey = Registry.CurrentUser;

            try {
                SW_regkey = Registry.CurrentUser.OpenSubKey(String.Format("Software{0}" +
                    "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep));
            } catch (Exception ev) {
                util.show_and_log("get_scratch_folder: " + ev.Message);
            }

            if (SW_regkey != null) {
                // A missing value and a missing key both give "Temp", so callers see the same
                // default either way.
                sfolder = (string)SW_regkey.GetValue("Scratch Folder", "Temp");
                SW_regkey.Close();
            }

            if (sfolder != null) {
                return sfolder;
            } else {
                return "Temp"; 
            }
        }

        /// <summary>
        /// Valid data_type responses: "VNMR" or "Bruker".
        /// </summary>
        /// <returns></returns>
        private static int get_default_data_format() {

            // Starts empty so that a missing key falls through both comparisons below and yields
            // the Bruker code 0.
            string result = String.Empty;
            RegistryKey SW_regkey = Registry.CurrentUser;

            try {
                SW_regkey = SW_regkey.OpenSubKey(String.Format("Software{0}" +
                    "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep));
            } catch (Exception ev) {
                util.show_and_log("get_default_data_folder: " + ev.Message);
            }

            if (SW_regkey != null) {
                result = (string)SW_regkey.GetValue("Data Format", "Bruker");
                SW_regkey.Close();
            }

            // Maps the stored text to the integer code kept in data_par.data_type: "Bruker" gives
            // 0 and "VNMR" gives 1. The comparison is ordinal and case-sensitive, so any other
            // text, "bruker" included, also gives 0.
            if ( result.Equals("Bruker") ) { return 0; }
            if ( result.Equals("VNMR") ) { return 1; }

            return 0; 
                
        }


        /// <summary>
        /// Reads the integer "auto_load" and returns true only when it equals 1; an absent value
        /// defaults to 1, so auto-load is on unless something else has been stored.
        /// </summary>
        private static bool get_autoload() {
            RegistryKey SW_regkey = Registry.CurrentUser;

            try {
                SW_regkey = SW_regkey.OpenSubKey(String.Format("Software{0}" +
                    "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep));
            } catch (Exception ev) {
                util.show_and_log("get_autoload: " + ev.Message);
                return false;
            }

            // If the key is absent, OpenSubKey returned null and GetValue throws here; a value
            // that is not an integer fails the (int) cast. Either way the catch logs the error and
            // returns false.
            try {
                if ((int)SW_regkey.GetValue("auto_load", 1) == 1) {
                    SW_regkey.Close(); return true;
                }
            } catch (Exception ev) {
                util.log_error("get_autoload: " + ev.Message);
                return false;
            }
            SW_regkey.Close();
            return false;
        }

        /// <summary>
        /// Same pattern as get_autoload, for "auto_save": an unset value defaults to 1 and gives
        /// true, and any other stored integer gives false. A missing key or a non-integer value is
        /// logged and also gives false.
        /// </summary>
        private static bool get_autosave() {
            RegistryKey SW_regkey = Registry.CurrentUser;

            try {
                SW_regkey = SW_regkey.OpenSubKey(String.Format("Software{0}" +
                    "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep));
            } catch (Exception ev) {
                util.show_and_log("get_autosave: " + ev.Message);
                return false;
            }

            try {
                if ((int)SW_regkey.GetValue("auto_save", 1) == 1) {
                    SW_regkey.Close(); return true;
                }
            } catch (Exception ev) {
                util.log_error("get_autosave: " + ev.Message);
                return false;
            }
            SW_regkey.Close();
            return false;
        }

        /// <summary>
        /// Reads "a4_paper". Unlike the two flags above it defaults to 0, so it is true only when 1
        /// has been stored; load_registry_values uses the result to switch the plot size.
        /// </summary>
        private static bool get_paper_size() {
            RegistryKey SW_regkey = Registry.CurrentUser;

            try {
                SW_regkey = SW_regkey.OpenSubKey(String.Format("Software{0}" +
                    "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep));
            } catch (Exception ev) {
                util.show_and_log("get_paper_size: " + ev.Message);
                return false;
            }

            try {
                if ((int)SW_regkey.GetValue("a4_paper", 0) == 1) {
                    SW_regkey.Close(); return true;
                }
            } catch (Exception ev) {
                util.log_error("get_papersize: " + ev.Message);
                return false;
            }

            SW_regkey.Close();
            return false;
        }

       /// <summary>
       /// Overwrites the six colours of gp (background, spectrum, simulation, axis, integral,
       /// cursor) with stored red, green and blue channels. Each channel's default is the colour's
       /// current channel, so a colour with no stored values keeps whatever gp already held.
       /// </summary>
       public static void get_colours(global_par gp) {

            byte rval, gval, bval;

            RegistryKey SW_regkey = Registry.CurrentUser;
            try {
                SW_regkey = SW_regkey.OpenSubKey(String.Format("Software{0}" +
                    "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep));
            } catch (Exception ev) {
                util.show_and_log("get_colours: " + ev.Message);
            }

            // When the key is missing nothing is read, and every colour in gp stays as it was.
            if (SW_regkey != null) {

                try {
                    // Convert.ToByte throws OverflowException for a stored integer outside 0 to
                    // 255, for example back_red = 300. The catch then closes the key and returns,
                    // so this group and every later group keep their prior values, while groups
                    // already applied stay changed.
                    rval = Convert.ToByte(SW_regkey.GetValue("back_red", gp.back_colour.R));
                    gval = Convert.ToByte(SW_regkey.GetValue("back_green", gp.back_colour.G));
                    bval = Convert.ToByte(SW_regkey.GetValue("back_blue", gp.back_colour.B));
                } catch (Exception ev) {
                    util.show_and_log("SpinWorks 4 Registry: get background colour: " + ev.Message);
                    SW_regkey.Close();
                    return;
                }

                // Assigned only after all three channels have converted, so a failure in one
                // channel leaves the whole colour unchanged rather than partly updated.
                gp.back_colour = Color.FromArgb(rval, gval, bval);

                try {
                    rval = Convert.ToByte(SW_regkey.GetValue("spect_red", gp.spect_colour.R));
                    gval = Convert.ToByte(SW_regkey.GetValue("spect_green", gp.spect_colour.G));
                    bval = Convert.ToByte(SW_regkey.GetValue("spect_blue", gp.spect_colour.B));
                } catch (Exception ev) {
                    util.show_and_log("SpinWorks 4 Registry: get spect colour: " + ev.Message);
                    SW_regkey.Close();
                    return;
                }

                gp.spect_colour = Color.FromArgb(rval, gval, bval);

                try {
                    rval = Convert.ToByte(SW_regkey.GetValue("sim_red", gp.sim_colour.R));
                    gval = Convert.ToByte(SW_regkey.GetValue("sim_green", gp.sim_colour.G));
                    bval = Convert.ToByte(SW_regkey.GetValue("sim_blue", gp.sim_colour.B));
                } catch (Exception ev) {
                    util.show_and_log("SpinWorks 4 Registry: get sim colour: " + ev.Message);
                    SW_regkey.Close();
                    return;
                }

                gp.sim_colour = Color.FromArgb(rval, gval, bval);

                try {
                    rval = Convert.ToByte(SW_regkey.GetValue("axis_red", gp.axis_colour.R));
                    gval = Convert.ToByte(SW_regkey.GetValue("axis_green", gp.axis_colour.G));
                    bval = Convert.ToByte(SW_regkey.GetValue("axis_blue", gp.axis_colour.B));
                } catch (Exception ev) {
                    util.show_and_log("SpinWorks 4 Registry: get axis colour: " + ev.Message);
                    SW_regkey.Close();
                    return;
                }

                gp.axis_colour = Color.FromArgb(rval, gval, bval);

                try {
                    rval = Convert.ToByte(SW_regkey.GetValue("integ_red", gp.integ_colour.R));
                    gval = Convert.ToByte(SW_regkey.GetValue("integ_green", gp.integ_colour.G));
                    bval = Convert.ToByte(SW_regkey.GetValue("integ_blue", gp.integ_colour.B));
                } catch (Exception ev) {
                    util.show_and_log("SpinWorks 4 Registry: get integ colour: " + ev.Message);
                    SW_regkey.Close();
                    return;
                }

                gp.integ_colour = Color.FromArgb(rval, gval, bval);

                try {
                    rval = Convert.ToByte(SW_regkey.GetValue("cursor_red", gp.cursor_colour.R));
                    gval = Convert.ToByte(SW_regkey.GetValue("cursor_green", gp.cursor_colour.G));
                    bval = Convert.ToByte(SW_regkey.GetValue("cursor_blue", gp.cursor_colour.B));
                } catch (Exception ev) {
                    util.show_and_log("SpinWorks 4 Registry: get cursor colour: " + ev.Message);
                    SW_regkey.Close();
                    return;
                }

                gp.cursor_colour = Color.FromArgb(rval, gval, bval);

                SW_regkey.Close();
            }
            
        }

        /// <summary>
        /// Font height for display window.
        /// </summary>
        /// <returns></returns>
        private static int get_font_height() {

            // Returns the stored "font_height", or 12 when the value is unset, the key cannot be
            // opened or the value cannot be cast to int.
            RegistryKey SW_regkey = Registry.CurrentUser;

            try {
                SW_regkey = SW_regkey.OpenSubKey(String.Format("Software{0}" +
                    "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep));
            } catch (Exception ev) {
                util.show_and_log("get_font_height " + ev.Message);
                return 12;
            }

            // A null key from a missing subkey makes GetValue throw here, and the catch turns that
            // into the default 12.
            try {
                int result = (int)SW_regkey.GetValue("font_height", 12);
                SW_regkey.Close();
                return result;
            } catch (Exception ev) {
                util.log_error("get_font_height: " + ev.Message);
                return 12;
            }
            
        }

        /// <summary>
        /// Returns the stored "window_width", or 0 when the value is unset, the key cannot be
        /// opened or the value is not an integer.
        /// </summary>
        private static int get_window_width() {

            RegistryKey SW_regkey = Registry.CurrentUser;

            try {
                SW_regkey = SW_regkey.OpenSubKey(String.Format("Software{0}" +
                    "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep));
            } catch (Exception ev) {
                util.show_and_log("get_window_width " + ev.Message);
                return 0;
            }

            try {
                int result = (int)SW_regkey.GetValue("window_width", 0);
                SW_regkey.Close();
                return result;
            } catch (Exception ev) {
                util.log_error("get_window_width: " + ev.Message);
                return 0;
            }

        }


        /// <summary>
        /// Returns the stored "window_height", or 0 under the same conditions as get_window_width.
        /// </summary>
        private static int get_window_height() {

            RegistryKey SW_regkey = Registry.CurrentUser;

            try {
                SW_regkey = SW_regkey.OpenSubKey(String.Format("Software{0}" +
                    "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep));
            } catch (Exception ev) {
                util.show_and_log("get_window_height " + ev.Message);
                return 0;
            }

            try {
                int result = (int)SW_regkey.GetValue("window_height", 0);
                SW_regkey.Close();
                return result;
            } catch (Exception ev) {
                util.log_error("get_font_height: " + ev.Message);
                return 0;
            }

        }



        /// <summary>
        /// Inverse test: returns false only when "use_exdialog" is stored as 0. An absent value,
        /// any other integer, a missing key or a read failure all give true.
        /// </summary>
        private static bool get_use_exdialog() {
            RegistryKey SW_regkey = Registry.CurrentUser;

            try {
                SW_regkey = SW_regkey.OpenSubKey(String.Format("Software{0}" +
                    "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep));
            } catch (Exception ev) {
                util.show_and_log("get_use_exdialog: " + ev.Message);
                return true;
            }

            try {
                if ((int)SW_regkey.GetValue("use_exdialog", 1) == 0) {
                    SW_regkey.Close(); return false;
                }
            } catch (Exception ev) {
                util.log_error("get_use_exdialog: " + ev.Message);
                return true;
            }
            SW_regkey.Close();
            return true;
        }




        /// <summary>
        /// Load many registry values into the global parameter object.
        /// </summary>
        /// <param name="gp"></param>
        /// <param name="q"></param>
        /// 
        public static void load_registry_values(global_par gp, data_par q) {
            // The only ordering need is that gp.a4_paper is read before the plot size check below;
            // the other getters do not depend on each other's results.
            gp.base_folder = get_base_data_folder();
            q.data_type = get_default_data_format();
            gp.module_folder = get_module_folder();
            gp.scratch_folder = get_scratch_folder();
            gp.auto_load = get_autoload();
            gp.auto_save = get_autosave();
            gp.a4_paper = get_paper_size();

            // set the plot size immediately
            if (gp.a4_paper) {
                // A4 sets the plot size to 280 by 150. When the flag is false, plot_xsize and
                // plot_ysize are left as they were, not reset.
                gp.plot_xsize = 280.0;
                gp.plot_ysize = 150.0;
            }

            // gp's colours must already hold usable values here, since get_colours uses them as
            // fallbacks for any channel not stored.
            get_colours(gp);

            // these have 0 default values
            SW_main.font_height = get_font_height();
            SW_main.use_exdialog = get_use_exdialog();
            SW_main.window_width = get_window_width();
            SW_main.window_height = get_window_height(); 

            // Runs after every value has been assigned, so the logged summary shows the final
            // state, defaults included.
            util.log_error("loading registry values ->");
            util.log_error("  default data folder: " + gp.base_folder);
             util.log_error(String.Format("  data type: {0}", q.data_type));
             util.log_error("  module folder: " + gp.module_folder);
             util.log_error("  scratch folder: " + gp.scratch_folder);
             util.log_error(String.Format("  autoload: {0}", gp.auto_load));
             util.log_error(String.Format("  autosave: {0}", gp.auto_save));
             util.log_error(String.Format("  A4 paper: {0}", gp.a4_paper));
             util.log_error(String.Format("  font height: {0}", SW_main.font_height));
             util.log_error(String.Format("  alternate print dialog: {0}", SW_main.use_exdialog));
             util.log_error(String.Format("  font window height: {0}", SW_main.window_height));
             util.log_error(String.Format("  font window_width: {0}", SW_main.window_width));
        }

        /// <summary>
        /// Assumes that the globals par object has been updated.
        /// </summary>
        /// <param name="gp"></param>
        public static void set_registry_values(global_par gp, data_par q, bool update_base_folder) {

            // Starts null so that the test below catches both an exception from OpenSubKey and a
            // missing key.
            RegistryKey SW_regkey = null;

            try {
                SW_regkey = Registry.CurrentUser.OpenSubKey(String.Format("Software{0}" +
                    "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep), true);
            } catch (Exception ev) {
                util.show_and_log("set_registry_values: " + ev.Message);
            }

            if (SW_regkey == null) {
                // Creates the parent key first, then SpinWorks_4 beneath it. CreateSubKey opens a
                // key that already exists, so a partly present path is completed; the key is then
                // opened again, writable, below.
                Registry.CurrentUser.CreateSubKey(String.Format("Software{0}" + 
                    "SpinWorks Software", SW_main.sep));

                Registry.CurrentUser.CreateSubKey(String.Format("Software{0}" +
                    "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep));
            }

            try {
                // Opened with writable set to true; if this still yields null, the block below is
                // skipped and nothing is written.
                SW_regkey = Registry.CurrentUser.OpenSubKey(String.Format("Software{0}" +
                    "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep), true);
            } catch (Exception ev) {
                util.show_and_log("set_registry_values: " + ev.Message);
            }

            if (SW_regkey != null) {
                // "Default Folder" is written only when the caller asks for it, and its value
                // comes from SW_main.base_folder, not from gp.base_folder, which
                // load_registry_values fills.
                if (update_base_folder) {
                    try {
                        SW_regkey.SetValue("Default Folder", SW_main.base_folder);
                    } catch (Exception ev) {
                        util.show_and_log("set_registry_values: base folder: " + ev.Message);
                    }
                }

                // Each value has its own try, so one failed write is shown and logged but does not
                // stop the rest.
                try {
                    SW_regkey.SetValue("Module Folder", gp.module_folder);
                } catch (Exception ev) {
                    util.show_and_log("set_registry_values: module folder: " + ev.Message);
                }

                try {
                    SW_regkey.SetValue("Scratch Folder", gp.scratch_folder);
                } catch (Exception ev) {
                    util.show_and_log("set_registry_values: scratch folder: " + ev.Message);
                }

                try {
                    // Booleans are stored as integer 1 or 0, the form that get_autosave,
                    // get_autoload, get_paper_size and get_use_exdialog read back with an (int)
                    // cast.
                    if (gp.auto_save) {
                        SW_regkey.SetValue("auto_save", 1);
                    } else {
                        SW_regkey.SetValue("auto_save", 0);
                    }
                } catch (Exception ev) {
                    util.show_and_log("set_registry_values: auto save: " + ev.Message);
                }

                try {
                    if (gp.auto_load) {
                        SW_regkey.SetValue("auto_load", 1);
                    } else {
                        SW_regkey.SetValue("auto_load", 0);
                    }
                } catch (Exception ev) {
                    util.show_and_log("set_registry_values: auto load: " + ev.Message);
                }

                try {
                    if (gp.a4_paper) {
                        SW_regkey.SetValue("a4_paper", 1);
                    } else {
                        SW_regkey.SetValue("a4_paper", 0);
                    }
                } catch (Exception ev) {
                    util.show_and_log("set_registry_values: a4 paper: " + ev.Message);
                }

                try {
                    // Stored as an int, matching the (int) cast in get_font_height; the window
                    // sizes below follow the same rule.
                    SW_regkey.SetValue("font_height", SW_main.font_height);
                } catch (Exception ev) {
                    util.show_and_log("set_registry_values: font_height : " + ev.Message);
                }

                try {
                    if (SW_main.use_exdialog) {
                        SW_regkey.SetValue("use_exdialog", 1);
                    } else {
                        SW_regkey.SetValue("use_exdialog", 0);
                    }
                } catch (Exception ev) {
                    util.show_and_log("set_registry_values: use_exdialog: " + ev.Message);
                }

                try {
                    SW_regkey.SetValue("window_width", SW_main.window_width);
                } catch (Exception ev) {
                    util.show_and_log("set_registry_values: Window_width : " + ev.Message);
                }

                try {
                    SW_regkey.SetValue("window_height", SW_main.window_height);
                } catch (Exception ev) {
                    util.show_and_log("set_registry_values: Window_height : " + ev.Message);
                }

                SW_regkey.Close();
            }
        }


        /// <summary>
        /// Save the display colours
        /// </summary>
        public static void set_colours(global_par gp, data_par q) {
            
            // Follows the same open, create, reopen sequence as set_registry_values, so a first
            // run with no key still ends with a writable key.
            RegistryKey SW_regkey = null;

            try {
               SW_regkey = Registry.CurrentUser.OpenSubKey(String.Format("Software{0}" +
                    "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep), true);
            } catch (Exception ev) {
                util.log_error("set_colours(): OpenSubKey: " + ev.Message);
            }

            // A failure to create the key is shown and logged, and the method goes on to the
            // reopen below.
            if (SW_regkey == null) {
                try {
                    Registry.CurrentUser.CreateSubKey(String.Format("Software{0}" + 
                        "SpinWorks Software",  SW_main.sep)); 

                    Registry.CurrentUser.CreateSubKey(String.Format("Software{0}" +
                        "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep)); 

                } catch (Exception ev) {
                    util.show_and_log("set_colours(): excption creating key: " + ev.Message);
                }
            }

            try {
                SW_regkey = Registry.CurrentUser.OpenSubKey(String.Format("Software{0}" +
                    "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep), true);
            } catch (Exception ev) {
                util.show_and_log("set_colours(): OpenSubKey(2): " + ev.Message);
            }

            // Channels are widened to int before writing, so they are stored as integers;
            // get_colours converts them back with Convert.ToByte. Each colour has its own try, so
            // one failed group does not stop the others.
            try {
                int rval = gp.back_colour.R; SW_regkey.SetValue("back_red", rval);
                int gval = gp.back_colour.G; SW_regkey.SetValue("back_green", gval);
                int bval = gp.back_colour.B; SW_regkey.SetValue("back_blue", bval);
            } catch (Exception ev) {
                util.show_and_log("set_colours(): SetValue_back: " + ev.Message);
            }

            try {
                int rval = gp.spect_colour.R; SW_regkey.SetValue("spect_red", rval);
                int gval = gp.spect_colour.G; SW_regkey.SetValue("spect_green", gval);
                int bval = gp.spect_colour.B; SW_regkey.SetValue("spect_blue", bval);
            } catch (Exception ev) {
                util.show_and_log("set_colours(): SetValue_spect: " + ev.Message);
            }

            try {
                int rval = gp.sim_colour.R; SW_regkey.SetValue("sim_red", rval);
                int gval = gp.sim_colour.G; SW_regkey.SetValue("sim_green", gval);
                int bval = gp.sim_colour.B; SW_regkey.SetValue("sim_blue", bval);
            } catch (Exception ev) {
                util.show_and_log("set_colours(): SetValue_sim: " + ev.Message);
            }

            try {
                int rval = gp.axis_colour.R; SW_regkey.SetValue("axis_red", rval);
                int gval = gp.axis_colour.G; SW_regkey.SetValue("axis_green", gval);
                int bval = gp.axis_colour.B; SW_regkey.SetValue("axis_blue", bval);
            } catch (Exception ev) {
                util.log_error("set_colours(): SetValue_axis: " + ev.Message);
            }

            try {
                int rval = gp.integ_colour.R; SW_regkey.SetValue("integ_red", rval);
                int gval = gp.integ_colour.G; SW_regkey.SetValue("integ_green", gval);
                int bval = gp.integ_colour.B; SW_regkey.SetValue("integ_blue", bval);
            } catch (Exception ev) {
                util.show_and_log("set_colours(): SetValue_integ: " + ev.Message);
            }

            try {
                int rval = gp.cursor_colour.R; SW_regkey.SetValue("cursor_red", rval);
                int gval = gp.cursor_colour.G; SW_regkey.SetValue("cursor_green", gval);
                int bval = gp.cursor_colour.B; SW_regkey.SetValue("cursor_blue", bval);
            } catch (Exception ev) {
                util.show_and_log("set_colours(): SetValue_cursor: " + ev.Message);
            }

            SW_regkey.Close();
        }

        /// <summary>
        /// Fills slots 0 to 7 of the file_path, seq_name and short_text arrays of file_obj, so each
        /// array must hold at least eight entries. Returns 8 on success, or -1 for a null file_obj,
        /// a failed open or a failed read.
        /// </summary>
        public static int get_mru_reg(recent_files file_obj) {
            if (file_obj == null) {
                return -1;
            }

            RegistryKey SW_regkey;

            try {
                SW_regkey = Registry.CurrentUser;
            } catch (Exception ev) {
                util.log_error(ev.Message + " get_mru_reg() getting regkey");
                System.Console.WriteLine(ev.Message + " get_mru_reg() getting regkey");
                return -1;
            }


            int i = 0;

            if (SW_regkey == null) { return -1; }

            try {
                SW_regkey = SW_regkey.OpenSubKey(String.Format("Software{0}" +
                    "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep));
            } catch (Exception ev) {
                util.show_and_log("get_mru_reg: OpenSubKey: " + ev.Message);
                return -1;
            }

            try {
                // A missing entry reads as "??". If the key is absent, OpenSubKey returned null
                // and the first GetValue throws at i = 0, so the method returns -1 without filling
                // any slot.
                for (i = 0; i < 8; i++) {
                    file_obj.file_path[i] =
                        (string)SW_regkey.GetValue(String.Format("mru{0}", i), "??");

                    file_obj.seq_name[i] =
                        (string)SW_regkey.GetValue(String.Format("mru_pp{0}", i), "??");

                    file_obj.short_text[i] =
                        (string)SW_regkey.GetValue(String.Format("mru_title{0}", i), "??");
                }
            } catch (Exception ev) {
                // i names the slot whose read failed; slots before it have already been
                // overwritten in file_obj.
                util.log_error(ev.Message + " get_mru_reg() extracting strings" +
                    String.Format("  i = {0}", i));
                System.Console.WriteLine(ev.Message + " get_mru_reg() extracting strings" +
                    String.Format("  i = {0}\n", i));
                return -1;
            }

            // After a full loop i equals 8, the number of slots filled.
            return i;
        }


        /// <summary>
        /// Writes the first n_files entries of file_obj to the values mru{i}, mru_pp{i} and
        /// mru_title{i}, which are the names get_mru_reg reads back.
        /// </summary>
        public static void write_mru_reg(recent_files file_obj) {

            RegistryKey SW_regkey = null;
            // Holds the three strings of one entry at a time.
            string[] data_strings = new string[3];

            try {
                SW_regkey = Registry.CurrentUser.OpenSubKey(String.Format("Software{0}" +
                    "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep), true);
            } catch (Exception ev) {
                util.show_and_log("write_mru_reg: OpenSubKey: " + ev.Message);
            }

            if (SW_regkey == null) {
                try {
                    Registry.CurrentUser.CreateSubKey(String.Format("Software{0}" +
                        "SpinWorks Software", SW_main.sep));

                    Registry.CurrentUser.CreateSubKey(String.Format("Software{0}" +
                         "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep));
                } catch (Exception ev) {
                    util.show_and_log("write_mru_reg(): Exception creating registry key: " + ev.Message);
                }
            }

            try {
                 SW_regkey = Registry.CurrentUser.OpenSubKey(String.Format("Software{0}" +
                    "SpinWorks Software{1}" + "SpinWorks_4", SW_main.sep, SW_main.sep), true);
            } catch (Exception ev) {
                util.show_and_log("write_mru_reg: OpenSubKey(2): " + ev.Message);
            }

            // Returns without writing when the key still cannot be opened after the create and
            // reopen steps.
            if (SW_regkey == null) {
                util.log_error("write_mru_reg(): null SpinWorks_regkey after final attempt");
                return;
            }

            // Slots at or above n_files are not written, so any values stored there earlier stay
            // in the registry and are still returned by get_mru_reg.
            for (int i = 0; i < file_obj.n_files; i++) {

                // Each entry has its own try, so a failed write is shown and logged and the loop
                // goes on to the next entry.
                try {
                    data_strings[0] = file_obj.file_path[i];
                    data_strings[1] = file_obj.seq_name[i];
                    data_strings[2] = file_obj.short_text[i];

                    // The per-entry log line is written only when SW_main.gp.log_on is set.
                    if (SW_main.gp.log_on) {
                        util.log_error(String.Format("   i = {0}   {1}   {2}   {3}",
                            i, data_strings[0], data_strings[1], data_strings[2]));
                    }
                    // A null string is skipped, leaving the value already stored for that slot
                    // unchanged, so a later get_mru_reg returns the old text, or "??" if none was
                    // ever stored.
                    if (data_strings[0] != null) {
                        SW_regkey.SetValue(String.Format("mru{0}", i), data_strings[0]);
                    }

                    if (data_strings[1] != null) {
                        SW_regkey.SetValue(String.Format("mru_pp{0}", i), data_strings[1]);
                    }

                    if (data_strings[2] != null) {
                        SW_regkey.SetValue(String.Format("mru_title{0}", i), data_strings[2]);
                    }
                } catch (Exception ev) {
                    util.show_and_log("write_mru_reg: SetValue: " + ev.Message);
                }
            }

        }

    }
}
