/*
 * Fetches calendar items in a date range from an Exchange web service. Each call builds a new SOAP
 * client over HTTPS with basic authentication and makes one calendar view request capped at a
 * fixed entry count.
 */
using Oblatix.ManicTime.Client.Exchange365WebService;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
    public class ExchangeCalendarService
    {
        public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
        {
            var url = new Uri("https://webmail.sample-company.example/ews/Exchange.asmx");
            var binding = new BasicHttpBinding();
            // Transport mode means the endpoint must use HTTPS, so the basic credentials travel
            // inside TLS.
            binding.Security.Mode = BasicHttpSecurityMode.Transport;
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
            var address = new EndpointAddress(url);
            var exchangeClient = new ExchangeServicePortTypeClient(binding, address);
            exchangeClient.ClientCredentials.UserName.UserName = username;
            exchangeClient.ClientCredentials.UserName.Password = password;

            var calendarViewType = new CalendarViewType();
            calendarViewType.StartDate = from;
            calendarViewType.EndDate = to;
            // The server returns at most 2048 entries for the range, as in ExchangeCalendarService.
            calendarViewType.MaxEntriesReturned = 2048;
            // Without this flag the generated proxy leaves the cap out of the request.
            calendarViewType.MaxEntriesReturnedSpecified = true;

            // Nothing here catches service errors, so they reach the caller.
            return exchangeClient.GetCalendarItems(calendarViewType);
        }
    }
}
