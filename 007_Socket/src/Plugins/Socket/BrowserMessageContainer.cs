using System;
namespace Plugins.Socket
{
	public class BrowserMessageContainer
	{
		private readonly DateTime _createdDate;

		public BrowserMessage BrowserMessage { get; set; }

		public bool IsValid => DateTime.Now - _createdDate < TimeSpan.FromMinutes(ResourceValues.GetDouble(0));

		public BrowserMessageContainer(BrowserMessage browserMessage)
		{
			this.BrowserMessage = browserMessage;
			this._createdDate = DateTime.Now;
		}
	}
}
