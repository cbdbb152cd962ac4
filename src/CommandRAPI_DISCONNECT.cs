/*
 * Disconnects from the device and always reports success.
 */
using DILibClr;

namespace OSLoader
{
	public class CommandRAPI_DISCONNECT : Command
	{
		protected override ExecRetCode DoExecute()
		{
            this.Target.Disconnect();
			return new ExecRetCode(ExecRetCode.Code.eSUCCESS);
		}
	}
}
