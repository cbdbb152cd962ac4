using System.Windows.Forms;

namespace OSLoader
{
    /// <summary>
    /// Flashes a message box to the user
    /// </summary>
    public class CommandPOPUP_MESSAGE : Command
    {
        #region callbacks

        /// <summary>
        /// Do actual executing
        /// </summary>
        /// <returns>
        /// Return code
        /// </returns>
        protected override ExecRetCode DoExecute()
        {
            // Only the message text gets relative-path fixup; the title in parameter 0 is used as
            // is.
            string strMessage = GetParam(1, FixupMode.eRELATIVE_PATH_FIXUP);

            Log.Inf("Popping up: {0}, {1}", GetParam(0), strMessage);
            // Blocks until the user closes the box, then always succeeds.
            Controller.PopupMessage(GetParam(0), strMessage, MessageBoxButtons.OK);
            return new ExecRetCode(ExecRetCode.Code.eSUCCESS);
        }

        #endregion callbacks
    }
}
