/*
 * Draws the parts of a spectrum printout onto a GDI+ Graphics: the spectrum trace, a frequency
 * axis or a time axis in seconds, integral curves with bracketed values, a two-column block of
 * acquisition and processing parameters, and frequency labels over peaks. Every routine takes the
 * same frame: a window from f1 on the left to a lower f2 on the right in Hz, a plot size xsize by
 * ysize, and page offsets. Most routines also take a scale that multiplies sizes before drawing.
 * Data index i sits at frequency q.offset - i*q.hzperpt, and page positions come from that
 * relation and the Hz per page unit. print_spect keeps a 17-unit band at the top clear for the
 * labels print_peaks draws there, and print_integ writes each fully visible region's sum back into
 * gp.integrals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;


namespace SpinWorks
{
internal class print_util
{
  public static PrintDocument master_pdoc;

/*-----------------------------------------------------------------*/
 public static void print_spect(Graphics gr, Pen pen, double f1, double f2, double yscale,
                                double yoffset, double[] array, double thresh, double xsize, double ysize, 
                                double print_xoffset, double print_yoffset, float scale, global_par gp, data_par q)
  {
   // Draws the spectrum array as a polyline from f1 on the left to f2 on the right. Data index
   // grows from left to right on the page because frequency falls as the index rises.
   int i1,i2;
   double x1,y1,x2,y2,dx;
   int k=0;
   // Points collect here, up to 1024 at a time, before each DrawLines call. The last drawn point
   // is carried into slot 0 of the next batch so the batches join into one unbroken trace.
   float[] x = new float[1024];
   float[] y = new float[1024];


   // Sizes and offsets arrive unscaled and are multiplied by scale here, so every later position
   // is in final page units.
   xsize *= scale;  ysize *= scale;
   print_xoffset *= scale; print_yoffset *= scale;

   // dx is Hz per page unit across the plot; e.g. f1=5000, f2=0 and xsize=1001 give dx=5.
   dx = (f1 - f2)/(double)(xsize-1);
   // Window edges become data indices; e.g. offset 6000 Hz, hzperpt 2 and f1 5000 give i1=500.
   // Both indices are clamped to 0..SI-1, so a window wider than the data draws only the points
   // that exist.
   i1 = (int)((q.offset - f1)/q.hzperpt);
   i2 = (int)((q.offset - f2)/q.hzperpt);
   if(i1 < 0) i1 = 0;
   if(i2 >= q.SI) i2 = q.SI-1;

/*--- prevents the 0 line from overwriting peak label area ---*/
   double peak_offset = 0.0;
   // 17*scale is the lowest label height print_peaks uses, so clamping the trace below
   // print_yoffset+peak_offset keeps tall peaks out of the label band.
   if((gp.plot_peak_labels)&&(gp.n_peaks != 0)) peak_offset = 17*scale;
/*--- prepare first hertz point ---*/
    y1 = ysize - array[i1]*yscale - yoffset + print_yoffset;
    // x of index i1 comes from its frequency distance from f1. This first point isn't stored; it
    // only seeds the movement test below.
    x1 = (f1 - q.offset + i1*q.hzperpt)/dx + print_xoffset;
    y2 = y1;

// Below 80000 points in the window every point is examined; above that, the second loop samples
// every third point.
if(i2 - i1 < 80000)  /*--- every point is used below 80000 points ---*/
{
  for(int i=i1; i<=i2; i++)
  {
    x2 = (f1 - q.offset + i*q.hzperpt)/dx + print_xoffset;
    y2 = ysize - array[i]*yscale - yoffset  + print_yoffset;
    // Clamp y into the frame: at most one scaled unit above the bottom edge, and no higher than
    // the top plus the label band.
    if(y2 > ysize+print_yoffset - 1*scale ) y2 = ysize + print_yoffset - 1*scale;
    if(y2 < print_yoffset+peak_offset ) y2 = print_yoffset+peak_offset;
    // A point is kept only if it moved more than thresh page units in x or y from the last kept
    // point, which thins dense flat stretches without dropping visible features.
    if(Math.Abs(x2 - x1) > thresh || Math.Abs(y2 - y1) > thresh)
    {
      x[k] = (float)x2;  y[k] = (float)y2;
      x1 = x2;  y1=y2;
      k++;
    }
 
 
    // Flush when the buffer is full or the loop reaches the last two indices. With fewer than two
    // points nothing can be drawn, so those points stay in the buffer.
    if(k >= 1024 || i>=i2-1)  // must leave enough for 2 hz points 
    {
      if(k>=2) 
      {
        PointF[] points = new PointF[k];
        for(int j=0;j<k;j++) points[j] = new PointF(x[j], y[j]);
        gr.DrawLines(pen,points);
        // The final point becomes the start of the next batch so consecutive DrawLines calls share
        // an endpoint.
        x[0] = x[k-1];  y[0] = y[k-1];
        k=1;
      }
    }
    
  } 
}
else  /*--- deal with very big data in a clumsy way ---*/
{


  // Stepping by three from i1+1 keeps neighbours i-1 and i+1 inside the range. The value with the
  // largest magnitude of the three is plotted, so narrow and negative peaks survive; e.g. values
  // 2, -9, 4 plot -9.
  for(int i=i1+1; i<=i2-1; i+=3) /*--- faster, but brute force, method will skip every other 3rd point ---*/
  {
    x2 = (f1 - q.offset + i*q.hzperpt)/dx + print_xoffset;
    double max_data = array[i];
    if(Math.Abs(array[i-1]) > Math.Abs(max_data)) max_data = array[i-1];
    if(Math.Abs(array[i+1]) > Math.Abs(max_data)) max_data = array[i+1];
    y2 = ysize - max_data*yscale - yoffset  + print_yoffset;
    if(y2 > ysize + print_yoffset - 1.0 ) y2 = ysize + print_yoffset - 1.0;
    if(y2 < print_yoffset+peak_offset ) y2 = print_yoffset+peak_offset;
    if(Math.Abs(x2 - x1) > thresh || Math.Abs(y2 - y1) > thresh)
    {
      x[k] = (float)x2;  y[k] = (float)y2;
      x1 = x2;  y1=y2;
      k++;
    }
 
 
    // The threshold is i2-4 because the step is three: the last iteration always lands at i2-4 or
    // later, so the remaining points get drawn.
    if(k >= 1024 || i>=i2-4)  // must leave enough for 2 hz points 
    {
      if(k>=2) 
      {
        PointF[] points = new PointF[k];
        for(int j=0;j<k;j++) points[j] = new PointF(x[j], y[j]);
        gr.DrawLines(pen, points);
        x[0] = x[k-1];  y[0] = y[k-1];
        k=1;
      }
    }
    
  } 
}// if(i2-i1 < 80000)


 }// print_spect

/*-----------------------------------------------------------------*/
 public static void print_axis(Graphics gr, Pen pen, Font font, double f1, double f2, double xsize, double ysize, 
                               double print_xoffset, double print_yoffset, float scale,
                               global_par gp, data_par q, data_par q_ind)
 {
     // Draws the baseline under the plot with alternating labelled and unlabelled ticks from f1 on
     // the left to f2 on the right, in Hz or ppm.
     double extent;
     double interval = 0.1;

     xsize *= scale;    ysize *= scale;
     print_xoffset *= scale;    print_yoffset *= scale;


   // The brush and dashed pen take the axis pen's colour. The dashed pen is half as wide and draws
   // the optional grid lines; all three objects are disposed at the end.
   SolidBrush brush = new SolidBrush(pen.Color);
   Pen  dotted_pen = new Pen(pen.Color);
   dotted_pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
   dotted_pen.Width =  pen.Width/2.0F; 

   // Hz divided by the spectrometer frequency in MHz gives ppm. A rotated 2D view (display_mode 1)
   // uses the indirect dimension's q_ind.SF instead of q.SF.
   if(gp.axis_unit == 1) // PPM display
   {
     if((gp.rotate_2D)&&(gp.display_mode == 1))  { f1 /= q_ind.SF;    f2 /= q_ind.SF;   }
     else { f1 /= q.SF;    f2 /= q.SF;   }
   } 
/*--- find the power of 10 order of magnitude for interval ---*/
   int expon = 0;
   // Normalise extent into 1 <= extent < 10 and count the power of ten in expon; e.g. 2500 Hz
   // gives extent 2.5 with expon 3, and 0.35 ppm gives 3.5 with expon -1.
   extent = f1 - f2;
   // Hz or ppm per page unit; unlike print_spect, this divides by xsize rather than xsize-1.
   double dx = (f1-f2)/(double)(xsize);
   if(extent >= 1.0)
   {
      while(extent >= 10.0) 
      {
        extent = extent/10.0;
        expon++;
      }
   }
   else
   {
      while(extent < 1.0) 
      {
        extent = extent*10.0;
        expon--;
      }
   }
/*--- now 1 <= extent < 10, so find closest interval ---*/


   if((Math.Abs(f1) > 10000)||(xsize < 180)||(gp.axis_font_height*scale > 6))
   {
    if((extent < 1.0)&&(extent >= 0.5))  interval = 0.05;
    if((extent < 2.0)&&(extent >= 1.0))  interval = 0.1;
    if((extent < 5.0)&&(extent >= 2.0))  interval = 0.2;
    if((extent < 10.0)&&(extent >= 5.0))  interval = 0.5;
   }
   else
   {
    if((extent < 1.0)&&(extent >= 0.5))  interval = 0.02;
    if((extent < 2.0)&&(extent >= 1.0))  interval = 0.05;
    if((extent < 5.0)&&(extent >= 2.0))  interval = 0.1;
    if((extent < 10.0)&&(extent >= 5.0))  interval = 0.2;
   } 
   // Scale the step back by the power of ten, so 0.2 with expon 3 becomes 200 Hz. inter keeps the
   // unscaled step for the parity test.
   double expon_factor = Math.Pow(10.0, (double)expon);   
   double inter = interval;
   interval = interval*expon_factor;

/*--- must find an interval SMALLER than the maximum that evenly divides
      into that max. Difference between maximum displayed and maximum
      must be integer multiple of interval ---*/
   double f_start = interval * (int) ((f1-interval)/interval); // next interval below f1
   // f_start truncates (f1-interval)/interval toward zero; e.g. f1=10.37 with interval 0.5 gives
   // 19*0.5=9.5, the first tick inside the left edge. Dividing by expon_factor readies it for the
   // even/odd test against 2*inter.
   double bigger_than_zero = f_start/expon_factor;
   double dh = f_start;
   double x_start = print_xoffset;
   double y_start = ysize+print_yoffset;
   int divisor;
   // Labelled ticks fall on even multiples of interval. For example, 9.5/(2*0.5)=9.5 has a
   // fractional part, so divisor starts at 1: 9.5 gets a short tick and 9.0 is labelled. The 0.001
   // tolerance absorbs floating-point error.
   if(bigger_than_zero/(2.0*inter)  -  (int)(bigger_than_zero/(2.0*inter))  > 0.001)  divisor = 1;
   else divisor = 0;
   string lab;
   StringFormat frm = new StringFormat();
   frm.Alignment = StringAlignment.Center;

   // The unit caption sits under the left end of the axis; in 2D views it also names the dimension
   // shown along x.
   if (gp.display_mode == 0) // normal 1D display
   {
     if(gp.axis_unit==0) gr.DrawString("Hz", font, brush, (float)(x_start+0.2*scale), (float)(y_start+4.0*scale));
     else if(gp.axis_unit == 1) gr.DrawString("PPM", font, brush, (float)(x_start+0.2*scale), (float)(y_start+4.0*scale));
   }
   else // 2d display
   {
     if(gp.rotate_2D)
     {
      if(gp.axis_unit==0) gr.DrawString("Hz (F1)", font, brush, (float)(x_start+0.2*scale), (float)(y_start+4.0*scale));
      else if(gp.axis_unit == 1) gr.DrawString("PPM (F1)", font, brush, (float)(x_start+0.2*scale), (float)(y_start+4.0*scale));
     }
     else
     {
      if(gp.axis_unit==0) gr.DrawString("Hz (F2)", font, brush, (float)(x_start+0.2*scale), (float)(y_start+4.0*scale));
      else if(gp.axis_unit == 1) gr.DrawString("PPM (F2)", font, brush, (float)(x_start+0.2*scale), (float)(y_start+4.0*scale));
     }
   }
     
       // Each pass extends the baseline from the previous tick to the tick at dh, then draws that
       // tick. dh falls by interval, and the loop ends once a tick's position would pass the right
       // edge.
       while((int)((f1- dh)/dx) <= xsize)
       {
         double x1 = x_start;
         // Tick x is truncated to a whole page unit before the offset is added.
         x_start = (int)((f1- dh)/dx) + print_xoffset;
         gr.DrawLine(pen, (float) x1,  (float)y_start, (float)x_start, (float)y_start);

         // divisor 0 marks a major tick: 3*scale long, optionally with a dashed grid line up
         // through the plot, and labelled. divisor then flips so the next tick is minor.
         if(divisor == 0)
         {
            gr.DrawLine(pen, (float)x_start,  (float)y_start, (float)x_start,  (float)(y_start+3.0*scale));
            if(gp.plot_grid) gr.DrawLine(dotted_pen, (float)x_start,  (float)y_start, (float)x_start,  (float)(y_start-ysize));
/*--- do not label too close to the edges ---*/
           double lower_edge;
           // 2D views keep labels farther from the left edge, 20 rather than 14 scaled units.
           if(gp.display_mode==1) lower_edge = 20.0*scale;
           else lower_edge = 14.0*scale;

         if((x_start > lower_edge+print_xoffset) && (x_start < xsize-2.5*scale+print_xoffset))
         {
           // Decimal places follow the tick spacing: below 0.001 four, below 0.01 three, below 0.1
           // two, below 1 one, otherwise none. For example, interval 0.05 prints 9.00. Every
           // branch from 1 upward uses the same format.
           if(interval < 0.001)
           {
             // SW_main.num_format supplies the number-formatting rules for every label in this
             // class.
             lab = string.Format(SW_main.num_format, "{0:F4}",	dh);  //  skip trailing spaces
             lab = lab.Trim();
             gr.DrawString(lab, font, brush, (float)x_start,  (float)(y_start+4.0f*scale), frm);
           }
           else  
           {
             if(interval < 0.01)
             {
                lab = string.Format(SW_main.num_format,"{0:F3}",dh);
                lab = lab.Trim();
                gr.DrawString(lab, font, brush, (float)x_start,  (float)(y_start+4.0f*scale), frm);
             }
             else 
             {
               if(interval < 0.1)  
               {
                lab = string.Format(SW_main.num_format,"{0:F2}",dh);
                lab = lab.Trim();
                gr.DrawString(lab, font, brush, (float)x_start,  (float)(y_start+4.0f*scale), frm);
               }
               else 
               {
                 if(interval < 1.0) 
                 {
                  lab =  string.Format(SW_main.num_format,"{0:F1}",dh);
                  lab = lab.Trim();
                  gr.DrawString(lab, font, brush, (float)x_start,  (float)(y_start+4.0f*scale), frm);
                 }
                 else 
                 {
                   if(interval < 10.0) 
                   {
                    lab = string.Format(SW_main.num_format,"{0:F0}",dh);
                    lab = lab.Trim();
                    gr.DrawString(lab, font, brush, (float)x_start,  (float)(y_start+4.0f*scale), frm);
                   }
                   else 
                     if(interval < 100.0) 
                     { 
                     lab = string.Format(SW_main.num_format,"{0:F0}",dh);
                     lab = lab.Trim();
                     gr.DrawString(lab, font, brush, (float)x_start,  (float)(y_start+4.0f*scale), frm);
                     }
                  else if(interval < 1000.0) 
                  {
                    lab = string.Format(SW_main.num_format,"{0:F0}",dh);
                    lab = lab.Trim();
                    gr.DrawString(lab, font, brush, (float)x_start,  (float)(y_start+4.0f*scale), frm);
                  }
                  else if(interval < 10000.0) 
                  {
                    lab = string.Format(SW_main.num_format,"{0:F0}",dh);
                    lab = lab.Trim();
                    gr.DrawString(lab, font, brush, (float)x_start,  (float)(y_start+4.0f*scale), frm);
                  }
                  else if(interval < 100000.0) 
                  {
                    lab = string.Format(SW_main.num_format, "{0:F0}",dh);
                    lab = lab.Trim();
                    gr.DrawString(lab, font, brush, (float) x_start,  (float)(y_start+4.0f*scale), frm);
                  }
                  else
                  {
                     lab = string.Format(SW_main.num_format,"{0:F0}",dh);
                    lab = lab.Trim();
                    gr.DrawString(lab, font, brush, (float)x_start,  (float) (y_start+4.0f*scale), frm);
                  }
                 }
               }
             }
           }
          }
           divisor = 1;
         }
         else // (divisor != 0)
         {
            // A minor tick is half the major length and gets no label.
            gr.DrawLine(pen, (float)x_start,  (float)y_start, (float)x_start,  (float)(y_start+1.5*scale));
            divisor = 0;
         }
         dh -= interval;
       }
   // Finish the baseline from the last tick to the right edge of the plot.
   gr.DrawLine(pen, (float) x_start,  (float)y_start, (float)(xsize+print_xoffset), (float)y_start);
   frm.Dispose(); brush.Dispose();  dotted_pen.Dispose();
 }// print_axis


/*-----------------------------------------------------------------*/
 public static void print_fid_axis(Graphics gr, Pen pen, Font font, double f1, double f2, double xsize, double ysize, 
                                   double print_xoffset, double print_yoffset, global_par gp, data_par q)
 {
   // Draws a time axis in seconds, with values rising left to right. Spacing choice and
   // major/minor alternation work as in print_axis. No scale factor is applied, so positions and
   // tick lengths are in the caller's units.
   double extent;
   double interval = 0.1;

   SolidBrush brush = new SolidBrush(pen.Color);

/*--- first the time axis ---*/
   double scale_sec = 0.5/(q.SW*q.SF)* q.TD; /* total time scale in sec */

   // This reduces to q.SI/(q.SW*q.SF)^2 seconds per Hz, where q.SW*q.SF is the width in Hz; e.g.
   // SI 4096 and a 4096 Hz width give 1/4096 s per Hz. Hz are measured from q.offset, so f1 on the
   // left maps to the smaller time and f2 to the larger.
   double scale_pt_eff = scale_sec/(q.SW*q.SF) *(2.0 * q.SI / q.TD);
   f1 = (q.offset-f1)*scale_pt_eff;
   f2 = (q.offset-f2)*scale_pt_eff;

/*--- find the power of 10 order of magnitude for interval ---*/
   int expon = 0;
   // After conversion the window runs upward from f1 to f2, so extent and dx use f2-f1.
   extent = f2 - f1;
   double dx = (f2-f1)/(double)(xsize);
   if(extent >= 1.0)
   {
      while(extent >= 10.0) 
      {
        extent = extent/10.0;
        expon++;
      }
   }
   else
   {
      while(extent < 1.0) 
      {
        extent = extent*10.0;
        expon--;
      }
   }
/*--- now 1 <= extent < 10, so find closest interval ---*/


   if((Math.Abs(f1) > 10000)||(xsize < 180)||(gp.axis_font_height > 6))
   {
    if((extent < 1.0)&&(extent >= 0.5))  interval = 0.05;
    if((extent < 2.0)&&(extent >= 1.0))  interval = 0.1;
    if((extent < 5.0)&&(extent >= 2.0))  interval = 0.2;
    if((extent < 10.0)&&(extent >= 5.0))  interval = 0.5;
   }
   else
   {
    if((extent < 1.0)&&(extent >= 0.5))  interval = 0.02;
    if((extent < 2.0)&&(extent >= 1.0))  interval = 0.05;
    if((extent < 5.0)&&(extent >= 2.0))  interval = 0.1;
    if((extent < 10.0)&&(extent >= 5.0))  interval = 0.2;
   } 
   double expon_factor = Math.Pow(10.0, (double)expon);   
   double inter = interval;
   interval = interval*expon_factor;

/*--- must find an interval SMALLER than the maximum that evenly divides
      into that max. Difference between maximum displayed and maximum
      must be integer multiple of interval ---*/
   double f_start = interval * (int) ((f1+interval)/interval); // next interval above f1
   
   // f_start truncates (f1+interval)/interval, so f1=0.012 with interval 0.01 gives 0.02. The
   // parity test then puts labelled ticks on even multiples, as in print_axis.
   double bigger_than_zero = f_start/expon_factor;

   double dh = f_start;
   double x_start = print_xoffset;
   double y_start = ysize+print_yoffset;
   int divisor;
   if(bigger_than_zero/(2*inter)  -  (int)(bigger_than_zero/(2*inter))  > 0.001)  divisor = 1;
   else divisor = 0;
   string lab;
   StringFormat frm = new StringFormat();
   frm.Alignment = StringAlignment.Center;

   // The caption offsets are in unscaled units, like the rest of this routine.
   gr.DrawString("Sec", font, brush, (float)(x_start+0.2), (float)(y_start+4.0f));
     
   // The loop tests the previous tick's position, so the last tick drawn can lie up to one
   // interval past the right edge.
   while (x_start <= xsize+print_xoffset)
   {
         double x1 = x_start;
         // Time grows to the right: the tick's time minus the left-edge time, divided by seconds
         // per page unit.
         x_start = (int)((dh - f1)/dx) + print_xoffset;
         gr.DrawLine(pen, (float)x1,  (float)y_start, (float)x_start,  (float)y_start);

         if(divisor == 0)
         {
            gr.DrawLine(pen, (float)x_start,  (float)y_start, (float) x_start,  (float)(y_start+3.0f));
/*--- do not label too close to the edges ---*/
         if((x_start > 14+print_xoffset) && (x_start < (xsize-2.5+print_xoffset)))
         {
           if(interval < 0.001)
           {
             lab = string.Format(SW_main.num_format, "{0:F4}",	dh);  //  skip trailing spaces
             lab = lab.Trim();
             gr.DrawString(lab, font, brush, (float)x_start,  (float)(y_start+4.0f), frm);
           }
           else  
           {
             if(interval < 0.01)
             {
                lab = string.Format(SW_main.num_format,"{0:F3}",dh);
                lab = lab.Trim();
               gr.DrawString(lab, font, brush, (float)x_start,  (float)(y_start+4.0f), frm);
             }
             else 
             {
               if(interval < 0.1)  
               {
                lab = string.Format(SW_main.num_format,"{0:F2}",dh);
                lab = lab.Trim();
                gr.DrawString(lab, font, brush, (float)x_start,  (float)(y_start+4.0f), frm);
               }
               else 
               {
                 if(interval < 1.0) 
                 {
                  lab =  string.Format(SW_main.num_format,"{0:F1}",dh);
                  lab = lab.Trim();
                  gr.DrawString(lab, font, brush, (float)x_start,  (float)(y_start+4.0f), frm);
                 }
                 else 
                 {
                   if(interval < 10.0) 
                   {
                    lab = string.Format(SW_main.num_format,"{0:F0}",dh);
                    lab = lab.Trim();
                    gr.DrawString(lab, font, brush, (float)x_start,  (float)(y_start+4.0f), frm);
                   }
                   else 
                     if(interval < 100.0) 
                     { 
                     lab = string.Format(SW_main.num_format,"{0:F0}",dh);
                     lab = lab.Trim();
                     gr.DrawString(lab, font, brush, (float)x_start,  (float)(y_start+4.0f), frm);
                     }
                  else if(interval < 1000.0) 
                  {
                    lab = string.Format(SW_main.num_format,"{0:F0}",dh);
                    lab = lab.Trim();
                    gr.DrawString(lab, font, brush, (float)x_start,  (float)(y_start+4.0f), frm);
                  }
                  else if(interval < 10000.0) 
                  {
                    lab = string.Format(SW_main.num_format,"{0:F0}",dh);
                    lab = lab.Trim();
                    gr.DrawString(lab, font, brush, (float)x_start,  (float)(y_start+4.0f), frm);
                  }
                  else if(interval < 100000.0) 
                  {
                    lab = string.Format(SW_main.num_format,"{0:F0}",dh);
                    lab = lab.Trim();
                    gr.DrawString(lab, font, brush, (float)x_start,  (float)(y_start+4.0f), frm);
                  }
                  else
                  {
                     lab = string.Format(SW_main.num_format, "{0:F0}",dh);
                    lab = lab.Trim();
                    gr.DrawString(lab, font, brush, (float)x_start,  (float)(y_start+4.0f), frm);
                  }
                 }
               }
             }
           }
          }
           divisor = 1;
         }
         else
         {
            gr.DrawLine(pen, (float)x_start,  (float)y_start, (float)x_start,  (float)(y_start+1.5));
            divisor = 0;
         }
         // dh rises by interval, the opposite direction to print_axis.
         dh += interval;
   }
   gr.DrawLine(pen, (float)x_start,  (float)y_start, (float)(xsize+print_xoffset), (float)y_start);
   frm.Dispose();
 }// print_fid_axis


/*-----------------------------------------------------------------*/
 public static void print_integ(Graphics gr, Pen pen, Font font, double f1, double f2, double yscale,
                                double yoffset, double xsize, double ysize, double print_xoffset, double print_yoffset, 
                                float scale, global_par gp, data_par q)
  {
   // For each defined integral region, keeps a running sum over the data, draws the sum as a
   // curve, and marks the region with a bracket and its value when it lies wholly inside the plot.
   int i1,i2;
   float x1=0, y1,y2,x3,x4, dx;

   // Integration reads gp.data_array rather than a passed array. When that array is absent, the
   // routine shows a message and stops.
   if(gp.data_array == null)
   {
     MessageBox.Show("print_integ(...) integral regions defined\n but there are no experimental data");
     return;
   }


   xsize *= scale;
   ysize *= scale;
   print_xoffset *= scale;
   print_yoffset *= scale;

// find data index of left and right frequencies
   dx = (float)((f1 - f2)/(double)(xsize-1));   // f1>f2 in Hz 
   // Page units between neighbouring data points; e.g. hzperpt 2 and dx 0.5 give 4 units per
   // point.
   double pt_per_screen_pt = q.hzperpt/dx;  // spacing of processed data point in screen pts
   int start_pt = (int)((q.offset - f1)/q.hzperpt);  
   int end_pt = (int)((q.offset - f2)/q.hzperpt);
   // The unclamped start index anchors placement: index j sits at (j -
   // old_start_pt)*pt_per_screen_pt from the left edge. This stays right even when the window
   // begins before index 0.
   int old_start_pt = start_pt;
   if(start_pt < 0) start_pt=0;
   if(end_pt >= q.SI) end_pt = q.SI-1;




  // Integral values are drawn as vertical text.
  System.Drawing.StringFormat SF = new System.Drawing.StringFormat(System.Drawing.StringFormatFlags.DirectionVertical);
  SolidBrush brush = new SolidBrush(pen.Color);

  for(int i=0; i<gp.n_integrals; i++)
  {
    // A start at or below -1e30 marks an empty region slot, which is skipped.
    if(gp.integrals[i].start > -1e30)
    {
      // Region start and end in Hz become indices clamped to 0 and SI-1.
      i1 = (int)((q.offset - gp.integrals[i].start)/q.hzperpt);
      if(i1 < 0) i1 = 0;
      i2 = (int)((q.offset - gp.integrals[i].end)/q.hzperpt);
      if(i2 > q.SI-1) i2 = q.SI-1;

      double integral_value = 0.0;
      y1 = (float)(ysize  - yoffset + print_yoffset);
      float start_printx = (float)((i1 - old_start_pt)*pt_per_screen_pt + print_xoffset);
      x3 = start_printx;
      y2 = (float)(ysize  - yoffset + print_yoffset);
      // Sums points i1+1 through i2-1, each adding its data value plus the region's bias and a
      // slope times its distance from i1, a linear baseline correction. The loop stops at the
      // first point outside the plot, so a region cut by an edge is summed only in part.
      for(int j=i1+1; j<i2; j++)
      {
        x1 = (float)((j - old_start_pt)*pt_per_screen_pt + print_xoffset);
        if(x1 <= print_xoffset || x1 > xsize+print_xoffset) break;
        integral_value += gp.data_array[j] + gp.integrals[i].bias + gp.integrals[i].slope*(j-i1); 
        // The point is clamped, then drawn 5*scale higher, so the curve stays between the top edge
        // and 4*scale above the bottom edge.
        y1 = (float)(ysize - integral_value*yscale - yoffset + print_yoffset);
        if(y1 > (float) (ysize + print_yoffset + 1*scale) ) y1 = (float)(ysize + print_yoffset + 1*scale);
        if(y1 < (float)(print_yoffset + 5*scale) ) y1 = (float)(print_yoffset + 5*scale);
        // With plot_integrals off the sum is still built and stored; only the curve is hidden.
        if(gp.plot_integrals) gr.DrawLine(pen,x3,y2-5*scale,x1,y1-5*scale); 
        y2=y1;  x3 = x1;
      }
      // x4 marks the right end of the summed span and closes the bracket below.
      x4 = x1;
// label within bounds of actual data     
      if((start_printx >= print_xoffset) && (x4 <= xsize + print_xoffset))
      {
       // Only fully visible regions update value. scaled is refreshed only when integ_cal's
       // magnitude exceeds 1, and otherwise keeps its earlier value; e.g. sum 2400 with integ_cal
       // 800 prints 3.00 at two digits.
       gp.integrals[i].value = integral_value;
       if(gp.integ_cal > 1.0 || gp.integ_cal < -1.0) 
        gp.integrals[i].scaled = integral_value/gp.integ_cal;
       y1 = (float)(ysize + print_yoffset - yoffset + 1.0);
       if(gp.plot_integral_values)
       {
        // These five lines form a bracket: a drop at each end, slants meeting under the midpoint,
        // and a short stem below that meeting point.
        gr.DrawLine(pen,start_printx,y1,start_printx,y1+2*scale);
        gr.DrawLine(pen,start_printx,y1+2*scale,(start_printx+x4)/2 ,y1+4*scale);
        gr.DrawLine(pen,(start_printx+x4)/2,y1+4*scale,(start_printx+x4)/2 ,y1+6*scale);
        gr.DrawLine(pen,(start_printx+x4)/2,y1+4*scale,x4,y1+2*scale);
        gr.DrawLine(pen,x4,y1+2*scale,x4,y1);
        // Builds a format such as "{0:F2}" from gp.int_digits.
        string strformat = "{0:F"+string.Format("{0}",gp.int_digits)+"}";
        string val = string.Format(SW_main.num_format,strformat, gp.integrals[i].scaled);
        // The value is centred on the region's middle index, shifted left by half the integral
        // font height to centre the vertical text. It starts 10*scale above the bottom edge.
        gr.DrawString(val, font, brush, (float)((i1-old_start_pt+ i2-old_start_pt)/2*pt_per_screen_pt + print_xoffset - gp.integ_font_height/2.0f) ,(float)(ysize+print_yoffset-10*scale), SF);
       }
      }
     }// start > -1e30 
   }//for
   SF.Dispose();
 }// print_integ




/*-----------------------------------------------------------------*/
 public static void print_parameters(Graphics gr, Font font, double xsize, double ysize, double print_xoffset, double print_yoffset, 
                              float scale, global_par gp, data_par q)
 {
   // Writes acquisition and processing parameters as two text columns below the plot. The left
   // column starts near print_xoffset; the middle column starts half the plot width further right.
   float x,y,y_inc;
   // Unlike the other routines, offsets here are added before scaling, as in
   // (print_xoffset+0.5)*scale. Text starts 15 units below the plot bottom.
   float first = (float) (xsize/2.0)*scale;



   // Line spacing is 1.5 times the parameter font height.
   y_inc = (float)(1.5*gp.par_font_height*scale);
/*--- print string on left ---*/
   x = (float)(print_xoffset+0.5)*scale;
   y = (float)(print_yoffset+ysize+15.0)*scale;

     string shortpath = string.Empty;
     // Long paths keep only their last 34 characters after "...", so a 50-character path loses its
     // first 16.
     if(q.data_path.Length > 34)
     {
	    shortpath = "..." + q.data_path.Remove(0,q.data_path.Length-34);
     }
     else
     {shortpath = q.data_path;}

/*--- here is where infobox formatting is done ----*/
    if(q.data_type == 1) // SpinWorks 4 ser file uses blocks
    {
     // data_type 1 adds the current block number gp.vblock to the first line.
     gr.DrawString(string.Format("file: {0}  block# {1}  expt: {2}",shortpath,gp.vblock,q.pulse_sequence),
                   font,System.Drawing.Brushes.Black,x,y);
    }
    else
     gr.DrawString(string.Format("file: {0}   expt: {1}",shortpath,q.pulse_sequence),
                   font,System.Drawing.Brushes.Black,x,y);
    y += y_inc;    
    gr.DrawString(string.Format(SW_main.num_format,"transmitter freq.: {0:F6} MHz",q.SFO1),
                  font,System.Drawing.Brushes.Black,x,y);
    y += y_inc;    
     gr.DrawString(string.Format("time domain size: {0} points",q.TD),font,System.Drawing.Brushes.Black,x,y);   
     y += y_inc;
     // The width line is skipped when TD is 0, which would divide by zero, but y still advances
     // and leaves a blank line. Width in Hz is SFO1*SW, and Hz per point is that width over TD.
     if(q.TD != 0) 
        gr.DrawString(string.Format(SW_main.num_format,"width: {0:F2} Hz = {1:F4} ppm = {2:F6} Hz/pt",q.SFO1*q.SW,q.SW,q.SFO1*q.SW/(double)q.TD),
                   font,System.Drawing.Brushes.Black,x,y);   
     y += y_inc;    
    gr.DrawString(string.Format("number of scans: {0}",q.NS ),font,System.Drawing.Brushes.Black,x,y);  

/*--- print string in middle ---*/    
     y = (float)(print_yoffset+ysize+15.0)*scale;
     x += first;
    gr.DrawString(string.Format(SW_main.num_format,"freq. of 0 ppm: {0:F6} MHz",q.SF),font,System.Drawing.Brushes.Black,x,y);
    y += y_inc;
    gr.DrawString(string.Format("processed size: {0} complex points",q.SI),font,System.Drawing.Brushes.Black,x,y);
    y += y_inc;
    gr.DrawString(string.Format(SW_main.num_format,"LB: {0:F3}    GF: {1:F4}",q.LB,q.GB),font,System.Drawing.Brushes.Black,x,y);  
    y += y_inc;
    // Hz/cm and ppm/cm appear only at scale 1. They count ten plot units as one centimetre and use
    // the gp.freq1/gp.freq2 window rather than the passed frequencies; e.g. 5000 Hz over xsize 200
    // gives 250 Hz/cm.
    if(scale == 1)
     gr.DrawString(string.Format(SW_main.num_format,"Hz/cm: {0:F3}    ppm/cm: {1:F5}",(gp.freq1 - gp.freq2)/(xsize/10.0),
        (gp.freq1 - gp.freq2)/q.SFO1/(xsize/10.0)),
                   font,System.Drawing.Brushes.Black,x,y);
 }// print_parameters

/*-----------------------------------------------------------------*/
 public static void print_peaks(System.Drawing.Graphics gr, System.Drawing.Pen pen, System.Drawing.Font font, 
                                double f1, double f2, double xsize, double ysize, double print_xoffset, double print_yoffset, float scale,
                                global_par gp, data_par q)
  {
   // Labels each peak in gp.peaks with its frequency. It first places the labels, then pushes
   // overlapping ones apart, then draws a leader from each label down to its peak.
   int i;
   float x, dy;
   int i_data;
   double dx;
   // x_text holds each label's x; it starts at the peak's own x and is shifted by the separation
   // loop.
   float[] x_text = new float[gp.n_peaks];

   xsize *= scale;
   ysize *= scale;
   print_xoffset *= scale;
   print_yoffset *= scale;



   string label;
   StringFormat SF = new StringFormat(StringFormatFlags.DirectionVertical);
   SF.Alignment = StringAlignment.Far;
   SF.LineAlignment = StringAlignment.Center;


/*--- prepare all peaks with zero offset for label readjustment ---*/

    dx = (f1 - f2)/(double)(xsize-1);
    for(i=0;i<gp.n_peaks; i++)
      x_text[i] = (float)((f1 - gp.peaks[i].freq)/dx + print_xoffset);

//--- move any overlapping labels ---

/*--------- repeated iterative leapfrog --------*/

   bool moved = true;
   // Runs up to 1200 passes, each moving at most two labels: the left one of the first overlapping
   // pair found left to right, and the right one of the first pair found right to left. Labels
   // closer than one font height overlap, and each move is font height/10 because scale cancels.
   // For example, font height 3 gives 0.3 per step.
   for(int iter=0; moved == true && iter < 1200; iter ++)
   {
     moved = false;
     // Only neighbours in gp.peaks order are compared, so separation acts on adjacent entries of
     // the list.
     for(i=0; i < gp.n_peaks-1; i++)
     {
      if(Math.Abs(x_text[i+1]-x_text[i]) <  gp.peak_font_height*scale) 
      {
         x_text[i] -= gp.peak_font_height*scale/(10*scale); 
         moved = true;
         break;
      }
     }
     for(i=gp.n_peaks-1; i > 0; i--)
     {
      if(Math.Abs(x_text[i-1]-x_text[i]) < gp.peak_font_height*scale) 
      {
        x_text[i] += gp.peak_font_height*scale/(10*scale);
        moved = true;
        break;
      }
     }  
    } 
/*------------------------------------------*/


/*--- print each number & its label ---*/
   for(i=0;i<gp.n_peaks; i++) 
   {
     // x is the peak's true position, while its label may have moved to x_text[i].
     x = (float)((f1 - gp.peaks[i].freq)/dx) + (float)print_xoffset;
     i_data = (int) ((q.offset - gp.peaks[i].freq)/q.hzperpt);
    
    // A peak is drawn only if its index is within 0..SI-1, its x is inside the plot, its label is
    // at least 2*scale from both edges, and its frequency isn't exactly 0.
    if(i_data >= 0 && i_data < q.SI && x > print_xoffset && 
        x < (xsize + print_xoffset) && x_text[i] > print_xoffset + 2*scale  &&
        x_text[i] < (float)(xsize + print_xoffset - 2*scale) && gp.peaks[i].freq != 0)
        {
          // The label base moves down as the font grows: height under 2.9 gives 17, under 4 gives
          // 19, otherwise 21 scaled units. 17 matches the band print_spect keeps clear.
          if((gp.peak_font_height*scale) < 2.9f*scale) dy = 17.0f*scale + (float)print_yoffset; //7point font
          else if((gp.peak_font_height*scale) >= 2.9f*scale && (gp.peak_font_height*scale) < 4*scale) dy = 19.0f*scale + (float)print_yoffset; //9point font
          else dy = 21.0f*scale + (float)print_yoffset; // 12 point font
          // The leader runs as a short vertical under the label, a slant across to the peak's x,
          // then a vertical down toward the peak.
          gr.DrawLine(pen,x_text[i], dy+1*scale , x_text[i], dy + 3*scale);
          gr.DrawLine(pen,x_text[i], dy + 3*scale, x, dy + 5*scale);
          gr.DrawLine(pen,x, dy + 5*scale, x, dy+7*scale);
          // Builds a format such as "{0:F3}" from gp.pp_digits; peak_unit 1 prints ppm by dividing
          // Hz by q.SF.
          string strformat = "{0:F"+string.Format("{0}",gp.pp_digits)+"}";
          if(gp.peak_unit == 1)
            label = string.Format(SW_main.num_format,strformat,gp.peaks[i].freq/q.SF); 
          else 
            label = string.Format(SW_main.num_format,strformat,gp.peaks[i].freq);
          gr.DrawString(label, font, System.Drawing.Brushes.Black, x_text[i], dy , SF);
        }
        
    
   }//--- for(i..n_peaks)
  }// print_peaks
/*-----------------------------------------------------------------*/
 public static void print_spect(Graphics gr, Pen pen, double f1, double f2, double yscale,
                                double yoffset, trace stack_trace, double thresh, double xsize, double ysize, 
                                double print_xoffset, double print_yoffset, string label,
                                global_par gp)
  {
   // Draws one trace of a stacked plot from the trace's own offset, hzperpt, size and data,
   // together with its text label. Thinning, batching and three-point sampling match the array
   // version above. No scale factor is applied, so sizes are in the caller's units.
   int i1,i2;
   double x1,y1,x2,y2,dx;
   int k=0;
   float[] x = new float[1024];
   float[] y = new float[1024];




   dx = (f1 - f2)/(double)(xsize-1);
   i1 = (int)((stack_trace.offset - f1)/stack_trace.hzperpt);
   i2 = (int)((stack_trace.offset - f2)/stack_trace.hzperpt);
   if(i1 < 0) i1 = 0;
   // The end index is clamped to this trace's own length.
   if(i2 >= stack_trace.size) i2 = stack_trace.size-1;

/*--- prevents the 0 line from overwriting peak label area ---*/
   double peak_offset = 0.0;
   // An unscaled 17 units, matching this overload's unscaled coordinates.
   if((gp.plot_peak_labels)&&(gp.n_peaks != 0)) peak_offset = 17;
/*--- prepare first hertz point ---*/
    y1 = ysize - (double)stack_trace.data[i1]*yscale - yoffset + print_yoffset;

	// The label font is 4 mm Verdana regardless of plot size.
	System.Drawing.Font nfont = new System.Drawing.Font("Verdana",4.0f,System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Millimeter);
	// The label sits at the left edge, 5 units above the trace's zero level at ysize - yoffset.
	gr.DrawString(label, nfont, System.Drawing.Brushes.Black, (float)(print_xoffset), (float)(ysize-yoffset - 5 + print_yoffset));

    x1 = (f1 - stack_trace.offset + i1*stack_trace.hzperpt)/dx + print_xoffset;
    y2 = y1;
     

if(i2 - i1 < 80000)  /*--- every point is used below 80000 points ---*/
{
  for(int i=i1; i<=i2; i++)
  {
    x2 = (f1 - stack_trace.offset + i*stack_trace.hzperpt)/dx + print_xoffset;
    y2 = ysize - (double)stack_trace.data[i]*yscale - yoffset  + print_yoffset;
    if(y2 > ysize+print_yoffset - 1.0 ) y2 = ysize + print_yoffset - 1.0;
    if(y2 < print_yoffset + peak_offset ) y2 = print_yoffset + peak_offset;
 
    if((Math.Abs(x2 - x1) > thresh) || (Math.Abs(y2 - y1) > thresh))
    {
      x[k] = (float)x2;  y[k] = (float)y2;
      x1 = x2;  y1=y2;
      k++;
    }
 
 
    if(k >= 1024 || i>=i2-1)  // must leave enough for 2 hz points 
    {
      if(k>=2) 
      {
        PointF[] points = new PointF[k];
        for(int j=0;j<k;j++) points[j] = new PointF(x[j], y[j]);
        gr.DrawLines(pen,points);
        x[0] = x[k-1];  y[0] = y[k-1];
        k=1;
      }
    }
    
  } 
}
else  /*--- deal with very big data in a clumsy way ---*/
{


  for(int i=i1+1; i<=i2-1; i+=3) /*--- faster, but brute force, method will skip every other 3rd point ---*/
  {
    x2 = (f1 - stack_trace.offset + i*stack_trace.hzperpt)/dx + print_xoffset;
    double max_data = stack_trace.data[i];
    if(Math.Abs(stack_trace.data[i-1]) > Math.Abs(max_data)) max_data = stack_trace.data[i-1];
    if(Math.Abs(stack_trace.data[i+1]) > Math.Abs(max_data)) max_data = stack_trace.data[i+1];
    y2 = ysize - (double)max_data*yscale - yoffset  + print_yoffset;
    if(y2 > ysize + print_yoffset - 1.0 ) y2 = ysize + print_yoffset - 1.0;
    if(y2 < print_yoffset + peak_offset) y2 = print_yoffset + peak_offset;
    if(Math.Abs(x2 - x1) > thresh || Math.Abs(y2 - y1) > thresh)
    {
      x[k] = (float)x2;  y[k] = (float)y2;
      x1 = x2;  y1=y2;
      k++;
    }
 
 
    if(k >= 1024 || i>=i2-4)  // must leave enough for 2 hz points 
    {
      if(k>=2) 
      {
        PointF[] points = new PointF[k];
        for(int j=0;j<k;j++) points[j] = new PointF(x[j], y[j]);
        gr.DrawLines(pen, points);
        x[0] = x[k-1];  y[0] = y[k-1];
        k=1;
      }
    }
    
  } 
}// if(i2-i1 < 80000)


 }// print_spect

/*--------------------------------------------------------------------------*/

}//class
}//namespace
