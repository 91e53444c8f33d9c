/*
 * Checks the statuses that LanmetiaOrderService and LanmetiaParticipantService return when no
 * partner reply is involved. Operations they do not offer give NOT_IMPLEMENTED, and a failure
 * inside an operation gives PROCESS_FAILURE.
 */
using System;
using System.Linq;
using Lanmetia;
using MarsFramework;
using MarsFramework.Entities;
using MarsFramework.Interfaces;
using Obvifen.MMS.Entities.Core;
using Xunit;

namespace Lanmetia.Tests
{
    public class OperationTests
    {
        [Fact]
        public void OperationsLanmetiaDoesNotOfferAnswerNotImplemented()
        {
            IOrderImpl orders = new LanmetiaOrderService();
            IParticipantImpl participants = new LanmetiaParticipantService();

            // Even with no method data, CancelOrders and ParticipantToken are expected to answer
            // NOT_IMPLEMENTED.
            Assert.Equal(Host.Code(ErrorFields.NOT_IMPLEMENTED), orders.CancelOrders(Host.Data(null)).status.StatusCode);
            Assert.Equal(Host.Code(ErrorFields.NOT_IMPLEMENTED), participants.ParticipantToken(Host.Data(null)).status.StatusCode);
        }

        [Fact]
        public void FailureInsideAnOperationAnswersProcessFailureWithItsDetailFilledIn()
        {
            IOrderImpl orders = new LanmetiaOrderService();
            IParticipantImpl participants = new LanmetiaParticipantService();

            // Passing null instead of a data object makes each operation fail. The status must
            // then hold exactly one detail line that names Lanmetia and has every brace
            // placeholder of PROCESS_FAILURE filled in.
            foreach (ServiceStatus status in new[] { orders.GetOrderStatus(null).status, participants.ParticipantEligibility(null).status })
            {
                Assert.Equal(Host.Code(ErrorFields.PROCESS_FAILURE), status.StatusCode);
                string detail = status.DetailedMessage.Single();
                Assert.Contains("Lanmetia", detail);
                Assert.DoesNotContain("{", detail);
                Assert.DoesNotContain("}", detail);
            }
        }
    }
}
