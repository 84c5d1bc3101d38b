using Finkit.ManicTime.Plugins.Timelines;
using System;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarTimeline : Timeline
    {
        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }

        public System.Collections.Generic.List<OutlookCalendar> OutlookCalendars
        {
            get { return GetPropertyValueOrDefault<System.Collections.Generic.List<OutlookCalendar>>(nameof(OutlookCalendars)) ?? (OutlookCalendars = new System.Collections.Generic.List<OutlookCalendar>()); }
            set
            {
                Properties[nameof(OutlookCalendars)] = value;
            }
        }

        public bool UseCategories
        {
            get { return GetPropertyValueOrDefault<bool?>(nameof(UseCategories)) ?? (bool)(UseCategories = true); }
            set
            {
                Properties[nameof(UseCategories)] = value;
            }
        }
    }
}
