/*
 * Remembers at most one document for one application window, plus a retry counter for recent-file
 * lookups. A lookup returns the cached document only while the entry matches the given window. Any
 * mismatch clears the entry and resets the counter. Each counted retry also drops the entry, so
 * the next lookup misses until Cache is called again.
 */
using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle
{
  public class RecentFileCache
  {
    private DocumentCacheEntry _cacheItem;
    public int _retryCount = 0;

    public void Cache(ApplicationInfo applicationInfo, DocumentInfo documentInfo)
    {
      _cacheItem = new DocumentCacheEntry(applicationInfo, documentInfo, DocumentCacheOption.SingleApplicationInstanceOnly);
    }

    public DocumentInfo GetOrClearFromCache(ApplicationInfo applicationInfo)
    {
      var cacheItem = _cacheItem;

      if (cacheItem == null)
      {
        return null;
      }

      if (_cacheItem.MatchesApplication(applicationInfo))
      {
        return cacheItem.DocumentInfo;
      }

      _cacheItem = null;

      _retryCount = 0;

      return null;
    }

    /// <summary>
    /// With incrementCounter false the count is only read. Because the check is greater than 5, the
    /// sixth counted retry is the first to report exceeded.
    /// </summary>
    public bool CheckJumpListFileRetryExceeded(bool incrementCounter = true)
    {
      if (incrementCounter)
      {
        _retryCount += 1;

        _cacheItem = null;
      }

      return _retryCount > 5;
    }

    internal class DocumentCacheEntry : DocumentCache
    {
      public IntPtr Handle { get; set; }

      public DocumentCacheEntry(ApplicationInfo applicationInfo, DocumentInfo documentInfo, DocumentCacheOption cacheOption)
        : base(applicationInfo, documentInfo, cacheOption)
      {
        Handle = applicationInfo.WindowHandle;
      }

      /// <summary>
      /// Checks run in order: the base entry's validity, then the stored window handle, then the
      /// base class's same-application comparison.
      /// </summary>
      public bool MatchesApplication(ApplicationInfo applicationInfo)
      {
        if (!IsValid)
        {
          return false;
        }

        var handle = applicationInfo.WindowHandle;

        if (!handle.Equals(Handle))
        {
          return false;
        }

        return IsSameApplication(applicationInfo);
      }
    }
  }
}
