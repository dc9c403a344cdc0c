// Stand-in for Microsoft SQL Server, which can't be had here: a small TDS 7.4 server for Mono's
// System.Data.SqlClient. It keeps real databases (a data and a log file each) under a folder and
// runs exactly the statements SQL DB Backup sends: USE, select name from sys.databases,
// CREATE/DROP DATABASE, ALTER DATABASE ... SET AUTO_CLOSE, ALTER AUTHORIZATION, BACKUP DATABASE,
// RESTORE HEADERONLY/FILELISTONLY/DATABASE. Anything else is error 102.
// Usage: SqlServer.exe PORT DATAFOLDER SA_PASSWORD (listens on 127.0.0.1 only).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

internal class SqlException : Exception
{
    public readonly int Number;

    public SqlException(int number, string message) : base(message)
    {
        Number = number;
    }
}

internal class DbFile
{
    public string Logical, Physical, Type;
}

internal class Database
{
    public string Name, Owner = "sa";
    public bool AutoClose;
    public List<DbFile> Files = new List<DbFile>();
}

/// <summary>A result set: column names and rows of strings.</summary>
internal class Rows
{
    public string[] Columns;
    public List<string[]> Values = new List<string[]>();
}

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: SqlServer.exe PORT DATAFOLDER SA_PASSWORD");
            return 2;
        }

        var catalog = new Catalog(args[1]);
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client, catalog, args[2]).Run()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>The databases, kept in catalog.txt in the data folder.</summary>
internal class Catalog
{
    private static readonly string[] SystemDatabases = { "master", "tempdb", "model", "msdb" };
    private readonly string folder;
    private readonly string file;
    public readonly Dictionary<string, Database> Databases = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);

    public Catalog(string dataFolder)
    {
        folder = Path.GetFullPath(dataFolder);
        file = Path.Combine(folder, "catalog.txt");
        Directory.CreateDirectory(folder);
        if (File.Exists(file))
        {
            foreach (var line in File.ReadAllLines(file).Where(l => l.Length > 0))
            {
                var f = line.Split('\t');
                var db = new Database { Name = f[0], AutoClose = f[1] == "1", Owner = f[2] };
                for (int i = 3; i + 2 < f.Length; i += 3)
                    db.Files.Add(new DbFile { Logical = f[i], Physical = f[i + 1], Type = f[i + 2] });
                Databases[db.Name] = db;
            }
        }

        foreach (var name in SystemDatabases.Where(n => !Databases.ContainsKey(n)))
            Create(name);
    }

    public void Save()
    {
        File.WriteAllLines(file, Databases.Values.Select(d => string.Join("\t",
            new[] { d.Name, d.AutoClose ? "1" : "0", d.Owner }.Concat(d.Files.SelectMany(x => new[] { x.Logical, x.Physical, x.Type })))));
    }

    public Database Get(string name)
    {
        if (!Databases.TryGetValue(name, out var db))
            throw new SqlException(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
        return db;
    }

    public void Create(string name)
    {
        if (Databases.ContainsKey(name))
            throw new SqlException(1801, $"Database '{name}' already exists. Choose a different database name.");
        var db = new Database { Name = name };
        db.Files.Add(new DbFile { Logical = name, Physical = Path.Combine(folder, name + ".mdf"), Type = "D" });
        db.Files.Add(new DbFile { Logical = name + "_log", Physical = Path.Combine(folder, name + "_log.ldf"), Type = "L" });
        foreach (var f in db.Files)
            File.WriteAllText(f.Physical, (f.Type == "D" ? "Data" : "Log") + " file of database " + name + "\n");
        Databases[name] = db;
        Save();
    }

    public void Drop(string name)
    {
        if (!Databases.TryGetValue(name, out var db))
            throw new SqlException(3701, $"Cannot drop the database '{name}', because it does not exist or you do not have permission.");
        // Nothing here stops dropping master, tempdb, model or msdb, whereas SQL Server refuses to
        // drop system databases.
        foreach (var f in db.Files)
            File.Delete(f.Physical);
        Databases.Remove(name);
        Save();
    }

    /// <summary>
    /// Maps a Windows path to this machine: '\' is a separator, and an existing file or folder
    /// matches without regard to case.
    /// </summary>
    public static string LocalPath(string path)
    {
        var parts = path.Replace('\\', '/').Split('/');
        string result = parts[0].Length == 0 ? "/" : parts[0];
        foreach (var part in parts.Skip(1).Where(p => p.Length > 0))
        {
            string next = Path.Combine(result, part);
            if (!File.Exists(next) && !Directory.Exists(next) && Directory.Exists(result))
                next = Directory.EnumerateFileSystemEntries(result)
                    .FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase)) ?? next;
            result = next;
        }

        return result;
    }

    private const string Magic = "SQL Server stand-in backup 1";

    public void Backup(string name, string path, string backupName, string description)
    {
        var db = Get(name);
        try
        {
            // File.Create replaces any earlier backup at this path, and the file uses this stub's
            // own layout. SQL Server writes Microsoft Tape Format instead and, by default, appends
            // a new backup set to existing media rather than overwriting it.
            using (var w = new BinaryWriter(File.Create(LocalPath(path))))
            {
                w.Write(Magic);
                w.Write(db.Name);
                w.Write(backupName);
                w.Write(description);
                w.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                w.Write(db.Files.Count);
                foreach (var f in db.Files)
                {
                    var content = File.ReadAllBytes(f.Physical);
                    w.Write(f.Logical);
                    w.Write(f.Physical);
                    w.Write(f.Type);
                    w.Write(content.Length);
                    w.Write(content);
                }
            }
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            throw CannotOpen(path, e);
        }
    }

    private static SqlException CannotOpen(string path, Exception e)
    {
        return new SqlException(3201, $"Cannot open backup device '{path}'. Operating system error ({e.Message}).");
    }

    /// <summary>Reads a backup: its header (database, backup name, description, date) and files.</summary>
    public static (string[] Header, List<(DbFile File, byte[] Content)> Files) ReadBackup(string path)
    {
        try
        {
            using (var r = new BinaryReader(File.OpenRead(LocalPath(path))))
            {
                if (r.ReadString() != Magic)
                    throw new SqlException(3241, $"The media family on device '{path}' is incorrectly formed. SQL Server cannot process this media family.");
                var header = new[] { r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString() };
                var files = new List<(DbFile, byte[])>();
                for (int n = r.ReadInt32(); n > 0; n--)
                {
                    var f = new DbFile { Logical = r.ReadString(), Physical = r.ReadString(), Type = r.ReadString() };
                    files.Add((f, r.ReadBytes(r.ReadInt32())));
                }

                return (header, files);
            }
        }
        catch (IOException e)
        {
            throw CannotOpen(path, e);
        }
    }

    public void Restore(string name, string path, bool replace, Dictionary<string, string> moves)
    {
        var backup = ReadBackup(path);
        Databases.TryGetValue(name, out var old);
        if (old != null && !replace)
            throw new SqlException(3154, $"The backup set holds a backup of a database other than the existing '{name}' database.");
        var db = new Database { Name = old?.Name ?? name };
        foreach (var (f, _) in backup.Files)
        {
            string target = LocalPath(moves.TryGetValue(f.Logical, out var m) ? m : f.Physical);
            if (!Directory.Exists(Path.GetDirectoryName(target)))
                throw new SqlException(5133, $"Directory lookup for the file \"{target}\" failed with the operating system error 3(The system cannot find the path specified.).");
            var user = Databases.Values.FirstOrDefault(d => d != old && d.Files.Any(x => x.Physical == target));
            if (user != null)
                throw new SqlException(1834, $"The file '{target}' cannot be overwritten.  It is being used by database '{user.Name}'.");
            db.Files.Add(new DbFile { Logical = f.Logical, Physical = target, Type = f.Type });
        }

        if (old != null)
            foreach (var f in old.Files.Where(x => db.Files.All(n => n.Physical != x.Physical)))
                File.Delete(f.Physical);
        for (int i = 0; i < db.Files.Count; i++)
            File.WriteAllBytes(db.Files[i].Physical, backup.Files[i].Content);
        Databases[db.Name] = db;
        Save();
    }
}

/// <summary>Splits T-SQL into words, [identifiers], 'strings' and single punctuation marks.</summary>
internal class Parser
{
    private readonly List<(char Kind, string Text)> tokens = new List<(char, string)>();
    private int pos;

    public Parser(string sql)
    {
        int i = 0;
        while (i < sql.Length)
        {
            char c = sql[i];
            if (char.IsWhiteSpace(c))
                i++;
            else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                while (i < sql.Length && sql[i] != '\n') i++;
            else if (c == '[' || c == '\'')
            {
                char close = c == '[' ? ']' : '\'';
                var sb = new StringBuilder();
                for (i++; ; i++)
                {
                    if (i >= sql.Length)
                        throw new SqlException(105, $"Unclosed quotation mark after the character string '{sb}'.");
                    if (sql[i] == close && (i + 1 >= sql.Length || sql[i + 1] != close))
                        break;
                    if (sql[i] == close)
                        i++;
                    sb.Append(sql[i]);
                }

                i++;
                tokens.Add((c == '[' ? 'n' : 's', sb.ToString()));
            }
            else if (char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#')
            {
                int start = i;
                while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || "_@#$".IndexOf(sql[i]) >= 0)) i++;
                tokens.Add(('w', sql.Substring(start, i - start)));
            }
            else
            {
                tokens.Add(('p', c.ToString()));
                i++;
            }
        }
    }

    public bool AtEnd => pos >= tokens.Count;

    public SqlException Syntax()
    {
        return new SqlException(102, $"Incorrect syntax near '{(AtEnd ? "end of batch" : tokens[pos].Text)}'.");
    }

    /// <summary>Takes the keyword or punctuation mark if it comes next.</summary>
    public bool Accept(string word)
    {
        if (AtEnd || tokens[pos].Kind == 'n' || tokens[pos].Kind == 's' || !string.Equals(tokens[pos].Text, word, StringComparison.OrdinalIgnoreCase))
            return false;
        pos++;
        return true;
    }

    public void Expect(params string[] words)
    {
        foreach (var word in words)
            if (!Accept(word))
                throw Syntax();
    }

    private string Take(string kinds)
    {
        if (AtEnd || kinds.IndexOf(tokens[pos].Kind) < 0)
            throw Syntax();
        return tokens[pos++].Text;
    }

    public string Name() => Take("wn");

    public string String() => Take("s");
}

/// <summary>One client connection: the TDS packets, the login and the batches it sends.</summary>
internal class Session
{
    private const int PacketSize = 4096;
    private readonly TcpClient client;
    private readonly Stream stream;
    private readonly Catalog catalog;
    private readonly string password;
    private readonly MemoryStream output = new MemoryStream();
    private readonly BinaryWriter w;
    private string database = "master";

    public Session(TcpClient client, Catalog catalog, string password)
    {
        this.client = client;
        stream = client.GetStream();
        this.catalog = catalog;
        this.password = password;
        w = new BinaryWriter(output, Encoding.Unicode);
    }

    public void Run()
    {
        using (client)
        {
            try
            {
                while (ReadMessage(out byte type, out byte[] body))
                {
                    if (type == 0x12)
                        PreLogin();
                    else if (type == 0x10)
                    {
                        if (!Login(body))
                            return;
                    }
                    else if (type == 0x01)
                        Batch(body);
                    else if (type == 0x06)
                        Done(0x20, 0, 0);
                    else
                        return;
                    Flush();
                }
            }
            catch (IOException)
            {
            }
        }
    }

    private bool ReadFully(byte[] buffer, int count)
    {
        for (int read = 0, n; read < count; read += n)
            if ((n = stream.Read(buffer, read, count - read)) == 0)
                return false;
        return true;
    }

    /// <summary>Reads packets up to the one marked end of message; their bodies make the message.</summary>
    private bool ReadMessage(out byte type, out byte[] body)
    {
        var all = new MemoryStream();
        var header = new byte[8];
        type = 0;
        body = null;
        do
        {
            if (!ReadFully(header, 8))
                return false;
            type = header[0];
            var part = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadFully(part, part.Length))
                return false;
            all.Write(part, 0, part.Length);
        }
        while ((header[1] & 0x01) == 0);
        body = all.ToArray();
        return true;
    }

    /// <summary>Sends what was written as packets of type 4 (tabular result).</summary>
    private void Flush()
    {
        var data = output.ToArray();
        byte id = 1;
        for (int offset = 0; offset < data.Length || offset == 0; offset += PacketSize - 8)
        {
            int length = Math.Min(PacketSize - 8, data.Length - offset);
            bool last = offset + length >= data.Length;
            var packet = new byte[length + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 1 : 0);
            packet[2] = (byte)((length + 8) >> 8);
            packet[3] = (byte)(length + 8);
            packet[6] = id++;
            Array.Copy(data, offset, packet, 8, length);
            stream.Write(packet, 0, packet.Length);
            if (last)
                break;
        }

        output.SetLength(0);
    }

    private void PreLogin()
    {
        // VERSION, ENCRYPTION = not supported (so the login is sent in the clear), INSTOPT, THREADID, MARS.
        var options = new (byte Token, byte[] Data)[]
        {
            (0, new byte[] { 15, 0, 0, 0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[4]), (4, new byte[] { 0 }),
        };
        int offset = options.Length * 5 + 1;
        foreach (var (token, data) in options)
        {
            w.Write(token);
            w.Write(new[] { (byte)(offset >> 8), (byte)offset, (byte)(data.Length >> 8), (byte)data.Length });
            offset += data.Length;
        }

        w.Write((byte)0xFF);
        foreach (var (_, data) in options)
            w.Write(data);
    }

    private static string LoginField(byte[] body, int at)
    {
        return Encoding.Unicode.GetString(body, BitConverter.ToUInt16(body, at), BitConverter.ToUInt16(body, at + 2) * 2);
    }

    private bool Login(byte[] body)
    {
        string user = LoginField(body, 40);
        // The password's bytes have their nibbles swapped and are XORed with 0xA5.
        var pwd = new byte[BitConverter.ToUInt16(body, 46) * 2];
        for (int i = 0; i < pwd.Length; i++)
        {
            int b = body[BitConverter.ToUInt16(body, 44) + i] ^ 0xA5;
            pwd[i] = (byte)((b << 4 | b >> 4) & 0xFF);
        }

        // Only the login sa is accepted, with the password given on the command line, while SQL
        // Server checks any login it has defined.
        if (!string.Equals(user, "sa", StringComparison.OrdinalIgnoreCase) || Encoding.Unicode.GetString(pwd) != password)
            return Refuse(new SqlException(18456, $"Login failed for user '{user}'."), 14);

        string initial = LoginField(body, 68);
        lock (catalog)
        {
            if (initial.Length > 0 && !catalog.Databases.ContainsKey(initial))
                return Refuse(new SqlException(4060, $"Cannot open database \"{initial}\" requested by the login. The login failed."), 11);
        }

        var program = Encoding.Unicode.GetBytes("SQL Server stand-in");
        w.Write((byte)0xAD);
        w.Write((ushort)(10 + program.Length));
        w.Write(new byte[] { 1, 0x74, 0, 0, 4, (byte)(program.Length / 2) });
        w.Write(program);
        w.Write(new byte[] { 15, 0, 0, 0 });
        EnvChange(7, new byte[] { 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 });
        // The packet size is always reported as 4096, whatever size the login asked for, unlike
        // SQL Server, which grants a size the client requests within its limits.
        EnvChange(4, VarChar(PacketSize.ToString(), "4096"));
        UseDatabase(initial.Length > 0 ? initial : database);
        Done(0, 0, 0);
        return true;
    }

    /// <summary>Answers a login with an error; the caller then closes the connection.</summary>
    private bool Refuse(SqlException e, byte severity)
    {
        Error(e, severity);
        Done(0x02, 0, 0);
        Flush();
        return false;
    }

    private static byte[] VarChar(string value, string old)
    {
        return new[] { (byte)value.Length }.Concat(Encoding.Unicode.GetBytes(value))
            .Concat(new[] { (byte)old.Length }).Concat(Encoding.Unicode.GetBytes(old)).ToArray();
    }

    private void EnvChange(byte kind, byte[] data)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(data.Length + 1));
        w.Write(kind);
        w.Write(data);
    }

    private void UseDatabase(string name)
    {
        string old = database;
        database = catalog.Get(name).Name;
        EnvChange(1, VarChar(database, old));
    }

    private void Done(ushort status, ushort command, long rows)
    {
        w.Write((byte)0xFD);
        w.Write(status);
        w.Write(command);
        w.Write(rows);
    }

    private void Error(SqlException e, byte severity = 16)
    {
        var message = Encoding.Unicode.GetBytes(e.Message);
        var server = Encoding.Unicode.GetBytes(Environment.MachineName);
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + message.Length + 1 + server.Length + 1 + 4));
        w.Write(e.Number);
        w.Write((byte)1);
        w.Write(severity);
        w.Write((ushort)(message.Length / 2));
        w.Write(message);
        w.Write((byte)(server.Length / 2));
        w.Write(server);
        w.Write((byte)0);
        w.Write(1);
    }

    /// <summary>COLMETADATA and ROW tokens, every column NVARCHAR(4000).</summary>
    private void Send(Rows rows)
    {
        w.Write((byte)0x81);
        w.Write((ushort)rows.Columns.Length);
        foreach (var c in rows.Columns)
        {
            w.Write(0);
            w.Write((ushort)1);
            // With this fixed type, a value such as BackupFinishDate reaches the client as a
            // string, while SQL Server sends each column with its own type, for example datetime.
            w.Write(new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34, (byte)c.Length });
            w.Write(Encoding.Unicode.GetBytes(c));
        }

        foreach (var row in rows.Values)
        {
            w.Write((byte)0xD1);
            foreach (var v in row)
            {
                var bytes = Encoding.Unicode.GetBytes(v);
                w.Write((ushort)bytes.Length);
                w.Write(bytes);
            }
        }
    }

    private void Batch(byte[] body)
    {
        int headers = BitConverter.ToInt32(body, 0);
        string sql = Encoding.Unicode.GetString(body, headers, body.Length - headers);
        try
        {
            // Each statement is parsed only as it is reached, so a syntax error later in the batch
            // is reported after earlier statements have already taken effect. SQL Server compiles
            // the whole batch first and runs none of it.
            var p = new Parser(sql);
            while (!p.AtEnd)
            {
                Rows rows;
                lock (catalog)
                    rows = Execute(p);
                if (rows != null)
                    Send(rows);
                while (p.Accept(";"))
                {
                }

                Done((ushort)((p.AtEnd ? 0 : 1) | (rows != null ? 0x10 : 0)), 0xC1, rows?.Values.Count ?? 0);
            }
        }
        catch (SqlException e)
        {
            Error(e);
            Done(0x02, 0, 0);
        }
    }

    private Rows Execute(Parser p)
    {
        if (p.Accept("USE"))
            UseDatabase(p.Name());
        else if (p.Accept("SELECT"))
            return SelectDatabases(p);
        else if (p.Accept("CREATE"))
        {
            p.Expect("DATABASE");
            catalog.Create(p.Name());
        }
        else if (p.Accept("DROP"))
        {
            p.Expect("DATABASE");
            catalog.Drop(p.Name());
        }
        else if (p.Accept("ALTER"))
            Alter(p);
        else if (p.Accept("BACKUP"))
        {
            p.Expect("DATABASE");
            string name = p.Name();
            p.Expect("TO", "DISK", "=");
            string path = p.String();
            var options = With(p);
            catalog.Backup(name, path, options.TryGetValue("NAME", out var n) ? n : "", options.TryGetValue("MEDIADESCRIPTION", out var d) ? d : "");
        }
        else if (p.Accept("RESTORE"))
            return Restore(p);
        else
            throw p.Syntax();
        return null;
    }

    private Rows SelectDatabases(Parser p)
    {
        p.Expect("name", "FROM", "sys", ".", "databases");
        var excluded = new List<string>();
        if (p.Accept("WHERE"))
        {
            p.Expect("name", "NOT", "IN", "(");
            do
                excluded.Add(p.String());
            while (p.Accept(","));
            p.Expect(")");
        }

        var rows = new Rows { Columns = new[] { "name" } };
        foreach (var db in catalog.Databases.Keys.Where(n => !excluded.Contains(n, StringComparer.OrdinalIgnoreCase)))
            rows.Values.Add(new[] { db });
        return rows;
    }

    private void Alter(Parser p)
    {
        if (p.Accept("AUTHORIZATION"))
        {
            p.Expect("ON", "DATABASE", ":", ":");
            string name = p.Name();
            p.Expect("TO");
            string login = p.Name();
            if (!catalog.Databases.TryGetValue(name, out var db))
                throw new SqlException(15151, $"Cannot find the database '{name}', because it does not exist or you do not have permission.");
            // The login is stored as written, with no check that it exists, unlike SQL Server,
            // which fails for an unknown principal.
            db.Owner = login;
        }
        else
        {
            p.Expect("DATABASE");
            string name = p.Name();
            p.Expect("SET", "AUTO_CLOSE");
            bool on = p.Accept("ON");
            if (!on)
                p.Expect("OFF");
            if (!catalog.Databases.TryGetValue(name, out var db))
                throw new SqlException(5011, $"User does not have permission to alter database '{name}', the database does not exist, or the database is not in a state that allows access checks.");
            db.AutoClose = on;
        }

        catalog.Save();
    }

    /// <summary>
    /// Reads WITH options: FORMAT, RECOVERY, REPLACE, NAME = '...', MEDIADESCRIPTION = '...' and
    /// MOVE 'logical' TO 'physical' (kept under "MOVE logical").
    /// </summary>
    private static Dictionary<string, string> With(Parser p)
    {
        var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (!p.Accept("WITH"))
            return options;
        do
        {
            // FORMAT changes nothing here because Backup always overwrites the file, while in SQL
            // Server it writes a new media header.
            if (p.Accept("FORMAT") || p.Accept("RECOVERY"))
                continue;
            if (p.Accept("REPLACE"))
                options["REPLACE"] = "";
            else if (p.Accept("MOVE"))
            {
                string logical = p.String();
                p.Expect("TO");
                options["MOVE " + logical] = p.String();
            }
            else
            {
                string option = p.Accept("NAME") ? "NAME" : p.Accept("MEDIADESCRIPTION") ? "MEDIADESCRIPTION" : throw p.Syntax();
                p.Expect("=");
                options[option] = p.String();
            }
        }
        while (p.Accept(","));
        return options;
    }

    private Rows Restore(Parser p)
    {
        bool header = p.Accept("HEADERONLY");
        if (header || p.Accept("FILELISTONLY"))
        {
            p.Expect("FROM", "DISK", "=");
            var backup = Catalog.ReadBackup(p.String());
            if (header)
            {
                var h = backup.Header;
                // HEADERONLY gives only these four columns and FILELISTONLY only three, while SQL
                // Server's results carry many more columns, such as sizes and backup types.
                var rows = new Rows { Columns = new[] { "BackupName", "BackupDescription", "DatabaseName", "BackupFinishDate" } };
                rows.Values.Add(new[] { h[1], h[2], h[0], h[3] });
                return rows;
            }

            var files = new Rows { Columns = new[] { "LogicalName", "PhysicalName", "Type" } };
            files.Values.AddRange(backup.Files.Select(f => new[] { f.File.Logical, f.File.Physical, f.File.Type }));
            return files;
        }

        p.Expect("DATABASE");
        string name = p.Name();
        p.Expect("FROM", "DISK", "=");
        string path = p.String();
        var options = With(p);
        var moves = options.Where(o => o.Key.StartsWith("MOVE ")).ToDictionary(o => o.Key.Substring(5), o => o.Value);
        catalog.Restore(name, path, options.ContainsKey("REPLACE"), moves);
        return null;
    }
}
