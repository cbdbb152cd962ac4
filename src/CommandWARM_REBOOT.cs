/*
 * Logs a line, then asks the target to warm boot, returning success if that call returns true and
 * error otherwise.
 */
namespace OSLoader
{
    /// <summary>
    /// Warm boot the unit
    /// </summary>
    class CommandWARM_REBOOT : Command
    {
        protected override ExecRetCode DoExecute()
        {
            Log.Inf("Warm booting the unit");
            return new ExecRetCode(Target.WarmBoot() ? ExecRetCode.Code.eSUCCESS : ExecRetCode.Code.eERROR);
        }
    }
}
