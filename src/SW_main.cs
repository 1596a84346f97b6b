/*
 * Declares the state of the program's main window, a partial Form subclass. It holds fields for
 * mouse tracking and drag flags, drawing surfaces, pens and fonts, parameter objects, cursor and
 * row, column and plane indices, and a workspace array with its active index. It also sets fixed
 * limits as constants and declares the designer-built menus, tool strip, status strip, buttons and
 * scroll bar. Static fields are shared by every instance of the form and reachable through the
 * class name from any class, while instance fields belong to one window. Apart from the constants
 * no field has an initializer, so until assigned references are null, numbers are zero and flags
 * are false.
 */
namespace SpinWorks
{
    #region using directives

    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.Win32;

    #endregion
    public partial class SW_main : Form
    {
        #region variable declarations
        /// <summary>
        /// A const string is copied into each referencing call site at compile time, so another
        /// assembly that reads it keeps the text it was built with until that assembly is rebuilt.
        /// </summary>
        public const string version = "SpinWorks SpinWorks 4.1  (OpenSUSE MD build) (2014/11/01) ";
        /// <summary>
        /// The previous mouse position is static, so it lives beyond any single mouse event and is
        /// shared by every window. Both values are 0 until assigned, so a movement delta taken
        /// before the first assignment is measured from (0,0).
        /// </summary>
        private static int old_mouse_x;
        private static int old_mouse_y;
        /// <summary>
        /// This pair is kept apart from old_mouse_x and old_mouse_y, so a press point can stay
        /// fixed while the previous-position pair keeps changing. Both are 0 until assigned.
        /// </summary>
        private static int mouse_down_x;
        private static int mouse_down_y;
        /// <summary>
        /// These four flags are independent bools, all false by default. Nothing in their types
        /// stops more than one being true at once, so code that treats them as exclusive modes has
        /// to clear the others itself.
        /// </summary>
        private static bool mouse_down;
        private static bool move_expt;
        private static bool move_calc;
        private static bool drag_zoom;
        /// <summary>
        /// Null until created. A single ToolTip component keeps separate text for each control it
        /// is given, so one instance can serve many controls.
        /// </summary>
        private ToolTip tooltip;
        /// <summary>
        /// Public and static, so one Bitmap is shared by every SW_main and can be replaced from any
        /// class. A Graphics obtained from an image keeps drawing into that image, so replacing
        /// this field does not redirect a Graphics made from the old bitmap.
        /// </summary>
        public static  Bitmap bitmap;
        /// <summary>
        /// Unlike the static bitmap, these are instance fields, so two SW_main windows would each
        /// hold their own Graphics objects while sharing one bitmap. Graphics wraps a native GDI+
        /// resource and implements IDisposable.
        /// </summary>
        private System.Drawing.Graphics grBm;
        private System.Drawing.Graphics gr;
        /// <summary>
        /// Pen and Font are IDisposable GDI+ objects. Being static, these two are shared by all
        /// windows and are null until assigned.
        /// </summary>
        private static Pen mouse_pen;
        private static Font mouse_font;
        /// <summary>
        /// Public static integers, 0 until assigned. They are plain fields with no link to
        /// StatusStripProgressBar, so setting them does not by itself change the bar.
        /// </summary>
        public static int status_bar_maximum;
        public static int status_bar_step;
        /// <summary>
        /// gp and sp are static and so shared by every window, while the six data_par fields below
        /// are held per window. All of them are null until assigned.
        /// </summary>
        public static global_par gp;
        public static sim_par sp;
        /// <summary>
        /// There are six data_par references in three pairs: p and q, then an _f2 pair and an _f1
        /// pair. They are separate fields, so assigning one leaves the others untouched. If two
        /// fields point to the same object, a change made through one is seen through the other.
        /// </summary>
        public data_par p;
        public data_par q;
        public data_par p_f2;
        public data_par q_f2;
        public data_par p_f1;
        public data_par q_f1;
        /// <summary>
        /// Public static cursor coordinates, declared as x1, x2, y1, y2, so any class can read or
        /// move them. All four are 0 until assigned, which places both cursors at the same point.
        /// </summary>
        public static int cursor1_x;
        public static int cursor2_x;
        public static int cursor1_y;
        public static int cursor2_y;
        /// <summary>
        /// Static, so every window sees the same object; null until assigned.
        /// </summary>
        public static ovl_2D second_2D;
        /// <summary>
        /// Public static indices, 0 until assigned. Nothing here bounds them, so any reader that
        /// uses them to index an array has to check the range itself.
        /// </summary>
        public static int current_row;
        public static int current_column;
        public static int current_plane;
        /// <summary>
        /// ws is a static array shared by all windows, while active_ws is an instance field, so two
        /// windows could select different entries of one array. ws is null until allocated, and a
        /// valid index runs from 0 to ws.Length - 1.
        /// </summary>
        public static WorkSpace[] ws;
        public int active_ws;
        /// <summary>
        /// Static, so one recent_files object is shared across all windows; null until assigned.
        /// </summary>
        public static recent_files file_obj;
        /// <summary>
        /// stack_dlg belongs to one window while integ_dialog is static. A modeless Form is
        /// disposed when it closes, so after that the field still refers to the disposed object
        /// unless it is set back to null.
        /// </summary>
        private StackDialog stack_dlg;
        private static IntegDialog integ_dialog;
        /// <summary>
        /// 0.0 until assigned. Double arithmetic does not throw, so dividing by this value before
        /// it is set yields infinity or NaN rather than an exception.
        /// </summary>
        public static double spect_scale;
        /// <summary>
        /// This is a public static delegate field, not an event, so any class can replace every
        /// handler with = or invoke it directly. With no handler attached it is null, and invoking
        /// it then throws NullReferenceException.
        /// </summary>
        public static EventHandler scaled;
        /// <summary>
        /// Null until assigned, so a reader must handle the unset case before using string members.
        /// </summary>
        public static string command_line;
        /// <summary>
        /// A NumberFormatInfo fixes the decimal and group separators. When passed to Parse or
        /// ToString, it makes numeric text independent of the user's regional settings, so "1.5"
        /// reads as one and a half even where the local decimal mark is a comma. While this field
        /// is null, passing it as the provider makes those calls fall back to the current culture.
        /// </summary>
        public static System.Globalization.NumberFormatInfo num_format;
        /// <summary>
        /// Null until assigned; a path built on it before then would start from an empty or null
        /// base.
        /// </summary>
        public static string base_folder;
        /// <summary>
        /// Like version, these public constants are copied into referencing code at compile time.
        /// Changing one therefore needs every dependent assembly rebuilt to take effect there.
        /// </summary>
        public const int MAX_TRACES = 1024;
        public const int MAX_INTEGRALS = 1024;
        public const int MAX_BOXES = 32;
        public const int MAX_LEVELS = 16;
        /// <summary>
        /// The seven WS buttons and seven Dual_WS menu items declared below match this value one
        /// for one. Their count is not derived from the constant, so changing it leaves those
        /// controls as they are.
        /// </summary>
        public const int MAX_WS = 7;
        /// <summary>
        /// A static long, 0 until assigned. Reads and writes of a 64-bit field are not guaranteed
        /// atomic in a 32-bit process.
        /// </summary>
        public static long start;
        #endregion

        #region Designer generated code
		/// <summary>
		/// Required designer variable.
		/// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Panel keeps DoubleBuffered off by default, and that property is protected, so this form
        /// cannot switch it on for this field directly.
        /// </summary>
        private System.Windows.Forms.Panel DrawingPanel;
        /// <summary>
        /// Only StatusStripProgressBar, StatusStripLabel2 and StatusStripLabel3 among the status
        /// strip's items are public. Through an SW_main reference, other classes can therefore
        /// update just those three.
        /// </summary>
        private System.Windows.Forms.StatusStrip StatusStrip;
        private System.Windows.Forms.MenuStrip MenuStrip;
        /// <summary>
        /// File menu items run from open and read through save, print, page setup and exit. The
        /// separators between them exist only to split groups, and their numbered names carry no
        /// order.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem MenuFile;
        private System.Windows.Forms.ToolStripMenuItem MenuFileOpen;
        private System.Windows.Forms.ToolStripMenuItem MenuFileExit;
        private System.Windows.Forms.ToolStripMenuItem MenuEdit;
        /// <summary>
        /// The standard buttons from new through help are ToolStripItems, not Controls. They have
        /// no window handle of their own and are not in the form's Controls collection, so looking
        /// them up has to go through ToolStrip.Items.
        /// </summary>
        private System.Windows.Forms.ToolStrip ToolStrip;
        private System.Windows.Forms.ToolStripButton newToolStripButton;
        private System.Windows.Forms.ToolStripButton openToolStripButton;
        private System.Windows.Forms.ToolStripButton saveToolStripButton;
        private System.Windows.Forms.ToolStripButton printToolStripButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator;
        private System.Windows.Forms.ToolStripButton cutToolStripButton;
        private System.Windows.Forms.ToolStripButton copyToolStripButton;
        private System.Windows.Forms.ToolStripButton pasteToolStripButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton helpToolStripButton;
        private System.Windows.Forms.ToolStripMenuItem MenuFileReadF1;
        private System.Windows.Forms.ToolStripMenuItem MenuFileReadF2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem MenuFileSave;
        private System.Windows.Forms.ToolStripMenuItem MenuFileSaveAs;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        /// <summary>
        /// From FullButton down to ProcessButton these are ordinary Button controls, not tool strip
        /// items. Each one sits in a Controls collection and has its own window handle.
        /// </summary>
        private System.Windows.Forms.Button FullButton;
        private System.Windows.Forms.Button ZoomButton;
        private System.Windows.Forms.Button LastButton;
        private System.Windows.Forms.Button Display2D_Button;
        private System.Windows.Forms.Button PosOnlyButton;
        private System.Windows.Forms.Button ContourButton;
        private System.Windows.Forms.Button ColButton;
        private System.Windows.Forms.Button ClearButton;
        private System.Windows.Forms.Button BL_PointButton;
        private System.Windows.Forms.Button CalButton;
        private System.Windows.Forms.Button IntegrateButton;
        private System.Windows.Forms.Button PhaseButton;
        private System.Windows.Forms.Button SoftButton1;
        private System.Windows.Forms.Button SoftButton2;
        private System.Windows.Forms.Button SoftButton3;
        private System.Windows.Forms.Button SoftButton4;
        private System.Windows.Forms.Button SoftButton5;
        private System.Windows.Forms.Button SoftButton6;
        private System.Windows.Forms.Button EditParButton;
        private System.Windows.Forms.Button ProcessButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        /// <summary>
        /// Each of these four tool strip items hosts a ComboBox. SelectedIndex is -1 while nothing
        /// is chosen, so code reading a selection before one is made must handle that value.
        /// </summary>
        private System.Windows.Forms.ToolStripComboBox F2_trace;
        private System.Windows.Forms.ToolStripComboBox F1_trace;
        private System.Windows.Forms.ToolStripComboBox toolBarPhasing;
        private System.Windows.Forms.ToolStripComboBox toolBarWindow;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        /// <summary>
        /// These text boxes hold strings only. Reading a number from LB_textbox or GB_textbox needs
        /// a parse that can fail on empty or malformed text.
        /// </summary>
        private System.Windows.Forms.ToolStripTextBox LB_textbox;
        private System.Windows.Forms.ToolStripTextBox GB_textbox;
        private System.Windows.Forms.ToolStripLabel toolStrip_LB_label;
        private System.Windows.Forms.ToolStripLabel toolStrip_GF_label;
        /// <summary>
        /// These are the top-level menu headers; each submenu's items are the fields that follow,
        /// grouped by their Menu prefix.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem OptionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem spinSystemToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem simulationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem processingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPick_PickPeaks;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dataFormatToolStripMenuItem1;
        /// <summary>
        /// Format choices are spread over several fields here and further down, among them JDX,
        /// NMRPipe, CDFF and 3D. ToolStripMenuItem.Checked is not mutually exclusive, so keeping
        /// just one format checked is up to the code that sets it.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem MenuOptionsDataFormatBruker;
        private System.Windows.Forms.ToolStripMenuItem MenuOptionsDataFormatVNMR;
        private System.Windows.Forms.ToolStripMenuItem MenuOptionsDataFormatJEOL;
        private System.Windows.Forms.ToolStripMenuItem MenuOptionsDataFormatTECMAG;
        private System.Windows.Forms.ToolStripMenuItem ROIToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripMenuItem MenuOptionsDataFormat1D;
        private System.Windows.Forms.ToolStripMenuItem MenuOptionsDataFormat2D;
        private System.Windows.Forms.ToolStripMenuItem MenuEditProcessingParameters;
        private System.Windows.Forms.ToolStripMenuItem MenuEditPlotOptions;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        /// <summary>
        /// Two clipboard copy items exist, this one and MenuEditCopyMFtoClipboardWin32 further
        /// down. They are separate fields, each with its own Click handling.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem MenuEditCopyMFtoClipboard;
        private System.Windows.Forms.ToolStripMenuItem copyMetaFileToFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripMenuItem editHOGWASHParametersToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripMenuItem editStartupOptionsToolStripMenuItem;
        private System.Windows.Forms.Button ExptPlusButton;
        private System.Windows.Forms.Button ExptMinusButton;
        private System.Windows.Forms.Button SimPlusButton;
        private System.Windows.Forms.Button SimMinusButton;
        private System.Windows.Forms.Button NextButton;
        private System.Windows.Forms.Button PrevButton;
        private System.Windows.Forms.Button ExpandButton;
        private System.Windows.Forms.Button ShrinkButton;
        /// <summary>
        /// With HScrollBar defaults (Minimum 0, Maximum 100, LargeChange 10), user interaction can
        /// reach at most Maximum - LargeChange + 1, here 91. Only code that sets Value directly can
        /// reach 100.
        /// </summary>
        private System.Windows.Forms.HScrollBar ScrollBar;
        private System.Windows.Forms.ToolStripMenuItem MenuHelpAbout;
        private System.Windows.Forms.ToolStripMenuItem MenuHelpViewManual;
        private System.Windows.Forms.ToolStripMenuItem MenuFilePrint;
        private System.Windows.Forms.ToolStripMenuItem MenuFilePrintPreview;
        private System.Windows.Forms.ToolStripMenuItem MenuFilePageSetup;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
        private System.Windows.Forms.ToolStripMenuItem MenuViewRotate2D;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
        private System.Windows.Forms.ToolStripMenuItem MenuViewSetFixedLimits;
        private System.Windows.Forms.ToolStripMenuItem MenuViewSetFixedScale;
        private System.Windows.Forms.ToolStripMenuItem MenuViewDefineROI;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator13;
        private System.Windows.Forms.ToolStripMenuItem MenuViewShowSimulated;
        private System.Windows.Forms.ToolStripMenuItem MenuROI_1;
        private System.Windows.Forms.ToolStripMenuItem MenuROI_2;
        private System.Windows.Forms.ToolStripMenuItem MenuROI_3;
        /// <summary>
        /// StatusStripLabel1, StatusStripLabel4 and StatusStripLabel5 are private, unlike labels 2
        /// and 3 just below.
        /// </summary>
        private System.Windows.Forms.ToolStripStatusLabel StatusStripLabel1;
        /// <summary>
        /// Setting Value outside Minimum to Maximum throws ArgumentOutOfRangeException. PerformStep
        /// adds Step and stops at Maximum, so with Maximum 100 and Step 30 the values run 30, 60,
        /// 90, 100.
        /// </summary>
        public System.Windows.Forms.ToolStripProgressBar StatusStripProgressBar;
        public System.Windows.Forms.ToolStripStatusLabel StatusStripLabel2;
        public System.Windows.Forms.ToolStripStatusLabel StatusStripLabel3;
        private System.Windows.Forms.ToolStripMenuItem MenuOptionsDataFormatJDX;
        private System.Windows.Forms.ToolStripMenuItem MenuFileSaveColumns;
        private System.Windows.Forms.ToolStripMenuItem MenuFileSaveRows;
        private System.Windows.Forms.ToolStripMenuItem MenuOptionsSetStartUpOptions;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPickPP;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPickClear;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPickClearRegion;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPickList;
        /// <summary>
        /// Interpolation, sign and units are each set through separate items below. The pos-only,
        /// neg-only and pos-neg choices, and the ppm and Hz choices, are independent Checked flags
        /// with no grouping built into the type.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPickInterpolation;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPickSign;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPickUnits;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPickCalibrate;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPickPosOnly;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPickNegOnly;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPickPPM;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPickHz;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator14;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator15;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator17;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPickPosNeg;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator16;
        /// <summary>
        /// Processing items, running from the plain transforms through the 2D, baseline, reference
        /// and array operations. Each is its own field, so adding an operation means a new item
        /// here and its own handler.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingFT;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingWFT;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingWFTPH;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing2D;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing2D_Sym;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing2DSmooth;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing2D_BC_F2;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing2D_BC_F1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator18;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator19;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing2D_DC_F2;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing2D_DC_F1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator20;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing2D_HW_F1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator21;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing2D_F2Proj;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing2D_F1Proj;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator22;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator23;
        /// <summary>
        /// This is the auto-reference submenu, with one item per nucleus and solvent pair and a
        /// homonuclear entry, split into groups by separators.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingAutoRef;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingAutoRef13C_CDCl3;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingAutoRef13C_D2O_TSP;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingAutoRef13C_D2O_DSS;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingAutoRef13C_Acetone;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingAutoRef13C_DMSO;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingAutoRef13C_Benzene;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator24;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingAutoRef15N_D2O;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator25;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingAutoRef_Homonuclear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator26;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingDriftCorrect;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingABS_LS;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingClearPoints;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingFABS;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingReverse1D;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingHOGWASH;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator27;
        /// <summary>
        /// These text boxes are hosted inside a menu. As with the tool strip text boxes, they hold
        /// text only, so a numeric value has to be parsed, and empty text is the first case to
        /// handle.
        /// </summary>
        private System.Windows.Forms.ToolStripTextBox MenuPeakPick_MI_TextBox;
        private System.Windows.Forms.ToolStripTextBox MenuPeakPick_PC_TextBox;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator28;
        private System.Windows.Forms.ToolStripMenuItem MenuFileSaveProcessed;
        private System.Windows.Forms.ToolStripMenuItem MenuFileReadProcessed;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator29;
        private System.Windows.Forms.ToolStripMenuItem MenuFileDeleteProcessed;
        private System.Windows.Forms.ToolStripMenuItem MenuEditPlotTitle;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator30;
        private System.Windows.Forms.ToolStripMenuItem MenuViewCopyToInset;
        private System.Windows.Forms.ToolStripMenuItem MenuView_5HzCm;
        private System.Windows.Forms.ToolStripMenuItem MenuView_10HzCm;
        private System.Windows.Forms.ToolStripMenuItem MenuView_20HzCm;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator31;
        private System.Windows.Forms.ToolStripMenuItem MenuView_0p1ppmCM;
        private System.Windows.Forms.ToolStripMenuItem MenuView_1ppmCM;
        private System.Windows.Forms.ToolStripMenuItem MenuView_5ppmCM;
        private System.Windows.Forms.ToolStripMenuItem MenuView_10ppmCM;
        private System.Windows.Forms.ToolStripMenuItem MenuViewProtonSurvey;
        private System.Windows.Forms.ToolStripMenuItem MenuViewCarbonSurvey;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator32;
        private System.Windows.Forms.ToolStripMenuItem MenuROI_Define;
        private System.Windows.Forms.ToolStripMenuItem MenuViewCopyExpt;
        private System.Windows.Forms.ToolStripMenuItem MenuViewCopySimulated;
        private System.Windows.Forms.ToolStripMenuItem MenuViewDeleteTrace;
        private System.Windows.Forms.ToolStripMenuItem MenuViewDeleteTraces;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator33;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator34;
        private System.Windows.Forms.ToolStripMenuItem MenuViewStackProperties;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator35;
        private System.Windows.Forms.ToolStripMenuItem MenuViewTrackingCursor;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator36;
        /// <summary>
        /// Submenu whose DropDownItems can be filled at run time. The static file_obj field above
        /// is declared alongside it.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem MenuFileRecentDataSets;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator37;
        private System.Windows.Forms.ToolStripMenuItem MenuViewF2Units;
        private System.Windows.Forms.ToolStripMenuItem MenuViewF1Units;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator38;
        private System.Windows.Forms.ToolStripMenuItem MenuEditCopyMFtoClipboardWin32;
        private System.Windows.Forms.ToolStripMenuItem MenuHelpViewManual_doc;
        private System.Windows.Forms.ToolStripMenuItem MenuSpinSystemEditShifts;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator39;
        private System.Windows.Forms.ToolStripMenuItem MenuSpinSystemEditJ;
        private System.Windows.Forms.ToolStripMenuItem MenuSpinSystemEditD;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingProcessArrayVarian;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator40;
        private System.Windows.Forms.ToolStripStatusLabel StatusStripLabel4;
        private System.Windows.Forms.ToolStripMenuItem MenuViewShowSpectrum;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator41;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingTest;
        private System.Windows.Forms.ToolStripMenuItem MenuSpinSystemEditOptions;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator42;
        private System.Windows.Forms.ToolStripMenuItem MenuSimulationRunNUMMRIT;
        private System.Windows.Forms.ToolStripMenuItem MenuSimulationRunDNMR3;
        private System.Windows.Forms.ToolStripMenuItem MenuSimulationRunMexico;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator44;
        private System.Windows.Forms.ToolStripMenuItem MenuSimulationListOutput;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator45;
        private System.Windows.Forms.ToolStripMenuItem MenuSimulationLoadOptimized;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator46;
        private System.Windows.Forms.ToolStripMenuItem MenuFileSaveAssigned;
        private System.Windows.Forms.ToolStripMenuItem MenuFileReadAssigned;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator47;
        private System.Windows.Forms.ToolStripMenuItem MenuSimulationAutoAssignRegion;
        private System.Windows.Forms.ToolStripMenuItem MenuSimulationDeleteAssignedInRegion;
        private System.Windows.Forms.ToolStripMenuItem MenuFileSaveSpinSystem;
        private System.Windows.Forms.ToolStripMenuItem MenuFileReadSpinSystem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator48;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator49;
        private System.Windows.Forms.ToolStripMenuItem MenuSpinSystemClear;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingMQ_Toolbox;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator50;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingMQShear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator51;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingSubtractTrace2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator52;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingConvertField;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator53;
        private System.Windows.Forms.Button SimButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator54;
        private System.Windows.Forms.ToolStripMenuItem MenuSimulationCalc_RMS;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator55;
        private System.Windows.Forms.ToolStripMenuItem MenuViewAddSimToStack;
        private System.Windows.Forms.ToolStripMenuItem MenuViewCopySimToExpt;
        private System.Windows.Forms.ToolStripMenuItem MenuViewPeaksAndMatch;
        private System.Windows.Forms.ToolStripMenuItem MenuViewCommandLine;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingFID_Math;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator56;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator57;
        private System.Windows.Forms.ToolStripButton toolBar_minus_exno;
        private System.Windows.Forms.ToolStripButton toolBar_plus_exno;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator58;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator59;
        private System.Windows.Forms.ToolStripMenuItem MenuFileReadSimpsonFID;
        private System.Windows.Forms.ToolStripMenuItem MenuFileReadSimpsonSpectrum;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator60;
        private System.Windows.Forms.ToolStripMenuItem MenuViewCopyExptToSim;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator61;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPick_Load_2D;
        private System.Windows.Forms.ToolStripStatusLabel StatusStripLabel5;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingTest2;
        /// <summary>
        /// A workspace can be chosen through this combo box, through the seven WS buttons and
        /// through the Dual_WS items. These are three separate sets of controls, and nothing in
        /// their declarations keeps them in step.
        /// </summary>
        private System.Windows.Forms.ToolStripComboBox ToolBarWorkSpace;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator62;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing2D_ClearImag;
        private System.Windows.Forms.ToolStripMenuItem MenuViewAddSimToExpt;
        private System.Windows.Forms.ToolStripMenuItem MenuViewShowIntegrals;
        private System.Windows.Forms.ToolStripMenuItem MenuEditPasteStructure;
        private System.Windows.Forms.ToolStripMenuItem MenuEditDisplayColours;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator63;
        private System.Windows.Forms.ToolStripMenuItem MenuEditRestoreColours;
        private System.Windows.Forms.ToolStripMenuItem MenuEditSetStoredColourPreferences;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator64;
        private System.Windows.Forms.ToolStripMenuItem MenuFileDumpXY;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator65;
        private System.Windows.Forms.ToolStripMenuItem MenuOptionsDataFormatNMRPipe;
        private System.Windows.Forms.ToolStripMenuItem MenuOptionsDataFormat3D;
        /// <summary>
        /// The simulation-mode items NUMMRIT, DNMR and DECON are independent menu items. As with
        /// the data formats, a single checked mode is not enforced by the control type.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem simulationModeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem MenuSimulationNUMMRIT;
        private System.Windows.Forms.ToolStripMenuItem MenuSimulationDNMR;
        private System.Windows.Forms.ToolStripMenuItem MenuSimulationDECON;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator66;
        private System.Windows.Forms.ToolStripMenuItem MenuSimulationEditDecon;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator43;
        private System.Windows.Forms.ToolStripMenuItem MenuSimulationCopyPicked;
        private System.Windows.Forms.ToolStripMenuItem MenuSimulationRunDeconvolution;
        private System.Windows.Forms.ToolStripMenuItem MenuSimulationDeconPanel;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingHT;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator67;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingHT_F2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator68;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingHT_F1;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPickF2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator70;
        private System.Windows.Forms.ToolStripMenuItem MenuViewDSSH;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator69;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator71;
        private System.Windows.Forms.ToolStripMenuItem MenuView_UserDefinedScale;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPickLoad_1D;
        private System.Windows.Forms.ToolStripMenuItem MenuViewOverlay2D;
        private System.Windows.Forms.ToolStripMenuItem MenuOptionsLogOn;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator72;
        private System.Windows.Forms.ToolStripMenuItem MenuOptionsClearLogFile;
        private System.Windows.Forms.ToolStripMenuItem dContourSpacingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem MenuViewContoursLog;
        private System.Windows.Forms.ToolStripMenuItem MenuViewContoursLinear;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingABS_Spline;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing_2D_F2_Sum;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing_2D_F1_Sum;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingAddTrace2;
        /// <summary>
        /// There is one Dual_WS item per workspace, seven in all, matching MAX_WS and the WS
        /// buttons.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem MenuViewDual_2D_SubMenu;
        private System.Windows.Forms.ToolStripMenuItem Dual_WS1;
        private System.Windows.Forms.ToolStripMenuItem Dual_WS2;
        private System.Windows.Forms.ToolStripMenuItem Dual_WS3;
        private System.Windows.Forms.ToolStripMenuItem Dual_WS4;
        private System.Windows.Forms.ToolStripMenuItem Dual_WS5;
        private System.Windows.Forms.ToolStripMenuItem Dual_WS6;
        private System.Windows.Forms.ToolStripMenuItem Dual_WS7;
        private System.Windows.Forms.ToolStripMenuItem MenuOptionsDataFormatCDFF;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingProcessArrayBruker;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingABC_Series;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingLS_BaselineCorrectArray;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingSplineBaselineCorrectArray;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing2DTiltJres;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator73;
        private System.Windows.Forms.ToolStripMenuItem MenuEditBinningParameters;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPickBinData;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator74;
        private System.Windows.Forms.ToolStripMenuItem MenuViewFID_Display;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator75;
        /// <summary>
        /// The 3D processing items are declared as separate fields for each axis and plane
        /// operation. The plane minus and plus buttons further down are ToolStripButtons beside the
        /// static current_plane index.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing3D;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing3D_ProcessXY;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing3D_ProcessXZ;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing3D_ProcessZ;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing3D_ProcessY;
        private System.Windows.Forms.ToolStripButton toolStripPlaneMinus;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator77;
        private System.Windows.Forms.ToolStripButton toolStripPlanePlus;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator76;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator78;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator79;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing_3D_BC_PlanesDirect;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing3D_BC_PlanesIndirect;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator80;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing3D_Free_rri;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing3D_Free_Planes;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing3D_FirstXY_Plane;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing3D_FirstXZ_Plane;
        private System.Windows.Forms.ToolStripMenuItem MenuView_3D_XY;
        private System.Windows.Forms.ToolStripMenuItem MenuView_3D_XZ;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator81;
        /// <summary>
        /// ToolStripButton.CheckOnClick is off by default, so these seven buttons do not toggle
        /// their Checked state when clicked unless configured to.
        /// </summary>
        private System.Windows.Forms.ToolStripButton WS1_Button;
        private System.Windows.Forms.ToolStripButton WS2_Button;
        private System.Windows.Forms.ToolStripButton WS3_Button;
        private System.Windows.Forms.ToolStripButton WS4_Button;
        private System.Windows.Forms.ToolStripButton WS5_Button;
        private System.Windows.Forms.ToolStripButton WS6_Button;
        private System.Windows.Forms.ToolStripButton WS7_Button;
        private System.Windows.Forms.ToolStripMenuItem MenuViewContoursCoarse;
        private System.Windows.Forms.ToolStripMenuItem MenuViewContoursFine;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator82;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing3D_HilbertDirect;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing3D_HilbertIndirect;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing3D_PhasePlanesDirect;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing3D_PhasePlanesIndirect;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator83;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator84;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessing3D_AutoReference;
        private System.Windows.Forms.ToolStripMenuItem Reference3D_15N_D2O;
        private System.Windows.Forms.ToolStripMenuItem Reference3D_13C_D2O;
        private System.Windows.Forms.ToolStripMenuItem Reference3D_Homonuclear;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPickDigits;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingBrukerExNo;
        private System.Windows.Forms.ToolStripMenuItem MenuViewCopyExNoToStack;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPickDigitsIntegrals;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator85;
        /// <summary>
        /// Checked on a ToolStripMenuItem is only a flag. A view option such as this shows no
        /// change until the code that draws reads it.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem MenuViewShowZeroLine;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPickListIntegrals;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPick_IntegrateStack;
        private System.Windows.Forms.ToolStripMenuItem MenuOptionsDataFormatMagritek;
        private System.Windows.Forms.ToolStripMenuItem MenuProcessingAutoBaseline_Series;
        private System.Windows.Forms.ToolStripMenuItem MenuPeakPickBinArray;
        /// <summary>
        /// VResetButton is the last ordinary Button declared, separate from the tool strip items.
        /// </summary>
        private System.Windows.Forms.Button VResetButton;
        #endregion

   }

}
