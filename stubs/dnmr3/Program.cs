// dnmr3.exe: a small working replacement of the DNMR3 exchange module, an outside program that
// cannot be had. The program starts it through cmd.exe as  dnmr3.exe <dnmr.mch >sim_out.txt : the
// exchange input comes on standard input, the listing goes to standard output, and the spectrum
// is written to the fixed file the program reads, C:\Temp\dnmr.out (C:/Temp/dnmr.out, relative
// to the working folder, where the path has no drive), as a line "##POINTS n" and then one
// intensity a line from the left edge of the spectrum. The lineshape is computed by Exchange.cs.
using System;
using System.IO;

static class Program
{
    static int Main(string[] args)
    {
        Console.WriteLine("DNMR3 (replacement module): exchange-broadened spectrum");
        try
        {
            Exchange.Input inp = Exchange.read(Console.In);
            Console.WriteLine(inp.title);
            double[] spec = Exchange.spectrum(inp, Console.Out);
            string folder = "C:" + Path.DirectorySeparatorChar + "Temp";
            Directory.CreateDirectory(folder);
            using (StreamWriter w = new StreamWriter(Path.Combine(folder, "dnmr.out")))
            {
                w.WriteLine("##POINTS " + spec.Length);
                foreach (double v in spec) w.WriteLine(v.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            }
            Console.WriteLine(spec.Length + " points written to " + Path.Combine(folder, "dnmr.out"));
        }
        catch (Exception ex)
        {
            Console.WriteLine("DNMR3 failed: " + ex.Message);
            return 1;
        }
        return 0;
    }
}
