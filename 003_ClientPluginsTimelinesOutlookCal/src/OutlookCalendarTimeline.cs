/*
 * Timeline whose import settings live in the base Properties dictionary: the list of calendars to
 * read and whether activities are grouped by Outlook category. Both getters store their default on
 * first read, so the value is present in Properties afterwards.
 */
using Finkit.ManicTime.Plugins.Timelines;
using System;
using System.Collections.Generic;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarTimeline : Timeline
    {
        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }

        public List<OutlookCalendar> OutlookCalendars
        {
            // When absent, an empty list is stored and that same instance is returned, so items
            // added to it end up in Properties.
            get { return GetPropertyValueOrDefault<List<OutlookCalendar>>(nameof(OutlookCalendars)) ?? (OutlookCalendars = new List<OutlookCalendar>()); }
            set
            {
                Properties[nameof(OutlookCalendars)] = value;
            }
        }

        public bool UseCategories
        {
            // Grouping by category defaults to true, and that default is written back into
            // Properties.
            get { return GetPropertyValueOrDefault<bool?>(nameof(UseCategories)) ?? (UseCategories = true); }
            set
            {
                Properties[nameof(UseCategories)] = value;
            }
        }
    }
}
