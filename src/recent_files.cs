using System;

namespace SpinWorks
{
    /// <summary>
    /// The list of recently opened data sets, newest first: the path, the pulse sequence and
    /// the title of each. registry_util keeps it in the registry, where a slot that was never
    /// used reads as "??"; slots start with that too.
    /// </summary>
    public class recent_files
    {
        public int n_files;             // slots in the list, the maximum count given
        public string[] file_path;
        public string[] seq_name;
        public string[] short_text;

        public recent_files(int max_files)
        {
            n_files = max_files;
            file_path = new string[max_files];
            seq_name = new string[max_files];
            short_text = new string[max_files];
            for (int i = 0; i < max_files; i++)
            {
                file_path[i] = "??";
                seq_name[i] = "??";
                short_text[i] = "??";
            }
        }

        /// <summary>
        /// Puts a data set at the top of the list. If the path is listed already it moves up from
        /// there; otherwise the oldest entry drops off the end.
        /// </summary>
        public void add_file(string path, string seq, string text)
        {
            int last = Array.IndexOf(file_path, path);
            if (last < 0)
                last = n_files - 1;
            for (int i = last; i > 0; i--)
            {
                file_path[i] = file_path[i - 1];
                seq_name[i] = seq_name[i - 1];
                short_text[i] = short_text[i - 1];
            }
            file_path[0] = path;
            seq_name[0] = seq;
            short_text[0] = text;
        }
    }
}
