/*
 * Reads one registry value named by the first two parameters and writes its kind and value as a
 * single CSV line into a file under the directory given by the fourth parameter. DoExecute parses
 * the parameters and calls ReadRegVal, which reads only String values through
 * Target.GetRegistryValue. It then creates the directory if needed and writes the file. Any thrown
 * exception, including an unknown kind name rejected by Enum.Parse, is logged and becomes eERROR.
 */
namespace OSLoader
{
    using System;
    using System.IO;
    using Microsoft.Win32;

    // *******************************************************************************
    // * Class: CommandBACKUP_REG_VAL
    // **
    // * Description: 
    // **
    // * Notes:   
    // **
    // * History: 
    // * 
    // *******************************************************************************
    public class CommandBACKUP_REG_VAL : Command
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
            try
            {
                // get params
                String    strRegKey = GetParam(0);
                String    strRegValName = GetParam(1);
                // The kind name is parsed ignoring case, so "string" and "String" both give
                // RegistryValueKind.String; an unknown name throws and ends in the catch block.
                RegistryValueKind eRegValKind = (RegistryValueKind)Enum.Parse(typeof(RegistryValueKind), GetParam(2), true);
                String    strSaveDir = Target.ExpandFullPath(GetParam(3, FixupMode.eRELATIVE_PATH_FIXUP));

                // do read
                object objRegValVal = ReadRegVal(strRegKey, strRegValName, eRegValKind);
                // ReadRegVal returns null for every kind other than String, and also when the
                // String read leaves its out value null.
                if (objRegValVal == null)
                {
                    Log.Err("Failed to read {0}\\{1}",strRegKey,strRegValName);
                    return new ExecRetCode(ExecRetCode.Code.eERROR);
                }

                // do save if neccesry
                if (!Directory.Exists(strSaveDir))
                {
                    Directory.CreateDirectory(strSaveDir);
                }

                // Backslashes in the key path become underscores so the key fits into one file
                // name. For example, key HKEY_LOCAL_MACHINE\Software\X with value Ver gives
                // <dir>\HKEY_LOCAL_MACHINE_Software_X_Ver.csv.
                String strSafeRegKeyName = strRegKey.Replace("\\","_");
                String strFileName       = String.Format("{0}\\{1}_{2}.csv",strSaveDir,strSafeRegKeyName,strRegValName);

                // Append is false, so an earlier backup of the same key and value is overwritten.
                using (StreamWriter sw = new StreamWriter(strFileName, false))
                {
                    // CSV handling
                    sw.WriteLine(String.Format("{0},{1}",eRegValKind.ToString(),objRegValVal.ToString()));
                }

                return new ExecRetCode(ExecRetCode.Code.eSUCCESS);
            }
            catch (Exception exc)
            {
                Log.Excpt(exc,GetType().Name + ".DoExecute()");
                return new ExecRetCode(ExecRetCode.Code.eERROR);
            }
        }

        // ***************************************************************************
        // * ReadRegVal  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        private object ReadRegVal(String strRegKey, String strRegValName, RegistryValueKind eRegValKind)
        {
            // Only String is handled here; any other kind logs an error and falls through to the
            // null return.
            switch(eRegValKind)
            {
                case RegistryValueKind.String:
                {
                    String strValue;
                    Target.GetRegistryValue<String>(strRegKey,strRegValName,out strValue);
                    return strValue;
                }

                default:
                {
                    Log.Err("Invalid/unsupported RegistryValueKind: {0}",eRegValKind.ToString());
                    break;
                }
            }
            
            return null;
        }
    }
}
