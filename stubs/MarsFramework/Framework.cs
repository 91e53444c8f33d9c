// Stand-in for the host service framework (MarsFramework) that loads and serves these provider
// services: its status messages, the data object it hands each operation, the provider
// interfaces it calls, its event log and its AES decryption, with only what src/ uses.
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using MarsFramework.Entities;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.Order;
using Obvifen.MMS.Entities.Participant;
using Obvifen.MMS.Entities.Performance;
using Obvifen.MMS.Entities.Performance.Interfaces;

namespace MarsFramework
{
    /// <summary>
    /// Each status is "code|detail message|status message"; braces mark the detail's placeholders.
    /// </summary>
    public static class ErrorFields
    {
        public const string SUCCESS = "100|The request was processed.|Success";
        public const string NOT_IMPLEMENTED = "501|The provider does not offer this operation.|NotImplemented";
        public const string PROCESS_FAILURE = "500|{ExternalServiceCallName} failed with error {ErrorCode}: {ErrorDescription}|ProcessFailure";
        public const string SUBSYTEM_EXCEPTION = "503|The provider's service failed or refused the call.|SubsystemException";
        public const string TIMEOUT = "504|The provider's service did not answer in time.|Timeout";
        public const string INVALID_REQUEST = "400|The provider found the request invalid.|InvalidRequest";
        public const string UNKNOWN_ERROR = "520|The provider answered with an unknown error.|UnknownError";
        public const string PARTICIPANT_ERROR = "404|The participant is missing or unknown.|ParticipantError";
    }
}

namespace MarsFramework.Entities
{
    public class ImplementationDataObject
    {
        public object MethodData { get; set; }
        public ApplicationData appData { get; set; }
        public IEvent iEvent { get; set; }
    }
}

namespace MarsFramework.Interfaces
{
    public interface IParticipantImpl
    {
        ConfigureParticipantSearchResult ConfigureParticipant(ImplementationDataObject data);
        ParticipantConfigurationVerboseSearchResult ParticipantConfigurationVerbose(ImplementationDataObject data);
        ParticipantConfigurationSearchResult ParticipantConfiguration(ImplementationDataObject data);
        ParticipantDemographicsSearchResult ParticipantDemographics(ImplementationDataObject data);
        ParticipantTokenSearchResult ParticipantToken(ImplementationDataObject data);
        ParticipantItemsSearchResult ParticipantItems(ImplementationDataObject data);
        EncryptToMiniTokenSearchResult EncryptToMiniToken(ImplementationDataObject data);
        DecryptFromMiniTokenSearchResult DecryptFromMiniToken(ImplementationDataObject data);
        DecryptMiniTokenToPaxTokenSearchResult DecryptMiniTokenToPaxToken(ImplementationDataObject data);
        EncryptToRedirectTokenSearchResult EncryptToRedirectToken(ImplementationDataObject data);
        ParticipantEligibilitySearchResult ParticipantEligibility(ImplementationDataObject data);
    }

    public interface IOrderImpl
    {
        OrderStatusSearchResult GetOrderStatus(ImplementationDataObject data);
        OrderStatusExtendedSearchResult GetOrderStatusExtended(ImplementationDataObject data);
        SubmitOrdersSearchResult SubmitOrders(ImplementationDataObject data);
        UpdateOrdersSearchResult UpdateOrders(ImplementationDataObject data);
        UpdatePendingFraudOrderSearchResult UpdatePendingFraudOrder(ImplementationDataObject data);
        CancelOrdersSearchResult CancelOrders(ImplementationDataObject data);
        NotifyOrderFulfillmentSearchResult NotifyOrderFulfillment(ImplementationDataObject data);
        OrderLinePricingSearchResult GetOrderLinePricing(ImplementationDataObject data);
    }
}

namespace MarsFramework.Helpers
{
    /// <summary>
    /// Writes the host's log entries and events, one line each, to standard error.
    /// </summary>
    public static class EventServiceHelper
    {
        private static readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
        private static readonly ConcurrentDictionary<string, int> serviceIds = new ConcurrentDictionary<string, int>();

        public static void MakeLogEntry(string message, IEvent iEvent, string applicationName, object data, Severity severity = Severity.VERBOSE)
        {
            Console.Error.WriteLine("{0} {1} [{2}] {3}: {4} {5}", DateTime.Now.ToString("o"), severity, iEvent?.EventID, applicationName, message, serializer.Serialize(data));
        }

        public static void MakeLogEntry(string message, IEvent iEvent, Exception exception, string applicationName, Severity severity)
        {
            Console.Error.WriteLine("{0} {1} [{2}] {3}: {4} {5}: {6}", DateTime.Now.ToString("o"), severity, iEvent?.EventID, applicationName, message, exception.GetType().Name, exception.GetBaseException().Message);
        }

        public static void CreateEvent(MMSEvent mmsEvent)
        {
            Console.Error.WriteLine("{0} EVENT [{1}] parent [{2}] transaction {3} service {4} client {5} {6} {7:o} - {8:o}", DateTime.Now.ToString("o"), mmsEvent?.EventID, mmsEvent?.ParentEvent?.EventID, mmsEvent?.TransactionID, mmsEvent?.ServiceID, mmsEvent?.ClientName, mmsEvent?.Mode, mmsEvent?.StartDateTime, mmsEvent?.EndDateTime);
        }

        public static int GetServiceIdFromServiceCode(string serviceCode)
        {
            return serviceIds.GetOrAdd(serviceCode, code => serviceIds.Count + 1);
        }
    }
}

namespace MarsFramework.Cryptography
{
    public static class AESEncryptionDecryption
    {
        /// <summary>
        /// AES-CBC with PKCS7 padding; key and IV are the Base64 appSettings AesKey and AesIV.
        /// </summary>
        public static string DecryptStringFromBytes_Aes(byte[] cipherText)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(Convert.FromBase64String(ConfigurationManager.AppSettings["AesKey"]), Convert.FromBase64String(ConfigurationManager.AppSettings["AesIV"])))
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherText, 0, cipherText.Length));
            }
        }
    }
}
