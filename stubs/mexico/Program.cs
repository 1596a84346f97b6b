// mexico.exe: a small working replacement of the MEXICO exchange module, an outside program that
// cannot be had. The program starts it through cmd.exe as  mexico.exe input output spectrum
// >sim_out.txt : it reads the exchange input (mexico.mch), writes its listing to the output file
// and to standard output, and the spectrum to the spectrum file (mex_1r) as 32-bit little-endian
// integers, one a point from the left edge. The lineshape is computed by Exchange.cs.
using System;
using System.IO;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.WriteLine("usage: mexico input output spectrum");
            return 1;
        }
        try
        {
            Exchange.Input inp;
            using (StreamReader r = new StreamReader(args[0])) inp = Exchange.read(r);
            double[] spec;
            using (StreamWriter list = new StreamWriter(args[1]))
            {
                list.WriteLine("MEXICO (replacement module): exchange-broadened spectrum");
                list.WriteLine(inp.title);
                spec = Exchange.spectrum(inp, list);
                list.WriteLine(spec.Length + " points written to " + args[2]);
            }
            using (BinaryWriter w = new BinaryWriter(File.Create(args[2])))
                foreach (double v in spec) w.Write((int)Math.Round(v));
            Console.Write(File.ReadAllText(args[1]));
        }
        catch (Exception ex)
        {
            Console.WriteLine("MEXICO failed: " + ex.Message);
            return 1;
        }
        return 0;
    }
}
