/*
 * Reports the operating system through the OS property, which DoExecute always sets to "Windows"
 * before returning eSUCCESS; GetOptions hands out the list of OS names.
 */
namespace OSLoader
{
    using System;
    
    // *******************************************************************************
    // * Class: CommandGET_OS
    // **
    // * Description: Gets the current operating system
    // **
    // * Notes:   
    // **
    // * History: 
    // * 
    // *******************************************************************************
    public class CommandGET_OS : Command
    {
        /// <summary>
        /// GetOptions returns this array itself, not a copy, so a caller that writes into it
        /// changes what later calls return.
        /// </summary>
        private       String[] m_astrOptions    = new String[] { "WindowsCE", "Windows" };
        private const String   k_strWindowsCE  = "WindowsCE";
        private const String   k_strWindows    = "Windows";
        /// <summary>
        /// OS stays null until DoExecute has run.
        /// </summary>
        public        String   OS              { get; private set; }

        // ***************************************************************************
        // * GetOptions  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        public String[] GetOptions()
        {
            return m_astrOptions;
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
            // The value does not depend on the device; every run gives "Windows".
            OS = k_strWindows;

            return new ExecRetCode(ExecRetCode.Code.eSUCCESS);
        }
    }
}
