/*
 * Waits for the device to become ready, repeating three-minute waits that each end with a Yes/No
 * retry prompt, and returns eERROR if it never connects. While waiting it animates the command
 * progress. Once connected it logs a summary of device ID, clock, memory and the usage of two file
 * systems, with DiskUsageToStr and NumBytesToStr turning the byte counts into short text.
 */
using DILibClr;
using System.Windows.Forms;
using System.Globalization;

namespace OSLoader
{
	public class CommandRAPI_CONNECT : Command
	{
		protected override ExecRetCode DoExecute()
		{
			var clsRetVal = new ExecRetCode(ExecRetCode.Code.eSUCCESS);
			int nConnectionTimeoutMs = 180000;
			int nTimelineStatus = 0;
			Timeout clsTimelineTimer;
			Timeout clsConnectionTimeout;
			var bRetry = true;
			// The loop ends when the device is ready, an abort is requested, or the user declines
			// a retry; an abort or a decline leaves the device not ready and yields eERROR below.
			while (bRetry && !this.Target.IsReady() && !this.Controller.IsAbortRequested())
			{ 
				clsConnectionTimeout = new Timeout(nConnectionTimeoutMs); 
				clsTimelineTimer = new Timeout(500,true);
				// Busy-polls until the device is ready, an abort arrives, or the wait times out;
				// the 500 ms timer only paces the progress updates.
				while (!clsConnectionTimeout.HasTimedOut() && !this.Target.IsReady() && !this.Controller.IsAbortRequested())
				{
					if (clsTimelineTimer.HasTimedOut())
					{
						clsTimelineTimer.Reset();
						// The value cycles 0, 10, ..., 90, 0 every 500 ms as a moving indicator,
						// not as real progress.
						this.Controller.SetCommandProgress(nTimelineStatus, null);

						// Change the timeline graphics.
						nTimelineStatus = (nTimelineStatus + 10) % 100;
					}
				}

				// Check if connected:
				if (!this.Target.IsReady())
				{
					string strMessage = "Retry ActiveSync connection?\r\n" +
						"Make sure the device is connected via ActiveSync.\r\n" +
						"The following may aid to establish an ActiveSync connection:\r\n" +
						"- Physically re-connect the device.\r\n" +
						"- Soft reboot (2-7-8-9 keys held down simultaneously).";
					if (this.Controller.PopupMessage(strMessage, string.Empty, MessageBoxButtons.YesNo) == DialogResult.No)
					{
						bRetry = false;
					}
				}
				else
				{
					// After a connection is established we can increase the waiting time.
					nConnectionTimeoutMs = 5 * 60 * 1000;
				}
			}

			if (this.Target.IsReady() == false)
			{
				clsRetVal.SetCode(ExecRetCode.Code.eERROR);
			}
			else
			{
			    string strMsg = string.Empty;
				strMsg += "   DeviceID: " + this.Target.GetDeviceID() + "\r\n";
				
				System.DateTime clsDate;
				this.Target.GetDateTime(out clsDate);
				strMsg += "   Date: " + clsDate.ToShortDateString() + ", " + clsDate.ToShortTimeString() + "\r\n";
				
				int nLoad;
                int nTotal;
                int nAvail;
                this.Target.GetMemoryStatus(out nLoad, out nTotal, out nAvail);
				strMsg += string.Format("   MemLoad: {0}% Total: {1}, Avail: {2}\r\n", nLoad, NumBytesToStr((ulong)nTotal), NumBytesToStr((ulong)nAvail));
				strMsg += "   Flash FileSys: " + DiskUsageToStr(@"\Internal Disk") + "\r\n";
				strMsg += "   RAM FileSys: " + DiskUsageToStr(@"\") + "\r\n";
				Log.Inf(strMsg);
			}
			
			return clsRetVal;
		}

		/// <summary>
		/// Returns an empty string when the device is not ready and "[Error]" when the query fails;
		/// otherwise it gives used/total with a truncated percentage, e.g. 64 MB total and 16 MB
		/// free gives Used 48MB/64MB = 75%.
		/// </summary>
		protected string DiskUsageToStr(string strPath)
		{
		    string strRetVal;
		    if ( this.Target.IsReady() )
			{
				ulong nFree;
				ulong nTotal;
				if ( this.Target.GetDiskUsage(strPath, out nFree, out nTotal ) )
				{
					ulong nUsed = nTotal - nFree;
					ulong nFullPercent = (nUsed * 100) / nTotal;
					strRetVal = string.Format("Used {0}/{1} = {2}%", NumBytesToStr(nUsed), NumBytesToStr(nTotal), nFullPercent );
				}
				else
				{
					strRetVal = "[Error]";
				}
			}
			else
			{
				strRetVal = string.Empty;
			}

		    return strRetVal;
		}

		/// <summary>
		/// Picks the largest unit the value strictly exceeds and truncates, so 1024 gives 1024B,
		/// 1536 gives 1kB and exactly 1 GB gives 1024MB; invariant culture keeps the digits
		/// locale-independent.
		/// </summary>
		protected string NumBytesToStr( ulong nVal )
		{
			const ulong KILO_BYTE = 1024;
			const ulong MEGA_BYTE = 1024 * 1024;
			const ulong GIGA_BYTE = 1024 * 1024 * 1024;

		    string strRetVal;
		    if ( nVal > GIGA_BYTE )
			{
				ulong nGigaVal = nVal / KILO_BYTE / KILO_BYTE / KILO_BYTE;
				strRetVal = nGigaVal.ToString(CultureInfo.InvariantCulture);
				strRetVal += "GB";
			}
			else if ( nVal > MEGA_BYTE )
			{
				ulong nMegaVal = nVal / KILO_BYTE / KILO_BYTE;
				strRetVal = nMegaVal.ToString(CultureInfo.InvariantCulture);
				strRetVal += "MB";
			}
			else if ( nVal > KILO_BYTE )
			{
				strRetVal = (nVal / KILO_BYTE).ToString(CultureInfo.InvariantCulture);
				strRetVal += "kB";
			}
			else
			{
				strRetVal = nVal.ToString(CultureInfo.InvariantCulture);
				strRetVal += "B";
			}

		    return strRetVal;
		}



	}

}
