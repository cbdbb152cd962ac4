/*
 * Starts the application. The static constructor records the executable path once, Main runs
 * FrmMain as the main window, and when that window's message loop ends every singleton registered
 * with SingletonManager is disposed.
 */
namespace OSLoader
{
    using System;
    using System.Windows.Forms;

    // *******************************************************************************
    // * Class: Program
    // **
    // * Description: OSLoader
    // **
    // * Notes:   
    // **
    // * History: 
    // * 
    // *******************************************************************************
    static class Program
    {
        /// <summary>
        /// ParamParser reads this value for the [DIR INSTALL] block.
        /// </summary>
        public static String ExecutablePath { get; private set; }
               
        // ***************************************************************************
        // * Static C'tor  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        static Program()
        {
            // The static constructor runs before any member of Program is first used, so the path
            // is set before Main or any reader needs it.
            ExecutablePath = Application.ExecutablePath;
        }

        // ***************************************************************************
        // * Main  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        [STAThread]
        static void Main()
        {
            // These two calls come before any window is created; SetCompatibleTextRenderingDefault
            // throws once a window exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Run blocks until the main form closes, so the singleton disposal after it happens
            // only at shutdown.
            Application.Run(new FrmMain());

            // dispose all managed global singletons
            SingletonManager.Instance().Dispose();
        }
    }
}
