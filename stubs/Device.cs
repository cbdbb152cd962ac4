// Stand-in for the handheld behind ActiveSync/RAPI: a folder of this machine plays the device.
// It is connected while that folder exists; "RAPI:\a\b" and "\a\b" are files under it.
using System;
using System.IO;

namespace DILibClr
{
    internal static class Device
    {
        public const int ERROR_FILE_NOT_FOUND = 2;
        public const int ERROR_PATH_NOT_FOUND = 3;
        public const int ERROR_DIR_NOT_EMPTY = 145;
        public const int ERROR_DEVICE_NOT_CONNECTED = 1167;

        private static bool c_bLinkDown;
        private static DateTime c_clsBootEnds = DateTime.MinValue;

        public static int ReturnErr, DeviceErr, RapiErr;

        /// <summary>The environment variable OSLOADER_DEVICE, by default the folder Device beside the program</summary>
        public static string Folder
        {
            get
            {
                string strFolder = Environment.GetEnvironmentVariable("OSLOADER_DEVICE");
                return string.IsNullOrEmpty(strFolder) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Device") : strFolder;
            }
        }

        public static bool IsConnected
        {
            get { return !c_bLinkDown && DateTime.Now >= c_clsBootEnds && Directory.Exists(Folder); }
        }

        /// <summary>The link stays down until the next Connect</summary>
        public static void SetLinkDown(bool bIsDown)
        {
            c_bLinkDown = bIsDown;
        }

        /// <summary>The link drops for two seconds and comes back</summary>
        public static bool Boot()
        {
            if (!IsConnected)
                return Fail(string.Empty, ERROR_DEVICE_NOT_CONNECTED);
            c_clsBootEnds = DateTime.Now.AddSeconds(2);
            return true;
        }

        public static bool IsDevicePath(string strPath)
        {
            return strPath.StartsWith("RAPI:", StringComparison.OrdinalIgnoreCase)
                || (strPath.StartsWith(@"\") && !strPath.StartsWith(@"\\"));
        }

        /// <summary>Gives the file of this machine that a path names, or null for a device path while not connected</summary>
        public static string Resolve(string strPath)
        {
            if (!IsDevicePath(strPath))
                return strPath.Replace('\\', Path.DirectorySeparatorChar);
            if (!IsConnected)
            {
                Fail(string.Empty, ERROR_DEVICE_NOT_CONNECTED);
                return null;
            }
            string strRest = strPath.StartsWith("RAPI:", StringComparison.OrdinalIgnoreCase) ? strPath.Substring(5) : strPath;
            return Path.Combine(Folder, strRest.Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Records the last failure: a lost link as the Rapi code, a device path's as the Device code,
        /// a path of this machine's as the Return code. Always false.
        /// </summary>
        public static bool Fail(string strPath, int nCode)
        {
            ReturnErr = DeviceErr = RapiErr = 0;
            if (nCode == ERROR_DEVICE_NOT_CONNECTED)
                RapiErr = nCode;
            else if (IsDevicePath(strPath))
                DeviceErr = nCode;
            else
                ReturnErr = nCode;
            return false;
        }

        /// <summary>Copies a file in chunks, reporting percent done</summary>
        public static void Copy(string strSource, string strTarget, Action<int> fncProgress)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(strTarget));
            using (var clsIn = File.OpenRead(strSource))
            using (var clsOut = File.Create(strTarget))
            {
                var abyBuffer = new byte[65536];
                long nDone = 0;
                int nRead;
                while ((nRead = clsIn.Read(abyBuffer, 0, abyBuffer.Length)) > 0)
                {
                    clsOut.Write(abyBuffer, 0, nRead);
                    nDone += nRead;
                    fncProgress((int)(nDone * 100 / clsIn.Length));
                }
            }
        }
    }
}
