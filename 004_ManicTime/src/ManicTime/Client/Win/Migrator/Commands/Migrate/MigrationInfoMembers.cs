using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    public partial class MigrationInfo
    {
        public MigrationTarget Target { get; } = new MigrationTarget();

        public Dictionary<int, int> FromSchemaIdToToSchemaIdDictionary { get; } = new Dictionary<int, int>();

        public int? ServerUserId { get; set; }
    }

    public class MigrationTarget
    {
        public string Username { get; set; }
    }
}
