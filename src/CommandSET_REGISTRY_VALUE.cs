/*
 * Writes one registry value on the device from four parameters: key path, value name, value text
 * and a RegistryValueKind name matched case-sensitively. The value is passed as a string whatever
 * the kind; any exception, including a bad kind name, yields eERROR.
 */
using Microsoft.Win32;
using System;

namespace OSLoader
{
    public class CommandSET_REGISTRY_VALUE : Command
    {
        protected override ExecRetCode DoExecute()
        {
            try
            {
                var strKeyPath = GetParam(0);
                var strValName = GetParam(1);
                var clsValue = GetParam(2);
                var eRegValKind = (RegistryValueKind) Enum.Parse(typeof (RegistryValueKind), GetParam(3), ignoreCase: false);

                Target.SetRegistryValue(strKeyPath, strValName, clsValue, eRegValKind);

                return new ExecRetCode(ExecRetCode.Code.eSUCCESS);
            }
            catch (Exception clsException)
            {
                Log.Excpt(clsException, GetType().Name + ".DoExecute()");
                return new ExecRetCode(ExecRetCode.Code.eERROR);
            }
        }
    }
}
