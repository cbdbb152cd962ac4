// Stand-in for the maker's ActiveSync/RAPI manager: the device is the folder that Device names.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.VisualBasic.Devices;

namespace DILibClr
{
    public class ActiveSyncManager : IDisposable
    {
        public enum FlashState { Idle, Writing, Completed, Aborted, Failed }
        public enum FlashPartType { keEBOOT, keOS, keFILESYS }
        public enum FlashStartBlkMode { eUPDATE_OS, eRAPI, eMANUAL }

        public delegate void ProgressHandler(int nProgressPercent);
        public delegate void FlashStateChangedHandler(FlashState eState);

        public event ProgressHandler FlashProgress;
        public event FlashStateChangedHandler FlashStateChanged;

        private const string FLASH_IMAGE = "Flash.img";
        private const string RUNNING_APPS = "RunningApps.txt";
        private const string CLOCK = "Clock.txt";

        private bool m_bWasConnected = Device.IsConnected;
        private bool m_bIsConnectDetected;
        private bool m_bIsDisconnectDetected;
        private volatile FlashState m_eFlashState = FlashState.Idle;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool bIsDisposing)
        {
        }

        #region Link

        /// <summary>Notes a change of the link since the last poll</summary>
        public void Poll()
        {
            bool bIsConnected = Device.IsConnected;
            if (bIsConnected != m_bWasConnected)
            {
                m_bIsConnectDetected |= bIsConnected;
                m_bIsDisconnectDetected |= !bIsConnected;
                m_bWasConnected = bIsConnected;
            }
        }

        public bool IsConnectDetected()
        {
            bool bRet = m_bIsConnectDetected;
            m_bIsConnectDetected = false;
            return bRet;
        }

        public bool IsDisconnectDetected()
        {
            bool bRet = m_bIsDisconnectDetected;
            m_bIsDisconnectDetected = false;
            return bRet;
        }

        public bool Connect(int nTimeoutMs)
        {
            Device.SetLinkDown(false);
            return IsConnected() || Device.Fail(string.Empty, Device.ERROR_DEVICE_NOT_CONNECTED);
        }

        public bool IsConnected()
        {
            return Device.IsConnected;
        }

        public void Disconnect()
        {
            Device.SetLinkDown(true);
        }

        public string GetDeviceID()
        {
            return IsConnected() ? new DirectoryInfo(Device.Folder).Name : string.Empty;
        }

        public bool WarmBoot()
        {
            return Device.Boot();
        }

        public bool ColdBoot()
        {
            return Device.Boot();
        }

        public void GetLastErr(out int nReturnErr, out int nDeviceErr, out int nRapiErr)
        {
            nReturnErr = Device.ReturnErr;
            nDeviceErr = Device.DeviceErr;
            nRapiErr = Device.RapiErr;
        }

        #endregion

        #region Running apps: one name a line in RunningApps.txt

        public bool KillApp(string strAppName)
        {
            string strFile = Device.Resolve(@"\" + RUNNING_APPS);
            if (strFile == null)
                return false;
            var astrApps = File.Exists(strFile) ? File.ReadAllLines(strFile).ToList() : new System.Collections.Generic.List<string>();
            int nIdx = astrApps.FindIndex(strApp => string.Equals(Path.GetFileNameWithoutExtension(strApp.Trim()),
                Path.GetFileNameWithoutExtension(strAppName), StringComparison.OrdinalIgnoreCase));
            if (nIdx < 0)
                return Device.Fail(@"\" + strAppName, Device.ERROR_FILE_NOT_FOUND);
            astrApps.RemoveAt(nIdx);
            File.WriteAllLines(strFile, astrApps);
            return true;
        }

        public void KillRunningApps()
        {
            string strFile = Device.Resolve(@"\" + RUNNING_APPS);
            if (strFile != null && File.Exists(strFile))
                File.WriteAllText(strFile, string.Empty);
        }

        #endregion

        #region Clock: offset from this machine's in ticks, then the zone's name, in Clock.txt

        public bool GetDateTime(out DateTime clsTime)
        {
            clsTime = DateTime.Now;
            string[] astrClock = ReadClock();
            if (astrClock == null)
                return false;
            clsTime = clsTime.AddTicks(long.Parse(astrClock[0]));
            return true;
        }

        public bool SetDateTime(ValueType clsTime)
        {
            string[] astrClock = ReadClock();
            if (astrClock == null)
                return false;
            astrClock[0] = ((DateTime)clsTime - DateTime.Now).Ticks.ToString();
            File.WriteAllLines(Device.Resolve(@"\" + CLOCK), astrClock);
            return true;
        }

        public bool SetTimeZoneByName(string strName)
        {
            string[] astrClock = ReadClock();
            if (astrClock == null)
                return false;
            astrClock[1] = strName;
            File.WriteAllLines(Device.Resolve(@"\" + CLOCK), astrClock);
            return true;
        }

        private static string[] ReadClock()
        {
            string strFile = Device.Resolve(@"\" + CLOCK);
            if (strFile == null)
                return null;
            return File.Exists(strFile) ? File.ReadAllLines(strFile) : new[] { "0", TimeZoneInfo.Local.StandardName };
        }

        #endregion

        #region Memory and disks

        /// <summary>This machine's memory, in bytes up to int.MaxValue</summary>
        public bool GetMemoryStatus(out int nLoad, out int nTotal, out int nAvail)
        {
            var clsInfo = new ComputerInfo();
            nTotal = (int)Math.Min(clsInfo.TotalPhysicalMemory, int.MaxValue);
            nAvail = (int)Math.Min(clsInfo.AvailablePhysicalMemory, int.MaxValue);
            nLoad = (int)(100 - clsInfo.AvailablePhysicalMemory * 100 / clsInfo.TotalPhysicalMemory);
            return IsConnected() || Device.Fail(string.Empty, Device.ERROR_DEVICE_NOT_CONNECTED);
        }

        /// <summary>
        /// "\" and "\Internal Disk" report the disk that holds the device folder; any other volume the
        /// same when its sub-folder exists, and 0 and 0 when not.
        /// </summary>
        public bool GetDiskUsage(string strPath, out ulong nFree, out ulong nTotal)
        {
            nFree = nTotal = 0;
            string strDir = Device.Resolve(strPath);
            if (strDir == null)
                return false;
            if (strPath == @"\" || strPath.Equals(@"\Internal Disk", StringComparison.OrdinalIgnoreCase) || Directory.Exists(strDir))
            {
                string strFull = Path.GetFullPath(Device.Folder);
                DriveInfo clsDrive = DriveInfo.GetDrives().Where(clsD => strFull.StartsWith(clsD.RootDirectory.FullName))
                    .OrderByDescending(clsD => clsD.RootDirectory.FullName.Length).First();
                nFree = (ulong)clsDrive.AvailableFreeSpace;
                nTotal = (ulong)clsDrive.TotalSize;
            }
            return true;
        }

        #endregion

        #region Flash

        public static string GetFormatReqVolumeLabel(FlashPartType ePart)
        {
            return ePart.ToString().Substring("ke".Length);
        }

        public bool RequestFlashFormat(FlashPartType ePart, FlashStartBlkMode eMode, uint nFlags)
        {
            return IsConnected() || Device.Fail(string.Empty, Device.ERROR_DEVICE_NOT_CONNECTED);
        }

        /// <summary>Empties the volume's folder</summary>
        public bool Format(string strVolume)
        {
            string strDir = Device.Resolve(@"\" + strVolume.TrimStart('\\'));
            if (strDir == null)
                return false;
            if (!Directory.Exists(strDir))
                return Device.Fail(@"\" + strVolume, Device.ERROR_PATH_NOT_FOUND);
            foreach (var clsEntry in new DirectoryInfo(strDir).GetFileSystemInfos())
            {
                if (clsEntry is DirectoryInfo)
                    ((DirectoryInfo)clsEntry).Delete(true);
                else
                    clsEntry.Delete();
            }
            return true;
        }

        /// <summary>Puts the new driver in the place of the old one</summary>
        public bool ReplaceDriver(string strOldDriver, string strNewDriver, string strPrefix)
        {
            string strOld = Device.Resolve(strOldDriver);
            string strNew = Device.Resolve(strNewDriver);
            if (strOld == null || strNew == null)
                return false;
            if (!File.Exists(strNew))
                return Device.Fail(strNewDriver, Device.ERROR_FILE_NOT_FOUND);
            File.Copy(strNew, strOld, true);
            File.Delete(strNew);
            return true;
        }

        public FlashState GetFlashProgramState()
        {
            return m_eFlashState;
        }

        /// <summary>Starts writing a local image to the device's flash; the state is Writing until it ends</summary>
        public bool ProgramImage(string strImage)
        {
            string strSource, strFlash;
            if (!BeginFlash(strImage, out strSource, out strFlash))
                return false;
            new Thread(() => WriteFlash(strImage, strSource, strFlash)) { IsBackground = true }.Start();
            return true;
        }

        /// <summary>Writes an image that is already on the device to its flash, and returns when done</summary>
        public bool FlashProgram(string strImage)
        {
            string strSource, strFlash;
            return BeginFlash(strImage, out strSource, out strFlash) && WriteFlash(strImage, strSource, strFlash);
        }

        /// <summary>Finds the image and the flash file; when both can be had, the state becomes Writing</summary>
        private bool BeginFlash(string strImage, out string strSource, out string strFlash)
        {
            strSource = Device.Resolve(strImage);
            strFlash = Device.Resolve(@"\" + FLASH_IMAGE);
            if (strSource == null || strFlash == null)
                return false;
            if (!File.Exists(strSource))
                return Device.Fail(strImage, Device.ERROR_FILE_NOT_FOUND);
            SetFlashState(FlashState.Writing);
            return true;
        }

        private bool WriteFlash(string strImage, string strSource, string strFlash)
        {
            try
            {
                Device.Copy(strSource, strFlash, nPercent =>
                {
                    if (FlashProgress != null)
                        FlashProgress(nPercent);
                });
                SetFlashState(FlashState.Completed);
                return true;
            }
            catch (Exception clsException)
            {
                Device.Fail(strImage, clsException.HResult & 0xFFFF);
                SetFlashState(FlashState.Failed);
                return false;
            }
        }

        /// <summary>Handlers hear of the new state before it can be polled, so a caller waiting for the end has had the outcome</summary>
        private void SetFlashState(FlashState eState)
        {
            if (FlashStateChanged != null)
                FlashStateChanged(eState);
            m_eFlashState = eState;
        }

        #endregion
    }
}
