/*
 * Holds the Office 365 token state: expiry, access token, account email, authority and serialized
 * token cache. It is filled either from an ADAL authentication result or from values saved on a
 * timeline. Loading from a timeline reverses the way Office365CalendarService stores them.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar
{
    using System;
    using System.Linq;
    using Microsoft.IdentityModel.Clients.ActiveDirectory;

    public class Office365Credentials
    {
        internal DateTimeOffset ValidUntilUtc { get; private set; }
        internal string AccessToken { get; private set; }
        internal string Email { get; private set; }
        internal string Authority { get; private set; }
        internal byte[] SerializedTokenCache { get; private set; }

        public Office365Credentials(DateTimeOffset validUntilUtc, string accessToken, string email,
                                    string authority, byte[] serializedTokenCache)
        {
            ValidUntilUtc = validUntilUtc;
            AccessToken = accessToken;
            Email = email;
            Authority = authority;
            SerializedTokenCache = serializedTokenCache;
        }

        public Office365Credentials()
        {}

        public void SetGlobalCredentials(AuthenticationContext authContext, AuthenticationResult authResult)
        {
            // ExpiresOn is converted to UTC so that later comparisons against
            // DateTimeOffset.UtcNow line up.
            ValidUntilUtc = authResult.ExpiresOn.ToUniversalTime();
            AccessToken = authResult.AccessToken;
            Email = authResult.UserInfo.DisplayableId;
            Authority = authResult.Authority;
            // Serializing the context's token cache captures it as bytes so it can be stored on a
            // timeline.
            SerializedTokenCache = authContext.TokenCache.Serialize();
        }

        public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
        {
            try
            {
                ValidUntilUtc = DateTimeOffset.Parse(timeline.ValidUntilUtc);
            }
            catch (FormatException)
            {
                // An unparsable expiry becomes MinValue, which is earlier than any renewal
                // threshold, so the next GetCalendarItems call re-authenticates.
                ValidUntilUtc = DateTimeOffset.MinValue;
            }
            AccessToken = timeline.AccessToken;
            Authority = timeline.Authority;
            // Each stored int is narrowed back to a byte. Email is not restored from the timeline.
            SerializedTokenCache = timeline.SerializedTokenCache.Select(a => (byte)a).ToArray();
        }
    }
}
