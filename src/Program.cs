/*
 * Starts the program by running FrmMain's Windows Forms message loop on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace SQL_DB_Backup
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new FrmMain());
        }
    }
}
