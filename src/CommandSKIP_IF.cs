namespace OSLoader
{
    /// <summary>
    /// Conditionally Skips a command
    /// </summary>
    public class CommandSKIP_IF : Command
    {
        #region properties

        /// <summary>
        /// Get the bool expression
        /// </summary>
        /// <returns>
        /// Condition
        /// </returns>
        public string GetCondition()
        {
            // Parameter 0 holds the condition text; this class does not evaluate it.
            return GetParam(0);
        }

        /// <summary>
        /// Get the name of the label to skip to
        /// </summary>
        /// <returns>
        /// Label to skip to
        /// </returns>
        public string GetSkipLabel()
        {
            // Parameter 1 names the label to jump to.
            return GetParam(1);
        }

        #endregion properties

        #region callbacks

        /// <summary>
        /// Do actual executing
        /// </summary>
        /// <returns>
        /// Return code
        /// </returns>
        protected override ExecRetCode DoExecute()
        {
            // Always succeeds here; any skipping is decided by the code that reads the condition
            // and label.
            return new ExecRetCode(ExecRetCode.Code.eSUCCESS);
        }

        #endregion callbacks
    }
}
