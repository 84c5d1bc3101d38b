/*
 * Wires up the custom title plugin when the host constructs it. It builds a title retriever from
 * the plug-in's data folder and a recent-file lookup, and registers it with the host as the
 * document retriever. It then moves the rules file from the path stored in the global settings to
 * the retriever's own path, and writes default text there if no file exists yet. Finally it
 * subscribes to settings so the recent-file lookup's IsEnabled flag follows the
 * UseJumpListRecentFile setting; Dispose ends that subscription and disposes the retriever.
 */
using System;
using System.Diagnostics;
using System.IO;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle
{
  [Plugin]
  public class PluginRegistrator : IDisposable
  {
    private readonly IDisposable _applicationSettingsSubscription;
    private readonly CustomTitleRetreiver _customTitleRetreiver;
    /// <summary>
    /// Kept as a field so the settings handler can toggle it later; the same instance is handed to
    /// the retriever.
    /// </summary>
    private readonly JumpListRecentFileRetriever _jumpListRetriever = new JumpListRecentFileRetriever();

    public PluginRegistrator(
      GlobalAppSettings appSettings,
      IServiceRegistry serviceRegistry,
      PluginContext pluginContext)
    {
      var settings = appSettings.Snapshot;

      _customTitleRetreiver = new CustomTitleRetreiver(
        pluginContext.DataDirectory,
        pluginContext.DataDirectory,
        _jumpListRetriever);

      serviceRegistry.RegisterInstance<IDocumentRetreiver>(_customTitleRetreiver);

      // The move runs before the existence check, so a moved file is kept and default text is
      // written only when neither step left a file behind.
      MoveCustomTitleFile(
        SettingValueReader.GetString(settings.Values, AppSettingsKeyMap.Global.CustomTitleFile),
        _customTitleRetreiver.FilePath);

      EnsureCustomTitleFileExists(_customTitleRetreiver.FilePath);

      _applicationSettingsSubscription = appSettings.SafeSubscribe(GlobalAppSettingsChanged);

      // Applying the current snapshot directly sets IsEnabled at startup instead of waiting for a
      // settings change.
      GlobalAppSettingsChanged(settings);
    }

    private void GlobalAppSettingsChanged(IGlobalAppSettingsSnapshot settings)
    {
      var useJumpListRecentFile = settings.Get<bool?>(AppSettingsKeyMap.Global.UseJumpListRecentFile);

      // A missing setting (null) leaves the recent-file lookup disabled.
      _jumpListRetriever.SetIsEnabled(useJumpListRecentFile.GetValueOrDefault());
    }

    private void MoveCustomTitleFile(string oldFile, string newFile)
    {
      try
      {
        if (!PathValidator.FileExists(oldFile))
        {
          return;
        }

        // An old file that still holds only the default resource text has nothing worth keeping,
        // so it is deleted rather than moved.
        if (string.Equals(File.ReadAllText(oldFile), Resource.DefaultRulesFileText))
        {
          File.Delete(oldFile);

          return;
        }

        // When both files exist, the old file replaces the new one only if the new one still holds
        // the default text; otherwise the new file wins and the old file stays where it is.
        if (PathValidator.FileExists(newFile))
        {
          if (string.Equals(File.ReadAllText(newFile), Resource.DefaultRulesFileText))
          {
            File.Delete(newFile);

            File.Move(oldFile, newFile);
          }

          return;
        }

        EnsureDirectoryExists(newFile);

        File.Move(oldFile, newFile);
      }
      catch (Exception ex)
      {
        // Failures are logged and swallowed, so a file problem does not stop the constructor from
        // finishing.
        ex.LogForDebug();
      }
    }

    private void EnsureCustomTitleFileExists(string file)
    {
      try
      {
        if (PathValidator.FileExists(file))
        {
          return;
        }

        EnsureDirectoryExists(file);

        File.WriteAllText(file, Resource.DefaultRulesFileText);

        Trace.TraceInformation("Created custom title file {0}", file);
      }
      catch (Exception ex)
      {
        ex.LogForDebug();
      }
    }

    private static void EnsureDirectoryExists(string file)
    {
      var directory = TitleParser.GetDirectory(file);

      if (directory == null)
      {
        return;
      }

      if (!Directory.Exists(directory))
      {
        Directory.CreateDirectory(directory);
      }
    }

    public void Dispose()
    {
      _applicationSettingsSubscription?.Dispose();

      _customTitleRetreiver.Dispose();
    }
  }
}
