using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DILibClr;

namespace OSLoader
{
    /// <summary>Static utilities</summary>
    public static class Utils
    {
        public delegate void ProgressHandler(int nPrcFast, int nPrcSlow, string strText, object clsItem);
        public enum DisposeOption
        {
            eDISPOSE_ALL,
            eDISPOSE_UNMANAGED
        }
        public enum OCRMode
        {
            /// <summary>Standard OCR, free text</summary>
            eText,

            /// <summary>If number is expected</summary>
            eNumeric,
        };

        public enum Ownership
        {
            eOWNER,
            eNOT_OWNER
        };
        #region Public Static Methods
        /// <summary>Waits specified amount of miliseconds</summary>
        /// <param name="nPeriod">Milisecond period</param>
        /// <param name="clsThread">Thread being suspended</param>
        /// <param name="OnProgress">Processing progress callback</param>
        /// <returns>True, if waited whole time, false if wait was aborted</returns>
        public static bool Wait(int nPeriod, Thread clsThread, ProgressHandler OnProgress)
        {
            // Returns false when the thread is null, no longer alive or asked to abort. Progress
            // is reset to 0 at the start and at the end.
            bool bRetVal = true;

        	int nElapsedMs;
            if (OnProgress != null)
                OnProgress(0, -1, string.Empty, null);

	        DateTime clsTimeStr = DateTime.Now;
            DateTime clsCurrTimeStr = DateTime.Now;
            TimeSpan clsTimeSpan;

            // A period of zero or less skips the loop, so the percentage division never sees zero.
            while ((DateTime.Now - clsTimeStr).TotalMilliseconds < nPeriod)
	        {
		        if(clsThread == null || !clsThread.IsAlive
                    || clsThread.ThreadState == System.Threading.ThreadState.AbortRequested)
		        {
			        bRetVal = false;
                    break;
		        }

                // update progress every 100 ms, regardless if it has changed
                clsTimeSpan = (DateTime.Now - clsCurrTimeStr);
                // Progress is reported at most every 100 ms. At 250 ms into a 1000 ms wait it
                // reports 25, and the slow value is always -1.
                if(clsTimeSpan.TotalMilliseconds > 100.0)
                {
                    if(OnProgress != null)
			        {
				        // report progress
				        clsTimeSpan = (DateTime.Now - clsTimeStr);
				        nElapsedMs = (int)clsTimeSpan.TotalMilliseconds;
				        nElapsedMs = (nElapsedMs*100) / nPeriod;
				        OnProgress(nElapsedMs, -1, string.Empty, null);
			        }
			        clsCurrTimeStr = DateTime.Now;
		        }
	        }
            
	        if(OnProgress != null)
		        OnProgress(0, -1, string.Empty, null);

            return bRetVal;
        }


        /// <summary>Convert image to Jpeg stream</summary>
        /// <param name="clsImage">Image to convert</param>
        /// <returns>Jpeg-encoded image data</returns>
        public static byte[] ImageToJpegByteArray(Image clsImage)
        {
            byte[] clsImageBytes = null;
            // A null image returns null.
            if (clsImage != null)
            {
                using (MemoryStream clsMemoryStream = new MemoryStream())
                {
                    clsImage.Save(clsMemoryStream, ImageFormat.Jpeg);
                    // ToArray still works on a closed MemoryStream.
                    clsMemoryStream.Close();

                    clsImageBytes = clsMemoryStream.ToArray();
                }
            }

            return clsImageBytes;
        }

        /// <summary>Converts image to a byte array</summary>
        /// <param name="clsImage">Image to convert</param>
        /// <returns>Image as byte array</returns>
        public static byte[] ImageToByteArray(Image clsImage)
        {
            byte[] abyImage = null;
            if (clsImage != null)
            {
                byte[] abyNewImage;

                // The source is redrawn onto a new bitmap of the same size, and that copy is what
                // gets converted.
                using (Bitmap clsBitmap = new Bitmap(clsImage.Width, clsImage.Height))
                {
                    using (Graphics clsGraphics = Graphics.FromImage(clsBitmap))
                    {
                        clsGraphics.DrawImage(clsImage, 0, 0);
                    }
                    var clsConverter = TypeDescriptor.GetConverter(clsImage.GetType());
                    abyNewImage = clsConverter.ConvertTo(clsBitmap, typeof(byte[])) as byte[];
                }

                using (MemoryStream clsMemoryStream = new MemoryStream())
                {
                    // The layout is a 4-byte big-endian length of the uncompressed data, followed
                    // by the gzip data. A length of 70000 is written as 00 01 11 70.
                    clsMemoryStream.WriteByte((byte)(abyNewImage.Length >> 24));
                    clsMemoryStream.WriteByte((byte)(abyNewImage.Length >> 16));
                    clsMemoryStream.WriteByte((byte)(abyNewImage.Length >> 8));
                    clsMemoryStream.WriteByte((byte)(abyNewImage.Length));
                    using (GZipStream clsGzipStream = new GZipStream(
                        clsMemoryStream, CompressionMode.Compress, false))
                    {
                        clsGzipStream.Write(abyNewImage, 0, abyNewImage.Length);
                        clsGzipStream.Close();
                        // Taken after Close so that the compressed data is fully written to the
                        // memory stream.
                        abyImage = clsMemoryStream.ToArray();
                    }
                }
            }
            return abyImage;
        }

        /// <summary>Reconstructs image from an array of bytes (serialized from the 
        /// image by ImageToByteArray)</summary>
        /// <param name="abyImage">Array to converto to image</param>
        /// <returns>Reconstructed image</returns>
        public static Image ImageFromByteArray(byte[] abyImage)
        {
            Image clsImg = null;
            if (abyImage != null)
            {
                // Reads the length header written by ImageToByteArray, most significant byte
                // first.
                int nJpegSize = (abyImage[0] << 24) | (abyImage[1] << 16) | (abyImage[2] << 8) | (abyImage[3]);
                byte[] abyJpeg = new byte[nJpegSize];
                using (MemoryStream clsMemoryStream = new MemoryStream(abyImage))
                {
                    using (GZipStream clsGzipStream = new GZipStream(
                        clsMemoryStream, CompressionMode.Decompress, false))
                    {
                        // Skips the header. The gzip stream has not read anything yet, so
                        // decompression starts at this position.
                        clsMemoryStream.Position = 4;
                        // One Read may return less than asked, so reading goes on until the image
                        // is whole or the data ends.
                        int nRead = 0, nCount;
                        while (nRead < abyJpeg.Length && (nCount = clsGzipStream.Read(abyJpeg, nRead, abyJpeg.Length - nRead)) > 0)
                        {
                            nRead += nCount;
                        }
                        clsGzipStream.Close();
                    }
                }
                using (MemoryStream clsMemoryStream = new MemoryStream(abyJpeg))
                using (Bitmap clsStreamImg = new Bitmap(clsMemoryStream))
                {
                    // A bitmap needs its stream for its whole life, so a copy is returned.
                    clsImg = new Bitmap(clsStreamImg);
                }
            }
            else
            {
                clsImg = null;
            }

            return clsImg;
        }

        /// <summary>Safely disposes of an object which implements IDisposable</summary>
        /// <param name="clsDisposable">Object to dispose</param>
        public static void SafeDispose(IDisposable clsDisposable)
        {
            // A null argument is ignored, both here and for each element of a collection.
            if (clsDisposable != null)
            {
                clsDisposable.Dispose();
            }
        }

        /// <summary>Disposes of objects in the collection</summary>
        /// <typeparam name="T">Type of IDisposable</typeparam>
        /// <param name="aclsDisposables">Collection of IDisposable items</param>
        public static void SafeDispose<T>(ICollection<T> aclsDisposables)
            where T : IDisposable
        {
            if (aclsDisposables != null)
            {
                foreach (var clsDisposable in aclsDisposables)
                {
                    SafeDispose(clsDisposable);
                }
            }
        }

        /// <summary>
        /// Clones image from source image object to a picture box 
        /// handling image disposal
        /// </summary>
        /// <param name="clsImgSrc">Source image</param>
        /// <param name="clsImgDst">Destination image</param>
        public static void CloneImage(Image clsImgSrc, PictureBox clsImgDst)
        {
            try
            {
                // The old image is disposed before it is replaced, and the box gets its own clone,
                // so the caller still owns the source.
                SafeDispose(clsImgDst.Image);
                clsImgDst.Image = null;
                if (clsImgSrc != null)
                {
                    clsImgDst.Image = clsImgSrc.Clone() as Image;
                }
            }
            catch (Exception e)
            {
                Log.Excpt(e, "Exception cloning image");
            }
        }
        /// <summary>Gets detailed last ActiveSync error, including Win32 system errors</summary>
        public static string GetLastErrStr()
        {
            string strRetVal = string.Empty;

            try
            {
                int nErrCode, nLastDeviceError, nLastRapiError;
                ActiveSyncTarget.Instance().GetLastErr(out nErrCode, out nLastDeviceError, out nLastRapiError);
                int nLastSystemError = Marshal.GetLastWin32Error();

                // Prefixes such as "Ret:" are added only when more than one code is non-zero. A
                // single code is reported as the bare number.
                int nItemsToReport = ((nErrCode != 0) ? 1 : 0)
                    + ((nLastDeviceError != 0) ? 1 : 0)
                    + ((nLastSystemError != 0) ? 1 : 0)
                    + ((nLastRapiError != 0) ? 1 : 0);

                if (nErrCode != 0)
                    strRetVal += ((nItemsToReport > 1) ? "Ret:" : "") + ErrCodeToStr(nErrCode) + " ";
                if (nLastDeviceError != 0)
                    strRetVal += ((nItemsToReport > 1) ? "Device:" : "") + ErrCodeToStr(nLastDeviceError) + " ";
                // The PC error is left out when it repeats the device error.
                if (nLastSystemError != 0 && nLastSystemError != nLastDeviceError)
                    strRetVal += ((nItemsToReport > 1) ? "PC:" : "") + ErrCodeToStr(nLastSystemError) + " ";
                if (nLastRapiError != 0)
                    strRetVal += ((nItemsToReport > 1) ? "Rapi:" : "") + ErrCodeToStr(nLastRapiError) + " ";

                // Every part ends with a space, for example "Ret:5 Rapi:87 ". If an exception
                // occurs, the result stays empty.
                if (string.IsNullOrEmpty(strRetVal))
                    strRetVal = "[Unknown]";
            }
            catch (Exception e)
            {
                Log.Excpt(e, "Exception in GetLastErrStr!");
            }
            return strRetVal;
        }

        /// <summary>Converts error code to decorated string</summary>
        /// <param name="nEcd">Error code to convert</param>
        /// <returns>Decorated string</returns>
        private static string ErrCodeToStr(int nEcd)
        {
            // Plain decimal number, with no lookup of message text.
            return string.Format("{0}", nEcd);
        }
        /// <summary>
        /// A parameter starting with a digit is a byte count, or a size in KB, MB or GB. Anything
        /// else is a '+'-separated list of file patterns, such as "a.bin + b.bin", whose matching
        /// files are summed. Directories are skipped.
        /// </summary>
        public static bool ExtractSizeValue(string strCommandParam, out double fRequiredSpace)
        {
            bool bResult = false;
            fRequiredSpace = 0;
            try
            {

                // An empty or null parameter throws here and is reported as false through the
                // catch.
                if (strCommandParam[0] >= '0' && strCommandParam[0] <= '9')
                {
                    // Parsed using the current culture; a KB, MB or GB suffix multiplies by 1024,
                    // 1024^2 or 1024^3, so "200MB" gives 209715200.
                    string[] astrUnits = { "KB", "MB", "GB" };
                    int nUnit = Array.FindIndex(astrUnits, strUnit => strCommandParam.EndsWith(strUnit, StringComparison.OrdinalIgnoreCase));
                    fRequiredSpace = Double.Parse(nUnit < 0 ? strCommandParam : strCommandParam.Substring(0, strCommandParam.Length - 2)) * Math.Pow(1024, nUnit + 1);
                    bResult = true;
                }
                else
                {
                    // it's a formula
                    string[] astrFormulaItems = strCommandParam.Split('+');
                    foreach (string strFormulaItem in astrFormulaItems)
                    {
                        // add up sizes of the files matching the item
                        var clsFileFind = new FileFind(strFormulaItem.Trim());
                        for (int nFileIdx = 0; nFileIdx < clsFileFind.GetNumElements(); ++nFileIdx)
                        {
                            if (clsFileFind.GetElement(nFileIdx).IsFile())
                            {
                                fRequiredSpace += clsFileFind.GetElement(nFileIdx).GetFileSize();
                            }
                        }
                        // Counts as success once any item is processed, even when it matched no
                        // files and the total stays 0.
                        bResult = true;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Excpt(e, "Exception adding up file sizes: {0}", strCommandParam);
                bResult = false;
            }
            return bResult;
        }
        #endregion
    }
}
