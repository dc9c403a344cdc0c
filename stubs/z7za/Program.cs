// Stand-in for the Windows 7-Zip console tool (z7za.exe), which can't be had here. It hands its
// arguments on to Debian's 7za (p7zip-full), turning '\' into '/' so the Windows paths the program
// passes work, lets 7za's output through and returns 7za's exit code.
using System.Diagnostics;
using System.Linq;

internal static class Program
{
    private static int Main(string[] args)
    {
        var arguments = string.Join(" ", args.Select(a => "\"" + a.Replace('\\', '/').Replace("\"", "\\\"") + "\""));
        using (var p = Process.Start(new ProcessStartInfo("7za", arguments) { UseShellExecute = false }))
        {
            p.WaitForExit();
            return p.ExitCode;
        }
    }
}
