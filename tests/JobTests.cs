/*
 * Drives the backup tool and checks what ends up on disk. Each test builds a Setup holding the
 * named databases. It then either opens FrmMain, sets its controls or private fields and starts a
 * background worker, or runs the program with a switch (-a, -b, -c). A test waits for the worker
 * to finish before asserting. Results are read back as archives in the backup folder and as
 * database entries whose fields follow the order Catalog.Save writes: 1 is the auto-close flag, 2
 * the owner, and 4 and 7 the data and log paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SQL_DB_Backup.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Reads the first cell of each row in the window's database grid, giving the names in the
        /// order shown.
        /// </summary>
        private static string[] Listed(FrmMain form)
        {
            return form.DGVDb.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value.ToString()).ToArray();
        }

        [Fact]
        public void StartListsTheServersDatabasesAndReportsAMissingServer()
        {
            using (var s = new Setup("Shop", "Sales"))
            {
                // No server answers on a free port, so opening the form must cope with a failed
                // connection by listing nothing and logging an error line.
                using (var form = s.OpenForm("127.0.0.1," + Setup.FreePort()))
                {
                    Assert.Empty(Listed(form));
                    Assert.Contains(form.LstResult.Items.Cast<string>(), i => i.EndsWith("/> Error"));
                }

                // Only the two user databases appear, so the form leaves out master, tempdb, model
                // and msdb.
                using (var form = s.OpenForm())
                    Assert.Equal(new[] { "Shop", "Sales" }, Listed(form));
            }
        }

        [Fact]
        public void BackupFromTheWindowPacksEachDatabaseOrTheSelectedOne()
        {
            using (var s = new Setup("Shop", "Sales"))
            using (var form = s.OpenForm())
            {
                // Choosing index 1 turns AUTO_CLOSE on during the backup, which the flag "1" then
                // confirms; index 0 later turns it off again.
                form.CmbAutoClose.SelectedIndex = 1;
                form.BackupDBs();
                Setup.Wait(form.BgwBackup);
                foreach (var db in new[] { "Shop", "Sales" })
                {
                    // An archive name carries the database, an eight-digit date and a six-digit
                    // time, and the Bak listed inside must follow the same pattern.
                    Assert.Matches(db + @"_\d{8}_\d{6}\.Bak", Setup.Listing(Assert.Single(s.Archives(db))));
                    Assert.Equal("1", s.Database(db)[1]);
                }

                // The working Bak files go into tmpDir and must be gone once the worker ends.
                Assert.Empty(Directory.GetFiles(Path.Combine(s.Work, "tmpDir")));

                // Names have one-second resolution, so waiting over a second gives the second
                // Sales backup a new name instead of the first one's.
                Thread.Sleep(1100);
                // With row 1 selected, only Sales is backed up and changed, so Shop keeps one
                // archive and its flag.
                form.DGVDb.Rows[1].Selected = true;
                form.CmbAutoClose.SelectedIndex = 0;
                form.BackupDBs();
                Setup.Wait(form.BgwBackup);
                Assert.Single(s.Archives("Shop"));
                Assert.Equal(2, s.Archives("Sales").Length);
                Assert.Equal("0", s.Database("Sales")[1]);
                Assert.Equal("1", s.Database("Shop")[1]);
            }
        }

        [Fact]
        public void SwitchABacksUpEveryDatabaseAndEnds()
        {
            using (var s = new Setup("Shop", "Sales"))
            {
                s.Run("-a");
                Assert.Single(s.Archives("Shop"));
                Assert.Single(s.Archives("Sales"));
            }
        }

        [Fact]
        public void SwitchBBacksUpOnlyTheNamedDatabases()
        {
            using (var s = new Setup("Alpha", "Beta", "Gamma"))
            {
                // The switch matches names without regard to case and allows the space after the
                // comma.
                s.Run("-b \"ALPHA, beta\"");
                Assert.Single(s.Archives("Alpha"));
                Assert.Single(s.Archives("Beta"));
                Assert.Empty(s.Archives("Gamma"));
            }
        }

        [Fact]
        public void AutoCloseButtonSetsTheSelectedDatabaseAndSwitchCSetsEvery()
        {
            using (var s = new Setup("Shop", "Sales"))
            {
                using (var form = s.OpenForm())
                {
                    form.DGVDb.Rows[1].Selected = true;
                    form.CmbAutoClose.SelectedIndex = 1;
                    form.AutoCloseDBs();
                    Setup.Wait(form.BgwAutoClose);
                }

                Assert.Equal("0", s.Database("Shop")[1]);
                Assert.Equal("1", s.Database("Sales")[1]);
                s.Run("-c");
                Assert.Equal("0", s.Database("Sales")[1]);
            }
        }

        [Fact]
        public void RestoreUnderANewLicenceIntoAnotherFolder()
        {
            using (var s = new Setup("Emp_000123_2024"))
            using (var form = s.OpenForm())
            {
                form.BackupDBs();
                Setup.Wait(form.BgwBackup);
                string folder = Path.Combine(s.Work, "restored");

                // What the licence question, the input box and the two dialogs would have set.
                Setup.SetField(form, "bolUseNewLic", true);
                Setup.SetField(form, "newLic", "000777");
                Setup.SetField(form, "restoreRootPath", folder);
                Setup.SetField(form, "lstRestore", new List<string> { Assert.Single(s.Archives("Emp_000123_2024")) });
                form.BgwRestore.RunWorkerAsync();
                Setup.Wait(form.BgwRestore);

                // The licence part 000123 of the name is swapped for 000777, giving
                // Emp_000777_2024, with both files placed in the chosen folder and the owner set
                // to SA.
                var restored = s.Database("Emp_000777_2024");
                Assert.Equal(Path.Combine(folder, "Emp_000777_2024.mdf"), restored[4]);
                // The content still belongs to the old database, which shows that the files came
                // from the backup.
                Assert.Equal("Data of Emp_000123_2024", File.ReadAllText(restored[4]));
                Assert.Equal(Path.Combine(folder, "Emp_000777_2024_log.ldf"), restored[7]);
                Assert.Equal("SA", restored[2]);
                Assert.Contains("Emp_000777_2024", Listed(form));

                // A .bak chosen directly is restored and, being the user's own file, kept.
                Process.Start("7za", $"e -o\"{s.Work}\" \"{s.Archives("Emp_000123_2024")[0]}\"").WaitForExit();
                string bak = Assert.Single(Directory.GetFiles(s.Work, "*.Bak"));
                Setup.SetField(form, "bolUseNewLic", false);
                Setup.SetField(form, "lstRestore", new List<string> { bak });
                form.BgwRestore.RunWorkerAsync();
                Setup.Wait(form.BgwRestore);
                Assert.Equal(Path.Combine(folder, "Emp_000123_2024.mdf"), s.Database("Emp_000123_2024")[4]);
                Assert.True(File.Exists(bak));
            }
        }

        private static void Archive(Setup s, string name, int daysAgo)
        {
            string path = Path.Combine(s.Backups, name);
            File.WriteAllText(path, name);
            // The write time, not the date in the name, sets the file's age, and that age is what
            // the retention rules judge.
            File.SetLastWriteTime(path, DateTime.Now.AddDays(-daysAgo));
        }

        [Fact]
        public void CountModeKeepsTheNewestArchivesOfThatDatabaseOnly()
        {
            using (var s = new Setup("Shop"))
            using (var form = s.OpenForm(retention: 2))
            {
                // With retention 2, the new archive and the 20-day-old one are the newest two of
                // the three Shop_ date archives, so the 30-day-old one goes. Shop_Old_ and Shop_1_
                // belong to other names and stay.
                Archive(s, "Shop_20200101_000000.7z", 30);
                Archive(s, "Shop_20200102_000000.7z", 20);
                Archive(s, "Shop_Old_20200101_000000.7z", 40);
                Archive(s, "Shop_1_20200101_000000.7z", 50);
                form.BackupDBs();
                Setup.Wait(form.BgwBackup);
                var kept = s.Archives("Shop").Select(Path.GetFileName).ToArray();
                Assert.Equal(2, kept.Length);
                Assert.Contains("Shop_20200102_000000.7z", kept);
                Assert.True(File.Exists(Path.Combine(s.Backups, "Shop_Old_20200101_000000.7z")));
                Assert.True(File.Exists(Path.Combine(s.Backups, "Shop_1_20200101_000000.7z")));
            }
        }

        [Fact]
        public void DayModeDeletesArchivesOlderThanTheDays()
        {
            using (var s = new Setup("Shop"))
            using (var form = s.OpenForm(retention: 10, days: true))
            {
                // With 10 days, both 30-day-old files go whatever their extension, while the
                // 2-day-old one stays along with the fresh Shop archive.
                Archive(s, "Old_20200101_000000.7z", 30);
                Archive(s, "Old_20200101_000000.zip", 30);
                Archive(s, "Recent_20200101_000000.7z", 2);
                form.BackupDBs();
                Setup.Wait(form.BgwBackup);
                Assert.Equal(new[] { "Recent_20200101_000000.7z" }, Directory.GetFiles(s.Backups, "*_2020*").Select(Path.GetFileName));
                Assert.Single(s.Archives("Shop"));
            }
        }
    }
}
