/*
 * Writes each console entry as one line: the entry's runtime type name, a colon, then its JSON.
 */
using System;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
	public static class MigratorConsoleWriter
	{
		private static readonly object lockObject = new object();

		public static void Write(ConsoleEntry entry) {
			// The shared lock keeps lines from concurrent callers from interleaving.
			lock (lockObject) {
				Console.WriteLine(string.Concat(entry.GetType().Name, ":", JsonConvert.SerializeObject(entry, new JsonSerializerSettings())));
			}
		}
	}
}
