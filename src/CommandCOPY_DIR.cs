/*
 * Copies one directory to another through Target.CopyDir, using the first two parameters as source
 * and target after relative path fixup. The result is logged and mapped to eSUCCESS or eERROR.
 */
namespace OSLoader
{
    // *******************************************************************************
    // * Class: CommandCOPY_DIR
    // **
    // * Descripton: 
    // **
    // * Notes:   
    // **
    // * History: 
    // * 
    // *******************************************************************************
    public class CommandCOPY_DIR : CommandPATH
    {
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

            string strSource = GetParam(0, FixupMode.eRELATIVE_PATH_FIXUP);
            string strTarget = GetParam(1, FixupMode.eRELATIVE_PATH_FIXUP);

            // The command passes itself to CopyDir along with both paths.
            if (Target.CopyDir(strSource, strTarget, this) == true)
            {
                Log.Inf("Copied directories: {0} -> {1}", strSource, strTarget);
                eRetCode.SetCode(ExecRetCode.Code.eSUCCESS);
            }
            else
            {
                // On failure the text from Utils.GetLastErrStr is logged as the reason, read right
                // after CopyDir returned false.
                Log.Err("Copy directory error: {0}", Utils.GetLastErrStr());
                eRetCode.SetCode(ExecRetCode.Code.eERROR);
            }

            return eRetCode;
        }
    }
}
