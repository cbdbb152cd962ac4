using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using OSLoader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OSLoader.Tests
{
    /// <summary>What a run showed: the window's title, the Abort button's text, the recovery panel, the log and the dialogs</summary>
    internal class Run
    {
        public string Title;
        public string ButtonText;
        public bool IsRecoveryPanelVisible;
        public List<string> Viewer;
        public List<string> Log = new List<string>();
        public List<string> Dialogs = new List<string>();

    }

    /// <summary>
    /// Runs a Commands.txt as Program does: FrmMain loads it from the program's folder and runs it
    /// against ActiveSyncTarget, with the device stand-in's folder given by OSLOADER_DEVICE.
    /// </summary>
    internal static class Harness
    {
        /// <summary>Runs go one after another on one UI thread, as in the program, which has one</summary>
        private static readonly BlockingCollection<Action> s_aclsUiWork = new BlockingCollection<Action>();

        static Harness()
        {
            // The test host is the entry program here: let OSLoader.exe in the test's folder be the program.
            typeof(Program).GetProperty("ExecutablePath").SetValue(null, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OSLoader.exe"));
            var clsUiThread = new Thread(() => { foreach (var fncWork in s_aclsUiWork.GetConsumingEnumerable()) fncWork(); }) { IsBackground = true };
            clsUiThread.SetApartmentState(ApartmentState.STA);
            clsUiThread.Start();
        }

        /// <summary>A new device folder, made unless bIsConnected is false</summary>
        public static string NewDevice(bool bIsConnected = true)
        {
            string strDevice = Path.Combine(Path.GetTempPath(), "OSLoaderTest", Guid.NewGuid().ToString("N"));
            if (bIsConnected)
                Directory.CreateDirectory(strDevice);
            Environment.SetEnvironmentVariable("OSLOADER_DEVICE", strDevice);
            return strDevice;
        }

        /// <summary>
        /// fncAnswer gives the button to click in each dialog (from its text), by default the first one;
        /// fncTick runs on the UI thread every 100 ms with the window.
        /// </summary>
        public static Run RunScript(string strScript, Func<string, string> fncAnswer = null, Action<FrmMain> fncTick = null)
        {
            // As at a new start, the link's state now is the one seen last, with no change left to report.
            ActiveSyncTarget.Instance().Poll();
            ActiveSyncTarget.Instance().IsConnectDetected();
            ActiveSyncTarget.Instance().IsDisconnectDetected();
            global::OSLoader.Log.Clear();
            File.Delete(ActiveSyncTarget.Instance().GetStateFilePath());
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(Program.ExecutablePath), "Commands.txt"), strScript);
            var clsRun = new Run();
            Exception clsFault = null;
            var evtDone = new ManualResetEvent(false);
            s_aclsUiWork.Add(() =>
            {
              try
              {
                var clsForm = new FrmMain();
                var clsAbort = Find<Button>(clsForm, "m_btnAbort");
                var clsTimer = new System.Windows.Forms.Timer { Interval = 100 };
                var clsAnswers = new Dictionary<Form, string>();
                clsTimer.Tick += (s, a) =>
                {
                    foreach (var clsDialog in Application.OpenForms.Cast<Form>().Where(f => f != clsForm).ToList())
                    {
                        var aclsButtons = AllControls(clsDialog).OfType<Button>().Where(b => b.Visible).ToList();
                        string strText = string.Format("{0} {1}: {2} [{3}]", clsDialog.GetType().Name, clsDialog.Text, string.Join(" ", AllControls(clsDialog).Where(c => !(c is Button)).Select(c => c.Text)),
                            string.Join("/", aclsButtons.Select(b => b.Text)));
                        if (aclsButtons.Count == 0)
                            continue;
                        // A dialog still open at the next tick is clicked again with the answer it had.
                        string strAnswer;
                        if (!clsAnswers.TryGetValue(clsDialog, out strAnswer))
                        {
                            clsRun.Dialogs.Add(strText);
                            clsAnswers[clsDialog] = strAnswer = fncAnswer == null ? null : fncAnswer(strText);
                        }
                        (aclsButtons.FirstOrDefault(b => b.Text.Replace("&", "") == strAnswer) ?? aclsButtons.First()).PerformClick();
                    }
                    if (fncTick != null)
                        fncTick(clsForm);
                    if (clsAbort.Text == "Exit" && clsForm.Visible)
                    {
                        clsTimer.Stop();
                        clsRun.Title = clsForm.Text;
                        clsRun.ButtonText = clsAbort.Text;
                        clsRun.IsRecoveryPanelVisible = Find<Panel>(clsForm, "m_ctlFailureRecoveryInfoPanel").Visible;
                        clsRun.Viewer = Find<ListBox>(clsForm, "m_ctlLogViewer").Items.Cast<string>().ToList();
                        clsAbort.PerformClick();
                    }
                };
                clsTimer.Start();
                Application.Run(clsForm);
              }
              catch (Exception clsException)
              {
                  clsFault = clsException;
              }
              evtDone.Set();
            });
            Assert.True(evtDone.WaitOne(60000), "the run did not end");
            Assert.Null(clsFault);
            clsRun.Log = global::OSLoader.Log.GetLogItems(global::OSLoader.Log.Level.eINFO).Select(i => i.Message).ToList();
            return clsRun;
        }

        public static T Find<T>(Form clsForm, string strName) where T : Control
        {
            return (T)clsForm.Controls.Find(strName, true).Single();
        }

        private static IEnumerable<Control> AllControls(Control clsParent)
        {
            return clsParent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));
        }
    }
}
