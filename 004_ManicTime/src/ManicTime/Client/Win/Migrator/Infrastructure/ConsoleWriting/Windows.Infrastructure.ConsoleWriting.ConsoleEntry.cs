using System;

namespace ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
	public class ConsoleEntry
	{
		private ConsoleEntry() {
			
		}
		
		public class Error : ConsoleEntry
		{
			private readonly string message;

			public string Message { get { return message; } }

			public Error(string message) {
				this.message = message;
			}
		}

		public class Info : ConsoleEntry
		{
			private readonly string message;

			public string Message { get { return message; } }

			public Info(string message) {
				this.message = message;
			}
		}
		
		public class Progress : ConsoleEntry
		{
			private readonly int value;

			public int Value { get { return value; } }

			public Progress(int value) {
				this.value = value;
			}
		}
	}
}
