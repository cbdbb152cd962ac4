/*
 * Decides whether to skip by comparing the value last recorded by
 * CommandGET_DISK_SPACE.GetLastTestValue with a size parsed from the first parameter. When the
 * recorded value is at least that size, the second parameter is stored as the skip count that
 * GetSkipCount returns; otherwise the skip count is cleared. A size that can't be parsed returns
 * eERROR and leaves the skip count as it was.
 */
namespace OSLoader
{
    // *******************************************************************************
    // * Class: CommandSKIP_IF_LARGER_OR_EQUAL
    // **
    // * Description: 
    // **
    // * Notes:   
    // **
    // * History: 
    // * 
    // *******************************************************************************
    public class CommandSKIP_IF_LARGER_OR_EQUAL : Command
    {
        /// <summary>
        /// Empty means no skip; only DoExecute sets it, so it holds the result of the latest
        /// successful run.
        /// </summary>
        private string m_strSkipCount = string.Empty;

        // ***************************************************************************
        // * GetSkipCount  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        public string GetSkipCount()
        {
            return m_strSkipCount;
        }

        // ***************************************************************************
        // * DoExecute  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        protected override ExecRetCode DoExecute()
        {
            ExecRetCode eRetCode = new ExecRetCode(ExecRetCode.Code.eSUCCESS);

            // check params
            double fTargetSpace;
            // Uses the same size conversion as the disk space check, so both sides of the
            // comparison are on the same scale.
            bool fIsConvertable = Utils.ExtractSizeValue(GetParam(0), out fTargetSpace);

            // if all OK
            if (fIsConvertable == true)
            {
                // run checks
                if (CommandGET_DISK_SPACE.GetLastTestValue() >= fTargetSpace)
                {
                    Log.Inf("Skip to {0} because: {1} >= {2}", GetParam(1), CommandGET_DISK_SPACE.GetLastTestValue(), fTargetSpace);
                    // For example, a recorded value of 2000000 against a parsed size of 1000000
                    // passes 2000000 >= 1000000, so the second parameter becomes the skip count.
                    m_strSkipCount = GetParam(1);
                }
                else
                {
                    Log.Inf("Not skipping to {0} because: {1} < {2}", GetParam(1), CommandGET_DISK_SPACE.GetLastTestValue(), fTargetSpace);
                    // Clearing stops a skip from an earlier run from carrying over to this one.
                    m_strSkipCount = string.Empty;
                }
            }
            else
            {
                // The skip count is not touched on this path.
                Log.Err("Couldn't extarct size value from: {0}", GetParam(0));
                eRetCode.SetCode(ExecRetCode.Code.eERROR);
            }

            return eRetCode;
        }
    }
}
