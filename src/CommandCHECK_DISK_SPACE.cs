/*
 * Checks that the '\Internal Disk' volume has at least the free space given by the first
 * parameter, a size string that Utils.ExtractSizeValue turns into a number. DoExecute rejects a
 * size that can't be parsed or is not above zero. It then asks CheckDiskSpace, which reads the
 * volume's free bytes through Target.GetDiskUsage and compares them with that number. Every
 * failing path returns eERROR; only a positive size that fits returns eSUCCESS.
 */
namespace OSLoader
{
    // *******************************************************************************
    // * Class: CommandCHECK_DISK_SPACE
    // **
    // * Description: Checks free space on 'Internal Disk'
    // **
    // * Notes:
    // ** Key: RequiredSpace, Value: Required space for installed content, [KB|MB|GB].
    // **
    // * History: 
    // * 
    // *******************************************************************************
    public class CommandCHECK_DISK_SPACE : Command
    {
        // ***************************************************************************
        // * DoExecute  
        // **
        // * Descripton: 
        // **
        // * Notes: Checks if device has enough free disk space to install content.
        // ** Does not checks if previously installed version exists (all files 
        // ** will be overwritten).
        // *   
        // ** History: 
        // *
        // ***************************************************************************
        protected override ExecRetCode DoExecute()
        {
            ExecRetCode eRetCode = new ExecRetCode(ExecRetCode.Code.eSUCCESS);
            
            // check params
            double fRequiredDiskSpaceBytes;
            // Per the class notes, the text is a number with a KB, MB or GB unit; the converted
            // value is compared directly with byte counts in CheckDiskSpace.
            bool fIsConvertable = Utils.ExtractSizeValue(GetParam(0), out fRequiredDiskSpaceBytes);

            // if all OK
            if (fIsConvertable == true)
            {                
                // Zero or negative sizes are treated as errors instead of passing trivially.
                if (fRequiredDiskSpaceBytes > 0)
                {
                    // A false result from CheckDiskSpace already logged its reason there, so this
                    // branch only sets the code.
                    if (CheckDiskSpace(fRequiredDiskSpaceBytes) == false)
                    {
                        eRetCode.SetCode(ExecRetCode.Code.eERROR);
                    }
                    else
                    {
                        Log.Inf("There is enough space for: {0}", GetParam(0));
                        eRetCode.SetCode(ExecRetCode.Code.eSUCCESS);
                    }
                }
                else
                {
                    Log.Err("RequiredSpace is zero!");
                    eRetCode.SetCode(ExecRetCode.Code.eERROR);
                }
            }
            else
            {
                Log.Err("Couldn't extract size value: {0}", GetParam(0));
                eRetCode.SetCode(ExecRetCode.Code.eERROR);
            }

            return eRetCode;
        }

        // ***************************************************************************
        // * CheckDiskSpace  
        // **
        // * Description: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        protected bool CheckDiskSpace(double fBytesRequired)
        {
            // Starts false, so when GetDiskUsage fails the comparison is skipped and the check
            // reports not enough space, without a log line from this method.
            bool fCheckSuccess = false;

            ulong ui64InternalDiskAvailableBytes;
            ulong ui64InternalDiskTotalBytes;

            // get available space on 'Internal Disk'
            if (Target.GetDiskUsage("\\Internal Disk", out ui64InternalDiskAvailableBytes, out ui64InternalDiskTotalBytes))
            {
                // The ulong free-byte count is widened to double for the comparison, and equal
                // values pass; for example, 500 bytes available against 500 required succeeds.
                if (ui64InternalDiskAvailableBytes >= fBytesRequired)
                {
                    Log.Inf("Enough room on 'Internal Disk'. Avail:{0} Required:{1}", ui64InternalDiskAvailableBytes, fBytesRequired);
                    fCheckSuccess = true;
                }
                else
                {
                    Log.Err("No room on 'Internal Disk'. Avail:{0} Required:{1}", ui64InternalDiskAvailableBytes, fBytesRequired);
                }
            }

            return fCheckSuccess;
        }
    }
}
