namespace OSLoader
{
    /// <summary>
    /// Indicates where to branch to
    /// </summary>
    public class CommandLABEL : Command
    {
        /// <summary>
        /// Do actual executing
        /// </summary>
        /// <returns>
        /// Return code
        /// </returns>
        protected override ExecRetCode DoExecute()
        {
            // Only logs; the label name in parameter 0 marks the branch target.
            Log.Inf("Label: {0}", GetParam(0));
            return new ExecRetCode(ExecRetCode.Code.eSUCCESS);
        }
    }
}
