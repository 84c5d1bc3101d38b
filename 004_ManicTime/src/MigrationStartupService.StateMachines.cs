/*
 * Runs the startup service's migration steps as explicit async state machines; each builds data
 * from the source database or owner helpers and saves it through one of the owner's target
 * databases. Every machine opens an OperationScope on first entry, keeps it open while a save is
 * pending, and disposes it once the step ends by success or exception, then reports through its
 * AsyncTaskMethodBuilder. State 0 (or 1 for tag sources) marks a pending await, -1 running and -2
 * finished. The tag source step saves every tag source before building combination caches, because
 * those caches read the id map the saves produce. The context classes wrap dictionaries of source
 * folders and groups with LINQ checks over their values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.StartupServices;
using Shared.Storage.QuickBooksSettings;

internal partial class MigrationStartupService : IStartupService
{
    private partial struct MigrateChangeLogsStateMachine : IAsyncStateMachine
    {
      /// <summary>
      /// Runs the step until it ends or meets an incomplete save; then it stores the awaiter, sets
      /// State to 0 and returns, and the builder calls MoveNext again when the save finishes,
      /// entering the state == 0 branch.
      /// </summary>
      void IAsyncStateMachine.MoveNext()
      {
        int state = this.State;
        MigrationStartupService owner = this.Owner;
        try
        {
          // Any state other than 0 is a fresh start, so the scope opens once; on resume the scope
          // stored in Disposable by the first run is reused.
          if (state != 0)
            this.Disposable = ManicTime.Client.Win.Migrator.OperationScope.Start(ResourceStrings.LookupString(24684), null);
          try
          {
            ConfiguredTaskAwaitable.ConfiguredTaskAwaiter awaiter;
            if (state == 0)
            {
              awaiter = this.Awaiter;
              // The stored awaiter is reset after copying so the struct does not keep the finished
              // task alive, and State returns to -1 before GetResult can throw.
              this.Awaiter = default(ConfiguredTaskAwaitable.ConfiguredTaskAwaiter);
              state = -1;
              this.State = -1;
              // GetResult rethrows any failure of the save, which the outer catch hands to the
              // builder.
              awaiter.GetResult();
            }
            else
            {
              Finkit.ManicTime.Shared.Logging.ApplicationLog.WriteInfo(ResourceStrings.LookupString(24579));
              RecentSearches recentSearches = RecentSearchMigration.MigrateRecentSearches(owner.sourceDatabaseReader, this.Info, this.Cancellation);
              // A null result means there is nothing to save, so the step completes without
              // awaiting.
              if (recentSearches != null)
              {
                // ConfigureAwait(false) lets the continuation run without returning to the
                // captured synchronization context.
                awaiter = owner.recentSearchesDatabase.SaveAsync(recentSearches, this.Cancellation).ConfigureAwait(false).GetAwaiter();
                if (!awaiter.IsCompleted)
                {
                  state = 0;
                  this.State = 0;
                  this.Awaiter = awaiter;
                  // Returning here leaves the finally with state 0, so the scope stays open while
                  // the save is pending.
                  this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                  return;
                }
                awaiter.GetResult();
              }
            }
          }
          finally
          {
            // Dispose runs only when state is negative, meaning the step completed or threw; on
            // suspension state is 0 and the scope must survive for the resumed run.
            if (state < 0 && this.Disposable != null)
              this.Disposable.Dispose();
          }
          this.Disposable = null;
        }
        catch (Exception ex)
        {
          // -2 marks the machine finished so it is not resumed; the exception surfaces through the
          // builder's task.
          this.State = -2;
          this.Builder.SetException(ex);
          return;
        }
        this.State = -2;
        this.Builder.SetResult();
      }

      [DebuggerHidden]
      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
        // Hands the builder the heap copy of this struct, which it resumes on later awaits.
        this.Builder.SetStateMachine(stateMachine);
      }
    }

    /// <summary>
    /// Saves QuickBooks settings built from the source database; Owner and Cancellation must be set
    /// before starting, while the private fields carry the scope and the pending awaiter across a
    /// suspension.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct FinalizeStateMachine : IAsyncStateMachine
    {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public MigrationStartupService Owner;
      public CancellationToken Cancellation;
      private IDisposable disposable;
      private ConfiguredTaskAwaitable<QuickBooksSettings>.ConfiguredTaskAwaiter awaiter;

      void IAsyncStateMachine.MoveNext()
      {
        int state = this.State;
        MigrationStartupService owner = this.Owner;
        try
        {
          if (state != 0)
            this.disposable = ManicTime.Client.Win.Migrator.OperationScope.Start(ResourceStrings.LookupString(24636), null);
          try
          {
            ConfiguredTaskAwaitable<QuickBooksSettings>.ConfiguredTaskAwaiter awaiter;
            if (state == 0)
            {
              awaiter = this.awaiter;
              this.awaiter = default(ConfiguredTaskAwaitable<QuickBooksSettings>.ConfiguredTaskAwaiter);
              state = -1;
              this.State = -1;
              // The saved QuickBooksSettings returned here is discarded; only completion or
              // failure matters.
              awaiter.GetResult();
            }
            else
            {
              Finkit.ManicTime.Shared.Logging.ApplicationLog.WriteInfo("Migrating QuickBook refresh token.");
              QuickBooksSettings qbSettings = QuickBooksSettingsMapper.BuildQuickBooksSettings(owner.sourceDatabaseReader, this.Cancellation);
              // A null settings object skips the save, so the step finishes at once.
              if (qbSettings != null)
              {
                awaiter = owner.quickBooksSettingsDatabase.SaveAsync(qbSettings, this.Cancellation).ConfigureAwait(false).GetAwaiter();
                if (!awaiter.IsCompleted)
                {
                  state = 0;
                  this.State = 0;
                  this.awaiter = awaiter;
                  this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                  return;
                }
                awaiter.GetResult();
              }
            }
          }
          finally
          {
            if (state < 0 && this.disposable != null)
              this.disposable.Dispose();
          }
          this.disposable = null;
        }
        catch (Exception ex)
        {
          this.State = -2;
          this.Builder.SetException(ex);
          return;
        }
        this.State = -2;
        this.Builder.SetResult();
      }

      [DebuggerHidden]
      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
        this.Builder.SetStateMachine(stateMachine);
      }
    }

    /// <summary>
    /// Builds a new DynamicSettings, lets the owner fill it in four passes, and saves it once.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct MigrateDynamicSettingsStateMachine : IAsyncStateMachine
    {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public MigrationStartupService Owner;
      public MigrationInfo Migration;
      public CancellationToken Cancellation;
      private IDisposable disposable;
      private ConfiguredTaskAwaitable<DynamicSettings>.ConfiguredTaskAwaiter awaiter;

      void IAsyncStateMachine.MoveNext()
      {
        int state = this.State;
        MigrationStartupService owner = this.Owner;
        try
        {
          if (state != 0)
            this.disposable = ManicTime.Client.Win.Migrator.OperationScope.Start(ResourceStrings.LookupString(24820), null);
          try
          {
            ConfiguredTaskAwaitable<DynamicSettings>.ConfiguredTaskAwaiter awaiter;
            if (state != 0)
            {
              Finkit.ManicTime.Shared.Logging.ApplicationLog.WriteInfo(">>> Migration from existing version founded.");
              DynamicSettings settings = new DynamicSettings();
              // The four owner calls run in this order on the same value passed by ref, so each
              // sees what the earlier ones wrote.
              owner.MigrateSettings(this.Migration, ref settings, this.Cancellation);
              owner.ApplySourceVersion(ref settings, this.Cancellation);
              owner.ApplyTagShortcuts(ref settings, this.Cancellation);
              owner.ApplyPinnedTags(ref settings, this.Cancellation);
              awaiter = owner.settingsDatabase.SaveAsync(settings, this.Cancellation).ConfigureAwait(false).GetAwaiter();
              if (!awaiter.IsCompleted)
              {
                state = 0;
                this.State = 0;
                this.awaiter = awaiter;
                this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                return;
              }
            }
            else
            {
              awaiter = this.awaiter;
              this.awaiter = default(ConfiguredTaskAwaitable<DynamicSettings>.ConfiguredTaskAwaiter);
              state = -1;
              this.State = -1;
            }
            // Both paths meet here: the synchronous path reads a save that already completed, the
            // resumed path one that finished later.
            awaiter.GetResult();
          }
          finally
          {
            if (state < 0 && this.disposable != null)
              this.disposable.Dispose();
          }
          this.disposable = null;
        }
        catch (Exception ex)
        {
          this.State = -2;
          this.Builder.SetException(ex);
          return;
        }
        this.State = -2;
        this.Builder.SetResult();
      }

      [DebuggerHidden]
      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
        this.Builder.SetStateMachine(stateMachine);
      }
    }

    /// <summary>
    /// Two-phase step with two await points: State 0 is a pending tag source save and State 1 a
    /// pending combination save, so a resume re-enters the right loop without repeating finished
    /// work.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct MigrateTagSourcesStateMachine : IAsyncStateMachine
    {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public MigrationStartupService Owner;
      public MigrationInfo Migration;
      public CancellationToken Cancellation;
      private IDisposable disposable;
      /// <summary>
      /// Maps each source tag id to the TagSourceInstanceId its save produced; the second phase
      /// needs it complete.
      /// </summary>
      private Dictionary<int, int> idMap;
      private Tuple<int, TagSourceInstanceDocument>[] tagSources;
      /// <summary>
      /// Shared by both loops and reset to 0 between them.
      /// </summary>
      private int index;
      /// <summary>
      /// Kept in a field because it must survive a suspension between starting a save and reading
      /// its result.
      /// </summary>
      private int tagId;
      private ConfiguredTaskAwaitable<TagSourceInstanceDocument>.ConfiguredTaskAwaiter sourceAwaiter;
      private TagCombinationListDto[] combinations;
      private ConfiguredTaskAwaitable<TagCombinationListDto>.ConfiguredTaskAwaiter combinationAwaiter;

      void IAsyncStateMachine.MoveNext()
      {
        int state = this.State;
        MigrationStartupService owner = this.Owner;
        try
        {
          // Casting to uint turns negative states into large values, so the scope opens for every
          // state except 0 and 1; for example -1 becomes 4294967295, which is greater than 1.
          if ((uint) state > 1U)
            this.disposable = ManicTime.Client.Win.Migrator.OperationScope.Start(ResourceStrings.LookupString(24731), null);
          try
          {
            bool resumeSource = state == 0;
            bool resumeCombination = state == 1;
            // Only a fresh start builds the map and the source list; resumes keep the fields set
            // before suspending.
            if (!resumeSource && !resumeCombination)
            {
              Finkit.ManicTime.Shared.Logging.ApplicationLog.WriteInfo("Migrating tag source.");
              this.idMap = new Dictionary<int, int>();
              this.tagSources = TagSourceHelper.CreateTagSourceInstanceDocuments(owner.sourceDatabaseReader, this.Migration, this.Cancellation);
              this.index = 0;
            }
            // A resume at state 1 skips the first phase entirely, since every source was already
            // saved.
            if (!resumeCombination)
            {
              // resumeSource forces one pass to finish the pending save; an empty tagSources array
              // skips the loop and leaves idMap empty.
              while (resumeSource || this.index < this.tagSources.Length)
              {
                ConfiguredTaskAwaitable<TagSourceInstanceDocument>.ConfiguredTaskAwaiter awaiter;
                if (resumeSource)
                {
                  resumeSource = false;
                  awaiter = this.sourceAwaiter;
                  this.sourceAwaiter = default(ConfiguredTaskAwaitable<TagSourceInstanceDocument>.ConfiguredTaskAwaiter);
                  state = -1;
                  this.State = -1;
                }
                else
                {
                  Tuple<int, TagSourceInstanceDocument> source = this.tagSources[this.index];
                  TagSourceInstanceDocument sourceInstanceDocument = source.Item2;
                  this.tagId = source.Item1;
                  awaiter = owner.tagSourceInstanceDatabase.SaveAsync(sourceInstanceDocument, this.Cancellation).ConfigureAwait(false).GetAwaiter();
                  if (!awaiter.IsCompleted)
                  {
                    state = 0;
                    this.State = 0;
                    this.sourceAwaiter = awaiter;
                    this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                    return;
                  }
                }
                TagSourceInstanceDocument migratedDocument = awaiter.GetResult();
                // The indexer overwrites on a repeated tag id instead of throwing. For example,
                // sources (5, A) and (9, B) saved with instance ids 1 and 2 give idMap {5→1, 9→2}.
                this.idMap[this.tagId] = migratedDocument.TagSourceInstanceId;
                ++this.index;
              }
              // Released once every source is saved, since only idMap is needed from here on.
              this.tagSources = null;
              // Combination caches are built only after the loop, from the finished idMap.
              this.combinations = TagSourceHelper.CreateTagSourceInstanceCacheDocuments(owner.sourceDatabaseReader, this.idMap, this.Cancellation);
              this.index = 0;
            }
            // Combination lists are saved one at a time in array order; a failing save goes to the
            // catch, so later lists are not saved.
            while (resumeCombination || this.index < this.combinations.Length)
            {
              ConfiguredTaskAwaitable<TagCombinationListDto>.ConfiguredTaskAwaiter awaiter;
              if (resumeCombination)
              {
                resumeCombination = false;
                awaiter = this.combinationAwaiter;
                this.combinationAwaiter = default(ConfiguredTaskAwaitable<TagCombinationListDto>.ConfiguredTaskAwaiter);
                state = -1;
                this.State = -1;
              }
              else
              {
                TagCombinationListDto combinationListDto = this.combinations[this.index];
                awaiter = owner.tagCombinationListDatabase.SaveTagCombinationListAsync(combinationListDto, this.Cancellation).ConfigureAwait(false).GetAwaiter();
                if (!awaiter.IsCompleted)
                {
                  state = 1;
                  this.State = 1;
                  this.combinationAwaiter = awaiter;
                  this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                  return;
                }
              }
              awaiter.GetResult();
              ++this.index;
            }
            this.combinations = null;
            // Both collections are cleared after the last save so the finished machine holds no
            // migration data.
            this.idMap = null;
          }
          finally
          {
            if (state < 0 && this.disposable != null)
              this.disposable.Dispose();
          }
          this.disposable = null;
        }
        catch (Exception ex)
        {
          this.State = -2;
          this.Builder.SetException(ex);
          return;
        }
        this.State = -2;
        this.Builder.SetResult();
      }

      [DebuggerHidden]
      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
        this.Builder.SetStateMachine(stateMachine);
      }
    }

  /// <summary>
  /// ContainsId requires Ids to be assigned first; it reports whether a source id already has an
  /// entry in the map.
  /// </summary>
  internal sealed class ChangeLogContext
  {
    public Dictionary<int, int> Ids;

    internal bool ContainsId(int id)
    {
      return this.Ids.ContainsKey(id);
    }
  }

  internal sealed class DocumentContext
  {
    public Dictionary<int, SourceFolder> Folders;
    public Func<string, SourceFolder> FolderSelector;

    /// <summary>
    /// True only when every folder's FolderPath equals name ignoring case; an empty Folders
    /// dictionary gives true, since All has nothing to reject.
    /// </summary>
    internal bool AllFoldersMatch(string name)
    {
      var matcher = new FolderNameMatcher();
      matcher.name = name;
      return this.Folders.Values.All(matcher.MatchesFolderName);
    }

    /// <summary>
    /// Returns the first folder whose FolderPath equals key with case-sensitive ordinal comparison;
    /// First throws InvalidOperationException when none matches. Unlike AllFoldersMatch, letter
    /// case counts here.
    /// </summary>
    internal SourceFolder FindFolder(string key)
    {
      var matcher = new FolderKeyMatcher();
      matcher.key = key;
      return this.Folders.Values.First(matcher.MatchesFolderKey);
    }
  }

  internal sealed class FolderNameMatcher
  {
    /// <summary>
    /// Set before the method is used as a predicate; a null name matches only folders with a null
    /// FolderPath.
    /// </summary>
    public string name;

    internal bool MatchesFolderName(SourceFolder folder)
    {
      return string.Equals(folder.FolderPath, this.name, StringComparison.OrdinalIgnoreCase);
    }
  }

  internal sealed class FolderKeyMatcher
  {
    public string key;

    internal bool MatchesFolderKey(SourceFolder folder)
    {
      return string.Equals(folder.FolderPath, this.key, StringComparison.Ordinal);
    }
  }

  internal sealed partial class ComputerUsageContext
  {
    public Dictionary<int, SourceGroup> Groups;
    public Func<string, SourceGroup> GroupSelector;

    /// <summary>
    /// True only when every group passes filter.MatchesExpectedName with ExpectedName set to name;
    /// an empty Groups dictionary gives true.
    /// </summary>
    internal bool AllGroupsMatch(string name)
    {
      var filter = new GroupNameFilter();
      filter.ExpectedName = name;
      return this.Groups.Values.All(filter.MatchesExpectedName);
    }
  }
}
