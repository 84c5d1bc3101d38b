namespace ClientPlugins.Timelines.ExchangeCalendar
{
    using System;
    using System.Globalization;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>A calendar event read from Office 365.</summary>
    public class Office365CalendarItem
    {
        public string Subject { get; set; }

        public string Location { get; set; }

        public string[] Attendees { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public bool IsAllDay { get; set; }
    }

    /// <summary>Reads an Office 365 event: its location and attendees by name, its times in their time zone (UTC).</summary>
    public class Office365CalendarItemConverter : JsonConverter<Office365CalendarItem>
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Converters = { new Office365CalendarItemConverter() }
        };

        public override bool CanWrite => false;

        public override Office365CalendarItem ReadJson(JsonReader reader, Type objectType, Office365CalendarItem existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var item = JObject.Load(reader);
            return new Office365CalendarItem
            {
                Subject = (string)item["subject"],
                Location = (string)item["location"]?["displayName"],
                Attendees = item["attendees"]?.Select(a => (string)a["emailAddress"]?["name"]).ToArray(),
                Start = ReadTime(item["start"]),
                End = ReadTime(item["end"]),
                IsAllDay = (bool?)item["isAllDay"] ?? false
            };
        }

        public override void WriteJson(JsonWriter writer, Office365CalendarItem value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        private static DateTime ReadTime(JToken time)
        {
            return DateTime.SpecifyKind(
                DateTime.Parse((string)time["dateTime"], CultureInfo.InvariantCulture, DateTimeStyles.None),
                DateTimeKind.Utc);
        }
    }
}
