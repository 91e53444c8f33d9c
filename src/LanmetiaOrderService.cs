/*
 * Adapts the MARS order interface to the Lanmetia service over HTTP. Each public operation casts
 * MethodData to its options type and passes it, with appData and iEvent, to a private overload.
 * Any exception that escapes the overload becomes a PROCESS_FAILURE status on a new result and is
 * logged. NotifyOrderFulfillment is the one operation that reaches the provider: it validates,
 * maps the fulfillment detail into a NotifyOrderFulfillmentRequest, posts it as JSON with a
 * decrypted Auth-Token header, and maps the reply, a timeout or a failure back to a ServiceStatus.
 * The other private overloads answer with a status built from ErrorFields.NOT_IMPLEMENTED. Each
 * overload stores iEvent in marsEvent, and the provider call creates providerEvent as its child,
 * so calls on one instance share and overwrite both fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using MarsFramework.Entities;
using MarsFramework.Helpers;
using Obvifen.MMS.Entities.Order;
using Obvifen.MMS.Entities.Customer;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.File;
using MarsFramework.Cryptography;
using Obvifen.MMS.Entities.Performance.Interfaces;
using Obvifen.MMS.Entities.Performance;
using MarsFramework;
using System.Configuration;
using Obvifen.MMS.Entities;
using Lanmetia.ProviderObjects;
using System.Web.Script.Serialization;
using System.Net.Http;
using System.Dynamic;

namespace Lanmetia
{
    /// <summary>
    /// Lanmetia Implementation class for Order service.
    /// </summary>
    public class LanmetiaOrderService : MarshalByRefObject, MarsFramework.Interfaces.IOrderImpl, IDisposable
    {
        /// <summary>
        /// MARS Event object for incoming service request
        /// </summary>
        private IEvent marsEvent;
        /// <summary>
        /// MARS Event object for external provider requests
        /// </summary>
        private IEvent providerEvent;
        /// <summary>
        /// Convert all data contracts to Json using this serializer
        /// </summary>
        private JavaScriptSerializer serializer = new JavaScriptSerializer();

        /// <summary>
        /// This operation will return order status information that are currently in the participant service
        /// for a specific set of orders along with additional sales order information from External Commerce.
        /// </summary>
        /// <param name="data">data</param>
        /// <returns></returns>
        public OrderStatusSearchResult GetOrderStatus(ImplementationDataObject data)
        {
            OrderStatusSearchResult response = null;
            try
            {
                // MethodData is cast with as, so a payload of another type arrives in the overload
                // as null instead of throwing here. A null data throws NullReferenceException,
                // which the catch below turns into a failure result.
                response = GetOrderStatus(data.MethodData as OrderStatusSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception exception)
            {
                // The assignment above completes only when the call returns, so response is still
                // null whenever this catch runs, and a new result is built to carry the error
                // status.
                if (response == null)
                {
                    response = new OrderStatusSearchResult();
                }
                var errorParams = new Dictionary<string, string>();
                errorParams.Add("ExternalServiceCallName", "Lanmetia");
                // GetStatusCodeFromErrorMessage takes the numeric first segment of
                // PROCESS_FAILURE, so the ErrorCode text placed in the message matches the
                // StatusCode that PopulateStatus sets.
                errorParams.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParams.Add("ErrorDescription", "ProcessingError");
                response.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParams, true);
                // The entry is logged against the marsEvent field, which the private overload sets
                // from data.iEvent as its first step. The exception is not rethrown, so the caller
                // receives the result object instead.
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, exception, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
                return response;
            }
            return response;
        }

        /// <summary>
        /// This operation will return order information that are currently in the participant service?s
        /// OLTP database, along with additional sales order information from External Commerce.
        /// </summary>
        /// <param name="data">data</param>
        /// <returns></returns>
        public OrderStatusExtendedSearchResult GetOrderStatusExtended(ImplementationDataObject data)
        {
            OrderStatusExtendedSearchResult response = null;
            try
            {
                // Same wrapping as GetOrderStatus, with the options cast to
                // OrderStatusExtendedSearchOptions and any exception reported as PROCESS_FAILURE
                // on a new extended result.
                response = GetOrderStatusExtended(data.MethodData as OrderStatusExtendedSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception exception)
            {
                if (response == null)
                {
                    response = new OrderStatusExtendedSearchResult();
                }
                var errorParams = new Dictionary<string, string>();
                errorParams.Add("ExternalServiceCallName", "Lanmetia");
                errorParams.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParams.Add("ErrorDescription", "ProcessingError");
                response.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParams, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, exception, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Adds/Submits Order information for the given order in Lanmetia CRM.
        /// </summary>
        /// <param name="data">data</param>
        /// <returns></returns>
        public SubmitOrdersSearchResult SubmitOrders(ImplementationDataObject data)
        {
            SubmitOrdersSearchResult response = null;
            try
            {
                // SubmitOrdersSearchOptions is the expected payload type. Anything thrown by the
                // overload is caught below and returned as a PROCESS_FAILURE status instead of
                // reaching the caller.
                response = SubmitOrders(data.MethodData as SubmitOrdersSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception exception)
            {
                if (response == null)
                {
                    response = new SubmitOrdersSearchResult();
                }
                var errorParams = new Dictionary<string, string>();
                errorParams.Add("ExternalServiceCallName", "Lanmetia");
                errorParams.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParams.Add("ErrorDescription", "ProcessingError");
                response.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParams, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, exception, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
                return response;
            }

            return response;
        }

        /// <summary>
        /// This operation will update order information and/or process order related error reports (returns) for Lanmetia CRM.
        /// </summary>
        /// <param name="data">data</param>
        /// <returns></returns>
        public UpdateOrdersSearchResult UpdateOrders(ImplementationDataObject data)
        {
            UpdateOrdersSearchResult response = null;
            try
            {
                // UpdateOrdersSearchOptions is the expected payload type. Failure handling is the
                // same PROCESS_FAILURE result built in the catch below.
                response = UpdateOrders(data.MethodData as UpdateOrdersSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception exception)
            {
                if (response == null)
                {
                    response = new UpdateOrdersSearchResult();
                }
                var errorParams = new Dictionary<string, string>();
                errorParams.Add("ExternalServiceCallName", "Lanmetia");
                errorParams.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParams.Add("ErrorDescription", "ProcessingError");
                response.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParams, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, exception, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
                return response;
            }

            return response;
        }

        /// <summary>
        /// This operation will take an order which has been flagged as a potential fraud order and update it in
        /// Lanmetia CRM as being valid and not fraudulent.
        /// </summary>
        /// <param name="data">data</param>
        /// <returns></returns>
        public UpdatePendingFraudOrderSearchResult UpdatePendingFraudOrder(ImplementationDataObject data)
        {
            UpdatePendingFraudOrderSearchResult response = null;
            try
            {
                // UpdatePendingFraudOrderSearchOptions is the expected payload type. Errors become
                // a PROCESS_FAILURE status on a new result, as in the other wrappers.
                response = UpdatePendingFraudOrder(data.MethodData as UpdatePendingFraudOrderSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception exception)
            {
                if (response == null)
                {
                    response = new UpdatePendingFraudOrderSearchResult();
                }
                var errorParams = new Dictionary<string, string>();
                errorParams.Add("ExternalServiceCallName", "Lanmetia");
                errorParams.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParams.Add("ErrorDescription", "ProcessingError");
                response.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParams, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, exception, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
                return response;
            }

            return response;
        }

        /// <summary>
        /// This operation will cancel non-shipped orders from the Lanmetia CRM system.
        /// </summary>
        /// <param name="data">data</param>
        /// <returns></returns>
        public CancelOrdersSearchResult CancelOrders(ImplementationDataObject data)
        {
            CancelOrdersSearchResult response = null;
            try
            {
                // CancelOrdersSearchOptions is the expected payload type. The catch below reports
                // failures through the same PROCESS_FAILURE template.
                response = CancelOrders(data.MethodData as CancelOrdersSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception exception)
            {
                if (response == null)
                {
                    response = new CancelOrdersSearchResult();
                }
                var errorParams = new Dictionary<string, string>();
                errorParams.Add("ExternalServiceCallName", "Lanmetia");
                errorParams.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParams.Add("ErrorDescription", "ProcessingError");
                response.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParams, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, exception, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
                return response;
            }

            return response;
        }

        /// <summary>
        /// This operation will send order fulfillment notification upon order fulfillment.
        /// </summary>
        /// <param name="data">data</param>
        /// <returns></returns>
        public NotifyOrderFulfillmentSearchResult NotifyOrderFulfillment(ImplementationDataObject data)
        {
            NotifyOrderFulfillmentSearchResult response = null;
            try
            {
                // This overload is the one that calls the provider. Provider timeouts and HTTP
                // error replies are handled inside it and return normally, so this catch sees only
                // failures outside that handling, such as in request building or status mapping.
                response = NotifyOrderFulfillment(data.MethodData as NotifyOrderFulfillmentSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception exception)
            {
                if (response == null)
                {
                    response = new NotifyOrderFulfillmentSearchResult();
                }
                var errorParams = new Dictionary<string, string>();
                errorParams.Add("ExternalServiceCallName", "Lanmetia");
                errorParams.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParams.Add("ErrorDescription", "ProcessingError");
                response.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParams, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, exception, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
                return response;
            }

            return response;
        }

        /// <summary>
        /// This operation will return pricing information for a specific order.
        /// Only Lanmetia would determine the products in the order by the catalogItemNumber,
        /// and Lanmetia will be responsible for mapping the catalogItemNumber to the products being ordered.
        /// </summary>
        /// <param name="data">data</param>
        /// <returns></returns>
        public OrderLinePricingSearchResult GetOrderLinePricing(ImplementationDataObject data)
        {
            OrderLinePricingSearchResult response = null;
            try
            {
                // OrderLinePricingSearchOptions is the expected payload type. Failures are
                // returned as PROCESS_FAILURE, like the other wrappers.
                response = GetOrderLinePricing(data.MethodData as OrderLinePricingSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception exception)
            {
                if (response == null)
                {
                    response = new OrderLinePricingSearchResult();
                }
                var errorParams = new Dictionary<string, string>();
                errorParams.Add("ExternalServiceCallName", "Lanmetia");
                errorParams.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                errorParams.Add("ErrorDescription", "ProcessingError");
                response.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorParams, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, exception, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
                return response;
            }

            return response;
        }

        #region Private Methods
        private OrderStatusSearchResult GetOrderStatus(OrderStatusSearchOptions request, ApplicationData appData, IEvent iEvent)
        {
            OrderStatusSearchResult response = null;
            try
            {
                // Stored first so this call's log entry is filed under the incoming request's
                // event.
                marsEvent = iEvent;
                response = new OrderStatusSearchResult();
                // With null parameters, PopulateStatus adds the second segment of NOT_IMPLEMENTED
                // to DetailedMessage unchanged, braces included.
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("OrderStatusResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.VERBOSE);
            }
            catch
            {
                throw;
            }
            return response;
        }

        private OrderStatusExtendedSearchResult GetOrderStatusExtended(OrderStatusExtendedSearchOptions request, ApplicationData appData, IEvent iEvent)
        {
            OrderStatusExtendedSearchResult response = null;
            try
            {
                // Set before logging so the entry below belongs to this request's event.
                marsEvent = iEvent;
                response = new OrderStatusExtendedSearchResult();
                // The status is built from NOT_IMPLEMENTED in the same way as GetOrderStatus.
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("GetOrderStatusExtendedResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.VERBOSE);
            }
            catch
            {
                throw;
            }
            return response;
        }

        private SubmitOrdersSearchResult SubmitOrders(SubmitOrdersSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            SubmitOrdersSearchResult response = null;
            try
            {
                // Each overload overwrites the shared marsEvent field with its own event.
                marsEvent = iEvent;
                response = new SubmitOrdersSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("SubmitOrdersResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.VERBOSE);
            }
            catch
            {
                throw;
            }
            return response;
        }

        private UpdateOrdersSearchResult UpdateOrders(UpdateOrdersSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            UpdateOrdersSearchResult response = null;
            try
            {
                // As in the other overloads, marsEvent is replaced before the log entry is
                // written.
                marsEvent = iEvent;
                response = new UpdateOrdersSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("UpdateOrdersResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.VERBOSE);
            }
            catch
            {
                throw;
            }
            return response;
        }

        private UpdatePendingFraudOrderSearchResult UpdatePendingFraudOrder(UpdatePendingFraudOrderSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            UpdatePendingFraudOrderSearchResult response = null;
            try
            {
                // The event from this call becomes the one used by the log entry below.
                marsEvent = iEvent;
                response = new UpdatePendingFraudOrderSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("UpdatePendingFraudOrderResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.VERBOSE);
            }
            catch
            {
                throw;
            }
            return response;
        }

        private CancelOrdersSearchResult CancelOrders(CancelOrdersSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            CancelOrdersSearchResult response = null;
            try
            {
                // The shared marsEvent field now refers to this call's event.
                marsEvent = iEvent;
                response = new CancelOrdersSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("CancelOrdersResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.VERBOSE);
            }
            catch
            {
                throw;
            }
            return response;
        }

        private OrderLinePricingSearchResult GetOrderLinePricing(OrderLinePricingSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            OrderLinePricingSearchResult response = null;
            try
            {
                // Set first so the log entry below records this call's event.
                marsEvent = iEvent;
                response = new OrderLinePricingSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("GetOrderLinePricingResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.VERBOSE);
            }
            catch
            {
                throw;
            }
            return response;
        }

        #region NotifyOrderFulfillment Operation
        /// <summary>
        /// The request provides order fulfillment information that the system will consume, update its’ own internal
        /// system with this information and replicate to Lanmetia CRM.
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        private NotifyOrderFulfillmentSearchResult NotifyOrderFulfillment(NotifyOrderFulfillmentSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            NotifyOrderFulfillmentSearchResult response = null;
            try
            {
                // Must be set before ProcessNotifyOrderFulfillmentResponse runs, because
                // InitializeProviderEvent reads marsEvent for the client name and uses it as the
                // parent of the provider event.
                marsEvent = iEvent;
                // This default result is returned when validation fails. After a successful
                // validation it is replaced by the result built from the provider reply.
                response = InitializeNotifyOrderFulfillmentResponse();
                ServiceStatus requestValidationStatus = ValidateNotifyOrderFulfillmentRequest(searchOptions);
                // Statuses are compared by numeric code only. StatusCode from PopulateStatus and
                // the long from GetStatusCodeFromErrorMessage both come from the first segment of
                // the SUCCESS string, so they match when validation returned SUCCESS.
                if (requestValidationStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    NotifyOrderFulfillmentRequest lanmetiaRequest = BuildNotifyOrderFulfillmentRequest(searchOptions, appData);
                    response = ProcessNotifyOrderFulfillmentResponse(lanmetiaRequest);
                }
                else
                {
                    // A validation failure skips the provider call and returns the validation
                    // status on the default result.
                    response.status = requestValidationStatus;
                }
            }
            catch
            {
                throw;
            }
            return response;
        }

        /// <summary>
        /// This method initializes the MARS response.
        /// </summary>
        /// <returns>Default initialized response</returns>
        private NotifyOrderFulfillmentSearchResult InitializeNotifyOrderFulfillmentResponse()
        {
            NotifyOrderFulfillmentSearchResult response = null;
            try
            {
                // The new result is returned without a status. NotifyOrderFulfillment sets one, or
                // replaces the whole result.
                response = new NotifyOrderFulfillmentSearchResult();
            }
            catch
            {
                throw;
            }
            return response;
        }

        /// <summary>
        /// Validates MARS request
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <returns></returns>
        private ServiceStatus ValidateNotifyOrderFulfillmentRequest(NotifyOrderFulfillmentSearchOptions searchOptions)
        {
            ServiceStatus validationStatus = null;
            try
            {
                // The status is built from SUCCESS without reading searchOptions, so
                // NotifyOrderFulfillment goes on to build and send the request. A null
                // searchOptions is handled by the builder.
                validationStatus = PopulateStatus(ErrorFields.SUCCESS, null, true);
            }
            catch
            {
                throw;
            }
            return validationStatus;
        }

        /// <summary>
        /// This method converts Mars request format to Lanmetia request format
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="applicationData"></param>
        /// <returns></returns>
        private NotifyOrderFulfillmentRequest BuildNotifyOrderFulfillmentRequest(NotifyOrderFulfillmentSearchOptions searchOptions, ApplicationData applicationData)
        {
            NotifyOrderFulfillmentRequest request = null;
            try
            {
                // The request is created even when searchOptions or its detail is null. Such input
                // yields a request with none of the fields below assigned, and that request is
                // still posted.
                request = new NotifyOrderFulfillmentRequest();
                if (searchOptions != null && searchOptions.orderStatusInfo != null && searchOptions.orderStatusInfo.orderStatusDetail != null)
                {
                    if (searchOptions.orderStatusInfo.orderStatusDetail.participantIdentification != null
                        && searchOptions.orderStatusInfo.orderStatusDetail.participantIdentification.uniqueParticipantIdentifier != null)
                    {
                        // controlNum is assigned only when both participantIdentification and
                        // uniqueParticipantIdentifier are present. Otherwise it keeps the
                        // request's default.
                        request.controlNum = searchOptions.orderStatusInfo.orderStatusDetail.participantIdentification.uniqueParticipantIdentifier.participantID;
                    }
                    // maritzOrderNumber is copied into orderId without a check, so a null there is
                    // sent as null.
                    request.orderId = searchOptions.orderStatusInfo.orderStatusDetail.maritzOrderNumber;
                    DateTime orderDateTime;
                    // TryParse reads orderEnteredDate with the current culture. Text without an
                    // offset is taken as local time before ToUniversalTime converts it. The result
                    // is written as year-month-day, T, the time with three millisecond digits, and
                    // a literal Z. A null or unparseable value sends orderDateTime as null instead
                    // of failing.
                    request.orderDateTime = DateTime.TryParse(searchOptions.orderStatusInfo.orderStatusDetail.orderEnteredDate, out orderDateTime) ? orderDateTime.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") : null;
                    // Only the first ship-to group's order lines become items, and lines in later
                    // groups are not sent. If the first group is missing or has no lines, items
                    // keeps its default.
                    if (searchOptions.orderStatusInfo.orderStatusDetail.shipToGroupStatuses != null && searchOptions.orderStatusInfo.orderStatusDetail.shipToGroupStatuses.Count() > 0
                        && searchOptions.orderStatusInfo.orderStatusDetail.shipToGroupStatuses[0].orderLineStatuses != null && searchOptions.orderStatusInfo.orderStatusDetail.shipToGroupStatuses[0].orderLineStatuses.Count() > 0)
                    {
                        List<Item> items = new List<Item>();
                        foreach (OrderEntryOrderLineStatus orderLine in searchOptions.orderStatusInfo.orderStatusDetail.shipToGroupStatuses[0].orderLineStatuses)
                        {
                            // A null orderLineTotalQuantity becomes 0, so a line without a
                            // quantity is still sent, with quantity 0.
                            var item = new Item
                            {
                                quantity = orderLine.orderLineTotalQuantity ?? 0
                            };
                            if (orderLine.catalogItemNumber != null)
                            {
                                // kitType is the catalog number upper-cased with the current
                                // culture. A null catalog number leaves kitType unset.
                                item.kitType = orderLine.catalogItemNumber.ToUpper();
                            }
                            items.Add(item);
                        }
                        // Items keep the order of orderLineStatuses, one item per line, duplicates
                        // included.
                        request.items = items.ToArray();
                    }
                }
            }
            catch
            {
                throw;
            }
            return request;
        }

        /// <summary>
        /// This method makes request to Lanmetia and converts the response to Mars response.
        /// </summary>
        /// <param name="lanmetiaRequest"></param>
        /// <returns></returns>
        private NotifyOrderFulfillmentSearchResult ProcessNotifyOrderFulfillmentResponse(NotifyOrderFulfillmentRequest lanmetiaRequest)
        {
            try
            {
                ServiceStatus serviceCallStatus;
                NotifyOrderFulfillmentResponse lanmetiaResponse;
                var response = new NotifyOrderFulfillmentSearchResult();
                // Invoke reports timeouts and failures through serviceCallStatus rather than by
                // throwing. In those cases lanmetiaResponse comes back null.
                lanmetiaResponse = InvokeLanmetiaForNotifyOrderFulfillment(lanmetiaRequest, out serviceCallStatus);
                // SUCCESS here means only that Lanmetia answered. An HTTP error reply also arrives
                // here, with success false and errorCode set to the HTTP status, and is mapped
                // below.
                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    if (lanmetiaResponse != null)
                    {
                        if (!lanmetiaResponse.success)
                        {
                            // errorCode is either the code from Lanmetia's own response body or
                            // the HTTP status set by Invoke. The error records supply extra detail
                            // lines.
                            response.status = GetMarsStatusFromLanmetiaResponse(lanmetiaResponse.errorCode, lanmetiaResponse.notifyOrderFulfillmentErrorRecords);
                        }
                        else
                        {
                            // An empty dictionary is passed, so the second segment of the SUCCESS
                            // template goes into DetailedMessage without substitution.
                            response.status = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
                        }
                    }
                }
                else
                {
                    // After a timeout or other failure, the result carries the TIMEOUT or
                    // SUBSYTEM_EXCEPTION status built by Invoke.
                    response.status = serviceCallStatus;
                }

                return response;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This method invokes the provider service.
        /// </summary>
        /// <param name="lanmetiaRequest"></param>
        /// <param name="serviceCallStatus"></param>
        /// <returns></returns>
        private NotifyOrderFulfillmentResponse InvokeLanmetiaForNotifyOrderFulfillment(NotifyOrderFulfillmentRequest lanmetiaRequest, out ServiceStatus serviceCallStatus)
        {
            NotifyOrderFulfillmentResponse response = null;
            // Assigned up front because an out parameter must be set on every path. Each path
            // below replaces it.
            serviceCallStatus = new ServiceStatus();
            string baseUrl = string.Empty;
            try
            {
                // BaseAddress, TimeOut, StarterKitsUri and AuthToken all come from application
                // configuration. Only BaseAddress is checked for presence here.
                if (ConfigurationManager.AppSettings["BaseAddress"] != null)
                {
                    baseUrl = ConfigurationManager.AppSettings["BaseAddress"];
                }
                // The provider event is created and recorded before the request, so a failure
                // anywhere below can close it as ERROR in the catch blocks.
                InitializeProviderEvent(marsEvent, "StarterKits");
                EventServiceHelper.MakeLogEntry("Sending StarterKits Request to Lanmetia", providerEvent, AppDomain.CurrentDomain.FriendlyName, lanmetiaRequest, Severity.VERBOSE);
                // StartDateTime is reset after event creation and logging, so the event's duration
                // covers the HTTP exchange rather than the setup.
                providerEvent.StartDateTime = DateTime.Now;
                HttpClient client = new HttpClient();
                int timeout;
                // TimeOut is read as milliseconds. A setting of 30000 gives 30 seconds, and a
                // missing or non-numeric value falls back to 60000, one minute.
                client.Timeout = Int32.TryParse(ConfigurationManager.AppSettings["TimeOut"], out timeout) ? TimeSpan.FromMilliseconds(timeout) : TimeSpan.FromMilliseconds(60000);
                // StarterKitsUri is resolved against this base address when the request is posted.
                client.BaseAddress = new Uri(baseUrl);
                // The token is decrypted from configuration on every call. Any exception here,
                // such as a missing AuthToken setting, is caught below as SUBSYTEM_EXCEPTION, with
                // the provider event marked ERROR.
                client.DefaultRequestHeaders.Add("Auth-Token", GetAuthToken());
                // The request is serialized by the shared JavaScriptSerializer using the declared
                // property names, and the body is labelled as UTF-8 JSON.
                var content = new StringContent(serializer.Serialize(lanmetiaRequest), Encoding.UTF8, "application/json");

                // Result blocks the thread until a reply arrives or the client timeout expires. A
                // timeout surfaces as an AggregateException wrapping TaskCanceledException, which
                // is why the first catch tests InnerException.
                var output = client.PostAsync(ConfigurationManager.AppSettings["StarterKitsUri"], content).Result;

                // The body is read once into a dynamic object. Its ToString text is then parsed
                // either as a response on success or as an error list otherwise.
                dynamic responseObject = output.Content.ReadAsAsync<object>().Result;
                if (output.IsSuccessStatusCode)
                {
                    response = serializer.Deserialize<NotifyOrderFulfillmentResponse>(responseObject.ToString());
                }
                else
                {
                    if (responseObject != null)
                    {
                        // A failed reply's body is read as a list of ErrorRecord. With status 404
                        // and two records, errorCode becomes 404, and both messages later become
                        // detail lines under INVALID_REQUEST.
                        List<ErrorRecord> errorData = serializer.Deserialize<List<ErrorRecord>>(responseObject.ToString());
                        response = new NotifyOrderFulfillmentResponse();
                        response.notifyOrderFulfillmentErrorRecords = errorData;
                        response.success = false;
                        // The HTTP status is cast to its number, for example 403, so that
                        // GetMarsStatusFromLanmetiaResponse can switch on it.
                        response.errorCode = (int)output.StatusCode;
                    }
                    else
                    {
                        // Without a body, only the HTTP status code is kept and no error records
                        // are attached.
                        response = new NotifyOrderFulfillmentResponse();
                        response.success = false;
                        response.errorCode = (int)output.StatusCode;
                    }
                }
                // The provider event is closed as COMPLETED for any HTTP reply, including error
                // status codes.
                UpdateProviderEvent(Mode.COMPLETED);
                EventServiceHelper.MakeLogEntry("Received StarterKits Response from Lanmetia", providerEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.VERBOSE);
                // SUCCESS is set for every HTTP reply, error status codes included. The caller
                // tells them apart through response.success.
                serviceCallStatus = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
            }
            catch (Exception exception) when (exception is TimeoutException || exception.InnerException is System.Threading.Tasks.TaskCanceledException)
            {
                // The event is closed as ERROR and response stays null; the caller then uses
                // only serviceCallStatus.
                UpdateProviderEvent(Mode.ERROR);
                serviceCallStatus = PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent, exception, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
            }
            catch (Exception exception)
            {
                // Any other failure, such as an unreachable host, an invalid base address or
                // unreadable response text, closes the provider event as ERROR and reports
                // SUBSYTEM_EXCEPTION.
                UpdateProviderEvent(Mode.ERROR);
                serviceCallStatus = PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent, exception, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
            }

            // Null after either catch. Otherwise a response whose success flag says whether
            // Lanmetia accepted the notification.
            return response;
        }

        /// <summary>
        /// This method converts Lanmetia response to Mars response format
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorRecords"></param>
        /// <returns></returns>
        private ServiceStatus GetMarsStatusFromLanmetiaResponse(int errorCode, List<ErrorRecord> errorRecords)
        {
            ServiceStatus response = null;
            try
            {
                // 400 and 404 map to INVALID_REQUEST and 403 maps to SUBSYTEM_EXCEPTION. Any other
                // code, including one read from a response body, maps to UNKNOWN_ERROR.
                switch (errorCode)
                {
                    case 400:
                    case 404:
                        // With null parameters the template's second segment is added unchanged,
                        // so for 400 or 404 DetailedMessage starts with that text.
                        response = PopulateStatus(ErrorFields.INVALID_REQUEST, null, true);
                        break;
                    case 403:
                        response = PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, null, true);
                        break;
                    default:
                        // Built without its template line, so DetailedMessage holds only the
                        // record messages added below, and is empty when there are none.
                        response = PopulateStatus(ErrorFields.UNKNOWN_ERROR, null, false);
                        break;
                }
                if(errorRecords != null && errorRecords.Count() > 0)
                {
                    foreach (ErrorRecord lanmetiaErrorRecord in errorRecords)
                    {
                        // Messages are appended in record order after any template line. A 404
                        // reply with two records yields three detail lines: the template and both
                        // messages.
                        response.DetailedMessage.Add(lanmetiaErrorRecord.message);
                    }
                }
            }
            catch
            {
                throw;
            }
            return response;
        }
        #endregion

        /// <summary>
        /// This method is used to fetch the long value represented in Mars ErrorFields
        /// </summary>
        /// <param name="errorMessage"></param>
        private long GetStatusCodeFromErrorMessage(string errorMessage)
        {
            // Returns 0 for null, blank or non-numeric input. Otherwise it returns the number
            // before the first '|', so a string beginning 12| gives 12.
            long statusCode = 0;
            try
            {
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    string[] errorMessageDetails = errorMessage.Split('|');
                    if (errorMessageDetails.Length > 0)
                    {
                        // TryParse leaves statusCode at 0 on failure, and that 0 is what gets
                        // returned.
                        long.TryParse(errorMessageDetails[0], out statusCode);
                    }
                }
            }
            catch
            {
                throw;
            }
            return statusCode;
        }

        /// <summary>
        /// This method is used to build the service status that has to be sent to Mars
        /// </summary>
        /// <param name="errorMessage">SystemError|{ExternalServiceCallName} is declining the request for {AppName} {ErrorDescription}, {ExeName}|SystemError</param>
        /// <param name="parameters">Dictionary of values to be populated in the error message format</param>
        /// <param name="populateDetailedMessage">true to populate the detailed message, if the detailed message is populated based on the service call, this flag has to be false.</param>
        /// <returns></returns>
        private ServiceStatus PopulateStatus(string errorMessage, Dictionary<string, string> parameters, bool populateDetailedMessage)
        {
            int statusCode = 0;
            string detailedMessage;
            ServiceStatus status = null;
            try
            {
                // DetailedMessage starts as an empty collection, so callers such as
                // GetMarsStatusFromLanmetiaResponse can append to it even when no template line is
                // added.
                status = new ServiceStatus();
                status.DetailedMessage = new Collection<string>();
                // The input needs at least three '|'-separated segments: code, detailed template
                // and status message. For example, 12|Failed {X}|Err with X mapped to Y gives
                // StatusCode 12, the detail line Failed Y, and StatusMessage Err.
                string[] errorMessageDetails = errorMessage.Split('|');
                if (errorMessageDetails.Length > 0)
                {
                    // A non-numeric first segment gives StatusCode 0 rather than an exception.
                    status.StatusCode = Int32.TryParse(errorMessageDetails[0], out statusCode) ? statusCode : 0;
                    if (populateDetailedMessage)
                    {
                        // Read only when the flag is true, but a string with fewer than three
                        // segments still fails at the StatusMessage assignment below.
                        detailedMessage = errorMessageDetails[1];
                        if (parameters != null)
                        {
                            // Replacements run in the dictionary's enumeration order. A key also
                            // matches text outside braces, so every occurrence of the key word in
                            // the template is replaced.
                            foreach (KeyValuePair<string, string> pair in parameters)
                            {
                                // Each key is replaced by its value, then all braces are removed,
                                // so with ExternalServiceCallName mapped to Lanmetia the text
                                // {ExternalServiceCallName} becomes Lanmetia. Braces are only
                                // stripped when at least one parameter is given.
                                detailedMessage = detailedMessage.Replace(pair.Key, pair.Value);
                                detailedMessage = detailedMessage.Replace("{", "");
                                detailedMessage = detailedMessage.Replace("}", "");
                            }
                        }
                        status.DetailedMessage.Add(detailedMessage);
                    }
                    // StatusMessage is set whether or not the detailed message is filled in.
                    status.StatusMessage = errorMessageDetails[2];
                }
            }
            catch
            {
                throw;
            }
            return status;
        }

        /// <summary>
        /// Gets the Auth Token.
        /// </summary>
        /// <returns></returns>
        private string GetAuthToken()
        {
            // The AuthToken setting holds Base64 text, whose bytes go to the decryption helper;
            // the returned string is the header value. A missing setting makes FromBase64String
            // throw ArgumentNullException, and invalid Base64 throws FormatException.
            return AESEncryptionDecryption.DecryptStringFromBytes_Aes(Convert.FromBase64String(ConfigurationManager.AppSettings["AuthToken"]));
        }

        /// <summary>
        /// Initialize Event
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <param name="clientName"></param>
        /// <param name="parentEvent"></param>
        /// <returns></returns>
        private IEvent InitializeEvent(string serviceCode, string clientName, IEvent parentEvent)
        {
            IEvent response = null;
            try
            {
                // The new event gets a fresh EventID but takes the parent's TransactionID, which
                // links provider calls to the incoming request. parentEvent must not be null,
                // because its TransactionID is read.
                response = new MMSEvent();
                // The as cast leaves ParentEvent null when the parent is an IEvent of another
                // type. TransactionID is still read from that parent.
                response.ParentEvent = parentEvent as MMSEvent;
                response.EventID = Guid.NewGuid();
                response.TransactionID = parentEvent.TransactionID;
                // The service code is built as provider and operation joined by a dot, for example
                // Lanmetia.StarterKits.
                response.ServiceID = EventServiceHelper.GetServiceIdFromServiceCode(serviceCode);
                response.ClientName = clientName;
                response.StartDateTime = DateTime.Now;
                // New events start ACTIVE with the current local time. UpdateProviderEvent later
                // moves the provider event to COMPLETED or ERROR.
                response.Mode = Mode.ACTIVE;
            }
            catch
            {
                throw;
            }
            return response;
        }

        /// <summary>
        /// Initialize Provider Event
        /// </summary>
        /// <param name="parentEvent"></param>
        /// <param name="operationName"></param>
        private void InitializeProviderEvent(IEvent parentEvent, string operationName)
        {
            try
            {
                string providerName = "Lanmetia";
                // The client name comes from the marsEvent field, not from parentEvent, so both
                // must describe the same request, as they do when marsEvent is passed as the
                // parent.
                providerEvent = InitializeEvent(providerName + "." + operationName, marsEvent.ClientName, parentEvent);
                // The event is recorded at creation while ACTIVE, and recorded again by
                // UpdateProviderEvent when it ends.
                EventServiceHelper.CreateEvent(providerEvent as MMSEvent);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Updates the MARS Event for Provider service calls
        /// </summary>
        /// <param name="mode"></param>
        private void UpdateProviderEvent(Mode mode)
        {
            try
            {
                // Requires InitializeProviderEvent to have run for this call, because it works on
                // the providerEvent field set there. The same event, with its EventID unchanged,
                // is passed to CreateEvent a second time.
                providerEvent.EndDateTime = DateTime.Now;
                providerEvent.Mode = mode;
                EventServiceHelper.CreateEvent(providerEvent as MMSEvent);
            }
            catch
            {
                throw;
            }
        }
        #endregion
        #region Dispose
        /// <summary>
        /// Dispose object
        /// </summary>
        ~LanmetiaOrderService()
        {
            // The finalizer passes false. In either case the only effect is setting the disposed
            // flag.
            Dispose(false);
        }

        /// <summary>
        /// Once set, this flag stays true, so later Dispose calls skip the block below.
        /// </summary>
        private bool disposed;

        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed after an explicit Dispose, so the finalizer does not run
            // the same step again.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposeManagedResources)
        {
            if (!disposed)
            {
                // The flag is the only state this method changes, and only on the first call.
                disposed = true;
            }
        }
        #endregion
    }
}
