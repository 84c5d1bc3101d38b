/*
 * Exposes Exchange calendar connection settings as typed properties stored in the base Timeline's
 * keyed property bag.
 */
using System;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarTimeline : Timeline
    {
        /// <summary>
        /// When unset, the getter returns the type's default, for example 0 for Color and null for
        /// the strings and the array.
        /// </summary>
        public int Color
        {
            get { return GetPropertyValueOrDefault<int>("Color"); }
            set { SetPropertyValue("Color", value); }
        }

        public string AccessToken
        {
            get { return GetPropertyValueOrDefault<string>("AccessToken"); }
            set { SetPropertyValue("AccessToken", value); }
        }

        public int[] SerializedTokenCache
        {
            get { return GetPropertyValueOrDefault<int[]>("SerializedTokenCache"); }
            set { SetPropertyValue("SerializedTokenCache", value); }
        }

        /// <summary>
        /// The stored key is "ValidUntilDate", not the property name, and the value is kept as a
        /// string, so any code reading the raw bag must use that key and parse the text itself.
        /// </summary>
        public string ValidUntilUtc
        {
            get { return GetPropertyValueOrDefault<string>("ValidUntilDate"); }
            set { SetPropertyValue("ValidUntilDate", value); }
        }

        public string Authority
        {
            get { return GetPropertyValueOrDefault<string>("Authority"); }
            set { SetPropertyValue("Authority", value); }
        }

        public string Email
        {
            get { return GetPropertyValueOrDefault<string>("Email"); }
            set { SetPropertyValue("Email", value); }
        }

        public string ExchangeCalendarId
        {
            get { return GetPropertyValueOrDefault<string>("ExchangeCalendarId"); }
            set { SetPropertyValue("ExchangeCalendarId", value); }
        }

        public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
