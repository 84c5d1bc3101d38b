/*
 * Queries an Exchange Web Services endpoint for calendar items between two dates, authenticating
 * with HTTP Basic credentials over HTTPS. The endpoint comes from the EXCHANGE_SERVICE_ADDRESS
 * environment variable, or a fixed Office 365 address when that is unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Finkit.ManicTime.Client.Exchange365WebService;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
    public class ExcangeCalendarService
    {
        /// <summary>
        /// It fetches meetings from start date to end date.
        /// </summary>
        public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
        {
            Uri remoteAddress = new Uri(Environment.GetEnvironmentVariable("EXCHANGE_SERVICE_ADDRESS") ?? "https://outlook.office365.com/EWS/Exchange.asmx");

            BasicHttpBinding myBinding = new BasicHttpBinding();
            // Transport security means HTTPS, and the Basic credential type makes WCF send the
            // username and password set below in the HTTP header.
            myBinding.Security.Mode = BasicHttpSecurityMode.Transport;
            myBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;

            EndpointAddress myEndpoint = new EndpointAddress(remoteAddress);
            ExchangeServicePortTypeClient service = new ExchangeServicePortTypeClient(myBinding, myEndpoint);

            service.ClientCredentials.UserName.UserName = username;
            service.ClientCredentials.UserName.Password = password;

            var calendarView = new CalendarViewType();
            calendarView.StartDate = from;
            calendarView.EndDate = to;
            calendarView.MaxEntriesReturned = -1;
            // The Specified flag must be true, or the XML serializer omits MaxEntriesReturned from
            // the request.
            calendarView.MaxEntriesReturnedSpecified = true;

            try
            {
                var calendarItems = service.GetCalendarItems(calendarView);
                // Close only after a successful call; the channel is not reused.
                service.Close();
                return calendarItems;
            }
            catch
            {
                // Abort, not Close, because closing a faulted channel can itself throw; then
                // rethrow the original exception unchanged.
                service.Abort();
                throw;
            }
        }
    }
}
