using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System;

namespace Plugins.Socket
{
	public class ChromeApplicationStatusProvider : IApplicationStatusProvider
	{
		public ApplicationStatus? GetApplicationStatus(
		  ActiveProcess process,
		  IntPtr windowHandle)
		{
			return (ApplicationStatus)(DocumentSocketServer.IsPrivate(process.ProcessName) ? ResourceValues.GetInt(1) : ResourceValues.GetInt(2));
		}
	}
}
