/*
 * Builds a window title from the first parameter and the calling assembly's version, passes it to
 * the controller, logs it and reports success.
 */
using System.Reflection;

namespace OSLoader
{
    public class CommandAPP_TITLE : Command
    {
        protected override ExecRetCode DoExecute()
        {
            var clsAssemblyName = Assembly.GetCallingAssembly().GetName();
            var strWithOptionalZero = "";
            // Minors below 10 get a leading zero, so parameter "Loader" with version 2.5 build 17
            // gives "Loader - v2.05 build 17".
            if (clsAssemblyName.Version.Minor < 10)
            {
                strWithOptionalZero = "0";
            }
            string strNewTitle = string.Format("{0} - v{1}.{2}{3} build {4}",
                GetParam(0),
                clsAssemblyName.Version.Major,
                strWithOptionalZero,
                clsAssemblyName.Version.Minor,
                clsAssemblyName.Version.Build);
            Controller.SetTitle(strNewTitle);
            Log.Inf("App title set to: {0}", strNewTitle);
            return new ExecRetCode(ExecRetCode.Code.eSUCCESS);
        }
    }
}
