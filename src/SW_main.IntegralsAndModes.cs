/*
 * Manages the main form's integral regions and the button and toolbar layout for each data mode.
 * For each integral, stored frequency limits are converted to point indices, and its value is
 * recomputed in one of two ways. In 1D, data points are summed with a per-integral bias and a
 * linear slope correction. In 2D, the work goes to util_2D.integ_2D. Each integral keeps a raw
 * value and a value divided by the first integral's result. The integration dialog's events change
 * the bias and slope live, add 2D regions from the cross-hairs, and save on close; set1D, set2D
 * and set3D rebuild buttons, status text and tooltips for q.data_mode 0, 1 or 2.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SpinWorks {
public partial class SW_main : System.Windows.Forms.Form
{
		/// <summary>
		/// Loads the saved integrals and recomputes every value, taking the 2D path when
		/// gp.display_mode is 1 and the 1D path otherwise. A point conversion error returns at
		/// once, so later integrals keep whatever values they had and the panel is not invalidated.
		/// </summary>
		private void integ_read_event(object sender, System.EventArgs e) 
		{
			if (gp.display_mode == 1)
			{
			  // The loop bound gp.n_integrals is read only after this call, so the recompute
			  // covers whatever entries the read leaves in gp.
			  file_util.read_2D_integ(gp, q);
			  int a,b,c,d,j;
			  for (j=0; j<gp.n_integrals; j++)
			  {
				try 
				{
				   // A frequency maps to a point as (offset - freq) / hzperpt, rounded by
				   // Convert.ToInt32. For example, offset 5000, start 4000 and hzperpt 0.5 give
				   // point 2000. Indices c and d do the same on the indirect axis using q_f1.
				   a = Convert.ToInt32((q.offset - gp.integrals[j].start)/q.hzperpt) ;
				   b = Convert.ToInt32((q.offset - gp.integrals[j].end)/q.hzperpt);
				   c = Convert.ToInt32((q_f1.offset - gp.integrals[j].start_f1)/q_f1.hzperpt) ;
				   d = Convert.ToInt32((q_f1.offset - gp.integrals[j].end_f1)/q_f1.hzperpt);
				}
			    catch (Exception ce) {
				util.show_and_log ("integ_read_event(): point conversion error", ce.Message);
			  	return;
				}

			    double int_val = util_2D.integ_2D(a,b,c,d, gp, q, q_f1);

			    // The first integral's value becomes the 2D reference, so its own scaled value is
			    // 1 and the others are ratios to it.
			    if (j == 0) {gp.integ_scale_2D = int_val;}
			    gp.integrals[j].value = int_val;
			    gp.integrals[j].scaled = int_val/gp.integ_scale_2D; 
			  }
			}
			else
			{
				// This branch repeats the 1D computation in load_1D_integ, except that it returns
				// on error instead of breaking, and it invalidates the panel afterwards.
				file_util.read_1D_integ(gp, q);
				for (int j=0; j<gp.n_integrals; j++)
				{	
				double integ_sum = 0.0;
				  int a,b;
				  try 
				  { 
				  a = Convert.ToInt32((q.offset - gp.integrals[j].start)/q.hzperpt) ;
				  b = Convert.ToInt32((q.offset - gp.integrals[j].end)/q.hzperpt);
				  }
			      catch (Exception fe) {
				     util.show_and_log ("integ_read_event(): point conversion error (2)", fe.Message);
			  	  return;
				  }

				  // The sum runs from a to b inclusive, so a region with a > b adds nothing and
				  // gives 0.
				  for (int k=a; k<=b; k++)
				  {
				     // Each point adds the integral's constant bias plus a ramp that starts at
				     // zero on point a. For example, with a = 100, b = 102, bias 1 and slope 0.5,
				     // the correction terms are 1 + 1.5 + 2 = 4.5 on top of the three data values.
				     integ_sum = integ_sum + gp.data_array[k] + gp.integrals[j].bias + gp.integrals[j].slope*(k - a);
				  }

			      // The first 1D integral sets gp.integ_cal, which is the divisor for every scaled
			      // value in this pass.
			      if (j == 0) {gp.integ_cal = integ_sum;}
			      gp.integrals[j].value = integ_sum;
			      gp.integrals[j].scaled = integ_sum/gp.integ_cal; 
			  }
			}

			DrawingPanel.Invalidate();

		}

		/// <summary>
		/// Recomputes the 1D integrals without redrawing. On a conversion error it uses break
		/// rather than return, so the remaining integrals keep the values they were read with.
		/// </summary>
		private void load_1D_integ() 
		{
		  file_util.read_1D_integ(gp, q);
		  for (int j=0; j<gp.n_integrals; j++)
		  {	
			   double integ_sum = 0.0;
			   int a,b;
			   try 
			   { 
			   a = Convert.ToInt32((q.offset - gp.integrals[j].start)/q.hzperpt) ;
			   b = Convert.ToInt32((q.offset - gp.integrals[j].end)/q.hzperpt);
			   }
			   catch (Exception e) {
			       util.show_and_log ("load_1D_integ(): point conversion error", e.Message);
			       break;
			   }

			   for (int k=a; k<=b; k++)
			   {
			      integ_sum = integ_sum + gp.data_array[k] + gp.integrals[j].bias + gp.integrals[j].slope*(k - a);
			   }

			   if (j == 0) {gp.integ_cal = integ_sum;}
			   gp.integrals[j].value = integ_sum;
			   gp.integrals[j].scaled = integ_sum/gp.integ_cal; 
		  }	
		}

		/// <summary>
		/// Handles a bias change from the IntegDialog. The sender must be that dialog, or the cast
		/// throws. Nothing changes when no integral is selected, for example after
		/// integ_close_event sets current_integral to -1.
		/// </summary>
		private void bias_changed_event(object sender, System.EventArgs e)
		{
			if ((gp.current_integral < 0) || 
			    (gp.current_integral >= gp.n_integrals)) {return;}

            IntegDialog  localdialog = (IntegDialog)sender;
			// The new bias is an offset from the stored base gp.current_bias, not an increment.
			// For example, dialog bias 3, sensitivity 0.1 and current_bias 2 give a bias of 2.3.
			gp.integrals[gp.current_integral].bias  = 
			  localdialog.bias * localdialog.bias_sensitivity + gp.current_bias; 

			fast_1D_redraw();
			return;
		}


		/// <summary>
		/// Handles a slope change the same way as bias_changed_event, with the same guard on the
		/// selected integral.
		/// </summary>
		private void slope_changed_event(object sender, System.EventArgs e)
		{
			if ((gp.current_integral < 0) || 
			    (gp.current_integral >= gp.n_integrals)) {return;}

            IntegDialog  localdialog = (IntegDialog)sender;
			// The slope is rebuilt from gp.current_slope plus the scaled dialog value, so repeated
			// events do not add up.
			gp.integrals[gp.current_integral].slope = 
			  localdialog.slope * localdialog.slope_sensitivity + gp.current_slope; 

			fast_1D_redraw();
			return;
		}


		/// <summary>
		/// Adds one 2D integral from the region between two cross-hairs and appends it at index
		/// gp.n_integrals. The label is taken from the dialog that sent the event.
		/// </summary>
		private void integ_2D_event(object sender, System.EventArgs e) 
		{
			// A cursor_flag of 2 means both cross-hairs are set. Otherwise the user gets an error
			// box and nothing is added.
			if (gp.cursor_flag != 2) 
			{
				System.Windows.Forms.MessageBox.Show(
				"Please define region with two cross-hairs first", 
				"SpinWorks 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			IntegDialog  localdialog = (IntegDialog)sender;

			// The slot is filled before the conversion can fail. On failure, n_integrals is not
			// incremented, so the next successful add overwrites this slot.
			gp.integrals[gp.n_integrals] = new integ_info();
			double temp;
			// Both axes are ordered so that freq1 >= freq2. With a positive hzperpt, the higher
			// frequency maps to the lower point index, giving p1 <= p2 for the integration bounds.
			// The swap also rewrites gp.new_freq values.
			if (gp.new_freq1 < gp.new_freq2) {
				temp = gp.new_freq1;
				gp.new_freq1 = gp.new_freq2;
				gp.new_freq2 = temp;
			}
			if (gp.new_freq1_indirect < gp.new_freq2_indirect) {
				temp = gp.new_freq1_indirect;
				gp.new_freq1_indirect = gp.new_freq2_indirect;
				gp.new_freq2_indirect = temp;
			}
			
			int p1, p2, p1_f1, p2_f1;
			
			try 
			{
				p1  = Convert.ToInt32((q.offset - gp.new_freq1)/q.hzperpt) ;
				p2  = Convert.ToInt32((q.offset - gp.new_freq2)/q.hzperpt);
				p1_f1 = Convert.ToInt32((q_f1.offset - gp.new_freq1_indirect)/q_f1.hzperpt) ;
				p2_f1 = Convert.ToInt32((q_f1.offset - gp.new_freq2_indirect)/q_f1.hzperpt);
			}
			catch (Exception ie) {
				util.show_and_log ("integ_2D_event(): point conversion error", ie.Message);
			  	// Returning here leaves cursor_flag at 2, so the user can retry without setting
			  	// the cross-hairs again.
			  	return;
			}

			double int_val = util_2D.integ_2D(p1,p2,p1_f1,p2_f1, gp, q, q_f1);
			// The first 2D integral added sets the scale, so its scaled value is 1.
			if (gp.n_integrals == 0) {gp.integ_scale_2D = int_val;}

			gp.integrals[gp.n_integrals].start        = gp.new_freq1;
			gp.integrals[gp.n_integrals].end          = gp.new_freq2;
			gp.integrals[gp.n_integrals].start_f1     = gp.new_freq1_indirect;
			gp.integrals[gp.n_integrals].end_f1       = gp.new_freq2_indirect;
			gp.integrals[gp.n_integrals].value        = int_val;
			gp.integrals[gp.n_integrals].scaled       = int_val/gp.integ_scale_2D;
			gp.integrals[gp.n_integrals].point1       = p1;
			gp.integrals[gp.n_integrals].point2       = p2;
			gp.integrals[gp.n_integrals].point1_f1    = p1_f1;
			gp.integrals[gp.n_integrals].point2_f1    = p2_f1;
			
			gp.integrals[gp.n_integrals].label       = localdialog.label_2D; 

			// The count is raised only after every field is filled. The cursor flag is then
			// cleared, so each new region needs two fresh cross-hairs.
			gp.n_integrals++;
			gp.cursor_flag = 0; // reset 2 cursor flag
			DrawingPanel.Invalidate();
		}

		/// <summary>
		/// Saves the integrals in the format of the current display mode, then leaves integration
		/// mode.
		/// </summary>
		private void integ_close_event(object sender, System.EventArgs e) 
		{
		    if (gp.display_mode == 1) {file_util.save_2D_integ(gp, q);}  
		    else                      {file_util.save_1D_integ(gp, q);}  

		    // Setting current_integral to -1 makes the bias and slope handlers return without
		    // touching any integral.
		    gp.current_integral = -1;
		    gp.integ_mode       = false;

		    DrawingPanel.Invalidate();
		}

		/// <summary>
		/// Switches the form to 1D mode (data_mode 0) and relabels the shared buttons for 1D use.
		/// The mode must be set before set_tool_tips, because that method branches on q.data_mode.
		/// </summary>
		private void set1D() 
		{
			q.data_mode = 0;

			Display2D_Button.Visible = false;
			ProcessButton.Text = "Process";
			ClearButton.Visible = false;
			ColButton.Visible = false;

			ShrinkButton.Text = "><";
			ExpandButton.Text = "<>";
			ShrinkButton.Visible = true;
			ExpandButton.Visible = true;
			PosOnlyButton.Visible = false;
			ContourButton.Visible = false;
			SimButton.Visible = true;
            // Prev and Next appear only for data_type 1, or for data_type 7 when it has more than
            // one block. They sit at the Process button's X position and 60 pixels to the right of
            // it.
            if ((q.data_type == 1) || ((q.data_type == 7) && q.nblocks > 1))
            {
	            PrevButton.Visible = true;
                NextButton.Visible = true;
                int x =ProcessButton.Location.X;
                PrevButton.Location = new Point(x, PrevButton.Location.Y);
                NextButton.Location = new Point(x +60, NextButton.Location.Y);
            }
            else
            {
                PrevButton.Visible = false;
                NextButton.Visible = false;
            }

			// A non-null calc_array changes what a mouse click does on the spectrum: it assigns a
			// line instead of picking the nearest peak.
			if (gp.calc_array != null) 
			    {StatusStripLabel5.Text = "  Mouse:  (set cursor,  zoom,  assign line)";}
			else
			    {StatusStripLabel5.Text = "  Mouse:  (set cursor,  zoom,  pick nearest peak)";}

			SoftButton1.Visible = false;
			SoftButton2.Visible = false;
			SoftButton6.Visible = true;
			BL_PointButton.Visible = true;
			SoftButton3.Text = "Apply Ph";
			SoftButton4.Text = "AutoPhase";
			SoftButton5.Text = "Magnitude";
			SoftButton6.Text = "PP Min.";
            set_tool_tips();

            DrawingPanel.Invalidate();
			ScrollBar.Visible = true;
            return;
        }


		/// <summary>
		/// Switches to 2D mode (data_mode 1). Each toggle button is labelled with the state it
		/// switches to, not the current one. For example, Pos Only shows "Pos/Neg" while
		/// gp.pos_only is true.
		/// </summary>
		private void set2D() 
		{
			q.data_mode = 1;

			ContourButton.Visible = true;
			Display2D_Button.Visible = true;
			NextButton.Visible = true;
			PrevButton.Visible = true;

			if (gp.display_2D==0) {ContourButton.Text = "Contour";} 
			else {ContourButton.Text = "Image";} 
			if (gp.pos_only) 
			    {PosOnlyButton.Text = "Pos/Neg";} 
			else 
			    {PosOnlyButton.Text = "Pos Only";} 

			if (gp.display_mode == 1)  {Display2D_Button.Text = "1D Display";} 
			else if(gp.display_mode == 0)   {Display2D_Button.Text = "2D Display";} 

			// row_col cycles through 0, 1 and 2. ColButton names the next mode (Col, then Label,
			// then Row), while the status text describes the current mouse action. Other values
			// leave both unchanged.
			if (gp.row_col == 0)  
			{ 
				ColButton.Text = "Col"; 
				StatusStripLabel5.Text = "  Mouse:  (set cursor,  zoom,  select row)";
			}
			else if (gp.row_col == 1)  
			{
				ColButton.Text = "Label";
				StatusStripLabel5.Text = "  Mouse:  (set cursor,  zoom,  select column)";
			}
			else if (gp.row_col == 2)  
			{
				ColButton.Text = "Row";
				StatusStripLabel5.Text = "  Mouse:  (set cursor,  zoom,  label peak)";
			} 
			SimButton.Visible = false;
			ExpandButton.Text = "+";
			ShrinkButton.Text = "-";
			PosOnlyButton.Visible = true;
			ColButton.Visible = true;
			ClearButton.Visible = true;

            // All the 2D controls are aligned to the Process button's X position so that the
            // column lines up after a mode switch.
            int x =ProcessButton.Location.X;
		    PrevButton.Location = new Point(x, PrevButton.Location.Y);
		    NextButton.Location = new Point(x +60, NextButton.Location.Y);
            Display2D_Button.Location = new Point(x, Display2D_Button.Location.Y);
			PosOnlyButton.Location = new Point(x, PosOnlyButton.Location.Y);
			ContourButton.Location = new Point(x, ContourButton.Location.Y);
			ColButton.Location = new Point(x, ColButton.Location.Y);
			ClearButton.Location = new Point(x, ClearButton.Location.Y);
			SoftButton1.Location = new Point(x, SoftButton1.Location.Y);
			SoftButton2.Location = new Point(x, SoftButton2.Location.Y);
			SoftButton3.Location = new Point(x, SoftButton3.Location.Y);
			SoftButton4.Location = new Point(x, SoftButton4.Location.Y);
			SoftButton5.Location = new Point(x, SoftButton5.Location.Y);

			SoftButton1.Visible = true;
			SoftButton2.Visible = true;
			SoftButton3.Visible = true;
			SoftButton4.Visible = true;
			SoftButton5.Visible = true;
			SoftButton6.Visible = false;
			// The baseline point button is hidden in 2D display (display_mode 1) and shown in 1D
			// display of 2D data.
			if (gp.display_mode == 1)  
			  {BL_PointButton.Visible = false;} 
			else 
			  {BL_PointButton.Visible = true;}

			ProcessButton.Text = "Proc. Both";
			SoftButton1.Text = "F2 Only";
			SoftButton2.Text = "F1 Only";
			SoftButton3.Text = "Apply Ph F2";
			SoftButton4.Text = "Apply Ph F1";
			SoftButton5.Text = "Magnitude";
			set_tool_tips();

		    // new_2D_view is raised before the repaint so that the next draw of the 2D view starts
		    // fresh.
		    gp.new_2D_view = true;
		    DrawingPanel.Invalidate();
			return;
		}


		/// <summary>
		/// Sets data_mode 2 and then lays out the same controls as set2D. Unlike set2D, it moves
		/// Prev and Next but does not change their visibility.
		/// </summary>
		private void set3D() 
		{
		    q.data_mode = 2;

			ContourButton.Visible = true;
			Display2D_Button.Visible = true;

			if (gp.display_2D==0) {ContourButton.Text = "Contour";} 
			else {ContourButton.Text = "Image";} 
			if (gp.pos_only) 
			    {PosOnlyButton.Text = "Pos/Neg";} 
			else 
			    {PosOnlyButton.Text = "Pos Only";} 

			if (gp.display_mode == 1)  {Display2D_Button.Text = "1D Display";} 
			else if(gp.display_mode == 0)   {Display2D_Button.Text = "2D Display";} 

			if (gp.row_col == 0)  
			{ 
				ColButton.Text = "Col"; 
				StatusStripLabel5.Text = "  Mouse:  (set cursor,  zoom,  select row)";
			}
			else if (gp.row_col == 1)  
			{
				ColButton.Text = "Label";
				StatusStripLabel5.Text = "  Mouse:  (set cursor,  zoom,  select column)";
			}
			else if (gp.row_col == 2)  
			{
				ColButton.Text = "Row";
				StatusStripLabel5.Text = "  Mouse:  (set cursor,  zoom,  label peak)";
			} 
			SimButton.Visible = false;
			ExpandButton.Text = "+";
			ShrinkButton.Text = "-";
			PosOnlyButton.Visible = true;
			ColButton.Visible = true;
			ClearButton.Visible = true;

            int x =ProcessButton.Location.X;
		    PrevButton.Location = new Point(x, PrevButton.Location.Y);
		    NextButton.Location = new Point(x +60, NextButton.Location.Y);
            Display2D_Button.Location = new Point(x, Display2D_Button.Location.Y);
			PosOnlyButton.Location = new Point(x, PosOnlyButton.Location.Y);
			ContourButton.Location = new Point(x, ContourButton.Location.Y);
			ColButton.Location = new Point(x, ColButton.Location.Y);
			ClearButton.Location = new Point(x, ClearButton.Location.Y);
			SoftButton1.Location = new Point(x, SoftButton1.Location.Y);
			SoftButton2.Location = new Point(x, SoftButton2.Location.Y);
			SoftButton3.Location = new Point(x, SoftButton3.Location.Y);
			SoftButton4.Location = new Point(x, SoftButton4.Location.Y);
			SoftButton5.Location = new Point(x, SoftButton5.Location.Y);

			SoftButton1.Visible = true;
			SoftButton2.Visible = true;
			SoftButton3.Visible = true;
			SoftButton4.Visible = true;
			SoftButton5.Visible = true;
			SoftButton6.Visible = false;
			if (gp.display_mode == 1)  
			  {BL_PointButton.Visible = false;} 
			else 
			  {BL_PointButton.Visible = true;}

			ProcessButton.Text = "Proc. Both";
			SoftButton1.Text = "F2 Only";
			SoftButton2.Text = "F1 Only";
			SoftButton3.Text = "Apply Ph F2";
			SoftButton4.Text = "Apply Ph F1";
			SoftButton5.Text = "Magnitude";
			set_tool_tips();

		    gp.new_2D_view = true;
		    DrawingPanel.Invalidate();
			return;
		}

		/// <summary>
		/// Rebuilds every tooltip for the current data mode and display mode. It is called at the
		/// end of each mode switch.
		/// </summary>
		private void set_tool_tips() 
		{
		    // A new ToolTip is created on every call, so the previous one is disposed first and
		    // its tips on these controls go with it.
		    if (tooltip != null) tooltip.Dispose();
        
		    tooltip = new ToolTip();
		    // Setting AutomaticDelay to 100 ms also resets the other delays. AutoPopDelay is then
		    // overridden to 60 × 100 = 6000 ms, so tips stay visible for six seconds.
		    tooltip.AutomaticDelay = 100;
		    tooltip.AutoPopDelay = 60*tooltip.AutomaticDelay;  

		    tooltip.SetToolTip(this.PhaseButton,        "Start phasing dialog");
		    tooltip.SetToolTip(this.IntegrateButton,    "Start integration dialog");
		    tooltip.SetToolTip(this.SimButton,          "Start simulation dialog");
		    tooltip.SetToolTip(this.CalButton,          "Calibrate chemical shifts");
		    tooltip.SetToolTip(this.BL_PointButton,     "Define points for baseline \ncorection");
		    tooltip.SetToolTip(this.FullButton,         "Display full spectrum\nShortcut: f key");
		    tooltip.SetToolTip(this.LastButton,         "Display last expanded region\nShortcut l key");
		    tooltip.SetToolTip(this.ZoomButton,
		    
		                  "Zoom region between cursors \nShortcuts:\n" +
		                  "   z key\n   or middle mouse button"); 
		    tooltip.SetToolTip(this.EditParButton,      "Edit processing paramaters");
		  

		    // Mode 0 gets the 1D tips. Modes 1 and 2 share the 2D tips below, which depend further
		    // on display_mode.
		    if (q.data_mode == 0) {
		    tooltip.SetToolTip(this.ExptPlusButton,  "Increase experimental scaling");
		    tooltip.SetToolTip(this.ExptMinusButton, "Decrease experimental scaling");
		    tooltip.SetToolTip(this.SimPlusButton,   "Increase simulated scaling");
		    tooltip.SetToolTip(this.SimMinusButton,  "Decrease simulated scaling");

		    tooltip.SetToolTip(this.ShrinkButton,    "Shrink spectrum (horiz.)");
		    tooltip.SetToolTip(this.ExpandButton,    "Expand spectrum (horiz.)");
		    tooltip.SetToolTip(this.ProcessButton,   "Process current data");
 		    tooltip.SetToolTip(this.SoftButton3,     "Apply phase constants");
		    tooltip.SetToolTip(this.SoftButton4,     "Auto phase the data");
		    tooltip.SetToolTip(this.SoftButton5,     "Apply magnitude calculation");
		    tooltip.SetToolTip(this.SoftButton6,     "Set Minimum intensity for Peak Picking");

		    }
		    else {
		    tooltip.SetToolTip(this.ProcessButton,   "Process both F2 and F1 dimensions");
		    tooltip.SetToolTip(this.SoftButton1,     "Process F2 (acquisition) dimension only");
		    tooltip.SetToolTip(this.SoftButton2,     "Process F1 (evolution) dimension only");
		    tooltip.SetToolTip(this.SoftButton3,     "Apply phase constants to F2 \n(acquisition) dimension only");
		    tooltip.SetToolTip(this.SoftButton4,     "Apply phase constants to F1 \n(evolution) dimension only");
		    tooltip.SetToolTip(this.SoftButton5,     "Apply magnitude calculation to F1 \n(evolution) dimension only");

		    // In 2D display, the scaling buttons adjust contour thresholds and ranges. This block
		    // also sets the Display2D label and the status text, so calling it alone keeps them in
		    // step.
		    if (gp.display_mode == 1) {
			    Display2D_Button.Text = "1D Display";
		        tooltip.SetToolTip(this.Display2D_Button,           "Switch to 1D display");
		        tooltip.SetToolTip(this.ClearButton,                "Clear rows or columns");
		        tooltip.SetToolTip(this.ExptPlusButton,             "Raise contouring threshold");
		        tooltip.SetToolTip(this.ExptMinusButton,            "Lower contouring threshold");
		        tooltip.SetToolTip(this.SimPlusButton,              "Increase contour range");
		        tooltip.SetToolTip(this.SimMinusButton,             "Lower contour range");
		        tooltip.SetToolTip(this.PrevButton,                 "Highlight previous row or column");
		        tooltip.SetToolTip(this.NextButton,                 "Highlight next row or column");
		        tooltip.SetToolTip(this.ShrinkButton,               "Decrease scaling of \nhighlighted row or column");
 		        tooltip.SetToolTip(this.ExpandButton,               "Increase scaling of \nhighlighted row or column"); 
		        if (gp.pos_only) 
		          {tooltip.SetToolTip(this.PosOnlyButton,           "Display positive and\n negative levels");} 
		        else 
		          {tooltip.SetToolTip(this.PosOnlyButton,           "Display positive levels only");} 
		        if (gp.display_2D==0) 
		          {tooltip.SetToolTip(this.ContourButton,           "Switch to contour display");} 
		        else 
		          {tooltip.SetToolTip(this.ContourButton,           "Switch to image display");} 
		        // Here any row_col other than 0 or 1 is treated as peak label mode, which is
		        // broader than the checks in set2D.
		        if (gp.row_col == 0) { 
		               tooltip.SetToolTip(this.ColButton,"Switch to column mode");
					   StatusStripLabel5.Text = "  Mouse:  (set cursor,  zoom,  select row)";}
		        else if (gp.row_col == 1) {
		               tooltip.SetToolTip(this.ColButton,"Switch to peak label mode");
					   StatusStripLabel5.Text = "  Mouse:  (set cursor,  zoom,  select column)";}
		        else {
		               tooltip.SetToolTip(this.ColButton,"Switch to row mode");
					   StatusStripLabel5.Text = "  Mouse:  (set cursor,  zoom,  label peak)";}
		    }

		    else {
		        tooltip.SetToolTip(this.ExptPlusButton,  "Increase experimental scaling");
		        tooltip.SetToolTip(this.ExptMinusButton, "Decrease experimental scaling");
		        tooltip.SetToolTip(this.SimPlusButton,   "Increase simulated scaling");
		        tooltip.SetToolTip(this.SimMinusButton,  "Decrease simulated scaling");
		        Display2D_Button.Text = "2D Display";
		        tooltip.SetToolTip(this.Display2D_Button,           "Switch to 2D display");
		    }
		    }

		    // The experiment number tooltips are set only for data_type 0 and are cleared for
		    // every other type.
		    if (q.data_type == 0) {
		    toolBar_plus_exno.ToolTipText = "Increase experiment number\r\n(Bruker)";
		    toolBar_minus_exno.ToolTipText = "Decrease experiment number\r\n(Bruker)";
		    } else {
		    toolBar_plus_exno.ToolTipText = string.Empty;
		    toolBar_minus_exno.ToolTipText = string.Empty;
		    }

		    return;
		}


       /// <summary>
       /// Brings the toolbar in line with q.data_mode and the active workspace. A data_mode outside
       /// 0–2 leaves the mode-specific controls as they are.
       /// </summary>
       private void update_toolbar() 
       {
             if (q.data_mode == 0) 
             {
               F2_trace.Visible = false;
               F1_trace.Visible = false;
               toolBarWindow.Visible = true;
               toolBarPhasing.Visible = true;
               toolStrip_GF_label.Visible = true;
               toolStrip_LB_label.Visible = true;
               LB_textbox.Visible = true;
               // LB and GB are shown with three decimals using num_format, so the decimal
               // separator follows that format and not the user's locale.
               LB_textbox.Text = String.Format(num_format, "{0:F3}", p.LB);
               GB_textbox.Visible = true;
               GB_textbox.Text = String.Format(num_format, "{0:F3}", p.GB);
               toolBarWindow.SelectedIndex = p.WDW;
               toolBarPhasing.SelectedIndex = p.PH_mod;

               toolStripPlanePlus.Visible = false;
               toolStripPlaneMinus.Visible = false;
             }
             else if ((q.data_mode == 1) || ((q.data_mode == 2)))
             {
               F2_trace.Visible = true;
               F1_trace.Visible = true;
               // Trace selector index 0 means off, 1 means on and not from a scan, and 2 means on
               // and from a scan. The case off but from a scan matches no branch and keeps the
               // previous selection. The F1 selector follows the same rule.
               if ((!gp.f2_trace_on) && (!gp.f2_from_scan)) {F2_trace.SelectedIndex = 0;}
			   else if ((gp.f2_trace_on) && (!gp.f2_from_scan)) {F2_trace.SelectedIndex = 1;}
			   else if ((gp.f2_trace_on) && ( gp.f2_from_scan)) {F2_trace.SelectedIndex = 2;}
               if ((!gp.f1_trace_on) && (!gp.f1_from_scan)) {F1_trace.SelectedIndex = 0;}
			   else if ((gp.f1_trace_on) && (!gp.f1_from_scan)) {F1_trace.SelectedIndex = 1;}
			   else if ((gp.f1_trace_on) && ( gp.f1_from_scan)) {F1_trace.SelectedIndex = 2;}

               toolBarWindow.Visible = false;
               toolBarPhasing.Visible = false;
               toolStrip_GF_label.Visible = false;
               toolStrip_LB_label.Visible = false;
               LB_textbox.Visible = false;
               GB_textbox.Visible = false;

               // The plane step buttons apply only to 3D data (data_mode 2).
               if(q.data_mode ==2) 
               {
                 toolStripPlanePlus.Visible = true;
                 toolStripPlaneMinus.Visible = true;
               }
               else
               {
                 toolStripPlanePlus.Visible = false;
                 toolStripPlaneMinus.Visible = false;
               }
             }

             // The active workspace button, numbered 0 to 6 for WS1 to WS7, shows the plot title
             // as its tooltip. Any other value changes no button.
             if      (active_ws == 0) {WS1_Button.ToolTipText = gp.plot_title;}
             else if (active_ws == 1) {WS2_Button.ToolTipText = gp.plot_title;}
             else if (active_ws == 2) {WS3_Button.ToolTipText = gp.plot_title;}
             else if (active_ws == 3) {WS4_Button.ToolTipText = gp.plot_title;}
             else if (active_ws == 4) {WS5_Button.ToolTipText = gp.plot_title;}
             else if (active_ws == 5) {WS6_Button.ToolTipText = gp.plot_title;}
             else if (active_ws == 6) {WS7_Button.ToolTipText = gp.plot_title;}

             // The experiment number buttons are shown only for data_type 0, the same condition
             // set_tool_tips uses for their tooltips.
             if (q.data_type == 0) 
             {
             toolBar_minus_exno.Visible = true;
             toolBar_plus_exno.Visible = true;
             }
             else
             {
             toolBar_minus_exno.Visible = false;
             toolBar_plus_exno.Visible = false;
             }

			 return;
         }

		/// <summary>
		/// Sets which trace buttons are visible for 2D data. Slices enable all four buttons, while
		/// an active trace scale without slices enables only Shrink and Expand.
		/// </summary>
		private void update_2D_trace_buttons() 
		{
            // All four buttons are hidden first, so a state with no slices and no active trace
            // scale leaves them all hidden.
            PrevButton.Visible = false;
		    NextButton.Visible = false;
			ShrinkButton.Visible = false;
			ExpandButton.Visible = false;
            // With slices present, Prev and Next are placed at the Process button's X position, as
            // in set1D, before they are shown.
            if (gp.nslices > 0)
            {
              int x =ProcessButton.Location.X;
              PrevButton.Location = new Point(x, PrevButton.Location.Y);
              NextButton.Location = new Point(x +60, NextButton.Location.Y);
              PrevButton.Visible = true;
              NextButton.Visible = true;
              ShrinkButton.Visible = true;
              ExpandButton.Visible = true;
            }
            else if (gp.f2_trace_scale_active || gp.f1_trace_scale_active)
            {
              ShrinkButton.Visible = true;
              ExpandButton.Visible = true;
            }
            return;
        }
	}
}
