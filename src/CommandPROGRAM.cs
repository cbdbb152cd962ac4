/*
 * Flashes an image to the device through Target, choosing one of two routes by whether the path
 * contains "RAPI:". A device-side image is flashed by FlashProgram on a worker thread, while the
 * command thread animates progress and waits on a flag. A local image is streamed with
 * ProgramImage, and the command thread polls IsProgrammingImage. The Target progress and state
 * events are subscribed for the call and feed Controller progress and the shared result m_clsRet.
 */
using System;
using System.Threading;
using DILibClr;

namespace OSLoader
{
    public class CommandPROGRAM : Command
    {
        /// <summary>
        /// Set before the worker starts and cleared by the worker when it ends, whether flashing
        /// succeeded or failed; the command loop waits on it.
        /// </summary>
        private bool m_bIsRemProgramming;
        /// <summary>
        /// Shared result: the worker and the state handlers lower it to eERROR, and it is reset on
        /// each DoExecute.
        /// </summary>
        private ExecRetCode m_clsRet = new ExecRetCode(ExecRetCode.Code.eSUCCESS);

        protected override ExecRetCode DoExecute()
        {
          
            try
            {
                // The handlers are attached before any work starts so that state events during
                // programming reach m_clsRet; the finally block detaches them even on an
                // exception.
                Target.Progress += OnProgress;
                Target.StateChanged += OnStateChanged;

                m_clsRet = new ExecRetCode(ExecRetCode.Code.eSUCCESS);

                var strImageFileToProgram = GetParam(0, FixupMode.eRELATIVE_PATH_FIXUP);

                //RAPI programming
                if (strImageFileToProgram.IndexOf("RAPI:", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    Log.Inf("Programming from file on the unit");
                    var clsPollThread = new Thread(RemProgThread);
                    m_bIsRemProgramming = true;
                    clsPollThread.Start();
                    // This is an animation, not real progress: 0, 10, ... 90, then back to 0,
                    // stepping every 100 ms until the worker clears the flag.
                    var nPrc = 0;
                    while (IsRemProgBusy())
                    {
                        Controller.SetCommandProgress(nPrc);
                        nPrc = (nPrc + 10) % 100;
                        Thread.Sleep(100);
                    }
                }
                //file-streaming programming
                else
                {
                    Log.Inf("Programming from local file over ActiveSync");
                    if (Target.ProgramImage(strImageFileToProgram))
                    {
                        // Polls every 500 ms until the flash state leaves Writing; the outcome
                        // arrives through OnStateChanged.
                        while (Target.IsProgrammingImage())
                        {
                            Thread.Sleep(500);
                        }
                    }
                    else
                    {
                        Log.Err("Programming error ({0}).", Target.GetLastErrorStr());
                        m_clsRet.SetCode(ExecRetCode.Code.eERROR);
                    }
                }
            }
            finally
            {
                Target.StateChanged -= OnStateChanged;
                Target.Progress -= OnProgress;
            }

            return m_clsRet;
        }

        /// <summary>
        /// Reads the path again itself. On success the image file is deleted from the device; on
        /// failure the error is logged and the result is set to eERROR.
        /// </summary>
        private void RemProgThread()
        {
            string strImageFileToProgram = GetParam(0, FixupMode.eRELATIVE_PATH_FIXUP);
            if (Target.FlashProgram(strImageFileToProgram))
            {
                using (FileSys DevFileSys = new FileSys())
                {
                    DevFileSys.DeleteFile(strImageFileToProgram);
                }
            }
            else
            {
                Log.Err("Programming error ({0}).", Target.GetLastErrorStr());
                m_clsRet.SetCode(ExecRetCode.Code.eERROR);
            }

            m_bIsRemProgramming = false;
        }

        private bool IsRemProgBusy()
        {
            return m_bIsRemProgramming;
        }

        void OnStateChanged(object clsState)
        {
            // A state value that is not a FlashState is treated as an error.
            if (clsState is ActiveSyncManager.FlashState)
            {
                OnStateChanged((ActiveSyncManager.FlashState)clsState);
            }
            else
            {
                m_clsRet.SetCode(ExecRetCode.Code.eERROR);
            }
        }

        /// <summary>
        /// Only Failed and unknown states mark the command as failed; Aborted only logs a warning
        /// and leaves the result unchanged.
        /// </summary>
        void OnStateChanged(ActiveSyncManager.FlashState eState)
        {
            // ReSharper disable SwitchStatementMissingSomeCases
            switch (eState)
            {
                case ActiveSyncManager.FlashState.Completed:
                    Log.Inf("Programming completed.");
                    break;
                case ActiveSyncManager.FlashState.Aborted:
                    Log.Wrn("Programming aborted.");
                    break;
                case ActiveSyncManager.FlashState.Failed:
                    Log.Err("Programming error ({0}).", Target.GetLastErrorStr());
                    m_clsRet.SetCode(ExecRetCode.Code.eERROR);
                    break;
                case ActiveSyncManager.FlashState.Idle:
                case ActiveSyncManager.FlashState.Writing:
                    break;
                default:
                    Log.Err("Unknown state: {0}", eState);
                    m_clsRet.SetCode(ExecRetCode.Code.eERROR);
                    break;
            }
            // ReSharper restore SwitchStatementMissingSomeCases
        }

        void OnProgress(int nPrc)
        {
            Controller.SetCommandProgress(nPrc);
        }
    }
}
