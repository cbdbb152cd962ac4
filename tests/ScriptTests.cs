/*
 * Each test writes a script and runs it through Harness.RunScript, which drives FrmMain on one UI
 * thread. The harness answers each dialog through the test's answer function, or by clicking its
 * first button, and stops once the button reads Exit. The test then checks the log messages,
 * dialog texts, viewer lines and button state that the harness gathered. Most log checks compare
 * whole messages, because Log is a list of strings. The resume test instead starts OSLoader.exe
 * twice under mono and reads its log file and NextStep.txt directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;
using Xunit;

namespace OSLoader.Tests
{
    /// <summary>The commands and window jobs that need no device, run through FrmMain and Commands</summary>
    public class ScriptTests
    {
        /// <summary>
        /// Both are the final log lines of a run and are matched as whole messages.
        /// </summary>
        private const string SUCCESS = "All commands executed successfully.";
        private const string FAILURE = "Error executing commands.";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test points OSLOADER_DEVICE at a
        /// fresh folder that is never created.
        /// </summary>
        public ScriptTests()
        {
            Harness.NewDevice(false);
        }

        /// <summary>
        /// This is the folder where relative script paths and UNZIP output end up, as read from
        /// ActiveSyncTarget for the current device setting.
        /// </summary>
        private static string SourceRoot
        {
            get { return ActiveSyncTarget.Instance().GetSourceRoot(); }
        }

        [Fact]
        public void AskUserAnswerSkipsToALabelOrNot()
        {
            // SKIP_IF compares its first field with the last ASK_USER answer and, on a match,
            // jumps to the named LABEL.
            const string SCRIPT = "ASK_USER, Continue?, Yes/No\r\nSKIP_IF, No, END\r\nLOG_MESSAGE, continued\r\nLABEL, END";

            // The harness clicks the button whose text, with '&' removed, equals the returned
            // string.
            var clsNo = Harness.RunScript(SCRIPT, strDialog => "No");
            var clsYes = Harness.RunScript(SCRIPT, strDialog => "Yes");
            // With no options field, the question fails before any dialog is answered, so the
            // LOG_MESSAGE after it never runs.
            var clsNoOptions = Harness.RunScript("ASK_USER, Continue?\r\nLOG_MESSAGE, answered");

            // The harness builds a dialog's text from its type, title and non-button texts, then
            // appends its visible buttons joined by '/' in brackets.
            Assert.Contains(clsNo.Dialogs, d => d.Contains("Continue?") && d.EndsWith("[Yes/No]"));
            Assert.Contains("Last query result was: No", clsNo.Log);
            Assert.DoesNotContain("continued", clsNo.Log);
            Assert.Contains(SUCCESS, clsNo.Log);
            Assert.Contains("continued", clsYes.Log);
            // The expected message is matched whole, including the array type name and the
            // trailing space.
            Assert.Contains("Invalid options: System.String[] from ", clsNoOptions.Log);
            Assert.DoesNotContain("answered", clsNoOptions.Log);
        }

        [Fact]
        public void SkipIfOnAnOptionNotOfferedStopsTheRunAtOnce()
        {
            // "Maybe" is not among Yes/No, so SKIP_IF fails the run instead of jumping or falling
            // through.
            var clsRun = Harness.RunScript("ASK_USER, Continue?, Yes/No\r\nSKIP_IF, Maybe, END\r\nLOG_MESSAGE, ran on\r\nLABEL, END");

            Assert.Contains("Option Maybe not found in options list.", clsRun.Log);
            Assert.DoesNotContain("ran on", clsRun.Log);
            Assert.Contains(FAILURE, clsRun.Log);
        }

        [Fact]
        public void GetOsFeedsSkipIf()
        {
            // GET_OS stores its result where SKIP_IF reads it, so a "Windows" result skips the
            // LOG_MESSAGE.
            var clsRun = Harness.RunScript("GET_OS\r\nSKIP_IF, Windows, WIN\r\nLOG_MESSAGE, not Windows\r\nLABEL, WIN");

            Assert.Contains("Get_OS result was: Windows", clsRun.Log);
            Assert.DoesNotContain("not Windows", clsRun.Log);
            Assert.Contains(SUCCESS, clsRun.Log);
        }

        [Fact]
        public void RunCmdLogsOutputAndIgnoresOrSavesExitCodes()
        {
            // The fields are command, timeout in ms and error mode; the second command leaves the
            // timeout empty. Both stdout ("hi") and stderr ("oops") land in the log. IgnoreErrCode
            // lets exit 3 pass, and SaveErrCode stores 4 so that SKIP_IF, 4 jumps.
            var clsRun = Harness.RunScript("RUN_CMD, sh -c \"echo hi && echo oops 1>&2\"\r\n" +
                "RUN_CMD, sh -c \"exit 3\", , IgnoreErrCode\r\n" +
                "RUN_CMD, sh -c \"exit 4\", 10000, SaveErrCode\r\nSKIP_IF, 4, FOUR\r\nLOG_MESSAGE, not four\r\nLABEL, FOUR");

            Assert.Contains("Exit Code: 0", clsRun.Log);
            // Output lines may carry whitespace around them, so they are trimmed before comparing.
            Assert.Contains(clsRun.Log, m => m.Trim() == "hi");
            Assert.Contains(clsRun.Log, m => m.Trim() == "oops");
            Assert.Contains("Exit Code: 3", clsRun.Log);
            Assert.DoesNotContain("not four", clsRun.Log);
            Assert.Contains(SUCCESS, clsRun.Log);
        }

        [Fact]
        public void RunCmdFailsOnANonZeroExitCodeByDefault()
        {
            // With ReturnErrCode, a non-zero exit code fails the run.
            var clsRun = Harness.RunScript("RUN_CMD, sh -c \"exit 3\", , ReturnErrCode");

            Assert.Contains("Exit Code: 3", clsRun.Log);
            Assert.Contains(FAILURE, clsRun.Log);
        }

        [Fact]
        public void RunCmdFailsOnTimeout()
        {
            // A 300 ms limit ends a 20 s sleep early; a limit of 0 is also reported as a timeout.
            var clsRun = Harness.RunScript("RUN_CMD, sleep 20, 300");
            var clsZero = Harness.RunScript("RUN_CMD, sleep 20, 0");

            Assert.Contains("Process Timeout", clsRun.Log);
            Assert.Contains(FAILURE, clsRun.Log);
            Assert.Contains("Process Timeout", clsZero.Log);
        }

        [Fact]
        public void UnzipExtractsIntoTheSourceRoot()
        {
            // The zip sits outside SourceRoot, and its entry is in a subfolder, which UNZIP must
            // recreate under SourceRoot.
            string strZip = Path.Combine(Path.GetTempPath(), "OSLoaderTest", "unzip.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(strZip));
            using (var clsZip = new ZipFile())
            {
                clsZip.AddEntry("unzipped/a.txt", "zipped");
                clsZip.Save(strZip);
            }
            var clsRun = Harness.RunScript("UNZIP, " + strZip);

            Assert.Contains(SUCCESS, clsRun.Log);
            Assert.Equal("zipped", File.ReadAllText(Path.Combine(SourceRoot, "unzipped", "a.txt")));
        }

        [Fact]
        public void WaitWaits()
        {
            // The watch also spans harness setup, so it only proves a lower bound on the wait.
            var clsWatch = Stopwatch.StartNew();
            var clsRun = Harness.RunScript("WAIT, 1000");

            Assert.Contains("Waiting 1000ms", clsRun.Log);
            Assert.Contains(SUCCESS, clsRun.Log);
            Assert.True(clsWatch.ElapsedMilliseconds >= 1000);
        }

        [Fact]
        public void RestartRunsTheScriptAgain()
        {
            // The first dialog gets "Yes", so RESTART runs the script from the top and logs "pass"
            // again. The second gets "No", which jumps to END.
            int nAsked = 0;
            var clsRun = Harness.RunScript("LOG_MESSAGE, pass\r\nASK_USER, Again?, Yes/No\r\nSKIP_IF, No, END\r\nRESTART\r\nLABEL, END",
                strDialog => ++nAsked == 1 ? "Yes" : "No");

            Assert.Equal(2, clsRun.Log.Count(l => l == "pass"));
            Assert.Contains(SUCCESS, clsRun.Log);
        }

        [Fact]
        public void AbortStopsTheScript()
        {
            var clsRun = Harness.RunScript("ABORT\r\nLOG_MESSAGE, after");

            Assert.Contains("Aborted...", clsRun.Log);
            Assert.DoesNotContain("after", clsRun.Log);
            // An ABORT command leaves the failure recovery panel shown.
            Assert.True(clsRun.IsRecoveryPanelVisible);
        }

        [Fact]
        public void PopupMessageShowsAMessageBoxOrTheHtmlPopup()
        {
            // The page goes into SourceRoot because ".\\page.html" in the script resolves relative
            // to it.
            File.WriteAllText(Path.Combine(SourceRoot, "page.html"), "<html><body>page</body></html>");
            var clsRun = Harness.RunScript("POPUP_MESSAGE, Plain message\r\nPOPUP_MESSAGE, Html message, .\\page.html");

            Assert.Contains(SUCCESS, clsRun.Log);
            // A POPUP_MESSAGE without a page uses a dialog that is not FrmHtmlPopup.
            Assert.Contains(clsRun.Dialogs, d => !d.StartsWith("FrmHtmlPopup") && d.EndsWith("[OK]"));
            Assert.Contains(clsRun.Dialogs, d => d.StartsWith("FrmHtmlPopup") && d.Contains("Html message") && d.EndsWith("[OK]"));
        }

        [Fact]
        public void ParameterBlocksExpandOnceTheDeviceIsConnected()
        {
            // NewDevice() creates its folder, so the device counts as connected. The folder name
            // is a GUID in "N" form, which [ID] is expected to give.
            string strID = Path.GetFileName(Harness.NewDevice());
            var clsRun = Harness.RunScript("LOG_MESSAGE, [ID] then [DATE yyyyMMdd] [DIR SOURCE] [DIR TARGET] [DIR INSTALL] [ID].txt");

            // The expected message is "<ID> then <yyyyMMdd> <source root> RAPI:\ <exe folder>\
            // <ID>.txt". [DIR TARGET] gives "RAPI:\", [DIR INSTALL] gives the program folder with
            // a trailing '\', and [ID] works inside a file name too.
            Assert.Contains(string.Format("{3} then {0} {1} RAPI:\\ {2}\\ {3}.txt", DateTime.Now.ToString("yyyyMMdd"), SourceRoot,
                Path.GetDirectoryName(Program.ExecutablePath), strID), clsRun.Log);
        }

        [Fact]
        public void RelativePathsStartInTheSourceRoot()
        {
            File.WriteAllText(Path.Combine(SourceRoot, "fixup.txt"), "x");
            // DELETE_FILE resolves ".\\fixup.txt" against SourceRoot, not the current directory.
            var clsRun = Harness.RunScript("DELETE_FILE, .\\fixup.txt");

            Assert.Contains(SUCCESS, clsRun.Log);
            Assert.False(File.Exists(Path.Combine(SourceRoot, "fixup.txt")));
        }

        [Fact]
        public void ScriptErrorEndsInTheErrorDialogWithMoreDetail()
        {
            // "soon" is not a number of milliseconds, which is a script error. The braces case
            // gives an exception while the command runs, and both end in the error dialog.
            var clsRun = Harness.RunScript("WAIT, soon\r\nLOG_MESSAGE, after");
            var clsBraces = Harness.RunScript("LOG_MESSAGE, a {b} c\r\nLOG_MESSAGE, after");

            Assert.Contains(clsRun.Dialogs, d => d.Contains("ERROR IN COMMANDS!"));
            Assert.DoesNotContain("after", clsRun.Log);
            Assert.True(clsRun.IsRecoveryPanelVisible);
            // The viewer shows the failed step, the failing command with its zero-based index as
            // "0:: WAIT, soon", and the failure line exactly once.
            Assert.Contains(clsRun.Viewer, l => l.EndsWith("...Error"));
            Assert.Contains(clsRun.Viewer, l => l.EndsWith("0:: WAIT, soon"));
            Assert.Single(clsRun.Viewer, l => l.EndsWith(FAILURE));
            Assert.Contains("Exception executing command", clsBraces.Log);
            Assert.Contains(clsBraces.Dialogs, d => d.Contains("ERROR IN COMMANDS!"));
            Assert.Equal("Exit", clsRun.ButtonText);
        }

        [Fact]
        public void AbortButtonStopsTheWorker()
        {
            var clsWatch = Stopwatch.StartNew();
            // The tick runs every 100 ms; it clicks Abort once the 30 s wait has been logged and
            // the button still reads Abort.
            var clsRun = Harness.RunScript("WAIT, 30000\r\nLOG_MESSAGE, after", null, clsForm =>
            {
                var clsAbort = Harness.Find<Button>(clsForm, "m_btnAbort");
                if (clsAbort.Text == "Abort" && Log.GetLogItems(Log.Level.eINFO).Any(i => i.Message == "Waiting 30000ms"))
                    clsAbort.PerformClick();
            });

            Assert.Contains("Aborted...", clsRun.Log);
            Assert.DoesNotContain("after", clsRun.Log);
            // Finishing well under 30 s shows that Abort cut the WAIT short, not just what
            // followed it.
            Assert.True(clsWatch.ElapsedMilliseconds < 20000);
        }

        [Fact]
        public void VerbosityToggleShowsAndHidesInfoLines()
        {
            string strLessText = null;
            int nLessLines = 0, nMoreLines = 0;
            // The WAIT keeps the run going long enough for a tick to use the toggle before the
            // harness closes the window.
            Harness.RunScript("LOG_MESSAGE, shown\r\nWAIT, 1000", null, clsForm =>
            {
                var clsToggle = Harness.Find<CheckBox>(clsForm, "m_btnVerbosity");
                var clsViewer = Harness.Find<ListBox>(clsForm, "m_ctlLogViewer");
                // The null check makes this run on one tick only. The lines are counted with the
                // toggle off and on, and then it is switched back.
                if (strLessText == null && Log.GetLogItems(Log.Level.eINFO).Any(i => i.Message == "Waiting 1000ms"))
                {
                    nLessLines = clsViewer.Items.Count;
                    Click(clsToggle);
                    strLessText = clsToggle.Text;
                    nMoreLines = clsViewer.Items.Count;
                    Click(clsToggle);
                }
            });

            // After one click the toggle offers "Less Verbose", so more lines are being shown.
            Assert.Equal("Less Verbose", strLessText);
            Assert.True(nMoreLines > nLessLines);
        }

        [Fact]
        public void CopyToClipboardCopiesInfoLines()
        {
            string strClipboard = null;
            Harness.RunScript("LOG_MESSAGE, copied", null, clsForm =>
            {
                // The copy runs once the button reads Exit, so the whole run is in the log; the
                // harness reads its results on that same tick.
                if (strClipboard == null && Harness.Find<Button>(clsForm, "m_btnAbort").Text == "Exit")
                {
                    Harness.Find<Button>(clsForm, "m_btnCopyLogText").PerformClick();
                    strClipboard = Clipboard.GetText();
                }
            });

            // The clipboard holds comma-separated fields, so messages sit between commas, and step
            // results keep their leading spaces.
            Assert.Contains(",copied,", strClipboard);
            Assert.Contains(",    ...Success,", strClipboard);
        }

        [Fact]
        public void ANewStartResumesAtTheCommandThatWasRunning()
        {
            // The 4 s WAIT leaves time to kill the first process while this command is in
            // progress.
            const string SCRIPT = "LOG_MESSAGE, first\r\nWAIT, 4000\r\nLOG_MESSAGE, last\r\n";
            string strExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OSLoader.exe");
            var clsVersion = FileVersionInfo.GetVersionInfo(strExe);
            // The log and NextStep.txt live under CommonApplicationData\Company\Product\Version,
            // taken from OSLoader.exe's version info.
            string strDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                clsVersion.CompanyName, clsVersion.ProductName, clsVersion.ProductVersion);
            string strLog = Path.Combine(strDataDir, "OSLoader.log");
            string strNextStep = Path.Combine(strDataDir, "NextStep.txt");
            // A leftover NextStep.txt would make the first start resume partway through.
            if (File.Exists(strNextStep))
                File.Delete(strNextStep);
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Commands.txt"), SCRIPT);

            // First start: killed during the WAIT, once the next step has been saved.
            using (var clsFirst = Process.Start(new ProcessStartInfo("mono", strExe) { UseShellExecute = false }))
            {
                // NextStep.txt holding "1", the zero-based index of the WAIT, shows the running
                // step was saved before the kill.
                Assert.True(WaitFor(() => File.Exists(strNextStep) && File.ReadAllText(strNextStep).Trim() == "1"));
                clsFirst.Kill();
                clsFirst.WaitForExit();
            }

            // Only text written after this offset belongs to the second start.
            long nLogStart = new FileInfo(strLog).Length;
            using (var clsSecond = Process.Start(new ProcessStartInfo("mono", strExe) { UseShellExecute = false }))
            {
                Func<string> fncNewLog = () =>
                {
                    // FileShare.ReadWrite lets the log be read while the running program keeps it
                    // open for writing.
                    using (var clsStream = new FileStream(strLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var clsReader = new StreamReader(clsStream))
                    {
                        clsStream.Seek(nLogStart, SeekOrigin.Begin);
                        return clsReader.ReadToEnd();
                    }
                };
                // Success in the new log, together with NextStep.txt gone, marks the second run as
                // finished.
                bool bDone = WaitFor(() => fncNewLog().Contains(SUCCESS) && !File.Exists(strNextStep));
                // Kill comes before the asserts, so a failed wait does not leave the process
                // running.
                clsSecond.Kill();
                Assert.True(bDone);
                // Index 1 saved by the first start is reported one-based as command 2 of 3, and
                // the first LOG_MESSAGE is not run again.
                Assert.Contains("Starting Command Execution at Command 2 of 3", fncNewLog());
                Assert.DoesNotContain(",first,", fncNewLog());
            }
        }

        /// <summary>
        /// Polls every 100 ms and returns false once 30 s pass without the condition holding.
        /// </summary>
        private static bool WaitFor(Func<bool> fncCondition)
        {
            var clsWatch = Stopwatch.StartNew();
            while (!fncCondition())
            {
                if (clsWatch.ElapsedMilliseconds > 30000)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// CheckBox has no PerformClick, so the protected OnClick, the path a mouse click takes, is
        /// called through reflection.
        /// </summary>
        private static void Click(CheckBox clsCheckBox)
        {
            typeof(CheckBox).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(clsCheckBox, new object[] { EventArgs.Empty });
        }
    }
}
