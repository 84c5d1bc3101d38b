// Stand-in for the JumpList library's automatic destinations. A real jump-list file is a compound
// file that only a full parser reads; this stand-in reads a plain text file instead: one entry a
// line, "<last modified, ISO 8601><TAB><path>". The application id is the file's name without its
// extension, as it is for jump-list files.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace JumpList.Automatic
{
    public class AutomaticDestination
    {
        public AppIdInfo AppId { get; private set; }

        public DestListEntry[] DestListEntries { get; private set; }

        public string SourceFile { get; private set; }

        public static AutomaticDestination Load(string path)
        {
            return new AutomaticDestination
            {
                SourceFile = path,
                AppId = new AppIdInfo { AppId = Path.GetFileNameWithoutExtension(path) },
                DestListEntries = File.ReadAllLines(path)
                    .Select(line => line.Split('\t'))
                    .Where(parts => parts.Length == 2)
                    .Select(parts => new DestListEntry
                    {
                        LastModified = DateTimeOffset.Parse(parts[0], CultureInfo.InvariantCulture),
                        Path = parts[1]
                    })
                    .ToArray()
            };
        }
    }

    public class AppIdInfo
    {
        public string AppId { get; set; }
    }

    public class DestListEntry
    {
        public string Path { get; set; }

        public DateTimeOffset LastModified { get; set; }
    }

    public static class AppIdToName
    {
        [Obsolete]
        public const string AdobePremierePro = "AdobePremierePro";

        [Obsolete]
        public const string AdobeBridgeCC = "AdobeBridgeCC";
    }
}
