/*
 * Authorizes read-only calendar access for each timeline key, then turns the service's calendars
 * and events into coloured groups for a timeline and into rows for a setup wizard. Every public
 * call goes through GetCredentialsAsync, whose tokens persist in a file store. Each call then
 * builds a fresh CalendarService for its requests. The calendar colour palette is fetched into a
 * shared field and reused by every conversion, so it must be loaded before calendar colours are
 * resolved; GetCalendarEvents and GetCalendarList load it when missing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarService
    {
        private readonly FileDataStore store;
        private readonly string clientId;
        private readonly string clientSecret;

        /// <summary>
        /// Null until GetColors or the setter fills it. Its key is a colour id, and each entry's
        /// Background is a hex string.
        /// </summary>
        private IDictionary<string, ColorDefinition> colors;

        public IDictionary<string, ColorDefinition> CalendarColors
        {
            get
            {
                return colors;
            }
            set
            {
                colors = value;
            }
        }

        public GoogleCalendarService(string keyPath)
        {
            Debug.Assert(keyPath != null);

            clientId = "YOUR_CLIENT_ID.apps.googleusercontent.com";
            clientSecret = "YOUR_CLIENT_SECRET";

            // The true argument makes keyPath a full folder path rather than one under the user's
            // application data folder. Tokens for every timeline key are kept there.
            store = new FileDataStore(keyPath, true);
            Debug.Assert(store != null);
        }

        public async Task GetColors(string timelineKey)
        {
            Debug.Assert(timelineKey != null);

            UserCredential credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);

            var service = new CalendarService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = credential,
                ApplicationName = "Manictime Google Calendar plugin",
                BaseUri = Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URI")
            });

            // Replaces the cached palette with the calendar part of the colour definitions only.
            var palette = await service.Colors.Get().ExecuteAsync();
            CalendarColors = palette.Calendar;
        }

        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            try
            {
                ClientSecrets secrets = new ClientSecrets
                {
                    ClientId = clientId,
                    ClientSecret = clientSecret
                };
                string[] scopes = new string[] { CalendarService.Scope.CalendarReadonly };

                // Looks up a stored token under timelineKey. If none exists, the broker runs the
                // interactive browser sign-in and saves the result, so later calls with the same
                // key reuse it.
                return await GoogleWebAuthorizationBroker.AuthorizeAsync(secrets, scopes, timelineKey, cancellationToken, store);
            }
            catch (ArgumentException)
            {
                // Any ArgumentException from the broker reaches callers as this
                // InvalidOperationException, without the original as inner exception.
                throw new InvalidOperationException("Key has already been authorized");
            }
        }

        /// <summary>
        /// Returns one group per selected calendar, in calendar-list order. Each group holds that
        /// calendar's events between from and to, coloured by its palette background.
        /// </summary>
        public async Task<CalendarGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
        {
            Debug.Assert(timelineKey != null);
            Debug.Assert(from <= to);

            // Loading the palette authorizes once inside GetColors and again below, both against
            // the same stored token.
            if (colors == null)
                await GetColors(timelineKey);

            UserCredential credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);

            var service = new CalendarService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = credential,
                ApplicationName = "Manictime Google Calendar plugin",
                BaseUri = Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URI")
            });

            var calendarList = await service.CalendarList.List().ExecuteAsync();

            // A null calendarIds keeps every calendar, while an empty array keeps none and gives
            // an empty result.
            var calendarsToProcess = calendarList.Items
                .Where(listEntry => calendarIds == null || calendarIds.Contains(listEntry.Id));
            var groups = new List<CalendarGroup>();

            foreach (var selectedCalendar in calendarsToProcess)
            {
                // Calendars are queried one after another, each request awaited before the next
                // starts.
                var events = await GetCalendarEvents(service, selectedCalendar.Id, from, to);
                var groupForCalendar = new CalendarGroup
                {
                    Id = selectedCalendar.Id,
                    Title = selectedCalendar.Description,
                    Color = ConvertColor(colors[selectedCalendar.ColorId].Background),
                    CalendarEvents = events.Items.Select(CalendarEvent.FromGoogleEvent).ToArray()
                };

                groups.Add(groupForCalendar);
            }

            return groups.ToArray();
        }

        /// <summary>
        /// Sends a single list request on a service the caller already authorized, so no
        /// credentials are fetched here.
        /// </summary>
        public async Task<Events> GetCalendarEvents(CalendarService service, string calendarId, DateTime from, DateTime to)
        {
            EventsResource.ListRequest eventsRequest = service.Events.List(calendarId);
            eventsRequest.TimeMin = from;
            eventsRequest.TimeMax = to;
            // Expands recurring events into separate instances, so a weekly meeting over a
            // two-week range yields two items.
            eventsRequest.SingleEvents = true;

            return await eventsRequest.ExecuteAsync();
        }

        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
            UserCredential credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            // Returns null rather than an empty array when no credential or list comes back.
            if (credential == null)
                return null;

            var service = new CalendarService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = credential,
                ApplicationName = "Manictime Google Calendar plugin",
                BaseUri = Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URI")
            });

            var list = await service.CalendarList.List().ExecuteAsync();
            if (list == null)
                return null;

            // Every calendar becomes an enabled row. The conversion reads the cached palette.
            if (colors == null)
                await GetColors(timelineKey);

            return list.Items.Select(ConvertListItemForWizard).ToArray();
        }

        private int ConvertColor(string googleColor)
        {
            // For "#ff0000", FromHtml gives A 255, R 255, G 0, B 0, which becomes the same opaque
            // colour as an ARGB number.
            return System.Drawing.ColorTranslator.FromHtml(googleColor).ToArgb();
        }

        private GoogleCalendarListItem ConvertListItemForWizard(CalendarListEntry googleListItem)
        {
            return new GoogleCalendarListItem
            {
                Enabled = true,
                Name = googleListItem.Id,
                Description = googleListItem.Description,
                Color = ConvertColor(colors[googleListItem.ColorId].Background)
            };
        }
    }
}
