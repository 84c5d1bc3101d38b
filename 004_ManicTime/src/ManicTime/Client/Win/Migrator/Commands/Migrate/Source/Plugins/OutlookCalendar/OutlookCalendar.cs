/*
 * Describes one Outlook calendar by its name, its colour as an int and its Outlook id.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar
{
    using System;

    [Serializable]
    public class OutlookCalendar
    {
        public string Name { get; set; }
        
        public int Color { get; set; }
        
        public string OutlookCalendarId { get; set; }
    }
}
