using System;

namespace ManicTime.Client.Win.Migrator
{
    public class MigratorAssemblyResolveException : Exception
    {
        public MigratorAssemblyResolveException(string source, string assemblyName, string requestingAssembly, Exception innerException)
            : base($"{source}: {assemblyName} (requested by {requestingAssembly ?? "unknown"})", innerException)
        {
        }

        public string ToFormattedString()
        {
            return $"{Message}{Environment.NewLine}{InnerException}";
        }
    }

    public class MigratorExeNotFoundException : Exception
    {
        public MigratorExeNotFoundException(string path)
            : base($"Migrator not found at path: {path}")
        {
        }
    }
}
