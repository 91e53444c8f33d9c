/*
 * Holds an eligibility answer read by Newtonsoft.Json: success flag, error code, remaining
 * orderable quantity per kit type, a shared ErrorRecord list and a previous-year order value.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Lanmetia.ProviderObjects
{
    public class ParticipantEligibilityResponse
    {
        [JsonProperty("success")]
        public bool success { get; set; }
        [JsonProperty("errorCode")]
        public int errorCode { get; set; }
        [JsonProperty("limits")]
        public Limit[] limits { get; set; }
        [JsonProperty("participantEligibilityErrorRecords")]
        public List<ErrorRecord> participantEligibilityErrorRecords { get; set; }
        /// <summary>
        /// This JSON key is capitalised, unlike its neighbours, and the attribute fixes that
        /// spelling when serialising.
        /// </summary>
        [JsonProperty("OrderedPreviousYear")]
        public int OrderedPreviousYear { get; set; }
    }

    public class Limit
    {
        [JsonProperty("quantityAvailableToOrder")]
        public int quantityAvailableToOrder { get; set; }
        [JsonProperty("kitType")]
        public string kitType { get; set; }
    }

}
