using System;
using System.Collections.Generic;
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
        private CustomTitleRetreiver.RuleEntry[] _Paterns;
        private readonly object syncRoot = new object();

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

        private CustomTitleRetreiver.RuleEntry[] Paterns
        {
            get
            {
                if (this._Paterns == null)
                    this._Paterns = CustomTitleRetreiver.LoadPaterns(this.CommonRulesFilePath).Union<CustomTitleRetreiver.RuleEntry>((IEnumerable<CustomTitleRetreiver.RuleEntry>) CustomTitleRetreiver.LoadPaterns(this.LocalRulesFilePath)).ToArray<CustomTitleRetreiver.RuleEntry>();
                return this._Paterns;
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
            lock (this.syncRoot)
            {
                if (this.Paterns == null)
                    return (DocumentInfo) null;
                DocumentInfo document1 = this.cache.GetOrClearFromCache(application);
                if (document1 != null)
                    return document1;
                foreach (CustomTitleRetreiver.RuleEntry patern1 in ((IEnumerable<CustomTitleRetreiver.RuleEntry>) this.Paterns).Where(p => string.Equals(application.ProcessName, p.Pattern, StringComparison.OrdinalIgnoreCase)))
                {
                    string documentPath = "";
                    string fileName = "";
                    if (patern1.Category != null)
                    {
                        string name;
                        if (!this.TryGetNamePatern(application.WindowTitle, patern1.Replacement, patern1.Category, out name))
                            continue;
                        documentPath = name;
                    }
                    else
                    {
                        Match match1 = Regex.Match(application.WindowTitle, patern1.Replacement);
                        if (match1.Success && match1.Groups.Count >= 2)
                        {
                            for (int i = 1; i < match1.Groups.Count; i++)
                            {
                                documentPath = match1.Groups[i].Value.Trim();
                                if (!string.IsNullOrEmpty(documentPath))
                                    break;
                            }
                        }
                    }
                    if (patern1.Label != null)
                    {
                        if (patern1.Note != null)
                        {
                            string result;
                            if (!this.TryGetNamePatern(application.WindowTitle, patern1.Label, patern1.Note, out result))
                                continue;
                            fileName = result;
                        }
                        else
                        {
                            Match match2 = Regex.Match(application.WindowTitle, patern1.Label);
                            if (match2.Success && match2.Groups.Count >= 2)
                            {
                                for (int i = 1; i < match2.Groups.Count; i++)
                                {
                                    fileName = match2.Groups[i].Value.Trim();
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
                            string p = path;
                            if (path == null)
                                p = fileName;
                            docInfo.SetName(p);
                            docInfo.SetDocumentType(Finkit.ManicTime.Shared.DocumentTracking.DocumentTypes.File);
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
                return (DocumentInfo) null;
            }
        }

        private bool TryGetNamePatern(string name, string pattern, string changer, out string result)
        {
            int matchCount = 0;
            result = Regex.Replace(name, pattern, (MatchEvaluator)(e =>
            {
                ++matchCount;
                return e.Result(changer);
            }));
            return matchCount > 0;
        }

        public void Dispose()
        {
            lock (this.syncRoot)
            {
                this.StopWatching();
            }
        }

        private void WatchRulesFile()
        {
            try
            {
                this.StopWatching();
                this.fileWatcher = new CustomTitleFileWatcher(this.CommonRulesFilePath);
                this.fileWatcher.Changed += new EventHandler(this.FileSystemWatcher_Changed);
                this.fileWatcher.Start();
            }
            catch (Exception ex)
            {
                ex.LogError();
            }
        }

        private void StopWatching()
        {
            if (this.fileWatcher != null)
            {
                this.fileWatcher.Changed -= new EventHandler(this.FileSystemWatcher_Changed);
                this.fileWatcher.Stop();
                this.fileWatcher = null;
            }
        }

        private void FileSystemWatcher_Changed(object sender, EventArgs e)
        {
            lock (this.syncRoot)
            {
                this._Paterns = (CustomTitleRetreiver.RuleEntry[]) null;
            }
        }

        private static CustomTitleRetreiver.RuleEntry[] LoadPaterns(string path)
        {
            try
            {
                var text = "";
                if (File.Exists(path))
                    text = File.ReadAllText(path, Encoding.UTF8);
                return text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(l => !l.Trim().StartsWith("#")).Where(l => l.Split('\t').Length > 1).Select(l =>
                    {
                        var arr = l.Split('\t');
                        var patern = new RuleEntry();
                        patern.Pattern = arr[0].Trim();
                        patern.Replacement = arr[1].Trim();
                        patern.Category = GetNonEmptyArgument(arr, 2);
                        patern.Label = GetNonEmptyArgument(arr, 3);
                        patern.Note = GetNonEmptyArgument(arr, 4);
                        return patern;
                    }).ToArray();
            }
            catch(Exception ex)
            {
                ex.LogError();
                return new CustomTitleRetreiver.RuleEntry[0];
            }
        }

        internal static string GetNonEmptyArgument(string[] arr, int i)
        {
            int index = i;
            if (index >= arr.Length)
                return (string)null;
            string input = arr[i];
            string a;
            if (input == null)
            {
                a = (string)null;
            }
            else
            {
                a = input.TrimEnd(new char[1] { '\r' });
            }
            if (a != null)
            {
                if (a.Length != 0)
                    return a;
            }
            return (string)null;
        }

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
