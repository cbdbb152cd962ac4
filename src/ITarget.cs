/*
 * Operations on the connected device that commands act on: connection state, device info, booting
 * and flashing, memory and disk queries, file and directory copying and deletion, path roots, and
 * registry access. Commands uses GetStateFilePath and DeleteFile for its resume file, and the
 * connect command uses IsReady and the info and usage queries.
 */
using System;
using System.Runtime.InteropServices;
using DILibClr;
using Microsoft.Win32;

namespace OSLoader
{
    public interface ITarget
    {
        event Action<int> Progress;
        event Action<object> StateChanged;


        void Disconnect();
        bool IsReady();
        string GetDeviceID();
        bool KillApp(string strExeFnm);
        void KillRunningApps();
        bool WarmBoot();
        bool ColdBoot();
        bool GetDateTime(out DateTime clsTime);
        bool SetDateTime(ValueType clsTime);
        bool SetTimeZoneByName(string strID);
        bool FlashProgram(string strImage);
        bool Format(string strVolumeName);
        bool GetMemoryStatus( out int nLoad, out int nTotal, out int nAvail );
        /// <summary>
        /// The return value is marshaled as a one-byte boolean; the connect command formats nFree
        /// and rnTotal as byte counts.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)] bool GetDiskUsage(string strPath, out ulong nFree, out ulong rnTotal);
        bool ProgramImage(string strImageFnm);
        string GetLastErrorStr();
        bool IsProgrammingImage();
        
        // File/directory functions..
        bool DoesPathExist(string strFileSpec);
        bool DeleteFile(string strFileSpec);
        bool DeleteDirectory(string strDirectory);
        bool CopyDir(string strSource, string strDestination, IProgress fncProgressCallback);
        bool CopyFile(string strFileSpec, string strDestination, IProgress fncProgressCallback);

        string GetSourceRoot();
        string GetDestinationRoot();
        /// <summary>
        /// Commands writes the next command index here as one text line and reads it back when a
        /// run starts.
        /// </summary>
        string GetStateFilePath();

        string ExpandFullPath(string strPath);


        // Registry stuff.
        bool GetRegistryValue<T>(string strRegistryKey, string strRegistryValue, out T rclsValue);
        void SetRegistryValue(string strRegistryKey, string strRegistryValue, object clsValue, RegistryValueKind eValueKind);
    }
}
