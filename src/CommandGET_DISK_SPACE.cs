/*
 * Queries the target for the free space of three fixed device volumes, then keeps the one named by
 * the first parameter in a static field that GetLastTestValue returns later. The parameter is
 * matched as a case-insensitive substring against "Internal Disk", "Storage Card" and "SDCard", in
 * that order. A missing parameter, an unknown name or a failed internal-disk query returns an
 * error and leaves the stored value as it was.
 */
namespace OSLoader
{
    public class CommandGET_DISK_SPACE : Command
    {
        #region Private Members
        /// <summary>
        /// Static, so it is shared by all instances and survives between runs; it holds the last
        /// selected free-space figure in bytes.
        /// </summary>
        static double c_fLastTestValue; 
        #endregion

        #region Public Accessors
        /// <summary>Gets last return value of the command</summary>
        public static double GetLastTestValue() { return c_fLastTestValue; }
        #endregion

        #region Command Overrides
        /// <summary>Executes CommandGET_DISK_SPACE</summary>
        protected override ExecRetCode DoExecute()
        {
            var clsRetCode = new ExecRetCode(ExecRetCode.Code.eSUCCESS);

            // GetParam gives an empty string when there is no first parameter, so a missing one
            // takes the same error path as an empty one.
            if (!string.IsNullOrEmpty(GetParam(0)))
            {
                double fInternal, fStorageCard, fSDCard;
                if (GetTotalMemory(out fInternal, out fStorageCard, out fSDCard))
                {
                    Log.Inf("Internal:{0}, StorageCard:{1}, SDCard:{2}", fInternal, fStorageCard, fSDCard);
                    // The first match wins, so "Internal Disk or SDCard" selects internal memory.
                    if (GetParam(0).IndexOf("Internal Disk", System.StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        c_fLastTestValue = fInternal;
                        Log.Msg("Internal Disk: {0} bytes", c_fLastTestValue);
                    }
                    else if (GetParam(0).IndexOf("Storage Card", System.StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        c_fLastTestValue = fStorageCard;
                        Log.Msg("Storage Card: {0} bytes", c_fLastTestValue);
                    }
                    else if (GetParam(0).IndexOf("SDCard", System.StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        c_fLastTestValue = fSDCard;
                        Log.Msg("SDCard: {0} bytes", c_fLastTestValue);
                    }
                    else
                    {
                        Log.Err("Dir not supported: {0}", GetParam(0));
                        clsRetCode.SetCode(ExecRetCode.Code.eERROR);
                    }
                }
                else
                {
                    Log.Err("GetTotalMemory {0} error", GetParam(0));
                    clsRetCode.SetCode(ExecRetCode.Code.eERROR);
                }
            }
            else
            {
                Log.Err("No parameter specified!");
                clsRetCode.SetCode(ExecRetCode.Code.eERROR);
            }

            return clsRetCode;
        }
        #endregion

        #region Private Methods
        /// <summary>Gets amounts of free memory for each of file systems on the device</summary>
        /// <param name="fInternal">Free internal memory in bytes</param>
        /// <param name="fStorageCard">Free storage card memory in bytes</param>
        /// <param name="fSDCard">Free SD card memeory in bytes</param>
        /// <returns>true - success; false - failure</returns>
        private bool GetTotalMemory(out double fInternal, out double fStorageCard, out double fSDCard)
        {
            // Only the internal disk decides the result. An unreadable storage card or SD card
            // counts as 0 free bytes and is still a success, so selecting it reports 0.
            bool bRetVal = true;
            // The second output of GetDiskUsage, the total, is not used. Only the free amount is
            // reported.
            ulong uiGarbage, uiFree;

	        if(Target.GetDiskUsage("\\Internal Disk", out uiFree, out uiGarbage))
		        fInternal = uiFree;
	        else
	        {
		        fInternal = 0;
		        bRetVal = false;
	        }

	        if(Target.GetDiskUsage("\\Storage Card", out uiFree, out uiGarbage))
		        fStorageCard = uiFree;
	        else
	        	fStorageCard = 0;

	        if(Target.GetDiskUsage("\\SDCard", out uiFree, out uiGarbage))
		        fSDCard = uiFree;
	        else
		        fSDCard = 0;

            return bRetVal;
        } 
        #endregion
    }
}
