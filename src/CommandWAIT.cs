/*
 * Pauses the script for the number of milliseconds in the first parameter. It polls about every
 * 100 ms to report progress and keep the UI updating. It stops early on an abort request and still
 * returns success.
 */
using System;

namespace OSLoader
{
    /// <summary>
    /// Sleep for specified time
    /// </summary>
    public class CommandWAIT : Command
    {
        protected override ExecRetCode DoExecute()
        {
            int nMilliseconds = int.Parse(GetParam(0));
            Log.Inf("Waiting {0}ms", nMilliseconds);

            DateTime clsDateTime = DateTime.Now;
            TimeSpan clsTimeSpan = DateTime.Now - clsDateTime;

            // Progress is the percent elapsed: 250 ms of 1000 gives 25. A zero or negative wait
            // skips the loop, so it never divides by zero.
            while (clsTimeSpan.TotalMilliseconds < nMilliseconds && !Controller.IsAbortRequested())
            {
                Controller.SetCommandProgress((int)(clsTimeSpan.TotalMilliseconds * 100 / nMilliseconds));
                Controller.UpdateUI();
                System.Threading.Thread.Sleep(100);
                clsTimeSpan = DateTime.Now - clsDateTime;
            }

            return new ExecRetCode(ExecRetCode.Code.eSUCCESS);
        }
    }
}
