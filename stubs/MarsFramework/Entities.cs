// Stand-in for the host framework's entity library (Obvifen.MMS.Entities) that the host loads
// beside these services: the data contracts, with only the members that src/ reads or writes.
using System;
using System.Collections.ObjectModel;
using Obvifen.MMS.Entities.Performance;

namespace Obvifen.MMS.Entities.Core
{
    public class ServiceStatus
    {
        public int StatusCode { get; set; }
        public Collection<string> DetailedMessage { get; set; }
        public string StatusMessage { get; set; }
    }

    public class ApplicationData { }
}

namespace Obvifen.MMS.Entities.Common
{
    public class NameValueParameter { }
}

namespace Obvifen.MMS.Entities.Performance.Interfaces
{
    public interface IEvent
    {
        MMSEvent ParentEvent { get; set; }
        Guid EventID { get; set; }
        Guid TransactionID { get; set; }
        int ServiceID { get; set; }
        string ClientName { get; set; }
        DateTime StartDateTime { get; set; }
        DateTime EndDateTime { get; set; }
        Mode Mode { get; set; }
    }
}

namespace Obvifen.MMS.Entities.Performance
{
    using Obvifen.MMS.Entities.Performance.Interfaces;

    public enum Mode { ACTIVE, COMPLETED, ERROR }

    public enum Severity { VERBOSE, ERROR }

    public class MMSEvent : IEvent
    {
        public MMSEvent ParentEvent { get; set; }
        public Guid EventID { get; set; }
        public Guid TransactionID { get; set; }
        public int ServiceID { get; set; }
        public string ClientName { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public Mode Mode { get; set; }
    }
}

// src/ names these three namespaces only in a using. A namespace without a type is not seen
// outside its assembly, so each holds one internal marker.
namespace Obvifen.MMS.Entities.PointsBank { internal static class NamespaceMarker { } }

namespace Obvifen.MMS.Entities.Customer { internal static class NamespaceMarker { } }

namespace Obvifen.MMS.Entities.File { internal static class NamespaceMarker { } }

namespace Obvifen.MMS.Entities.Participant
{
    using Obvifen.MMS.Entities.Core;

    public class ParticipantIdentity
    {
        public string accountIdentifier { get; set; }
        public Collection<AccountParm> accountParms { get; set; }
    }

    public class AccountParm
    {
        public string parmGroupName { get; set; }
        public string parmName { get; set; }
        public string parmValue { get; set; }
    }

    public class EligibilityParm
    {
        public string parmGroupName { get; set; }
        public string parmName { get; set; }
        public string parmValue { get; set; }
    }

    public class ParticipantEligibilitySearchResult
    {
        public ServiceStatus status { get; set; }
        public ParticipantIdentity participantIdentity { get; set; }
        public Collection<EligibilityParm> eligibilityParms { get; set; }
    }

    public class ConfigureParticipantSearchOptions { }
    public class ParticipantItemsSearchOptions { }
    public class EncryptToMiniTokenSearchOptions { }
    public class DecryptFromMiniTokenSearchOptions { }
    public class DecryptMiniTokenToPaxTokenSearchOptions { }
    public class EncryptToRedirectTokenSearchOptions { }

    public class ConfigureParticipantSearchResult { public ServiceStatus status { get; set; } }
    public class ParticipantConfigurationVerboseSearchResult { public ServiceStatus status { get; set; } }
    public class ParticipantConfigurationSearchResult { public ServiceStatus status { get; set; } }
    public class ParticipantDemographicsSearchResult { public ServiceStatus status { get; set; } }
    public class ParticipantTokenSearchResult { public ServiceStatus status { get; set; } }
    public class ParticipantItemsSearchResult { public ServiceStatus status { get; set; } }
    public class EncryptToMiniTokenSearchResult { public ServiceStatus status { get; set; } }
    public class DecryptFromMiniTokenSearchResult { public ServiceStatus status { get; set; } }
    public class DecryptMiniTokenToPaxTokenSearchResult { public ServiceStatus status { get; set; } }
    public class EncryptToRedirectTokenSearchResult { public ServiceStatus status { get; set; } }
}

namespace Obvifen.MMS.Entities.Order
{
    using Obvifen.MMS.Entities.Core;

    public class NotifyOrderFulfillmentSearchOptions
    {
        public OrderStatusInfo orderStatusInfo { get; set; }
    }

    public class OrderStatusInfo
    {
        public OrderStatusDetail orderStatusDetail { get; set; }
    }

    public class OrderStatusDetail
    {
        public ParticipantIdentification participantIdentification { get; set; }
        public string maritzOrderNumber { get; set; }
        public string orderEnteredDate { get; set; }
        public Collection<ShipToGroupStatus> shipToGroupStatuses { get; set; }
    }

    public class ParticipantIdentification
    {
        public UniqueParticipantIdentifier uniqueParticipantIdentifier { get; set; }
    }

    public class UniqueParticipantIdentifier
    {
        public string participantID { get; set; }
    }

    public class ShipToGroupStatus
    {
        public Collection<OrderEntryOrderLineStatus> orderLineStatuses { get; set; }
    }

    public class OrderEntryOrderLineStatus
    {
        public string catalogItemNumber { get; set; }
        public int? orderLineTotalQuantity { get; set; }
    }

    public class OrderStatusSearchOptions { }
    public class OrderStatusExtendedSearchOptions { }
    public class SubmitOrdersSearchOptions { }
    public class UpdateOrdersSearchOptions { }
    public class UpdatePendingFraudOrderSearchOptions { }
    public class CancelOrdersSearchOptions { }
    public class OrderLinePricingSearchOptions { }

    public class OrderStatusSearchResult { public ServiceStatus status { get; set; } }
    public class OrderStatusExtendedSearchResult { public ServiceStatus status { get; set; } }
    public class SubmitOrdersSearchResult { public ServiceStatus status { get; set; } }
    public class UpdateOrdersSearchResult { public ServiceStatus status { get; set; } }
    public class UpdatePendingFraudOrderSearchResult { public ServiceStatus status { get; set; } }
    public class CancelOrdersSearchResult { public ServiceStatus status { get; set; } }
    public class NotifyOrderFulfillmentSearchResult { public ServiceStatus status { get; set; } }
    public class OrderLinePricingSearchResult { public ServiceStatus status { get; set; } }
}
