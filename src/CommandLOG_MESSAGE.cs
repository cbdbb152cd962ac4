/*
 * Writes the first parameter to the log as a message and always succeeds.
 */
namespace OSLoader
{
    public class CommandLOG_MESSAGE : Command
    {
        protected override ExecRetCode DoExecute()
        {
            Log.Msg(GetParam(0));
            return new ExecRetCode(ExecRetCode.Code.eSUCCESS);
        }
    }
}
