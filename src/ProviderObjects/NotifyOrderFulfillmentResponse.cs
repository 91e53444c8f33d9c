/*
 * Plain data shapes that Newtonsoft.Json maps to and from JSON for an order-fulfillment notice: a
 * request carrying order identifiers, a date-time kept as a string and kit-type/quantity lines,
 * and a response pairing a success flag and integer error code with per-field error records.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lanmetia.ProviderObjects
{
    public class NotifyOrderFulfillmentRequest
    {
        [JsonProperty("controlNum")]
        public string controlNum { get; set; }
        [JsonProperty("orderId")]
        public string orderId { get; set; }
        [JsonProperty("orderDateTime")]
        public string orderDateTime { get; set; }
        [JsonProperty("items")]
        public Item[] items { get; set; }
    }

    public class Item
    {
        [JsonProperty("kitType")]
        public string kitType { get; set; }
        [JsonProperty("quantity")]
        public int quantity { get; set; }
    }
    public class NotifyOrderFulfillmentResponse
    {
        [JsonProperty("success")]
        public bool success { get; set; }
        [JsonProperty("errorCode")]
        public int errorCode { get; set; }
        [JsonProperty("notifyOrderFulfillmentErrorRecords")]
        public List<ErrorRecord> notifyOrderFulfillmentErrorRecords { get; set; }
    }

    /// <summary>
    /// ErrorRecord is also the element type of the eligibility response's error list, so changing
    /// its members changes both messages.
    /// </summary>
    public class ErrorRecord
    {
        [JsonProperty("field")]
        public string field { get; set; }
        [JsonProperty("code")]
        public string code { get; set; }
        [JsonProperty("message")]
        public string message { get; set; }
        [JsonProperty("step")]
        public string step { get; set; }
    }

}
