/*
 * Deletes the directory named by the first parameter, after relative-path fixup, through
 * Target.DeleteDirectory and logs the outcome. The result starts as eSUCCESS and changes to eERROR
 * only when the delete fails.
 */
namespace OSLoader
{
    // DELETE_DIR [PATH]
    // PATH: Path to a directory to be deleted
    public class CommandDELETE_DIR : CommandPATH
    {
        protected override ExecRetCode DoExecute()
        {
            var clsRet = new ExecRetCode(ExecRetCode.Code.eSUCCESS);

            var strPath = GetParam(0, FixupMode.eRELATIVE_PATH_FIXUP);
            if (Target.DeleteDirectory(strPath))
            {
                Log.Inf("Deleted directory {0}", strPath);
                clsRet.SetCode(ExecRetCode.Code.eSUCCESS);
            }
            else
            {
                Log.Err("Delete directory error: " + Utils.GetLastErrStr());
                clsRet.SetCode(ExecRetCode.Code.eERROR);
            }

            return clsRet;
        }
    }
}
