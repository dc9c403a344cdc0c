/*
 * Lists the user databases on a SQL Server instance and backs each one up to a .Bak file. Each
 * backup is packed into a 7z archive with an external z7za.exe and moved into a backup folder, and
 * old archives are pruned by age or by count. The form can also set AUTO_CLOSE on databases,
 * restore databases from .bak/.bk files or from .7z/.zip archives, and run a chosen SQL script.
 * Each long job runs on one of three BackgroundWorkers, which read the shared worklists and flags
 * filled in on the UI thread; every entry point first checks that none of the three is busy.
 * Settings persist in a four-line .dat file in the working directory, and the switches /a, /c and
 * /b run a job hidden at load and then end the process.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Windows.Forms;

namespace SQL_DB_Backup
{
    /// <summary>
    /// All state lives in instance fields, and the UI handlers and the worker threads talk only
    /// through them, so whatever a handler sets before RunWorkerAsync is what the worker reads.
    /// </summary>
    [DesignerGenerated()]
    public class FrmMain : Form
    {
        /// <summary>
        /// Default backup folder, replaced by the second line of the .dat file and, before each
        /// job, by the path box; the trailing backslash is trimmed wherever a path is built from
        /// it.
        /// </summary>
        private string strBKDir = @"C:\ExampleBDBak\Backup\";
        /// <summary>
        /// Log and settings names are built from the executable's file name without a folder, so
        /// both resolve against the current working directory, not the executable's folder.
        /// </summary>
        private string strLogFile = Path.GetFileNameWithoutExtension(Application.ExecutablePath) + ".log";
        private string strDatFile = Path.GetFileNameWithoutExtension(Application.ExecutablePath) + ".dat";
        private bool bolManual = false;
        /// <summary>
        /// Full paths of the files GetResources unpacks, listed whether they were written now or
        /// already existed.
        /// </summary>
        public List<string> mlstResourceFiles = new List<string>();
        private string strName;
        private string strServerName;
        /// <summary>
        /// Path of the .Bak written by the most recent BackupDB call; BgwBackup_DoWork reads it
        /// right after that call to find the file to pack and later delete.
        /// </summary>
        private string strDbFileBak;
        private string DbFile7z;
        private System.Data.DataTable dtDB = new System.Data.DataTable();
        /// <summary>
        /// User database names from the last successful LeerDBs, the fallback worklist when no grid
        /// row is selected.
        /// </summary>
        private List<string> lstDBs = new List<string>();
        /// <summary>
        /// Retention value with two meanings: in day mode, the age in days beyond which archives
        /// are deleted; in count mode, how many of the newest archives are kept per database.
        /// </summary>
        private int intDays = 10;
        /// <summary>
        /// True only after LeerDBs reached the server; every worker does nothing while it is false,
        /// so a failed read blocks all jobs until a later read succeeds.
        /// </summary>
        private bool bolRun = false;
        /// <summary>
        /// Set false at the start of each DoWork and true only when its loop ends, so the
        /// completion handlers log the finished banner only for runs that actually processed their
        /// list.
        /// </summary>
        private bool bolBGW = false;
        /// <summary>
        /// Names the backup and AUTO_CLOSE workers iterate, filled on the UI thread before the
        /// worker starts.
        /// </summary>
        private List<string> lstBk = new List<string>();
        private List<string> lstRestore = new List<string>();
        /// <summary>
        /// Set after any command-line switch has run, which makes Load end the process instead of
        /// showing the form.
        /// </summary>
        private bool bolAuto = false;
        /// <summary>
        /// 0 maps to AUTO_CLOSE OFF and 1 to ON, copied from CmbAutoClose's index; command-line
        /// runs never change it, so they use OFF.
        /// </summary>
        private int selInt = default;
        /// <summary>
        /// With /b, limits the backup loop to the names in uniqBd, which holds a single name or a
        /// comma-separated list.
        /// </summary>
        private bool bolUniqBd = false;
        private string uniqBd;
        /// <summary>
        /// File being restored; for an archive it is switched to the .bak extracted into tmpDir.
        /// </summary>
        private string stBKfile;
        /// <summary>
        /// Set by RestoreDB to true only when the restore command succeeded; BgwRestore_DoWork
        /// reads it to decide whether to delete the extracted copy.
        /// </summary>
        private bool bolFin = false;
        /// <summary>
        /// True selects age-based cleanup once after the whole backup run; false selects
        /// count-based cleanup after each archive is moved.
        /// </summary>
        private bool bolDays = false;
        /// <summary>
        /// Folder picked for the restored data and log files; empty means the paths recorded in the
        /// backup are used.
        /// </summary>
        private string restoreRootPath;
        private bool bolUserRestorePath = false;
        /// <summary>
        /// When true, RestoreDB puts newLic, a six-character zero-padded string, in place of the
        /// numeric second part of the name, both in the target database name and in the file paths.
        /// </summary>
        private bool bolUseNewLic = false;
        private string newLic = string.Empty;
        /// <summary>
        /// Last folders used by the file and folder dialogs, each starting at C:\ while empty.
        /// </summary>
        private string fileFolder = string.Empty;
        private string restoreFolder = string.Empty;
        private string scriptFolder = string.Empty;

        private System.ComponentModel.IContainer components;
        internal DataGridView DGVDb;
        internal Label Label1;
        internal TextBox TxbServer;
        internal System.ComponentModel.BackgroundWorker BgwBackup;
        internal Button BtnRead;
        internal Button BtnBackup;
        internal TextBox TxbPath;
        internal Label Label2;
        internal ListBox LstResult;
        internal ProgressBar ProgressBar1;
        internal System.ComponentModel.BackgroundWorker BgwAutoClose;
        internal Button BtnAutoClose;
        internal ComboBox CmbAutoClose;
        internal Button btnRestore;
        internal NumericUpDown NupDays;
        internal System.ComponentModel.BackgroundWorker BgwRestore;
        internal CheckBox ChkDays;
        internal Button btnScript;

        /// <summary>
        /// The Load handler is attached before the controls exist, but it only fires when the form
        /// is first shown, after InitializeComponent has created them.
        /// </summary>
        public FrmMain()
        {
            Load += new EventHandler(FrmMain_Load);
            InitializeComponent();
        }

        /// <summary>
        /// Unpacks resources, shows default server and path, then loads the .dat file or creates
        /// it, reads the database list and handles command-line switches. Each switch hides the
        /// form, starts its worker and pumps messages until the worker ends. If any switch ran, the
        /// process ends here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private void FrmMain_Load(object sender, EventArgs e)
        {

            GetResources();
            CmbAutoClose.SelectedIndex = 0;
            bolRun = false;
            bolUniqBd = false;

            // The default folder is created before the settings are read, so it exists even when
            // the .dat file names another folder.
            Directory.CreateDirectory(strBKDir.TrimEnd('\\'));
            // Default instance is this machine's upper-cased name with \SQLEXPRESS on port 1433; a
            // .dat file replaces it.
            TxbServer.Text = Dns.GetHostName().ToUpper() + @"\SQLEXPRESS,1433";
            TxbPath.Text = strBKDir.TrimEnd('\\');

            // One value per line: server, backup folder, retention number and day-mode flag, the
            // order WriteDatFile writes them in.
            if (File.Exists(strDatFile))
            {
                try
                {
                    string[] f = File.ReadAllLines(strDatFile);
                    // Empty lines fall back to defaults; the server fallback here is the bare host
                    // name, without the instance suffix shown above.
                    if (f[0] == string.Empty)
                    {
                        f[0] = Dns.GetHostName();
                    }

                    if (f[1] == string.Empty)
                    {
                        f[1] = strBKDir;
                    }

                    if (f[2] == string.Empty)
                    {
                        f[2] = "10";
                    }

                    // The flag line is read in its own try, so a three-line file, where f[3]
                    // throws, still loads with day mode on. WriteDatFile stores the flag as "0" or
                    // "1", and the VB conversion turns any nonzero number into true.
                    try
                    {
                        if (f[3] == string.Empty)
                        {
                            f[3] = "1";
                        }

                        bolDays = Conversions.ToBoolean(f[3]);
                    }
                    catch (Exception q)
                    {
                        ProjectData.SetProjectError(q);
                        bolDays = true;
                        ProjectData.ClearProjectError();
                    }

                    // A file with fewer than three lines throws before this point, and the outer
                    // catch leaves the default values in the controls.
                    strServerName = f[0];
                    strBKDir = f[1];
                    intDays = Conversions.ToInteger(f[2]);

                    TxbServer.Text = strServerName;
                    TxbPath.Text = strBKDir;
                    NupDays.Value = intDays;
                    ChkDays.Checked = bolDays;

                }
                catch (Exception r)
                {
                    ProjectData.SetProjectError(r);
                    ProjectData.ClearProjectError();
                }

            }
            else
            {

                // First run: the defaults are written with day mode on, the trailing "1".
                using (var w = new StreamWriter(strDatFile, false))
                {
                    w.WriteLine(Dns.GetHostName().ToUpper() + @"\SQLEXPRESS,1433");
                    w.WriteLine(strBKDir);
                    w.WriteLine(intDays);
                    w.WriteLine(1);
                    w.Flush();
                    w.Close();
                }

            }

            // Besides the grid, LeerDBs fills lstBk with every database, which is the worklist the
            // /a and /b runs use.
            LeerDBs();

            // Index 0 of GetCommandLineArgs is the executable path, which matches no switch. The
            // comparisons are case-sensitive, so "/A" is ignored.
            int loopTo = Environment.GetCommandLineArgs().Length - 1;

            for (int i = 0; i <= loopTo; i++)
            {
                if (Operators.CompareString(Environment.GetCommandLineArgs()[i], "/a", false) == 0 | Operators.CompareString(Environment.GetCommandLineArgs()[i], "-a", false) == 0)
                {
                    ShowInTaskbar = false;
                    WindowState = FormWindowState.Minimized;
                    Visible = false;
                    ShowIcon = false;
                    MsgData("====== Inicio Automatico Respaldo ======", "====== Inicio Automatico Respaldo ======");
                    bolManual = false;
                    bolUniqBd = false;
                    strServerName = TxbServer.Text.Trim();
                    if (!BgwBackup.IsBusy)
                    {
                        BgwBackup.RunWorkerAsync();
                    }

                    // The message pump keeps running so ReportProgress and RunWorkerCompleted
                    // reach the UI thread; without it their handlers would not run before the next
                    // switch or EndApp.
                    while (BgwBackup.IsBusy)
                        Application.DoEvents();
                    bolAuto = true;
                }
                else if (Operators.CompareString(Environment.GetCommandLineArgs()[i], "/c", false) == 0 | Operators.CompareString(Environment.GetCommandLineArgs()[i], "-c", false) == 0)
                {
                    // /c or -c sets AUTO_CLOSE on every listed database using selInt, which is
                    // still 0 (OFF) here.
                    ShowInTaskbar = false;
                    WindowState = FormWindowState.Minimized;
                    Visible = false;
                    ShowIcon = false;
                    MsgData("====== Inicio Automatico Alter Autoclose ======", "====== Inicio Automatico Alter Autoclose ======");
                    bolManual = false;
                    bolUniqBd = false;
                    strServerName = TxbServer.Text.Trim();
                    if (!BgwAutoClose.IsBusy)
                    {
                        BgwAutoClose.RunWorkerAsync();
                    }

                    while (BgwAutoClose.IsBusy)
                        Application.DoEvents();
                    bolAuto = true;
                }
                else if (Operators.CompareString(Environment.GetCommandLineArgs()[i], "/b", false) == 0 | Operators.CompareString(Environment.GetCommandLineArgs()[i], "-b", false) == 0)
                {
                    // /b or -b takes the next argument as the database names: "-b Sales,Stock"
                    // backs up only those two of the names in lstBk.
                    ShowInTaskbar = false;
                    WindowState = FormWindowState.Minimized;
                    Visible = false;
                    ShowIcon = false;
                    MsgData("====== Inicio Automatico Unique Bd ======", "====== Inicio Automatico Unique Bd ======");
                    bolManual = false;
                    bolUniqBd = true;
                    uniqBd = Environment.GetCommandLineArgs()[i + 1];
                    strServerName = TxbServer.Text.Trim();
                    if (!BgwBackup.IsBusy)
                    {
                        BgwBackup.RunWorkerAsync();
                    }

                    while (BgwBackup.IsBusy)
                        Application.DoEvents();
                    bolAuto = true;
                }
            }

            // EndApp ends the process, so an automatic run never leaves the form open.
            if (bolAuto)
            {
                ProjectData.EndApp();
            }

            bolManual = true;
        }

        private void BtnBackup_Click(object sender, EventArgs e)
        {
            BackupDBs();
        }

        /// <summary>
        /// Saves settings, then, only when no worker is busy, copies the text boxes and check box
        /// into the fields the worker reads, builds lstBk, disables the controls that could start
        /// another job or change those inputs, and starts BgwBackup. BgwBackup_RunWorkerCompleted
        /// enables the controls again.
        /// </summary>
        public void BackupDBs()
        {
            WriteDatFile();
            if (!BgwAutoClose.IsBusy && !BgwBackup.IsBusy && !BgwRestore.IsBusy)
            {
                strServerName = TxbServer.Text.Trim();
                strBKDir = TxbPath.Text.Trim().TrimEnd('\\');
                bolDays = ChkDays.Checked;
                lstBk.Clear();

                // DgvFormat allows a single selected row, so this is either that one database or,
                // with nothing selected, every name from the last read. Cell 0 is the name column
                // of the sys.databases query.
                if (DGVDb.SelectedRows.Count > 0)
                {
                    foreach (DataGridViewRow r in DGVDb.SelectedRows)
                        lstBk.Add(r.Cells[0].Value.ToString());
                }
                else
                {
                    lstBk.AddRange(lstDBs);
                }

                ProgressBar1.Value = 0;
                // The bar counts databases, not percent; each worker reports the number of items
                // finished as its progress value.
                ProgressBar1.Maximum = lstBk.Count;

                intDays = Convert.ToInt32(NupDays.Value);
                // Index -1, nothing selected, leaves selInt as it was; Load selects index 0.
                switch (CmbAutoClose.SelectedIndex)
                {
                    case 0:
                        {
                            selInt = 0;
                            break;
                        }

                    case 1:
                        {
                            selInt = 1;
                            break;
                        }
                }

                btnRestore.Enabled = false;
                BtnBackup.Enabled = false;
                BtnRead.Enabled = false;
                BtnAutoClose.Enabled = false;
                CmbAutoClose.Enabled = false;
                NupDays.Enabled = false;
                ChkDays.Enabled = false;
                btnScript.Enabled = false;
                MsgData("======== Inicio Manual ========", "======== Inicio Manual ========");
                if (!BgwBackup.IsBusy)
                {
                    BgwBackup.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Wraps a name as a bracketed SQL identifier, doubling each closing bracket so it cannot
        /// end the identifier early: "a]b" becomes "[a]]b]". Null becomes "[]".
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Doubles single quotes for use inside a T-SQL string literal, so "it's" becomes "it''s";
        /// the caller adds the surrounding quotes.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Writes a full backup of one database into tmpDir under the current directory as
        /// Name_yyyyMMdd_HHmmss.Bak, leaving that path in strDbFileBak for the caller. The GO lines
        /// in the script are commented out because GO is a client-side batch separator the server
        /// does not accept. Any failure, including a failed connection, is logged and returns
        /// false.
        /// </summary>
        public bool BackupDB(string strDBName)
        {

            strDbFileBak = strBKDir.TrimEnd('\\') + @"\" + strDBName + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".Bak";
            strDbFileBak = Environment.CurrentDirectory + @"\tmpDir\" + strDBName + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".Bak";

            // BackupScript to create a backup
            string cmdBk = $@"
-- Sample database
USE {QuoteName(strDBName)}

-- 1 - Make a backup
BACKUP DATABASE {QuoteName(strDBName)}
TO DISK = '{EscapeLiteral(strDbFileBak)}'
   WITH FORMAT,
   MEDIADESCRIPTION = 'Respaldo hecho por SQL_DB_Backup el dia {DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")}',
   NAME = 'Respaldo Completo de {EscapeLiteral(strDBName)} el {DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")}'
--GO
";
            // Every server call here connects to the instance in strServerName with the sa login,
            // using this same connection string form.
            string cnt = @"Server=" + strServerName + ";uid=sa;pwd=YOUR_SA_PASSWORD;";
            try
            {
                using (var conn = new System.Data.SqlClient.SqlConnection(cnt))
                {

                    conn.Open();
                    using (var command = new System.Data.SqlClient.SqlCommand(cmdBk, conn))
                    {
                        command.ExecuteNonQuery();
                    }
                    conn.Close();
                }

                return true;
            }
            catch (Exception errout)
            {
                ProjectData.SetProjectError(errout);
                MsgData(errout.Message, "Error BackupDb " + strDBName);
                ProjectData.ClearProjectError();
                return false;
            }
        }

        /// <summary>
        /// Runs ALTER DATABASE ... SET AUTO_CLOSE with the given value, which goes into the
        /// statement as it is; the callers pass only "ON" or "OFF". Any error is logged and returns
        /// false.
        /// </summary>
        public bool AutoCloseDB(string strDBName, string autoclose)
        {
            string cmdAutoClose = $@"ALTER DATABASE {QuoteName(strDBName)} SET AUTO_CLOSE {autoclose};";

            string cnt = @"Server=" + strServerName + ";uid=sa;pwd=YOUR_SA_PASSWORD;";
            try
            {
                using (var conn = new System.Data.SqlClient.SqlConnection(cnt))
                {

                    conn.Open();
                    using (var command = new System.Data.SqlClient.SqlCommand(cmdAutoClose, conn))
                    {
                        command.ExecuteNonQuery();
                    }
                    conn.Close();
                }

                return true;
            }
            catch (Exception errout)
            {
                ProjectData.SetProjectError(errout);
                MsgData(errout.Message, "Error");
                ProjectData.ClearProjectError();
                return false;
            }
        }

        /// <summary>
        /// Saves settings, reloads the user database names from sys.databases (skipping the four
        /// system databases) into dtDB and lstDBs, rebinds the grid and resets lstBk to all names.
        /// The result is kept in bolRun, which every worker checks.
        /// </summary>
        public void LeerDBs()
        {
            WriteDatFile();
            strServerName = TxbServer.Text.Trim();
            strBKDir = TxbPath.Text.Trim().TrimEnd('\\');
            string qry;
            string cnt = @"Server=" + strServerName + ";uid=sa;pwd=YOUR_SA_PASSWORD;";
            qry = @"select name from sys.databases WHERE name NOT IN ('master', 'tempdb', 'model', 'msdb')";
            lstDBs.Clear();
            dtDB = new System.Data.DataTable();
            bool res;
            try
            {
                // SqlDataAdapter.Fill opens and closes the connection itself, so no explicit Open
                // is needed here.
                using (var conn = new System.Data.SqlClient.SqlConnection(cnt))
                {
                    using (var cmd = new System.Data.SqlClient.SqlCommand(qry, conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        using (var da = new System.Data.SqlClient.SqlDataAdapter(cmd))
                        {
                            da.Fill(dtDB);
                        }
                    }
                }

                lstDBs = (from r in dtDB.AsEnumerable()
                          select r.Field<string>(0)).ToList();

                // The grid is unbound, formatted, bound and formatted again, so the width and
                // visibility rules reach the columns the binding creates.
                DGVDb.DataSource = null;
                DgvFormat(DGVDb);
                DGVDb.DataSource = dtDB;

                DgvFormat(DGVDb);
                lstBk.Clear();
                foreach (string b in lstDBs)
                    lstBk.Add(b);
                res = true;
            }
            catch (Exception errout)
            {
                ProjectData.SetProjectError(errout);
                MsgData(errout.Message, "Error");
                res = false;
                ProjectData.ClearProjectError();
            }

            bolRun = res;
        }
        /// <summary>
        /// str goes to the log file and str1 to the on-screen list; either one is skipped when
        /// blank.
        /// </summary>
        public void MsgData(string str, string str1)
        {
            WriteLog(str);
            ListAdd(str1);
        }

        /// <summary>
        /// Appends one line, "&lt;&lt;&lt;\\\" plus a timestamp with seven fractional digits, "
        /// ///&gt;&gt;&gt; " and the text. The file is opened and closed on every call, and any I/O
        /// error is swallowed so logging never stops a job.
        /// </summary>
        public void WriteLog(string str)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(str))
                {
                    return;
                }

                string dtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fffffff");
                var tsw = new StreamWriter(strLogFile, true);
                tsw.WriteLine(@"<<<\\\" + dtime + " ///>>> " + str);
                tsw.Close();
            }
            catch (Exception errout)
            {
                ProjectData.SetProjectError(errout);
                ProjectData.ClearProjectError();
            }
        }
        private delegate void ListAddInvoker(string st);
        /// <summary>
        /// Workers call this too: off the UI thread it reposts itself with BeginInvoke, so the add
        /// happens later on the UI thread and the caller does not wait. Once the list holds more
        /// than 100 lines it is cleared before the next add, so the 102nd message lands in an empty
        /// list. The list then scrolls to the newest line.
        /// </summary>
        public void ListAdd(string st)
        {
            if (LstResult.InvokeRequired)
            {
                LstResult.BeginInvoke(new ListAddInvoker(ListAdd), new object[] { st });
            }
            else
            {
                if (LstResult.Items.Count > 100)
                {
                    LstResult.Items.Clear();
                }

                if (!string.IsNullOrWhiteSpace(st))
                {
                    string dtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    LstResult.Items.Add(dtime + " /> " + st);
                    LstResult.TopIndex = LstResult.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// Turns any exception from Run7zAdd into a logged false.
        /// </summary>
        public bool AddTo7z(string strZipname, string strFiles)
        {
            try
            {
                return Run7zAdd(strZipname, strFiles);
            }
            catch (Exception errout)
            {
                ProjectData.SetProjectError(errout);
                MsgData("Error en 7z de " + strZipname + "\r\n" + errout.Message, "Error 7z " + strZipname + "");
                ProjectData.ClearProjectError();
                return false;
            }
        }

        private void BtnRead_Click(object sender, EventArgs e)
        {
            if (!BgwBackup.IsBusy && !BgwAutoClose.IsBusy && !BgwRestore.IsBusy)
            {
                LeerDBs();
            }
        }

        /// <summary>
        /// Runs z7za.exe from the current directory to add one file to a 7z archive: multithreaded,
        /// level 5, 64 MB dictionary. Standard output is read to its end, then standard error, then
        /// the process is awaited. Output is appended to 7z.log and non-empty error text to
        /// 7z-error.log. Exit code 0 or 1 counts as success, since 7-Zip uses 1 for warnings; any
        /// other code, or an exception, returns false.
        /// </summary>
        public bool Run7zAdd(string strZipname, string strFiles)
        {
            try
            {
                string arguments;
                var p = new Process();
                string stOut = string.Empty;
                string stErr = string.Empty;

                arguments = "a -t7z -mmt -mx5 -md64m -mfb32 -bsp1 \"" + strZipname + "\" \"" + strFiles + "\"";

                p.StartInfo.Arguments = arguments;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.UseShellExecute = false;
                // The tool is looked up in the current directory, where GetResources can unpack
                // it, so every 7z call depends on the working directory.
                p.StartInfo.FileName = Environment.CurrentDirectory + @"\z7za.exe";
                p.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
                p.StartInfo.Verb = "runas";
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                int prCode;
                var myWriter = p.StandardInput;
                var myOutput = p.StandardOutput;
                var myError = p.StandardError;
                while (!myOutput.EndOfStream)
                {
                    var line = myOutput.ReadLine();
                    stOut += line + "\r\n";
                }

                while (!myError.EndOfStream)
                {
                    var line = myError.ReadLine();
                    stErr += line + "\r\n";
                }

                myWriter.Close();
                p.WaitForExit();
                prCode = p.ExitCode;
                p.Close();
                try
                {
                    var log7z = new StreamWriter("7z.log", true);
                    log7z.WriteLine(stOut);
                    log7z.Close();
                }
                catch (Exception errout)
                {
                    ProjectData.SetProjectError(errout);
                    ProjectData.ClearProjectError();
                }

                if (Operators.CompareString(stErr, string.Empty, false) != 0)
                {
                    try
                    {
                        var err7z = new StreamWriter("7z-error.log", true);
                        err7z.WriteLine(stErr);
                        err7z.Close();
                    }
                    catch (Exception errout)
                    {
                        ProjectData.SetProjectError(errout);
                        ProjectData.ClearProjectError();
                    }
                }

                if (prCode == 0)
                {
                    return true;
                }
                else if (prCode == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception errout)
            {
                ProjectData.SetProjectError(errout);
                MsgData("Error 7Z: " + errout.Message, "Error 7z");
                ProjectData.ClearProjectError();
                return false;
            }
        }

        /// <summary>
        /// For each name in lstBk, in order: the /b filter, a backup into tmpDir, packing to a .7z
        /// in tmpDir, moving the archive to the backup folder, count cleanup, deleting the .Bak,
        /// and then AUTO_CLOSE whether or not the backup worked. If packing fails, the .Bak stays
        /// in tmpDir. Messages reach the list through ListAdd's marshaling.
        /// </summary>
        private void BgwBackup_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            int iPgs = 0;
            bolBGW = false;
            string nDbName;
            if (bolRun)
            {
                // Both folders are created on every run; CreateDirectory does nothing when a
                // folder already exists.
                Directory.CreateDirectory(strBKDir.TrimEnd('\\'));
                Directory.CreateDirectory(Environment.CurrentDirectory + @"\tmpDir\");

                foreach (var n in lstBk)
                {
                    if (bolUniqBd == true)
                    {
                        // In a list, each entry is trimmed and compared ignoring case, so uniqBd
                        // "Sales, Stock" keeps "sales" and "Stock". A single name is compared
                        // without trimming.
                        if (uniqBd.Contains(","))
                        {
                            var lstUniq = uniqBd.Split(',');
                            bool listed = false;
                            foreach (string uni in lstUniq)
                            {
                                string u = uni.Trim();
                                if (string.Equals(n, u, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    listed = true;
                                }
                            }

                            if (!listed)
                                continue;
                        }
                        else if (!string.Equals(n, uniqBd, StringComparison.CurrentCultureIgnoreCase))
                            continue;

                    }

                    nDbName = n;
                    MsgData("Inicia Respaldo de " + nDbName, "==> " + nDbName);
                    MsgData("Inicia bak " + nDbName, "++ bak " + nDbName);
                    if (BackupDB(nDbName))
                    {
                        MsgData("Fin bak " + nDbName, "-- bak " + nDbName);
                        if (File.Exists(strDbFileBak))
                        {
                            // The archive takes the .Bak name with .7z:
                            // tmpDir\Sales_yyyyMMdd_HHmmss.Bak packs to
                            // tmpDir\Sales_yyyyMMdd_HHmmss.7z, which moves under the same name
                            // into strBKDir.
                            DbFile7z = Path.GetFileNameWithoutExtension(strDbFileBak);
                            DbFile7z = Environment.CurrentDirectory + @"\tmpDir\" + DbFile7z + ".7z";
                            MsgData("Inicio 7z de " + nDbName, "++ 7z " + nDbName);
                            if (AddTo7z(DbFile7z, strDbFileBak))
                            {
                                MsgData("Fin 7z " + nDbName, "-- 7z " + nDbName);
                                try
                                {
                                    // File.Move throws when the target exists; the catch logs it
                                    // and skips count cleanup, but the .Bak is still deleted below
                                    // and the archive stays in tmpDir.
                                    System.IO.File.Move(DbFile7z, strBKDir.TrimEnd('\\') + @"\" + Path.GetFileNameWithoutExtension(strDbFileBak) + ".7z");
                                    if (bolDays == false)
                                    {
                                        // Count cleanup runs after the move, so the new archive
                                        // counts toward the number kept.
                                        Clean_backups_by_count(nDbName);
                                    }
                                }
                                catch (Exception errout)
                                {
                                    ProjectData.SetProjectError(errout);
                                    MsgData(errout.Message, "Error");
                                    ProjectData.ClearProjectError();
                                }

                                try
                                {
                                    File.Delete(strDbFileBak);
                                }
                                catch (Exception errout)
                                {
                                    ProjectData.SetProjectError(errout);
                                    MsgData(errout.Message, "Error");
                                    ProjectData.ClearProjectError();
                                }
                            }
                        }
                    }
                    else
                    {
                        MsgData("Error al respaldar " + nDbName, nDbName);
                    }

                    // AUTO_CLOSE is set for every name that passed the filter, whatever the backup
                    // outcome.
                    string autoclose = "OFF";
                    switch (selInt)
                    {
                        case 0:
                            {
                                autoclose = "OFF";
                                break;
                            }

                        case 1:
                            {
                                autoclose = "ON";
                                break;
                            }
                    }

                    if (AutoCloseDB(nDbName, autoclose))
                    {
                        MsgData("Base de datos " + nDbName + " modificada, AUTOCLOSE: " + autoclose, nDbName + " AUTOCLOSE = " + autoclose);
                    }
                    else
                    {
                        MsgData("Error al modificar " + nDbName + " AUTOCLOSE =  " + autoclose, "Error: " + nDbName + " AUTOCLOSE =  " + autoclose);
                    }

                    MsgData("Fin respaldo de " + nDbName, "<== " + nDbName);
                    // Progress is clamped to the bar's maximum, since a ProgressBar value above
                    // Maximum throws.
                    iPgs = iPgs + 1;
                    if (iPgs > ProgressBar1.Maximum)
                    {
                        iPgs = ProgressBar1.Maximum;
                    }

                    BgwBackup.ReportProgress(iPgs);
                }

                // Age cleanup runs once per run, after all databases.
                if (bolDays)
                {
                    Clean_backups_by_days();
                }

                bolBGW = true;
            }
        }

        /// <summary>
        /// Returns false on any exception from Run7zExtract, without logging it.
        /// </summary>
        public bool ExtractAllFrom7z(string strZipname, string strTargetDir)
        {
            try
            {
                return Run7zExtract(strZipname, strTargetDir);
            }
            catch (Exception errout)
            {
                ProjectData.SetProjectError(errout);
                ProjectData.ClearProjectError();
                return false;
            }
        }

        /// <summary>
        /// The "e" command extracts every file straight into strDest without the archive's folders,
        /// "-y" answers yes to every prompt so existing files are overwritten, and "-bb3" asks for
        /// a detailed log. The output is read but not stored. Exit codes follow the same rule as
        /// Run7zAdd.
        /// </summary>
        public bool Run7zExtract(string strFile, string strDest)
        {
            try
            {
                string arguments;
                var p = new Process();
                string stOut = string.Empty;
                string stErr = string.Empty;

                arguments = "-y" + " -bb3 e " + "\"" + strFile + "\" " + "-o" + "\"" + strDest + "\"";
                p.StartInfo.Arguments = arguments;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.FileName = Environment.CurrentDirectory + @"\z7za.exe";
                p.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
                p.StartInfo.Verb = "runas";
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                int prCode;
                var myWriter = p.StandardInput;
                var myOutput = p.StandardOutput;
                var myError = p.StandardError;
                while (!myOutput.EndOfStream)
                {
                    var line = myOutput.ReadLine();
                    stOut += line + "\r\n";
                }

                while (!myError.EndOfStream)
                {
                    var line = myError.ReadLine();
                    stErr += line + "\r\n";
                }

                myWriter.Close();
                p.WaitForExit();
                prCode = p.ExitCode;
                p.Close();

                if (prCode == 0)
                {
                    return true;
                }
                else if (prCode == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception errout)
            {
                ProjectData.SetProjectError(errout);
                MsgData("Error UnZip: " + errout.Message, "Error");
                ProjectData.ClearProjectError();
                return false;
            }
        }

        /// <summary>
        /// Writes each embedded resource to the current directory under its key with underscores
        /// turned into dots, so key "a_b" becomes file "a.b". An existing file is never
        /// overwritten. Values must be byte arrays; any failure ends the loop silently.
        /// </summary>
        public void GetResources()
        {
            try
            {
                mlstResourceFiles.Clear();
                IEnumerable<object> resources = My.Resources.Resources.ResourceManager.GetResourceSet(System.Globalization.CultureInfo.CurrentCulture, true, true).OfType<object>();
                foreach (DictionaryEntry r in resources)
                {
                    string sKey = r.Key.ToString().Replace("_", ".");
                    mlstResourceFiles.Add(Environment.CurrentDirectory + @"\" + sKey);
                    if (!File.Exists(Environment.CurrentDirectory + @"\" + sKey))
                    {
                        File.WriteAllBytes(Environment.CurrentDirectory + @"\" + sKey, (byte[])r.Value);
                    }
                }
            }
            catch (Exception errout)
            {
                ProjectData.SetProjectError(errout);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Sets read-only, single full-row selection, Consolas 8pt rows and green-yellow
        /// alternating rows, then applies width and visibility rules by column name. With the
        /// sys.databases query only the "name" rule applies, giving width 130. Clearing the
        /// selection means a fresh read leaves nothing selected, so a following backup covers all
        /// databases.
        /// </summary>
        public void DgvFormat(DataGridView dgv)
        {
            try
            {
                dgv.ReadOnly = true;
                dgv.AllowUserToAddRows = false;
                dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                dgv.MultiSelect = false;
                dgv.AllowUserToResizeColumns = true;
                dgv.AllowUserToResizeRows = false;
                dgv.AdvancedCellBorderStyle.Left = DataGridViewAdvancedCellBorderStyle.Single;
                dgv.AdvancedCellBorderStyle.Right = DataGridViewAdvancedCellBorderStyle.Single;
                dgv.AdvancedCellBorderStyle.Bottom = DataGridViewAdvancedCellBorderStyle.None;
                dgv.AdvancedCellBorderStyle.Top = DataGridViewAdvancedCellBorderStyle.None;
                dgv.RowTemplate.ReadOnly = false;
                dgv.RowTemplate.Height = 20;
                dgv.RowTemplate.Resizable = DataGridViewTriState.False;
                dgv.RowsDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                dgv.RowsDefaultCellStyle.Font = new System.Drawing.Font("Consolas", 8.0f, System.Drawing.FontStyle.Regular);
                dgv.RowHeadersDefaultCellStyle.Font = new System.Drawing.Font("Consolas", 8.0f, System.Drawing.FontStyle.Regular);
                dgv.RowHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                dgv.RowHeadersVisible = false;
                dgv.RowHeadersWidth = 55;
                dgv.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                dgv.ColumnHeadersVisible = true;
                var cellStyle = new DataGridViewCellStyle()
                {
                    BackColor = System.Drawing.Color.GreenYellow
                };
                dgv.AlternatingRowsDefaultCellStyle = cellStyle;

                foreach (DataGridViewColumn c in dgv.Columns)
                {
                    if (Operators.CompareString(c.Name.ToLower(), "name", false) == 0)
                    {
                        c.Width = 130;
                    }

                    if (Operators.CompareString(c.Name.ToLower(), "username", false) == 0)
                    {
                        c.Width = 85;
                    }

                    if (Operators.CompareString(c.Name.ToLower(), "email", false) == 0)
                    {
                        c.Width = 120;
                    }

                    if (Operators.CompareString(c.Name.ToLower(), "status", false) == 0)
                    {
                        c.Width = 20;
                    }

                    if (Operators.CompareString(c.Name.ToLower(), "status", false) == 0)
                    {
                        c.HeaderText = "st";
                    }

                    if (Operators.CompareString(c.Name.ToLower(), "password", false) == 0)
                    {
                        c.Visible = false;
                    }

                    if (Operators.CompareString(c.Name.ToLower(), "email", false) == 0)
                    {
                        c.Visible = false;
                    }

                    if (Operators.CompareString(c.Name.ToLower(), "role", false) == 0)
                    {
                        c.Visible = false;
                    }

                    if (Operators.CompareString(c.Name.ToLower(), "lastaccess", false) == 0)
                    {
                        c.Visible = false;
                    }

                    if (Operators.CompareString(c.Name.ToLower(), "laststatus", false) == 0)
                    {
                        c.Visible = false;
                    }

                    if (Operators.CompareString(c.Name.ToLower(), "lastipaddr", false) == 0)
                    {
                        c.Visible = false;
                    }

                    if (Operators.CompareString(c.Name.ToLower(), "roleid", false) == 0)
                    {
                        c.Visible = false;
                    }
                }

                dgv.ClearSelection();
                dgv.Refresh();
            }
            catch (Exception errout)
            {
                ProjectData.SetProjectError(errout);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Overwrites the .dat with the current control values in the order Load reads them; the
        /// flag is CheckState as a number, 0 unchecked and 1 checked. Every job entry point calls
        /// it first, even when a worker is busy and the job does not start.
        /// </summary>
        public void WriteDatFile()
        {
            try
            {
                using (var w = new StreamWriter(strDatFile, false))
                {
                    w.WriteLine(TxbServer.Text.Trim());
                    w.WriteLine(TxbPath.Text.Trim());
                    w.WriteLine(NupDays.Value);
                    w.WriteLine(Convert.ToInt32(ChkDays.CheckState).ToString());
                    w.Flush();
                    w.Close();
                }
            }
            catch (Exception errout)
            {
                ProjectData.SetProjectError(errout);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Runs on the UI thread and enables the controls BackupDBs disabled, also after automatic
        /// runs.
        /// </summary>
        private void BgwBackup_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (bolBGW)
            {
                MsgData("===== Proceso Finalizado ======", "===== Proceso Finalizado ======");
            }

            btnRestore.Enabled = true;
            BtnBackup.Enabled = true;
            BtnRead.Enabled = true;
            BtnAutoClose.Enabled = true;
            CmbAutoClose.Enabled = true;
            NupDays.Enabled = true;
            ChkDays.Enabled = true;
            btnScript.Enabled = true;
        }

        private void BtnAutoClose_Click(object sender, EventArgs e)
        {
            AutoCloseDBs();
        }

        /// <summary>
        /// Builds lstBk and selInt like BackupDBs and starts BgwAutoClose, but disables no controls
        /// and keeps strServerName as last set.
        /// </summary>
        public void AutoCloseDBs()
        {
            WriteDatFile();
            if (!BgwAutoClose.IsBusy && !BgwBackup.IsBusy && !BgwRestore.IsBusy)
            {
                lstBk.Clear();
                if (DGVDb.SelectedRows.Count > 0)
                {
                    foreach (DataGridViewRow r in DGVDb.SelectedRows)
                        lstBk.Add(r.Cells[0].Value.ToString());
                }
                else
                {
                    lstBk.AddRange(lstDBs);
                }

                switch (CmbAutoClose.SelectedIndex)
                {
                    case 0:
                        {
                            selInt = 0;
                            break;
                        }

                    case 1:
                        {
                            selInt = 1;
                            break;
                        }
                }

                ProgressBar1.Value = 0;
                ProgressBar1.Maximum = lstBk.Count;

                if (!BgwAutoClose.IsBusy)
                {
                    BgwAutoClose.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Sets AUTO_CLOSE on each name in lstBk using selInt, logging each result and reporting
        /// the count finished.
        /// </summary>
        private void BgwAutoClose_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            bolBGW = false;
            string nDbName;
            int iPgs = 0;
            if (bolRun)
            {
                foreach (string n in lstBk)
                {
                    nDbName = n;

                    string autoclose = "OFF";
                    switch (selInt)
                    {
                        case 0:
                            {
                                autoclose = "OFF";
                                break;
                            }

                        case 1:
                            {
                                autoclose = "ON";
                                break;
                            }
                    }

                    if (AutoCloseDB(nDbName, autoclose))
                    {
                        MsgData("Base de datos " + nDbName + " modificada, AUTOCLOSE: " + autoclose, nDbName + " AUTOCLOSE = " + autoclose);
                    }
                    else
                    {
                        MsgData("Error al modificar " + nDbName + " AUTOCLOSE =  " + autoclose, "Error: " + nDbName + " AUTOCLOSE =  " + autoclose);
                    }

                    iPgs = iPgs + 1;
                    if (iPgs > ProgressBar1.Maximum)
                    {
                        iPgs = ProgressBar1.Maximum;
                    }

                    BgwAutoClose.ReportProgress(iPgs);
                }

                bolBGW = true;
            }
        }

        /// <summary>
        /// ProgressPercentage carries the number of items finished, kept within 0..Maximum by the
        /// workers' clamping.
        /// </summary>
        private void BgwBackup_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            ProgressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Deletes .zip and .7z files in the backup folder whose DateDiff day count from last write
        /// to now exceeds intDays: with intDays 10, an archive 15 days old is deleted and one 5
        /// days old is kept. This covers every archive in the folder, whichever database it belongs
        /// to, and a file that cannot be deleted is skipped.
        /// </summary>
        public void Clean_backups_by_days()
        {
            if (bolDays)
            {
                var dir1 = new System.IO.DirectoryInfo(strBKDir.TrimEnd('\\'));
                System.IO.FileInfo[] files1 = dir1.GetFiles("*.zip");
                foreach (var f1 in files1)
                {
                    if (DateAndTime.DateDiff(DateInterval.Day, f1.LastWriteTime, DateAndTime.Now) > intDays)
                    {
                        try
                        {
                            f1.Delete();
                        }
                        catch (Exception errout)
                        {
                            ProjectData.SetProjectError(errout);
                            ProjectData.ClearProjectError();
                        }
                    }
                }

                var dir = new System.IO.DirectoryInfo(strBKDir.TrimEnd('\\'));
                System.IO.FileInfo[] files = dir.GetFiles("*.7z");
                foreach (var f in files)
                {
                    if (DateAndTime.DateDiff(DateInterval.Day, f.LastWriteTime, DateAndTime.Now) > intDays)
                    {
                        try
                        {
                            f.Delete();
                        }
                        catch (Exception errout)
                        {
                            ProjectData.SetProjectError(errout);
                            ProjectData.ClearProjectError();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the newest intDays archives of one database: with 13 matching files and intDays
        /// 10, loopTo is 2 and the three oldest by CreationTime are deleted. With intDays 0 every
        /// match is deleted, the new archive included. The GetFiles pattern is only a prefilter and
        /// the regex decides; any extension matches, .zip included.
        /// </summary>
        public void Clean_backups_by_count(string DbName)
        {
            if (bolDays == false)
            {
                // The name must be followed by the whole stamp and the extension. So "Sales" matches
                // "Sales_yyyyMMdd_HHmmss.7z" but not "Sales_Old_..." or "Sales_1_..." files of another
                // database whose name only starts the same way.
                string strRegex = @"^" + System.Text.RegularExpressions.Regex.Escape(DbName) + @"_\d{8}_\d{6}\.[^.]+$";
                var regE = new System.Text.RegularExpressions.Regex(strRegex);
                var dir = new System.IO.DirectoryInfo(strBKDir.TrimEnd('\\'));
                System.IO.FileInfo[] files = dir.GetFiles(DbName + "_*.*")
                                              .Where(f => regE.IsMatch(f.Name))
                                              .OrderBy(f => f.CreationTime)
                                              .ToArray();
                if (files.Length > intDays)
                {
                    int loopTo = files.Length - intDays - 1;
                    for (int i = 0; i <= loopTo; i++)
                        files[i].Delete();
                }
            }
        }

        private void BtnRestore_Click(object sender, EventArgs e)
        {
            Restore();
        }

        /// <summary>
        /// Saves settings and, only when no worker is busy, asks whether to change the license
        /// number (Cancel aborts), optionally reads newLic, lets the user pick backup files and an
        /// optional target folder, fills lstRestore and starts BgwRestore.
        /// </summary>
        public void Restore()
        {
            WriteDatFile();
            bolUserRestorePath = false;
            bolUseNewLic = false;
            if (!BgwAutoClose.IsBusy && !BgwBackup.IsBusy && !BgwRestore.IsBusy)
            {
                var YesNo = MessageBox.Show("Deseas cambiar en numero de licencia de los archivos originales?", "Cambiar Licencia?", MessageBoxButtons.YesNoCancel);
                if (YesNo != DialogResult.Cancel)
                {
                    if (YesNo == DialogResult.No)
                    {
                        bolUseNewLic = false;
                    }
                    else if (YesNo == DialogResult.Yes)
                    {
                        bolUseNewLic = true;
                    }

                    // newLic keeps its value between restores and is offered as the InputBox
                    // default.
                    if (string.IsNullOrEmpty(newLic))
                    {
                        newLic = "000999";
                    }

                    if (bolUseNewLic)
                    {
                        // The answer is left-padded with zeros to six characters: "42" becomes
                        // "000042"; a cancelled InputBox returns an empty string, which becomes
                        // "000000".
                        newLic = Microsoft.VisualBasic.Interaction.InputBox("Nueva licecia", "Licencia", newLic);
                        newLic = newLic.PadLeft(6, '0');

                    }

                    if (string.IsNullOrEmpty(fileFolder))
                    {
                        fileFolder = "C:\\";
                    }

                    var openFile = new OpenFileDialog()
                    {
                        InitialDirectory = fileFolder,
                        FileName = "",
                        Filter = "bak files |*.7z;*.bk;*.bak;*.zip|all files (*.*)|*.*",
                        Multiselect = true,
                        CheckFileExists = true,
                        CheckPathExists = true
                    };

                    if (openFile.ShowDialog() == DialogResult.OK)
                    {

                        if (string.IsNullOrEmpty(restoreFolder))
                        {
                            restoreFolder = "C:\\";
                        }

                        var selFolder = new FolderBrowserDialog()
                        {
                            SelectedPath = restoreFolder,
                            Description = "Selecciona carpeta donde restaurar los archivos, cancelar para usar ruta original."
                        };
                        // Cancelling the folder dialog leaves restoreRootPath empty, so RestoreDB
                        // uses the file paths recorded in the backup.
                        restoreRootPath = string.Empty;
                        if (selFolder.ShowDialog() == DialogResult.OK)
                        {
                            bolUserRestorePath = true;
                            restoreRootPath = selFolder.SelectedPath;
                            restoreFolder = selFolder.SelectedPath;
                        }

                        lstRestore.Clear();
                        foreach (string file in openFile.FileNames)
                        {
                            // fileFolder ends as the folder of the last selected file, used as the
                            // start folder next time.
                            fileFolder = Path.GetDirectoryName(file);
                            lstRestore.Add(file);
                        }

                        ProgressBar1.Value = 0;
                        ProgressBar1.Maximum = lstRestore.Count;

                        if (!BgwRestore.IsBusy)
                        {
                            // Only the restore button is disabled; the other entry points still
                            // check IsBusy before starting anything.
                            btnRestore.Enabled = false;

                            BgwRestore.RunWorkerAsync();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each chosen file: unpack archives into tmpDir, restore, log, delete the extracted
        /// copy on success and report progress.
        /// </summary>
        private void BgwRestore_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            bolBGW = false;
            int iPgs;
            if (bolRun)
            {
                iPgs = 0;
                foreach (string stBKtemp in lstRestore)
                {
                    stBKfile = stBKtemp;
                    string stExtBk = Path.GetExtension(stBKfile);
                    bolFin = false;
                    // ".7z" and ".zip" are matched in any case. Both are extracted with the 7-Zip
                    // tool.
                    if (Operators.CompareString(stExtBk.ToLower(), ".7z", false) == 0 | Operators.CompareString(stExtBk.ToLower(), ".zip", false) == 0)
                    {
                        // The archive is expected to hold a .bak named after it:
                        // Sales_yyyyMMdd_HHmmss.7z gives tmpDir\Sales_yyyyMMdd_HHmmss.bak. The
                        // extraction result is not checked; if that file is absent, the header
                        // query in RestoreDB fails and it returns false.
                        ExtractAllFrom7z(stBKfile, Environment.CurrentDirectory + @"\tmpDir");
                        stBKfile = Environment.CurrentDirectory + @"\tmpDir\" + Path.GetFileNameWithoutExtension(stBKfile) + ".bak";
                    }

                    if (RestoreDB(stBKfile))
                    {
                        MsgData(Path.GetFileNameWithoutExtension(stBKfile) + " Recuperada", Path.GetFileNameWithoutExtension(stBKfile) + " Recuperada");
                    }
                    else
                    {
                        MsgData("Error al recuperar " + Path.GetFileNameWithoutExtension(stBKfile), Path.GetFileNameWithoutExtension(stBKfile) + " Recuperada");
                    }

                    // bolFin is true only after a successful restore. Only the extracted copy in
                    // tmpDir of a .7z or .zip is deleted; a .bak or .bk chosen directly is kept.
                    if (bolFin && stBKfile != stBKtemp)
                    {
                        try
                        {
                            File.Delete(stBKfile);
                        }
                        catch (Exception errout)
                        {
                            ProjectData.SetProjectError(errout);
                            MsgData(errout.Message, "Error");
                            ProjectData.ClearProjectError();
                        }
                    }

                    iPgs = iPgs + 1;
                    if (iPgs > ProgressBar1.Maximum)
                    {
                        iPgs = ProgressBar1.Maximum;
                    }

                    BgwRestore.ReportProgress(iPgs);
                }

                bolBGW = true;
            }
        }

        private void BgwAutoClose_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            ProgressBar1.Value = e.ProgressPercentage;
        }

        private void BgwAutoClose_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (bolBGW)
            {
                MsgData("===== Proceso Finalizado ======", "===== Proceso Finalizado ======");
            }
        }

        /// <summary>
        /// Derives a name from the file name, reads the logical file names, paths and database name
        /// from the backup, optionally moves or renames the files, then restores WITH REPLACE and
        /// makes sa the owner. The target is the database recorded in the backup header, or the
        /// derived name when bolUseNewLic is set. bolFin mirrors the result.
        /// </summary>
        public bool RestoreDB(string strFile)
        {
            bool res;
            string dbname = string.Empty;
            string firstPart = string.Empty;
            string secondPart = string.Empty;
            string thirdPart = string.Empty;

            string fileNameNoEx = Path.GetFileNameWithoutExtension(strFile);

            // The underscore count picks the parts. "Sales_yyyyMMdd_HHmmss" has two, so only
            // firstPart matters and dbname is "Sales". At most the first three parts are kept.
            int patternMatches = Regex.Matches(fileNameNoEx, "_").Count;

            for (int i = 0; i <= patternMatches; i++)
            {
                switch (i)
                {
                    case 0:
                        {
                            firstPart = fileNameNoEx.Split('_')[i];
                            break;
                        }

                    case 1:
                        {
                            secondPart = fileNameNoEx.Split('_')[i];
                            break;
                        }

                    case 2:
                        {
                            thirdPart = fileNameNoEx.Split('_')[i];
                            break;
                        }
                }
            }

            // Example: "Shop_000123_Main_yyyyMMdd_HHmmss" has four underscores; with numeric
            // second part and newLic "000777" the name becomes "Shop_000777_Main". A first part
            // starting "bddot" keeps two parts with the second replaced by newLic; a second part
            // starting "ventas" keeps two parts. dbname is used only when bolUseNewLic is true.
            if (patternMatches < 3)
            {
                dbname = firstPart;
            }
            else if (firstPart.StartsWith("bddot", StringComparison.OrdinalIgnoreCase))
            {
                if (bolUseNewLic)
                {
                    dbname = firstPart + "_" + newLic;
                }
                else
                {
                    dbname = firstPart + "_" + secondPart;
                }
            }
            else if (secondPart.StartsWith("ventas", StringComparison.OrdinalIgnoreCase))
            {
                dbname = firstPart + "_" + secondPart;
            }
            else if (bolUseNewLic)
            {
                if (Versioned.IsNumeric(secondPart))
                {
                    dbname = firstPart + "_" + newLic + "_" + thirdPart;
                }
                else
                {
                    dbname = firstPart + "_" + secondPart;
                }
            }
            else
            {
                dbname = firstPart + "_" + secondPart + "_" + thirdPart;
            }

            res = false;
            // GetLogicalFileNames gives "data;log;dataPath;logPath"; on failure it gives null,
            // which the checks below turn into false.
            string strres = GetLogicalFileNames(strFile);
            string strdbname = GetLogicalDbNames(strFile);
            if (bolUseNewLic)
            {
                strdbname = dbname;
            }

            if (string.IsNullOrEmpty(strres))
            {
                return false;
            }
            else if (!strres.Contains(";"))
            {
                return false;
            }

            string errover = string.Empty;
            string data = string.Empty;
            string log = string.Empty;
            string physicalDataName = string.Empty;
            string physicalLogName = string.Empty;
            string filePath = string.Empty;

            {
                // errover records which part is being read, so the log names the split that
                // failed.
                try
                {
                    errover = "data";
                    data = strres.Split(';')[0];

                    errover = "log";
                    log = strres.Split(';')[1];

                    errover = "physicalDataName";
                    physicalDataName = strres.Split(';')[2];

                    errover = "physicalLogName";
                    physicalLogName = strres.Split(';')[3];
                }
                catch (Exception errout)
                {
                    ProjectData.SetProjectError(errout);
                    MsgData(errout.Message, "Error on " + errover);
                    ProjectData.ClearProjectError();
                    return false;
                }

                // By default files go to the folder of the backup's data file path; a chosen root
                // path takes both data and log files, keeping their file names.
                filePath = Path.GetDirectoryName(physicalDataName);
                if (!string.IsNullOrEmpty(restoreRootPath))
                {
                    filePath = restoreRootPath;
                    string dataFileName1 = Path.GetFileName(physicalDataName);
                    string logFileName1 = Path.GetFileName(physicalLogName);
                    physicalDataName = Path.Combine(filePath, dataFileName1);
                    physicalLogName = Path.Combine(filePath, logFileName1);
                }

                // Every occurrence of the old numeric part in the paths is replaced:
                // "...\Shop_000123.mdf" becomes "...\Shop_000777.mdf".
                if (bolUseNewLic)
                {
                    if (Versioned.IsNumeric(secondPart))
                        physicalDataName = physicalDataName.Replace(secondPart, newLic);

                    if (Versioned.IsNumeric(secondPart))
                        physicalLogName = physicalLogName.Replace(secondPart, newLic);
                }

                Directory.CreateDirectory(filePath);

                // Runs in master. REPLACE overwrites an existing database of the same name, each
                // MOVE places a logical file at the computed path, and ALTER AUTHORIZATION makes
                // sa the owner.
                string restoreBackupScript = $@"
-- Use master
USE master

-- 4 - Restore the files change the location and name
RESTORE DATABASE {QuoteName(strdbname)}
   FROM DISK = '{EscapeLiteral(strFile)}'
   WITH RECOVERY, REPLACE,
   MOVE '{EscapeLiteral(data)}' TO '{EscapeLiteral(physicalDataName)}',
   MOVE '{EscapeLiteral(log)}' TO '{EscapeLiteral(physicalLogName)}'
--GO

-- 5 - Switch owner to system admin
ALTER AUTHORIZATION ON DATABASE::{QuoteName(strdbname)} TO SA
--GO
";
                string cnt = @"Server=" + strServerName + ";uid=sa;pwd=YOUR_SA_PASSWORD;";
                try
                {
                    using (var conn = new System.Data.SqlClient.SqlConnection(cnt))
                    {

                        conn.Open();
                        using (var command = new System.Data.SqlClient.SqlCommand(restoreBackupScript, conn))
                        {
                            command.ExecuteNonQuery();
                        }
                        conn.Close();
                    }

                    // bolFin tells BgwRestore_DoWork that the extracted file may be deleted.
                    res = true;
                    bolFin = true;
                }
                catch (Exception errout)
                {
                    ProjectData.SetProjectError(errout);
                    MsgData(errout.Message, "Error");
                    res = false;
                    bolFin = false;
                    ProjectData.ClearProjectError();
                }
            }

            return res;
        }

        /// <summary>
        /// Reads RESTORE FILELISTONLY from master: a type D row gives the data file, an L row the
        /// log file, and with several of one type the last row wins. A backup with no rows gives
        /// ";;;". Returns null on any error.
        /// </summary>
        private string GetLogicalFileNames(string backupFilePath)
        {
            string dataName = string.Empty;
            string logName = string.Empty;
            string dataPath = string.Empty;
            string logPath = string.Empty;

            var connectionString = @"Server=" + strServerName + ";uid=sa;pwd=YOUR_SA_PASSWORD;Database=master";
            string sqlCommand = string.Format("RESTORE FILELISTONLY FROM DISK = '{0}'", EscapeLiteral(backupFilePath));
            try
            {
                using (var connection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand(sqlCommand, connection);
                    connection.Open();
                    using (var reader = command.ExecuteReader())
                    {

                        while (reader.Read())
                        {
                            if (Operators.CompareString(Conversions.ToString(reader["Type"]), "D", false) == 0)
                            {
                                dataName = Conversions.ToString(reader["LogicalName"]);
                                dataPath = reader["PhysicalName"].ToString();
                            }

                            if (Operators.CompareString(Conversions.ToString(reader["Type"]), "L", false) == 0)
                            {
                                logName = Conversions.ToString(reader["LogicalName"]);
                                logPath = reader["PhysicalName"].ToString();
                            }
                        }
                    }

                    return dataName + ";" + logName + ";" + dataPath + ";" + logPath;
                }
            }
            catch (Exception errout)
            {
                ProjectData.SetProjectError(errout);
                MsgData(errout.Message, "Error");
                ProjectData.ClearProjectError();
            }

            return null;
        }

        /// <summary>
        /// Reads RESTORE HEADERONLY and returns the DatabaseName of the last row, empty when there
        /// are no rows and null on any error.
        /// </summary>
        private string GetLogicalDbNames(string backupFilePath)
        {
            string dbname = string.Empty;

            var connectionString = @"Server=" + strServerName + ";uid=sa;pwd=YOUR_SA_PASSWORD;Database=master";
            string sqlCommand = string.Format(@"RESTORE HEADERONLY FROM DISK = '{0}'", EscapeLiteral(backupFilePath));
            try
            {
                using (var connection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    var command = new System.Data.SqlClient.SqlCommand(sqlCommand, connection);
                    connection.Open();
                    using (var reader = command.ExecuteReader())
                    {

                        while (reader.Read())
                        {
                            dbname = reader["DatabaseName"].ToString();
                        }
                    }

                    return dbname;
                }
            }
            catch (Exception errout)
            {
                ProjectData.SetProjectError(errout);
                MsgData(errout.Message, "Error");
                ProjectData.ClearProjectError();
            }

            return null;
        }

        /// <summary>
        /// Runs the whole text of a chosen .sql or .txt file as one command, so GO separators are
        /// not split out. It runs on the UI thread, which keeps the form unresponsive until the
        /// server answers, and it targets strServerName as last set by another action.
        /// </summary>
        private void btnScript_Click(object sender, EventArgs e)
        {
            WriteDatFile();
            if (!BgwAutoClose.IsBusy && !BgwBackup.IsBusy && !BgwRestore.IsBusy)
            {
                if (string.IsNullOrEmpty(scriptFolder))
                {
                    scriptFolder = "C:\\";
                }

                var openFile = new OpenFileDialog()
                {
                    InitialDirectory = scriptFolder,
                    FileName = "",
                    Filter = "script files |*.sql;*.txt|all files (*.*)|*.*",
                    Multiselect = false,
                    CheckFileExists = true,
                    CheckPathExists = true
                };

                if (openFile.ShowDialog() == DialogResult.OK)
                {
                    string scriptText;
                    string cnt = @"Server=" + strServerName + ";uid=sa;pwd=YOUR_SA_PASSWORD;";
                    scriptFolder = Path.GetDirectoryName(openFile.FileName);
                    using (var reader = My.MyProject.Computer.FileSystem.OpenTextFileReader(openFile.FileName))
                        scriptText = reader.ReadToEnd();
                    try
                    {
                        using (var conn = new System.Data.SqlClient.SqlConnection(cnt))
                        {

                            conn.Open();
                            using (var command = new System.Data.SqlClient.SqlCommand(scriptText, conn))
                            {
                                command.ExecuteNonQuery();
                            }
                            conn.Close();

                            MsgData("===== Script Finalizado ======", "===== Script Finalizado ======");
                        }
                    }
                    catch (Exception errout)
                    {
                        ProjectData.SetProjectError(errout);
                        MsgData(errout.Message, "Error");
                        ProjectData.ClearProjectError();
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the database list so restored databases appear, then enables the restore
        /// button again.
        /// </summary>
        private void BgwRestore_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (bolBGW)
            {
                MsgData("===== Proceso Finalizado ======", "===== Proceso Finalizado ======");
            }

            LeerDBs();
            btnRestore.Enabled = true;
        }

        private void BgwRestore_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            ProgressBar1.Value = e.ProgressPercentage;
        }

        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Wires DoWork, ProgressChanged and RunWorkerCompleted for the three workers. CmbAutoClose
        /// holds "OFF" and "ON" in that order, so its index matches selInt. NupDays starts at 10,
        /// the same default as intDays.
        /// </summary>
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            DGVDb = new DataGridView();
            Label1 = new Label();
            TxbServer = new TextBox();
            BgwBackup = new System.ComponentModel.BackgroundWorker();
            BtnRead = new Button();
            BtnBackup = new Button();
            TxbPath = new TextBox();
            Label2 = new Label();
            LstResult = new ListBox();
            ProgressBar1 = new ProgressBar();
            BgwAutoClose = new System.ComponentModel.BackgroundWorker();
            BtnAutoClose = new Button();
            CmbAutoClose = new ComboBox();
            btnRestore = new Button();
            NupDays = new NumericUpDown();
            BgwRestore = new System.ComponentModel.BackgroundWorker();
            ChkDays = new CheckBox();
            btnScript = new Button();
            ((System.ComponentModel.ISupportInitialize)DGVDb).BeginInit();
            ((System.ComponentModel.ISupportInitialize)NupDays).BeginInit();
            SuspendLayout();
            //
            // DGVDb
            //
            DGVDb.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            DGVDb.Location = new System.Drawing.Point(12, 12);
            DGVDb.Name = "DGVDb";
            DGVDb.Size = new System.Drawing.Size(150, 286);
            DGVDb.TabIndex = 0;
            //
            // Label1
            //
            Label1.AutoSize = true;
            Label1.Location = new System.Drawing.Point(171, 15);
            Label1.Name = "Label1";
            Label1.Size = new System.Drawing.Size(67, 13);
            Label1.TabIndex = 1;
            Label1.Text = "Instancia:";
            //
            // TxbServer
            //
            TxbServer.Location = new System.Drawing.Point(244, 12);
            TxbServer.Name = "TxbServer";
            TxbServer.Size = new System.Drawing.Size(271, 20);
            TxbServer.TabIndex = 2;
            //
            // BgwBackup
            //
            BgwBackup.WorkerReportsProgress = true;
            BgwBackup.WorkerSupportsCancellation = true;
            BgwBackup.DoWork += new System.ComponentModel.DoWorkEventHandler(BgwBackup_DoWork);
            BgwBackup.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(BgwBackup_RunWorkerCompleted);
            BgwBackup.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(BgwBackup_ProgressChanged);
            //
            // BtnRead
            //
            BtnRead.Location = new System.Drawing.Point(174, 71);
            BtnRead.Name = "BtnRead";
            BtnRead.Size = new System.Drawing.Size(46, 35);
            BtnRead.TabIndex = 3;
            BtnRead.Text = "Leer BDs";
            BtnRead.UseVisualStyleBackColor = true;
            BtnRead.Click += new EventHandler(BtnRead_Click);
            //
            // BtnBackup
            //
            BtnBackup.Location = new System.Drawing.Point(440, 70);
            BtnBackup.Name = "BtnBackup";
            BtnBackup.Size = new System.Drawing.Size(75, 35);
            BtnBackup.TabIndex = 4;
            BtnBackup.Text = "Respaldar";
            BtnBackup.UseVisualStyleBackColor = true;
            BtnBackup.Click += new EventHandler(BtnBackup_Click);
            //
            // TxbPath
            //
            TxbPath.Location = new System.Drawing.Point(244, 38);
            TxbPath.Name = "TxbPath";
            TxbPath.Size = new System.Drawing.Size(271, 20);
            TxbPath.TabIndex = 5;
            //
            // Label2
            //
            Label2.AutoSize = true;
            Label2.Location = new System.Drawing.Point(165, 41);
            Label2.Name = "Label2";
            Label2.Size = new System.Drawing.Size(73, 13);
            Label2.TabIndex = 6;
            Label2.Text = "Directorio:";
            //
            // LstResult
            //
            LstResult.FormattingEnabled = true;
            LstResult.Location = new System.Drawing.Point(174, 112);
            LstResult.Name = "LstResult";
            LstResult.Size = new System.Drawing.Size(341, 186);
            LstResult.TabIndex = 7;
            //
            // ProgressBar1
            //
            ProgressBar1.Location = new System.Drawing.Point(12, 304);
            ProgressBar1.Name = "ProgressBar1";
            ProgressBar1.Size = new System.Drawing.Size(503, 12);
            ProgressBar1.TabIndex = 8;
            //
            // BgwAutoClose
            //
            BgwAutoClose.WorkerReportsProgress = true;
            BgwAutoClose.WorkerSupportsCancellation = true;
            BgwAutoClose.DoWork += new System.ComponentModel.DoWorkEventHandler(BgwAutoClose_DoWork);
            BgwAutoClose.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(BgwAutoClose_ProgressChanged);
            BgwAutoClose.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(BgwAutoClose_RunWorkerCompleted);
            //
            // BtnAutoClose
            //
            BtnAutoClose.Location = new System.Drawing.Point(335, 71);
            BtnAutoClose.Name = "BtnAutoClose";
            BtnAutoClose.Size = new System.Drawing.Size(53, 35);
            BtnAutoClose.TabIndex = 9;
            BtnAutoClose.Text = "Auto close";
            BtnAutoClose.UseVisualStyleBackColor = true;
            BtnAutoClose.Click += new EventHandler(BtnAutoClose_Click);
            //
            // CmbAutoClose
            //
            CmbAutoClose.DropDownStyle = ComboBoxStyle.DropDownList;
            CmbAutoClose.FormattingEnabled = true;
            CmbAutoClose.Items.AddRange(new object[] { "OFF", "ON" });
            CmbAutoClose.Location = new System.Drawing.Point(279, 87);
            CmbAutoClose.Name = "CmbAutoClose";
            CmbAutoClose.Size = new System.Drawing.Size(53, 21);
            CmbAutoClose.TabIndex = 10;
            //
            // btnRestore
            //
            btnRestore.Location = new System.Drawing.Point(223, 71);
            btnRestore.Name = "btnRestore";
            btnRestore.Size = new System.Drawing.Size(50, 35);
            btnRestore.TabIndex = 11;
            btnRestore.Text = "Rest";
            btnRestore.UseVisualStyleBackColor = true;
            btnRestore.Click += new EventHandler(BtnRestore_Click);
            //
            // NupDays
            //
            NupDays.Location = new System.Drawing.Point(394, 86);
            NupDays.Name = "NupDays";
            NupDays.Size = new System.Drawing.Size(35, 20);
            NupDays.TabIndex = 12;
            NupDays.Value = new decimal(new int[] { 10, 0, 0, 0 });
            //
            // BgwRestore
            //
            BgwRestore.WorkerReportsProgress = true;
            BgwRestore.WorkerSupportsCancellation = true;
            BgwRestore.DoWork += new System.ComponentModel.DoWorkEventHandler(BgwRestore_DoWork);
            BgwRestore.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(BgwRestore_RunWorkerCompleted);
            BgwRestore.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(BgwRestore_ProgressChanged);
            //
            // ChkDays
            //
            ChkDays.AutoSize = true;
            ChkDays.Location = new System.Drawing.Point(394, 68);
            ChkDays.Name = "ChkDays";
            ChkDays.Size = new System.Drawing.Size(50, 17);
            ChkDays.TabIndex = 14;
            ChkDays.Text = "Dias";
            ChkDays.UseVisualStyleBackColor = true;
            //
            // btnScript
            //
            btnScript.Location = new System.Drawing.Point(279, 68);
            btnScript.Name = "btnScript";
            btnScript.Size = new System.Drawing.Size(53, 18);
            btnScript.TabIndex = 16;
            btnScript.Text = "Script";
            btnScript.UseVisualStyleBackColor = true;
            btnScript.Click += new EventHandler(btnScript_Click);
            //
            // FrmMain
            //
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(524, 328);
            Controls.Add(btnScript);
            Controls.Add(BtnBackup);
            Controls.Add(ChkDays);
            Controls.Add(NupDays);
            Controls.Add(btnRestore);
            Controls.Add(CmbAutoClose);
            Controls.Add(BtnAutoClose);
            Controls.Add(ProgressBar1);
            Controls.Add(LstResult);
            Controls.Add(Label2);
            Controls.Add(TxbPath);
            Controls.Add(BtnRead);
            Controls.Add(TxbServer);
            Controls.Add(Label1);
            Controls.Add(DGVDb);
            Font = new System.Drawing.Font("Consolas", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "FrmMain";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "SQL DB's Backup";
            ((System.ComponentModel.ISupportInitialize)DGVDb).EndInit();
            ((System.ComponentModel.ISupportInitialize)NupDays).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
