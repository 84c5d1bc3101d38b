/*
 * Turns a window title into a document by applying user-editable regex rules read from a
 * tab-separated text file in a common and a local directory. The rules are parsed lazily into one
 * array, common entries first, and reused until a file watcher reports a change, which clears the
 * array so the next lookup reloads it. GetDocument picks the rules whose first column matches the
 * process name and derives a document path and display name from the window title. It may ask the
 * jump-list retriever for a recent file and caches the result per application. One lock serialises
 * lookups, reloads and disposal.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.SharedFile;

namespace Plugins.CustomTitle
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.OneForAll, CallOrder = Const.CallOrder)]
    public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
    {
        private readonly string commonRulesDir;
        private readonly string localRulesDir;
        private readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;
        private readonly RecentFileCache cache;
        private CustomTitleFileWatcher fileWatcher;
        private string _LocalRulesFilePath;
        private string _CommonRulesFilePath;
        private RuleEntry[] _Patterns;
        private readonly object syncRoot = new object();

        /// <summary>
        /// First access also starts the file watcher, so watching begins lazily with the first rule
        /// load rather than in the constructor.
        /// </summary>
        private string LocalRulesFilePath
        {
            get
            {
                if (this._LocalRulesFilePath == null)
                {
                    this._LocalRulesFilePath = this.GetLocalRulesFilePath();
                    this.WatchRulesFile();
                }
                return this._LocalRulesFilePath;
            }
        }

        private string CommonRulesFilePath
        {
            get
            {
                if (this._CommonRulesFilePath == null)
                    this._CommonRulesFilePath = this.GetCommonRulesFilePath();
                return this._CommonRulesFilePath;
            }
        }

        /// <summary>
        /// Null means not loaded yet or invalidated by a file change, so reading this rebuilds the
        /// array from both files; callers read it under syncRoot.
        /// </summary>
        private RuleEntry[] Patterns
        {
            get
            {
                if (this._Patterns == null)
                    this._Patterns = LoadPatterns(this.CommonRulesFilePath).Union(LoadPatterns(this.LocalRulesFilePath)).ToArray();
                return this._Patterns;
            }
        }
        public string FilePath => this.LocalRulesFilePath;

        public string GetCommonRulesFilePath()
        {
            return Path.Combine(this.commonRulesDir, Const.RulesFileName);
        }

        public string GetLocalRulesFilePath()
        {
            return Path.Combine(this.localRulesDir, Const.RulesFileName);
        }

        public CustomTitleRetreiver(string commonRulesDir, string localRulesDir, JumpListRecentFileRetriever jumpListRecentFileRetriever)
        {
            this.commonRulesDir = commonRulesDir;
            this.localRulesDir = localRulesDir;
            this.jumpListRecentFileRetriever = jumpListRecentFileRetriever;
            this.cache = new RecentFileCache();
        }

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            // The lock keeps a concurrent file-change reset or Dispose from interleaving with a
            // lookup.
            lock (this.syncRoot)
            {
                if (this.Patterns == null)
                    return null;
                // A cached document for this application skips the rule scan entirely.
                DocumentInfo cachedDocument = this.cache.GetOrClearFromCache(application);
                if (cachedDocument != null)
                    return cachedDocument;
                // Rules are tried in order, common before local; the first one yielding a
                // non-empty documentPath returns, and any other rule falls through to the next.
                foreach (RuleEntry rule in this.Patterns.Where(p => string.Equals(application.ProcessName, p.Pattern, StringComparison.OrdinalIgnoreCase)))
                {
                    // Empty defaults mean a rule whose regex captures nothing leaves documentPath
                    // empty and is skipped below.
                    string documentPath = "";
                    string fileName = "";
                    // With a Category the path is the regex replacement result; a title the
                    // pattern does not match skips this rule.
                    if (rule.Category != null)
                    {
                        string name;
                        if (!this.TryGetNamePattern(application.WindowTitle, rule.Replacement, rule.Category, out name))
                            continue;
                        documentPath = name;
                    }
                    else
                    {
                        Match pathMatch = Regex.Match(application.WindowTitle, rule.Replacement);
                        if (pathMatch.Success && pathMatch.Groups.Count >= 2)
                        {
                            // Takes the first capture group whose trimmed value is non-empty; with
                            // groups "" and "Report.docx", group 2 wins.
                            for (int i = 1; i < pathMatch.Groups.Count; i++)
                            {
                                documentPath = pathMatch.Groups[i].Value.Trim();
                                if (!string.IsNullOrEmpty(documentPath))
                                    break;
                            }
                        }
                    }
                    // The display name uses its own Label/Note pair with the same
                    // replace-or-first-group logic; without a Label it reuses documentPath.
                    if (rule.Label != null)
                    {
                        if (rule.Note != null)
                        {
                            string result;
                            if (!this.TryGetNamePattern(application.WindowTitle, rule.Label, rule.Note, out result))
                                continue;
                            fileName = result;
                        }
                        else
                        {
                            Match labelMatch = Regex.Match(application.WindowTitle, rule.Label);
                            if (labelMatch.Success && labelMatch.Groups.Count >= 2)
                            {
                                for (int i = 1; i < labelMatch.Groups.Count; i++)
                                {
                                    fileName = labelMatch.Groups[i].Value.Trim();
                                    if (!string.IsNullOrEmpty(fileName))
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {
                        fileName = documentPath;
                    }
                    if (!string.IsNullOrEmpty(documentPath))
                    {
                        if (this.jumpListRecentFileRetriever != null)
                        {
                            (string path, bool isFile) =
                                this.jumpListRecentFileRetriever.TryGetRecentFile(documentPath, application.Name);

                            var docInfo = new DocumentInfo();
                            docInfo.SetExecutablePath(documentPath);
                            docInfo.SetName(path ?? fileName);
                            docInfo.SetDocumentType(Finkit.ManicTime.Shared.DocumentTracking.DocumentTypes.File);
                            // Only file results are cached, and only once a path was found or
                            // CheckJumpListFileRetryExceeded returns true, so an unresolved lookup
                            // is not cached and is repeated on the next call.
                            if (isFile)
                                if (path != null || this.cache.CheckJumpListFileRetryExceeded())
                                    this.cache.Cache(application, docInfo);

                            return docInfo;
                        }
                        else
                        {
                            var docInfo = new DocumentInfo();
                            docInfo.SetExecutablePath(documentPath);
                            docInfo.SetName(fileName);
                            docInfo.SetDocumentType(Finkit.ManicTime.Shared.DocumentTracking.DocumentTypes.File);
                            this.cache.Cache(application, docInfo);
                            return docInfo;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Regex.Replace calls the evaluator once per match, so the counter shows whether anything
        /// matched; with no match the input comes back unchanged and false is returned. Example:
        /// name "Report.docx - Word", pattern "^(.*) - Word$", changer "$1" gives "Report.docx" and
        /// true. Text outside the matches is kept in the result.
        /// </summary>
        private bool TryGetNamePattern(string name, string pattern, string changer, out string result)
        {
            int matchCount = 0;
            result = Regex.Replace(name, pattern, e =>
            {
                ++matchCount;
                return e.Result(changer);
            });
            return matchCount > 0;
        }

        public void Dispose()
        {
            // Taken under the lock so the watcher is not torn down while a lookup is recreating
            // it.
            lock (this.syncRoot)
            {
                this.StopWatching();
            }
        }

        private void WatchRulesFile()
        {
            try
            {
                // Detaching any existing watcher first leaves at most one watcher and one handler
                // subscription.
                this.StopWatching();
                this.fileWatcher = new CustomTitleFileWatcher(this.CommonRulesFilePath);
                this.fileWatcher.Changed += this.FileSystemWatcher_Changed;
                this.fileWatcher.Start();
            }
            catch (Exception ex)
            {
                ex.LogError();
            }
        }

        private void StopWatching()
        {
            // Unsubscribing before Stop keeps a late change event from reaching this instance.
            if (this.fileWatcher != null)
            {
                this.fileWatcher.Changed -= this.FileSystemWatcher_Changed;
                this.fileWatcher.Stop();
                this.fileWatcher = null;
            }
        }

        private void FileSystemWatcher_Changed(object sender, EventArgs e)
        {
            lock (this.syncRoot)
            {
                // Only the parsed rules are dropped; paths and the watcher stay, and the next
                // GetDocument reloads both files.
                this._Patterns = null;
            }
        }

        /// <summary>
        /// A missing file yields no rules, and any read or parse error is logged and yields an
        /// empty array, so one bad file does not block the other.
        /// </summary>
        private static RuleEntry[] LoadPatterns(string path)
        {
            try
            {
                var text = "";
                if (File.Exists(path))
                    text = File.ReadAllText(path, Encoding.UTF8);
                // Lines are split on Environment.NewLine with empty lines dropped; lines starting
                // with '#' after trimming are comments, and lines without a tab are ignored.
                // Columns are process name, title regex, optional replacement, optional label
                // regex, optional label replacement.
                return text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(l => !l.Trim().StartsWith("#")).Where(l => l.Split('\t').Length > 1).Select(l =>
                    {
                        var columns = l.Split('\t');
                        var rule = new RuleEntry();
                        rule.Pattern = columns[0].Trim();
                        rule.Replacement = columns[1].Trim();
                        rule.Category = GetNonEmptyArgument(columns, 2);
                        rule.Label = GetNonEmptyArgument(columns, 3);
                        rule.Note = GetNonEmptyArgument(columns, 4);
                        return rule;
                    }).ToArray();
            }
            catch(Exception ex)
            {
                ex.LogError();
                return new RuleEntry[0];
            }
        }

        /// <summary>
        /// Returns null for a column that is missing, or empty once trailing carriage returns are
        /// removed, so optional columns read as absent rather than as empty strings.
        /// </summary>
        internal static string GetNonEmptyArgument(string[] columns, int i)
        {
            if (i >= columns.Length)
                return null;
            string input = columns[i];
            string argument;
            if (input == null)
            {
                argument = null;
            }
            else
            {
                // A trailing '\r' left on the last column by the newline split is removed here; a
                // column holding only "\r" becomes absent.
                argument = input.TrimEnd('\r');
            }
            if (argument != null)
            {
                if (argument.Length != 0)
                    return argument;
            }
            return null;
        }

        /// <summary>
        /// One parsed line of the rules file; null Category, Label or Note selects the
        /// first-capture-group path in GetDocument.
        /// </summary>
        internal class RuleEntry
        {
            public string Pattern { get; set; }

            public string Replacement { get; set; }

            public string Category { get; set; }

            public string Label { get; set; }

            public string Note { get; set; }
        }
    }
}
