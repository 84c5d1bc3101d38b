using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.CustomTitle;
using Xunit;

public class CustomTitleTests
{
    private const string Rules =
        "# comment\tline\twith\ttabs\n" +
        "notepad\t^(.*) - Notepad$\t\t\n" +
        "word\t^(.*) - Word$\t\t^(.*)\\\\([^\\\\]*) - Word$\t$2\n" +
        "excel\t^(.*) - Excel$\tD:\\$1\t\n";

    private static string DefaultText()
    {
        using (var folder = new TestFolder())
        {
            var rulesFile = Start(folder, out var plugin).Item2;
            plugin.Dispose();
            return File.ReadAllText(rulesFile);
        }
    }

    /// <summary>Registers the plug-in as the host does; returns the registered retriever and its rules file.</summary>
    private static (IDocumentRetreiver, string) Start(TestFolder folder, out PluginRegistrator plugin, Dictionary<string, object> settings = null, GlobalAppSettings appSettings = null)
    {
        var registry = new ServiceRegistry();
        plugin = new PluginRegistrator(appSettings ?? new GlobalAppSettings(settings ?? new Dictionary<string, object>()), registry,
            new PluginContext { DataDirectory = Path.Combine(folder.Path, "data") });
        return (registry.GetInstances<IDocumentRetreiver>().Single(), Path.Combine(folder.Path, "data", "CustomTitle.txt"));
    }

    private static DocumentInfo Get(IDocumentRetreiver retriever, string process, string title)
    {
        return retriever.GetDocument(new ApplicationInfo { ProcessName = process, Name = process, WindowTitle = title });
    }

    [Fact]
    public void Registration_moves_the_old_rules_file_and_registers_the_retriever()
    {
        using (var folder = new TestFolder())
        {
            var old = folder.File("old/Titles.txt", Rules);
            var (retriever, rulesFile) = Start(folder, out var plugin, new Dictionary<string, object> { [AppSettingsKeyMap.Global.CustomTitleFile] = old });
            using (plugin)
            {
                Assert.False(File.Exists(old));
                Assert.Equal(Rules, File.ReadAllText(rulesFile));
                Assert.Equal("C:\\a.txt", Get(retriever, "Notepad", "C:\\a.txt - Notepad").DocumentName);
            }
        }
    }

    [Fact]
    public void Old_and_new_rules_files_are_kept_or_replaced_by_their_default_text()
    {
        var defaultText = DefaultText();
        Assert.StartsWith("#", defaultText);
        using (var folder = new TestFolder())
        {
            // The old file holds only the default text: it is deleted and the new file stays.
            var old = folder.File("old.txt", defaultText);
            var rulesFile = folder.File("data/CustomTitle.txt", Rules);
            var settings = new Dictionary<string, object> { [AppSettingsKeyMap.Global.CustomTitleFile] = old };
            Start(folder, out var plugin, settings);
            plugin.Dispose();
            Assert.False(File.Exists(old));
            Assert.Equal(Rules, File.ReadAllText(rulesFile));

            // Both hold rules: the new file wins and the old one stays.
            File.WriteAllText(old, "notepad\tx\t\t\n");
            Start(folder, out plugin, settings);
            plugin.Dispose();
            Assert.True(File.Exists(old));
            Assert.Equal(Rules, File.ReadAllText(rulesFile));

            // The new file holds the default text: the old file replaces it.
            File.WriteAllText(rulesFile, defaultText);
            Start(folder, out plugin, settings);
            plugin.Dispose();
            Assert.False(File.Exists(old));
            Assert.Equal("notepad\tx\t\t\n", File.ReadAllText(rulesFile));
        }
    }

    [Fact]
    public void Rules_turn_window_titles_into_file_documents()
    {
        using (var folder = new TestFolder())
        {
            folder.File("data/CustomTitle.txt", Rules);
            var (retriever, _) = Start(folder, out var plugin);
            using (plugin)
            {
                var notepad = Get(retriever, "notepad", "C:\\Reports\\May.txt - Notepad");
                Assert.Equal(("C:\\Reports\\May.txt", "C:\\Reports\\May.txt", "File"), (notepad.DocumentName, notepad.ExecutablePath, notepad.DocumentType));
                var word = Get(retriever, "WORD", "C:\\Docs\\Plan.docx - Word");
                Assert.Equal(("Plan.docx", "C:\\Docs\\Plan.docx"), (word.DocumentName, word.ExecutablePath));
                Assert.Equal("D:\\Book.xlsx", Get(retriever, "excel", "Book.xlsx - Excel").ExecutablePath);
                Assert.Null(Get(retriever, "notepad", "Untitled"));
                Assert.Null(Get(retriever, "excel", "Excel"));
                Assert.Null(Get(retriever, "paint", "C:\\a.png - Notepad"));
                Assert.Null(Get(retriever, "#", "comment"));
            }
        }
    }

    [Fact]
    public void An_edited_rules_file_is_used_by_the_next_lookup()
    {
        using (var folder = new TestFolder())
        {
            var (retriever, rulesFile) = Start(folder, out var plugin);
            using (plugin)
            {
                Assert.Null(Get(retriever, "notepad", "C:\\a.txt - Notepad"));
                File.WriteAllText(rulesFile, Rules);
                DocumentInfo document = null;
                for (var i = 0; i < 100 && document == null; i++)
                {
                    Thread.Sleep(100);
                    document = Get(retriever, "notepad", "C:\\a.txt - Notepad");
                }
                Assert.Equal("C:\\a.txt", document?.DocumentName);
            }
        }
    }

    [Fact]
    public void Jump_list_recent_file_follows_the_setting()
    {
        using (var folder = new TestFolder())
        {
            folder.File("data/CustomTitle.txt", "explorer\t^(.*) - Explorer$\t\t\n");
            var now = DateTime.UtcNow.ToString("o");
            folder.File("AutomaticDestinations/explorer.automaticDestinations-ms",
                "2020-01-01T00:00:00Z\tC:\\Docs\\old.txt\n" + now + "\tC:\\Docs\\new.txt\n" + now + "\tC:\\Docs\\Sub\\deep.txt\n");
            var directory = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder.Path; // Mono has no Recent folder: jump lists are read from here.
            try
            {
                var settings = new GlobalAppSettings(new Dictionary<string, object>());
                var (retriever, _) = Start(folder, out var plugin, appSettings: settings);
                using (plugin)
                {
                    Assert.Equal("C:\\Docs", Get(retriever, "explorer", "C:\\Docs - Explorer").DocumentName);
                    settings.Set(AppSettingsKeyMap.Global.UseJumpListRecentFile, true);
                    Assert.Equal("C:\\Docs\\new.txt", Get(retriever, "explorer", "C:\\Docs - Explorer").DocumentName);
                }
            }
            finally
            {
                Environment.CurrentDirectory = directory;
            }
        }
    }

    [Fact]
    public void Recent_file_cache_keeps_one_window_and_counts_retries()
    {
        var cache = new RecentFileCache();
        var window = new ApplicationInfo { ProcessName = "notepad", WindowTitle = "a", WindowHandle = (IntPtr)1 };
        var document = new DocumentInfo();
        cache.Cache(window, document);
        Assert.Same(document, cache.GetOrClearFromCache(new ApplicationInfo { ProcessName = "NOTEPAD", WindowTitle = "a", WindowHandle = (IntPtr)1 }));
        Assert.Null(cache.GetOrClearFromCache(new ApplicationInfo { ProcessName = "notepad", WindowTitle = "a", WindowHandle = (IntPtr)2 }));
        Assert.Null(cache.GetOrClearFromCache(window));

        for (var i = 1; i <= 5; i++)
            Assert.False(cache.CheckJumpListFileRetryExceeded());
        Assert.True(cache.CheckJumpListFileRetryExceeded());
        Assert.True(cache.CheckJumpListFileRetryExceeded(false));
        cache.Cache(window, document);
        cache.GetOrClearFromCache(new ApplicationInfo { ProcessName = "other", WindowHandle = (IntPtr)1 });
        Assert.False(cache.CheckJumpListFileRetryExceeded(false));
    }
}
