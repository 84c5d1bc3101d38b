/*
 * Defines the entries sent to MigratorConsoleWriter: error text, info text and an integer progress
 * value, each a nested subclass. It also offers helpers for logging steps and formatting byte
 * counts.
 */
using System;

namespace ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
	public class ConsoleEntry
	{
		/// <summary>
		/// Private, so only the nested entry types can derive from ConsoleEntry.
		/// </summary>
		private ConsoleEntry() {
			
		}

		/// <summary>Tells the user that a step begins; the step is logged with its time when it ends.</summary>
		public static IDisposable WriteStep(string message, System.Collections.Generic.IDictionary<string, object> properties) {
			MigratorConsoleWriter.Write(new Info(message));
			return OperationScope.Start(message, properties);
		}

		public static string FormatBytesValue(long bytes) {
			// Values under 1 MB show as KB with one optional decimal: 524288 gives "512 KB" and
			// 1572864 gives "1.5 MB".
			return bytes < 1024 * 1024 ? $"{bytes / 1024.0:0.#} KB" : $"{bytes / (1024.0 * 1024):0.#} MB";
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
