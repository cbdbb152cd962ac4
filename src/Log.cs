using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace OSLoader
{
    /// <summary>
    /// Log information about  application to a file
    /// </summary>
    static class Log
    {
        /// <summary>
        /// Class contains log item information
        /// </summary>
        internal class Item
        {
            /// <summary>
            /// Gets LogLevel object.
            /// </summary>
            /// <value>
            /// LogLevel object
            /// </value>
            public Level Level
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets DataTime object.
            /// </summary>
            /// <value>
            /// DataTime object.
            /// </value>
            public DateTime TimeStamp
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets StackFrame object.
            /// </summary>
            /// <value>
            /// StackFrame object.
            /// </value>
            public StackFrame StackFrame
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets string message.
            /// </summary>
            /// <value>
            /// String message.
            /// </value>
            public string Message
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets Exception object.
            /// </summary>
            /// <value>
            /// Exception object.
            /// </value>
            public Exception Exception
            {
                get;
                private set;
            }

            /// <summary>
            /// To construct log item.
            /// </summary>
            /// <param name="eLevel">LogLevel object.</param>
            /// <param name="exceptionValue">Exception object.</param>
            /// <param name="clsStackFrame">StackFrame object.</param>
            /// <param name="strMessage">String message.</param>
            /// <param name="aclsArgs">Args object.</param>
            public Item(Level eLevel, Exception exceptionValue, StackFrame clsStackFrame, string strMessage, params object[] aclsArgs)
            {
                this.Level = eLevel;
                TimeStamp = DateTime.Now;
                StackFrame = clsStackFrame;
                Exception = exceptionValue;
                // Null arguments are replaced with an empty array so string.Format does not throw;
                // braces in a message with no arguments still have to be valid format text.
                Message = string.Format(strMessage, aclsArgs ?? new object[0]);
            }

            /// <summary>
            /// Time stamp, message & exception will obtained.
            /// </summary>
            /// <returns>Time stamp, message and exception.</returns>
            public override string ToString()
            {
                // Line breaks become ¶ so each item stays on one line in the file.
                return string.Format("{0:u},{1},{2}", TimeStamp, Message, Exception).Replace("\r\n", "¶");
            }
        }

        /// <summary>
        /// Level of logger
        /// </summary>
        public enum Level
        {
            /// <summary>
            /// Error will be handled
            /// </summary>
            [EnumTextValue("ERR")]
            eERROR,

            /// <summary>
            /// Warning will be handled.
            /// </summary>
            [EnumTextValue("WRN")]
            eWARNING,

            /// <summary>
            /// Information will be handled.
            /// </summary>
            [EnumTextValue("INF")]
            eINFO,

            /// <summary>
            /// Message will be handled.
            /// </summary>
            [EnumTextValue("MSG")]
            eMESSAGE
        }

        /// <summary>
        /// <see cref="ReaderWriterLock"/> instance to make access to <see cref="c_aclsItems"/> list thread save
        /// </summary>
        private static readonly ReaderWriterLock c_lockList = new ReaderWriterLock();

        /// <summary>
        /// List of collected log items
        /// </summary>
        private static readonly List<Item> c_aclsItems = new List<Item>();

        /// <summary>
        /// Map enumeration to priorities
        /// </summary>
        private static readonly Dictionary<Level, int> c_mapLogLevels = new Dictionary<Level, int>
        {
            { Level.eINFO,      0 }, 
            { Level.eWARNING,   1 }, 
            { Level.eERROR,     2 }, 
            { Level.eMESSAGE,   3 }
        };

        /// <summary>
        /// To open log file and adds TextWriterTraceListener.
        /// </summary>
        static Log()
        {
            // adds a file writer for debug output named after the product to the Trace.Listeners collection
            string strLogFile = Path.Combine(System.Windows.Forms.Application.CommonAppDataPath, System.Windows.Forms.Application.ProductName + ".log");

            // The file is opened for appending and flushed on every write, so entries survive a
            // crash; the writer is kept open for the life of the process.
            StreamWriter logFileWriter = new StreamWriter(strLogFile, true);
            logFileWriter.AutoFlush = true;
            Trace.Listeners.Add(new TextWriterTraceListener(logFileWriter));
        }

        /// <summary>
        /// To log message.
        /// </summary>
        /// <param name="strDesc">String message.</param>
        /// <param name="aclsArgs">Args Object.</param>
        public static void Msg(string strDesc, params object[] aclsArgs)
        {
            // StackFrame(1) records the caller of Msg, not Msg itself.
            LogLine(Level.eMESSAGE, new StackFrame(1), strDesc, aclsArgs);
        }

        /// <summary>
        /// To log information
        /// </summary>
        /// <param name="strDesc">String message.</param>
        /// <param name="aclsArgs">Args Object</param>
        public static void Inf(string strDesc, params object[] aclsArgs)
        {
            LogLine(Level.eINFO, new StackFrame(1), strDesc, aclsArgs);
        }

        /// <summary>
        /// To log warnings.
        /// </summary>
        /// <param name="strDesc">String message.</param>
        /// <param name="aclsArgs">Args object.</param>
        public static void Wrn(string strDesc, params object[] aclsArgs)
        {
            LogLine(Level.eWARNING, new StackFrame(1), strDesc, aclsArgs);
        }

        /// <summary>
        /// To log error.
        /// </summary>
        /// <param name="strDesc">String message.</param>
        /// <param name="aclsArgs">Args object.</param>
        public static void Err(string strDesc, params object[] aclsArgs)
        {
            LogLine(Level.eERROR, new StackFrame(1), strDesc, aclsArgs);
        }

        /// <summary>
        /// To log exception.
        /// </summary>
        /// <param name="excptVal">Exception object.</param>
        /// <param name="strDesc">String message.</param>
        /// <param name="aclsArgs">Args object.</param>
        public static void Excpt(Exception excptVal, string strDesc, params object[] aclsArgs)
        {
            LogLine(Level.eERROR, excptVal, new StackFrame(1), strDesc, aclsArgs);
        }

        /// <summary>
        /// Clears all log items.
        /// </summary>
        public static void Clear()
        {
            // If the lock is not gained within one second, the call does nothing and the items
            // stay.
            c_lockList.AcquireWriterLock(1000);
            if (c_lockList.IsWriterLockHeld)
            {
                c_aclsItems.Clear();
                c_lockList.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Return all items greater or equal with specified level
        /// </summary>
        /// <param name="eLevel">Threshold level</param>
        /// <returns>List of items greater or equal with specified level</returns>
        public static List<Item> GetLogItems(Level eLevel)
        {
            return GetLogItems(0, eLevel);
        }

        /// <summary>
        /// Return all items greater or equal with specified level and after specified position
        /// </summary>
        /// <param name="nStartAt">Start at</param>
        /// <param name="eLevel">Threshold level</param>
        /// <returns>List of items greater or equal with specified level and after specified position</returns>
        public static List<Item> GetLogItems(int nStartAt, Level eLevel)
        {
            List<Item> aclsLogItems = new List<Item>();

            // If the lock times out, an empty list is returned instead of an exception.
            c_lockList.AcquireReaderLock(1000);
            if (c_lockList.IsReaderLockHeld)
            {
                // nStartAt counts among items that pass the level filter, not among all items.
                IEnumerable<Item> items = c_aclsItems.Where(item => IsGreaterOrEqualLogLevel(item.Level, eLevel));
                aclsLogItems.AddRange(items.Where((item, nIndex) => nIndex >= nStartAt));
                c_lockList.ReleaseReaderLock();
            }

            return aclsLogItems;
        }

        /// <summary>
        /// To check that Log Items has errors or not.
        /// </summary>
        /// <returns>True if an error item is found; false otherwise.</returns>
        public static bool HasErrors()
        {
            bool bRet = false;

            c_lockList.AcquireReaderLock(1000);
            if (c_lockList.IsReaderLockHeld)
            {
                // Only eERROR counts; Excpt also logs at eERROR, so exceptions count too.
                if (c_aclsItems.Any(item => item.Level == Level.eERROR))
                {
                    bRet = true;
                }
                c_lockList.ReleaseReaderLock();
            }

            return bRet;
        }

        /// <summary>
        /// To update log in a time
        /// </summary>
        /// <param name="eLevel">Level of logger.</param>
        /// <param name="clsStackFrame">StackFrame object.</param>
        /// <param name="strMessage">String message.</param>
        /// <param name="aclsArgs">Args object.</param>
        private static void LogLine(Level eLevel, StackFrame clsStackFrame, string strMessage, object[] aclsArgs)
        {
            LogLine(eLevel, null, clsStackFrame, strMessage, aclsArgs);
        }

        /// <summary>
        /// To log with level, stackframe and exception value.
        /// </summary>
        /// <param name="eLevel">Level of logger.</param>
        /// <param name="exceptionValue">Exception value.</param>
        /// <param name="clsStackFrame">StackFrame.</param>
        /// <param name="strMessage">Messages to log.</param>
        /// <param name="aclsArgs">Args.</param>
        private static void LogLine(Level eLevel, Exception exceptionValue, StackFrame clsStackFrame, string strMessage, object[] aclsArgs)
        {
            // Writing to the list and to the trace file under one lock keeps both in the same
            // order; if the lock is not gained within one second the item is dropped. The lock is
            // released even when the message is not valid format text.
            c_lockList.AcquireWriterLock(1000);
            if (c_lockList.IsWriterLockHeld)
            {
                try
                {
                    Item item = new Item(eLevel, exceptionValue, clsStackFrame, strMessage, aclsArgs);

                    c_aclsItems.Add(item);
                    Trace.WriteLine(item.ToString(), eLevel.ToString());
                }
                finally
                {
                    c_lockList.ReleaseWriterLock();
                }
            }
        }

        /// <summary>
        /// Checks whether log level is greater or equal with comparable log.
        /// </summary>
        /// <param name="eLevel">Log level.</param>
        /// <param name="eComparedWith">Comparable log level.</param>
        /// <returns>True if log level is greater otherwise false.</returns>
        private static bool IsGreaterOrEqualLogLevel(Level eLevel, Level eComparedWith)
        {
            // Levels are compared by their mapped rank, not by enum order.
            return c_mapLogLevels[eLevel].CompareTo(c_mapLogLevels[eComparedWith]) >= 0;
        }
    }
}
