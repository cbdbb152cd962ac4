/*
 * Fails the step when a memory card appears to be inserted, judged by the total size reported for
 * the '\SD Card' and '\Storage Card' paths. Only a successful query that finds a nonzero total on
 * either path returns eERROR. If the query fails or throws, the problem is logged and the step
 * still returns eSUCCESS.
 */
namespace OSLoader
{
    using System;

    // *******************************************************************************
    // * Class: CommandCHECK_NO_MEM_CARD
    // **
    // * Description: 
    // **
    // * Notes:   
    // **
    // * History: 
    // * 
    // *******************************************************************************
    public class CommandCHECK_NO_MEM_CARD : Command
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

            try
            {
                ulong ui64StorageCardAvailableBytes;
                ulong ui64StorageCardTotalBytes;
                ulong ui64SDCardAvailableBytes;
                ulong ui64SDCardTotalBytes;

                // get usage of both card locations
                if ((Target.GetDiskUsage("\\SD Card",    out ui64SDCardAvailableBytes, out ui64SDCardTotalBytes) == true) &&
                    (Target.GetDiskUsage("\\Storage Card", out ui64StorageCardAvailableBytes, out ui64StorageCardTotalBytes)== true))
                {
                    // A card counts as absent only when both totals are zero; for example, totals
                    // of 0 and 0 pass, while 0 and any nonzero size fail.
                    if ((ui64StorageCardTotalBytes == 0) &&
                        (ui64SDCardTotalBytes == 0))
                    {
                        Log.Inf("No storage card found.");
                        eRetCode.SetCode(ExecRetCode.Code.eSUCCESS);
                    }
                    else
                    {
                        Log.Msg("Storage card found. Please remove it and try again.");
                        eRetCode.SetCode(ExecRetCode.Code.eERROR);
                    }
                }
                else
                {
                    Log.Err("Couldn't get device storage card usage.");
                    // A failed query is logged as an error, but the step still succeeds, so the
                    // sequence goes on as if no card were present.
                    eRetCode.SetCode(ExecRetCode.Code.eSUCCESS);
                }
            }
            catch(Exception e)
            {
                Log.Excpt(e, "Couldn't get device storage card usage.");
                // Exceptions are handled the same way as a failed query: logged, then reported as
                // success.
                eRetCode.SetCode(ExecRetCode.Code.eSUCCESS);
            }
            
            return eRetCode;
        }
    }
}
