/*
 * Exercises the eligibility operation of LanmetiaParticipantService through its IParticipantImpl
 * interface. One test runs it inside Partners.StandIn() and checks the status and the six
 * eligibility and account parameters it expects. The others use ScriptedPartner, built from an
 * HTTP status and a reply body, whose Requests they inspect. These tests check that a blank
 * identifier sends no request and that error replies become the expected statuses, with the
 * reply's message as the last detail line.
 */
using System.Linq;
using MarsFramework;
using MarsFramework.Interfaces;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.Participant;
using Xunit;

namespace Lanmetia.Tests
{
    public class EligibilityTests
    {
        /// <summary>
        /// Internal so that FulfilmentTests can read the allowance left after a fulfilment notice.
        /// </summary>
        internal static ParticipantEligibilitySearchResult Eligibility(string accountIdentifier)
        {
            IParticipantImpl participants = new LanmetiaParticipantService();
            return participants.ParticipantEligibility(Host.Data(new ParticipantIdentity { accountIdentifier = accountIdentifier }));
        }

        [Fact]
        public void EligibilityAnswersTheKitsAvailableAndOrderedLastYear()
        {
            ParticipantEligibilitySearchResult result;
            using (Partners.StandIn())
            {
                result = Eligibility("100234");
            }

            Assert.Equal(Host.Code(ErrorFields.SUCCESS), result.status.StatusCode);
            // Expected order is all three limits first, then the previous-year counts, both in
            // DOG, CAT, BOTH order, with the kit type as parmGroupName.
            Assert.Equal(
                new[] { "DOG quantityAvailableToOrder 3", "CAT quantityAvailableToOrder 1", "BOTH quantityAvailableToOrder 1", "DOG orderedPreviousYear 2", "CAT orderedPreviousYear 0", "BOTH orderedPreviousYear 1" },
                result.eligibilityParms.Select(parm => parm.parmGroupName + " " + parm.parmName + " " + parm.parmValue));
            // The same six values are expected again as account parameters named KIT::name, each
            // in group PASSTHROUGH.
            Assert.Equal(
                new[] { "DOG::quantityAvailableToOrder 3", "CAT::quantityAvailableToOrder 1", "BOTH::quantityAvailableToOrder 1", "DOG::orderedPreviousYear 2", "CAT::orderedPreviousYear 0", "BOTH::orderedPreviousYear 1" },
                result.participantIdentity.accountParms.Select(parm => parm.parmName + " " + parm.parmValue));
            Assert.All(result.participantIdentity.accountParms, parm => Assert.Equal("PASSTHROUGH", parm.parmGroupName));
        }

        [Fact]
        public void BlankAccountIdentifierAnswersParticipantErrorAndCallsNothing()
        {
            using (var partner = new ScriptedPartner(200, "0"))
            {
                // A whitespace-only identifier counts as blank, and the empty Requests shows that
                // no call was made.
                Assert.Equal(Host.Code(ErrorFields.PARTICIPANT_ERROR), Eligibility("  ").status.StatusCode);
                Assert.Empty(partner.Requests);
            }
        }

        /// <summary>
        /// Here a 404 is expected as PARTICIPANT_ERROR, whereas the fulfilment tests expect a 404
        /// to give INVALID_REQUEST.
        /// </summary>
        [Theory]
        [InlineData(404, ErrorFields.PARTICIPANT_ERROR)]
        [InlineData(400, ErrorFields.INVALID_REQUEST)]
        [InlineData(403, ErrorFields.SUBSYTEM_EXCEPTION)]
        [InlineData(500, ErrorFields.UNKNOWN_ERROR)]
        public void ErrorRepliesMapToStatusesWithLanmetiasMessages(int httpStatus, string expected)
        {
            ServiceStatus status;
            using (new ScriptedPartner(httpStatus, "[{\"field\":\"controlNum\",\"code\":\"E17\",\"message\":\"Lanmetia refused it.\",\"step\":\"limits\"}]"))
            {
                status = Eligibility("100234").status;
            }

            Assert.Equal(Host.Code(expected), status.StatusCode);
            // The message field of the reply's error array is expected as the last DetailedMessage
            // line.
            Assert.Equal("Lanmetia refused it.", status.DetailedMessage.Last());
        }
    }
}
