namespace OSLoader
{
    /// <summary>
    /// Copies a single file from source to target
    /// </summary>
    public class CommandCOPY_FILE : CommandPATH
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
            ExecRetCode enCode = new ExecRetCode(ExecRetCode.Code.eSUCCESS);

            bool bQuitOnMissingFile;
            // Any value other than SOURCE_MUST_EXIST, compared without case, lets a missing source
            // count as success. The path parser has made it a full path, so its name is compared.
            if (System.IO.Path.GetFileName(GetParam(2)).Equals("SOURCE_MUST_EXIST", System.StringComparison.InvariantCultureIgnoreCase))
            {
                bQuitOnMissingFile = true;
            }
            else
            {
                bQuitOnMissingFile = false;
            }

            Log.Inf("Source must exist = {0}", bQuitOnMissingFile);

            string strSource = GetParam(0, FixupMode.eRELATIVE_PATH_FIXUP);
            string strTarget = GetParam(1, FixupMode.eRELATIVE_PATH_FIXUP);

            if (Target.DoesPathExist(strSource))
            {
                if (Target.CopyFile(strSource, strTarget, this))
                {
                    Log.Inf("Copied file(s) {0} -> {1}", strSource, strTarget);
                    enCode.SetCode(ExecRetCode.Code.eSUCCESS);
                }
                else
                {
                    Log.Err("Copy file error: " + Utils.GetLastErrStr());
                    enCode.SetCode(ExecRetCode.Code.eERROR);
                }
            }
            else
            {
                // A missing source fails the command only when the third parameter requires the
                // source to exist.
                if (bQuitOnMissingFile)
                {
                    Log.Err("Copy file error: Source doesn't exist!");
                    enCode.SetCode(ExecRetCode.Code.eERROR);
                }
                else
                {
                    Log.Inf("{0} doesn't exist", strSource);
                    enCode.SetCode(ExecRetCode.Code.eSUCCESS);
                }
            }

            return enCode;
        }
        #endregion callbacks

    }
}
