// The client of the Exchange web service: one call that reads the calendar items of a date range.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace Finkit.ManicTime.Client.Exchange365WebService
{
    internal static class ExchangeNamespaces
    {
        public const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";

        public const string Types = "http://schemas.microsoft.com/exchange/services/2006/types";
    }

    [ServiceContract(Namespace = ExchangeNamespaces.Messages)]
    public interface ExchangeServicePortType
    {
        [OperationContract(Action = ExchangeNamespaces.Messages + "/GetCalendarItems")]
        [XmlSerializerFormat]
        CalendarItemType[] GetCalendarItems(CalendarViewType calendarView);
    }

    public class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>, ExchangeServicePortType
    {
        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public CalendarItemType[] GetCalendarItems(CalendarViewType calendarView)
        {
            return Channel.GetCalendarItems(calendarView);
        }
    }

    [XmlType(Namespace = ExchangeNamespaces.Types)]
    public class CalendarViewType
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public int MaxEntriesReturned { get; set; }

        [XmlIgnore]
        public bool MaxEntriesReturnedSpecified { get; set; }
    }

    [XmlType(Namespace = ExchangeNamespaces.Types)]
    public class CalendarItemType
    {
        public string Subject { get; set; }

        public string Location { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public bool IsAllDayEvent { get; set; }

        [XmlArrayItem("Attendee")]
        public string[] RequiredAttendees { get; set; }
    }
}
