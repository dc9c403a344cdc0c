/*
 * Holds one shared Visual Basic Computer object for the whole application.
 */
namespace SQL_DB_Backup.My
{
    internal static class MyProject
    {
        internal static readonly Microsoft.VisualBasic.Devices.Computer Computer = new Microsoft.VisualBasic.Devices.Computer();
    }
}
