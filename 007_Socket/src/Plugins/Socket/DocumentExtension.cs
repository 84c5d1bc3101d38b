using Finkit.ManicTime.Shared.Helpers;
using System;
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;
namespace Plugins.Socket
{
	public class DocumentExtension : WebSocketBehavior
	{
		public DocumentExtension()
		{
			IgnoreExtensions = ResourceValues.GetInt(1) != 0;
		}

		protected override void OnMessage(MessageEventArgs e)
		{
			var browserMessage = JsonConvert.DeserializeObject<BrowserMessage>(e.Data);
			DocumentSocketServer.DocumentCache[browserMessage.ProcessName.ToLower()] = new BrowserMessageContainer(browserMessage);
		}

		protected override void OnOpen()
		{
		}

		protected override void OnClose(CloseEventArgs e)
		{
		}

		protected override void OnError(ErrorEventArgs e)
		{
		}
	}
}
