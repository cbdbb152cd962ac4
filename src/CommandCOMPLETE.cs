namespace OSLoader
{
    /// <summary>
    /// Logs a message and exits the script
    /// </summary>
    public class CommandCOMPLETE : Command
    {
        /// <summary>
        /// Only logs; ending the script is left to whatever runs the commands.
        /// </summary>
        protected override ExecRetCode DoExecute()
        {
            Log.Inf("Completed...");
            return new ExecRetCode(ExecRetCode.Code.eSUCCESS);
        }
    }
}
