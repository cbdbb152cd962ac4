using System;

namespace OSLoader
{
    /// <summary>
    /// Query the user for information
    /// </summary>
    public class CommandASK_USER : Command
    {
        #region member variables

        /// <summary>
        /// User's input
        /// </summary>
        private string m_strResult = string.Empty;

        /// <summary>
        /// Possible selections
        /// </summary>
        private string[] m_astrOptions;

        #endregion member variables

        #region public methods

        /// <summary>
        /// Get user's selection
        /// </summary>
        /// <returns>
        /// User's selection
        /// </returns>
        public string GetUserSelection()
        {
            return m_strResult;
        }

        /// <summary>
        /// List of possible answers
        /// </summary>
        /// <returns>
        /// Array of possible response
        /// </returns>
        public string[] GetOptions()
        {
            return m_astrOptions;
        }

        #endregion public methods

        #region callbacks

        /// <summary>
        /// Do actual executing
        /// </summary>
        /// <returns>
        /// Return code
        /// </returns>
        protected override ExecRetCode DoExecute()
        {
            ExecRetCode enCode = new ExecRetCode(ExecRetCode.Code.eSUCCESS);

            // Options are separated by '/'; for example "Yes/No" gives two choices.
            m_astrOptions = GetParam(1).Split('/');

            m_strResult = Controller.GenericPopup(GetParam(0), m_astrOptions);

            // An empty answer counts as a failure of the command.
            if (string.IsNullOrEmpty(m_strResult))
            {
                Log.Err("Invalid options: {0} from {1}", m_astrOptions, GetParam(1));
                enCode = new ExecRetCode(ExecRetCode.Code.eERROR);
            }

            return enCode;
        }

        #endregion callbacks
    }
}
