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

        public string WindowTitle { get; set; }
    }

    public class DocumentInfo
    {
        public string DocumentName { get; set; }

        public string DocumentGroupName { get; set; }

        public string DocumentType { get; set; }

        public string Title { get; set; }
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
