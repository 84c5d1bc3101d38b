namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class AuthenticationConstants
    {
        /// <summary>
        /// The Client ID is used by the application to uniquely identify itself to Azure AD.
        /// </summary>
        public const string ClientId = "<CLIENT_ID>";

        /// <summary>
        /// The Reply URI is where Azure AD will return the tokens used by the application to access the Exchange Online service.
        /// </summary>
        public const string ReplyUri = "https://login.microsoftonline.com/common/oauth2/nativeclient";

        /// <summary>
        /// The Graph Resource ID is used by the application to request authorization to the Graph API.
        /// </summary>
        public const string GraphResource = "https://graph.microsoft.com/";
    }
}
