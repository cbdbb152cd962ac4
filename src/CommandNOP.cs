/*
 * Logs a single line and returns success, with no other effect.
 */
namespace OSLoader
{
    /// <summary>
    /// Command No Operation
    /// </summary>
    public class CommandNOP : Command
    {
        protected override ExecRetCode DoExecute()
        {
            Log.Inf("Doing nothing...");
            return new ExecRetCode(ExecRetCode.Code.eSUCCESS);
        }
    }
}
