using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace OSLoader
{
    /// <summary>
    /// Executes a specified program
    /// </summary>
    public class CommandRUN_CMD : Command
    {
        #region enums

        /// <summary>
        /// Actions to take upon process exit
        /// </summary>
        protected enum ExitCodeAction
        {
            /// <summary>
            /// Exit with error - default
            /// </summary>
            eRETURN_ERROR, 

            /// <summary>
            /// Save the exit code in case we want to do something later
            /// </summary>
            eSAVE_EXIT_CODE, 

            /// <summary>
            /// Ignor the exit code
            /// </summary>
            eIGNORE_EXIT_CODE, 
        }

        #endregion enums

        #region member variables

        /// <summary>
        /// Error Code of the process run
        /// </summary>
        private string m_strExitCode = string.Empty;

        #endregion member variables

        #region definitions

        /// <summary>
        /// Redirects stdout.  
        /// 
        /// The process creates a reader to read <see cref="Process.StandardOutput"/>,
        /// and another one to read <see cref="Process.StandardError"/>
        /// </summary>
        private sealed class RedirectedReader : IDisposable
        {
            /// <summary>
            /// Reader instance is disposed
            /// </summary>
            private bool m_bIsDisposed;

            /// <summary>
            /// Stream reader
            /// </summary>
            private readonly StreamReader m_clsStream;

            /// <summary>
            /// Thread doing the reading
            /// </summary>
            private readonly Thread m_clsReadThread;

            /// <summary>
            /// Output buffer
            /// </summary>
            private readonly StringBuilder m_clsOutputBuffer = new StringBuilder();

            /// <summary>
            /// Signals from another thread to stop reading
            /// </summary>
            private readonly ManualResetEvent m_evtStopRequested = new ManualResetEvent(false);

            /// <summary>
            /// Create a stream redirector
            /// </summary>
            /// <param name="clsStream">Stream to read from</param>
            public RedirectedReader(StreamReader clsStream)
            {
                // A null stream is rejected before any thread is created, so the reader never runs
                // without a source.
                if (clsStream == null)
                {
                    throw new ArgumentNullException("clsStream", "Stream is null");
                }

                m_clsStream = clsStream;

                // The reading thread is created here but only started by Start, after the stream
                // field is set, so DoReadStream never sees a null stream.
                m_clsReadThread = new Thread(DoReadStream);
                m_clsReadThread.Name = "RedirectedReader.DoReadStream Thread";

                // A reader whose thread could not start is of no use, so construction fails
                // instead of returning an object that never collects output.
                if (!Start())
                {
                    throw new IOException("Unreadable stream");
                }
            }

            #region IDisposable members

            /// <summary>
            /// Stop and destroy the thread reading the process streams
            /// </summary>
            public void Dispose()
            {
                Dispose(true);

                // This object will be cleaned up by the Dispose method.
                // Therefore, you should call GC.SupressFinalize to
                // take this object off the finalization queue 
                // and prevent finalization code for this object
                // from executing a second time.
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Destructor for <see cref="RedirectedReader"/>, release native resources
            /// </summary>
            ~RedirectedReader()
            {
                // if Dispose has already been called, there will be no resource release
                Dispose(false);
            }

            /// <summary>
            /// Dispose is disposing
            /// </summary>
            /// <param name="bIsDisposing">True if disposing</param>
            private void Dispose(bool bIsDisposing)
            {
                // Dispose may run twice, once from Dispose() and once from the finalizer, so the
                // second call does nothing.
                if (m_bIsDisposed)
                {
                    return;
                }

                // The thread is stopped only on an explicit Dispose; from the finalizer other
                // managed objects may already be gone.
                if (bIsDisposing)
                {
                    Stop();
                    m_evtStopRequested.Close();
                }

                m_bIsDisposed = true;
            }

            #endregion IDisposable members

            #region private methods

            /// <summary>
            /// Stop processing the input stream
            /// </summary>
            private void Stop()
            {
                // Stop asks politely first, then waits up to about one second in 100 ms joins, and
                // aborts the thread only if it is still alive after that.
                if (m_clsReadThread != null)
                {
                    // stop the thread
                    m_evtStopRequested.Set();

                    // wait for the thread to terminate
                    Timeout clsTimeout = new Timeout(1000);
                    do
                    {
                    }
                    while (!(m_clsReadThread.Join(100) || clsTimeout.HasTimedOut()));

                    // terminate the thread if necessary
                    if (!m_clsReadThread.Join(0))
                    {
                        m_clsReadThread.Abort();
                    }
                }
            }

            /// <summary>
            /// Start the reading of the stream
            /// </summary>
            /// <returns>
            /// True if working properly; false otherwise
            /// </returns>
            private bool Start()
            {
                // Thread.Start can throw, for example on a second start or low resources; that is
                // turned into false so the constructor can raise IOException.
                bool bOk;
                try
                {
                    m_clsReadThread.Start();
                    bOk = true;
                }
                catch (Exception excptVal)
                {
                    bOk = false;
                    Log.Excpt(excptVal, "Couldn't start process stream reader");
                }

                return bOk;
            }

            #endregion private methods

            #region properties

            /// <summary>
            /// String from process output
            /// </summary>
            public string Output
            {
                get
                {
                    // Safe to read only after Dispose has stopped the thread, because
                    // StringBuilder is not thread-safe.
                    return m_clsOutputBuffer.ToString();
                }
            }

            #endregion properties

            #region callbacks

            /// <summary>
            /// Read a process stream
            /// </summary>
            private void DoReadStream()
            {
                try
                {
                    // The stream is read before the first wait, so a process that has already
                    // ended is read too; the wait returns true once Stop sets the event, ending
                    // the loop; otherwise it polls every 100 ms.
                    do
                    {
                        // if not at the end of the stream
                        if (!m_clsStream.EndOfStream)
                        {
                            // read all of the stream
                            string strOutput = m_clsStream.ReadToEnd();
                            // ReadToEnd blocks until the process closes the stream, so in practice
                            // the whole output is gathered in one append.
                            if (!string.IsNullOrEmpty(strOutput))
                            {
                                // save it
                                m_clsOutputBuffer.Append(strOutput);
                            }
                        }
                    }
                    while (!m_evtStopRequested.WaitOne(100, true));
                }
                catch (Exception excptVal)
                {
                    // Exceptions, including ThreadAbortException from Stop, are logged here
                    // instead of ending the process.
                    Log.Excpt(excptVal, "Process stream read exception.");
                }
            }
            #endregion callbacks

        }

        #endregion definitions

        #region properties

        /// <summary>
        /// Name of executable to run
        /// </summary>
        public string Executable
        {
            get; 
            private set;
        }

        /// <summary>
        /// Args are args
        /// </summary>
        public string CommandLineArgs
        {
            get;
            private set;
        }

        #endregion properties

        #region constructors

        #endregion constructors

        #region public methods

        /// <summary>
        /// Return string of return error code
        /// </summary>
        /// <returns>Error code in string form</returns>
        public string GetErrCodeString()
        {
            return m_strExitCode;
        }

        #endregion public methods

        #region private methods
        #endregion private methods

        #region callbacks

        /// <summary>
        /// Do actual executing
        /// </summary>
        /// <returns>
        /// Return code
        /// </returns>
        protected override ExecRetCode DoExecute()
        {
            // Parameter 0 is the command line, 1 an optional timeout in ms, and 2 the optional
            // exit-code action.
            ExecRetCode enCode;

            ParseCommandLine(GetParam(0));

            // check for specified timeout
            string strTimeout = GetParam(1);
            // No timeout means -1, which waits until the process exits or the user aborts; a
            // non-numeric value throws FormatException.
            int nTimeoutMilliSec = string.IsNullOrEmpty(strTimeout) ? -1 : int.Parse(strTimeout);

            // launch the process
            using (Process clsProcess = new Process())
            {
                ProcessStartInfo clsStartInfo = new ProcessStartInfo(Executable, CommandLineArgs)
                {
                    CreateNoWindow = true,
                    ErrorDialog = false,
                    WorkingDirectory = Target.GetSourceRoot(),
                    UseShellExecute = false,                // need this for input/output redirection
                    RedirectStandardError = true,           // read output via process.StandardError
                    RedirectStandardInput = false,          // no command input via process.StandardInput
                    RedirectStandardOutput = true,          // read output via process.StandardOutput
                };
                clsProcess.StartInfo = clsStartInfo;

                // get the action to take upon process exit
                ExitCodeAction eExitCodeAction = ExitCodeAction.eRETURN_ERROR;
                // Names match without regard to case; an unknown name is logged and the default of
                // returning an error is kept.
                if (!string.IsNullOrEmpty(GetParam(2)))
                {
                    if (GetParam(2).Equals("SaveErrCode", StringComparison.OrdinalIgnoreCase))
                    {
                        eExitCodeAction = ExitCodeAction.eSAVE_EXIT_CODE;
                    }
                    else if (GetParam(2).Equals("IgnoreErrCode", StringComparison.OrdinalIgnoreCase))
                    {
                        eExitCodeAction = ExitCodeAction.eIGNORE_EXIT_CODE;
                    }
                    else if (GetParam(2).Equals("ReturnErrCode", StringComparison.OrdinalIgnoreCase))
                    {
                        eExitCodeAction = ExitCodeAction.eRETURN_ERROR;
                    }
                    else
                    {
                        Log.Wrn("Unexpected ExitCodeAction Param: {0}", GetParam(2));
                    }
                }

                // log start information
                m_strExitCode = string.Empty;
                Log.Inf("Launching Exe:'{0}' Args:'{1}' Timeout:{2} ExitCodeAction:{3}", Executable, CommandLineArgs, nTimeoutMilliSec, eExitCodeAction);

                try
                {
                    // UseShellExecute is false, so Executable is used as given, relative to the
                    // process rather than WorkingDirectory unless it has a path.
                    bool bProcessStarted = clsProcess.Start();
                    if (bProcessStarted)
                    {
                        DateTime clsStart = DateTime.Now;

                        // set up readers for the std handles
                        using (RedirectedReader clsStdOut = new RedirectedReader(clsProcess.StandardOutput))
                        using (RedirectedReader clsStdErr = new RedirectedReader(clsProcess.StandardError))
                        {
                            enCode = new ExecRetCode(ExecRetCode.Code.eSUCCESS);

                            // do indefinite monitoring?
                            if (nTimeoutMilliSec == -1)
                            {
                                // yes.  do until it's done
                                do
                                {
                                    // Short waits let an abort request be noticed within about 100
                                    // ms.
                                    if (clsProcess.WaitForExit(100))
                                    {
                                        break;
                                    }
                                }
                                while (!Controller.IsAbortRequested());
                            }
                            else
                            {
                                // no.  wait no longer than the specified timeout
                                int nTimeSpentMilliSec;
                                // This loop spins without sleeping, so it keeps one core busy
                                // until exit, timeout or abort. For example, 1500 ms elapsed of a
                                // 3000 ms timeout reports 50 percent.
                                do
                                {
                                    // report progress against the timeout
                                    nTimeSpentMilliSec = (int)(DateTime.Now - clsStart).TotalMilliseconds;
                                    Controller.SetCommandProgress(nTimeSpentMilliSec * 100 / Math.Max(nTimeoutMilliSec, 1));
                                }
                                while ((clsProcess.HasExited == false) && ((nTimeSpentMilliSec < nTimeoutMilliSec) && !Controller.IsAbortRequested()));
                            }

                            // test for timeout or user abort request
                            if (!clsProcess.HasExited)
                            {
                                // This is reached on a timeout and also on a user abort; both are
                                // logged as a timeout.
                                Log.Err("Process Timeout");

                                // return error to take action and prepare for launch retry
                                enCode = new ExecRetCode(ExecRetCode.Code.eERROR);

                                // the process is still running
                                // we cannot reach the command string, so there is
                                // no way to send the exit command.  just kill it
                                clsProcess.Kill();
                                // Waiting after Kill is needed because ExitCode throws if the
                                // process has not finished.
                                clsProcess.WaitForExit();
                            }

                            int nExitCode = clsProcess.ExitCode;

                            // save the exit code
                            if (eExitCodeAction == ExitCodeAction.eSAVE_EXIT_CODE)
                            {
                                m_strExitCode = String.Format("{0}", nExitCode);
                            }

                            // evaluate result
                            Action<string, object[]> action;
                            // Exit code zero is always logged as information, whatever action was
                            // chosen.
                            if (nExitCode == 0)
                            {
                                action = Log.Inf;
                            }
                            else
                            {
                                switch (eExitCodeAction)
                                {
                                    // Any unknown action value is handled the same as returning an
                                    // error.
                                    default:
                                    case ExitCodeAction.eRETURN_ERROR:
                                        enCode.SetCode(ExecRetCode.Code.eERROR);
                                        action = Log.Err;
                                        break;

                                    case ExitCodeAction.eSAVE_EXIT_CODE:
                                    case ExitCodeAction.eIGNORE_EXIT_CODE:
                                        action = Log.Wrn;
                                        break;
                                }
                            }

                            // Output is logged only after both readers are disposed, so their
                            // threads have ended and the whole output is gathered.
                            action("Exit Code: {0}", new object[] { nExitCode });
                            clsStdOut.Dispose();
                            clsStdErr.Dispose();

                            // report stdout
                            if (!string.IsNullOrEmpty(clsStdOut.Output))
                            {
                                Log.Inf("{0}", clsStdOut.Output);
                            }

                            // report stderr
                            if (!string.IsNullOrEmpty(clsStdErr.Output))
                            {
                                Log.Inf("{0}", clsStdErr.Output);
                            }
                        }
                    }
                    else
                    {
                        Log.Msg("Failed to Launch");
                        enCode = new ExecRetCode(ExecRetCode.Code.eERROR);
                    }
                }
                catch (Win32Exception exception)
                {
                    // Start throws Win32Exception when, for example, the executable cannot be
                    // found.
                    enCode = new ExecRetCode(ExecRetCode.Code.eERROR);
                    Log.Excpt(exception, "Failed to launch");
                }
            }

            return enCode;
        }

        #endregion callbacks

        /// <summary>
        /// Split out the name of the exe, and the command args part,
        /// cleaning up the parsing at the same time
        /// </summary>
        /// <param name="strCommandLine">Command line to parse</param>
        private void ParseCommandLine(string strCommandLine)
        {
            string strExe;
            string strArgs = string.Empty;

            int nIndex;

            // check for embeded quotes around exe name in command line
            if (strCommandLine.StartsWith("\""))
            {
                // use quote to find partition between exe and arg
                nIndex = strCommandLine.IndexOf("\"", 1, StringComparison.Ordinal);
                // a quote left open runs to the end of the line, leaving no args
                if (nIndex < 0)
                {
                    strCommandLine += "\"";
                    nIndex = strCommandLine.Length - 1;
                }

                // step back up the first quote and forward past 
                // the second quote to get the path and the args
                strExe = strCommandLine.Substring(1, nIndex - 1);
                nIndex++;
            }
            else
            {
                // use a space to find partition between exe and arg
                nIndex = strCommandLine.IndexOf(" ", StringComparison.Ordinal);
                // Without a space there are no arguments; nIndex stays -1 so the arguments are
                // left empty.
                if (nIndex > -1)
                {
                    strExe = strCommandLine.Substring(0, nIndex);
                }
                else
                {
                    strExe = strCommandLine;
                }
            }

            Executable = ExpandRelativePaths(strExe);

            if (nIndex > -1)
            {
                strArgs = ExpandRelativePaths(strCommandLine.Substring(nIndex));
            }

            CommandLineArgs = strArgs;
        }
    }
}
