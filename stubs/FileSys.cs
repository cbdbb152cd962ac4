// Stand-in for the maker's RAPI file system: device paths are files under the device folder, any
// other path is this machine's.
using System;
using System.IO;
using System.Linq;

namespace DILibClr
{
    public interface IProgress
    {
        void OnSetProgress(int nPrc, string strText);
    }

    public class FileSys : IDisposable
    {
        public enum RecurseDepth { CURR_AND_ALL_SUBDIRS }
        public enum DeleteMode { FILES_OR_EMPTY_SUBDIRS }

        public void Dispose()
        {
        }

        /// <summary>True for a file or a folder</summary>
        public bool DoesFileExist(string strPath)
        {
            string strFile = Device.Resolve(strPath);
            return strFile != null && (File.Exists(strFile) || Directory.Exists(strFile));
        }

        public bool CopyFile(string strSource, string strTarget, string strOptions)
        {
            return CopyFile(strSource, strTarget, strOptions, null);
        }

        /// <summary>A target that is a folder, or ends with '\', takes the source's name</summary>
        public bool CopyFile(string strSource, string strTarget, string strOptions, IProgress clsProgress)
        {
            string strFrom = Device.Resolve(strSource);
            string strTo = Device.Resolve(strTarget);
            if (strFrom == null || strTo == null)
                return false;
            if (!File.Exists(strFrom))
                return Device.Fail(strSource, Device.ERROR_FILE_NOT_FOUND);
            if (Directory.Exists(strTo) || strTarget.EndsWith(@"\"))
                strTo = Path.Combine(strTo, Path.GetFileName(strFrom));
            return Try(strTarget, () => Device.Copy(strFrom, strTo, nPercent =>
            {
                if (clsProgress != null)
                    clsProgress.OnSetProgress(nPercent, string.Empty);
            }));
        }

        /// <summary>Copies the folder's files and sub-folders into the target folder</summary>
        public bool CopyDir(string strSource, string strTarget, RecurseDepth eDepth, string strOptions)
        {
            string strFrom = Device.Resolve(strSource);
            string strTo = Device.Resolve(strTarget);
            if (strFrom == null || strTo == null)
                return false;
            if (!Directory.Exists(strFrom))
                return Device.Fail(strSource, Device.ERROR_PATH_NOT_FOUND);
            return Try(strTarget, () =>
            {
                Directory.CreateDirectory(strTo);
                foreach (string strFile in Directory.GetFiles(strFrom, "*", SearchOption.AllDirectories))
                {
                    Device.Copy(strFile, Path.Combine(strTo, strFile.Substring(strFrom.Length).TrimStart(Path.DirectorySeparatorChar)), nPercent => { });
                }
            });
        }

        public bool DeleteFile(string strPath)
        {
            string strFile = Device.Resolve(strPath);
            if (strFile == null)
                return false;
            if (!File.Exists(strFile))
                return Device.Fail(strPath, Device.ERROR_FILE_NOT_FOUND);
            return Try(strPath, () => File.Delete(strFile));
        }

        /// <summary>Deletes a folder that holds only files and empty sub-folders</summary>
        public bool DeleteDirectory(string strPath, DeleteMode eMode)
        {
            string strDir = Device.Resolve(strPath);
            if (strDir == null)
                return false;
            if (!Directory.Exists(strDir))
                return Device.Fail(strPath, Device.ERROR_PATH_NOT_FOUND);
            if (Directory.GetDirectories(strDir).Any(strSub => Directory.EnumerateFileSystemEntries(strSub).Any()))
                return Device.Fail(strPath, Device.ERROR_DIR_NOT_EMPTY);
            return Try(strPath, () => Directory.Delete(strDir, true));
        }

        private static bool Try(string strPath, Action fncAction)
        {
            try
            {
                fncAction();
                return true;
            }
            catch (Exception clsException)
            {
                return Device.Fail(strPath, clsException.HResult & 0xFFFF);
            }
        }
    }
}
