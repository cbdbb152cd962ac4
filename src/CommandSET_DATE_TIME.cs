using System;

namespace OSLoader
{
	public class CommandSET_DATE_TIME : Command
	{
	    /// <summary>
	    /// The host's local time zone is pushed first, then the date and time. Neither Target
	    /// result is checked, so the command always reports success.
	    /// </summary>
	    protected override ExecRetCode DoExecute()
        {
            var clsTimezone = TimeZoneInfo.Local;
            Log.Inf("Setting time-zone to: {0}", clsTimezone.StandardName);
            // The device time zone is matched by the host's standard name, so a name the device
            // does not know leaves the device zone unset.
            Target.SetTimeZoneByName(clsTimezone.StandardName);

            DateTime clsDateTime;
            if (!string.IsNullOrEmpty(GetParam(0)))
            {
                // This means that someone has set the Date/Time parameter.
                // In that case, do not use the system's DateTime for sync'ing.
                // Instead, use the one in order file. This will help us setup different dates from
                // Current DateTime.
                clsDateTime = DateTime.Parse(GetParam(0));
            }
            else
            {
                clsDateTime = DateTime.Now;
            }
            Log.Inf("Setting date/time to: {0}", clsDateTime);
            Target.SetDateTime(clsDateTime);

            return new ExecRetCode(ExecRetCode.Code.eSUCCESS);
        }
	}
}
