using DILibClr;
using System;
using System.Text;
using System.Linq;

namespace OSLoader
{
    /// <summary>
    /// Base for scripted steps. Call InitParams before Execute, UpdateParams or relative path
    /// fixups, because these use Controller and Target.
    /// </summary>
    public abstract class Command : IProgress, IDisposable
    {
        #region Private Members
        private bool m_bIsDisposed;
        private string m_strCurrentProgressText = string.Empty;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a command with an empty parameter list
        /// </summary>
        protected Command()
        {
            // Starts empty so that GetParam, GetNumValidParams and ToString work before
            // InitParams.
            ParamList = new string[0];
            ActionLabel = string.Empty;
        }
        #endregion

        #region Destructor

        ~Command()
        {
            Dispose(false);
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Dispose of resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of resources
        /// </summary>
        /// <param name="bIsDisposing">true, we're disposing; false, we're being destructed</param>
        protected virtual void Dispose(bool bIsDisposing)
        {
            // This guard makes repeated Dispose calls and the later finalizer harmless.
            if (m_bIsDisposed)
                return;

            m_bIsDisposed = true;
        }
        #endregion

        #region Abstract

        protected abstract ExecRetCode DoExecute();
        #endregion

        #region Public Methods

        ///<summary>
        /// Updates the command params by parsing them by replacing $vars 
        /// with their values
        /// </summary>
        public void UpdateParams()
        {
            // Values are replaced in place, so a second call parses text that was already
            // expanded.
            for (int nIdx = 0; nIdx < ParamList.Length; ++nIdx)
            {
                ParamList[nIdx] = ParamParser.Parse(ParamList[nIdx], Target);
            }
        }
        
        /// <summary>Gets primary action name of this command, (ie. run exec on device...)</summary>
        public string ActionLabel { get; private set; }


        /// <summary>Gets Command parameter by index</summary>
        /// <param name="nIdx">0 based index of the parameter to get</param>
        /// <param name="eMode">Option to fixup parameter</param>
        /// <returns>String containing parameter; string.empty if index is out of bounds</returns>
        public virtual string GetParam(int nIdx, FixupMode eMode)
        {
            string strParam = string.Empty;
            // A negative or out-of-range index gives an empty string, and the fixup still runs on
            // it.
            if (ParamList != null && nIdx >= 0 && nIdx < ParamList.Length)
                strParam = ParamList[nIdx];

            switch (eMode)
            {
                case FixupMode.eRELATIVE_PATH_FIXUP:
                    strParam = ExpandRelativePaths(strParam);
                    break;
            }

            return strParam;
        }
        /// <summary>Gets Command parameter by index</summary>
        /// <param name="nIdx">0 based index of the parameter to get</param>
        /// <returns>String containing parameter; string.empty if index is out of bounds</returns>
        public virtual string GetParam(int nIdx)
        {
            return GetParam(nIdx, FixupMode.eNO_FIXUP);
        }

        /// <summary>
        /// Gets the number of defined parameters (excluding empty ones)
        /// </summary>
        public virtual int GetNumValidParams()
        {
            int nCounter = 0;
            if (ParamList != null)
                nCounter = ParamList.Count(strParam => !string.IsNullOrEmpty(strParam));

            return nCounter;
        }

        /// <summary>
        /// Gets the parameter list
        /// </summary>
        public string[] ParamList { get; private set; }

        /// <summary>Executes this command</summary>
        /// <returns>Execution status code</returns>
        public ExecRetCode Execute()
        {
            ExecRetCode clsRetCode;
            try
            {
                Log.Msg(ActionLabel);
                // Progress is reset to 0 before the step and forced to 100 after it, even when
                // DoExecute throws. Any exception becomes eERROR and does not escape.
                Controller.SetCommandProgress(0, ActionLabel);
                clsRetCode = DoExecute();
            }
            catch (Exception e)
            {
                Log.Excpt(e,"Exception executing command");
                clsRetCode = new ExecRetCode(ExecRetCode.Code.eERROR);
            }
            Controller.SetCommandProgress(100, ActionLabel);

            return clsRetCode;
        }
        /// <summary>Sets execution progress</summary>
        /// <param name="nPrc">Progress percentage</param>
        /// <param name="strText">Progress text</param>
        public virtual void OnSetProgress(int nPrc, string strText)
        {
            try
            {
                Controller.SetCommandProgress(nPrc, strText);

                // Only changed, non-empty text is logged, so repeated updates with the same text
                // log once. An empty text keeps the stored text, so "A", "", "A" logs "A" once.
                if (m_strCurrentProgressText != strText)
                {
                    if (!string.IsNullOrEmpty(strText))
                    {
                        m_strCurrentProgressText = strText;
                        Log.Inf(m_strCurrentProgressText);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Excpt(e, "Exception while setting progress: {0}%, {1}", nPrc, strText);
            }
        }
        #endregion
        #region Public Properties


        protected IController Controller { get; private set; }
        protected ITarget Target { get; private set; }
        #endregion

        #region Methods
        /// <summary>Replaces .\ with Source Path</summary>
        /// <param name="strText">String to fixup paths in</param>
        protected string ExpandRelativePaths(string strText)
        {
            string strSrcPath = Target.GetSourceRoot();

            var clsStringBuilder = new StringBuilder(strText);

            // LastIndexOf searches backward from the given index, so each call finds the previous
            // ".\" before it.
            Func<int, int> funcLastIndexOfFwdSlashWalkingBackFrom =
                (nLookBackFrom => clsStringBuilder.ToString().LastIndexOf(@".\", nLookBackFrom, 
                                                            StringComparison.Ordinal));

            // Walking from the end means an insertion only shifts text after the current match, so
            // earlier indexes stay valid.
            int nFwdSlashIndex = funcLastIndexOfFwdSlashWalkingBackFrom(clsStringBuilder.Length);
            while (nFwdSlashIndex >= 0)
            {
                if (nFwdSlashIndex == 0
                    || clsStringBuilder[nFwdSlashIndex - 1] == '"'
                    || clsStringBuilder[nFwdSlashIndex - 1] == ' ')
                {
                    clsStringBuilder.Remove(nFwdSlashIndex, @".\".Length);
                    clsStringBuilder.Insert(nFwdSlashIndex, strSrcPath);
                }

                nFwdSlashIndex = funcLastIndexOfFwdSlashWalkingBackFrom(nFwdSlashIndex);
            }
            
            return clsStringBuilder.ToString();
        }
        #endregion
        #region Public Methods
        /// <summary>Initializes command with data</summary>
        /// <param name="astrParams">
        /// Array of string parameters. First item is the name 
        /// of the primary action command
        /// </param>
        /// <param name="clsController"></param>
        public void InitParams(string[] astrParams, IController clsController, ITarget clsTarget)
        {
            Controller = clsController;
            Target = clsTarget;


            // A derived class may supply its own parser, and this check keeps it.
            if (ParamParser == null)
            {
                ParamParser = new ParamParser();
            }

            // The first element is the action label and the rest become parameters. {"UNZIP",
            // "a.zip"} gives ActionLabel "UNZIP" and ParamList {"a.zip"}. An empty array is only
            // logged, leaving the earlier values in place.
            if (astrParams.Length > 0)
            {
                // first param is command name
                ParamList = new string[astrParams.Length - 1];
                for (int nIdx = 0; nIdx < ParamList.Length; ++nIdx)
                    ParamList[nIdx] = astrParams[nIdx + 1];

                ActionLabel = astrParams[0];
            }
            else
                Log.Err("Empty parameter list for object {0}", ToString());

        }

        /// <summary>
        /// Gets paramter parser
        /// </summary>
        protected virtual ParamParser ParamParser
        {
            get; set;
        }
        #endregion


        /// <summary>
        /// Gets string representation of this object
        /// </summary>
        /// <returns>String representation of this object</returns>
        public override string ToString()
        {
            // Produces text such as "UNZIP, a.zip".
            var clsSb = new StringBuilder();
            clsSb.Append(ActionLabel);
            foreach (string strParam in ParamList)
            {
                clsSb.AppendFormat(", {0}", strParam);
            }
            return clsSb.ToString();
        }

        public enum FixupMode
        {
            eNO_FIXUP,
            eRELATIVE_PATH_FIXUP
        }
    }
}
