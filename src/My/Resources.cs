namespace SQL_DB_Backup.My.Resources
{
    /// <summary>
    /// The embedded files that GetResources unpacks into the working directory: z7za_exe is the
    /// 7-Zip console tool.
    /// </summary>
    internal static class Resources
    {
        internal static readonly System.Resources.ResourceManager ResourceManager = new System.Resources.ResourceManager("SQL_DB_Backup.My.Resources", typeof(Resources).Assembly);
    }
}
