using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket
{
	public class SocketDocumentRetreiver : IDocumentRetreiver
	{
		private DocumentSocketServer _server;

		public SocketDocumentRetreiver()
		{
			this._server = new DocumentSocketServer();
		}

		public DocumentInfo GetDocument(ApplicationInfo application)
		{
			return DocumentSocketServer.GetDocument(application.ProcessName);
		}
	}
}
