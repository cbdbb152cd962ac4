// Stand-in for the maker's System.Devices: the connected device and its registry, kept in the plain
// file Registry.ini in the device folder ("[Key\Path]" lines, then "Name=Kind:Value" lines).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DILibClr;
using Microsoft.Win32;

namespace System.Devices
{
    public class RemoteDeviceManager : IDisposable
    {
        public event EventHandler UnsafeThreadDeviceConnectedNotice;
        public event EventHandler UnsafeThreadDeviceDisconnectedNotice;

        private readonly Timer m_clsWatchTimer;
        private bool m_bWasConnected = Device.IsConnected;

        public RemoteDeviceManager()
        {
            Devices = new RemoteDeviceCollection();
            m_clsWatchTimer = new Timer(WatchLink, null, 500, 500);
        }

        public RemoteDeviceCollection Devices { get; private set; }

        public void Dispose()
        {
            m_clsWatchTimer.Dispose();
        }

        /// <summary>Raises a notice when the link has changed</summary>
        private void WatchLink(object clsState)
        {
            bool bIsConnected = Device.IsConnected;
            if (bIsConnected == m_bWasConnected)
                return;
            m_bWasConnected = bIsConnected;
            EventHandler fncNotice = bIsConnected ? UnsafeThreadDeviceConnectedNotice : UnsafeThreadDeviceDisconnectedNotice;
            if (fncNotice != null)
                fncNotice(this, EventArgs.Empty);
        }
    }

    public class RemoteDeviceCollection
    {
        /// <summary>Null while no device is connected</summary>
        public RemoteDevice FirstConnectedDevice
        {
            get { return Device.IsConnected ? new RemoteDevice() : null; }
        }
    }

    public class RemoteDevice
    {
        public DeviceRegistryKey DeviceRegistryLocalMachine
        {
            get { return new DeviceRegistryKey(string.Empty); }
        }
    }

    public class DeviceRegistryKey : IDisposable
    {
        private readonly string m_strPath;

        public DeviceRegistryKey(string strPath)
        {
            m_strPath = strPath;
        }

        private static string RegistryFile
        {
            get { return Path.Combine(Device.Folder, "Registry.ini"); }
        }

        private static string[] ReadLines()
        {
            return File.Exists(RegistryFile) ? File.ReadAllLines(RegistryFile) : new string[0];
        }

        private int FindSection(string[] astrLines)
        {
            return Array.FindIndex(astrLines, strLine => strLine.Equals("[" + m_strPath + "]", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The index of the value's line, or -1; nEnd is where the key's lines end</summary>
        private int FindValue(string[] astrLines, string strName, out int nEnd)
        {
            int nStart = FindSection(astrLines) + 1;
            nEnd = nStart;
            while (nEnd < astrLines.Length && !astrLines[nEnd].StartsWith("["))
            {
                if (astrLines[nEnd].StartsWith(strName + "=", StringComparison.OrdinalIgnoreCase))
                    return nEnd;
                nEnd++;
            }
            return -1;
        }

        /// <summary>Null when the key is missing</summary>
        public DeviceRegistryKey OpenSubKey(string strName)
        {
            var clsKey = new DeviceRegistryKey(string.IsNullOrEmpty(m_strPath) ? strName : m_strPath + @"\" + strName);
            return clsKey.FindSection(ReadLines()) >= 0 ? clsKey : null;
        }

        public object GetValue(string strName, object clsDefault)
        {
            string[] astrLines = ReadLines();
            int nEnd;
            int nIdx = FindValue(astrLines, strName, out nEnd);
            if (nIdx < 0)
                return clsDefault;
            string strKindAndValue = astrLines[nIdx].Substring(strName.Length + 1);
            string strValue = strKindAndValue.Substring(strKindAndValue.IndexOf(':') + 1);
            switch ((RegistryValueKind)Enum.Parse(typeof(RegistryValueKind), strKindAndValue.Split(':')[0]))
            {
                case RegistryValueKind.DWord: return int.Parse(strValue);
                case RegistryValueKind.QWord: return long.Parse(strValue);
                default: return strValue;
            }
        }

        public void SetValue(string strName, object clsValue, RegistryValueKind eKind)
        {
            var astrLines = ReadLines().ToList();
            int nEnd;
            int nIdx = FindValue(astrLines.ToArray(), strName, out nEnd);
            string strLine = string.Format("{0}={1}:{2}", strName, eKind, clsValue);
            if (nIdx >= 0)
                astrLines[nIdx] = strLine;
            else
                astrLines.Insert(nEnd, strLine);
            File.WriteAllLines(RegistryFile, astrLines);
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}
