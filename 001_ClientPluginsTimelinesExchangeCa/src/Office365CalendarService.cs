/*
 * Fetches Office 365 calendar events for a time range from the Microsoft Graph calendarview
 * endpoint. GetCalendarItems first calls ReestablishAuthentication, which renews the shared
 * credentials when the token is about to expire. Renewal is either a full authentication or a
 * silent refresh. When a timeline is passed, the renewed credentials are then copied onto it and
 * saved through the message client. The request itself reads its bearer token from the same shared
 * credentials object after that step.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar
{
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;
    using Finkit.ManicTime.Client.Timelines.Messaging;
    using Finkit.ManicTime.Plugins.Timelines;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class Office365CalendarService
    {
        private readonly Office365Authentication _authentication;
        private readonly Office365Credentials _globalCredentials;
        private readonly TimelinesMessageClient _timelinesMessageClient;

        public Office365CalendarService(Office365Credentials globalCredentials, Office365Authentication authentication,
            TimelinesMessageClient timelinesMessageClient)
        {
            _globalCredentials = globalCredentials;
            _authentication = authentication;
            _timelinesMessageClient = timelinesMessageClient;
        }

        public async Task<Office365CalendarItem[]> GetCalendarItems(DateTime from, DateTime to,
            ExchangeCalendarTimeline timeline = null)
        {
            // This must finish before the request is built, because the Authorization header reads
            // the token from _globalCredentials afterwards.
            await ReestablishAuthentication(timeline).ConfigureAwait(false);

            // Both bounds are converted to UTC, formatted in sortable form and given a Z suffix;
            // for example, local 14:30 at UTC+2 is sent as 12:30:00Z.
            var requestString = $"https://graph.microsoft.com/v1.0/me/calendarview?startDateTime={from.ToUniversalTime():s}Z&endDateTime={to.ToUniversalTime():s}Z";

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(ResourceStrings.LookupString(20094)));
                httpClient.DefaultRequestHeaders.Add(ResourceStrings.LookupString(20073), ResourceStrings.LookupString(20055));
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _globalCredentials.AccessToken);
                var response = await httpClient.GetAsync(requestString).ConfigureAwait(false);
                // The body is read before the status check so that a failure message can include
                // the server's reply.
                var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw new Exception($"Request for Office 365 events failed: {response.ReasonPhrase} {responseString}");
                // Only the array under one property of the JSON root is kept and deserialized into
                // calendar items.
                var items = JObject.Parse(responseString)[ResourceStrings.LookupString(20272)].ToString();
                return JsonConvert.DeserializeObject<Office365CalendarItem[]>(items, Office365CalendarItemConverter.Settings);
            }
        }

        private async Task ReestablishAuthentication(ExchangeCalendarTimeline timeline)
        {
            var refreshMargin = TimeSpan.FromMinutes(ResourceValues.GetDouble(0));
            // The comparison is negated, so this returns early while the token stays valid beyond
            // now plus the margin, and renews only when expiry falls inside that window.
            if (!(_globalCredentials.ValidUntilUtc < DateTimeOffset.UtcNow.Add(refreshMargin)))
                return;

            // A silent refresh needs both the token cache and the authority; if either is missing,
            // full authentication is used instead.
            if (_globalCredentials.SerializedTokenCache == null || _globalCredentials.Authority == null)
            {
                await _authentication.AuthenticateAsync().ConfigureAwait(false);
            }
            else
            {
                await _authentication.RefreshTokenSilentlyAsync().ConfigureAwait(false);
            }
            if (timeline != null)
                SaveAccountForTimeline(timeline);
        }

        private void SaveAccountForTimeline(ExchangeCalendarTimeline timeline)
        {
            timeline.AccessToken = _globalCredentials.AccessToken;
            timeline.ValidUntilUtc = _globalCredentials.ValidUntilUtc.ToString();
            // The cache bytes are widened to ints for storage on the timeline;
            // SetGlobalCredentialsFromTimelineOptions narrows them back.
            timeline.SerializedTokenCache = _globalCredentials.SerializedTokenCache.Select(b => (int)b).ToArray();
            timeline.Authority = _globalCredentials.Authority;
            // This blocks on the asynchronous update, and the returned version is copied back so
            // the in-memory timeline matches the stored one.
            Timeline updatedTimeline = _timelinesMessageClient.UpdateTimelineAsync(timeline, CancellationToken.None).Result;
            timeline.Version = updatedTimeline.Version;
        }
    }
}
