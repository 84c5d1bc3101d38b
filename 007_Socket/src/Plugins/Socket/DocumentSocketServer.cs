using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.DocumentTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.Logging;
using WebSocketSharp.Server;
using WebSocketSharp;
using System.Collections.Generic;
using System;
using System.Timers;
namespace Plugins.Socket
{
	public class DocumentSocketServer
	{
		public static Dictionary<string, string> _mapProcessNames = new Dictionary<string, string>
		{
			[ResourceStrings.LookupString(17447)] = ResourceStrings.LookupString(17433)
		};
		private int _initialPort;
		public static Dictionary<string, BrowserMessageContainer> DocumentCache { get; private set; }

		private WebSocketServer _wss;

		public DocumentSocketServer()
		{
			_initialPort = ResourceValues.GetInt(0);
			DocumentCache = new Dictionary<string, BrowserMessageContainer>();
			var keepAliveTimer = new Timer()
			{
				AutoReset = ResourceValues.GetInt(1) != 0,
				Interval = ResourceValues.GetDouble(1)
			};
			keepAliveTimer.Elapsed += this.OnTimedEvent;
			keepAliveTimer.Start();
			CreateSocketServer();
		}

		public static DocumentInfo GetDocument(string processName)
		{
			var realProcessName = _mapProcessNames.GetValueOrDefault(processName.ToLower());

			if (realProcessName == null)
			{
				realProcessName = processName.ToLower();
			}

			var browserMessageContainer = DocumentCache.GetValueOrDefault(realProcessName);

			if (browserMessageContainer?.IsValid == true && browserMessageContainer.BrowserMessage?.Url != null)
			{
				var url = UrlHelper.ExtractUrl(browserMessageContainer.BrowserMessage.Url);
				return new DocumentInfo
				{
					DocumentGroupName = url.Host,
					DocumentName = url.ToString(),
					DocumentType = DocumentTypes.WebSite,
					Title = browserMessageContainer.BrowserMessage.Title
				};
			}

			return null;
		}

		public static bool IsPrivate(string processName)
		{
			bool? isPrivate = null;
			var browserMessageContainer = DocumentCache.GetValueOrDefault(processName.ToLower());

			if (browserMessageContainer != null && browserMessageContainer.IsValid)
			{
				isPrivate = browserMessageContainer.BrowserMessage.IsPrivate;
				if (isPrivate.HasValue)
				{
					return isPrivate.Value;
				}
			}

			return ResourceValues.GetInt(2) != 0;
		}

		private void OnTimedEvent(Object source, ElapsedEventArgs e)
		{
			CreateSocketServer();
		}

		private void CreateSocketServer()
		{
			if (_wss != null)
			{
				return;
			}

			for (int i = ResourceValues.GetInt(2); i < ResourceValues.GetInt(4); i += ResourceValues.GetInt(1))
			{
				try
				{
					_wss = new WebSocketServer(ResourceStrings.LookupString(17509) + (_initialPort + i));
					_wss.Log.Level = (LogLevel)ResourceValues.GetInt(3);
					_wss.Log.Output = (LogData data, string template) => ApplicationLog.WriteError(new Exception(data.ToString()));
					_wss.AddWebSocketService<DocumentExtension>(ResourceStrings.LookupString(17493));
					_wss.Start();
					ApplicationLog.WriteInfo(ResourceStrings.LookupString(17473) + (_initialPort + i));
					break;
				}
				catch (Exception exception)
				{
					ApplicationLog.WriteError(exception);
					_wss = null;
				}
			}
		}
	}
}
