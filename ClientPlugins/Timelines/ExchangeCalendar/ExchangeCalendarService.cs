/*
 * Builds a WCF client for an Exchange web service, using HTTPS transport security with basic
 * authentication from the caller's credentials, and requests the calendar items between two times
 * in a single call.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Finkit.ManicTime.Client.Exchange365WebService;

namespace ClientPlugins.Timelines.ExchangeCalendar {
	public class ExchangeCalendarService {
		///<returns>Set of calendar items in given datetime range.</returns>
		public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to) {
			var url = new Uri("https://owa.example/EWS/Exchange.asmx");
			var binding = new BasicHttpBinding();
			// Transport mode requires an HTTPS endpoint, so the Basic credentials travel inside
			// the encrypted channel.
			binding.Security.Mode = BasicHttpSecurityMode.Transport;
			binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
			var endpointAddress = new EndpointAddress(url);
			var proxy = new ExchangeServicePortTypeClient(binding, endpointAddress);
			proxy.ChannelFactory.Credentials.UserName.UserName = username;
			proxy.ChannelFactory.Credentials.UserName.Password = password;
			var request = new CalendarViewType();
			request.StartDate = from;
			request.EndDate = to;
			// Caps the reply at 2048 items. The Specified flag must also be set, or the serializer
			// leaves the limit out of the request.
			request.MaxEntriesReturned = 2048;
			request.MaxEntriesReturnedSpecified = true;
			return proxy.ExportCalendarItemsView(request);
		}
	}
}
