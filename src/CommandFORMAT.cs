/*
 * Formats storage in one of two ways, chosen by how many valid parameters the command has. With
 * one parameter it formats the named target through Target.Format. With three it asks
 * ActiveSyncTarget for a flash format, after mapping the parameters to a flash part, a start block
 * mode and a numeric flag value. Any other count, an unmatched name or an unparsable flag value
 * logs an error and returns eERROR.
 */
namespace OSLoader
{
    using System;
    using System.Linq;
    using DILibClr;

    // *******************************************************************************
    // * Class: CommandFORMAT
    // **
    // * Description: 
    // **
    // * Notes:   
    // **
    // * History: 
    // * 
    // *******************************************************************************
    public class CommandFORMAT : Command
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
            // The parameterless constructor starts at eERROR, so an unhandled path can't report
            // success by accident.
            ExecRetCode eRetCode = new ExecRetCode();

            // The count of valid parameters picks the path; for example, two parameters fall to
            // the default branch and fail.
            switch(GetNumValidParams())
            {
                case 1: eRetCode = DoFormat();             break;
                case 3: eRetCode = DoRequestFlashFormat(); break;
                default:
                {
                    Log.Err("Incorrect num parameters: {0}",GetNumValidParams());
                    eRetCode.SetCode(ExecRetCode.Code.eERROR);
                    break;
                }
            }

            return eRetCode;
        }

        // ***************************************************************************
        // * DoFormat  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        private ExecRetCode DoFormat()
        {
            ExecRetCode eRetCode = new ExecRetCode();

            if (Target.Format(GetParam(0)) == true)
            {
                Log.Inf("Format success: {0}",GetParam(0));
                eRetCode.SetCode(ExecRetCode.Code.eSUCCESS);
            }
            else
            {
                Log.Err("Couldn't format {0}",GetParam(0));
                eRetCode.SetCode(ExecRetCode.Code.eERROR);
            }

            return eRetCode;
        }

        // ***************************************************************************
        // * DoRequestFlashFormat  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        private ExecRetCode DoRequestFlashFormat()
        {
            ExecRetCode eRetCode = new ExecRetCode();

            // check param validity
            bool fFlashPartValid       = false;
            // This starting value is never sent on its own: the request below runs only when the
            // loop matched a part and overwrote it.
            ActiveSyncManager.FlashPartType eFlashPartType = ActiveSyncManager.FlashPartType.keEBOOT;

            // Every FlashPartType value is tried in enum order, and the first whose format request
            // volume label equals the first parameter, ignoring case, is taken.
            ActiveSyncManager.FlashPartType[] aeFlashPartTypes = Enum.GetValues(typeof(ActiveSyncManager.FlashPartType)).Cast<ActiveSyncManager.FlashPartType>().ToArray();

            foreach(ActiveSyncManager.FlashPartType eEnumFlashPartType in aeFlashPartTypes)
            {
                if (String.Equals(GetParam(0),ActiveSyncManager.GetFormatReqVolumeLabel(eEnumFlashPartType),StringComparison.InvariantCultureIgnoreCase) == true)
                {
                    fFlashPartValid = true;
                    eFlashPartType = eEnumFlashPartType;
                    break;
                }
            }

            bool fStartBlockModeValid = false;
            // As with the flash part, this starting value matters only after the loop below has
            // matched and replaced it.
            ActiveSyncManager.FlashStartBlkMode eStartBlkMode = ActiveSyncManager.FlashStartBlkMode.eUPDATE_OS;

            ActiveSyncManager.FlashStartBlkMode[] aeStartBlkModes = Enum.GetValues(typeof(ActiveSyncManager.FlashStartBlkMode)).Cast<ActiveSyncManager.FlashStartBlkMode>().ToArray();
            
            foreach(ActiveSyncManager.FlashStartBlkMode eEnumStartBlkMode in aeStartBlkModes)
            {
                // The second parameter is compared, ignoring case, with "OS", "RAPI" or "MANUAL";
                // a mode that GetFlashStartBlkModeText doesn't list maps to an empty string.
                if (String.Equals(GetParam(1),GetFlashStartBlkModeText(eEnumStartBlkMode),StringComparison.InvariantCultureIgnoreCase) == true)
                {
                    fStartBlockModeValid = true;
                    eStartBlkMode = eEnumStartBlkMode;
                    break;
                }
            }

            UInt32 ui32Flags;
            bool fFlagsValid;
            try
            {
                // For example, "16" parses to 16, while "0x10", "-1" or a number above 4294967295
                // throws and marks the flags as invalid.
                ui32Flags = UInt32.Parse(GetParam(2));
                fFlagsValid = true;
            }
            catch(Exception)
            {
                ui32Flags = 0;
                fFlagsValid = false;
            }
            
            // All three parameters must be valid before any request is made; otherwise the else
            // branch fails without contacting the device.
            if ((fFlashPartValid == true) &&
                (fStartBlockModeValid != false) &&
                (fFlagsValid != false))
            {
                if (ActiveSyncTarget.Instance().RequestFlashFormat(eFlashPartType,eStartBlkMode,ui32Flags) == true)
                {
                    Log.Inf("Format success: {0}, {1}, {2}",eFlashPartType,eStartBlkMode,ui32Flags);
                    eRetCode.SetCode(ExecRetCode.Code.eSUCCESS);
                }
                else
                {
                    // The raw parameter text is logged here rather than the resolved enum values.
                    Log.Err("Couldn't format {0}, {1}, {2}",GetParam(0),GetParam(1),GetParam(2));
                    eRetCode.SetCode(ExecRetCode.Code.eERROR);
                }
            }
            else
            {
                Log.Err("Couldn't format {0}, {1}, {2}",GetParam(0),GetParam(1),GetParam(2));
                eRetCode.SetCode(ExecRetCode.Code.eERROR);
            }

            return eRetCode;
        }

        // ***************************************************************************
        // * GetFlashStartBlkModeText  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        private string GetFlashStartBlkModeText(ActiveSyncManager.FlashStartBlkMode eMode)
        {
            // Gives the text a start block mode parameter must match in DoRequestFlashFormat.
            switch(eMode)
            {
                case ActiveSyncManager.FlashStartBlkMode.eUPDATE_OS: return "OS";
                case ActiveSyncManager.FlashStartBlkMode.eRAPI:      return "RAPI";
                case ActiveSyncManager.FlashStartBlkMode.eMANUAL:    return "MANUAL";
                // Modes without a listed text give an empty string.
                default:                                             return String.Empty;
            }
        }
    }
}
