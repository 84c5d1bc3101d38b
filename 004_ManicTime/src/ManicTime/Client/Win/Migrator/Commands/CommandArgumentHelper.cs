/*
 * Matches an argument name against a key, ignoring case, and passes the value to a setter only
 * when the validity check accepts it.
 */
using System;

namespace ManicTime.Client.Win.Migrator.Commands
{
	public static class CommandArgumentHelper
	{
		public static bool TryParse(string arg, string value, string key, Func<string, bool> isValid) {
			// Uses a setter that does nothing, so the value is only checked.
			return TryParse(arg, value, key, isValid, _ => { });
		}

		public static bool TryParse(string arg, string value, string key, Func<string, bool> isValid, Action<string> set) {
			if (!arg.Equals(key, StringComparison.OrdinalIgnoreCase))
				return false;

			if (!isValid(value))
				return false;

			set(value);
			return true;
		}
	}
}
