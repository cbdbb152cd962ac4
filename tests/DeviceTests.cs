/*
 * Runs device command scripts through Harness.RunScript and checks the log lines, dialogs and
 * files each run leaves behind. The device is the folder from Harness.NewDevice, and a sibling
 * "-pc" folder plays this machine. Script paths written as "RAPI:\..." or "\..." resolve under the
 * device folder, so the asserts read those files directly through Dev. xUnit makes a new instance
 * for each fact, so each test gets its own pair of folders from the field initializer and the
 * constructor. Tests that subscribe to ActiveSyncTarget.Instance() events unsubscribe after the
 * run, because that instance is shared across tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace OSLoader.Tests
{
    /// <summary>The device commands, run by FrmMain and ActiveSyncTarget against the device stand-in's folder</summary>
    public class DeviceTests
    {
        private readonly string m_strDevice = Harness.NewDevice();
        private readonly string m_strPc;

        public DeviceTests()
        {
            // The folder sits beside the device folder rather than inside it. Its full paths start
            // with neither "RAPI:" nor a single backslash, so Device.IsDevicePath treats them as
            // this machine's paths.
            m_strPc = Directory.CreateDirectory(m_strDevice + "-pc").FullName;
        }

        private string Dev(string strPath)
        {
            return Path.Combine(m_strDevice, strPath);
        }

        private string Pc(string strName)
        {
            return Path.Combine(m_strPc, strName);
        }

        /// <summary>
        /// Parent folders are created first, so a nested path such as "dir/sub/two.txt" can be
        /// written in one call.
        /// </summary>
        private static void Write(string strFile, string strText)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(strFile));
            File.WriteAllText(strFile, strText);
        }

        [Fact]
        public void RapiConnectLogsTheDeviceSummary()
        {
            // The new device folder has no Clock.txt, so the clock offset is 0 and the summary
            // should show today's date. The DeviceID should be the device folder's name, which is
            // what GetDeviceID returns.
            var clsRun = Harness.RunScript("RAPI_CONNECT");

            Assert.Contains("All commands executed successfully.", clsRun.Log);
            string strSummary = clsRun.Log.Single(l => l.Contains("DeviceID:"));
            Assert.Contains("DeviceID: " + Path.GetFileName(m_strDevice), strSummary);
            Assert.Contains("Date: " + DateTime.Now.ToShortDateString(), strSummary);
            Assert.Contains("MemLoad:", strSummary);
            Assert.Contains("Flash FileSys: Used", strSummary);
            Assert.Contains("RAM FileSys: Used", strSummary);
        }

        [Fact]
        public void RapiConnectWithoutDeviceAsksToRetryAndNoFails()
        {
            // The device folder is not created here. Device.IsConnected needs that folder to
            // exist, so the device stays disconnected for the whole run.
            Harness.NewDevice(false);
            var clsRun = Harness.RunScript("RAPI_CONNECT\r\nLOG_MESSAGE, connected", strDialog => "No", clsForm =>
            {
                // Abort ends the wait for the device at once, as its timeout would.
                if (Log.GetLogItems(Log.Level.eINFO).Any(i => i.Message == "RAPI_CONNECT"))
                    clsForm.RequestAbort();
            });

            Assert.Contains(clsRun.Dialogs, d => d.EndsWith("[Yes/No]"));
            // Answering No and then aborting stops the script, so the LOG_MESSAGE after
            // RAPI_CONNECT never runs.
            Assert.Contains("    ...Error", clsRun.Log);
            Assert.DoesNotContain("connected", clsRun.Log);
        }

        [Fact]
        public void ConnectReplacesTheFlashDriverAndRefreshesParameters()
        {
            string strDevice = Harness.NewDevice(false);
            // The folder appears on the tenth callback, so the device connects while RAPI_CONNECT
            // is already waiting. [ID] in the later message is expected to expand to the folder's
            // name.
            int nTicks = 0;
            var clsRun = Harness.RunScript("RAPI_CONNECT\r\nWAIT, 2500\r\nLOG_MESSAGE, Device [ID]", null, clsForm =>
            {
                if (++nTicks == 10)
                    Directory.CreateDirectory(strDevice);
            });

            Assert.Contains("Device " + Path.GetFileName(strDevice), clsRun.Log);
            // The stub's ReplaceDriver copies the new file over the old one and then deletes the
            // new one, so only FlashUtil.dll should remain.
            Assert.True(File.Exists(Path.Combine(strDevice, "Windows", "FlashUtil.dll")));
            Assert.False(File.Exists(Path.Combine(strDevice, "Windows", "FlashUtil.new")));
        }

        [Fact]
        public void RapiDisconnectDropsTheLink()
        {
            var clsRun = Harness.RunScript("RAPI_DISCONNECT\r\nGET_DISK_SPACE, Internal Disk");
            // The stub keeps its link-down flag in a static field until the next Connect. The
            // disconnect from this run is undone here so it does not carry over into other tests.
            ActiveSyncTarget.Instance().Connect(0);

            // With the link down, Device.Resolve returns null for "\Internal Disk", so
            // GET_DISK_SPACE fails.
            Assert.Contains("GetTotalMemory Internal Disk error", clsRun.Log);
            Assert.Contains("Error executing commands.", clsRun.Log);
        }

        [Fact]
        public void CopyFileCopiesToAndFromTheDevice()
        {
            Write(Pc("a.txt"), "hello");
            // The first target ends with '\', so the copy takes the source's name a.txt, and
            // Device.Copy creates the Temp folder. The second copy goes from the device back to a
            // path on this machine.
            var clsRun = Harness.RunScript(string.Format(
                "COPY_FILE, {0}, RAPI:\\Temp\\, SOURCE_MUST_EXIST\r\nCOPY_FILE, RAPI:\\Temp\\a.txt, {1}", Pc("a.txt"), Pc("back.txt")));

            Assert.Contains("All commands executed successfully.", clsRun.Log);
            Assert.Equal("hello", File.ReadAllText(Dev("Temp/a.txt")));
            Assert.Equal("hello", File.ReadAllText(Pc("back.txt")));
        }

        [Fact]
        public void CopyFileOfAMissingSourceFailsOnlyWhenItMustExist()
        {
            // The same missing source is copied twice. Without SOURCE_MUST_EXIST the copy only
            // logs that the file doesn't exist. With it, the copy fails and the script ends in
            // error.
            var clsRun = Harness.RunScript(string.Format("COPY_FILE, {0}, RAPI:\\x.txt\r\nCOPY_FILE, {0}, RAPI:\\x.txt, SOURCE_MUST_EXIST", Pc("none.txt")));

            Assert.Contains(Pc("none.txt") + " doesn't exist", clsRun.Log);
            Assert.Contains("Copy file error: Source doesn't exist!", clsRun.Log);
            Assert.Contains("Error executing commands.", clsRun.Log);
        }

        [Fact]
        public void CopyDirCopiesAllSubfolders()
        {
            Write(Pc("dir/one.txt"), "1");
            Write(Pc("dir/sub/two.txt"), "2");
            // CopyDir walks every file with SearchOption.AllDirectories, and Device.Copy creates
            // each target's folder, so sub/two.txt arrives as well.
            var clsRun = Harness.RunScript(string.Format("COPY_DIR, {0}, RAPI:\\Dir", Pc("dir")));

            Assert.Contains("All commands executed successfully.", clsRun.Log);
            Assert.Equal("1", File.ReadAllText(Dev("Dir/one.txt")));
            Assert.Equal("2", File.ReadAllText(Dev("Dir/sub/two.txt")));
        }

        [Fact]
        public void DeleteFileDeletesOnTheDevice()
        {
            Write(Dev("Temp/a.txt"), "x");
            var clsRun = Harness.RunScript("DELETE_FILE, RAPI:\\Temp\\a.txt");

            Assert.Contains("All commands executed successfully.", clsRun.Log);
            Assert.False(File.Exists(Dev("Temp/a.txt")));
        }

        [Fact]
        public void DeleteDirDeletesOnlyFilesAndEmptySubfolders()
        {
            Write(Dev("A/a.txt"), "x");
            Directory.CreateDirectory(Dev("A/empty"));
            Write(Dev("B/sub/b.txt"), "x");
            // DeleteDirectory refuses only when a sub-folder has entries. A, holding a file and an
            // empty folder, is deleted whole. B/sub holds a file, so B fails with
            // ERROR_DIR_NOT_EMPTY (145). Because "RAPI:\B" is a device path, that code is recorded
            // as the Device error.
            var clsRun = Harness.RunScript("DELETE_DIR, RAPI:\\A\r\nDELETE_DIR, RAPI:\\B");

            Assert.False(Directory.Exists(Dev("A")));
            Assert.True(File.Exists(Dev("B/sub/b.txt")));
            Assert.Contains(clsRun.Log, l => l.StartsWith("Delete directory error: Device:145"));
        }

        [Fact]
        public void RegistryValueIsSetBackedUpAndRestored()
        {
            // The section line must exist beforehand because OpenSubKey returns null for a key
            // whose "[...]" line is missing. SetValue then inserts "Name=String:Hello" right after
            // that section line.
            Write(Dev("Registry.ini"), "[Software\\Test]\r\n");
            var clsRun = Harness.RunScript(string.Format(
                "SET_REGISTRY_VALUE, Software\\Test, Name, Hello, String\r\n" +
                "BACKUP_REG_VAL, Software\\Test, Name, String, {0}\r\n" +
                "SET_REGISTRY_VALUE, Software\\Test, Name, Other, String\r\n" +
                "RESTORE_REG_VAL, Software\\Test, Name, {0}", Pc("backup")));

            Assert.Contains("All commands executed successfully.", clsRun.Log);
            // The backup file name is the key path with '\' replaced by '_', followed by the value
            // name. Its content is the kind, a comma, and the value. Hello is expected back in
            // Registry.ini after Other overwrote it.
            Assert.Equal("String,Hello", File.ReadAllText(Pc("backup/Software_Test_Name.csv")).Trim());
            Assert.Contains("Name=String:Hello", File.ReadAllLines(Dev("Registry.ini")));
            var clsMissing = Harness.RunScript("BACKUP_REG_VAL, Software\\Missing, Name, String, " + Pc("backup"));
            Assert.Contains("Failed to read Software\\Missing\\Name", clsMissing.Log);
        }

        [Fact]
        public void SetDateTimeSetsTheDeviceClock()
        {
            // SetDateTime stores the target time minus the current time as a tick offset in
            // Clock.txt. The later RAPI_CONNECT adds that offset to the current time. Only the
            // date is compared, because time passes between the two commands.
            var clsRun = Harness.RunScript("SET_DATE_TIME, 2001-02-03 04:05:06\r\nRAPI_CONNECT");

            Assert.Contains("All commands executed successfully.", clsRun.Log);
            Assert.Contains(clsRun.Log, l => l.Contains("Date: " + new DateTime(2001, 2, 3).ToShortDateString()));
        }

        [Fact]
        public void KillAppsEndsTheNamedAppsThenAll()
        {
            Write(Dev("RunningApps.txt"), "calc.exe\r\nnotes.exe\r\nshell.exe\r\n");
            // Names are joined with '+' and matched case-insensitively without their extensions
            // against RunningApps.txt. calc and notes are found. games is missing, but that
            // failure alone does not fail the script. The bare KILL_APPS then empties the file,
            // leaving shell.exe out as well.
            var clsRun = Harness.RunScript("KILL_APPS, calc + notes + games\r\nKILL_APPS");

            Assert.Contains("All commands executed successfully.", clsRun.Log);
            Assert.Contains("Killed calc", clsRun.Log);
            Assert.Contains("Couldn't kill games", clsRun.Log);
            Assert.Contains("Killed running apps", clsRun.Log);
            Assert.Empty(File.ReadAllText(Dev("RunningApps.txt")).Trim());
        }

        [Fact]
        public void RebootsDropTheLinkThatComesBack()
        {
            int nDisconnects = 0;
            ActiveSyncTarget.ActiveSyncHandler fncOnDisconnect = () => nDisconnects++;
            ActiveSyncTarget.Instance().Disconnected += fncOnDisconnect;
            // Each boot keeps Device.IsConnected false for two seconds, so the warm and the cold
            // reboot should each be seen as exactly one disconnect, two in all.
            var clsRun = Harness.RunScript("WARM_REBOOT\r\nRAPI_CONNECT\r\nWAIT, 1500\r\nCOLD_REBOOT\r\nRAPI_CONNECT\r\nWAIT, 1500");
            ActiveSyncTarget.Instance().Disconnected -= fncOnDisconnect;

            Assert.Contains("All commands executed successfully.", clsRun.Log);
            Assert.Contains("Warm booting the unit", clsRun.Log);
            Assert.Contains("Cold booting the unit", clsRun.Log);
            Assert.Equal(2, nDisconnects);
        }

        [Fact]
        public void FormatEmptiesAVolume()
        {
            Write(Dev("Storage Card/a.txt"), "x");
            // FORMAT with one argument empties that volume's folder. Missing Card has no folder,
            // so it fails with ERROR_PATH_NOT_FOUND.
            var clsRun = Harness.RunScript("FORMAT, Storage Card\r\nFORMAT, Missing Card");

            Assert.Empty(Directory.GetFileSystemEntries(Dev("Storage Card")));
            Assert.Contains("Couldn't format Missing Card", clsRun.Log);
        }

        [Fact]
        public void FormatRequestsAPartitionFormat()
        {
            // With three arguments FORMAT requests a partition format, and the log shows OS as
            // keOS and RAPI as eRAPI. SOMETIMES names no start mode, so that request fails.
            var clsRun = Harness.RunScript("FORMAT, OS, RAPI, 0\r\nFORMAT, OS, SOMETIMES, 0");

            Assert.Contains("Format success: keOS, eRAPI, 0", clsRun.Log);
            Assert.Contains("Couldn't format OS, SOMETIMES, 0", clsRun.Log);
        }

        [Fact]
        public void ProgramFlashesAnImageOnTheUnit()
        {
            Write(Dev("os.bin"), "image");
            // A path on the unit is written into Flash.img, and the test also expects the source
            // image to be gone afterwards.
            var clsRun = Harness.RunScript("PROGRAM, RAPI:\\os.bin");

            Assert.Contains("All commands executed successfully.", clsRun.Log);
            Assert.Equal("image", File.ReadAllText(Dev("Flash.img")));
            Assert.False(File.Exists(Dev("os.bin")));
        }

        [Fact]
        public void ProgramStreamsALocalImageWithProgress()
        {
            // With 65536-byte chunks, 300000 bytes report progress as 21, 43, 65, 87 and 100. For
            // example, 65536*100/300000 is 21 after integer division.
            File.WriteAllBytes(Pc("os.bin"), new byte[300000]);
            var anProgress = new List<int>();
            Action<int> fncOnProgress = n => anProgress.Add(n);
            ActiveSyncTarget.Instance().Progress += fncOnProgress;
            var clsRun = Harness.RunScript("PROGRAM, " + Pc("os.bin"));
            ActiveSyncTarget.Instance().Progress -= fncOnProgress;

            Assert.Contains("All commands executed successfully.", clsRun.Log);
            Assert.Contains("Programming completed.", clsRun.Log);
            Assert.Equal(300000, new FileInfo(Dev("Flash.img")).Length);
            Assert.Equal(100, anProgress.Last());
            Assert.True(anProgress.Count > 1);
        }

        [Fact]
        public void ProgramOfAMissingLocalImageFails()
        {
            // The path is one of this machine's, so ERROR_FILE_NOT_FOUND (2) is recorded as the
            // Return error.
            var clsRun = Harness.RunScript("PROGRAM, " + Pc("none.bin"));

            Assert.Contains(clsRun.Log, l => l.StartsWith("Programming error (Return:2"));
            Assert.Contains("Error executing commands.", clsRun.Log);
        }

        [Fact]
        public void CheckDiskSpaceComparesBytesOrFileSizesWithTheFreeSpace()
        {
            Write(Pc("a.bin"), "12345");
            Write(Pc("b.bin"), "123");
            Write(Pc("c.txt"), "1");
            // The arguments are checked as follows. 2MB is 2*1024*1024 = 2097152 bytes. "*.bin"
            // matches a.bin (5 bytes) and b.bin (3 bytes), and c.txt adds 1, so 9 bytes are
            // required. The last amount is larger than any disk.
            var clsRun = Harness.RunScript(string.Format("CHECK_DISK_SPACE, 1000\r\nCHECK_DISK_SPACE, 2MB\r\nCHECK_DISK_SPACE, {0} + {1}\r\nCHECK_DISK_SPACE, 999999999999999999",
                Pc("*.bin"), Pc("c.txt")));

            Assert.Contains("There is enough space for: 1000", clsRun.Log);
            Assert.Contains(clsRun.Log, l => l.EndsWith("Required:2097152"));
            Assert.Contains(clsRun.Log, l => l.StartsWith("Enough room on 'Internal Disk'.") && l.EndsWith("Required:9"));
            Assert.Contains(clsRun.Log, l => l.StartsWith("No room on 'Internal Disk'."));
        }

        [Fact]
        public void CheckNoMemCardFailsWhileACardIsIn()
        {
            Assert.Contains("All commands executed successfully.", Harness.RunScript("CHECK_NO_MEM_CARD").Log);

            // Creating the "SD Card" folder under the device folder is what makes a card count as
            // inserted.
            Directory.CreateDirectory(Dev("SD Card"));
            var clsRun = Harness.RunScript("CHECK_NO_MEM_CARD");

            Assert.Contains("Storage card found. Please remove it and try again.", clsRun.Log);
            Assert.Contains("Error executing commands.", clsRun.Log);
        }

        [Fact]
        public void GetDiskSpaceGivesTheFreeBytes()
        {
            var clsRun = Harness.RunScript("CHECK_DISK_SPACE, 1\r\nGET_DISK_SPACE, Internal Disk");

            string strAvail = clsRun.Log.Single(l => l.StartsWith("Enough room on 'Internal Disk'."));
            double fAvail = double.Parse(strAvail.Substring(strAvail.IndexOf("Avail:") + 6).Split(' ')[0]);
            string strFree = clsRun.Log.Single(l => l.StartsWith("Internal Disk: "));
            // The line reads "Internal Disk: N", so N is the third space-separated token. Free
            // space can change between the two readings, so only agreement within 1% is checked.
            double fFree = double.Parse(strFree.Split(' ')[2]);
            Assert.InRange(fFree, fAvail * 0.99, fAvail * 1.01);
        }

        [Fact]
        public void GetDiskSpaceFeedsSkipIfLargerOrEqual()
        {
            // GET_DISK_SPACE supplies the free bytes that the skips compare against. Free space of
            // at least 1 skips to A, so "not skipped" never appears. Free space below the huge
            // amount does not skip, so "reached" is logged.
            var clsRun = Harness.RunScript("GET_DISK_SPACE, Internal Disk\r\n" +
                "SKIP_IF_LARGER_OR_EQUAL, 1, A\r\nLOG_MESSAGE, not skipped\r\nLABEL, A\r\n" +
                "SKIP_IF_LARGER_OR_EQUAL, 999999999999999999, B\r\nLOG_MESSAGE, reached\r\nLABEL, B");

            Assert.Contains("All commands executed successfully.", clsRun.Log);
            Assert.DoesNotContain("not skipped", clsRun.Log);
            Assert.Contains("reached", clsRun.Log);
        }
    }
}
