// cmd.exe: a plain replacement of the Windows command interpreter, for the one use the program
// makes of it (Process.Start("cmd.exe", "/c\"module\" args <input >output")): it runs the program
// named after /c with the remaining arguments, feeding it the file after "<" on standard input and
// writing its standard output to the file after ">" (">>" appends). Under Mono the program starts
// cmd.exe from the working folder, so this file is put there.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

static class Program
{
    static int Main(string[] args)
    {
        string program = null, input = null, output = null;
        bool append = false, want_program = false;
        List<string> rest = new List<string>();
        for (int k = 0; k < args.Length; k++)
        {
            string a = args[k];
            if (program == null && !want_program && a.StartsWith("/c", StringComparison.OrdinalIgnoreCase))
            {
                a = a.Substring(2).Trim('"');
                if (a.Length > 0) program = a; else want_program = true;
            }
            else if (want_program) { program = a.Trim('"'); want_program = false; }
            else if (a.StartsWith(">>")) { append = true; output = a.Length > 2 ? a.Substring(2) : args[++k]; }
            else if (a.StartsWith(">")) { output = a.Length > 1 ? a.Substring(1) : args[++k]; }
            else if (a.StartsWith("<")) { input = a.Length > 1 ? a.Substring(1) : args[++k]; }
            else rest.Add(a);
        }
        if (program == null)
        {
            Console.Error.WriteLine("usage: cmd /c program [arguments] [<input] [>output]");
            return 1;
        }
        StringBuilder line = new StringBuilder();
        foreach (string a in rest) line.Append(line.Length > 0 ? " " : "").Append(a.Contains(" ") ? "\"" + a + "\"" : a);
        ProcessStartInfo info = new ProcessStartInfo(program, line.ToString())
        {
            UseShellExecute = false,
            RedirectStandardInput = input != null,
            RedirectStandardOutput = output != null
        };
        try
        {
            using (Process p = Process.Start(info))
            {
                Task copy_out = null;
                if (output != null)
                {
                    Stream target = new FileStream(output, append ? FileMode.Append : FileMode.Create);
                    copy_out = p.StandardOutput.BaseStream.CopyToAsync(target).ContinueWith(t => target.Dispose());
                }
                if (input != null)
                {
                    using (Stream source = File.OpenRead(input)) source.CopyTo(p.StandardInput.BaseStream);
                    p.StandardInput.Close();
                }
                p.WaitForExit();
                if (copy_out != null) copy_out.Wait();
                return p.ExitCode;
            }
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("'" + program + "' cannot be run: " + ex.Message);
            return 1;
        }
    }
}
