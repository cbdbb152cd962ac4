// Stand-in for the maker's file finder: the files and folders of this machine that match a wildcard pattern.
using System.IO;

namespace DILibClr
{
    public class FileFind
    {
        public class Element
        {
            private readonly FileSystemInfo m_clsInfo;

            public Element(FileSystemInfo clsInfo)
            {
                m_clsInfo = clsInfo;
            }

            public bool IsFile()
            {
                return m_clsInfo is FileInfo;
            }

            public long GetFileSize()
            {
                return IsFile() ? ((FileInfo)m_clsInfo).Length : 0;
            }
        }

        private readonly FileSystemInfo[] m_aclsFound = new FileSystemInfo[0];

        public FileFind(string strPattern)
        {
            string strPath = strPattern.Replace('\\', Path.DirectorySeparatorChar);
            string strDir = Path.GetDirectoryName(Path.GetFullPath(strPath));
            if (Directory.Exists(strDir))
                m_aclsFound = new DirectoryInfo(strDir).GetFileSystemInfos(Path.GetFileName(strPath));
        }

        public int GetNumElements()
        {
            return m_aclsFound.Length;
        }

        public Element GetElement(int nIdx)
        {
            return new Element(m_aclsFound[nIdx]);
        }
    }
}
