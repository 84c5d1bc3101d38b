/*
 * Adds named settings to a Timeline: a group color, a list of calendars to show, a user id and an
 * account email. Each property reads and writes its value through the base class's property store
 * under a string key.
 */
using System;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarTimeline : Timeline
    {
        public int GroupColor
        {
            // The getter and setter must use the same key string, or stored values will not be
            // read back.
            get => GetPropertyValueOrDefault<int>("GroupColor");
            set => SetPropertyValue("GroupColor", value);
        }

        public string[] CalendarsToShow
        {
            get => GetPropertyValueOrDefault<string[]>("CalendarsToShow");
            set => SetPropertyValue("CalendarsToShow", value);
        }

        /// <summary>
        /// The hex literal exceeds int.MaxValue, so unchecked keeps the same 32-bit pattern as a
        /// negative int.
        /// </summary>
        public const int DefaultColorArgb = unchecked((int)0xFF3F6FB5);

        public string UserId
        {
            get => GetPropertyValueOrDefault<string>("UserId");
            set => SetPropertyValue("UserId", value);
        }

        public string AccountEmail
        {
            get => GetPropertyValueOrDefault<string>("AccountEmail");
            set => SetPropertyValue("AccountEmail", value);
        }

        public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName) { }
    }
}
