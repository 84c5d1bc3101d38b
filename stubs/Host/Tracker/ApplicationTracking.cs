// Stand-in for the host's document-tracking types that plug-ins implement and return.
using System;

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public interface IDocumentRetreiver
    {
        DocumentInfo GetDocument(ApplicationInfo application);
    }

    public class ApplicationInfo
    {
        public string ProcessName { get; set; }

        public string Name { get; set; }

        public string WindowTitle { get; set; }

        public IntPtr WindowHandle { get; set; }
    }

    public class DocumentInfo
    {
        public string DocumentName { get; set; }

        public string DocumentGroupName { get; set; }

        public string DocumentType { get; set; }

        public string Title { get; set; }

        public string ExecutablePath { get; set; }

        public void SetName(string name) => DocumentName = name;

        public void SetExecutablePath(string path) => ExecutablePath = path;

        public void SetDocumentType(string type) => DocumentType = type;
    }

    public enum DocumentCacheOption
    {
        OneForAll,
        SingleApplicationInstanceOnly
    }

    /// <summary>Tells the host how to cache a retriever's documents and in which order to ask it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public DocumentCacheOption DocumentCacheOption { get; set; }

        public int CallOrder { get; set; }
    }

    /// <summary>A document remembered for the application window it was found for.</summary>
    public class DocumentCache
    {
        private readonly ApplicationInfo _applicationInfo;

        public DocumentInfo DocumentInfo { get; }

        public DocumentCacheOption CacheOption { get; }

        public bool IsValid => DocumentInfo != null;

        public DocumentCache(ApplicationInfo applicationInfo, DocumentInfo documentInfo, DocumentCacheOption cacheOption)
        {
            _applicationInfo = applicationInfo;
            DocumentInfo = documentInfo;
            CacheOption = cacheOption;
        }

        public bool IsSameApplication(ApplicationInfo applicationInfo)
        {
            return string.Equals(applicationInfo.ProcessName, _applicationInfo.ProcessName, StringComparison.OrdinalIgnoreCase)
                && applicationInfo.WindowTitle == _applicationInfo.WindowTitle;
        }
    }

    public class ActiveProcess
    {
        public string ProcessName { get; set; }
    }

    public enum ApplicationStatus
    {
        Normal,
        Private
    }

    public interface IApplicationStatusProvider
    {
        ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle);
    }
}
