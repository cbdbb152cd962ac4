/*
 * Deletes the target file named by the first parameter and treats a file that is already absent as
 * success. Only a failed delete returns an error, and the logged text then comes from
 * Utils.GetLastErrStr.
 */
namespace OSLoader
{
    public class CommandDELETE_FILE : CommandPATH
    {
        protected override ExecRetCode DoExecute()
        {
            var clsRetCode = new ExecRetCode(ExecRetCode.Code.eSUCCESS);

            // The relative-path fixup turns a leading .\ into the target's source root before the
            // existence check.
            string strDelFile = GetParam(0, FixupMode.eRELATIVE_PATH_FIXUP);
            if (Target.DoesPathExist(strDelFile))
            {
                if (Target.DeleteFile(strDelFile))
                {
                    Log.Inf("Deleted file {0}", strDelFile);
                    clsRetCode.SetCode(ExecRetCode.Code.eSUCCESS);
                }
                else
                {
                    Log.Err("Delete file error: " + Utils.GetLastErrStr());
                    clsRetCode.SetCode(ExecRetCode.Code.eERROR);
                }
            }
            else
            {
                Log.Inf("{0} doesn't exist", strDelFile);
                clsRetCode.SetCode(ExecRetCode.Code.eSUCCESS);
            }

            return clsRetCode;
        }
    }
}
