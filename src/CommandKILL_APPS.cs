using System.Threading;

namespace OSLoader
{
    public class CommandKILL_APPS : Command
    {
        protected override ExecRetCode DoExecute()
        {
            var clsRet = new ExecRetCode(ExecRetCode.Code.eSUCCESS);

            // If the user provides process names, kill only those processes.
            if (!string.IsNullOrEmpty(GetParam(0)))
            {
                // Names are joined with '+', for example "calc + notes", and each name is trimmed.
                // A failed kill is only logged, and the command still succeeds.
                var applicationList = GetParam(0).Split('+');
                for (var i=0; i < applicationList.Length; i++)
                {
                    applicationList[i] = applicationList[i].Trim();
                    if (Target.KillApp(applicationList[i]))
                    {
                        Log.Inf("Killed {0}", applicationList[i]);
                    }
                    else
                    {
                        Log.Inf("Couldn't kill {0}", applicationList[i]);
                    }
                }
            }

            // If no process names are specified, kill all processes.
            else
            {
                Target.KillRunningApps();
                Log.Inf("Killed running apps");
            }

            // Wait for things to shut down
            Thread.Sleep(2000);

            return clsRet;
        }
    }
}
