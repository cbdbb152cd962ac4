/*
 * Does nothing and succeeds; Commands.Execute restarts the list on it.
 */
using DILibClr;

namespace OSLoader
{
	public class CommandRESTART : Command
	{
		protected override ExecRetCode DoExecute()
		{
			return new ExecRetCode(ExecRetCode.Code.eSUCCESS);
		}
	}
}
