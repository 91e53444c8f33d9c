/*
 * Exercises the fulfilment notice of LanmetiaOrderService through IOrderImpl. Notify builds a
 * notice from a participant ID, an entered-date string and ship-to groups of lines, always with
 * order number MO-77. One test sends a notice inside Partners.StandIn() and checks that the DOG
 * allowance reported by eligibility drops. Another checks the JSON body that reaches
 * ScriptedPartner. A third checks how error replies map to statuses.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using MarsFramework;
using MarsFramework.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.Order;
using Xunit;

namespace Lanmetia.Tests
{
    public class FulfilmentTests
    {
        /// <summary>
        /// A notice whose ship-to groups each hold (catalogItemNumber, quantity) lines.
        /// </summary>
        internal static NotifyOrderFulfillmentSearchResult Notify(string participantID, string orderEnteredDate, params Tuple<string, int?>[][] shipToGroups)
        {
            IOrderImpl orders = new LanmetiaOrderService();
            var detail = new OrderStatusDetail
            {
                participantIdentification = new ParticipantIdentification { uniqueParticipantIdentifier = new UniqueParticipantIdentifier { participantID = participantID } },
                maritzOrderNumber = "MO-77",
                orderEnteredDate = orderEnteredDate,
                shipToGroupStatuses = new Collection<ShipToGroupStatus>(shipToGroups.Select(lines => new ShipToGroupStatus
                {
                    orderLineStatuses = new Collection<OrderEntryOrderLineStatus>(lines.Select(line => new OrderEntryOrderLineStatus { catalogItemNumber = line.Item1, orderLineTotalQuantity = line.Item2 }).ToList()),
                }).ToList()),
            };
            return orders.NotifyOrderFulfillment(Host.Data(new NotifyOrderFulfillmentSearchOptions { orderStatusInfo = new OrderStatusInfo { orderStatusDetail = detail } }));
        }

        [Fact]
        public void FulfilledKitsCountAgainstTheParticipantsAllowance()
        {
            using (Partners.StandIn())
            {
                // The order time is now in UTC, so the kits count in the current year.
                // EligibilityTests expects 3 DOG kits available for 100234, and these 2 leave 1;
                // the lower-case catalog number "dog" still counts as DOG.
                Assert.Equal(Host.Code(ErrorFields.SUCCESS), Notify("100234", DateTime.UtcNow.ToString("o"), new[] { Tuple.Create("dog", (int?)2) }).status.StatusCode);

                Assert.Equal("1", EligibilityTests.Eligibility("100234").eligibilityParms.Single(parm => parm.parmGroupName == "DOG" && parm.parmName == "quantityAvailableToOrder").parmValue);
            }
        }

        [Fact]
        public void NoticeCarriesTheFirstShipToGroupWithUpperCasedKitsAndTheUtcOrderTime()
        {
            using (var partner = new ScriptedPartner(200, "{\"success\":true}"))
            {
                // Two groups are sent, but the expected body holds only the first group's lines:
                // "dog" 2 becomes DOG 2 and "Cat" with null becomes CAT 0, while the second
                // group's "both" is not sent.
                NotifyOrderFulfillmentSearchResult result = Notify("100871", "2026-03-05T10:15:00-06:00",
                    new[] { Tuple.Create("dog", (int?)2), Tuple.Create("Cat", (int?)null) },
                    new[] { Tuple.Create("both", (int?)1) });

                Assert.Equal(Host.Code(ErrorFields.SUCCESS), result.status.StatusCode);
                // DateParseHandling.None keeps orderDateTime as the sent string, so the exact
                // format is checked rather than a parsed DateTime.
                var body = JsonConvert.DeserializeObject<JObject>(partner.Requests.Single(), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                Assert.Equal("100871", (string)body["controlNum"]);
                Assert.Equal("MO-77", (string)body["orderId"]);
                // The -06:00 offset is removed: 10:15 plus 6 hours gives 16:15Z, written with
                // milliseconds.
                Assert.Equal("2026-03-05T16:15:00.000Z", (string)body["orderDateTime"]);
                Assert.Equal(new[] { "DOG 2", "CAT 0" }, body["items"].Select(item => item["kitType"] + " " + item["quantity"]));
            }
        }

        /// <summary>
        /// Unlike eligibility, a 404 is expected here as INVALID_REQUEST.
        /// </summary>
        [Theory]
        [InlineData(400, ErrorFields.INVALID_REQUEST)]
        [InlineData(404, ErrorFields.INVALID_REQUEST)]
        [InlineData(403, ErrorFields.SUBSYTEM_EXCEPTION)]
        [InlineData(500, ErrorFields.UNKNOWN_ERROR)]
        public void ErrorRepliesMapToStatusesWithLanmetiasMessages(int httpStatus, string expected)
        {
            ServiceStatus status;
            using (new ScriptedPartner(httpStatus, "[{\"field\":\"quantity\",\"code\":\"E21\",\"message\":\"Only 1 DOG kits are still available.\",\"step\":\"starterKits\"}]"))
            {
                // A date without a time of day is accepted as the order's entered date.
                status = Notify("100234", "2026-03-05", new[] { Tuple.Create("DOG", (int?)2) }).status;
            }

            Assert.Equal(Host.Code(expected), status.StatusCode);
            Assert.Equal("Only 1 DOG kits are still available.", status.DetailedMessage.Last());
        }
    }
}
