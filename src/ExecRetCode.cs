/*
 * Wraps a Code value that reports a command's result as success, error or abort. An instance built
 * without a code starts as eERROR. The code can be changed later with SetCode and is read back
 * through ErrCode or ToString.
 */
namespace OSLoader
{
    using System;

    // *******************************************************************************
    // * Class: ExecRetCode
    // **
    // * Description: 
    // **
    // * Notes:   
    // **
    // * History: 
    // * 
    // *******************************************************************************
    public class ExecRetCode
    {
        /// <summary>
        /// The fixed numbers 0, 1 and 2 keep each code's value stable when the enum is cast to an
        /// integer.
        /// </summary>
        public enum Code
        {
            eSUCCESS = 0,
            eERROR   = 1,
            eABORT   = 2
        }

        /// <summary>
        /// The field initializer and the parameterless constructor both give eERROR, so a result
        /// whose code is never set reads as a failure.
        /// </summary>
        private Code m_eCode = Code.eERROR;

        // ***************************************************************************
        // * C'tor  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        public ExecRetCode()
        {
            // default: error
            SetCode(Code.eERROR);
        }

        // ***************************************************************************
        // * C'tor  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        public ExecRetCode(Code eCode)
        {
            // Any Code value is accepted, including eABORT.
            SetCode(eCode);
        }

        // ***************************************************************************
        // * SetCode  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        public void SetCode(Code eCode)
        {
            m_eCode = eCode;
        }

        // ***************************************************************************
        // * ErrCode  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        public Code ErrCode
        {
            // Read-only; only SetCode changes the value.
            get { return m_eCode; }
        }

        // ***************************************************************************
        // * ToString  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        public override String ToString()
        {
            // The enum is formatted by name, for example "Return Code: eABORT".
            return String.Format("Return Code: {0}",m_eCode);
        }
    }
}
