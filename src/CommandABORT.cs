namespace OSLoader
{
    // *******************************************************************************
    // * Class: CommandABORT
    // **
    // * Description: Aborts Executing Sequence and FlashAll
    // **
    // * Notes:   
    // **
    // * History: 
    // * 
    // *******************************************************************************
    public class CommandABORT : Command
    {
        // ***************************************************************************
        // * DoExecute  
        // **
        // * Description: Return eABORT flag
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        protected override ExecRetCode DoExecute()
        {
            // Always returns eABORT, no matter what parameters are given.
            return new ExecRetCode(ExecRetCode.Code.eABORT);
        }
    }
}
