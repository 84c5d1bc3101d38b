/*
 * Holds Outlook Calendar plugin data: a list of calendars and a category setting.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class OutlookCalendarTextData
    {
        public List<OutlookCalendar> OutlookCalendars { get; set; }
        
        /// <summary>
        /// The nullable bool lets "not set" be kept apart from false.
        /// </summary>
        public bool? UseCategories { get; set; }
    }
}
