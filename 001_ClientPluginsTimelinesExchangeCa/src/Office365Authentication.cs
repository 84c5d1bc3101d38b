/*
 * Obtains Office 365 tokens through ADAL and hands each result to the shared Office365Credentials.
 * Interactive sign-in runs against the common authority with an empty cache. The silent refresh
 * rebuilds a context from the stored authority and serialized cache. It falls back to interactive
 * sign-in when no authority is stored or when ADAL reports one of two error codes.
 */
using System;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365Authentication
    {
        private readonly Office365Credentials globalCredentials;

        public Office365Authentication(Office365Credentials globalCredentials)
        {
            this.globalCredentials = globalCredentials;
        }

        public async Task AuthenticateAsync()
        {
            var platformParameters = new PlatformParameters(PromptBehavior.RefreshSession);
            // A new empty TokenCache is used here, so any cached state has to be carried forward
            // through SetGlobalCredentials.
            var authenticationContext = new AuthenticationContext("https://login.microsoftonline.com/common", new TokenCache());

            var result = await authenticationContext.AcquireTokenAsync("https://outlook.office365.com",
                "YOUR_CLIENT_ID", new Uri("urn:ietf:wg:oauth:2.0:oob"),
                platformParameters)
                .ConfigureAwait(false);

            globalCredentials.SetGlobalCredentials(authenticationContext, result);
        }

        public async Task RefreshTokenSilentlyAsync()
        {
            try
            {
                // With no stored authority, interactive sign-in runs first, and the silent request
                // below then proceeds with whatever that call stored.
                if (globalCredentials.Authority == null)
                {
                    await AuthenticateAsync().ConfigureAwait(false);
                }

                var tokenCache = new TokenCache(globalCredentials.SerializedTokenCache);
                var authenticationContext = new AuthenticationContext(globalCredentials.Authority, tokenCache);
                var result = await authenticationContext.AcquireTokenSilentAsync("https://outlook.office365.com",
                    "YOUR_CLIENT_ID")
                    .ConfigureAwait(false);

                globalCredentials.SetGlobalCredentials(authenticationContext, result);
            }
            catch (AdalException e)
            {
                // For these two codes the interactive flow replaces the silent one; if it also
                // fails, its exception leaves the catch block unlogged.
                if (e.ErrorCode == "temporarily_unavailable" || e.ErrorCode == "user_interaction_required")
                {
                    await AuthenticateAsync().ConfigureAwait(false);
                    return;
                }

                // Other ADAL errors are logged, then rethrown with a bare throw so the original
                // stack trace is preserved.
                ExceptionLogger.LogException(e);
                throw;
            }
        }
    }
}
