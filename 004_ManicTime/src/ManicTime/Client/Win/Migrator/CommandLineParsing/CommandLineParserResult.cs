using System.Collections.Generic;
using System.Linq;

namespace ManicTime.Client.Win.Migrator.CommandLineParsing
{
    public class CommandLineParserResult
    {
        public const string MigrateCommand = "migrate";
        public const string SchemaUpgradeCommand = "schemaupgrade";

        private readonly string[] arguments;

        public CommandLineParserResult(string[] arguments, string command, IDictionary<string, object> settings)
        {
            this.arguments = arguments;
            Command = command;
            Settings = settings;
        }

        /// <summary>The command, or null when the command line is not understood.</summary>
        public string Command { get; }

        /// <summary>The settings given as "-Name value" pairs.</summary>
        public IDictionary<string, object> Settings { get; }

        public bool IsMigrate => Command == MigrateCommand;

        public bool IsSchemaUpgradeOnly => Command == SchemaUpgradeCommand;

        public override string ToString()
        {
            return string.Join(" ", arguments.Select(argument => argument.Contains(" ") ? "\"" + argument + "\"" : argument));
        }
    }
}
