/*
 * Logs a line, then asks the target to cold boot, turning its true or false result into success or
 * error.
 */
namespace OSLoader
{
    /// <summary>
    /// Cold boots the unit
    /// </summary>
    public class CommandCOLD_REBOOT : Command
    {
        protected override ExecRetCode DoExecute()
        {
            Log.Inf("Cold booting the unit");
            return new ExecRetCode(Target.ColdBoot() ? ExecRetCode.Code.eSUCCESS : ExecRetCode.Code.eERROR);
        }
    }
}
