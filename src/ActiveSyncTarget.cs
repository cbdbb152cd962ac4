/*
 * Wraps the ActiveSyncManager base as the single process-wide device target. Construction forwards
 * the base flash progress and state events to the ITarget Progress and StateChanged events. It
 * also sets up a RAPI device manager on a separate MTA thread, whose connect and disconnect
 * notices keep IsDeviceConnected current. After BeginPolling, a background thread calls the base
 * Poll about every 100 ms, and at most about once a second raises Connected or Disconnected,
 * calling Connect(0) after a disconnect. The file, registry and path helpers act on the device
 * through FileSys and the first connected device, with "RAPI:" paths naming the device side.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using DILibClr;
using Microsoft.Win32;

namespace OSLoader
{
    public sealed class ActiveSyncTarget : ActiveSyncManager, ITarget
    {
        /// <summary>
        /// The constructor is private, so the only way to reach the object is this shared instance
        /// from Singleton&lt;ActiveSyncTarget&gt;.Instance().
        /// </summary>
        public static ActiveSyncTarget Instance()
        {
            return Singleton<ActiveSyncTarget>.Instance();
        }

        #region Declarations

        public delegate void ActiveSyncHandler();

        /// <summary>
        /// Connected and Disconnected are raised from the poll thread, so handlers do not run on
        /// the UI thread.
        /// </summary>
        public event ActiveSyncHandler Connected;
        public event ActiveSyncHandler Disconnected;
        
        /// <summary>
        /// The poll loop also sets this event when it exits, so it stays signalled after the thread
        /// ends until StartPollThread resets it.
        /// </summary>
        private readonly ManualResetEvent m_evtStopPolling = new ManualResetEvent(false);
        /// <summary>
        /// MinValue makes the elapsed time huge, so the first poll pass always runs a
        /// connect/disconnect check.
        /// </summary>
        private DateTime m_stcLastActiveSyncCheck = DateTime.MinValue;
        /// <summary>
        /// Null until BeginPolling is first called; afterwards it holds the most recently started
        /// poll thread.
        /// </summary>
        private volatile Thread m_clsPollThread;
        #endregion

        #region Methods

        /// <summary>
        /// Hooking the base events here blocks construction for up to 5 seconds while the RAPI
        /// setup thread runs.
        /// </summary>
        private ActiveSyncTarget()
        {
            HookBaseEvents();
        }

        /// <summary>
        /// The finalizer passes false, so the poll thread and device manager are left untouched and
        /// only the disposed flag and the base cleanup run.
        /// </summary>
        ~ActiveSyncTarget()
        {
            Dispose(false);
        }

        /// <summary>
        /// Calling this again restarts polling, because any running poll thread is stopped first.
        /// </summary>
        public void BeginPolling()
        {
            StartPollThread();           
        }

        /// <summary>
        /// The event is reset only after StopPollThread has signalled the old thread, so the new
        /// loop does not start with a stale stop signal.
        /// </summary>
        private void StartPollThread()
        {
            StopPollThread();

            m_evtStopPolling.Reset();
            m_clsPollThread = new Thread(PollThreadHandler);
            m_clsPollThread.IsBackground = true;
            m_clsPollThread.Name = string.Format("{0}.PollThread", GetType().FullName);
            m_clsPollThread.Start();
        }

        /// <summary>
        /// Signals the loop and waits at most 1000 ms for it; if Join times out, the method returns
        /// without waiting further.
        /// </summary>
        private void StopPollThread()
        {
            if ((m_clsPollThread != null) && m_clsPollThread.IsAlive)
            {
                m_evtStopPolling.Set();
                m_clsPollThread.Join(1000);
            }
        }

        /// <summary>
        /// Each pass calls the base Poll, then CheckActiveSync, then waits up to 100 ms on the stop
        /// event. WaitOne returns true when the event is signalled, which ends the loop. Any
        /// exception ends the thread after it is logged.
        /// </summary>
        private void PollThreadHandler()
        {
            try
            {
                do
                {
                    Poll();
                    CheckActiveSync();
                } while (!m_evtStopPolling.WaitOne(100, false));
            }
            catch (Exception clsException)
            {
                Log.Excpt(clsException, "AsyncManager thread exception");
            }
            finally
            {
                // Setting the event in finally leaves it signalled whether the loop ended on
                // request or by an exception.
                m_evtStopPolling.Set(); // Wake up any waiting threads
            }
        }

        /// <summary>
        /// Detection is throttled to once per 1000 ms of wall-clock time; with passes every 100 ms,
        /// roughly every tenth pass checks. Example: last check at 12:00:00.000, a pass at
        /// 12:00:00.950 skips, and one at 12:00:01.050 checks and stores the new time.
        /// </summary>
        private void CheckActiveSync()
        {
            if ((DateTime.Now - m_stcLastActiveSyncCheck).TotalMilliseconds > 1000)
            {
                // A detected connect wins; disconnect is tested only when no connect was detected
                // in this check.
                if (IsConnectDetected())
                {
                    if (Connected != null)
                    {
                        Connected();
                    }
                }
                else if (IsDisconnectDetected())
                {
                    if (Disconnected != null)
                    {
                        Disconnected();
                    }

                    // Connect(0) runs after the Disconnected handlers; a false result only goes to
                    // trace output.
                    var result = Connect(0);
                    Trace.WriteLineIf(!result, "Connect(int) Failed ");
                }

                m_stcLastActiveSyncCheck = DateTime.Now;
            }
        }

        /// <summary>
        /// m_bIsDisposed makes a second call a no-op. On the disposing path, the poll thread is
        /// stopped before the device manager is disposed.
        /// </summary>
        protected override void Dispose(bool bIsDisposing)
        {
            if (m_bIsDisposed) return;

            if (bIsDisposing)
            {
                StopPollThread();
                // The manager is null if ConfigureRAPIConnection failed or had not finished.
                if (m_clsDeviceManager != null)
                {
                    m_clsDeviceManager.Dispose();
                }
            }

            m_bIsDisposed = true;

            base.Dispose(bIsDisposing);
        }
        /// <summary>
        /// The anonymous handlers re-raise the base events through the ITarget events, with null
        /// checks for when nothing is subscribed. RAPI setup then runs on its own thread, joined
        /// for at most 5000 ms; after a timeout the setup keeps running in the background while
        /// construction continues.
        /// </summary>
        private void HookBaseEvents()
        {
            base.FlashProgress += delegate(int nProgressPercent)
                                {
                                    if (Progress != null)
                                    {
                                        Progress(nProgressPercent);
                                    }
                                };

            base.FlashStateChanged += delegate(ActiveSyncManager.FlashState clsFlashState)
                                    {
                                        if (StateChanged != null)
                                        {
                                            StateChanged(clsFlashState);
                                        }
                                    };

            var clsThread = new Thread(ConfigureRAPIConnection);
            // The apartment state must be set before Start for it to take effect.
            clsThread.SetApartmentState(ApartmentState.MTA);
            clsThread.Start();
            clsThread.Join(5000);
        }

        /// <summary>
        /// Takes the initial IsDeviceConnected from FirstConnectedDevice, then keeps it current
        /// from the manager's connect and disconnect notices. Any exception is logged, and the
        /// property keeps its previous value.
        /// </summary>
        private void ConfigureRAPIConnection()
        {
            try
            {
                m_clsDeviceManager = new System.Devices.RemoteDeviceManager();

                IsDeviceConnected = m_clsDeviceManager.Devices.FirstConnectedDevice != null;
                m_clsDeviceManager.UnsafeThreadDeviceConnectedNotice += delegate
                                                                        {
                                                                            IsDeviceConnected = true;
                                                                        };
                m_clsDeviceManager.UnsafeThreadDeviceDisconnectedNotice += delegate
                                                                            {
                                                                                IsDeviceConnected = false;
                                                                            };
            }
            catch (Exception clsException)
            {
                Log.Excpt(clsException, "ActiveSyncTarget.ConfigureRAPIConnection()");
            }
        }

        /// <summary>
        /// Builds a list of the nonzero codes from GetLastErr, each followed by a space. Example:
        /// returned 0, device 5, RAPI 2 gives "Device:5 Rapi:2 ". All zeros give an empty string.
        /// </summary>
        public string GetLastErrorStr()
        {
            const string FORMAT = "{0}:{1} ";

            int returnedError ;
            int deviceError;
            int rapiError ;
            GetLastErr(out returnedError, out deviceError, out rapiError);

            var strErrStr = string.Empty;
            if (returnedError != 0)             strErrStr += string.Format(FORMAT, "Return", returnedError);
            if (deviceError != 0)               strErrStr += string.Format(FORMAT, "Device", deviceError);
            if (rapiError != 0)                 strErrStr += string.Format(FORMAT, "Rapi", rapiError);

            return strErrStr;
        }

        /// <summary>
        /// Readiness comes from the base IsConnected, not from IsDeviceConnected.
        /// </summary>
        public bool IsReady()
        {
            return IsConnected();
        }

        /// <summary>
        /// True only while the base flash state is Writing; CommandPROGRAM polls this to wait for a
        /// streamed image to finish.
        /// </summary>
        public bool IsProgrammingImage()
        {
            return GetFlashProgramState() == FlashState.Writing;
        }

        #region Implementation of ITarget

        /// <summary>
        /// Raised from the base event handlers hooked in the constructor; StateChanged carries a
        /// FlashState boxed as object.
        /// </summary>
        public event System.Action<int> Progress;
        public event System.Action<object> StateChanged;

        /// <summary>
        /// These explicit ITarget members each forward straight to the base method of the same
        /// name.
        /// </summary>
        void ITarget.Disconnect()
        {
            base.Disconnect();
        }

        string ITarget.GetDeviceID()
        {
            return base.GetDeviceID();
        }

        bool ITarget.KillApp(string strAppNameNoExtension)
        {
            return base.KillApp(strAppNameNoExtension);
        }

        void ITarget.KillRunningApps()
        {
            base.KillRunningApps();
        }

        bool ITarget.WarmBoot()
        {
            return base.WarmBoot();
        }

        bool ITarget.ColdBoot()
        {
            return base.ColdBoot();
        }

        bool ITarget.GetDateTime(out DateTime dt)
        {
            return base.GetDateTime(out dt);
        }

        bool ITarget.SetDateTime(ValueType dt)
        {
            return base.SetDateTime(dt);
        }

        bool ITarget.SetTimeZoneByName(string strTimeZoneName)
        {
            return base.SetTimeZoneByName(strTimeZoneName);
        }

        bool ITarget.FlashProgram(string strImageFileSpec)
        {
            return base.FlashProgram(strImageFileSpec);
        }

        bool ITarget.Format(string strComponent)
        {
            return base.Format(strComponent);
        }

        bool ITarget.GetMemoryStatus(out int nLoad, out int nTotal, out int nAvail)
        {
            return base.GetMemoryStatus(out nLoad, out nTotal, out nAvail);
        }

        bool ITarget.GetDiskUsage(string strDrv, out ulong nFree, out ulong nTotal)
        {
            return base.GetDiskUsage(strDrv, out nFree, out nTotal);
        }

        bool ITarget.ProgramImage(string strImageSpec)
        {
            return base.ProgramImage(strImageSpec);
        }

        /// <summary>
        /// Each file helper opens a FileSys for one call and disposes it on return.
        /// </summary>
        public bool DoesPathExist(string strFileSpec)
        {
            using (var FileSys = new FileSys())
            {
                return FileSys.DoesFileExist(strFileSpec);
            }
        }

        public bool CopyFile(string strFileSpec, string strDestination, DILibClr.IProgress fncProgressCallback)
        {
            using (var FileSys = new FileSys())
            {
                return FileSys.CopyFile(strFileSpec, strDestination, string.Empty, fncProgressCallback);
            }
        }

        /// <summary>
        /// Copies the source directory together with all of its subdirectories.
        /// </summary>
        public bool CopyDir(string strSource, string strDestination, DILibClr.IProgress fncProgressCallback)
        {
            using (var FileSys = new FileSys())
            {
                return FileSys.CopyDir(strSource, strDestination, FileSys.RecurseDepth.CURR_AND_ALL_SUBDIRS, string.Empty);
            }
        }

        public bool DeleteFile(string strFileSpec)
        {
            using (var FileSys = new FileSys())
            {
                return FileSys.DeleteFile(strFileSpec);
            }
        }

        public bool DeleteDirectory(string strDirectory)
        {
            using (var FileSys = new FileSys())
            {
                return FileSys.DeleteDirectory(strDirectory, FileSys.DeleteMode.FILES_OR_EMPTY_SUBDIRS);
            }
        }

        /// <summary>
        /// The state file lives in the application's common data folder under the fixed name
        /// NextStep.txt.
        /// </summary>
        public string GetStateFilePath()
        {
            return Path.Combine(System.Windows.Forms.Application.CommonAppDataPath, "NextStep.txt");
        }

        /// <summary>
        /// Paths that start with "RAPI:" (case-sensitive) or are rooted are returned unchanged; any
        /// other path is joined to GetSourceRoot. Example: "img\nk.bin" becomes CommonAppDataPath +
        /// "\img\nk.bin". A null strPath throws from StartsWith.
        /// </summary>
        public string ExpandFullPath(string strPath)
        {
            var strRet = strPath.StartsWith("RAPI:") || Path.IsPathRooted(strPath)
                            ? strPath
                            : Path.Combine(GetSourceRoot(), strPath);
            return strRet;
        }

        public bool GetRegistryValue<T>(string strRegistryKey, string strRegistryValue, out T rclsValue)
        {
            // Uses the first connected device. If no device is connected, or the key is missing,
            // this returns false and default(T).
            var clsConnectedDevice = m_clsDeviceManager.Devices.FirstConnectedDevice;
            rclsValue = default(T);
            if (clsConnectedDevice == null)
            {
                return false;
            }

            using (var mainKey = clsConnectedDevice.DeviceRegistryLocalMachine.OpenSubKey(strRegistryKey))
            {
                if (mainKey == null)
                {
                    return false;
                }

                // The stored value is cast to T. If the value name is absent, default(T) comes
                // back with a true result; a stored value of another type throws
                // InvalidCastException.
                rclsValue = (T)mainKey.GetValue(strRegistryValue, default(T));
                mainKey.Close();
            }

            return true;
        }

        /// <summary>
        /// Opens the key under the first connected device's local-machine hive and writes the value
        /// with the given kind, with no check on the device or the key.
        /// </summary>
        public void SetRegistryValue(string strRegistryKey, string strRegistryValue, object clsValue, RegistryValueKind eRegistryValueKind)
        {
            var clsConnectedDevice = m_clsDeviceManager.Devices.FirstConnectedDevice;

            using (var mainKey = clsConnectedDevice.DeviceRegistryLocalMachine.OpenSubKey(strRegistryKey))
            {
                mainKey.SetValue(strRegistryValue, clsValue, eRegistryValueKind);
                mainKey.Close();
            }
        }

        /// <summary>
        /// Written by ConfigureRAPIConnection and by the device manager's connect and disconnect
        /// notices.
        /// </summary>
        public bool IsDeviceConnected { get; private set; }
        /// <summary>
        /// Host-side root: the common data folder with a trailing separator.
        /// </summary>
        public string GetSourceRoot()
        {
            return System.Windows.Forms.Application.CommonAppDataPath + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Device-side root; the "RAPI:" prefix marks device paths for FileSys and ExpandFullPath.
        /// </summary>
        public string GetDestinationRoot()
        {
            return @"RAPI:\";
        }

        #endregion



        private bool m_bIsDisposed;
        private System.Devices.RemoteDeviceManager m_clsDeviceManager;

        /// <summary>
        /// If DI400PDK.dll exists on the device, nothing is replaced. Otherwise FlashUtil.new is
        /// copied from the folder of the assembly holding ActiveSyncManager to the device's
        /// \Windows, and ReplaceDriver swaps it in for FLS1:. A failed copy skips the swap. Errors
        /// are logged and never thrown.
        /// </summary>
        public void ReplaceFlashDriver()
        {
            try
            {
                using (var FileSys = new FileSys())
                {
                    if (FileSys.DoesFileExist(@"RAPI:\Windows\DI400PDK.dll"))
                    {
                        Log.Inf("DI400 detected, cannot replace flash driver");
                    }
                    else
                    {
                        var strExePath   = Assembly.GetAssembly(typeof(ActiveSyncManager)).Location;
                        // GetDirectoryName returns null for a root path; the empty fallback then
                        // makes the source the relative name "FlashUtil.new".
                        var strRootDir   = Path.GetDirectoryName(strExePath) ?? string.Empty;
                        var strSourceLoc = Path.Combine(strRootDir, "FlashUtil.new");

                        if (!FileSys.CopyFile(strSourceLoc, @"RAPI:\Windows\FlashUtil.new", string.Empty))
                        {
                            Log.Err("Error copying FlashUtil.new");
                        }
                        else if (!Instance().ReplaceDriver(@"\Windows\FlashUtil.dll", "\\Windows\\FlashUtil.new", "FLS1:"))
                        {
                            Log.Err("Error Replacing Flash Driver: {0}", GetLastErrorStr());
                        }
                    }
                }
            }
            catch (Exception clsException)
            {
                Log.Excpt(clsException, "Exception while replacing flash driver");
            }
        }


        #endregion

    }
}
