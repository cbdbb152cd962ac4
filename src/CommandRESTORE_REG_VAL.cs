/*
 * Restores one registry value on the device from a CSV file whose first line holds the value kind
 * and the value, separated by a comma. The file name is built from the key path with backslashes
 * turned into underscores, plus the value name, under the expanded folder parameter. Only String
 * values are written, through Target.SetRegistryValue.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace OSLoader
{
    // RESTORE_REG_VAL REG_KEY_PATH REG_VAL FOLDER_WITH_CSV_FILE
    // Restore values listed in FOLDER_WITH_CSV_FILE
   
    public class CommandRESTORE_REG_VAL : Command
    {
        protected override ExecRetCode DoExecute()
        {
            try
            {
                var strRegKey       = GetParam(0);
                var strRegVal       = GetParam(1);
                var strLocalDir     = Target.ExpandFullPath(GetParam(2, FixupMode.eRELATIVE_PATH_FIXUP));
                // Example: key "Software\App", value "Mode" and folder "C:\Data" give
                // "C:\Data\Software_App_Mode.csv".
                var strRegFileSpec  = string.Format(@"{0}\{1}_{2}.csv", strLocalDir, strRegKey.Replace(@"\", "_"), strRegVal);
                
                RegistryValueKind eRegValKind;
                string strVal;

                using (StreamReader clsFile = new StreamReader(strRegFileSpec))
                {
                    // Only the first line is read, and only its first two fields, so a value
                    // containing a comma is cut at the first comma. An empty file makes ReadLine
                    // return null, and the resulting exception becomes eERROR in the catch.
                    string[] data = clsFile.ReadLine().Split(',');
                    // The kind name must match the enum spelling exactly, such as "String",
                    // because case is not ignored.
                    eRegValKind = (RegistryValueKind)Enum.Parse(typeof(RegistryValueKind), data[0], ignoreCase: false);
                    strVal = data[1];
                }

                if (WriteRegVal(strRegKey, strRegVal, eRegValKind, strVal))
                {
                    return new ExecRetCode(ExecRetCode.Code.eSUCCESS);
                }
                
                Log.Err("Failed to write {0}\\{1}", strRegKey, strRegVal);
                return new ExecRetCode(ExecRetCode.Code.eERROR);
            }
            catch (Exception clsException)
            {
                Log.Excpt(clsException, GetType().Name + ".DoExecute()");
                return new ExecRetCode(ExecRetCode.Code.eERROR);
            }
        }

        private bool WriteRegVal(string strRegKey, string strRegValName, RegistryValueKind eRegValKind, string strVal)
        {
            switch (eRegValKind)
            {
                case RegistryValueKind.String:
                    Target.SetRegistryValue(strRegKey, strRegValName, strVal, eRegValKind);
                    return true;

                default:
                    Log.Err("Invalid/unsupported RegistryValueKind: {0}", eRegValKind);
                    return false;
            }
        }
    }
}
