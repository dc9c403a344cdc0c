/*
 * Builds a throwaway fixture: a temporary working folder holding a backup folder and a data
 * folder, plus a SqlServer.exe process started on that data folder and a tab-separated catalog of
 * the given databases. The constructor writes the data files and the catalog before it starts the
 * process. Tests then open FrmMain in this process with OpenForm, or run the built program with
 * Run. Both write a .dat settings file into the working folder first. Dispose stops the process
 * and removes the folder, and tests run one at a time while the process-wide current directory is
 * changed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SQL_DB_Backup.Tests
{
    /// <summary>
    /// A working folder with a backup folder "bk", and a SQL Server stand-in of its own whose data
    /// folder "data" holds the given databases.
    /// </summary>
    public sealed class Setup : IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives each fixture its own folder.
        /// </summary>
        public readonly string Work = Path.Combine(Path.GetTempPath(), "sqldbbackup-" + Guid.NewGuid().ToString("N"));
        public readonly string Server;
        private readonly Process standIn;

        public Setup(params string[] databases)
        {
            Directory.CreateDirectory(Backups);
            Directory.CreateDirectory(Data);
            // Each database gets a .mdf and a _log.ldf file, and a catalog line with AUTO_CLOSE 0,
            // owner sa, then the data file (type D) and the log file (type L). For example,
            // "Sales" gives Sales.mdf, and Sales_log with Sales_log.ldf.
            File.WriteAllLines(Path.Combine(Data, "catalog.txt"), databases.Select(d =>
            {
                File.WriteAllText(Path.Combine(Data, d + ".mdf"), "Data of " + d);
                File.WriteAllText(Path.Combine(Data, d + "_log.ldf"), "Log of " + d);
                return $"{d}\t0\tsa\t{d}\t{Path.Combine(Data, d + ".mdf")}\tD\t{d}_log\t{Path.Combine(Data, d + "_log.ldf")}\tL";
            }));
            // The port is released before the server binds it, so another process could take it in
            // between.
            int port = FreePort();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServer.exe");
            standIn = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {port} \"{Data}\" YOUR_SA_PASSWORD") { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server prints its first line, so Server is handed out only after
            // that.
            standIn.StandardOutput.ReadLine();
            // SQL Server's host,port form.
            Server = "127.0.0.1," + port;
        }

        public string Backups => Path.Combine(Work, "bk");

        public string Data => Path.Combine(Work, "data");

        public static int FreePort()
        {
            // Port 0 lets the OS pick any free loopback port, which is read back once listening.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>The stand-in's catalog: name, AUTO_CLOSE (1 or 0), owner, then logical, physical and type of each file.</summary>
        public string[] Database(string name)
        {
            // Null when no line's first field equals name.
            return File.ReadAllLines(Path.Combine(Data, "catalog.txt")).Select(l => l.Split('\t')).FirstOrDefault(f => f[0] == name);
        }

        public string[] Archives(string database)
        {
            return Directory.GetFiles(Backups, database + "_2*.7z");
        }

        public static string Listing(string archive)
        {
            // Reads all output before waiting, so a long listing cannot fill the pipe and stall
            // the child.
            var p = Process.Start(new ProcessStartInfo("7za", $"l \"{archive}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            string text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return text;
        }

        private void WriteDat(string file, string server, int retention, bool days)
        {
            // Four lines: server (the fixture's own when null), backup folder, retention, then 1
            // or 0 for days.
            File.WriteAllLines(Path.Combine(Work, file), new[] { server ?? Server, Backups, retention.ToString(), days ? "1" : "0" });
        }

        /// <summary>Opens the main window in the working folder, as the program starts it.</summary>
        public FrmMain OpenForm(string server = null, int retention = 10, bool days = false)
        {
            Environment.CurrentDirectory = Work;
            // The file is named after the running executable, which is what FrmMain is given to
            // look for in the current directory.
            WriteDat(Path.GetFileNameWithoutExtension(Application.ExecutablePath) + ".dat", server, retention, days);
            var form = new FrmMain();
            form.Show();
            return form;
        }

        /// <summary>Runs the built program in its own process, as a user would from the command line.</summary>
        public void Run(string arguments)
        {
            // Always the fixture's server, retention 10 and days off.
            WriteDat("SQL_DB_Backup.dat", null, 10, false);
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SQL_DB_Backup.exe")}\" {arguments}") { UseShellExecute = false, WorkingDirectory = Work };
            // MONO_IOMAP=all makes Mono map Windows-style paths and case on this file system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(start))
                Assert.True(p.WaitForExit(120000), "the program did not end by itself");
        }

        public static void Wait(BackgroundWorker worker)
        {
            // Pumps the message loop so the worker's completion events can run on this thread. The
            // final DoEvents delivers whatever was queued as it finished.
            var until = DateTime.Now.AddMinutes(2);
            while (worker.IsBusy && DateTime.Now < until)
                Application.DoEvents();
            Application.DoEvents();
            Assert.False(worker.IsBusy);
        }

        public static void SetField(FrmMain form, string name, object value)
        {
            // Throws if FrmMain has no private instance field of that name.
            typeof(FrmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, value);
        }

        public void Dispose()
        {
            // The server is stopped, and the current directory moved out of Work, before the
            // folder is deleted.
            standIn.Kill();
            standIn.WaitForExit();
            Environment.CurrentDirectory = Path.GetTempPath();
            // rm, since Directory.Delete under MONO_IOMAP can't take the folder "C:\ExampleBDBak\Backup"
            // that the program leaves in its working directory.
            Process.Start("rm", $"-rf \"{Work}\"").WaitForExit();
        }
    }
}
