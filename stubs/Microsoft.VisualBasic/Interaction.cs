// Stand-in for the Visual Basic runtime (Microsoft.VisualBasic.dll).
// Mono on Debian ships only its reference assembly and no package serves
// one for net48, so this holds just the members UrlWatcher calls.
using System;
using System.Diagnostics;
using System.IO;

namespace Microsoft.VisualBasic
{
    /// <summary>
    /// The library's AppWinStyle also has Hide, MinimizedFocus, NormalNoFocus and MinimizedNoFocus,
    /// but this stub keeps only these two, with the library's values.
    /// </summary>
    public enum AppWinStyle
    {
        NormalFocus = 1,
        MaximizedFocus = 3
    }

    public sealed class Interaction
    {
        /// <summary>
        /// Run the program named at the head of PathName with the rest as
        /// its arguments.  The program is the shortest leading part that
        /// names an existing file, as Windows reads an unquoted command line.
        /// Style has no effect here.
        /// </summary>

        public static int Shell(string PathName, AppWinStyle Style, bool Wait, int Timeout)
        {
            int end = -1;
            do
            {
                end = PathName.IndexOf(' ', end + 1);
                string file = Path.GetFullPath((end < 0 ? PathName : PathName.Substring(0, end)).Replace('\\', '/'));
                if (File.Exists(file))
                {
                    Process p = Process.Start(file, end < 0 ? "" : PathName.Substring(end + 1));
                    if (Wait && p.WaitForExit(Timeout)) { return 0; }
                    return p.Id;
                }
            } while (end >= 0);

            throw new FileNotFoundException("File not found", PathName);
        }
    }
}
