using System;
using System.Collections.Generic;
using System.Linq;
using ManicTime.Client.Win.Migrator.Commands;

namespace ManicTime.Client.Win.Migrator.CommandLineParsing
{
    /// <summary>Reads "migrate|schemaupgrade [-Setting value]...". The settings are the ones the run reads.</summary>
    public static class CommandLineParser
    {
        public static readonly string[] SettingNames =
        {
            "DataDirectory", "TempDirectory", "DatabasePath", "DatabasePassword", "ManicTimeDbFilePath"
        };

        public static CommandLineParserResult Parse(string[] args)
        {
            var settings = new Dictionary<string, object>();
            var command = args.Length > 0 && (args[0].Equals(CommandLineParserResult.MigrateCommand, StringComparison.OrdinalIgnoreCase)
                                              || args[0].Equals(CommandLineParserResult.SchemaUpgradeCommand, StringComparison.OrdinalIgnoreCase))
                ? args[0].ToLowerInvariant()
                : null;

            for (var i = 1; command != null && i < args.Length; i += 2)
            {
                var value = i + 1 < args.Length ? args[i + 1] : null;
                if (!SettingNames.Any(name => CommandArgumentHelper.TryParse(args[i], value, "-" + name, v => v != null, v => settings[name] = v)))
                    command = null;
            }

            return new CommandLineParserResult(args, command, settings);
        }
    }
}
