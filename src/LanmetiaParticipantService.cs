using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Script.Serialization;
using Obvifen.MMS.Entities.Common;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.Participant;
using Obvifen.MMS.Entities.PointsBank;
using Obvifen.MMS.Entities.Performance;
using Obvifen.MMS.Entities.Performance.Interfaces;
using MarsFramework;
using MarsFramework.Cryptography;
using MarsFramework.Entities;
using MarsFramework.Helpers;
using MarsFramework.Interfaces;
using Lanmetia.ProviderObjects;

namespace Lanmetia
{
    /// <summary>
    /// Each call stores its event in the instance fields marsEvent and providerEvent. Overlapping
    /// calls on one instance overwrite each other's events, so log entries could attach to the
    /// wrong transaction.
    /// </summary>
    public class LanmetiaParticipantService : MarshalByRefObject, IParticipantImpl, IDisposable
    {
        #region Member Variable
        //Initialize MMS event.
        private IEvent marsEvent;
        //Initiate a sub event for LanmetiaConnector.
        //This helps in distinguishing internal events vs. events that go to external providers and call LanmetiaConnector.
        private IEvent providerEvent;
        //Tracks whether Dispose has been called.
        private bool disposed;
        //Initialize the JavaScript Serialization and Deserialization.
        private JavaScriptSerializer serializer = new JavaScriptSerializer();
        #endregion

        #region Public Methods
        /// <summary>
        /// Verify the participant and provide the redirect token for authentication.
        /// This api call is consumed by Aurora UI.
        /// </summary>
        /// <param name="data">
        ///  Refer ParticipantConfigurationSearchOptions class in Possibilities.Server.Entities.Participant project
        /// </param>
        /// <returns>
        /// Refer
        /// ParticipantConfigurationSearchResult in Possibilities.Server.Entities.Participant project
        /// </returns>
        public ConfigureParticipantSearchResult ConfigureParticipant(ImplementationDataObject data)
        {
            ConfigureParticipantSearchResult result = null;
            try
            {
                // The "as" cast yields null when MethodData has another type. The inner method
                // does not read its options, so it still answers NOT_IMPLEMENTED.
                result = ConfigureParticipant(data.MethodData as ConfigureParticipantSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                //Populating the status when there is some exception.
                if (result == null)
                {
                    // result is always null when this catch runs, because the inner call either
                    // returned or threw before assigning it.
                    result = new ConfigureParticipantSearchResult();
                }
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "Lanmetia");
                parameters.Add("ErrorCode", this.GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = this.PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters,true);
                // marsEvent is assigned inside the inner method. If that method failed before the
                // assignment, the entry is logged against the previous call's event, or against
                // null on a first call.
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Verify the participant and provide the redirect token for authentication.
        /// This api call is consumed by Empathy UI and Aurora UI.
        /// </summary>
        /// <param name="data">
        /// Refer ImplementationDataObject class present in MarsFramework project
        /// </param>
        /// <returns>
        /// Refer
        /// ParticipantConfigurationVerboseSearchResult in Possibilities.Server.Entities.Participant project
        /// </returns>
        public ParticipantConfigurationVerboseSearchResult ParticipantConfigurationVerbose(ImplementationDataObject data)
        {
            ParticipantConfigurationVerboseSearchResult result = null;
            try
            {
                result = this.ParticipantConfigurationVerbose(data.MethodData as string, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                //Populating the status when there is some exception.
                if (result == null)
                {
                    result = new ParticipantConfigurationVerboseSearchResult();
                }
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "Lanmetia");
                parameters.Add("ErrorCode", this.GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = this.PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters,true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Verify the participant and provide the participants details and information about participant's team.
        /// This api call is consumed by Empathy UI and Aurora UI.
        /// </summary>
        /// <param name="data">
        /// Refer ImplementationDataObject class present in MarsFramework project
        /// </param>
        /// <returns>
        /// Refer
        /// ParticipantConfigurationSearchResult in Possibilities.Server.Entities.Participant project
        /// </returns>
        public ParticipantConfigurationSearchResult ParticipantConfiguration(ImplementationDataObject data)
        {
            ParticipantConfigurationSearchResult result = null;
            try
            {
                result = this.ParticipantConfiguration(data.MethodData as string, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                //Populating the status when there is some exception.
                if (result == null)
                {
                    result = new ParticipantConfigurationSearchResult();
                }
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "Lanmetia");
                parameters.Add("ErrorCode", this.GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");                
                result.status = this.PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters,true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Verify the participant and provide the participant demographics.
        /// This api call is consumed by Empathy UI and Aurora UI.
        /// </summary>
        /// <param name="data">
        /// Refer ImplementationDataObject class present in MarsFramework project
        /// </param>
        /// <returns>
        /// Refer
        /// ParticipantDemographicsSearchResult in Possibilities.Server.Entities.Participant project
        /// </returns>
        public ParticipantDemographicsSearchResult ParticipantDemographics(ImplementationDataObject data)
        {
            ParticipantDemographicsSearchResult result = null;
            try
            {
                result = ParticipantDemographics(data.MethodData as string, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                //Populating the status when there is some exception.
                if (result == null)
                {
                    result = new ParticipantDemographicsSearchResult();
                }
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "Lanmetia");
                parameters.Add("ErrorCode", this.GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");                
                result.status = this.PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters,true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Verify the participant and provide the participant token for authentication.
        /// This api call is consumed by HQ BackEnd.
        /// </summary>
        /// <param name="data">
        /// Refer ImplementationDataObject class present in MarsFramework project
        /// </param>
        /// <returns>
        /// Refer
        /// ParticipantTokenSearchResult in Possibilities.Server.Entities.Participant project
        /// </returns>
        public ParticipantTokenSearchResult ParticipantToken(ImplementationDataObject data)
        {
            ParticipantTokenSearchResult result = null;
            try
            {
                result = ParticipantToken(data.MethodData as Collection<NameValueParameter>, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                //Populating the status when there is some exception.
                if (result == null)
                {
                    result = new ParticipantTokenSearchResult();
                }
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "Lanmetia");
                parameters.Add("ErrorCode", this.GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");                
                result.status = this.PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters,true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
                return result;
            }
            return result;
        }

        /// <summary>
        /// This method maintains the participant item information for experienced participant.
        /// </summary>
        /// <param name="data">
        /// Refer ImplementationDataObject class in MarsFramework project
        /// </param>
        /// <returns>
        /// Refer
        /// ParticipantItemsSearchResult in Possibilities.Server.Entities.Participant project
        /// </returns>
        public ParticipantItemsSearchResult ParticipantItems(ImplementationDataObject data)
        {
            ParticipantItemsSearchResult result = null;
            try
            {
                result = ParticipantItems(data.MethodData as ParticipantItemsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                //Populating the status when there is some exception.
                if (result == null)
                {
                    result = new ParticipantItemsSearchResult();
                }
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "Lanmetia");
                parameters.Add("ErrorCode", this.GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");                
                result.status = this.PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters,true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Verify the participant using MiniToken and provide the redirect token for authentication.
        /// </summary>
        /// <param name="data">
        /// Refer ImplementationDataObject class present in MarsFramework project
        /// </param>
        /// <returns>
        /// Refer EncryptToMiniTokenSearchResult in Possibilities.Server.Entities.Participant project
        /// </returns>
        public EncryptToMiniTokenSearchResult EncryptToMiniToken(ImplementationDataObject data)
        {
            EncryptToMiniTokenSearchResult result = null;
            try
            {
                result = EncryptToMiniToken(data.MethodData as EncryptToMiniTokenSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                //Populating the status when there is some exception.
                if (result == null)
                {
                    result = new EncryptToMiniTokenSearchResult();
                }
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "Lanmetia");
                parameters.Add("ErrorCode", this.GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");                
                result.status = this.PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters,true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Verify the credentials using MiniToken and provide the participant token for authentication.
        /// </summary>
        /// <param name="data">
        /// Refer DecryptFromMiniTokenSearchOptions class present in Possibilities.Server.Entities.Participant project
        /// </param>
        /// <returns>
        /// Refer DecryptFromMiniTokenSearchResult in Possibilities.Server.Entities.Participant project
        /// </returns>
        public DecryptFromMiniTokenSearchResult DecryptFromMiniToken(ImplementationDataObject data)
        {
            DecryptFromMiniTokenSearchResult result = null;
            try
            {
                result = DecryptFromMiniToken(data.MethodData as DecryptFromMiniTokenSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                //Populating the status when there is some exception.
                if (result == null)
                {
                    result = new DecryptFromMiniTokenSearchResult();
                }
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "Lanmetia");
                parameters.Add("ErrorCode", this.GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");                
                result.status = this.PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters,true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Verify the participant using triad returned by EncryptTriad30SingleSignOnToken and provide the participant token for authentication.
        /// This is replacement for DecryptEncryptTriad30TokenToPaxToken
        /// </summary>
        /// <param name="data">
        /// Refer DecryptMiniTokenToPaxTokenSearchOptions class present in Possibilities.Server.Entities.Participant project
        /// </param>
        /// <returns>
        /// Refer DecryptMiniTokenToPaxTokenSearchResult in Possibilities.Server.Entities.Participant project
        /// </returns>
        public DecryptMiniTokenToPaxTokenSearchResult DecryptMiniTokenToPaxToken(ImplementationDataObject data)
        {
            DecryptMiniTokenToPaxTokenSearchResult result = null;
            try
            {
                result = DecryptMiniTokenToPaxToken(data.MethodData as DecryptMiniTokenToPaxTokenSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                //Populating the status when there is some exception.
                if (result == null)
                {
                    result = new DecryptMiniTokenToPaxTokenSearchResult();
                }
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "Lanmetia");
                parameters.Add("ErrorCode", this.GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");                
                result.status = this.PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters,true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
                return result;
            }
            return result;
        }

        /// <summary>
        /// This method returns the redirect token.
        /// This api call is consumed by HQ BackEnd.
        /// </summary>
        /// <param name="data">
        ///  Refer ImplementationDataObject class in MarsFramework project
        /// </param>
        /// <returns>
        /// Refer EncryptToRedirectTokenSearchResult in Possibilities.Server.Entities.Participant project
        /// </returns>
        public EncryptToRedirectTokenSearchResult EncryptToRedirectToken(ImplementationDataObject data)
        {
            EncryptToRedirectTokenSearchResult result = null;
            try
            {
                result = EncryptToRedirectToken(data.MethodData as EncryptToRedirectTokenSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                //Populating the status when there is some exception.
                if (result == null)
                {
                    result = new EncryptToRedirectTokenSearchResult();
                }
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "Lanmetia");
                parameters.Add("ErrorCode", this.GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");                
                result.status = this.PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters,true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
                return result;
            }
            return result;
        }
        /// <summary>
        /// This method returns the participant eligibility.
        /// This api call is consumed by BackEnd.
        /// </summary>
        /// <param name="data">
        ///  Refer ImplementationDataObject class in MarsFramework project
        /// </param>
        /// <returns>
        /// Refer ParticipantEligibilitySearchResult in Possibilities.Server.Entities.Participant project
        /// </returns>
        public ParticipantEligibilitySearchResult ParticipantEligibility(ImplementationDataObject data)
        {
            ParticipantEligibilitySearchResult result = null;
            try
            {
                // A null identity from the cast is not an exception. Validation turns it into a
                // PARTICIPANT_ERROR status instead.
                result = ParticipantEligibility(data.MethodData as ParticipantIdentity, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                //Populating the status when there is some exception.
                if (result == null)
                {
                    result = new ParticipantEligibilitySearchResult();
                }
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "Lanmetia");
                parameters.Add("ErrorCode", this.GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = this.PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
                return result;
            }
            return result;
        }

        #endregion

        /// <summary>
        /// API Call to Lanmetia ConfigureParticipant() method - NOT IMPLEMENTED
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        private ConfigureParticipantSearchResult ConfigureParticipant(ConfigureParticipantSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            ConfigureParticipantSearchResult searchResult = null;
            try
            {
                this.marsEvent = iEvent;
                searchResult = new ConfigureParticipantSearchResult();
                // No Lanmetia request is made; the NOT_IMPLEMENTED status is returned directly and
                // logged as the response.
                searchResult.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("ConfigureParticipantResponse", this.marsEvent, AppDomain.CurrentDomain.FriendlyName, searchResult);
                return searchResult;
            }
            catch
            {
                // A bare throw keeps the original stack trace, and the public wrapper turns the
                // exception into a PROCESS_FAILURE status.
                throw;
            }
        }

        /// <summary>
        /// API Call to Lanmetia ParticipantConfiguration() method - NOT IMPLEMENTED
        /// </summary>
        /// <param name="participantConfigurationToken"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        private ParticipantConfigurationSearchResult ParticipantConfiguration(string participantConfigurationToken, ApplicationData appData, IEvent iEvent)
        {
            ParticipantConfigurationSearchResult searchResult = null;
            try
            {
                this.marsEvent = iEvent;
                searchResult = new ParticipantConfigurationSearchResult();
                searchResult.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("ParticipantConfigurationResponse", this.marsEvent, AppDomain.CurrentDomain.FriendlyName, searchResult);
                return searchResult;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// API Call to Lanmetia ParticipantDemographics() method - NOT IMPLEMENTED
        /// </summary>
        /// <param name="participantToken"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        private ParticipantDemographicsSearchResult ParticipantDemographics(string participantToken, ApplicationData appData, IEvent iEvent)
        {
            ParticipantDemographicsSearchResult searchResult = null;
            try
            {
                this.marsEvent = iEvent;
                searchResult = new ParticipantDemographicsSearchResult();
                searchResult.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("ParticipantDemographicsResponse", this.marsEvent, AppDomain.CurrentDomain.FriendlyName, searchResult);
                return searchResult;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// API Call to Lanmetia ParticipantToken() method - NOT IMPLEMENTED
        /// </summary>
        /// <param name="participantParameters"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        private ParticipantTokenSearchResult ParticipantToken(Collection<NameValueParameter> participantParameters, ApplicationData appData, IEvent iEvent)
        {
            ParticipantTokenSearchResult searchResult = null;
            try
            {
                this.marsEvent = iEvent;
                searchResult = new ParticipantTokenSearchResult();
                searchResult.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("ParticipantTokenResponse", this.marsEvent, AppDomain.CurrentDomain.FriendlyName, searchResult);
                return searchResult;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// API Call to Lanmetia ParticipantConfigurationVerbose() method - NOT IMPLEMENTED
        /// </summary>
        /// <param name="participantConfigurationToken"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        private ParticipantConfigurationVerboseSearchResult ParticipantConfigurationVerbose(string participantConfigurationToken, ApplicationData appData, IEvent iEvent)
        {
            ParticipantConfigurationVerboseSearchResult searchResult = null;
            try
            {
                this.marsEvent = iEvent;
                searchResult = new ParticipantConfigurationVerboseSearchResult();
                searchResult.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("ParticipantConfigurationVerboseResponse", this.marsEvent, AppDomain.CurrentDomain.FriendlyName, searchResult);
                return searchResult;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// API Call to Lanmetia ParticipantItems() method - NOT IMPLEMENTED
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        private ParticipantItemsSearchResult ParticipantItems(ParticipantItemsSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            ParticipantItemsSearchResult searchResult = null;
            try
            {
                this.marsEvent = iEvent;
                searchResult = new ParticipantItemsSearchResult();
                searchResult.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("ParticipantItemsResponse", this.marsEvent, AppDomain.CurrentDomain.FriendlyName, searchResult);
                return searchResult;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// API Call to Lanmetia EncryptToMiniToken() method - NOT IMPLEMENTED
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        private EncryptToMiniTokenSearchResult EncryptToMiniToken(EncryptToMiniTokenSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            EncryptToMiniTokenSearchResult searchResult = null;
            try
            {
                this.marsEvent = iEvent;
                searchResult = new EncryptToMiniTokenSearchResult();
                searchResult.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("EncryptToMiniTokenResponse", this.marsEvent, AppDomain.CurrentDomain.FriendlyName, searchResult);
                return searchResult;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// API Call to Lanmetia DecryptFromMiniToken() method - NOT IMPLEMENTED
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        private DecryptFromMiniTokenSearchResult DecryptFromMiniToken(DecryptFromMiniTokenSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            DecryptFromMiniTokenSearchResult searchResult = null;
            try
            {
                this.marsEvent = iEvent;
                searchResult = new DecryptFromMiniTokenSearchResult();
                searchResult.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("DecryptFromMiniTokenResponse", this.marsEvent, AppDomain.CurrentDomain.FriendlyName, searchResult);
                return searchResult;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// API Call to Lanmetia DecryptMiniTokenToPaxToken() method - NOT IMPLEMENTED
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        private DecryptMiniTokenToPaxTokenSearchResult DecryptMiniTokenToPaxToken(DecryptMiniTokenToPaxTokenSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            DecryptMiniTokenToPaxTokenSearchResult searchResult = null;
            try
            {
                this.marsEvent = iEvent;
                searchResult = new DecryptMiniTokenToPaxTokenSearchResult();
                searchResult.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("DecryptMiniTokenToPaxTokenResponse", this.marsEvent, AppDomain.CurrentDomain.FriendlyName, searchResult);
                return searchResult;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// API Call to Lanmetia EncryptToRedirectToken() method - NOT IMPLEMENTED
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        private EncryptToRedirectTokenSearchResult EncryptToRedirectToken(EncryptToRedirectTokenSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            EncryptToRedirectTokenSearchResult searchResult = null;
            try
            {
                this.marsEvent = iEvent;
                searchResult = new EncryptToRedirectTokenSearchResult();
                searchResult.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("EncryptToRedirectTokenResponse", this.marsEvent, AppDomain.CurrentDomain.FriendlyName, searchResult);
                return searchResult;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// API call to Lanmetia Participant Eligibility - IMPLEMENTED
        /// Combination of 1. StarterKit Limits 2. OrderedPreviousYear for Dog, Cat, and Both
        /// </summary>
        /// <param name="participantIdentity"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        private ParticipantEligibilitySearchResult ParticipantEligibility(ParticipantIdentity participantIdentity, ApplicationData appData, IEvent iEvent)
        {
            ParticipantEligibilitySearchResult search = null;
            try
            {
                //Assigning marsEvent with iEvent
                this.marsEvent = iEvent;
                
                // The initialized result is returned only when validation fails, carrying the
                // requested identity. On success it is replaced by a new result that sets
                // participantIdentity only on full success.
                search = InitializeParticipantEligibilityResponse(participantIdentity);
                ServiceStatus requestValidation = ValidateParticipantEligibilityRequest(participantIdentity);
                if (requestValidation.StatusCode == this.GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    // Valid request
                    // Invoke Lanmetia Web Service, process response and return standard MARS Participant Eligibility response
                    search = this.ProcessParticipantEligibilityResponse(participantIdentity);
                }
                else
                {
                    // Invalid request
                    // Assign validation service status to participant eligibility response
                    search.status = requestValidation;
                }
                return search;
            }
            catch
            {
                throw;
            }
        }
        #region Private Methods
        /// <summary>
        /// Creates the participant eligibility response holding the requested participant identity
        /// </summary>
        /// <param name="participantIdentity"></param>
        /// <returns></returns>
        private ParticipantEligibilitySearchResult InitializeParticipantEligibilityResponse(ParticipantIdentity participantIdentity)
        {
            ParticipantEligibilitySearchResult search = null;
            try
            {
                search = new ParticipantEligibilitySearchResult();
                search.participantIdentity = participantIdentity;
            }
            catch
            {
                throw;
            }
            return search;
        }

        /// <summary>
        /// Validates that the participant eligibility request carries an account identifier
        /// </summary>
        /// <param name="participantIdentity"></param>
        /// <returns></returns>
        private ServiceStatus ValidateParticipantEligibilityRequest(ParticipantIdentity participantIdentity)
        {
            ServiceStatus validationStatus = null;
            try
            {
                // A whitespace-only account identifier counts as missing. A wrong MethodData type
                // reaches this point as null through the "as" cast, and is also rejected here.
                if (participantIdentity == null || string.IsNullOrWhiteSpace(participantIdentity.accountIdentifier))
                {
                    validationStatus = PopulateStatus(ErrorFields.PARTICIPANT_ERROR, new Dictionary<string, string>(), true);
                    EventServiceHelper.MakeLogEntry("Participant Eligibility - Missing AccountIdentifier(s)", this.marsEvent, AppDomain.CurrentDomain.FriendlyName, "Missing AccountIdentifier(s)", Severity.ERROR);
                }
                else
                {
                    validationStatus = PopulateStatus(ErrorFields.SUCCESS, null, true);
                }
            }
            catch
            {
                throw;
            }
            return validationStatus;
        }

        /// <summary>
        /// Invokes Lanmetia WebServices for ParticipantEligibility
        /// 1. StarterKit Limits 2. OrderedPreviousYear for Dog, Cat, and Both
        /// </summary>
        /// <param name="participantIdentity"></param>
        /// <returns></returns>
        private ParticipantEligibilitySearchResult ProcessParticipantEligibilityResponse(ParticipantIdentity participantIdentity)
        {
            try
            {
                ParticipantEligibilityResponse starterKitLimitsResponse = null;
                ServiceStatus web1ServiceCallStatus;
                ParticipantEligibilityResponse starterKitOrderedPreviousYearResponseDOG = null;
                ServiceStatus web2ServiceCallStatusDOG;
                ParticipantEligibilityResponse starterKitOrderedPreviousYearResponseCAT = null;
                ServiceStatus web2ServiceCallStatusCAT;
                ParticipantEligibilityResponse starterKitOrderedPreviousYearResponseBOTH = null;
                ServiceStatus web2ServiceCallStatusBOTH;

                ParticipantEligibilitySearchResult response = new ParticipantEligibilitySearchResult();

                // Invoke Lanmetia WebService - StarterKit Limits
                starterKitLimitsResponse = this.InvokeLanmetiaForParticipantEligibility(participantIdentity, out web1ServiceCallStatus);
                // Invoke Lanmetia WebService - OrederedPreviousYear
                starterKitOrderedPreviousYearResponseDOG = this.InvokeLanmetiaForOrderedPreviousYear(participantIdentity, "DOG", out web2ServiceCallStatusDOG);
                // Invoke Lanmetia WebService - OrederedPreviousYear
                starterKitOrderedPreviousYearResponseCAT = this.InvokeLanmetiaForOrderedPreviousYear(participantIdentity, "CAT", out web2ServiceCallStatusCAT);
                // Invoke Lanmetia WebService - OrederedPreviousYear
                starterKitOrderedPreviousYearResponseBOTH = this.InvokeLanmetiaForOrderedPreviousYear(participantIdentity, "BOTH", out web2ServiceCallStatusBOTH);

                // Each Invoke method returns a non-success status only when it threw. A non-2xx
                // HTTP reply still gives SUCCESS here and shows up as success == false on the
                // response object, so both levels must be checked.
                if (web1ServiceCallStatus.StatusCode == this.GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS) &&
                        web2ServiceCallStatusDOG.StatusCode == this.GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS) &&
                        web2ServiceCallStatusCAT.StatusCode == this.GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS) &&
                        web2ServiceCallStatusBOTH.StatusCode == this.GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    // All Webservices returned success

                    // Check if Web1 Response and Web2 Response is valid
                    if (starterKitLimitsResponse != null &&
                            starterKitOrderedPreviousYearResponseDOG != null &&
                            starterKitOrderedPreviousYearResponseCAT != null &&
                            starterKitOrderedPreviousYearResponseBOTH != null)
                    {
                        // Check if Web1 Response has succeess flag
                        if (!starterKitLimitsResponse.success)
                        {
                            // Web 1 failed
                            response.status = this.GetMarsStatusFromLanmetiaResponse(starterKitLimitsResponse.errorCode, starterKitLimitsResponse.participantEligibilityErrorRecords);
                        }
                        // Check if Web2 Response has succeess flag
                        else if (!starterKitOrderedPreviousYearResponseDOG.success)
                        {
                            // Web 2 failed
                            response.status = this.GetMarsStatusFromLanmetiaResponse(starterKitOrderedPreviousYearResponseDOG.errorCode, starterKitOrderedPreviousYearResponseDOG.participantEligibilityErrorRecords);
                        }
                        // Check if Web2 Response has succeess flag
                        else if (!starterKitOrderedPreviousYearResponseCAT.success)
                        {
                            // Web 2 failed
                            response.status = this.GetMarsStatusFromLanmetiaResponse(starterKitOrderedPreviousYearResponseCAT.errorCode, starterKitOrderedPreviousYearResponseCAT.participantEligibilityErrorRecords);
                        }
                        // Check if Web2 Response has succeess flag
                        else if (!starterKitOrderedPreviousYearResponseBOTH.success)
                        {
                            // Web 2 failed
                            response.status = this.GetMarsStatusFromLanmetiaResponse(starterKitOrderedPreviousYearResponseBOTH.errorCode, starterKitOrderedPreviousYearResponseBOTH.participantEligibilityErrorRecords);
                        }
                        else
                        {
                            // This is the caller's ParticipantIdentity object, not a copy.
                            // Assigning accountParms below replaces any parameters the caller had
                            // already put on it.
                            response.participantIdentity = participantIdentity;

                            // All Webservices succeeded
                            response.participantIdentity.accountParms = new Collection<AccountParm>();
                            response.eligibilityParms = new Collection<EligibilityParm>();

                            // Parse Web1 Response to Response Object
                            if (starterKitLimitsResponse.limits != null && starterKitLimitsResponse.limits.Count() > 0)
                            {
                                foreach (Limit limit in starterKitLimitsResponse.limits)
                                {
                                    // One pair of entries is added per kit type. For example,
                                    // kitType "DOG" with 3 available gives an eligibility
                                    // parameter in group "DOG" named quantityAvailableToOrder with
                                    // value "3".
                                    response.eligibilityParms.Add(new EligibilityParm { parmGroupName = limit.kitType, parmName = "quantityAvailableToOrder", parmValue = limit.quantityAvailableToOrder.ToString() });
                                    // The same value is mirrored into the account parameters under
                                    // group PASSTHROUGH, with the kit type as a name prefix, e.g.
                                    // "DOG::quantityAvailableToOrder" = "3".
                                    response.participantIdentity.accountParms.Add(new AccountParm { parmGroupName = "PASSTHROUGH", parmName = limit.kitType + "::quantityAvailableToOrder", parmValue = limit.quantityAvailableToOrder.ToString() });
                                }
                            }

                            // Parse Web2 Response to Response Object
                            response.eligibilityParms.Add(new EligibilityParm { parmGroupName = "DOG", parmName = "orderedPreviousYear", parmValue = starterKitOrderedPreviousYearResponseDOG.OrderedPreviousYear.ToString() });
                            // The "TYPE::name" form keeps the three previous-year values
                            // distinct inside the single PASSTHROUGH group.
                            response.participantIdentity.accountParms.Add(new AccountParm { parmGroupName = "PASSTHROUGH", parmName = "DOG::orderedPreviousYear", parmValue = starterKitOrderedPreviousYearResponseDOG.OrderedPreviousYear.ToString() });
                            response.eligibilityParms.Add(new EligibilityParm { parmGroupName = "CAT", parmName = "orderedPreviousYear", parmValue = starterKitOrderedPreviousYearResponseCAT.OrderedPreviousYear.ToString() });
                            response.participantIdentity.accountParms.Add(new AccountParm { parmGroupName = "PASSTHROUGH", parmName = "CAT::orderedPreviousYear", parmValue = starterKitOrderedPreviousYearResponseCAT.OrderedPreviousYear.ToString() });
                            response.eligibilityParms.Add(new EligibilityParm { parmGroupName = "BOTH", parmName = "orderedPreviousYear", parmValue = starterKitOrderedPreviousYearResponseBOTH.OrderedPreviousYear.ToString() });
                            response.participantIdentity.accountParms.Add(new AccountParm { parmGroupName = "PASSTHROUGH", parmName = "BOTH::orderedPreviousYear", parmValue = starterKitOrderedPreviousYearResponseBOTH.OrderedPreviousYear.ToString() });
                            // SUCCESS is set only on this path, after every call reported success
                            // and every response carried success == true.
                            response.status = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
                        }
                    }
                }
                else
                {
                    // When a call threw, the first failed status wins in the fixed order: limits,
                    // DOG, CAT, BOTH. Later failures are still logged by the Invoke methods, but
                    // they are not reported here.
                    if (web1ServiceCallStatus.StatusCode != this.GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                    {
                        // Web 1 Failed
                        response.status = web1ServiceCallStatus;
                    }
                    else if (web2ServiceCallStatusDOG.StatusCode != this.GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                    {
                        // Web 2 Failed
                        response.status = web2ServiceCallStatusDOG;
                    }
                    else if (web2ServiceCallStatusCAT.StatusCode != this.GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                    {
                        // Web 2 Failed
                        response.status = web2ServiceCallStatusCAT;
                    }
                    else
                    {
                        // Web 2 Failed
                        response.status = web2ServiceCallStatusBOTH;
                    }
                }
                return response;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Invokes Lanmetia WebService for ParticipantEligibility - StarterKit Limits
        /// </summary>
        /// <param name="participantIdentity"></param>
        /// <param name="serviceCallStatus"></param>
        /// <returns></returns>
        private ParticipantEligibilityResponse InvokeLanmetiaForParticipantEligibility(ParticipantIdentity participantIdentity, out ServiceStatus serviceCallStatus)
        {

            ParticipantEligibilityResponse participantEligibilityResponse = null;
            serviceCallStatus = new ServiceStatus();
            string url = string.Empty;
            try
            {
                // Check to see if you have a config override on the base web - this should never happen
                if (ConfigurationManager.AppSettings["BaseAddress"] != null)
                {
                    // Assign base API URL from Web.Config
                    url = ConfigurationManager.AppSettings["BaseAddress"];

                }

                //Add provider event to existing event if enabled.
                this.InitializeProviderEvent(this.marsEvent, "StarterKitLimits");

                // Recording Provider invocation Start time
                EventServiceHelper.MakeLogEntry("Sending StarterKitLimits Request to Lanmetia", this.providerEvent, AppDomain.CurrentDomain.FriendlyName, participantIdentity.accountIdentifier);

                // providerEvent is replaced by InitializeProviderEvent just above. That call must
                // come first, or the start time would land on the previous call's event.
                providerEvent.StartDateTime = DateTime.Now;
                int timeout;

                //Build the Web Request
                HttpResponseMessage response = new HttpClient()
                {

                    Timeout = (int.TryParse(ConfigurationManager.AppSettings["TimeOut"], out timeout)) ? TimeSpan.FromMilliseconds(timeout) : TimeSpan.FromMilliseconds(60000),

                    //set the base address
                    BaseAddress = new Uri(url),
                    DefaultRequestHeaders = { { "Auth-Token", this.GetAuthToken() } }
                }
                    //Building the url
                    .GetAsync(ConfigurationManager.AppSettings["StarterKitLimitsUri"] + "_" + participantIdentity.accountIdentifier).Result;

                // The body is read before the status check because both branches use it. The error
                // branch expects a JSON array of ErrorRecord; any other body makes Deserialize
                // throw, and the call ends as SUBSYTEM_EXCEPTION.
                string jsonFormattedResponse = response.Content.ReadAsStringAsync().Result;
                if (response.IsSuccessStatusCode)
                {
                    //Parse JSON Response
                    participantEligibilityResponse = this.serializer.Deserialize<ParticipantEligibilityResponse>(jsonFormattedResponse);
                }
                else
                {
                    // If the Response is NULL, then return back response with success flag = false and server return status code                
                    if (jsonFormattedResponse != null)
                    {
                        List<ErrorRecord> errorResponse = this.serializer.Deserialize<List<ErrorRecord>>(jsonFormattedResponse);

                        participantEligibilityResponse = new ParticipantEligibilityResponse();
                        participantEligibilityResponse.participantEligibilityErrorRecords = errorResponse;
                        participantEligibilityResponse.success = false;
                        // errorCode holds the numeric HTTP status, such as 404.
                        // GetMarsStatusFromLanmetiaResponse later maps that number.
                        participantEligibilityResponse.errorCode = (int)response.StatusCode;
                    }
                    else
                    {
                        participantEligibilityResponse = new ParticipantEligibilityResponse();
                        participantEligibilityResponse.success = false;
                        participantEligibilityResponse.errorCode = (int)response.StatusCode;
                    }
                }
                // Recording Provider invocation End time
                this.UpdateProviderEvent(Mode.COMPLETED);
                EventServiceHelper.MakeLogEntry("Received StarterKitLimits Response from Lanmetia", providerEvent, AppDomain.CurrentDomain.FriendlyName, participantEligibilityResponse);
                // SUCCESS here only means the exchange completed. A non-2xx reply reaches this
                // line too, with response.success set to false.
                serviceCallStatus = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);



            }
            catch (Exception ex) when (ex is TimeoutException || ex.InnerException is System.Threading.Tasks.TaskCanceledException)
            {
                // This timeout handler (a TimeoutException, or HttpClient's timeout: an
                // AggregateException around a TaskCanceledException) records the provider event as
                // ERROR before the status is built, so the event's end time is set even when the
                // call fails.
                this.UpdateProviderEvent(Mode.ERROR);

                //Populating the status when there is some time out exception.
                serviceCallStatus = PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);

                EventServiceHelper.MakeLogEntry("ProcessingError", this.providerEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);

            }
            catch (Exception ex)
            {
                this.UpdateProviderEvent(Mode.ERROR);

                //Populating the status when there is some exception.
                serviceCallStatus = PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);

                EventServiceHelper.MakeLogEntry("ProcessingError", this.providerEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
            }
            return participantEligibilityResponse;
        }
        /// <summary>
        /// Invokes Lanmetia WebService for ParticipantEligibility - OrderedPreviousYear
        /// </summary>
        /// <param name="participantIdentity"></param>
        /// <param name="orderType"></param>
        /// <param name="serviceCallStatus"></param>
        /// <returns></returns>
        private ParticipantEligibilityResponse InvokeLanmetiaForOrderedPreviousYear(ParticipantIdentity participantIdentity, string orderType, out ServiceStatus serviceCallStatus)
        {

            ParticipantEligibilityResponse participantEligibilityResponse = null;
            serviceCallStatus = new ServiceStatus();
            string url = string.Empty;
            try
            {
                // Check to see if you have a config override on the base web - this should never happen
                if (ConfigurationManager.AppSettings["BaseAddress"] != null)
                {
                    // Assign base API URL from Web.Config
                    url = ConfigurationManager.AppSettings["BaseAddress"];

                }

                //Add provider event to existing event if enabled.
                this.InitializeProviderEvent(this.marsEvent, "StarterKitOrderedPreviousYear");

                // Recording Provider invocation Start time
                EventServiceHelper.MakeLogEntry("Sending StarterKitOrderedPreviousYear Request to Lanmetia", this.providerEvent, AppDomain.CurrentDomain.FriendlyName, orderType + "_" + participantIdentity.accountIdentifier);

                providerEvent.StartDateTime = DateTime.Now;
                
                // This client is disposed when the block ends. Events are updated only after the
                // block, so a disposal failure would be logged as an error.
                using (var client = new HttpClient())
                {
                    int timeout;

                    client.Timeout = (int.TryParse(ConfigurationManager.AppSettings["TimeOut"], out timeout)) ? TimeSpan.FromMilliseconds(timeout) : TimeSpan.FromMilliseconds(60000);

                    //set the base address
                    client.BaseAddress = new Uri(url);
                    client.DefaultRequestHeaders.Add("Auth-Token", this.GetAuthToken());

                    //Build the Web Request
                    var response =  client.GetAsync(ConfigurationManager.AppSettings["StarterKitOrderedPreviousYearUri"] + orderType + "/_" + participantIdentity.accountIdentifier).Result;

                    string jsonFormattedResponse = response.Content.ReadAsStringAsync().Result;
                    if (response.IsSuccessStatusCode)
                    {
                        int retVal;
                        // The body is expected to be a bare integer. An unparsable body leaves
                        // retVal at 0, which is reported as 0 with success = true. A body of "2"
                        // gives OrderedPreviousYear = 2.
                        Int32.TryParse(jsonFormattedResponse, out retVal);
                        participantEligibilityResponse = new ParticipantEligibilityResponse() { OrderedPreviousYear = retVal, success = true };
                    }
                    else
                    {
                        // If the Response is NULL, then return back response with success flag = false and server return status code                
                        if (jsonFormattedResponse != null)
                        {
                            List<ErrorRecord> errorResponse = serializer.Deserialize<List<ErrorRecord>>(jsonFormattedResponse);
                            participantEligibilityResponse = new ParticipantEligibilityResponse() { participantEligibilityErrorRecords = errorResponse, success = false, errorCode = (int)response.StatusCode };
                        }
                        else
                        {
                            participantEligibilityResponse = new ParticipantEligibilityResponse() { success = false, errorCode = (int)response.StatusCode };
                        }
                    }
                }
                // Recording Provider invocation End time
                this.UpdateProviderEvent(Mode.COMPLETED);
                EventServiceHelper.MakeLogEntry("Received StarterKitOrderedPreviousYear Response from Lanmetia", providerEvent, AppDomain.CurrentDomain.FriendlyName, participantEligibilityResponse);
                serviceCallStatus = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);



            }
            catch (Exception ex) when (ex is TimeoutException || ex.InnerException is System.Threading.Tasks.TaskCanceledException)
            {
                this.UpdateProviderEvent(Mode.ERROR);

                //Populating the status when there is some time out exception.
                serviceCallStatus = PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);

                EventServiceHelper.MakeLogEntry("ProcessingError", this.providerEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);

            }
            catch (Exception ex)
            {
                this.UpdateProviderEvent(Mode.ERROR);

                //Populating the status when there is some exception.
                serviceCallStatus = PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);

                EventServiceHelper.MakeLogEntry("ProcessingError", this.providerEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.ERROR);
            }
            return participantEligibilityResponse;
        }
        
        /// <summary>
        /// Maps the Mars Participant Eligibility call serviceStatus from Lanmetia Response
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorRecords"></param>
        /// <returns></returns>
        private ServiceStatus GetMarsStatusFromLanmetiaResponse(int errorCode, List<ErrorRecord> errorRecords)
        {
            ServiceStatus serviceStatus = null;
            try
            {
                // Only 400, 403 and 404 have specific mappings. Every other code, including 5xx,
                // becomes UNKNOWN_ERROR.
                switch (errorCode)
                {

                    case 400:
                        serviceStatus = this.PopulateStatus(ErrorFields.INVALID_REQUEST, null, true);
                        break;
                    case 403:
                        serviceStatus = this.PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, null, true);
                        break;
                    case 404:
                        serviceStatus = this.PopulateStatus(ErrorFields.PARTICIPANT_ERROR, null, true);
                        break;
                    default:
                        // Passing false leaves DetailedMessage empty, so only the provider's own
                        // error messages appear below.
                        serviceStatus = this.PopulateStatus(ErrorFields.UNKNOWN_ERROR, null, false);
                        break;
                }
                if(errorRecords!= null && errorRecords.Count() > 0)
                {
                    foreach(ErrorRecord error in errorRecords)
                    {
                        // DetailedMessage is always created by PopulateStatus, so adding to it
                        // here needs no null check.
                        serviceStatus.DetailedMessage.Add(error.message);
                    }
                }
            }
            catch
            {
                throw;
            }
            return serviceStatus;
        }

        /// <summary>
        /// This method returns the status code when the input is error message
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns>Error Code number</returns>
        private long GetStatusCodeFromErrorMessage(string errorMessage)
        {
            // Returns 0 for null, blank or non-numeric input. Status comparisons therefore work
            // only when ErrorFields.SUCCESS starts with a number.
            long status = 0;
            try
            {
                //Check if the error message is not empty or null
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    //split the error message
                    string[] errorMessageParts = errorMessage.Split('|');

                    //Parse for the status code.
                    if (errorMessageParts.Length > 0)
                    {
                        // Only the part before the first '|' is used; "7|text|status" gives 7.
                        long.TryParse(errorMessageParts[0], out status);
                    }
                }

            }
            catch
            {
                throw;
            }
            return status;
        }

        /// <summary>
        /// This method populates the service status based on the input.
        /// </summary>
        /// <param name="errorMessage">
        ///  This parameter's contents are delimited by "|". This parameter contains 1. StatusCode 2. DetailedMessage 3. StatusMessage
        /// </param>
        /// <param name="parameters">
        ///  This parameter contains values along with their keys to replace in detailedMessage
        /// </param>
        /// <param name="populateDetailedMessage">
        /// This parameter determines whether to populate the detailed message in the serviceStatus object
        /// </param>
        /// <returns>ServiceStatus Object</returns>
        private ServiceStatus PopulateStatus(string errorMessage, Dictionary<string, string> parameters, bool populateDetailedMessage)
        {
            int statusCode = 0;
            string detailedMessage;

            ServiceStatus status = null;
            try
            {
                status = new ServiceStatus();
                status.DetailedMessage = new Collection<string>();
                // split the error message
                string[] errorMessageParts = errorMessage.Split('|');
                // Split always returns at least one element, so this test never fails.
                if (errorMessageParts.Length > 0)
                {
                    // A non-numeric code part gives StatusCode 0, the same value
                    // GetStatusCodeFromErrorMessage returns for bad input.
                    status.StatusCode = int.TryParse(errorMessageParts[0], out statusCode) ? statusCode : 0;
                    if (populateDetailedMessage)
                    {
                        detailedMessage = errorMessageParts[1];
                        if (parameters != null)
                        {
                            foreach (KeyValuePair<string, string> tempKeyValuePair in parameters)
                            {
                                //perform the replace operation
                                detailedMessage = detailedMessage.Replace(tempKeyValuePair.Key, tempKeyValuePair.Value);
                                // Braces are stripped after every key, so any other placeholder
                                // also loses its braces. For example, "{ExternalServiceCallName}
                                // failed" with the key mapped to "Lanmetia" becomes "Lanmetia
                                // failed". With a null or empty dictionary the braces are kept.
                                detailedMessage = detailedMessage.Replace("{", "");
                                detailedMessage = detailedMessage.Replace("}", "");
                            }
                        }
                        status.DetailedMessage.Add(detailedMessage);
                    }
                    
                    status.StatusMessage = errorMessageParts[2];
                }
            }
            catch
            {
                throw;
            }
            return status;
        }


        private string GetAuthToken()
        {
            // The AuthToken setting must be Base64. A missing or malformed value throws here,
            // before any request is sent, and the call is reported as SUBSYTEM_EXCEPTION. The
            // token is decrypted again on every request.
            return AESEncryptionDecryption.DecryptStringFromBytes_Aes(Convert.FromBase64String(ConfigurationManager.AppSettings["AuthToken"]));
        }
        private IEvent InitializeEvent(string serviceCode, string clientName, IEvent parentEvent)
        {
            IEvent localEvent = null;
            try
            {
                localEvent = new MMSEvent();
                // parentEvent must not be null, because its TransactionID is read two lines below.
                // The "as" cast leaves ParentEvent null when the parent is not an MMSEvent.
                localEvent.ParentEvent = parentEvent as MMSEvent;
                localEvent.EventID = Guid.NewGuid();
                localEvent.TransactionID = parentEvent.TransactionID;
                localEvent.ServiceID = EventServiceHelper.GetServiceIdFromServiceCode(serviceCode);
                localEvent.ClientName = clientName;
                localEvent.StartDateTime = DateTime.Now;
                localEvent.Mode = Mode.ACTIVE;
            }
            catch
            {
                throw;
            }
            return localEvent;
        }

        private void InitializeProviderEvent(IEvent parentEvent, string operationName)
        {
            try
            {
                string providerName = "Lanmetia";

                //initialize the subevent that tracks the processing called in client project.
                this.providerEvent = this.InitializeEvent(providerName + "." + operationName, this.marsEvent.ClientName, parentEvent);

                //Set the parent chain.
                EventServiceHelper.CreateEvent(this.providerEvent as MMSEvent);
            }
            catch
            {
                throw;
            }
        }

        private void UpdateProviderEvent(Mode mode)
        {
            try
            {
                // CreateEvent is called again with the same event to record its end time and final
                // mode.
                this.providerEvent.EndDateTime = DateTime.Now;
                this.providerEvent.Mode = mode;
                //Set the parent chain.
                EventServiceHelper.CreateEvent(this.providerEvent as MMSEvent);
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Class destructor. This will run if the Dispose method
        /// does not get called. It gives the object a chance to
        /// dispose of unmanaged resources.
        /// </summary>
        ~LanmetiaParticipantService()
        {
            // The finalizer passes false, so only the disposed flag is touched while finalizing.
            this.Dispose(false);
        }

        /// <summary>
        /// Implement the IDisposable interface.
        /// Do not make this method virtual.
        /// Derived classes should not be able to override this method.
        /// 
        /// A derived class should not be allowed
        /// to override this method.
        /// </summary>
        public void Dispose()
        {
            // SuppressFinalize stops the finalizer from running after an explicit Dispose.
            this.Dispose(true);

            // Take yourself off the Finalization queue
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The boolean passed here indicates whether the method
        /// call comes from a Dispose method (its value is true)
        /// or from the object finalizer (its value is false).
        /// </summary>
        protected virtual void Dispose(bool disposeManagedResources)
        {
            if (!this.disposed)
            {
                // No resources are held, so disposing only records the flag. Repeated calls, and a
                // later finalizer run, do nothing more.
                this.disposed = true;
            }
        }
        #endregion
    }
}
